/*
 * Walks the avatar to the defensive spot from AiAvatar.ComputeBestPos, refreshing that spot while
 * moving. Once there, it stops for good and holds still for the rest of this state.
 */
namespace Futvolley.Ai
{
	using UnityEngine;
	using JalbeVio;
	using JalbeVio.FSM;
	using JalbeVio.Pause;
	using Futvolley.Avatar;

	public class ReplaceDefState : BaseState {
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
		public ReplaceDefState(AiAvatar ai, DataTable dt) : base(ai,dt) {
		}
		#endregion Constructor
		
		#region FSMState
		public override void Enter() {
			base.Enter();

            m_RunTo = m_Ai.ComputeBestPos();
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
                    // Recomputing alternates with counting: after a recompute, frames add
                    // deltaTime until 0.01 s is reached. At 60 fps (about 0.017 s a frame) the
                    // spot therefore refreshes every other frame.
                    m_TimeCount += Time.deltaTime;
                    if (m_TimeCount >= c_TimeToWait)
                    {
                        m_TimeCount = 0;
                        m_NeedUpdate = true;
                    }
                }

                Vector3 dif = m_RunTo - m_Avatar.Position;

                // Within 0.1 units m_MustRun turns off, and nothing in this state sets it back.
                if (dif.magnitude < 0.1f)
                {
                    m_Avatar.Move(Vector3.zero, false);
                    m_MustRun = false;
                }
                else
                    m_Avatar.Move(dif, false);
            }
            else
                m_Avatar.Move(Vector3.zero, false);

        }
		public override void Exit() {
			base.Exit();
		}
		#endregion	
	}
}
