// Stand-in for UnityEngine.Transform: position, rotation and scale of a GameObject in the scene tree.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// Keeps a tree of transforms. Each one holds local position, rotation and scale and a link to
	/// its parent. Every world value is computed on read by walking up through the parents, and
	/// writes to world values are turned back into local ones. Reparenting detaches the transform
	/// from the old parent's child list, attaches it to the new one, then restores the world pose
	/// it had before.
	/// </summary>
	public class Transform : Component, IEnumerable {
		internal Transform parentT;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		internal Transform() {}

		// setting it keeps the world position, rotation and (as far as it can) scale
		public Transform parent {
			get { return parentT; }
			set {
				for (Transform t = value; !(t is null); t = t.parentT) if (ReferenceEquals(t, this)) return;
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				Detach();
				if (!(value is null)) Attach(value);
				position = p;
				rotation = r;
				localScale = value is null ? s : Div(s, value.lossyScale);
				go.Refresh();
			}
		}

		internal void Attach(Transform p) {
			parentT = p;
			p.children.Add(this);
		}

		internal void Detach() {
			if (!(parentT is null)) parentT.children.Remove(this);
			parentT = null;
		}

		static Vector3 Div(Vector3 a, Vector3 b) {
			return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
		}

		Vector3 ToWorld(Vector3 p) {
			for (Transform t = this; !(t is null); t = t.parentT) p = t.localPosition + t.localRotation * Vector3.Scale(t.localScale, p);
			return p;
		}

		Vector3 ToLocal(Vector3 p) {
			if (!(parentT is null)) p = parentT.ToLocal(p);
			return Div(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
		}

		public Vector3 position {
			get { return parentT is null ? localPosition : parentT.ToWorld(localPosition); }
			set { localPosition = parentT is null ? value : parentT.ToLocal(value); }
		}

		public Quaternion rotation {
			get { return parentT is null ? localRotation : parentT.rotation * localRotation; }
			set { localRotation = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}

		public Vector3 lossyScale { get { return parentT is null ? localScale : Vector3.Scale(parentT.lossyScale, localScale); } }

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value.x, value.y, value.z); }
		}

		public Vector3 localEulerAngles {
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value.x, value.y, value.z); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Matrix4x4 localToWorldMatrix {
			get {
				Matrix4x4 m = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return parentT is null ? m : parentT.localToWorldMatrix * m;
			}
		}

		public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }

		public void LookAt(Transform target) { LookAt(target.position); }

		public void LookAt(Vector3 worldPosition) {
			Vector3 d = worldPosition - position;
			if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, Vector3.up);
		}

		public int childCount { get { return children.Count; } }

		public int GetChildCount() { return children.Count; }

		public Transform GetChild(int index) { return children[index]; }

		// a child by name, or a path of names ("a/b/c") down the tree; inactive children too
		public Transform Find(string name) {
			Transform t = this;
			foreach (string part in name.Split('/')) {
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform c in t.children) if (c.go.name == part) { next = c; break; }
				if (next is null) return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild(string name) { return Find(name); }

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}
}
