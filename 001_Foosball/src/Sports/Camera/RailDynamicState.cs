/*
 * Slides the camera along a straight segment toward the point nearest the target, pushed further
 * along the rail when the target is close to it. The camera turns toward a look point held at
 * height 3. Rail direction and length are cached from the endpoints in the constructor, and again
 * in OnGUI whenever an endpoint changes.
 */
using UnityEngine;
using JalbeVio;
namespace Sports.Camera {
	/// <summary>
	/// Moves the camera on an invisible rail
	/// </summary>
	public class RailDynamicState : CameraState {

		#region Fields

		 Vector3 m_RailStart = Vector3.zero;

		 Vector3 m_RailEnd = Vector3.zero;

		 float m_DesiredDist = 1.0f;

		 float m_SmoothFactor;

		 bool m_KeepPerpendicular;

		 Vector3 m_RailDir = Vector3.forward;

		 float m_RailLength = 1.0f;

		 Vector3 m_TargetDir = Vector3.right;
		
		 Vector3 m_TargetProjection = Vector3.zero;

		 Vector3 m_LookTarget;

		#endregion
		#region Constructors

		public RailDynamicState(Transform target, Vector3 railStart, Vector3 railEnd, float desiredDist, float smoothFactor, bool keepPerpendicular) :base(target) {
			m_RailStart = railStart;
			m_RailEnd = railEnd;
			m_RailDir = m_RailEnd - m_RailStart;
			m_RailLength = m_RailDir.magnitude;
			m_RailDir = m_RailDir.NormalizedSafe();
			m_DesiredDist = desiredDist;
			m_SmoothFactor = smoothFactor;
			m_KeepPerpendicular = keepPerpendicular;
		}

		#endregion

		#region Properties

		public bool KeepPerpendicular {
			get { return m_KeepPerpendicular; }
			set { m_KeepPerpendicular = value; }
		}

		#endregion

		#region Methods

		public override void Update () {
			m_TargetDir = m_Target.position - m_RailStart;
			float distAlongRail = Vector3.Dot(m_TargetDir, m_RailDir);

			if(m_KeepPerpendicular) {
				// This is built from the unclamped distance, so the offset is the target's
				// component perpendicular to the rail. Adding that offset to the camera position
				// makes the camera face across the rail rather than at the target.
				m_LookTarget = m_Camera.transform.position + ((m_Target.position - m_RailStart)
				                                              - distAlongRail * m_RailDir);
				m_LookTarget.y = 3;
			}
			else {
				m_LookTarget = m_Target.position;
				m_LookTarget.y = 3;
			}
			
			// Clamping to [0, rail length] keeps the base goal between the endpoints.
			if ( distAlongRail < 0.0f )
				distAlongRail = 0.0f;
			else if ( distAlongRail > m_RailLength )
				distAlongRail = m_RailLength;
			
			m_TargetProjection = m_RailStart;
			m_TargetProjection += distAlongRail * m_RailDir;


			// Compute horizontal distance to target
			Vector3 targetTargetProjection = m_Target.position - m_TargetProjection;
			// m_DesiredDist is compared with a squared length and has the squared z gap subtracted
			// from it, so here it acts as a squared distance. A value of 4 with a z gap of 1
			// shifts the goal by sqrt(3), about 1.73, along the rail. A z gap of 2 or more gives
			// no shift. The shift is added after the clamp, so it can place the goal past the rail
			// end.
			float sqrTerrDim = targetTargetProjection.sqrMagnitude;
			if (sqrTerrDim < m_DesiredDist + 2.0f)
				m_TargetProjection += (Mathf.Sqrt(Mathf.Max(0.0f, m_DesiredDist - targetTargetProjection.z * targetTargetProjection.z))) * m_RailDir;

			
			// Apply
			m_Camera.transform.MoveTowards(m_TargetProjection, m_SmoothFactor);
			
			// The perpendicular mode turns at once; the other mode eases toward the look point
			// using the movement smoothing factor.
			if (m_KeepPerpendicular) {
				m_Camera.transform.LookAt(m_LookTarget);
			}
			else {
				m_Camera.transform.SmoothLookAt(m_LookTarget, m_SmoothFactor);
			}

		}

		public override void OnGUI () {
			GUILayout.BeginHorizontal( GUILayout.Height(25.0f));
			{
				Vector3 railStart = GUILayoutTools.VectorField("RailStart", m_RailStart);
				if ( m_RailStart != railStart){
					m_RailStart = railStart;
					m_RailDir = m_RailEnd - m_RailStart;
					m_RailLength = m_RailDir.magnitude;
					m_RailDir = m_RailDir.NormalizedSafe();
				}
				Vector3 railEnd = GUILayoutTools.VectorField("RailEnd", m_RailEnd);
				
				if ( m_RailEnd != railEnd){
					m_RailEnd = railEnd;
					m_RailDir = m_RailEnd - m_RailStart;
					m_RailLength = m_RailDir.magnitude;
					m_RailDir = m_RailDir.NormalizedSafe();
				}

				m_DesiredDist = GUILayoutTools.FloatField("DesiredDist", m_DesiredDist);
				m_SmoothFactor = GUILayoutTools.FloatField("SmoothFactor", m_SmoothFactor);
				m_KeepPerpendicular = GUILayout.Toggle( m_KeepPerpendicular, "KeepPerpendicular");				
			}
			GUILayout.EndHorizontal();
		}
		
		public override void OnDrawGizmos () {
			if ( Application.isPlaying == false) 
				return;
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(m_RailStart, m_RailEnd);
		}
		
		#endregion
	}
}
