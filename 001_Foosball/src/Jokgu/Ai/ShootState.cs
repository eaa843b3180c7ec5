/*
 * Runs the AI avatar to its chosen shooting spot, asks the AI for permission to shoot, then fires
 * after a random delay and switches to defensive replacement. Enter fixes the destination, the
 * delay and the aim target from the AI. Update handles movement, the request and the countdown.
 */
using System;
using UnityEngine;
using JalbeVio;
using Jokgu.Avatar;
using Jokgu.Ai;
using MelvoNia.Constants;

namespace Jokgu.Ai
{
    /// <summary>
    /// State pour s'apprerter à tirer.
    /// </summary>
    public class ShootState : BaseState
    {
        #region Constants
        private const float c_MinTime = 0.7f;
        private const float c_MaxTime = 1.2f;
        #endregion
        
        #region Fields
        private bool m_WaitThenShoot = false;
        private float m_Timer = 0;
        private float m_TimeTillShoot = 0;
        private float m_InitialDist = 0;
        private Vector3 m_RunTo = Vector3.zero;
        private bool m_Run = true;
        private Vector3 m_Target = Vector3.zero;
        #endregion
        
        #region Construction / Destruction
        public ShootState(AiAvatar ai, DataTable dt) : base(ai, dt) { }
        #endregion
        
        #region FSMState Implementation
        public override void Enter()
        {
            base.Enter();
            
            m_RunTo = m_Ai.ComputeBestPos();
            m_InitialDist = (m_RunTo - m_Avatar.Position).magnitude;
            // The delay is drawn between 0.7 and 1.2 and measured by summing frame times once the
            // shot is accepted.
            m_TimeTillShoot = UnityEngine.Random.Range(c_MinTime, c_MaxTime);
            m_Ai.DetermineWaitTime();
            
            m_Target = m_Ai.GetShootTarget();
        }

        public override void Update()
        {
            base.Update();
            
            Vector3 dist = m_RunTo - m_Avatar.Position;
            if(m_Run)
            {
                if(dist.magnitude < 0.3f)
                {
                    m_Avatar.Move(Vector3.zero, false);
                    m_Run = false;
                }
                else
                {
                    m_Avatar.Move(dist.NormalizedSafe(), false);
                }
            }
            
            if(!m_WaitThenShoot)
            {
                // The request starts on arrival within 0.3, or at once if the spot began more than
                // 2 away; a refusal resumes running and the request repeats next frame.
                if(dist.magnitude  < 0.3f || m_InitialDist > 2f)
                {
                    m_WaitThenShoot = m_Ai.SignalShoot();
                    m_Run = !m_WaitThenShoot;
                    if(m_WaitThenShoot)
                    {                        
                        // Only an accepted shot places the aim and broadcasts it with the team and
                        // the shooter's position.
                        m_Avatar.TargetSystem.Position = m_Target;
                        Singleton<NotifierManager>.Instance.SendEvent(MelvoNia.Constants.Event.EEvent.ShootZoneDetermined, new object[]{ m_Target, m_Avatar.Team.TeamIdentifier, m_Avatar.Position });
                    }
                }
            }
            else
            {
                m_Timer += Time.deltaTime;
                                
                if(m_Timer >= m_TimeTillShoot)
                {
                    // After the shot this state always moves the AI to defence, whatever the touch
                    // count.
                    m_Avatar.EndShoot();
                    m_Ai.SetState(AiAvatar.EState.ReplaceDef);
                }
            }
        }

        public override void Exit()
        {
            base.Exit();
        }
        #endregion
    }
}
