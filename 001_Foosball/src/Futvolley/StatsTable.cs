/*
 * Counts per-team game statistics by listening to notifier events. The constructor registers one
 * handler per event with the shared NotifierManager. Each handler reads the team index from the
 * event arguments and bumps a field of the current round's totals: team 0 goes to the first team
 * and any other value to the second. ResetStats archives both round totals into match lists and
 * starts fresh ones, and BestShotPercentage derives a rate from the current round.
 */
using System.Collections.Generic;

using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;

using JalbeVio;

namespace Futvolley
{
	public class StatsTable: TalreVia
	{
		/// <summary>
		/// A value type, so the round-stat getters return copies and changing a returned SStats
		/// does not alter the table.
		/// </summary>
		public struct SStats
		{
			public int PointScored;
			public int BallOut;
			public int Aces;
			public int Pass;
			public int Shoot;
            public int BestShoot;
			public int BestStreak;
			public int CurrentStreak;
		}
		
		private NotifierManager m_NotifierManager;
		
		private SStats m_Team0RoundStats= new SStats();
		private SStats m_Team1RoundStats= new SStats();
		
		private List<SStats> m_Team0MatchStats= new List<SStats>();
		private List<SStats> m_Team1MatchStats= new List<SStats>();
		
		////////////////////////////////////////////////////////////////////////
		public StatsTable()
		{
			m_NotifierManager= Singleton<NotifierManager>.Instance;
            m_NotifierManager.RegisterDelegate(ShootEvent, EEvent.Stats_Shoot);
            m_NotifierManager.RegisterDelegate(PassEvent, EEvent.PassDone);
            m_NotifierManager.RegisterDelegate(BestShootEvent, EEvent.Stats_BestShootJGFV );
			m_NotifierManager.RegisterDelegate(Goal, EEvent.Stats_PointJGFV);
			m_NotifierManager.RegisterDelegate(ScorePoint, EEvent.Stats_ScoredPointJGFV);
			m_NotifierManager.RegisterDelegate(Ace, EEvent.Stats_AceJGFV );
			m_NotifierManager.RegisterDelegate(Foul, EEvent.Stats_FoulJGFV );
		}
		
        ////////////////////////////////////////////////////////////////////////
		private void PassEvent(params object[] args)
		{
			// Pass events must carry exactly two arguments, the first being the team, and any
			// other count is ignored. The first argument has to be a boxed int or the cast throws.
			if(args != null && args.Length == 2)
			{
				int team= (int)args[0];
				if(team == 0)
					++m_Team0RoundStats.Pass;
				else
					++m_Team1RoundStats.Pass;
			}
		}
		
        ////////////////////////////////////////////////////////////////////////
		private void ShootEvent(params object[] args)
		{
			// Shot events carry only the team index; calls with no arguments or with extra ones
			// are ignored.
			if(args != null && args.Length == 1)
			{
				int team= (int)args[0];
				if(team == 0)
					++m_Team0RoundStats.Shoot;
				else
					++m_Team1RoundStats.Shoot;
			}
		}

        ////////////////////////////////////////////////////////////////////////
        private void BestShootEvent(params object[] args)
        {
            if (args != null && args.Length == 1)
            {
                int team = (int)args[0];
                if (team == 0)
                    ++m_Team0RoundStats.BestShoot;
                else
                    ++m_Team1RoundStats.BestShoot;
            }
        }
        
        ////////////////////////////////////////////////////////////////////////
		private void Goal(params object[] args)
		{
			// Tracks scoring runs: the scoring team's current streak grows and raises its best
			// streak when exceeded, and the other team's streak restarts. Example: team 0 scores
			// three times, then team 1 once, leaving team 0 at current 0 and best 3, and team 1 at
			// current 1 and best 1.
			if(args != null && args.Length == 1)
			{
				int team= (int)args[0];
				if(team == 0)
				{
					++m_Team0RoundStats.CurrentStreak;
					if( m_Team0RoundStats.CurrentStreak > m_Team0RoundStats.BestStreak )
						m_Team0RoundStats.BestStreak= m_Team0RoundStats.CurrentStreak;
	                m_Team1RoundStats.CurrentStreak = 0;
				}
				else
				{
					++m_Team1RoundStats.CurrentStreak;
					if( m_Team1RoundStats.CurrentStreak > m_Team1RoundStats.BestStreak )
						m_Team1RoundStats.BestStreak= m_Team1RoundStats.CurrentStreak;
	                m_Team0RoundStats.CurrentStreak = 0;
				}
			}
		}
        
        ////////////////////////////////////////////////////////////////////////
		private void ScorePoint(params object[] args)
		{
			if(args != null && args.Length == 1)
			{
				int team= (int)args[0];
				if(team == 0)
                    ++m_Team0RoundStats.PointScored;
				else
                    ++m_Team1RoundStats.PointScored;
			}
		}

        ////////////////////////////////////////////////////////////////////////
		private void Ace(params object[] args)
		{
			if(args != null && args.Length == 1)
			{
				int team= (int)args[0];
				if(team == 0)
					++m_Team0RoundStats.Aces;
				else
					++m_Team1RoundStats.Aces;
			}
		}

        ////////////////////////////////////////////////////////////////////////
		private void Foul(params object[] args)
		{
			if(args != null && args.Length == 1)
			{
				int team= (int)args[0];
				// Fouls are counted into BallOut for the team named in the event.
				if(team == 0)
					++m_Team0RoundStats.BallOut;
				else
					++m_Team1RoundStats.BallOut;
			}
		}

		////////////////////////////////////////////////////////////////////////
		public SStats Team0RoundStats{ get{ return m_Team0RoundStats; } }

		////////////////////////////////////////////////////////////////////////
		public SStats Team1RoundStats{ get{ return m_Team1RoundStats; } }
		
		////////////////////////////////////////////////////////////////////////
		public void ResetStats()
		{
			// The structs are copied into the lists, so the archived entries stay unchanged while
			// the new zeroed totals start counting.
			m_Team0MatchStats.Add( m_Team0RoundStats );
			m_Team0RoundStats = new SStats();
			m_Team1MatchStats.Add( m_Team1RoundStats );
			m_Team1RoundStats = new SStats();
		}
        
        ////////////////////////////////////////////////////////////////////////
        public int BestShotPercentage(int team)
        {
            if(team == 0)
            {
                if (m_Team0RoundStats.Shoot == 0)
                    return 0;
                // The integer result truncates: 3 best shots out of 7 gives 42.857, then 42. With
                // no shots the method returns 0 instead of dividing by zero.
                return (int)(100.0f * ((float)m_Team0RoundStats.BestShoot / (float)m_Team0RoundStats.Shoot));
            }
            else
            {
                if (m_Team1RoundStats.Shoot == 0)
                    return 0;
                return (int)(100.0f *((float)m_Team1RoundStats.BestShoot / (float)m_Team1RoundStats.Shoot));
            }
        }
	}
}
