/*
 * On Enter, starts an unalignment steer from a threat vehicle relative to a target transform. Once
 * that steer is no longer active, a countdown runs and FallBack is called when it expires.
 * FallBack is also called at once if the avatar becomes the ball holder. It returns to the brain's
 * previous state when one is recorded, and to the default state otherwise.
 */
using Metegol.Steering;
using UnityEngine;
using JalbeVio;
using JalbeVio.Steering;

namespace Metegol.Ai.Avatar
{
    class Unaligning : TimedAvatarState
    {
        Transform m_Target;
        Vehicle m_Threat;
        float m_WaitDuration = 0.5f;
        float m_WaitTimer = 0.5f;

        public Unaligning(Transform target, Vehicle threat)
            : base()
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
                m_WaitTimer -= Time.deltaTime;
                if (m_WaitTimer < 0)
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
                Brain.DefaultState(); // failsafe
            }
        }
    }
}
