// Stand-in for UnityEngine.Camera: keeps its settings and does the real screen/world projection maths; renders nothing.
using System;

namespace UnityEngine {
	public enum CameraClearFlags { SolidColor = 2, Depth = 3, Nothing = 4 }

	public enum RenderingPath { VertexLit = 0 }

	public sealed class Camera : Behaviour {
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0.019607844f);
		public CameraClearFlags clearFlags { get; set; }
		public RenderingPath renderingPath { get; set; }
		public RenderTexture targetTexture { get; set; }
		// normalised viewport rect
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

		// the first enabled camera tagged "MainCamera"
		public static Camera main {
			get {
				foreach (Camera c in Object.FindObjectsOfType(typeof(Camera)))
					if (c.enabled && c.gameObject.tag == "MainCamera") return c;
				return null;
			}
		}

		float targetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		float targetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		public Rect pixelRect {
			get {
				Rect r = rect;
				return new Rect(r.x * targetWidth, r.y * targetHeight, r.width * targetWidth, r.height * targetHeight);
			}
			set { rect = new Rect(value.x / targetWidth, value.y / targetHeight, value.width / targetWidth, value.height / targetHeight); }
		}

		/// <summary>
		/// This is only read here, as the width of pixelRect over its height, and is 0 when the
		/// height is 0. Unity's Camera.aspect can also be set, which overrides that ratio.
		/// </summary>
		public float aspect {
			get {
				Rect r = pixelRect;
				return r.height != 0 ? r.width / r.height : 0f;
			}
		}

		// nothing is drawn
		public void Render() {}

		// pixel position (origin bottom-left) to a ray from the near plane, through the camera's transform
		public Ray ScreenPointToRay(Vector3 position) {
			Rect r = pixelRect;
			float nx = (position.x - r.x) / r.width * 2f - 1f;
			float ny = (position.y - r.y) / r.height * 2f - 1f;
			Quaternion rot = transform.rotation;
			Vector3 pos = transform.position;
			if (orthographic) {
				Vector3 local = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, nearClipPlane);
				return new Ray(pos + rot * local, rot * Vector3.forward);
			}
			float t = (float)Math.Tan(fieldOfView * Math.PI / 360.0);
			Vector3 dir = new Vector3(nx * t * aspect, ny * t, 1f);
			return new Ray(pos + rot * (dir * nearClipPlane), rot * dir);
		}
	}
}
