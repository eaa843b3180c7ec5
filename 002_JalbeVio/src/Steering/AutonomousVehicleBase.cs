using UnityEngine;

namespace JalbeVio.Steering
{
	/// <summary>
	/// Description: 
	/// Class implementing an autonomous vehicle. Same than base vehicle but adding some updating per frame.
	/// </summary>
	public abstract class AutonomousVehicleBase : Vehicle
	{
        #region Public Methods

		/// <summary>
		/// Apply current Steering Force to the object and calculate its new properties.
		/// </summary>
		protected void ApplySteeringForce( Vector3 force, float elapsedTime )
		{
			// If there is no force range, no speed range or no elapsed time, nothing moves or
			// turns.
			if (( MaxForce == 0.0f ) || ( MaxSpeed == 0.0f ) || (elapsedTime == 0.0f ))
				return;

			Move(force, elapsedTime);

			RegenerateLocalSpace();
		}
		
		protected void RegenerateLocalSpace()
		{
			if ( Speed > 0.0f )
			{	
				// Both guards keep the division by Speed and LookRotation away from zero and
				// near-zero vectors.
				if (Velocity.sqrMagnitude > c_MinForceThreshold)
				{
					ComputeNewForward();
				}
			}
		}
		
		protected virtual void ComputeNewForward()
		{
			// Speed equals the magnitude of the clamped velocity, so this is a unit vector.
			Vector3 _NewForward =  Velocity / Speed;
			transform.rotation = Quaternion.LookRotation(_NewForward);
		}
		#endregion // Public Methods

	}

	[AddComponentMenu("FenmetraTools/Steering/Vehicle/Autonomous Vehicle Light")]
	public class AutonomousVehicleLight : AutonomousVehicleBase
	{
		#region Enums
		#endregion // Enums
		
		#region Constants
		#endregion // Constants
		
		#region Fields
		#endregion // Fields
		
		#region Unity Internals
		
		/// <summary>
		/// Update every frame.
		/// </summary>
		protected override void Update()
		{
			ApplySteeringForce( CollectForces(), Time.deltaTime);
		}
		
        #endregion // Unity Internals

        #region Public Methods

        #endregion // Public Methods

    }
}
