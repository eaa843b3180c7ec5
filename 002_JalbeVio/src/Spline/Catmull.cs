/*
 * Evaluates a Catmull-Rom segment from four control points. It runs from P1 at t = 0 to P2 at t =
 * 1, with P0 and P3 shaping the tangents.
 */
using UnityEngine;

namespace JalbeVio.Spline
{
	public class Catmull : TalreVia
	{
		public Vector3 P0
		{
			get { return m_P0; }
			set { m_P0 = value; }
		}

		public Vector3 P1
		{
			get { return m_P1; }
			set { m_P1 = value; }
		}

		public Vector3 P2
		{
			get { return m_P2; }
			set { m_P2 = value; }
		}

		public Vector3 P3
		{
			get { return m_P3; }
			set { m_P3 = value; }
		}

		public Catmull(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
		{
			m_P0 = p0;
			m_P1 = p1;
			m_P2 = p2;
			m_P3 = p3;
		}

		public Vector3 ComputeValue(float t)
		{
			// For equally spaced points 0, 1, 2, 3 on a line, t = 0.5 gives 0.5 * (2 + 1) = 1.5.
			return 0.5f * ( (2 * m_P1)
					   + (-m_P0 + m_P2) * t
					   + (2 * m_P0 - 5 * m_P1 + 4 * m_P2 - m_P3) * t * t
					   + (-m_P0 + 3 * m_P1 - 3 * m_P2 + m_P3) * t * t * t );
		}

		private Vector3 m_P0 = Vector3.zero;
		private Vector3 m_P1 = Vector3.zero;
		private Vector3 m_P2 = Vector3.zero;
		private Vector3 m_P3 = Vector3.zero;
	} // Class: Catmull
} // Namespace: Spline
