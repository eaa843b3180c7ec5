/*
 * Runs the avatar toward the pass spot from ComputeBestPos and asks AiAvatar.SignalPass each frame
 * until it succeeds. It then drifts the aim slightly and calls EndPass once a random delay has
 * passed.
 */
namespace Futvolley.Ai
{
	using UnityEngine;
	using JalbeVio;
	using JalbeVio.FSM;
	using JalbeVio.Pause;
	using Futvolley.Avatar;

	public class PassState : BaseState {
		#region constants
		private const float c_MinTime = 0.7f;
		private const float c_MaxTime = 1.2f;
		#endregion
		#region member variables
		private bool m_WaitThenPass = false;
		private Vector3 m_RunTo = Vector3.zero;
        private bool m_Run = true;
		private float m_Timer = 0;
		private float m_TimeTillPass = 0;
		private float m_XAxis = 0, m_ZAxis = 0;
		private float m_InitialDist = 0;
		#endregion

		#region Constructor
		public PassState(AiAvatar ai, DataTable dt) : base(ai,dt) {
		}
		#endregion Constructor
		
		#region FSMState
		public override void Enter() {
			base.Enter();

			m_RunTo = m_Ai.ComputeBestPos();
			m_InitialDist = (m_RunTo - m_Avatar.Position).magnitude;
			// Delay between the accepted signal and EndPass, 0.7 to 1.2 s.
			m_TimeTillPass = UnityEngine.Random.Range(c_MinTime, c_MaxTime);
            m_Ai.DetermineWaitTime();
			// With the integer overload, each axis is one of -2, -1, 0 or 1; the pair is streamed
			// as aim drift while waiting.
			m_XAxis = UnityEngine.Random.Range(-2, 2);
			m_ZAxis = UnityEngine.Random.Range(-2, 2);
		}
		public override void Update() {
			base.Update();

			Vector3 dif = m_RunTo - m_Avatar.Position;

			if (m_Run && !m_WaitThenPass)
            {
                if (dif.magnitude < 0.3f)
                {
                    m_Avatar.Move(Vector3.zero, false);
					m_Run = false;
                }
                else
                    m_Avatar.Move(dif.NormalizedSafe(), false);
            }

            if (!m_WaitThenPass)
            {
                // Shoot when avatar near pass pos
                if (dif.magnitude < 0.3f || m_InitialDist > 2)
                {
                    m_WaitThenPass = m_Ai.SignalPass();
					// A refused signal sets m_Run again, so the avatar keeps closing on the spot
					// until the signal is accepted.
					m_Run = !m_WaitThenPass;
                }
            }
            else
            {
                // while waiting rotate a little the avatar
                m_Timer += Time.deltaTime;

				m_Avatar.TargetSystem.StreamAxis(new Vector3(m_XAxis, 0, m_ZAxis));
				
                if (m_Timer >= m_TimeTillPass)
					m_Avatar.EndPass();
            }
		}
		public override void Exit() {
			base.Exit();
		}
		#endregion	
	}
}
