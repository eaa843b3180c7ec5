/*
 * Keeps an avatar near home while some avatar holds the ball. At random intervals it asks
 * CanShareBallWith about the holder; when that returns an avatar and no seek steer is active, it
 * sidesteps away from it. Between checks it faces the ball unless seeking. The interval is drawn
 * between RecieveTouchWaitDuration and twice that value.
 */
using System;
using UnityEngine;
using JalbeVio;
using Xk = JalbeVio;
using JalbeVio.Steering;
using Foosball.Avatar;
using Foosball.Ai.Team;
using MelvoNia.Constants;

namespace Foosball.Ai.Avatar
{
	internal class RecieveTouch : TimedAvatarState
	{ 
        private float m_WaitTimer = 0.5f;
        private float m_WaitDuration = 0.5f;
        private float m_SqrRadius = 12.0f;

        public RecieveTouch()
        {
            // The first check uses the 0.5-second default, because the constant is only read on
            // Enter.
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
                    IAvatar av = Brain.CanShareBallWith(BallHolder);
                    if (av != null)
                    {
                        Avoid(av.Position);
                    }
                }

                // Example: a duration of 0.5 gives the next check after 0.5 to 1.0 seconds.
                m_WaitTimer = UnityEngine.Random.Range(m_WaitDuration, m_WaitDuration * 2.0f);
            }
            else
            {
                if (!Brain.SeekSteer.Active)
                {
                    LookAt(Ball.Position);
                }
            }
        }
        
        private void Avoid(Vector3 EnnemyPosition)
        {
            // The dodge only happens when GoToPosition with 36 reports true; otherwise the avatar
            // heads back home with a 1.5 radius.
            if (GoToPosition(Brain.HomePosition, 6.0f * 6.0f))
            {
                // Keeps only the threat's local x, away from it, so the dodge is purely sideways
                // relative to the way the avatar faces.
                Vector3 localpos = -AvatarControlled.Transform.worldToLocalMatrix.MultiplyPoint(EnnemyPosition);
                // Multiplying by a Vector3 converts it to a Vector4 with w = 0, so the matrix
                // turns the local sideways vector into a world direction without adding the
                // position.
                localpos = AvatarControlled.Transform.localToWorldMatrix * localpos.NoY().NoZ();
                localpos = localpos.NormalizedSafe();
                
                // The sidestep is reversed if going 4 units along it would leave the field.
                if (Field.IsOutOfField(Position + localpos * 4.0f))
                {
                    localpos *= -1.0f;
                }

                // During a corner phase the sidestep is also reversed if it would end within 4
                // units (squared 16) of the opponent goal.
                if (Brain.AiTeam.CurrentState is CornerPhase)
                {
                    if ((Position + localpos * 4.0f - OpponentGoal.Position).sqrMagnitude < 16.0f)
                    {
                        localpos *= -1.0f;
                    }
                }

                // Flees from a point one unit opposite the chosen direction, which pushes the
                // avatar along it.
                FleeFrom(Position - localpos, 16.0f);
            }
            else
            {
                GoToPosition(Brain.HomePosition, 1.5f);
            }
        }
    }
}
