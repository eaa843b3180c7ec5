/*
 * Moves the camera toward the target's projection onto the infinite line through two points. It
 * turns the camera toward the target, or straight across the line. The constructor and OnGUI keep
 * the unit direction in step with the endpoints, which otherwise only feed the gizmo line.
 */
using UnityEngine;
using JalbeVio;

namespace Sports.Camera {
	/// <summary>
	/// Moves the camera on an invisible rail
	/// </summary>
	public class RailState : CameraState {

		#region Fields

		Vector3 m_RailStart = Vector3.zero;

		Vector3 m_RailEnd = Vector3.zero;

		float m_SmoothFactor;

		bool m_KeepPerpendicular;

		Vector3 m_RailDir = Vector3.forward;

		Vector3 m_TargetDir = Vector3.right;

		Vector3 m_TargetProjection = Vector3.zero;
		#endregion 
		#region Constructors

		public RailState(Transform target, Vector3 railStart, Vector3 railEnd, float smoothFactor, bool keepPerpendicular) :base(target) {
			m_RailStart = railStart;
			m_RailEnd = railEnd;
			m_RailDir = m_RailEnd - m_RailStart;
			m_RailDir = m_RailDir.NormalizedSafe();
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
			m_TargetProjection = m_RailStart;
			// Nothing is clamped, so the goal follows the target past either endpoint.
			m_TargetProjection += Vector3.Dot(m_TargetDir, m_RailDir) * m_RailDir;
						
			// Apply
			m_Camera.transform.MoveTowards(m_TargetProjection, m_SmoothFactor * Time.deltaTime);
			
			if (m_KeepPerpendicular) {
				// The target minus its projection is perpendicular to the rail. Looking along it
				// from the camera therefore gives a view straight across the line, wherever the
				// target sits along it.
				Vector3 point = m_Camera.transform.position + (m_Target.position - m_TargetProjection);
				m_Camera.transform.LookAt(point, Vector3.up);
			}
			else {
				m_Camera.transform.LookAt(m_Target.position, Vector3.up);
			}

		}

		public override void OnGUI () {
			GUILayout.BeginHorizontal( GUILayout.Height(25.0f));
			{
				Vector3 railStart = GUILayoutTools.VectorField("RailStart", m_RailStart);
				if ( m_RailStart != railStart){
					m_RailStart = railStart;
					m_RailDir = m_RailEnd - m_RailStart;
					m_RailDir = m_RailDir.NormalizedSafe();
				}
				Vector3 railEnd = GUILayoutTools.VectorField("RailEnd", m_RailEnd);
				
				if ( m_RailEnd != railEnd){
					m_RailEnd = railEnd;
					m_RailDir = m_RailEnd - m_RailStart;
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
