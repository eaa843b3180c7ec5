/*
 * Drives a physics-body camera toward a goal built from the target position plus an offset, bent
 * toward the centre in x and clamped to a box. It does this by changing the camera's velocity with
 * forces in each Update. Enter must run before Update, since it adds the Rigidbody and makes it
 * non-kinematic so AddForce takes effect; Exit makes it kinematic again. The target also needs a
 * Rigidbody, because its velocity is read.
 */
using System;
using UnityEngine;
using JalbeVio;

namespace Sports.Camera {
	public class TrackingDLimitedState : CameraState {
		
		#region Fields
		
		Vector3 m_CoordMin = Vector3.zero;
		
		Vector3 m_CoordMax = Vector3.zero;

		 Vector3 m_Offset;
		
		 float m_DesiredCoef = 1.0f;
		
		 float m_SmoothFactor;
		
		 bool m_KeepPerpendicular;
		
		 float m_RadiusCoef = 1.0f;
		
		 float m_MaxSpeed = 17.0f;
		
		 float m_SlowingDistance = 3.0f;
		
		 bool m_Boost;

		float m_TerrainDimX = 10.0f;
		#endregion
		#region Constructors
		
		public TrackingDLimitedState(Transform target, Vector3 offset, Vector3 coordMin, Vector3 coordMax, float smoothFactor, bool keepPerpendicular) :base(target){
			m_Offset = offset;
			m_CoordMin = coordMin;
			m_CoordMax = coordMax;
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
		
		public override void Enter () {
			base.Enter ();
			m_Camera.gameObject.GetOrAddComponent<Rigidbody>();
			m_Camera.rigidbody.useGravity = false;
			m_Camera.rigidbody.isKinematic = false;
		}
		
		public override void Update () {
			Vector3 wantedCoord;
			Vector3 targetPos = m_Target.position;
			Vector3 wantedPos = targetPos + m_Offset;

			Vector3 cameraOffset = Vector3.zero;

			// Shifts the goal toward x = 0 by 0.2 of a curve over a half-width of 10. At x=5:
			// (10-5)/10=0.5, then 1-0.25=0.75, giving an offset of 7.5 and a shift of -1.5, so x
			// becomes 3.5. At x=-5 the result mirrors to -3.5, and x=0 gives no shift.
			if (wantedPos.x < 0) {
				cameraOffset.x = Math.Abs((-m_TerrainDimX - wantedPos.x) / (m_TerrainDimX));
				cameraOffset.x = 1 - cameraOffset.x * cameraOffset.x;
				cameraOffset.x = -cameraOffset.x * m_TerrainDimX;
			}
			else {
				cameraOffset.x = (m_TerrainDimX - wantedPos.x) / (m_TerrainDimX);
				cameraOffset.x = 1 - cameraOffset.x * cameraOffset.x;
				cameraOffset.x = cameraOffset.x * m_TerrainDimX;
			}

			wantedPos += cameraOffset * (-0.2f);

			wantedCoord.x = Mathf.Clamp( wantedPos.x, m_CoordMin.x, m_CoordMax.x);
			wantedCoord.y = Mathf.Clamp( wantedPos.y, m_CoordMin.y, m_CoordMax.y);
			wantedCoord.z = Mathf.Clamp( wantedPos.z, m_CoordMin.z, m_CoordMax.z);
			
			if ( m_Target.rigidbody.velocity.sqrMagnitude > 1.0f )
				m_RadiusCoef = m_DesiredCoef;
			
			// Scales the goal's distance from the target; a coefficient of 1 or 0 skips this step.
			if ( m_RadiusCoef != 1.0f && m_RadiusCoef != 0.0f ){
				Vector3 orientation = wantedCoord - targetPos;
				wantedCoord = targetPos + orientation * m_RadiusCoef;
			}
			
			Vector3 targetMinusFreelookCam = wantedCoord - m_Camera.transform.position;
			// The squared distance is compared with the slowing distance of 3. Inside it, the
			// current velocity is cut to a third before the force is worked out.
			if (targetMinusFreelookCam.sqrMagnitude < m_SlowingDistance ) {
				m_Camera.rigidbody.velocity /= m_SlowingDistance;
			}
			
			float distance = targetMinusFreelookCam.magnitude;
			
			if (distance > m_MaxSpeed * m_SmoothFactor * 0.5f ) {
				m_Boost = true;
			}
			
			// Desired speed rises with distance and is capped at m_MaxSpeed: at 1.5 units it is
			// 17*1.5/3 = 8.5, and from 3 units on it is 17. Subtracting the current velocity and
			// applying the result as VelocityChange sets the velocity to that speed toward the
			// goal. In a boost frame the whole change is doubled.
			float attenuation = m_MaxSpeed * ( distance / m_SlowingDistance );
			float speed = Math.Min(attenuation, m_MaxSpeed);
			Vector3 force = ( speed / distance) * targetMinusFreelookCam;
			
			force -= m_Camera.rigidbody.velocity;
			if ( m_Boost ) {
				force *= 2.0f;
				m_Boost = false;
			}
			
			m_Camera.rigidbody.AddForce(force, ForceMode.VelocityChange);
			
			Vector3 lookAt;
			if(m_KeepPerpendicular) {
				// Looking from the camera along minus the offset keeps a fixed view direction
				// wherever the target is.
				lookAt = m_Camera.transform.position - m_Offset;
				m_Camera.transform.LookAt(lookAt);
			}
			else {
				lookAt = m_Target.position;
				// Using the camera's own x removes any sideways turn toward the target.
				lookAt.x = m_Camera.transform.position.x;
				m_Camera.transform.LookAt(lookAt, Vector3.up);
			}
		}
		
		
		public override void Exit (){
			m_Camera.rigidbody.isKinematic = true;
			base.Exit ();
		}
		
		public override void OnGUI () {
			GUILayout.BeginHorizontal( GUILayout.Height(25.0f));
			{
				m_Offset = GUILayoutTools.VectorField("Offset", m_Offset);
				m_CoordMin = GUILayoutTools.VectorField("CoordMin", m_CoordMin);
				m_CoordMax = GUILayoutTools.VectorField("CoordMax", m_CoordMax);
				m_SmoothFactor = GUILayoutTools.FloatField("SmoothFactor", m_SmoothFactor);
				m_KeepPerpendicular = GUILayout.Toggle( m_KeepPerpendicular, "KeepPerpendicular");		
			}
			GUILayout.EndHorizontal();
		}
		
		public override void OnDrawGizmos () {
			if ( Application.isPlaying == false) 
				return;
			Gizmos.color = Color.green;
			Gizmos.DrawLine(m_Target.position, m_Target.position + m_Offset);
			Gizmos.color = Color.yellow;
			Vector3 offset = m_CoordMin + m_CoordMax;
			Gizmos.DrawWireCube(offset / 2.0f, m_CoordMax - m_CoordMin);
		}
		#endregion
	}
}
