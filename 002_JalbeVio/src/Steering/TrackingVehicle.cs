using UnityEngine;

namespace JalbeVio.Steering
{
    /// <summary>
    /// A Vehicle who is moved by Steering forces and keeps track of it's
    /// previous positions and rotations
    /// </summary>
    [AddComponentMenu("FenmetraTools/Steering/Vehicle/Tracking Vehicle")]
    public class TrackingVehicle : Vehicle
    {
        /// <summary>
        /// Does not call the base step. It passes true only when a non-kinematic Rigidbody is
        /// present.
        /// </summary>
        protected override void FixedUpdate()
		{
            ReadLastMoves(RigidbodyCpmt != null && !RigidbodyCpmt.isKinematic);
        }
    }
}
