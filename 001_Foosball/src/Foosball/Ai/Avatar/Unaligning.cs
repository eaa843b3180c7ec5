/*
 * Starts an unalignment steer from the threat relative to the target on Enter. After the steer
 * stops, a wait timer runs out and then FallBack runs; becoming the ball holder triggers FallBack
 * at once. FallBack returns to the previous state when the brain remembers one, otherwise to the
 * default state.
 */
using UnityEngine;
using JalbeVio;
using Xk = JalbeVio;
using JalbeVio.Steering;
using MelvoNia.Constants;
using Foosball.Avatar;

namespace Foosball.Ai.Avatar
{
    internal class Unaligning : TimedAvatarState
    {
        private Transform m_Target;
        private Vehicle m_Threat;

        private float m_WaitDuration = 0.5f;
        private float m_WaitTimer = 0.5f;
        
        public Unaligning(Transform target, Vehicle threat)
        {
            m_Threat = threat;
            m_Target = target;
            
            m_WaitTimer = m_WaitDuration;
        }
        
        public override void Enter()
        {
            base.Enter();
            m_WaitDuration = Brain.GetConstant("UnaligningWaitDuration");
            Unalign(m_Threat, m_Target);
        }

        public override void Update()
        {
            if (!Brain.UnalignmentSteer.Active)
            {
                // The timer only counts down while the unalignment steer is inactive.
                m_WaitTimer -= Time.deltaTime;
                if (m_WaitTimer < 0.0f)
                {
                    FallBack();
                }
            }
            if (IsBallHolder())
            {
                FallBack();
            }
            base.Update();
        }

        public override void FallBack()
        {
            if (Brain.LastState != null)
            {
                Brain.RevertToLastState();
            }
            else
            {
                Brain.DefaultState();
            }
        }
    }
}
