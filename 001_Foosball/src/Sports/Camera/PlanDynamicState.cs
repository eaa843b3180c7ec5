using UnityEngine;
using JalbeVio;

namespace Sports.Camera {
	/// <summary>
	/// Keeps the camera on the rectangle origin + [0..1]·Right + [0..1]·Up. It then sets it a fixed
	/// distance from the target, along the line from the target through the clamped point.
	/// </summary>
	internal class PlanDynamicState : CameraState {

		#region Fields

		Vector3 m_PlanOrigin = Vector3.zero;

		Vector3 m_PlanRight;

		Vector3 m_PlanUp;

		float m_DesiredDist = 1.0f;

		float m_SmoothFactor = 0.01f;

		Vector3 m_Right = Vector3.right;

		Vector3 m_Up = Vector3.up;

		float m_RightLength = 1.0f;

		float m_UpLength = 1.0f;

		Vector3 m_TargetDir = Vector3.right;

		Vector3 m_TargetProjection = Vector3.zero;

		Vector3 m_LookTarget;
		#endregion
		#region Constructors

		public PlanDynamicState(Transform target, Vector3 planOrigin, Vector3 planRight, Vector3 planUp, float desiredDist, float smoothFactor) :base(target){
			m_PlanOrigin = planOrigin;
			m_PlanRight = planRight;
			m_Right = m_PlanRight.NormalizedSafe();
			m_RightLength = m_PlanRight.magnitude;
			m_PlanUp = planUp;
			m_Up = m_PlanUp.NormalizedSafe();
			m_UpLength = m_PlanUp.magnitude;
			// The stored value is the requested distance, and Update uses it
			// directly as a length; e.g. 3 is stored as 3.
			m_DesiredDist = desiredDist;
			// The smoothing used is the 0.01 default plus the argument; e.g. 0.05 gives 0.06, and
			// 0 still gives 0.01.
			m_SmoothFactor += smoothFactor;
		}

		#endregion

		#region Methods

		public override void Update () {
			m_TargetDir = m_Target.position - m_PlanOrigin;  // Vector3 between the origin and the target
			
			// Clamping to [0, length] keeps the point inside the rectangle, so a target past an
			// edge maps onto that edge. The sum is only a true projection when Right and Up are
			// perpendicular.
			float distRight = Mathf.Clamp(Vector3.Dot(m_TargetDir, m_Right), 0.0f, m_RightLength);
			float distUp = Mathf.Clamp(Vector3.Dot(m_TargetDir, m_Up), 0.0f, m_UpLength);
			
			// Projection of the target point on the plane
			m_TargetProjection = m_PlanOrigin;
			m_TargetProjection += distRight * m_Right;  // add the vector representing the projection of m_TargetDir on the Right vector
			m_TargetProjection += distUp * m_Up;  // add the vector representing the projection of m_TargetDir on the Up vector

			Vector3 targetProjToTarget = m_TargetProjection - m_Target.position;
			// The goal lies m_DesiredDist from the target, toward the plane point. E.g. a target 4
			// units off the plane with 3 stored puts the goal 1 unit short of the plane.
			targetProjToTarget = targetProjToTarget.NormalizedSafe() * m_DesiredDist;


			m_TargetProjection = m_Target.position + targetProjToTarget;
			
			// Apply
			m_Camera.transform.MoveTowards(m_TargetProjection, m_SmoothFactor);  // move the camera to the projection of the target on the plan
			m_LookTarget = m_Target.position;
			m_Camera.transform.LookAt(m_LookTarget, Vector3.up);
		}

		public override void OnGUI () {
			GUILayout.BeginHorizontal( GUILayout.Height(25.0f));
			{
				m_PlanOrigin = GUILayoutTools.VectorField("Origin", m_PlanOrigin);
				Vector3 planRight = GUILayoutTools.VectorField("Right", m_PlanRight);
				// Unit vector and length are recomputed only on an edit, so they stay in step with
				// m_PlanRight.
				if ( m_PlanRight != planRight){
					m_PlanRight = planRight;
					m_Right = m_PlanRight.NormalizedSafe();
					m_RightLength = m_PlanRight.magnitude;
				}
				Vector3 planUp = GUILayoutTools.VectorField("Up", m_PlanUp);
				if ( m_PlanUp != planUp){
					m_PlanUp = planUp;
					m_Up = m_PlanUp.NormalizedSafe();
					m_UpLength = m_PlanUp.magnitude;
				}
				// This field shows and edits the stored distance directly.
				m_DesiredDist = GUILayoutTools.FloatField("DesiredDistance", m_DesiredDist);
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
			Gizmos.color = Color.yellow;
			// The sphere radius is the stored value, i.e. the distance given to the
			// constructor.
			Gizmos.DrawWireSphere(m_Target.position, m_DesiredDist);
		}
		
		#endregion
	}
}
