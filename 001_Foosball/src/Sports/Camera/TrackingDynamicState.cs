/*
 * Camera state that follows a target through physics. Enter gets or adds a gravity-free,
 * non-kinematic rigidbody on the camera. Update pushes the camera toward the clamped target plus a
 * scaled offset, with speed capped by distance, and Exit sets the rigidbody kinematic. OnGUI edits
 * the settings live, and OnDrawGizmos shows the offset and the bounds box during play.
 */
using UnityEngine;
using System;
using JalbeVio;

namespace Sports.Camera
{
	public class TrackingDynamicState : CameraState
	{
		#region Attributs
		private Vector3 m_Offset;
		private Vector3 m_CoordMin = Vector3.zero;
		private Vector3 m_CoordMax = Vector3.zero;
		private float m_SmoothFactor;

		private float m_RadiusCoef = 1;
		private float m_DesiredCoef = 1;
		private float m_MaxSpeed = 17;
		private float m_Slowing_distance = 3;

		private bool m_KeepPerpendicular = false;
		private bool m_Boost = false;
		#endregion

		#region Unity3D related functions
		public TrackingDynamicState(Transform target, Vector3 offset, Vector3 coordMin, Vector3 coordMax,  float smoothFactor, bool keepPerpendicular) : base(target)
		{
			m_Offset = offset;
			m_CoordMin = coordMin;
			m_CoordMax = coordMax;
			m_SmoothFactor = smoothFactor;
			m_KeepPerpendicular = keepPerpendicular;
		}

		#endregion

		#region CameraState implementation
		public override void Enter ()
		{
			base.Enter();

			m_Camera.gameObject.GetOrAddComponent<Rigidbody>();

			m_Camera.rigidbody.useGravity = false;

			m_Camera.rigidbody.isKinematic = false;

		}

		public override void Update ()
		{
			//On s'assure que la cible soit dans le champ de vision, son positionnement le long des axes est limité par:
			Vector3 targetPosition = m_Target.position;
			targetPosition.x = Mathf.Clamp(targetPosition.x, m_CoordMin.x, m_CoordMax.x);
			targetPosition.y = Mathf.Clamp(targetPosition.y, m_CoordMin.y, m_CoordMax.y);
			targetPosition.z = Mathf.Clamp(targetPosition.z, m_CoordMin.z, m_CoordMax.z);

			Vector3 final_position = targetPosition + m_Offset;

			// Once the target moves faster than 1 unit per second, the zoom coefficient takes the
			// desired one; at the default of 1 the zoom step below is skipped.
			if (m_Target.rigidbody.velocity.magnitude > 1)
			{
				m_RadiusCoef = m_DesiredCoef;
			}

			//Zoom and dezoom
			if (m_RadiusCoef != 1 && m_RadiusCoef != 0)
			{
				Vector3 temp = final_position - targetPosition;

				// Scales the offset about the clamped target, so a coefficient of 2 places the
				// camera twice as far away.
				final_position = targetPosition + temp * m_RadiusCoef;

			}

			//check distance
			Vector3 direction = final_position - m_Camera.transform.position;
			// The squared distance is compared with the slowing distance, so with 3 the velocity
			// is cut to a third within about 1.73 units.
			if (direction.sqrMagnitude < m_Slowing_distance)
			{
				m_Camera.rigidbody.velocity /= m_Slowing_distance;
			}

			float distance = direction.magnitude;
			// With SmoothFactor 1 the threshold is 17 × 1 × 0.5 = 8.5 units; beyond it this
			// frame's correction is doubled.
			if (distance > m_MaxSpeed * m_SmoothFactor * 0.5f)
			{
				m_Boost = true;
			}

			// Speed grows with distance: 1.5 units away gives 17 × 1.5 / 3 = 8.5, and from 3 units
			// on the cap of 17 applies.
			float speed = m_MaxSpeed * (distance / m_Slowing_distance);
			
			float truespeed = Math.Min(speed, m_MaxSpeed);
			
			Vector3 desired_velocity = (truespeed / distance) * direction;
			
			// Subtracting the current velocity gives the change needed, which VelocityChange
			// applies at once regardless of mass.
			desired_velocity = desired_velocity - m_Camera.rigidbody.velocity;
			
			if (m_Boost)
			{
				desired_velocity *= 2;
				m_Boost = false;
			}
			
			m_Camera.rigidbody.AddForce(desired_velocity, ForceMode.VelocityChange);

			if(m_KeepPerpendicular)
			{
				// Aims along the negated offset instead of at the target, so the view direction
				// stays fixed.
				m_Camera.transform.LookAt(m_Camera.transform.position - m_Offset);
			}
			else
			{
				m_Camera.transform.LookAt(m_Target.position, Vector3.up);
			}
		}

		public override void Exit ()
		{
			m_Camera.rigidbody.isKinematic = true;
			base.Exit ();
		}
		#endregion
		
		#region IStateGUI Members

		public override void  OnGUI()
		{
		    GUILayout.BeginHorizontal(GUILayout.Height(25));
		    m_Offset = GUILayoutTools.VectorField("Offset", m_Offset);
			m_CoordMin = GUILayoutTools.VectorField("CoordMin", m_CoordMin);
			m_CoordMax = GUILayoutTools.VectorField("CoordMax", m_CoordMax);
		    m_SmoothFactor = GUILayoutTools.FloatField("SmoothFactor", m_SmoothFactor);
		    m_KeepPerpendicular = GUILayout.Toggle(m_KeepPerpendicular, "KeepPerpendicular");
		    GUILayout.EndHorizontal();
		}
		#endregion
		
	#region IGizmos implementation
	public override void  OnDrawGizmos()
	{
	    if(!Application.isPlaying)
			return;
	    Gizmos.color = Color.green;
	    Gizmos.DrawLine(m_Target.position, m_Target.position + m_Offset);

	    Gizmos.color = Color.yellow;
	    Vector3 center = (m_CoordMin + m_CoordMax);
	    Gizmos.DrawWireCube(center / 2, m_CoordMax - m_CoordMin);
	}
	#endregion


	#region Accessors / Mutators
	public bool KeepPerpendicular{
		get { return m_KeepPerpendicular; }
		set { m_KeepPerpendicular = value; }
	}
	#endregion
	}
}
