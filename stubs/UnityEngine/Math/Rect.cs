// Part of the stand-in for the Unity engine's value types: a 2D rectangle (Unity 4 API).
using System.Globalization;

namespace UnityEngine
{
	public struct Rect
	{
		float m_XMin;
		float m_YMin;
		float m_Width;
		float m_Height;

		public Rect(float left, float top, float width, float height)
		{
			m_XMin = left; m_YMin = top; m_Width = width; m_Height = height;
		}

		public Rect(Rect source) : this(source.x, source.y, source.width, source.height) { }

		public float x      { get { return m_XMin; } set { m_XMin = value; } }
		public float y      { get { return m_YMin; } set { m_YMin = value; } }
		public float width  { get { return m_Width; } set { m_Width = value; } }
		public float height { get { return m_Height; } set { m_Height = value; } }

		/// <summary>
		/// These edges are read-only in this stub. Unity gives each edge a setter that moves only
		/// that edge and adjusts width or height to match.
		/// </summary>
		public float xMin { get { return m_XMin; } }
		public float yMin { get { return m_YMin; } }
		public float xMax { get { return m_Width + m_XMin; } }
		public float yMax { get { return m_Height + m_YMin; } }

		// Lower edges inside, upper edges outside, as in Unity.
		public bool Contains(Vector2 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public bool Contains(Vector3 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
		}
	}
}
