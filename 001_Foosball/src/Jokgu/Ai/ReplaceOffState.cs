/*
 * Walks an AI avatar to the offensive spot its AI computes and stops once there. Unlike the
 * defensive state, it keeps recomputing that spot while running. Update skips all work while a
 * player controls the avatar.
 */
using UnityEngine;
using Jokgu.Ai;
using Jokgu.Avatar;

namespace Jokgu.Ai
{
    /// <summary>
    /// State pour se replacer en attaque.
    /// </summary>
    public class ReplaceOffState : BaseState
    {
        #region Constants
        private const float c_TimeToWait = 0.01f;
        #endregion
        
        #region Fields
        private float m_TimeCount = 0;
        private Vector3 m_RunTo = Vector3.zero;
        private bool m_MustRun = true;
        private bool m_NeedUpdate = true;
        #endregion
        
        #region Construction / Destruction
        public ReplaceOffState(AiAvatar ai, DataTable dt) : base(ai, dt) { }
        #endregion
        
        #region FSMState Implementation
        public override void Enter()
        {
            base.Enter();
        }

        public override void Update()
        {
            base.Update();
            
            if(m_Avatar.IsControlled)
            {
                return;
            }
            
            if(m_MustRun)
            {
                // One frame recomputes the target and the following frames add to the timer. Once
                // 0.01 has built up, the next frame recomputes again, so at usual frame times
                // recomputing and counting alternate.
                if(m_NeedUpdate)
                {
                    m_RunTo = m_Ai.ComputeBestPos();
                    m_NeedUpdate = false;
                }
                else
                {
                    m_TimeCount += Time.deltaTime;
                    if(m_TimeCount >= c_TimeToWait)
                    {
                        m_TimeCount = 0f;
                        m_NeedUpdate = true;
                    }
                }
                
                Vector3 dist = m_RunTo - m_Avatar.Position;
                // Arriving within 0.1 stops the avatar and ends both running and refreshing; after
                // that, Update no longer moves it in this state.
                if(dist.magnitude < 0.1f)
                {
                    m_Avatar.Move(Vector3.zero, false);
                    m_MustRun = false;
                }
                else
                {
                    m_Avatar.Move(dist, false);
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
