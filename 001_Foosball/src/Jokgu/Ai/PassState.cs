/*
 * Moves the AI avatar toward the position its AI picked, asks the AI for permission to pass, then
 * ends the pass after a random delay and hands off to a replacement state. Enter fixes the
 * destination, the delay and a random axis. Update runs the move, the request and the countdown
 * each frame.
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
    /// State pour s'apprerter à passer.
    /// </summary>
    public class PassState : BaseState
    {
        #region Constants
        private const float c_MinTime = 0.7f;
        private const float c_MaxTime = 1.2f;
        #endregion
        
        #region Fields
        private bool m_WaitThenPass = false; //Attend d'arriver à la position requise.
        private bool m_WaitForNextState = false; //Attend le changement d'état (juste après le tir).
        private float m_Timer = 0;
        private float m_TimeTillPass = 0;
        private Vector3 m_RunTo = Vector3.zero;
        private bool m_Run = true;
        private float m_XAxis = 0;
        private float m_ZAxis = 0;
        private float m_InitialDist = 0;
        #endregion
        
        #region Construction / Destruction
        public PassState(AiAvatar ai, DataTable dt) : base(ai, dt) { }
        #endregion
        
        #region FSMState Implementation
        public override void Enter()
        {
            base.Enter();
            
            m_RunTo = m_Ai.ComputeBestPos();
            m_InitialDist = (m_RunTo - m_Avatar.Position).magnitude;
            
            m_TimeTillPass = UnityEngine.Random.Range(c_MinTime, c_MaxTime);
            
            m_Ai.DetermineWaitTime();
            
            // The int overload of Random.Range excludes its maximum, so each axis is -2, -1, 0 or
            // 1.
            m_XAxis = UnityEngine.Random.Range(-2, 2);
            m_ZAxis = UnityEngine.Random.Range(-2, 2);
        }

        public override void Update()
        {
            base.Update();
            
            // Once the pass has ended, Update returns at once, so EndPass and SetState run a
            // single time even if Update is called again.
            if(m_WaitForNextState)
            {
                return;
            }
            
            Vector3 dist = m_RunTo - m_Avatar.Position;
            if(m_Run && !m_WaitThenPass)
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
            
            if(!m_WaitThenPass)
            {
                // The request starts on arrival within 0.3, or at once when the destination began
                // more than 2 away. If the AI refuses, m_Run turns back on and the request repeats
                // next frame.
                if(dist.magnitude < 0.3f || m_InitialDist > 2f)
                {
                    m_WaitThenPass = m_Ai.SignalPass();
                    m_Run = !m_WaitThenPass;
                }
            }
            else
            {
                m_Timer += Time.deltaTime;
                
                // The random axis is fed to the target system on every frame of the wait, which
                // lasts 0.7 to 1.2 seconds.
                m_Avatar.TargetSystem.StreamAxis(new Vector3(m_XAxis, 0f, m_ZAxis));
                
                if(m_Timer >= m_TimeTillPass)
                {
                    m_Avatar.EndPass();
                    
                    m_WaitForNextState = true;
                    // The touch count is read after EndPass: below two touches the AI replaces on
                    // offence, otherwise on defence.
                    if(m_Avatar.Ball.TeamTouch < 2)
                    {
                        m_Ai.SetState(AiAvatar.EState.ReplaceOff);
                    }
                    else
                    {
                        m_Ai.SetState(AiAvatar.EState.ReplaceDef);
                    }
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
