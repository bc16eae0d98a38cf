// Stand-in for UnityEngine.Component: a part attached to a GameObject, with Unity's shortcut properties.
using System.Collections.Generic;

namespace UnityEngine {
	public class Component : Object {
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.tr; } }
		public Animation animation { get { return go.animation; } }
		public Camera camera { get { return go.camera; } }
		public Collider collider { get { return go.collider; } }
		public Renderer renderer { get { return go.renderer; } }

		public T GetComponent<T>() where T : Component { return go.GetComponent<T>(); }

		public T GetComponentInChildren<T>() where T : Component {
			List<T> found = new List<T>();
			go.Collect(found, true);
			return found.Count > 0 ? found[0] : null;
		}

		public T[] GetComponentsInChildren<T>() where T : Component {
			List<T> found = new List<T>();
			go.Collect(found, false);
			return found.ToArray();
		}

		public void SendMessage(string methodName) { Engine.Send(go, methodName, null, false, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, SendMessageOptions options) { Engine.Send(go, methodName, null, false, options); }

		// called once a frame while its GameObject is active, after Time has advanced and before Start/Update
		internal virtual void OnEngineFrame() {}

		internal override void DestroyNow() {
			if (destroyed) return;
			if (this is Transform) {
				Debug.LogError("Can't destroy Transform component of '" + name + "'.");
				return;
			}
			if (this is MonoBehaviour) Engine.Kill((MonoBehaviour)this);
			go.components.Remove(this);
			destroyed = true;
		}
	}
}
