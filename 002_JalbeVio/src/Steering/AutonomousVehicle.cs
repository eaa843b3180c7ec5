using UnityEngine;

namespace JalbeVio.Steering
{
	/// <summary>
    /// Implements an AI-decision maker using steering behaviors
    /// </summary>
	[AddComponentMenu("FenmetraTools/Steering/Vehicle/Autonomous Vehicle")]
	public class AutonomousVehicle : AutonomousVehicleBase
    {
        protected override void FixedUpdate()
        {
			// Runs on the physics step, so forces use the fixed timestep rather than the frame
			// time.
			ApplySteeringForce(CollectForces(), Time.fixedDeltaTime);
        }
    }
}
