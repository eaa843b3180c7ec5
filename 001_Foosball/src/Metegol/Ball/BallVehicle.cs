using UnityEngine;
using JalbeVio.Steering;

namespace Metegol.Ball
{
    /// <summary>
    /// While the ball is held it copies its holder's velocity. When it is loose it runs on its own
    /// physics.
    /// </summary>
    public class BallVehicle : TrackingVehicle
    {
        private IBall m_Ball;
        /// <summary>
        /// The Ball behind this steering behaviour.
        /// </summary>
        public IBall Ball
        {
            get
            {
                return m_Ball;
            }
            set
            {
                m_Ball = value;
            }
        }


        /// <summary>
        /// Override of JalbeVio.Steering TrackingVehicle
        /// </summary>
        protected override void FixedUpdate()
        {
            // Follow the avatar holding the ball
            if (m_Ball.Holder != null)
            {
                // A controlled holder reads its moves first, so the ball follows a current
                // velocity.
                if (m_Ball.Holder.IsControlled)
                {
                    m_Ball.Holder.Vehicle.ReadLastMoves(false);
                }

                // Each step halves the gap. For example, 0 toward 8 goes to 4, then 6.
                m_Velocity = Vector3.Lerp(m_Velocity, m_Ball.Holder.Vehicle.Velocity, 0.5f);
                // Forces are cleared so nothing builds up while the ball is carried.
                m_Acceleration = Vector3.zero;
                m_Force = Vector3.zero;
            }
            // Use physics
            else
            {
                base.ReadLastMoves(true);
            }
        }
    }
}
