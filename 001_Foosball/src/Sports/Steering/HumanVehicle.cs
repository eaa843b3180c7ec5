/*
 * Steering vehicle that each Update sums its forces and applies them over the fixed time step,
 * computing kinematics and then calling the subclass Move when movement is allowed. SetForward
 * zeroes ignored axes before turning the transform.
 */
using UnityEngine;
using JalbeVio.Steering;
using JalbeVio.DecoratableBehaviour;
using JalbeVio;

namespace Sports.Steering
{
	public abstract class HumanVehicle : Vehicle
	{
		protected abstract void Move(float elpasedTime);

		protected HumanVehicle()
		{
		}
		
		// ---
		
		#region BehaviourComponent LOOP

		protected override void Update()
		{	
			Vector3 forces = CollectForces();
			
			ApplySteeringForce(forces, Time.fixedDeltaTime);
		}

		protected void OnGUI()
		{
			DrawGUI();
		}

		protected void ApplySteeringForce(Vector3 force, float elapsedTime)
		{
			// A zero max force, max speed or time step skips both kinematics and Move.
			if ((MaxForce == 0) || (MaxSpeed == 0) || (elapsedTime == 0))
			{
				return;
			}
			
			ComputeKinematics(force, elapsedTime);
			
			if (CanMove == true)
			{
				Move(elapsedTime);
			}
		}
		
		
		protected void SetForward(Vector3 newForward)
		{
			if (m_AxisXIgnore == true)
			{
				newForward.x = 0;
			}
			
			if (m_AxisYIgnore == true)
			{
				newForward.y = 0;
			}
			
			if (m_AxisZIgnore == true)
			{
				newForward.z = 0;
			}
			
			// Force the player to always move forward & dont do anything when he stop
			if (Matht.MoreOrLessEquals(newForward.sqrMagnitude, 1))
			{
				// Near-unit vectors skip normalizing; for example (0, 0, 1) left after ignoring x
				// and y is used directly.
				transform.forward = newForward;
			}
			else if (newForward != Vector3.zero)
			{
				newForward = newForward.NormalizedSafe();
				transform.forward = newForward.NormalizedSafe();
			}
		}
		#endregion
	}
}
