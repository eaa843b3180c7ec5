/*
 * Moves the avatar toward the attacking spot from AiAvatar.ComputeBestPos for as long as the state
 * lasts. Unlike ReplaceDefState it never stops refreshing, so it keeps tracking whatever
 * ComputeBestPos returns.
 */
namespace Futvolley.Ai
{
	using UnityEngine;
	using JalbeVio;
	using JalbeVio.FSM;
	using JalbeVio.Pause;
	using Futvolley.Avatar;

	public class ReplaceOffState : BaseState {
		#region constants
        private const float c_TimeToWait = 0.01f;
        #endregion
        #region member variables
        private Vector3 m_RunTo = Vector3.zero;
        private float m_TimeCount = 0;
        private bool m_MustRun = true;
        private bool m_NeedUpdate = true;
		#endregion

		#region Constructor
		public ReplaceOffState(AiAvatar ai, DataTable dt) : base(ai,dt) {
		}
		#endregion Constructor
		
		#region FSMState
		public override void Enter() {
			// No target is computed here; m_NeedUpdate starts true, so the first Update fetches
			// it.
			base.Enter();
		}

		public override void Update() {
			base.Update();

            if (m_MustRun)
            {
                // Initial compute not updated every frame
                if (m_NeedUpdate)
                {
                    m_RunTo = m_Ai.ComputeBestPos();
                    m_NeedUpdate = false;
                }
                else
                {
                    // Same refresh cycle as ReplaceDefState: one recompute, then frames counting
                    // up to 0.01 s.
                    m_TimeCount += Time.deltaTime;
                    if (m_TimeCount >= c_TimeToWait)
                    {
                        m_TimeCount = 0;
                        m_NeedUpdate = true;
                    }
                }

                Vector3 dif = m_RunTo - m_Avatar.Position;

                // Inside 0.1 units the avatar halts for that frame, but m_MustRun stays true, so
                // it moves again if the spot shifts.
                if (dif.magnitude < 0.1f)
                    m_Avatar.Move(Vector3.zero, false);
                else
                    m_Avatar.Move(dif, false);
			}
		}
		public override void Exit() {
			base.Exit();
		}
		#endregion	
	}
}
