/*
 * Shared base for the AI's FSM states. The constructor stores the owning AiAvatar, its avatar
 * controller and the data table in protected fields, and every derived state reads those fields
 * instead of looking them up again.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.FSM;

using Jokgu.Avatar;
using MelvoNia.Constants;

namespace Jokgu.Ai
{
    /// <summary>
    /// Base class for a state.
    /// </summary>
    public abstract class BaseState : FSMState
    {
        #region Fields
        protected AiAvatar m_Ai;
        protected AvatarController m_Avatar;
        protected Jokgu.DataTable m_DataTable;
        #endregion
        
        #region Construction / Destruction
        protected BaseState(AiAvatar ai, Jokgu.DataTable dt)
        {
            m_Ai = ai;
            // The controller is read from the AI once, at construction time.
            m_Avatar = ai.AvatarController;
            m_DataTable = dt;
        }
        #endregion
    }
}
