// Stand-in for UnityEngine.GameObject: a named node holding components, with its Transform in the scene tree.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal Transform tr;
		internal bool activeSelf = true;
		internal bool activeNow; // active in the scene the last time it was looked at: its components are awake and enabled
		internal bool asset; // a prefab held by Resources: in no scene, never awake

		public GameObject() : this("New Game Object") {}

		public GameObject(string name) : this(name, false) { Refresh(); }

		public GameObject(string name, params Type[] components) : this(name) {
			foreach (Type t in components) AddComponent(t);
		}

		internal GameObject(string name, bool unused) {
			this.name = name;
			tr = new Transform();
			tr.go = this;
			this.components.Add(tr);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return tr; } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		/// <summary>
		/// any int is stored in this stub, unlike Unity, which only takes layers 0 to 31 and logs
		/// an error otherwise
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// any string is stored in this stub, unlike Unity, which throws for a tag that is not
		/// defined in the project
		/// </summary>
		public string tag { get; set; } = "Untagged";

		// Unity 4: reads activeInHierarchy, writes like SetActive
		public bool active {
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		internal bool activeInHierarchy {
			get { return activeSelf && (tr.parentT is null || tr.parentT.go.activeInHierarchy); }
		}

		bool InScene {
			get { return !asset && (tr.parentT is null || tr.parentT.go.InScene); }
		}

		public void SetActive(bool value) {
			activeSelf = value;
			Refresh();
		}

		public void SetActiveRecursively(bool state) {
			SetSelf(this, state);
			Refresh();
		}

		static void SetSelf(GameObject g, bool state) {
			g.activeSelf = state;
			foreach (Transform t in g.tr.children) SetSelf(t.go, state);
		}

		// brings components in line with the active state: Awake/OnEnable on becoming active, OnDisable on leaving
		internal void Refresh() {
			if (destroyed) return;
			bool now = activeInHierarchy && InScene;
			if (now != activeNow) {
				activeNow = now;
				foreach (Component c in components.ToArray()) {
					if (!(c is MonoBehaviour) || c.destroyed) continue;
					if (now) Engine.Activate((MonoBehaviour)c);
					else Engine.Deactivate((MonoBehaviour)c);
					if (activeNow != now) return; // a message changed it again
				}
			}
			foreach (Transform t in tr.children.ToArray()) t.go.Refresh();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(string className) {
			Type type = null;
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
				Type[] types;
				try { types = a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException) { continue; }
				foreach (Type t in types)
					if (t.Name == className && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract) { type = t; break; }
				if (type != null) break;
			}
			if (type == null) {
				Debug.LogError("AddComponent asking for invalid component type '" + className + "'");
				return null;
			}
			return AddComponent(type);
		}

		public Component AddComponent(Type componentType) {
			foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (rc.type != null && FindComponent(rc.type) is null) AddComponent(rc.type);
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.go = this;
			components.Add(c);
			if (activeNow && c is MonoBehaviour) Engine.Activate((MonoBehaviour)c);
			return c;
		}

		internal Component FindComponent(Type type) {
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() where T : Component { return (T)FindComponent(typeof(T)); }

		// depth first over active objects, this one first
		internal void Collect<T>(List<T> found, bool firstOnly) where T : Component {
			if (!activeInHierarchy) return;
			foreach (Component c in components)
				if (c is T) {
					found.Add((T)c);
					if (firstOnly) return;
				}
			foreach (Transform t in tr.children) {
				if (firstOnly && found.Count > 0) return;
				t.go.Collect(found, firstOnly);
			}
		}

		public static GameObject Find(string name) {
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (Object o in live) {
				GameObject g = o as GameObject;
				if (g is null || g.destroyed || !g.activeNow || g.name != first) continue;
				if (name.StartsWith("/") && !(g.tr.parentT is null)) continue;
				if (slash < 0) return g;
				Transform t = g.tr.Find(path.Substring(slash + 1));
				if (!(t is null) && t.go.activeNow) return t.go;
			}
			return null;
		}

		/// <summary>
		/// a tag that is not defined just finds nothing in this stub, unlike Unity, which throws
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) {
			List<GameObject> found = new List<GameObject>();
			foreach (Object o in live) {
				GameObject g = o as GameObject;
				if (!(g is null) && !g.destroyed && g.activeNow && g.tag == tag) found.Add(g);
			}
			return found.ToArray();
		}

		public void SendMessage(string methodName) { Engine.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value) { Engine.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			Engine.Send(this, methodName, value, true, options);
		}

		internal override void DestroyNow() {
			if (destroyed) return;
			foreach (Transform t in tr.children.ToArray()) t.go.DestroyNow();
			foreach (Component c in components.ToArray()) if (!(c is Transform)) c.DestroyNow();
			tr.Detach();
			tr.destroyed = true;
			destroyed = true;
		}
	}
}
