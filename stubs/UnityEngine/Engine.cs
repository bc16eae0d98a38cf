// The host's handle on the engine stand-in (no Unity counterpart): runs frames in Unity's order and resets all engine state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		internal class Invocation {
			internal MonoBehaviour target;
			internal string name;
			internal float due;
		}

		internal static List<Invocation> invokes = new List<Invocation>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		static Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		static bool endOfFrame;
		static Event repaint;

		// one frame, in Unity's order
		public static void Step(float deltaTime) {
			Time.frameCount++;
			// the host's frame time scaled by timeScale with no upper limit, unlike Unity, which
			// caps deltaTime at Time.maximumDeltaTime
			Time.deltaTime = deltaTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.realtimeSinceStartup += deltaTime;
			Input.NextFrame();
			foreach (Object o in Object.Snapshot()) {
				Component c = o as Component;
				if (!(c is null) && !c.destroyed && c.go.activeNow) c.OnEngineFrame();
			}
			// no FixedUpdate or physics step runs in this frame, unlike Unity, which runs those
			// before Update
			RunStarts();
			Broadcast("Update");
			foreach (Invocation i in invokes.Where(i => i.due <= Time.time).OrderBy(i => i.due).ToArray()) {
				if (!invokes.Remove(i) || i.target.destroyed) continue;
				Call(i.target, i.name);
			}
			RunCoroutines();
			Broadcast("LateUpdate");
			if (!(Event.current is null) && !ReferenceEquals(Event.current, repaint)) Broadcast("OnGUI");
			repaint = new Event();
			repaint.type = EventType.Repaint;
			Event.current = repaint;
			Broadcast("OnGUI");
			// OnPostRender comes after OnGUI here, whereas Unity renders the scene, with
			// OnPostRender, before its GUI pass
			foreach (Object o in Object.Snapshot()) {
				MonoBehaviour mb = o as MonoBehaviour;
				if (!(mb is null) && Runs(mb)) {
					Camera cam = mb.go.camera;
					if (!IsNull(cam) && cam.enabled) Call(mb, "OnPostRender");
				}
			}
			endOfFrame = true;
			RunCoroutines();
			endOfFrame = false;
			// a pending Destroy takes effect only here, after OnGUI, OnPostRender and end-of-frame
			// coroutines, whereas Unity completes it after the update loop and before rendering
			foreach (KeyValuePair<Object, float> d in destroys.ToArray()) {
				if (d.Value > Time.time) continue;
				destroys.Remove(d);
				if (!d.Key.destroyed) d.Key.DestroyNow();
			}
			Input.inputString = "";
			Object.live.RemoveAll(o => o.destroyed);
		}

		// back to a fresh start: no objects, time 0, no input, no pending calls, default settings
		public static void Reset() {
			foreach (Object o in Object.live) o.destroyed = true;
			Object.live.Clear();
			Object.dontDestroy.Clear();
			Object.nextID = 0;
			invokes.Clear();
			coroutines.Clear();
			destroys.Clear();
			endOfFrame = false;
			repaint = null;
			Event.current = null;
			GUI.enabled = true;
			Gizmos.color = Color.white;
			Gizmos.drawn.Clear();
			GUILayout.drawn.Clear();
			GUILayout.clicks.Clear();
			RenderTexture.active = null;
			Time.time = Time.deltaTime = Time.realtimeSinceStartup = 0;
			Time.timeScale = 1;
			Time.frameCount = 0;
			Input.Reset();
			Screen.width = 1024;
			Screen.height = 768;
			Application.Reset();
			PlayerPrefs.Reset();
			Resources.Reset();
		}

		static bool IsNull(Object o) { return Object.IsNull(o); }

		static bool Runs(MonoBehaviour mb) { return mb.started && mb.enableCalled && !mb.destroyed; }

		static void Broadcast(string message) {
			foreach (Object o in Object.Snapshot()) {
				MonoBehaviour mb = o as MonoBehaviour;
				if (!(mb is null) && Runs(mb)) Call(mb, message);
			}
		}

		static void RunStarts() {
			while (true) {
				MonoBehaviour[] due = Object.live.OfType<MonoBehaviour>().Where(mb => mb.enableCalled && !mb.started && !mb.destroyed).ToArray();
				if (due.Length == 0) return;
				foreach (MonoBehaviour mb in due) {
					if (mb.started || !mb.enableCalled || mb.destroyed) continue;
					mb.started = true;
					if (!Doomed(mb)) Call(mb, "Start");
				}
			}
		}

		static bool Doomed(MonoBehaviour mb) {
			if (mb.doomed) return true;
			for (Transform t = mb.go.tr; !(t is null); t = t.parentT) if (t.go.doomed) return true;
			return false;
		}

		// scripts run in play mode, and in edit mode only with [ExecuteInEditMode]
		static bool Runnable(MonoBehaviour mb) {
			return Application.isPlaying || mb.GetType().IsDefined(typeof(ExecuteInEditMode), false);
		}

		internal static void Activate(MonoBehaviour mb) {
			if (!Runnable(mb)) return;
			if (!mb.awoken) {
				mb.awoken = true;
				Call(mb, "Awake");
				if (mb.destroyed || !mb.go.activeNow) return;
			}
			if (mb.enabled && !mb.enableCalled) {
				mb.enableCalled = true;
				Call(mb, "OnEnable");
			}
		}

		internal static void Deactivate(MonoBehaviour mb) {
			StopCoroutines(mb);
			if (!mb.enableCalled) return;
			mb.enableCalled = false;
			Call(mb, "OnDisable");
		}

		internal static void EnabledChanged(MonoBehaviour mb) {
			if (mb.destroyed || !mb.go.activeNow || !mb.awoken) return;
			if (mb.enabled && !mb.enableCalled) {
				mb.enableCalled = true;
				Call(mb, "OnEnable");
			} else if (!mb.enabled && mb.enableCalled) {
				mb.enableCalled = false;
				Call(mb, "OnDisable");
			}
		}

		// before the component goes: OnDisable, OnDestroy, and its invokes and coroutines stop
		internal static void Kill(MonoBehaviour mb) {
			Deactivate(mb);
			if (mb.awoken) Call(mb, "OnDestroy");
			invokes.RemoveAll(i => ReferenceEquals(i.target, mb));
			StopCoroutines(mb);
		}

		// a method by name with any accessibility, in the class or a base class (the nearest wins)
		internal static MethodInfo FindMethod(Type type, string name, int parameters) {
			var key = (type, name, parameters);
			MethodInfo found;
			if (methods.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethodDefinition) { found = m; break; }
			methods[key] = found;
			return found;
		}

		// an exception in a script is logged and the frame goes on, as in Unity
		static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args) {
			try {
				return m.Invoke(mb, args);
			} catch (TargetInvocationException e) {
				Debug.Exception(e.InnerException);
			}
			return null;
		}

		static void Call(MonoBehaviour mb, string name) {
			MethodInfo m = FindMethod(mb.GetType(), name, 0);
			if (m != null) Invoke(mb, m, null);
		}

		// SendMessage: every MonoBehaviour on the object; a receiver without a parameter takes a call with a value too
		internal static void Send(GameObject g, string name, object value, bool hasValue, SendMessageOptions options) {
			bool received = false;
			if (!g.activeNow) return; // not sent to inactive objects
			foreach (Component c in g.components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb is null || mb.destroyed) continue;
				MethodInfo one = FindMethod(mb.GetType(), name, 1);
				if (one != null && (value == null || one.GetParameters()[0].ParameterType.IsInstanceOfType(value))) {
					Invoke(mb, one, new object[] { value });
					received = true;
					continue;
				}
				MethodInfo none = FindMethod(mb.GetType(), name, 0);
				if (none != null) {
					Invoke(mb, none, null);
					received = true;
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		internal static void AddInvoke(MonoBehaviour mb, string name, float time) {
			if (FindMethod(mb.GetType(), name, 0) == null) {
				Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
				return;
			}
			Invocation i = new Invocation();
			i.target = mb;
			i.name = name;
			i.due = Time.time + time;
			invokes.Add(i);
		}

		// runs the routine at once up to its first yield
		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine) {
			if (routine == null) {
				Debug.LogError("Coroutine couldn't be started: the routine is null.");
				return null;
			}
			if (!mb.go.activeNow) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.owner = mb;
			co.routine = routine;
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co) {
			bool more = false;
			try {
				more = co.routine.MoveNext();
			} catch (Exception e) {
				Debug.Exception(e);
			}
			if (co.done) return;
			if (!more) {
				co.done = true;
				coroutines.Remove(co);
				// a coroutine waiting on this one goes on at once
				foreach (Coroutine waiting in coroutines.ToArray()) if (ReferenceEquals(waiting.wait, co) && !waiting.done) Advance(waiting);
				return;
			}
			co.wait = co.routine.Current;
			co.frame = Time.frameCount + 1;
			if (co.wait is WaitForEndOfFrame) co.frame = endOfFrame ? Time.frameCount + 1 : Time.frameCount;
			if (co.wait is WaitForSeconds) co.until = Time.time + ((WaitForSeconds)co.wait).seconds;
		}

		static bool Ready(Coroutine co) {
			if (co.wait is WaitForEndOfFrame) return endOfFrame && Time.frameCount >= co.frame;
			if (endOfFrame || Time.frameCount < co.frame) return false;
			if (co.wait is WaitForSeconds) return Time.time >= co.until;
			if (co.wait is WWW) return ((WWW)co.wait).isDone;
			if (co.wait is AsyncOperation) return ((AsyncOperation)co.wait).isDone;
			if (co.wait is Coroutine) return ((Coroutine)co.wait).done;
			return true;
		}

		static void RunCoroutines() {
			foreach (Coroutine co in coroutines.ToArray()) if (!co.done && Ready(co)) Advance(co);
		}

		static void StopCoroutines(MonoBehaviour mb) {
			foreach (Coroutine co in coroutines.ToArray())
				if (ReferenceEquals(co.owner, mb)) {
					co.done = true;
					coroutines.Remove(co);
				}
		}
	}
}
