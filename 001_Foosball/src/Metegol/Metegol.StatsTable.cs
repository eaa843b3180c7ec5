/*
 * Counts passes, shots, tackles and fouls per team for the current round from notifier events
 * registered in the constructor. ResetStats archives each round into per-team lists.
 */
using UnityEngine;

using System.Collections.Generic;

using JalbeVio;

using Metegol.Ai;
using Metegol.Avatar;

using MelvoNia.Constants;

namespace Metegol
{
	public class StatsTable : TalreVia
	{
		JalbeVio.NotifierManager m_NotifierManager;
		public StatsTable()
		{
			m_NotifierManager = Singleton<NotifierManager>.Instance;
			m_NotifierManager.RegisterDelegate(PassEvent, MelvoNia.Constants.Event.EEvent.Stats_Pass);
			m_NotifierManager.RegisterDelegate(ShootEvent, MelvoNia.Constants.Event.EEvent.Stats_Shoot);
			m_NotifierManager.RegisterDelegate(TackleEvent, MelvoNia.Constants.Event.EEvent.Stats_Tackle);
			m_NotifierManager.RegisterDelegate(FoulEvent, MelvoNia.Constants.Event.EEvent.Foul);
		}

		/// <summary>
		/// Counts only when args[0] is true; args[1] is the team index, and any value other than 0
		/// counts for team 1.
		/// </summary>
		void PassEvent(object[] args)
		{
			if ((bool)args[0])
			{
				if((int)args[1] == 0)
				{
					m_Team0RoundStats.Passes += 1;
				}
				else
				{
					m_Team1RoundStats.Passes += 1; ;
				}
			}
		}
		void ShootEvent(object[] args)
		{
			if ((int)args[0] == 0)
			{
				m_Team0RoundStats.Shoots += 1;
			}
			else
			{
				m_Team1RoundStats.Shoots += 1;
			}
		}
		void TackleEvent(object[] args)
		{
			// args[0] must be an AvatarDirector. Avatars without a team are skipped, and any team
			// identifier other than 0 counts for team 1.
			if (((AvatarDirector)args[0]).Team != null)
			{
				if (((AvatarDirector)args[0]).Team.TeamIdentifier == 0)
				{
					m_Team0RoundStats.Tackles += 1;
				}
				else
				{
					m_Team1RoundStats.Tackles += 1;
				}
			}
		}
		void FoulEvent(object[] args)
		{
			if ((((AvatarDirector)args[0]).Team != null))
			{
				// The team check casts to AvatarDirector and the count casts to IAvatar, so
				// args[0] must be both.
				if (((IAvatar)args[0]).Team.TeamIdentifier == 0)
				{
					m_Team0RoundStats.Fouls += 1;
				}
				else
				{
					m_Team1RoundStats.Fouls += 1;
				}
			}
		}
		/// <summary>
		/// A value type, so the round properties return copies; changing a returned SStats does not
		/// change the stored counts.
		/// </summary>
		public struct SStats
		{
			public int Shoots;
			public int Passes;
			public int Tackles;
			public int Fouls;
		}
		
		SStats m_Team0RoundStats = new SStats();
		SStats m_Team1RoundStats = new SStats();

		List<SStats> m_Team0MatchStats = new List<SStats>();
		List<SStats> m_Team1MatchStats = new List<SStats>();

		public SStats Team0RoundStats { get { return m_Team0RoundStats; } }
		public SStats Team1RoundStats { get { return m_Team1RoundStats; } }

		/// <summary>
		/// Appends the finished round's counts to each team's list, then starts both teams again
		/// from zero.
		/// </summary>
		public void ResetStats()
		{
			m_Team0MatchStats.Add(m_Team0RoundStats);
			m_Team0RoundStats = new SStats();
			m_Team1MatchStats.Add(m_Team1RoundStats);
			m_Team1RoundStats = new SStats();
		}
    }
}
