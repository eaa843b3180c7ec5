/*
 * Abstract base for the AI's FSM states. The constructor stores the owning AiAvatar, the
 * AvatarController it returns at that moment, and the shared DataTable, so subclasses can drive
 * movement and read match data.
 */
namespace Futvolley.Ai
{
	using UnityEngine;
	using JalbeVio;
	using JalbeVio.FSM;
	using JalbeVio.Pause;
	using Futvolley.Avatar;

	public abstract class BaseState : FSMState {
		#region Protected Variables
		protected AiAvatar m_Ai = null;
		protected AvatarController m_Avatar = null;
		protected DataTable m_DataTable = null;
		#endregion Protected Variables
		
		#region Constructor
		protected BaseState(AiAvatar ai, DataTable dt) {
			m_Ai = ai;
			m_Avatar = ai.AvatarController;
			m_DataTable = dt;
		}

		#endregion Constructor

		#region Coroutines
		#endregion Coroutines

		#region Functions
		#endregion functions
	}
}
