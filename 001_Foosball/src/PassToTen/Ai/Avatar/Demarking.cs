/*
 * AI state for a teammate of the ball holder who gets free to help a given player. While the team
 * keeps the ball, Update first tries a reflex pass, then runs the base action and returns to the
 * default state once MakeAction reports done. When CanShareBallWith(m_PlayerToHelp) returns an
 * avatar, MakeAction waits for the ball and periodically sidesteps away from that avatar. When it
 * returns null, MakeAction faces the ball and finishes after the DemarkingDuration constant. Exit
 * resets the Demark clock.
 */
using UnityEngine;

using PassToTen.Avatar;
using PassToTen.Steering;

using JalbeVio.Event;
using static MelvoNia.Constants.Game;

namespace PassToTen.Ai.Avatar
{
    class Demarking : ActionState
    {
        private IAvatar m_PlayerToHelp = null;
        private float m_DemarkedTimer = 0.0f;

        private float m_WaitTimer = 0.5f;
        private float m_WaitDuration = 0.5f;

        public Demarking(IAvatar playerToHelp)
        {
        
            m_PlayerToHelp = playerToHelp;
        }

        public override void Enter()
        {
            base.Enter();

            // Both timers restart on each entry, so with a zero wait timer the first sidestep
            // comes on the first waiting frame.
            m_DemarkedTimer = 0.0f;
            m_WaitTimer = 0.0f;
        }

        public override void Update()
        {
            if (!TeamHasBall())
            {
                Brain.DefaultState();
                return;
            }

            // When ReflexPass returns true the rest of the frame, including the action, is
            // skipped.
            if (ReflexPass())
                return;


            base.Update();

            if (m_ActionDone)
            {
                Brain.DefaultState();
            }
        }

        public override void Exit()
        {
            base.Exit();

            Brain.ResetClock(AiAvatar.EClockName.Demark);
        }

        public override bool MakeAction()
        {
            TrySprint();

           
            if (Brain.CanShareBallWith(m_PlayerToHelp) != null)
            {
                // here, wait for teammate to send you the ball
                m_WaitTimer -= Time.deltaTime;
                if (m_WaitTimer < 0.0f && BallHolder != null)
                {
                    if (!Brain.SeekSteer.Active)
                    {
                        // search who is nearby
                        IAvatar closestEnnemy = Brain.CanShareBallWith(m_PlayerToHelp);

                        if (closestEnnemy != null)
                        {
                            Avoid(closestEnnemy.Position);
                        }
                    }

                    // Next sidestep comes after 0.5 to 1 second with the default wait duration of
                    // 0.5.
                    m_WaitTimer = Random.Range(m_WaitDuration, m_WaitDuration * 2.0f);
                }
                else if (!Brain.SeekSteer.Active)
                {
                    LookAt(Ball.Position);
                }
            }
            else
            {
                if (!Brain.SeekSteer.Active)
                {
                    LookAt(Ball.Position);
                }

                // wait here for a moment
                // and return true when the waiting is over

                m_DemarkedTimer += Time.deltaTime;

                if (m_DemarkedTimer > Brain.GetConstant("DemarkingDuration"))
                {
                    return true;
                }
            }

            return false;
        }

        private void Avoid(Vector3 EnnemyPosition)
        {
            // The sidestep happens only when GoToPosition with the 6 * 6 argument returns true;
            // otherwise the avatar heads home with 1.5.
            if (GoToPosition(Brain.HomePosition, 6.0f * 6.0f))
            {
                // find dodge direction, away from the enemy
                Vector3 dodgeDirection = -AvatarControlled.Transform.worldToLocalMatrix.MultiplyPoint(EnnemyPosition);
                dodgeDirection = AvatarControlled.Transform.localToWorldMatrix * dodgeDirection.NoY().NoZ();
                dodgeDirection = dodgeDirection.NormalizedSafe();

                // If a 4-unit step would leave the field, the avatar sidesteps the other way.
                if (Field.IsPositionOutField(Position + dodgeDirection * 4.0f))
                {
                    dodgeDirection *= -1.0f;
                }

                // Fleeing from a point one unit opposite the dodge direction pushes the avatar
                // along dodgeDirection.
                FleeFrom(Position - dodgeDirection, 4.0f * 4.0f);
            }
            else
            {
                GoToPosition(Brain.HomePosition, 1.5f);
            }
        }
    }
}
