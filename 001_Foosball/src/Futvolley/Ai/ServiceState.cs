/*
 * Runs a CPU serve. The avatar stops, a random landing target on the opposite x side is set on the
 * target system, and after a 1 s pause the avatar walks to its serve spot. There it starts the
 * serve and sends ShootZoneDetermined; 0.75 s later it ends the serve with a random value and
 * switches to ReplaceDef.
 */
namespace Futvolley.Ai
{
	using UnityEngine;
	using JalbeVio;
	using JalbeVio.FSM;
	using JalbeVio.Pause;
	using Futvolley.Avatar;
	using Futvolley.Field;

	public class ServiceState : BaseState {
		#region constants
        private const float c_WaitTime = 1;
        private const float c_TimeBeforeService = 0.75f;
        #endregion
        #region member variables
        private Vector3 m_Target = Vector3.zero;
        private Vector3 m_RunTo = Vector3.zero;
        private float m_Timer = 0;
        private bool m_WaitingTimeOver = false;
        private bool m_EndService = false;
		#endregion

		#region Constructor
		public ServiceState(AiAvatar ai, DataTable dt) : base(ai,dt) {
		}
		#endregion Constructor
		
		#region FSMState
		public override void Enter() {
			base.Enter();

            m_Avatar.Move(Vector3.zero, false);

            IField f = m_DataTable.Field;
            Vector2 side;

            // Position in Strategy Wall x
            Vector2 wallShootPos = new Vector2(f.BottomLeftBound.y * 0.95f, f.TopRightBound.y * 0.95f);
            
            // select random a x wall side for shooting
            if (m_Avatar.IsLeftSide)
                side = new Vector2(f.TopRightBound.x / 2.0f, f.TopRightBound.x * 0.95f);
            else
                side = new Vector2(f.BottomLeftBound.x * 0.95f, f.BottomLeftBound.x / 2.0f);

            float targetX = UnityEngine.Random.Range(side.x, side.y);
            float targetZ = UnityEngine.Random.Range(wallShootPos.x, wallShootPos.y);

            float runToZ = m_Avatar.Position.z;

            // [75%] -> Just stay on service pos
            // [25%] -> Go to center vertical or shoot position
            if (UnityEngine.Random.Range(0, 4) > 2)
                runToZ = UnityEngine.Random.Range(wallShootPos.x, wallShootPos.y);

            m_RunTo = new Vector3(m_Avatar.Position.x, 0, runToZ);
            m_Target = new Vector3(targetX, 0.01f, targetZ);

            m_Avatar.TargetSystem.Position = m_Target;
		}
		public override void Update() {
			base.Update();
            if (!m_WaitingTimeOver)
            {
                m_Timer += Time.deltaTime;
                if (m_Timer >= c_WaitTime)
                    m_WaitingTimeOver = true;
            }
            else if (m_EndService)
            {
                m_Timer += Time.deltaTime;
                if (m_Timer >= c_TimeBeforeService)
                {
                    m_Avatar.EndService(UnityEngine.Random.Range(0f, 1f));
                    // Switching to ReplaceDef ends this state right after the serve is released.
                    m_Ai.SetState(AiAvatar.EState.ReplaceDef);
                }
            }
            else
            {
                Vector3 dif = m_RunTo - m_Avatar.Position;
                if (dif.magnitude <= 0.1f)
                {
                    m_Avatar.StartService();
                    m_Avatar.TargetSystem.Position = m_Target;
                    Singleton<NotifierManager>.Instance.SendEvent(MelvoNia.Constants.Event.EEvent.ShootZoneDetermined, m_Target, m_Avatar.Team.TeamIdentifier);
                    m_EndService = true;
                    m_Timer = 0;
                }
                m_Avatar.Move(dif, false);
            }
		}
		public override void Exit() {
			base.Exit();
		}
		#endregion	
	}
}
