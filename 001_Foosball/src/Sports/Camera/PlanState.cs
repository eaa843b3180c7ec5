/*
 * Moves the camera toward the target's projection onto an unbounded plane and turns it to face the
 * target. Update reads unit axes that the constructor and OnGUI derive from the raw edge vectors.
 * The raw edges are only used to draw the outline gizmo.
 */
using UnityEngine;
using JalbeVio;

namespace Sports.Camera {
	/// <summary>
	/// Positions the camera at the best "framing" on a plan. Helps for 3D to 2D sidescroller games.
	/// </summary>
	public class PlanState : CameraState {

		#region Fields

		 float m_SmoothFactor = 0.01f;

		 Vector3 m_PlanOrigin = Vector3.zero;

		 Vector3 m_PlanRight = Vector3.right;

		 Vector3 m_PlanUp = Vector3.up;

		 Vector3 m_Right = Vector3.right;

		 Vector3 m_Up = Vector3.up;

		 Vector3 m_TargetDir = Vector3.right;

		 Vector3 m_TargetProjection = Vector3.zero;

		#endregion

		#region Constructors

		public PlanState(Transform target, Vector3 planOrigin, Vector3 planRight, Vector3 planUp, float smoothFactor) :base(target){
			m_PlanOrigin = planOrigin;
			m_PlanRight = planRight;
			m_PlanUp = planUp;

			m_Right = m_PlanRight.NormalizedSafe();
			m_Up = m_PlanUp.NormalizedSafe();
			// The stored smoothing is 0.01 plus the argument.
			m_SmoothFactor += smoothFactor;
		}

		#endregion

		#region Methods

		public override void Update () {
			m_TargetDir = m_Target.position - m_PlanOrigin;
			m_TargetProjection = m_PlanOrigin;
			// Nothing is clamped, so the goal follows the target across the whole plane. For
			// example, an origin at zero with x and y axes puts the goal for a target at (3,2,5)
			// at (3,2,0); this holds when the axes are perpendicular.
			m_TargetProjection += Vector3.Dot( m_TargetDir, m_Right) * m_Right;
			m_TargetProjection += Vector3.Dot( m_TargetDir, m_Up) * m_Up;
			
			// Apply
			m_Camera.transform.MoveTowards(m_TargetProjection, m_SmoothFactor);
			m_Camera.transform.LookAt(m_Target.position, Vector3.up);
		}

		public override void OnGUI () {
			GUILayout.BeginHorizontal( GUILayout.Height(25.0f));
			{
				m_PlanOrigin = GUILayoutTools.VectorField("Origin", m_PlanOrigin);
				Vector3 planRight = GUILayoutTools.VectorField("Right", m_PlanRight);

				// Changing an edge re-derives its unit axis, since Update projects onto the unit
				// axes and not onto the raw edges.
				if ( m_PlanRight != planRight){
					m_PlanRight = planRight;
					m_Right = m_PlanRight.NormalizedSafe();
				}

				Vector3 planUp = GUILayoutTools.VectorField("Up", m_PlanUp);
				if ( m_PlanUp != planUp){
					m_PlanUp = planUp;
					m_Up = m_PlanUp.NormalizedSafe();
				}

				m_SmoothFactor = GUILayoutTools.FloatField("SmoothFactor", m_SmoothFactor);
			}
			GUILayout.EndHorizontal();
		}
		
		public override void OnDrawGizmos () {
			if ( Application.isPlaying == false) 
				return;

			Gizmos.color = Color.red;
			Gizmos.DrawLine(m_PlanOrigin, m_PlanOrigin + m_PlanRight);
			Gizmos.DrawLine(m_PlanOrigin, m_PlanOrigin + m_PlanUp);
			Gizmos.DrawLine(m_PlanOrigin + m_PlanRight, m_PlanOrigin + m_PlanRight + m_PlanUp);
			Gizmos.DrawLine(m_PlanOrigin + m_PlanUp, m_PlanOrigin + m_PlanRight + m_PlanUp);
		}
		
		#endregion
	}
}
