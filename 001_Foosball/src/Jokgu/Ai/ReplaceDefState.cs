/*
 * Walks an AI avatar back to the defensive spot its AI computes once on entry, then holds it
 * still; Update does nothing while a player controls the avatar.
 */
using UnityEngine;
using Jokgu.Ai;
using Jokgu.Avatar;

using Random = UnityEngine.Random;

namespace Jokgu.Ai
{
    /// <summary>
    /// State pour se replacer en défense.
    /// </summary>
    public class ReplaceDefState : BaseState
    {
        #region Fields
        private Vector3 m_RunTo = Vector3.zero;
        private bool m_MustRun = true;
        #endregion
        
        #region Construction / Destruction
        public ReplaceDefState(AiAvatar ai, DataTable dt) : base(ai, dt) { }
        #endregion
        
        #region FSMState Implementation
        public override void Enter()
        {
            base.Enter();            
            m_RunTo = m_Ai.ComputeBestPos();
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
                Vector3 dist = m_RunTo - m_Avatar.Position;
                // The destination stays fixed from Enter. Within 0.1 the avatar stops, and it
                // stays stopped for the rest of the state.
                if(dist.magnitude < 0.1f)
                {
                    m_Avatar.Move(Vector3.zero, false);
                    m_MustRun = false;
                }
                else
                {
                    // Move receives the raw offset here, not a unit vector.
                    m_Avatar.Move(dist, false);
                }
            }
            else
            {
                m_Avatar.Move(Vector3.zero, false);
            }
        }

        public override void Exit()
        {
            base.Exit();
        }
        #endregion
    }
}
