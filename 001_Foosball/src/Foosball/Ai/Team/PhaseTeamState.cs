
/*
 * Base state for a set-piece phase, either offensive or defensive depending on the constructor
 * flag. Enter clears all five team roles and the recorded passer. On the first Update that finds a
 * ball holder, the state records that holder as the passer and retries its enter hook each frame
 * until the hook returns true. From then on it runs the update hook until the ball holder differs
 * from the passer, and after that the exit hook. An offensive exit also sends Action_Restarted.
 */
namespace Foosball.Ai.Team
{
	internal class PhaseTeamState : TeamState
	{
		/// <summary>
		/// Static, so all phase states share the one recorded passer.
		/// </summary>
		protected static AiAvatar s_Passer = null;
		private bool m_Offensive;
		private bool m_FirstUpdate = true;
		protected JalbeVio.NotifierManager m_NotifierManager;

		public PhaseTeamState(bool offensive)
			: base()
		{
			m_Offensive = offensive;
			m_NotifierManager = JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance;
		}


		public override void Enter()
		{
            SetCurrentBlocker(null);
            SetCurrentMarker(null, null);
            SetCurrentPresser(null);
            SetCurrentBallCatcher(null);
            SetCurrentCenterCaller(null);
			s_Passer = null;
			m_FirstUpdate = true;
		}

		public override void Update()
		{
			if (m_FirstUpdate)
			{
				if(DataTable.BallHolder == null) return;
				s_Passer = DataTable.AiBallHolder;
				if (m_Offensive)
				{
					// A false return keeps the flag set, so the enter hook is tried again next
					// frame. The exit check below still runs in this frame.
					m_FirstUpdate = !EnterInAttackPhase();
				}
				else
				{
					m_FirstUpdate = !EnterInDefendPhase();
				}
			}

			if (!DoesExitPhase())
			{
				if (m_Offensive)
				{
					UpdateAttackPhase();
				}
				else
				{
					UpdateDefendPhase();
				}
			}
			else
			{
				if (m_Offensive)
				{
					ExitAttackPhase();
					ExitPhase();
				}
				else
				{
					ExitDefendPhase();
				}
			}
		}
		
		protected virtual bool EnterInAttackPhase() { return true; }
		protected virtual bool EnterInDefendPhase() { return true; }
		protected virtual void UpdateAttackPhase() { }
		protected virtual void UpdateDefendPhase() { }
		protected virtual void ExitAttackPhase() { }
		protected virtual void ExitDefendPhase() { }
		
		protected virtual void ExitPhase()
		{
			m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Action_Restarted);
		}
		protected  virtual bool DoesExitPhase() 
		{ 
			return s_Passer != DataTable.AiBallHolder;
		}
	}
}
