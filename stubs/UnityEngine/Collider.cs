// Stand-in for UnityEngine.Collider and MeshCollider: a box (center, size) in local space, hit by rays through its world bounds.
using System;

namespace UnityEngine {
	public class Collider : Component {
		public bool enabled { get; set; } = true;

		// the box this collider covers, in local space; set by the host (or code) as a BoxCollider's
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		// world-space box around the local box, after the transform's position, rotation and scale
		public Bounds bounds {
			get {
				Matrix4x4 m = transform.localToWorldMatrix;
				Vector3 e = size * 0.5f, c = m.MultiplyPoint3x4(center);
				Vector3 ax = new Vector3(m.m00, m.m10, m.m20) * e.x, ay = new Vector3(m.m01, m.m11, m.m21) * e.y, az = new Vector3(m.m02, m.m12, m.m22) * e.z;
				Vector3 ext = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
					Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
				return new Bounds(c, ext * 2f);
			}
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) {
			hitInfo = new RaycastHit();
			if (!enabled) return false;
			Bounds b = bounds;
			float d;
			if (!b.IntersectRay(ray, out d) || d > distance) return false;
			Vector3 p = ray.GetPoint(d), rel = p - b.center, e = b.extents;
			// the face hit is the axis where the point sits furthest out; the uv is its place on that face
			float fx = e.x > 0 ? rel.x / e.x : 0, fy = e.y > 0 ? rel.y / e.y : 0, fz = e.z > 0 ? rel.z / e.z : 0;
			Vector3 n;
			Vector2 uv;
			if (Math.Abs(fx) >= Math.Abs(fy) && Math.Abs(fx) >= Math.Abs(fz)) {
				n = new Vector3(Math.Sign(fx), 0, 0); uv = new Vector2(fz, fy);
			} else if (Math.Abs(fy) >= Math.Abs(fz)) {
				n = new Vector3(0, Math.Sign(fy), 0); uv = new Vector2(fx, fz);
			} else {
				n = new Vector3(0, 0, Math.Sign(fz)); uv = new Vector2(fx, fy);
			}
			hitInfo.point = p;
			hitInfo.normal = n;
			hitInfo.distance = d;
			hitInfo.textureCoord = new Vector2((uv.x + 1f) * 0.5f, (uv.y + 1f) * 0.5f);
			hitInfo.collider = this;
			return true;
		}
	}

	public sealed class MeshCollider : Collider {
		public bool convex { get; set; }
	}
}
