/*
 * Loads per-team settings from an XML document whose root is /Teams, keyed by the ETeam value that
 * matches each child element's name. For each team, a Datas section fills one STeamDatas per vest,
 * and a Composition section fills one avatar array per vest. The Composition pass reads the
 * already-loaded Datas to size its arrays and to store the captain, so within a team Datas should
 * come before Composition. After all teams are read, the default-vest special skill values are
 * scaled by the DefaultTeam's values. GetDatas and GetComposition then serve lookups, falling back
 * to DefaultTeam.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using ETeam = MelvoNia.Constants.Game.ETeam;
using EVest = MelvoNia.Constants.Game.EVest;
using EAvatar = MelvoNia.Constants.Game.EAvatar;
using EAvatarId = MelvoNia.Constants.Game.EAvatarId;

using JalbeVio;

namespace MelvoNia.Config
{
	public class ConfigTeams : ConfigFileBase
	{
		/// <summary>
		/// Each Property's Name attribute is parsed against these names, so an unknown name makes
		/// Enum.Parse throw and aborts the load; Count is only a sentinel.
		/// </summary>
		public enum EDatas
		{
			CompositionCount	,
			FairPlay			,
			Cleanliness			,
			Defense				,
			Attack				,
			MoveEasiness		,

			ShootSpecialSkillValue	,
			DribbleSpecialSkillValue,
			PassSpecialSkillValue	,

			TackleSpecialSkillValue		,
			DodgeTackleSpecialSkillValue,
			MarkFoulSpecialSkillValue	,
			MakeFoulSpecialSkillValue	,
			MakeArrestSpecialSkillValue	,

			RetakeBallSpecialSkillValue	,
			KeepBallSpecialSkillValue	,

			IncreaseSpecialSkillValue	,
			DecreaseSpecialSkillValue	,
			
			Count
		}

		/// <summary>
		/// Holds one vest's settings; IsLoaded is true only for vests that had their own node under
		/// Datas, and Captain is set from the Composition section, not from Datas.
		/// </summary>
		public struct STeamDatas
		{
			public bool IsLoaded;
			public int	CompositionCount;
			public EAvatarId	Captain;
			public float	FairPlay;
			public float	Cleanliness;
			public float	Defense;
			public float	Attack;
			public float	MoveEasiness;
			public float	ShootSpecialSkillValue;
			public float	DribbleSpecialSkillValue;
			public float	PassSpecialSkillValue;
			public float	TackleSpecialSkillValue;
			public float	DodgeTackleSpecialSkillValue;
			public float	MarkFoulSpecialSkillValue;
			public float	MakeFoulSpecialSkillValue;
			public float	MakeArrestSpecialSkillValue;
			public float	RetakeBallSpecialSkillValue;
			public float	KeepBallSpecialSkillValue;
			public float	IncreaseSpecialSkillValue;
			public float	DecreaseSpecialSkillValue;
		};

		/// <summary>
		/// One array per team, indexed by (int)EVest; entries are structs, so loaders change them
		/// in place through the array reference stored here.
		/// </summary>
		private Dictionary<ETeam, STeamDatas[]> m_TeamsDatas;
		/// <summary>
		/// Per team and vest, the avatar for each slot; a vest with no Composition node stays null.
		/// </summary>
		private Dictionary<ETeam, EAvatar[][]> m_Compositions;
		
		/// <summary>
		/// Slot count used when no loaded Datas entry gives a CompositionCount.
		/// </summary>
		private const int c_MinCompositionCount = 5; 

		public ConfigTeams(string path) : base(path)
		{
		}

		/// <summary>
		/// Unknown teams get the DefaultTeam composition; if DefaultTeam was never loaded, the
		/// indexer throws KeyNotFoundException.
		/// </summary>
		public EAvatar[][] GetComposition(ETeam teamId)
		{
			if ( m_Compositions.ContainsKey(teamId) )
			{
				return m_Compositions[teamId];
			}
			return m_Compositions[ETeam.DefaultTeam];
		}

		/// <summary>
		/// Same fallback as GetComposition; the returned array is the stored one, so writes to its
		/// elements change the shared config.
		/// </summary>
		public STeamDatas[] GetDatas(ETeam teamId)
		{
			if ( m_TeamsDatas.ContainsKey(teamId) )
			{
				return m_TeamsDatas[teamId];
			}
			return m_TeamsDatas[ETeam.DefaultTeam];
		}

		/// <summary>
		/// Rebuilds both dictionaries, so a reload discards earlier data; element names not
		/// matching an ETeam are skipped silently.
		/// </summary>
		protected override void LoadConfigProperties(XmlNode document)
		{
			m_TeamsDatas = new Dictionary<ETeam, STeamDatas[]>();
			m_Compositions = new Dictionary<ETeam, EAvatar[][]>();

			XmlNode nodeRoot = document.SelectSingleNode("/Teams");
			XmlNodeList teamsNode = nodeRoot.ChildNodes;
			foreach (XmlNode teamNode in teamsNode)
			{
				string name = teamNode.Name;

				if ( Enum.IsDefined(typeof(ETeam), name) )
				{
					ETeam teamId	= (ETeam)Enum.Parse(typeof(ETeam), name);
					XmlNodeList teamsChildNode = teamNode.ChildNodes;
					foreach (XmlNode node in teamsChildNode)
					{
						if ( node.Name == "Datas" )
						{
							LoadTeamsDatas(node, teamId);
						}
						else if ( node.Name == "Composition" )
						{
							LoadTeamsComposition(node, teamId);
						}
					}
				}
			}

			// Update Default skillvalue based on Team
			for (ETeam id = ETeam.Stripped; id < ETeam.Count; ++id)
			{
				// Teams without a Datas section are skipped, but DefaultTeam must have one or the
				// lookups below throw; only element 0 (the default vest) is scaled.
				if ( !m_TeamsDatas.ContainsKey(id) ) continue;
				// Multiplies the team value by the default team's, e.g. a team Shoot value of 1.2
				// and a default of 0.5 give 0.6.
				m_TeamsDatas[id][0].ShootSpecialSkillValue		*= m_TeamsDatas[ETeam.DefaultTeam][0].ShootSpecialSkillValue; 
				m_TeamsDatas[id][0].DribbleSpecialSkillValue	*= m_TeamsDatas[ETeam.DefaultTeam][0].DribbleSpecialSkillValue;
				m_TeamsDatas[id][0].PassSpecialSkillValue		*= m_TeamsDatas[ETeam.DefaultTeam][0].PassSpecialSkillValue;
				m_TeamsDatas[id][0].TackleSpecialSkillValue		*= m_TeamsDatas[ETeam.DefaultTeam][0].TackleSpecialSkillValue;
				m_TeamsDatas[id][0].DodgeTackleSpecialSkillValue*= m_TeamsDatas[ETeam.DefaultTeam][0].DodgeTackleSpecialSkillValue;
				m_TeamsDatas[id][0].MarkFoulSpecialSkillValue	*= m_TeamsDatas[ETeam.DefaultTeam][0].MarkFoulSpecialSkillValue;
				m_TeamsDatas[id][0].MakeFoulSpecialSkillValue	*= m_TeamsDatas[ETeam.DefaultTeam][0].MakeFoulSpecialSkillValue;
				m_TeamsDatas[id][0].MakeArrestSpecialSkillValue	*= m_TeamsDatas[ETeam.DefaultTeam][0].MakeArrestSpecialSkillValue;
				m_TeamsDatas[id][0].RetakeBallSpecialSkillValue	*= m_TeamsDatas[ETeam.DefaultTeam][0].RetakeBallSpecialSkillValue;
				m_TeamsDatas[id][0].KeepBallSpecialSkillValue	*= m_TeamsDatas[ETeam.DefaultTeam][0].KeepBallSpecialSkillValue;
				m_TeamsDatas[id][0].IncreaseSpecialSkillValue	*= m_TeamsDatas[ETeam.DefaultTeam][0].IncreaseSpecialSkillValue;
				m_TeamsDatas[id][0].DecreaseSpecialSkillValue	*= m_TeamsDatas[ETeam.DefaultTeam][0].DecreaseSpecialSkillValue;
			}
		}

		/// <summary>
		/// The array is registered before filling, so the filled values are visible through the
		/// dictionary; a second Datas node for the same team makes Add throw.
		/// </summary>
		private void LoadTeamsDatas(XmlNode document, ETeam teamId)
		{
			STeamDatas[] teamDatas = new STeamDatas[(int)EVest.Count];
			for (int i = 0; i < (int)EVest.Count; ++i)
			{
				teamDatas[i].IsLoaded = false;
			}
			m_TeamsDatas.Add(teamId, teamDatas);

			XmlNodeList list = document.ChildNodes;
			foreach (XmlNode node in list)
			{
				if ( Enum.IsDefined(typeof(EVest), node.Name) )
				{
					EVest vest		= (EVest)Enum.Parse(typeof(EVest), node.Name);
					int iVest		= (int)vest;
					// If vest 0 is already loaded, the whole struct, IsLoaded included, is copied
					// into this vest, then its own Properties override single fields; vest 0 must
					// therefore come first in the XML for other vests to inherit from it.
					teamDatas[iVest].IsLoaded = true;
					// Update by default vest
					if ( teamDatas[0].IsLoaded )
					{
						teamDatas[iVest] = teamDatas[0];
					}
					XmlNodeList vestNodes = node.ChildNodes;
					foreach (XmlNode node2 in vestNodes)
					{
						if ( node2.Name != "Property" )
						{
							Logger.Log("Error", "Node not recognized in ConfigTeams.xml (Datas) : " + node2.Name);
						}
						else
						{
							// A missing Name or Value attribute gives a NullReferenceException,
							// and a malformed number makes Parse throw.
							EDatas eData = (EDatas)Enum.Parse(typeof(EDatas), node2.Attributes["Name"].Value);
							switch ( eData )
							{
								case EDatas.CompositionCount:
									teamDatas[iVest].CompositionCount = int.Parse(node2.Attributes["Value"].Value);
								break;
								case EDatas.FairPlay:
									// Commas become dots and the invariant culture is used, so
									// "0,75" and "0.75" both give 0.75 whatever the machine
									// locale.
									teamDatas[iVest].FairPlay = float.Parse(node2.Attributes["Value"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
								break;
								case EDatas.Cleanliness:
									teamDatas[iVest].Cleanliness = float.Parse(node2.Attributes["Value"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
								break;
								case EDatas.Attack:
									teamDatas[iVest].Attack = float.Parse(node2.Attributes["Value"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
								break;
								case EDatas.Defense:
									teamDatas[iVest].Defense = float.Parse(node2.Attributes["Value"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
								break;
								case EDatas.MoveEasiness:
									teamDatas[iVest].MoveEasiness = float.Parse(node2.Attributes["Value"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
								break;
								case EDatas.ShootSpecialSkillValue:
									teamDatas[iVest].ShootSpecialSkillValue = float.Parse(node2.Attributes["Value"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
								break;
								case EDatas.DribbleSpecialSkillValue:
									teamDatas[iVest].DribbleSpecialSkillValue = float.Parse(node2.Attributes["Value"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
								break;
								case EDatas.PassSpecialSkillValue:
									teamDatas[iVest].PassSpecialSkillValue = float.Parse(node2.Attributes["Value"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
								break;
								case EDatas.TackleSpecialSkillValue:
									teamDatas[iVest].TackleSpecialSkillValue = float.Parse(node2.Attributes["Value"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
								break;
								case EDatas.DodgeTackleSpecialSkillValue:
									teamDatas[iVest].DodgeTackleSpecialSkillValue = float.Parse(node2.Attributes["Value"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
								break;
								case EDatas.MarkFoulSpecialSkillValue:
									teamDatas[iVest].MarkFoulSpecialSkillValue = float.Parse(node2.Attributes["Value"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
								break;
								case EDatas.MakeFoulSpecialSkillValue:
									teamDatas[iVest].MakeFoulSpecialSkillValue = float.Parse(node2.Attributes["Value"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
								break;
								case EDatas.MakeArrestSpecialSkillValue:
									teamDatas[iVest].MakeArrestSpecialSkillValue = float.Parse(node2.Attributes["Value"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
								break;
								case EDatas.RetakeBallSpecialSkillValue:
									teamDatas[iVest].RetakeBallSpecialSkillValue = float.Parse(node2.Attributes["Value"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
								break;
								case EDatas.KeepBallSpecialSkillValue:
									teamDatas[iVest].KeepBallSpecialSkillValue = float.Parse(node2.Attributes["Value"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
								break;
								case EDatas.IncreaseSpecialSkillValue:
									teamDatas[iVest].IncreaseSpecialSkillValue = float.Parse(node2.Attributes["Value"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
								break;
								case EDatas.DecreaseSpecialSkillValue:
									teamDatas[iVest].DecreaseSpecialSkillValue = float.Parse(node2.Attributes["Value"].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
								break;
								// Every EDatas member but Count has a case, so only a Property
								// named Count lands here.
								default:
									Logger.LogYellow("Error", "Unsupported case yet when parsing ConfigTeams: " + node2.Attributes["Name"].Value + " - " + eData);
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Relies on the team's Datas having been loaded earlier, both for slot counts and for
		/// storing the captain.
		/// </summary>
		private void LoadTeamsComposition(XmlNode document, ETeam teamId)
		{
			EAvatar[][] teamComposition = new EAvatar[(int)EVest.Count][];
			for (int i = 0; i < (int)EVest.Count; ++i)
			{
				teamComposition[i] = null;
			}
			// Add throws if the team already has a Composition.
			m_Compositions.Add(teamId, teamComposition);

			XmlNodeList list = document.ChildNodes;
			foreach (XmlNode node in list)
			{
				if ( Enum.IsDefined(typeof(EVest), node.Name) )
				{
					EVest vest		= (EVest)Enum.Parse(typeof(EVest), node.Name);
					int iVest		= (int)vest;
					// The slot count comes from this vest's Datas if loaded, else from vest 0's,
					// else from the constant; e.g. an unloaded vest 2 with vest 0 CompositionCount
					// 7 gets 7 slots.
					int cmpCount	= c_MinCompositionCount;
					if ( m_TeamsDatas.ContainsKey(teamId) )
					{
						if ( m_TeamsDatas[teamId][iVest].IsLoaded )
						{
							cmpCount = m_TeamsDatas[teamId][iVest].CompositionCount;
						}
						else if ( m_TeamsDatas[teamId][0].IsLoaded )
						{
							cmpCount = m_TeamsDatas[teamId][0].CompositionCount;
						}
					}
					teamComposition[iVest] = new EAvatar[cmpCount];
					XmlNodeList vestNodes = node.ChildNodes;
					foreach (XmlNode node2 in vestNodes)
					{
						if ( node2.Name != "Property" )
						{
							Logger.Log("Error", "Node not recognized in ConfigTeams.xml (Compositions) : " + node2.Name);
						}
						else
						{
							// The Name attribute is an EAvatarId used directly as the slot index,
							// so its int value must be below cmpCount or the store throws
							// IndexOutOfRangeException.
							EAvatarId id = (EAvatarId)Enum.Parse(typeof(EAvatarId), node2.Attributes["Name"].Value);
							// If is not captain
							if ( id != EAvatarId.Captain )
							{
								EAvatar avatar = (EAvatar)Enum.Parse(typeof(EAvatar), node2.Attributes["Value"].Value);
								teamComposition[iVest][(int)id] = avatar;
							}
							else
							{
								// The captain entry stores an EAvatarId in the vest's Datas, not a
								// slot, and throws KeyNotFoundException if the team has no Datas.
								m_TeamsDatas[teamId][iVest].Captain = (EAvatarId)Enum.Parse(typeof(EAvatarId), node2.Attributes["Value"].Value);
							}
						}
					}
				}
			}
		}
	}
}
