/*
 * Scores a two-team Jokgu match from ball ground-hit events. Each hit while the ball is in play is
 * judged: a point to one team, or nothing for a valid return. Goal stops play, adds to the score
 * and sends stats and Goal_Validated events. It then either ends the set through WinTheSet, which
 * sends EndGame, or stores the time so that UpdateRule calls InGame.ResetBallAndTeams 2 seconds
 * later. The serve goes to the team awarded the point. Shutdown must be called to drop the
 * notifier delegate.
 */
namespace Jokgu.Rules
{

	using Jokgu.Ball;
	using Jokgu.Game;

	using MelvoNia;
	using MelvoNia.Constants;
	using Event = MelvoNia.Constants.Event;

	using Sports;

	using UnityEngine;

	using JalbeVio;


	//=====================================
	//=====================================
	//=====================================
	public class GameRule : ARuler
	{
		//---------------------------
		//---------------------------
		//---------------------------
		public GameRule(DataTable dataTable, InGame inGameState)
			: base()
		{
			Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);
			m_NotifierManager.RegisterDelegate(BallHitTheGround, Event.EEvent.BallHitTheGround);

			// Each array has two slots, indexed by team identifier 0 or 1.
			m_TeamScore = new int[2];
			m_TeamSet = new int[2];

			m_DataTable = dataTable;

			m_InGameState = inGameState;
        }
		

		//---------------------------
		//---------------------------
		public int[] Score
		{
			get { return m_TeamScore; }
		}

		//---------------------------
		//---------------------------
		public int Team1Score
		{
			get { return m_TeamScore[0]; }
		}


		//---------------------------
		//---------------------------
		public int Team2Score
		{
			get { return m_TeamScore[1]; }
		}
		

		//---------------------------
		//---------------------------
		//---------------------------
		public override void Shutdown()
		{
			m_NotifierManager.UnregisterDelegate(BallHitTheGround, Event.EEvent.BallHitTheGround);
			base.Shutdown();
		}


		//---------------------------
		//---------------------------
		public override void UpdateRule()
		{
            m_ElapsedTime += Time.deltaTime;

            // An m_GoalTime of 0 means no restart is pending. For example, after a point at time
            // 10.0, play restarts on the first UpdateRule after 12.0.
            if (m_GoalTime != 0.0f && Time.time - m_GoalTime > c_WaitTimeBeforeReEngage)
            {
                m_InGameState.ResetBallAndTeams(m_TeamId);
                m_GoalTime = 0;
            }
		}

		//---------------------------
		//---------------------------
		public override void ApplyRule()
		{
		}

		// ================================
		// ================================
		public void ForceEndRound()
		{
		    // The point goes to the leading team, and a tie goes to team 0. For example, a 3-3
		    // score gives team 0 the point.
		    m_TeamId = m_TeamScore[0] >= m_TeamScore[1] ? 0 : 1;
            Goal();

			Main.ShowCursor(true);
		}

		// ================================
		// ================================
		public void ResetScore()
		{
			// Only points are cleared; the set counts stay.
			m_TeamScore[ 0 ] = m_TeamScore[ 1 ] = 0;
		}


		//---------------------------
		//---------------------------
		void BallHitTheGround(object[] args)
		{
			if(args.Length == 1 && args[0].GetType() == typeof(Jokgu.Ball.Ball.BallHitGroundInfos))
			{
				BallHitTheGround((Jokgu.Ball.Ball.BallHitGroundInfos)args[0]);
			}
		}


		//---------------------------
		//---------------------------
		void BallHitTheGround(Ball.BallHitGroundInfos ballHitTheGroundInfos)
		{
			if (!m_DataTable.Ball.InPlay)
			{
				return;
			}

			//-----------------
			// Check faults and goals for each case
			//-----------------
			if (!ballHitTheGroundInfos.CourtTouchedOnce)
			{
				// Goal
				m_TeamId = 1 - ballHitTheGroundInfos.LastTouchingTeam;
				// A ball that never touched the court scores for the team opposite the last
				// toucher. For example, LastTouchingTeam 1 gives the point to team 0.
				Goal();
				m_NotifierManager.SendEvent(Event.EEvent.Stats_FoulJGFV, ballHitTheGroundInfos.LastTouchingTeam);
			}
			else
			{
				// Landing on the shooting team's own side gives the opponent the point. Landing in
				// the court after at most one hit in a row and three ground touches is a valid
				// return, and play goes on.
				bool teamIsLeft = m_DataTable.Teams[ballHitTheGroundInfos.LastShootingTeam].IsLeftSide;

				// Goal
				if (teamIsLeft == ballHitTheGroundInfos.IsLeftSide)
				{
		            m_TeamId = 1 - ballHitTheGroundInfos.LastShootingTeam;
				    Goal();

					m_NotifierManager.SendEvent(Event.EEvent.Stats_FoulJGFV, ballHitTheGroundInfos.LastShootingTeam);
				}
				// Return valid
				else if (ballHitTheGroundInfos.InTheCourt
						 && ballHitTheGroundInfos.HitInARow <= 1
						 && ballHitTheGroundInfos.HitTheGround <= 3)
				{

				}
				// Goal || foul
				else
				{
					// In every other case, a landing on the left side gives the point to team 1,
					// and any other landing gives it to team 0.
					m_TeamId = 0;
					if (ballHitTheGroundInfos.IsLeftSide)
					{
						m_TeamId = 1;
					}
				    Goal();

					// If the last toucher's own side matches the landing side, it is logged as
					// that team's foul. Otherwise it is a scored point, and also an ace when the
					// ball's last action was the service.
					if(m_DataTable.Teams[ballHitTheGroundInfos.LastTouchingTeam].IsLeftSide == ballHitTheGroundInfos.IsLeftSide)
					{	// Foul
						m_NotifierManager.SendEvent(Event.EEvent.Stats_FoulJGFV, ballHitTheGroundInfos.LastTouchingTeam);
					}
					else
					{
						m_NotifierManager.SendEvent(Event.EEvent.Stats_ScoredPointJGFV, m_TeamId);

						// Ace ?
						if (m_DataTable.Ball.ServiceAsLastAction)
						{
							m_NotifierManager.SendEvent(Event.EEvent.Stats_AceJGFV, m_TeamId);
						}
					}
				}
			}
		}


		//---------------------------
		//---------------------------
		void Goal()
		{
            // Clearing InPlay first makes the guard in BallHitTheGround ignore further hits until
            // play resumes.
            m_DataTable.Ball.InPlay = false;
			m_TeamScore[m_TeamId]++;
			m_NotifierManager.SendEvent(Event.EEvent.Stats_PointJGFV, m_TeamId);

            // Give the ball to the opponent
            Jokgu.Avatar.AvatarController opponent = m_DataTable.Teams[1 - m_TeamId].Avatars[0];
            opponent.PlaySound("GiveBall", true, 1.0f, opponent.Transform);

            // A set needs 5 points and a 2-point lead: 5-3 wins, 5-4 plays on, and 6-4 wins.
            // Points that don't win the set start the 2-second restart timer.
            if (m_TeamScore[m_TeamId] >= c_SetScore)
			{
				int difference = m_TeamScore[m_TeamId] - m_TeamScore[(m_TeamId + 1) % 2];
				if (difference >= 2)
				{
					WinTheSet();
				}
			                else
                {
                    m_GoalTime = Time.time;
                }
			}
            else
            {
                m_GoalTime = Time.time;
            }
			
			// The event carries the score array itself, not a copy.
			m_NotifierManager.SendEvent(Event.EEvent.Goal_Validated, m_TeamScore);
		}
		

		//---------------------------
		//---------------------------
		void WinTheSet()
		{
			// Counts the set for m_TeamId. Both branches send EndGame with points and sets, clear
			// the restart timer and show the cursor, so no automatic restart follows a set.
			m_TeamSet[m_TeamId]++;
            if (m_TeamSet[m_TeamId] == m_DataTable.RoundCount)
            {
                JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance.SendEvent(MelvoNia.Constants.Event.EEvent.EndGame, m_TeamScore, m_TeamSet);
                m_GoalTime = 0;

                Main.ShowCursor(true);
            }
            else
            {
                JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance.SendEvent(MelvoNia.Constants.Event.EEvent.EndGame, m_TeamScore, m_TeamSet);
                m_GoalTime = 0;
                Main.ShowCursor(true);
            }
			

		}


        //---------------------------
        //---------------------------
        //---------------------------
        int[] m_TeamScore;
        int[] m_TeamSet;

        int m_TeamId;

        float m_GoalTime;
		float m_ElapsedTime;
		InGame m_InGameState;
		NotifierManager m_NotifierManager;
		DataTable m_DataTable;
		const int c_SetScore = 5;
		const int c_SetMaxCount = 3;
		const float c_WaitTimeBeforeReEngage = 2.0f;
	}

}
