/*
 * Slides the camera along a straight segment toward the rail point nearest the target, never past
 * either endpoint. It turns the camera either toward the target or straight across the rail. The
 * constructor and OnGUI cache the unit direction and length from the endpoints, and Update reads
 * them each frame.
 */
using UnityEngine;
using JalbeVio;
namespace Sports.Camera {
	/// <summary>
	/// Moves the camera on an invisible rail
	/// </summary>
	public class RailLimitedState : CameraState {

		#region Fields

		Vector3 m_RailStart = Vector3.zero;
		
		Vector3 m_RailEnd = Vector3.zero;
		
		float m_SmoothFactor;
		
		bool m_KeepPerpendicular;
		
		Vector3 m_RailDir = Vector3.forward;
		
		float m_RailLength = 1.0f;
		
		Vector3 m_TargetDir = Vector3.right;
		
		Vector3 m_TargetProjection = Vector3.zero;

		 Vector3 m_LookTarget;
		#endregion 
		 
		#region Constructors

		public RailLimitedState(Transform target, Vector3 railStart, Vector3 railEnd, float SmoothFactor, bool KeepPerpendicular) :base(target) {
			m_RailStart = railStart;
			m_RailEnd = railEnd;
			m_RailDir = m_RailEnd - m_RailStart;
			m_RailLength = m_RailDir.magnitude;
			m_RailDir = m_RailDir.NormalizedSafe();
			m_SmoothFactor = SmoothFactor;
			m_KeepPerpendicular = KeepPerpendicular;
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
			
			// This uses distAlongRail before it is clamped below, so the offset stays the target's
			// perpendicular component even when the target is beyond an end. Adding that offset to
			// the camera position makes the camera look straight across the rail.
			if(m_KeepPerpendicular) {
				m_LookTarget = m_Camera.transform.position + ((m_Target.position - m_RailStart)
				                                         - distAlongRail * m_RailDir);
			}
			else {
				m_LookTarget = m_Target.position;
			}

			// With a rail of length 10, a target 12 units along it puts the goal at the end point,
			// and a target at -2 puts it at the start.
			if ( distAlongRail < 0.0f )
				distAlongRail = 0.0f;
			else if ( distAlongRail > m_RailLength )
				distAlongRail = m_RailLength;
			
			m_TargetProjection = m_RailStart;
			m_TargetProjection += distAlongRail * m_RailDir;
			
			// Apply
			m_Camera.transform.MoveTowards(m_TargetProjection, m_SmoothFactor);
			
			if (m_KeepPerpendicular) {
				m_Camera.transform.LookAt(m_LookTarget);
			}
			else {
				// Unlike the perpendicular branch, this branch eases toward the target using the
				// movement smoothing factor.
				m_Camera.transform.SmoothLookAt(m_LookTarget, m_SmoothFactor);
			}
			
		}
		
		public override void OnGUI () {
			GUILayout.BeginHorizontal( GUILayout.Height(25.0f));
			{
				Vector3 railStart = GUILayoutTools.VectorField("RailStart", m_RailStart);
				// A change to either endpoint re-derives both direction and length, keeping the
				// clamp range in step with the drawn line.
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
