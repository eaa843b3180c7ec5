/*
 * Steers a vehicle to trail a leader vehicle. When the follower is ahead of the leader and close
 * to its line of travel, it pushes out sideways at full speed. Otherwise it seeks a point just
 * behind the leader, slowing as it nears. Both cases end in a desired velocity that Vehicle turns
 * into a force.
 */
using UnityEngine;

namespace JalbeVio.Steering
{
    [AddComponentMenu("FenmetraTools/Steering/Steer/SteerForLeaderFollowing")]
    [RequireComponent(typeof(Vehicle))]
    public class SteerForLeaderFollowing : Steer
    {
        [SerializeField]
        private Vehicle m_Leader;
        [SerializeField]
        private float m_FollowDistance;

        public float FollowDistance { get { return Mathf.Max(m_FollowDistance, 0.1f); } set { m_FollowDistance = value; } }
        public Vehicle Leader { get { return m_Leader; } set { m_Leader = value; } }

        protected override Vector3 CalculateForce()
        {
            Vector3 desiredVelocity = Vector3.zero;
            bool applyFollowingForce = true;

            // In the leader's local frame, z is the distance along its heading and x,y is the
            // sideways offset.
            Vector3 localPosition = m_Leader.transform.worldToLocalMatrix.MultiplyPoint(Vehicle.Position);

            if (localPosition.z > 0 && localPosition.z < m_Leader.MaxSpeed)
            {
                localPosition.z = 0;

                // With z zeroed, this compares only the sideways offset.
                if (localPosition.sqrMagnitude < m_FollowDistance * m_FollowDistance)
                {
                    desiredVelocity = localPosition;
                    // The Vector3 becomes a Vector4 with w=0, so it turns as a direction without
                    // translation.
                    desiredVelocity = m_Leader.transform.localToWorldMatrix * desiredVelocity;
                    desiredVelocity = desiredVelocity.normalized * Vehicle.MaxSpeed;
                    applyFollowingForce = false;
                }
            }

            if (applyFollowingForce)
            {
                // The target sits behind the leader by both radii so the two bodies don't overlap.
                Vector3 ahead = m_Leader.Position
                              - m_Leader.transform.forward * (m_Leader.Radius + Vehicle.Radius);
                ahead -= Vehicle.Position;

                float distanceAhead = ahead.magnitude;
                // With MaxSpeed 10, follow distance 4 and a gap of 2, the speed is 5.
                float speedDelta = Vehicle.MaxSpeed * (distanceAhead / m_FollowDistance);
                float appliedSpeed = Mathf.Min(speedDelta, Vehicle.MaxSpeed);

                desiredVelocity = appliedSpeed / distanceAhead * ahead;
            }

            return Vehicle.GetForceToTargetVelocity(desiredVelocity);
        }
    }
}
