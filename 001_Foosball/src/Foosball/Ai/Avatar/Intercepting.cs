/*
 * Steers the avatar toward the midpoint of two given avatars, recomputed every frame as they move.
 * Time is counted only on frames where GoToPosition with a 2-unit radius reports true, and after
 * InterceptingDuration seconds the state returns to default. A reflex pass takes priority each
 * frame, and Exit resets the brain's Intercept clock.
 */
using UnityEngine;
using JalbeVio;
using Xk = JalbeVio;

using Foosball.Ai.Team;
using Foosball.Avatar;
using MelvoNia.Constants;

namespace Foosball.Ai.Avatar
{
    internal class Intercepting : TimedAvatarState
    {
        private AiAvatar m_PlayerA;
        private AiAvatar m_PlayerB;

        /// <summary>
        /// Reset on Enter, and not cleared when the avatar drifts back outside the radius.
        /// </summary>
        private float m_Time;

        public Intercepting(AiAvatar playerA, AiAvatar playerB)
        {
            m_PlayerA = playerA;
            m_PlayerB = playerB;
        }

        public override void Enter()
        {
            base.Enter();
            m_Time = 0.0f;
        }

        public override void Update()
        {
            if (TeamHasBall())
            {
                Brain.DefaultState();
            }

            if (ReflexPass())
            {
                return;
            }

            base.Update();
            
            if (MakeAction())
            {
                Brain.DefaultState();
            }
        }

        public override void Exit()
        {
            base.Exit();
            Brain.ResetClock(AiAvatar.EClockName.Intercept);
        }

        private bool MakeAction()
        {
            // Plain average of both positions, including y.
            Vector3 target = (m_PlayerA.Position + m_PlayerB.Position) / 2;
                        
            if (GoToPosition(target, 2.0f))
            {
                m_Time += Time.deltaTime;
                if (m_Time > Brain.GetConstant("InterceptingDuration"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Swapping the pair keeps the time already counted.
        /// </summary>
        public void SetPlayers(AiAvatar playerA, AiAvatar playerB)
        {
            m_PlayerA = playerA;
            m_PlayerB = playerB;
        }
    }
}
