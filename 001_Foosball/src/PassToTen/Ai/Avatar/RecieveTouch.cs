/*
 * AI state for a teammate waiting for a touch pass. About every 0.5 to 1 second, when someone
 * holds the ball and no seek steer is active, it asks CanShareBallWith(BallHolder) for an avatar
 * and sidesteps away from it while staying near home. Between those moves it faces the ball.
 */
using PassToTen.Avatar;
using UnityEngine;
using JalbeVio.Steering;

namespace PassToTen.Ai.Avatar
{
    class RecieveTouch : TimedAvatarState
    {
        private float m_WaitTimer = 0.5f;
        private float m_WaitDuration = 0.5f;

        private float m_SqrRadius = 12.0f;

        public RecieveTouch()
        {
            
            // The first wait uses the 0.5 default; the RecieveTouchWaitDuration constant loaded in
            // Enter only sets the later random waits.
            m_WaitTimer = m_WaitDuration;

            m_SqrRadius = 6.0f;
            m_SqrRadius *= m_SqrRadius;
        }

        public override void Enter()
        {
            base.Enter();

            m_WaitDuration = Brain.GetConstant("RecieveTouchWaitDuration");
        }

        public override void Update()
        {
            base.Update();

            m_WaitTimer -= Time.deltaTime;
            if (m_WaitTimer < 0.0f && BallHolder != null)
            {
                if (!Brain.SeekSteer.Active)
                {
                    // search who is nearby
                    IAvatar closestEnnemy = Brain.CanShareBallWith(BallHolder);

                    if (closestEnnemy != null)
                    {
                        Avoid(closestEnnemy.Position);
                    }
                }

                m_WaitTimer = Random.Range(m_WaitDuration, m_WaitDuration * 2.0f);
            }
            else if (!Brain.SeekSteer.Active)
            {
                LookAt(Ball.Position);
            }
        }

        private void Avoid(Vector3 EnnemyPosition)
        {
            if (GoToPosition(Brain.HomePosition, 6.0f * 6.0f))
            {
                // find dodge direction, away from the enemy
                Vector3 dodgeDirection = -AvatarControlled.Transform.worldToLocalMatrix.MultiplyPoint(EnnemyPosition);
                dodgeDirection = AvatarControlled.Transform.localToWorldMatrix * dodgeDirection.NoY().NoZ();
                dodgeDirection = dodgeDirection.NormalizedSafe();

                if (Field.IsPositionOutField(Position + dodgeDirection * 4.0f))
                {
                    dodgeDirection *= -1.0f;
                }

                FleeFrom(Position - dodgeDirection, 4.0f * 4.0f);
            }
            else
            {
                GoToPosition(Brain.HomePosition, 1.5f);
            }
        }

    }
}
