// Stand-in for UnityEngine.Bounds: an axis-aligned box value (center and extents).
using System;

namespace UnityEngine {
	public struct Bounds {
		Vector3 m_Center;
		Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

		/// <summary>
		/// Read-only here. Unity's Bounds also lets center, size, extents, min and max be set.
		/// </summary>
		public Vector3 center { get { return m_Center; } }
		public Vector3 size { get { return m_Extents * 2f; } }
		public Vector3 extents { get { return m_Extents; } }
		public Vector3 min { get { return m_Center - m_Extents; } }
		public Vector3 max { get { return m_Center + m_Extents; } }

		// slab test; distance is along ray.direction from ray.origin (0 when the origin is inside)
		public bool IntersectRay(Ray ray, out float distance) {
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			Vector3 o = ray.origin, d = ray.direction, lo = min, hi = max;
			for (int i = 0; i < 3; i++) {
				float oi = i == 0 ? o.x : i == 1 ? o.y : o.z;
				float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
				float l = i == 0 ? lo.x : i == 1 ? lo.y : lo.z;
				float h = i == 0 ? hi.x : i == 1 ? hi.y : hi.z;
				if (Math.Abs(di) < 1e-8f) {
					if (oi < l || oi > h) { distance = 0; return false; }
					continue;
				}
				float t1 = (l - oi) / di, t2 = (h - oi) / di;
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
				tmin = Math.Max(tmin, t1);
				tmax = Math.Min(tmax, t2);
			}
			if (tmax < 0 || tmin > tmax) { distance = 0; return false; }
			distance = Math.Max(tmin, 0);
			return true;
		}
	}
}
