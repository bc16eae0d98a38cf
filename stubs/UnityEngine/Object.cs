// Stand-in for UnityEngine.Object: base of every engine object, with Unity's null semantics (destroyed == null).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
	public class Object {
		// every object not yet destroyed, in creation order (destroyed ones are dropped at the end of a frame)
		internal static List<Object> live = new List<Object>();
		internal static List<Object> dontDestroy = new List<Object>();
		internal static int nextID;

		int instanceID;
		string objName;
		internal bool destroyed;
		internal bool doomed; // Destroy(o) asked for, due at the end of this frame

		public Object() { Register(); }

		internal void Register() {
			instanceID = ++nextID;
			destroyed = doomed = false;
			live.Add(this);
		}

		public string name {
			get { Component c = this as Component; return c is null ? objName : (c.go is null ? null : c.go.name); }
			set { Component c = this as Component; if (c is null) objName = value; else c.go.name = value; }
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return instanceID; }

		internal static bool IsNull(Object o) { return o is null || o.destroyed; }

		public static bool operator ==(Object a, Object b) {
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override bool Equals(object other) {
			if (other != null && !(other is Object)) return false;
			return this == (Object)other;
		}

		public override int GetHashCode() { return instanceID; }

		public override string ToString() { return destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

		// Unity calls this after Instantiate has copied the fields, so a type can deep-copy its own state
		protected internal virtual void OnInstantiated(Object original) {}

		internal virtual void DestroyNow() { destroyed = true; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t) {
			if (IsNull(obj)) return;
			if (t <= 0) obj.doomed = true;
			Engine.destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		public static void DestroyImmediate(Object obj) {
			if (!IsNull(obj)) obj.DestroyNow();
		}

		/// <summary>
		/// Any object is added, with no check. Unity keeps only root GameObjects and components on
		/// them this way, and warns for others.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) {
			if (!dontDestroy.Contains(target)) dontDestroy.Add(target);
		}

		// scene objects only: components and GameObjects that are active
		public static Object[] FindObjectsOfType(Type type) {
			List<Object> found = new List<Object>();
			foreach (Object o in live) {
				if (o.destroyed || !type.IsInstanceOfType(o)) continue;
				GameObject g = o is Component ? ((Component)o).go : o as GameObject;
				if (!(g is null) && g.activeNow) found.Add(o);
			}
			return found.ToArray();
		}

		public static Object FindObjectOfType(Type type) {
			// This gives the earliest-created match that is still live, since live keeps creation
			// order; Unity promises no particular order.
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		public static Object[] FindSceneObjectsOfType(Type type) { return FindObjectsOfType(type); }

		public static Object Instantiate(Object original) { return Clone(original, false, Vector3.zero, Quaternion.identity); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			return Clone(original, true, position, rotation);
		}

		static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation) {
			if (IsNull(original)) throw new ArgumentException("The thing you want to instantiate is null.");
			GameObject src = original is Component ? ((Component)original).go : original as GameObject;
			if (src is null) {
				Object copy = (Object)original.MemberwiseClone();
				copy.Register();
				copy.objName = original.objName + "(Clone)";
				copy.OnInstantiated(original);
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject root = CopyTree(src, null, map);
			root.name = src.name + "(Clone)";
			root.tr.localPosition = placed ? position : src.tr.position;
			root.tr.localRotation = placed ? rotation : src.tr.rotation;
			foreach (KeyValuePair<Object, Object> pair in map) {
				if (!(pair.Value is Component) || pair.Value is Transform) continue;
				if (IsEngineType(pair.Value.GetType())) pair.Value.OnInstantiated(pair.Key);
				else CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
			}
			root.Refresh();
			return map[original];
		}

		static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

		// makes the GameObjects and components of a tree, not yet awake; engine components are copied memberwise
		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map) {
			GameObject g = new GameObject(src.name, false);
			map[src] = g;
			map[src.tr] = g.tr;
			g.activeSelf = src.activeSelf;
			g.tag = src.tag;
			g.layer = src.layer;
			g.hideFlags = src.hideFlags;
			g.tr.localPosition = src.tr.localPosition;
			g.tr.localRotation = src.tr.localRotation;
			g.tr.localScale = src.tr.localScale;
			if (!(parent is null)) g.tr.Attach(parent);
			foreach (Component c in src.components) {
				if (c is Transform) continue;
				Component cc;
				if (IsEngineType(c.GetType())) {
					cc = (Component)c.MemberwiseClone();
					cc.Register();
				} else {
					cc = (Component)Activator.CreateInstance(c.GetType(), true);
					if (cc is Behaviour) ((Behaviour)cc).isEnabled = ((Behaviour)c).isEnabled;
				}
				cc.go = g;
				g.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in src.tr.children) CopyTree(child.go, g.tr, map);
			return g;
		}

		// Unity's serialisation: public (not [NonSerialized]) fields of types it can store, references into the tree remapped
		static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth) {
			// Only public fields are copied, so a private field marked [SerializeField] keeps its
			// constructor value in the clone, while Unity copies it too.
			for (Type t = type; t != null && !IsEngineType(t) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && CanSerialize(f.FieldType))
						f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
		}

		static bool CanSerialize(Type t) {
			if (t.IsArray) return t.GetArrayRank() == 1 && CanSerialize(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && CanSerialize(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (IsEngineType(t)) return t.IsValueType;
			return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
				&& t.Assembly != typeof(object).Assembly;
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth) {
			if (v == null) return null;
			if (v is Object) {
				Object m;
				return map.TryGetValue((Object)v, out m) ? m : v;
			}
			if (v is Array) {
				Array a = (Array)v, r = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth), i);
				return r;
			}
			Type t = v.GetType();
			if (t.IsGenericType) {
				IList r = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) r.Add(CopyValue(e, map, depth));
				return r;
			}
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || IsEngineType(t)) return v;
			if (depth >= 7) return null; // Unity's nesting limit, which also stops cycles
			object copy = RuntimeHelpers.GetUninitializedObject(t);
			ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (ctor != null) copy = ctor.Invoke(null);
			CopyFields(v, copy, t, map, depth + 1);
			return copy;
		}

		internal static Object[] Snapshot() { return live.ToArray(); }
	}
}
