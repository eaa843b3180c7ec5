// Part of the stand-in for the Unity engine's value types: an axis-aligned box (Unity 4 API).
namespace UnityEngine
{
	public struct Bounds
	{
		Vector3 m_Center;
		Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			m_Center = center;
			m_Extents = size * 0.5f;
		}

		public Vector3 center  { get { return m_Center; } }
		public Vector3 size    { get { return m_Extents * 2f; } }
		public Vector3 extents { get { return m_Extents; } }
		public Vector3 min     { get { return m_Center - m_Extents; } }
		public Vector3 max     { get { return m_Center + m_Extents; } }

		public override string ToString()
		{
			return string.Format("Center: {0}, Extents: {1}", m_Center, m_Extents);
		}
	}
}
