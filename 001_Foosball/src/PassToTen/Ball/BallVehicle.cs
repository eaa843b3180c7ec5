/*
 * Each physics step, the ball's vehicle either follows the avatar holding it or steers on its own.
 * Ball must be set before the first FixedUpdate, because m_Ball is dereferenced there without a
 * null check.
 */
using JalbeVio.Steering;
using UnityEngine;

namespace PassToTen.Ball
{
    public class BallVehicle : TrackingVehicle
    {
        protected override void FixedUpdate()
        {
            if (m_Ball.Holder != null)
            {
                if (m_Ball.Holder.IsControlled)
                {
                    m_Ball.Holder.Vehicle.ReadLastMoves(false);
                }

                // A factor of 0.5 halves the gap to the holder's velocity on each step. For
                // example, (0,0,0) chasing (4,0,0) becomes (2,0,0), then (3,0,0).
                m_Velocity = Vector3.Lerp(m_Velocity, m_Ball.Holder.Vehicle.Velocity, 0.5f);
                // While the ball is held, acceleration and force are cleared so that only the
                // blended velocity drives it.
                m_Acceleration = Vector3.zero;
                m_Force = Vector3.zero;
            }
            else
            {
                ReadLastMoves(true);
            }
        }
        
        #region Properties

        public IBall Ball
        {
            set { m_Ball = value; }
            get { return m_Ball; }
        }

        #endregion

        #region Fields

        IBall m_Ball;
        #endregion
    }
}
