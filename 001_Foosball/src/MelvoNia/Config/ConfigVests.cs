using System.Collections.Generic;
using System.Xml;

using ETeam = MelvoNia.Constants.Game.ETeam;
using EVest = MelvoNia.Constants.Game.EVest;

using JalbeVio;

namespace MelvoNia.Config
{
	/// <summary>
	/// A class that contains the reference to the vests in the game for all the teams and the configuration for
	/// the Match Vests: Predefined colors for Teams that need to change their Vests for a Match.
	/// </summary>
	public class ConfigVests : ConfigFileBase
	{
		/// <summary>
		/// A data structure to have all the information of the preconfigured matches.
		/// </summary>
		public struct SMatchVests
		{
			public ETeam TeamA;
			public ETeam TeamB;
			public EVest VestA;
			public EVest VestB;
		}
	

		/// <summary>
		/// The Datas that contains the information from the config files.
		/// </summary>
		private SMatchVests[] m_MatchVests;

		public ConfigVests(string path) : base(path)
		{
		}

		/// <summary>
		/// Sets the vests based on the Teams and the configure match vests on the config file.
		/// </summary>
		/// <param name="teams">Teams of the match to configure the vests for.</param>
		/// <param name="vests">Vests[] output reference parameter</param>
		public void ConfigureMatchVests(ETeam[] teams, ref EVest[] vests)
		{
			ConfigureMatchVests(teams, ref vests, false);
		}

		/// <summary>
		/// Sets the vests based on the Teams and the configure match vests on the config file.
		/// </summary>
		/// <param name="teams">Teams of the match to configure the vests for.</param>
		/// <param name="vests">Vests output reference parameter</param>
		/// <param name="storyMode">Is the match in storyMode</param>
		public void ConfigureMatchVests(ETeam[] teams, ref EVest[] vests, bool storyMode)
		{
			int nTeams = teams.Length;
			// On a length mismatch the vests are left untouched.
			if (teams.Length != vests.Length)
			{
				Logger.Log("Error", "ConfigureMatchVests failed because teams.Length != vests.Length: "+teams.Length+" != "+vests.Length);
				return;
			}

			// by default home team places the home vests
			for (int t = 0; t < nTeams; ++t)
			{
				vests[t] = EVest.Home;
			}
			
			// Then we've to check if the visitors team use the same color of the Home Team
			for (int t = 1; t < nTeams; ++t)
			{
				if (teams[t-1] == teams[t])
				{
					vests[t] = EVest.Visitors;
				}
			}
			
			// A preset overrides the clash rule and matches in either order, swapping its vests
			// when the teams are reversed. The first matching preset wins. Any loaded preset makes
			// this read teams[1], so at least two teams are then required.
			if (null != m_MatchVests)
			{
				for (int i = 0; i < m_MatchVests.Length; i++)
				{
					SMatchVests matchVests = m_MatchVests[i];
					if (matchVests.TeamA == teams[0] && matchVests.TeamB == teams[1])
					{
						vests[0] = matchVests.VestA;
						vests[1] = matchVests.VestB;
						break;
					}
					else if (matchVests.TeamB == teams[0] && matchVests.TeamA == teams[1])
					{
						vests[0] = matchVests.VestB;
						vests[1] = matchVests.VestA;
						break;
					}
				}
			}
		}

		protected override void LoadConfigProperties(XmlNode document)
		{
			List<SMatchVests> matchVestsList = new List<SMatchVests>();
			XmlNodeList matchNodeList        = document.SelectNodes("/Vests/Match");
			foreach (XmlNode matchNode in matchNodeList)
			{
				bool result = true;
				SMatchVests matchVests;
				// The Count values mark fields that were not read. Each field must be assigned
				// before it can be passed by ref.
				matchVests.TeamA	= ETeam.Count;
				matchVests.TeamB	= ETeam.Count;
				matchVests.VestA	= EVest.Count;
				matchVests.VestB	= EVest.Count;
				// &= evaluates all four reads without short-circuiting. The match is kept only if
				// every read returned true.
				result &= Constants.Game.ReadTeamValue(matchNode, "TeamA", ref matchVests.TeamA);
				result &= Constants.Game.ReadTeamValue(matchNode, "TeamB", ref matchVests.TeamB);
				result &= Constants.Game.ReadVestValue(matchNode, "VestA", ref matchVests.VestA);
				result &= Constants.Game.ReadVestValue(matchNode, "VestB", ref matchVests.VestB);
				
				if (result)
				{
					matchVestsList.Add(matchVests);
				}
			}
			m_MatchVests = matchVestsList.ToArray();
		}
	}
}
