/*
 * Moves a vehicle each physics step. The forces collected by the base class are integrated by
 * ComputeKinematics, starting from the rigidbody's velocity when a non-kinematic rigidbody is
 * attached, and the transform then turns toward the new velocity. The turn rate grows by
 * m_AngularAcceleration each second up to m_MaxAngularSpeed, and resets to zero once forward is
 * aligned.
 */
using System;
using UnityEngine;

namespace JalbeVio.Steering
{
	/// <summary>
	/// Steered vehicle : Uses newtonian physics with angular movements
	/// </summary>
	[Serializable]
	[AddComponentMenu("FenmetraTools/Steering/Vehicle/Steered Vehicle")]
	public class SteeredVehicle : Vehicle
	{
		//========================================
		// Fields
		//========================================
		
		[SerializeField]
		protected float m_AngularAcceleration = Mathf.PI / 2;
		[SerializeField]
		protected float m_MaxAngularSpeed = Mathf.PI;
		[SerializeField]
		protected float m_AngularSpeed;
		[SerializeField]
		protected bool m_NoDirectionFading;
		
		//========================================
		// Methods
		//========================================
		
		protected override void FixedUpdate ()
		{
			Vector3 forces = CollectForces();
			ApplySteeringForce(forces,Time.fixedDeltaTime);
		}
		
		private void ApplySteeringForce(Vector3 force, float elapsedTime)
		{
			// A zero force or speed limit, or a zero time step, leaves velocity and rotation
			// untouched.
			if(MaxForce == 0 || MaxSpeed == 0 || elapsedTime == 0)
				return;
			
			if(rigidbody != null && !rigidbody.isKinematic)
			{
				m_Velocity = rigidbody.velocity;
			}
			
			ComputeKinematics(force, elapsedTime);
			RegenerateLocalSpace(elapsedTime);
		}
		
		private void RegenerateLocalSpace(float elapsedTime)
		{
			//update Forward
			if(Speed > c_MinForceThreshold || !m_NoDirectionFading)
			{
				//compute target forward
				Vector3 targetForward = Velocity;
				// Ignored axes are zeroed before normalizing, so the angle test and the turn stay
				// in the allowed plane.
				if(m_AxisXIgnore) targetForward.x = 0;
				if(m_AxisYIgnore) targetForward.y = 0;
				if(m_AxisZIgnore) targetForward.z = 0;
				targetForward.Normalize();
				
				//compute angle between particle forward and steering forward
				float angle = Vector3.Angle(transform.forward, targetForward);
				
				//yes, then interpolate between particle and steering forward
				if (angle > c_MinForceThreshold)
				{
					// With the defaults, π/2 rad/s² capped at π rad/s, a continuous turn reaches
					// full angular speed after 2 seconds.
					m_AngularSpeed = Mathf.Clamp(m_AngularSpeed + m_AngularAcceleration * elapsedTime,0,m_MaxAngularSpeed);
					
					SetForward(Vector3.RotateTowards(transform.forward,targetForward,m_AngularSpeed*elapsedTime,float.MaxValue));
				}
				else
				{
					// Vector3.Angle returns degrees, so within c_MinForceThreshold degrees the
					// forward snaps to the velocity and the turn rate resets.
					m_AngularSpeed = 0;
					SetForward(Velocity.normalized);
				}
			}
			else 
			{
				// Reached only when m_NoDirectionFading is set and speed is at or below
				// c_MinForceThreshold. Forward then snaps to the velocity without any turning.
				m_AngularSpeed = 0;
				SetForward(Velocity.normalized);
			}
		}
		
		private void SetForward(Vector3 newForward)
		{
			if(m_AxisXIgnore) newForward.x = 0;
			if(m_AxisYIgnore) newForward.y = 0;
			if(m_AxisZIgnore) newForward.z = 0;
			
			// A vector of exactly unit length is used as is, others are normalized, and a zero
			// vector leaves the rotation unchanged.
			if(newForward.sqrMagnitude == 1)
			{
				transform.rotation = Quaternion.LookRotation(newForward);
			} 
			else if(newForward != Vector3.zero)
			{
				transform.rotation = Quaternion.LookRotation(newForward.normalized);
			}
		}
		
		//====================
		// Accessors
		//====================
		
		public float AngularAcceleration
		{
			get { return m_AngularAcceleration; }
			set{ m_AngularAcceleration = value; }
		}
		
		public float AngularSpeed
		{
			get { return m_AngularSpeed; }
		}
		
		public float MaxAngularSpeed
		{
			get { return m_MaxAngularSpeed; }
			set{ m_MaxAngularSpeed = value; }
		}
		
		public bool NoDirectionFading
		{
			get { return m_NoDirectionFading; }
			set{ m_NoDirectionFading = value; }
		}
	}
}
