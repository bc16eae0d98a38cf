// Stand-in for UnityEngine.Rect: a 2D rectangle value (x, y, width, height).
using System.Globalization;

namespace UnityEngine {
	public struct Rect {
		float m_x, m_y, m_width, m_height;

		public Rect(float left, float top, float width, float height) {
			m_x = left; m_y = top; m_width = width; m_height = height;
		}

		public static Rect MinMaxRect(float left, float top, float right, float bottom) {
			return new Rect(left, top, right - left, bottom - top);
		}

		public void Set(float left, float top, float width, float height) {
			m_x = left; m_y = top; m_width = width; m_height = height;
		}

		public float x { get { return m_x; } set { m_x = value; } }
		public float y { get { return m_y; } set { m_y = value; } }
		public float width { get { return m_width; } set { m_width = value; } }
		public float height { get { return m_height; } set { m_height = value; } }

		/// <summary>
		/// No setter here; Unity's center can also be assigned, which moves the rect and keeps its
		/// size.
		/// </summary>
		public Vector2 center { get { return new Vector2(m_x + m_width / 2f, m_y + m_height / 2f); } }

		// setting a min keeps the max where it was; setting a max changes the size
		public float xMin { get { return m_x; } set { float oldxmax = xMax; m_x = value; m_width = oldxmax - m_x; } }
		public float yMin { get { return m_y; } set { float oldymax = yMax; m_y = value; m_height = oldymax - m_y; } }
		public float xMax { get { return m_width + m_x; } set { m_width = value - m_x; } }
		public float yMax { get { return m_height + m_y; } set { m_height = value - m_y; } }

		public bool Contains(Vector2 point) {
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}
		public bool Contains(Vector3 point) {
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
		}
	}
}
