/*
 * Timed state for an avatar whose own team owns the ball, built around a given avatar to help. It
 * falls back to the default state as soon as the team loses the ball. It also falls back after
 * DemarkingDuration seconds have piled up during which CanShareBallWith found nobody. On every
 * frame a reflex pass comes first and ends the frame when it fires, and Exit resets the brain's
 * Demark clock.
 */
using UnityEngine;
using JalbeVio;
using Xk = JalbeVio;
using JalbeVio.Steering;
using Foosball.Ai.Team;
using Foosball.Avatar;
using MelvoNia.Constants;

namespace Foosball.Ai.Avatar
{
    internal class Demarking : TimedAvatarState
    {
        private IAvatar m_PlayerToHelp;
        /// <summary>
        /// Reset on Enter. It grows only on frames where CanShareBallWith returns null and is not
        /// cleared when one is found.
        /// </summary>
        private float m_Time;
        
        public Demarking(IAvatar playerToHelp, Vehicle threat)
        {
            m_PlayerToHelp = playerToHelp;
        }
        
        public override void Enter()
        {
            base.Enter();
            m_Time = 0.0f;
        }
        
        public override void Update()
        {
            if (!TeamHasBall())
            {
                Brain.DefaultState();
                return;
            }
            
            // A successful reflex pass skips base.Update and MakeAction for this frame.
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
            Brain.ResetClock(AiAvatar.EClockName.Demark);
        }

        private bool MakeAction()
        {        
            TrySprint();
            
            IAvatar avatar = Brain.CanShareBallWith(m_PlayerToHelp);
            if (avatar != null)
            {
                Brain.Replacment = true;
                if (!Brain.Replacment && Matht.MoreOrLessEquals(AvatarVehicle.Speed, 0.0f))
                {
                    return true;
                }
            }
            else
            {
                m_Time += Time.deltaTime;
                if (m_Time > Brain.GetConstant("DemarkingDuration"))
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Changing the helped avatar here does not reset the elapsed time.
        /// </summary>
        public IAvatar PlayerToHelp { get { return m_PlayerToHelp; } set { m_PlayerToHelp = value; } }
    }
}
