/*
 * Moves the camera toward the target's projection onto a bounded rectangle spanned by an origin
 * and two edge vectors, then aims it at the target without turning sideways. The constructor and
 * OnGUI both keep the unit axes and edge lengths in step with the raw edge vectors, and Update
 * reads them every frame. OnDrawGizmos outlines the same rectangle during play.
 */
using UnityEngine;
using JalbeVio;

namespace Sports.Camera {
	public class PlanLimitedState : CameraState {

		#region Fields
		
		 Vector3 m_PlanOrigin = Vector3.zero;
		
		 Vector3 m_PlanRight;
		
		 Vector3 m_PlanUp;
		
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
		
		/// <summary>
		/// The stored smoothing is 0.01 plus the argument, so passing 0.05 gives 0.06.
		/// </summary>
		public PlanLimitedState(Transform target, Vector3 planOrigin, Vector3 planRight, Vector3 planUp, float smoothFactor) :base(target){
			m_PlanOrigin = planOrigin;
			m_PlanRight = planRight;
			m_Right = m_PlanRight.NormalizedSafe();
			m_RightLength = m_PlanRight.magnitude;
			m_PlanUp = planUp;
			m_Up = m_PlanUp.NormalizedSafe();
			m_UpLength = m_PlanUp.magnitude;
			m_SmoothFactor += smoothFactor;
		}
		
		#endregion
		
		#region Methods
		
		public override void Update () {
			m_TargetDir = m_Target.position - m_PlanOrigin;  // Vector3 between the origin and the target
			
			// Clamping each coordinate to [0, edge length] keeps the goal inside the rectangle;
			// with a Right edge of (4,0,0) and a target 6 units along it, distRight becomes 4. The
			// axes are handled separately, so the sum is a true projection only when Right and Up
			// are perpendicular.
			float distRight = Mathf.Clamp(Vector3.Dot(m_TargetDir, m_Right), 0.0f, m_RightLength);
			float distUp = Mathf.Clamp(Vector3.Dot(m_TargetDir, m_Up), 0.0f, m_UpLength);
			
			// Projection of the target point on the plane
			m_TargetProjection = m_PlanOrigin;
			m_TargetProjection += distRight * m_Right;  // add the vector representing the projection of m_TargetDir on the Right vector
			m_TargetProjection += distUp * m_Up;  // add the vector representing the projection of m_TargetDir on the Up vector

			// Apply
			m_Camera.transform.MoveTowards(m_TargetProjection, m_SmoothFactor);  // move the camera to the projection of the target on the plan

			// Keeping the camera's own x gives the view direction no x part, so the camera pitches
			// toward the target but never yaws after it.
			m_LookTarget = new Vector3(m_Camera.transform.position.x, m_Target.position.y, m_Target.position.z); 

			m_Camera.transform.LookAt(m_LookTarget, Vector3.up);
		}
		
		public override void OnGUI () {
			GUILayout.BeginHorizontal( GUILayout.Height(25.0f));
			{
				m_PlanOrigin = GUILayoutTools.VectorField("Origin", m_PlanOrigin);
				Vector3 planRight = GUILayoutTools.VectorField("Right", m_PlanRight);
				
				// Only a changed edge recomputes its unit axis and length, which Update's clamp
				// depends on.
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
