/*
 * Unlocks Steam achievements through SteamInterface.Stats, with a per-session list of names
 * already sent to avoid repeat calls. Static entry points build the achievement name from a team
 * name and flag index, a lockable category and element, or a given string, then check
 * IsAlreadyAchieved, which looks at the local list and then asks Steam, before calling Set.
 * In-game unlocks run as a coroutine that spaces the achievements out. With debugEnabled, an IMGUI
 * panel lets a tester send or clear any name by hand.
 */
using UnityEngine;
using System.Collections.Generic;
using Zennetro;
using Constants = MelvoNia.Constants;

/// <summary>
/// Global-namespace alias so scene objects can use the type without the Zennetro namespace.
/// </summary>
public class Achievements : Zennetro.Achievements {}

namespace Zennetro
{
	public class Achievements : MonoBehaviour
	{
		#region CONSTANTS and VARIABLES	
		public bool debugEnabled;

		private static Achievements m_Instance = null;

		/// <summary>
		/// Names known to be unlocked this session; they are filled by a successful Set or by Steam
		/// reporting an achievement as already achieved.
		/// </summary>
		private List<string> m_SentAchievs = new List<string>();
		private string m_AchievementText = string.Empty;
		#endregion

		#region MONOBEHAVIOUR VIRTUAL METHODS
		/// <summary>
		/// A second instance only logs an error and stays alive; the static methods keep using the
		/// first one.
		/// </summary>
		void Awake()
		{
			if( m_Instance == null)
			{
				m_Instance = this;
			}
			else
			{
				Debug.LogError("There can be only one Achievements instance");
			}
		}
		#endregion

	#region PRIVATE METHODS
		/// <summary>
		/// The local list is checked first; otherwise Steam is asked, and a positive answer is
		/// cached. An unknown name returns false, so callers go on to try Set.
		/// </summary>
		bool IsAlreadyAchieved(string achievementName)
		{
			if(m_SentAchievs.Count > 0 && m_SentAchievs.LastIndexOf(achievementName) >= 0)
			{
				if(debugEnabled)
					Debug.Log("Achievement " + achievementName + " already there!");

				return true;
			}

			bool achieved = false;
			if(Get(achievementName, out achieved))
			{
				if(achieved)
					m_SentAchievs.Add(achievementName);

				return achieved;
			}
			else
			{
				return false;
			}
		}

		bool Get(string achievementName, out bool achieved)
		{
			bool foundAchievement = SteamInterface.Stats.GetAchievement(achievementName, out achieved);

			if(debugEnabled)
				Debug.Log("Steam GetAchievement: achievementName:" + achievementName + " - found:" + foundAchievement + " - achieved:" + achieved);
			
			return foundAchievement;
		}

		/// <summary>
		/// Returns the result of StoreStats, not of SetAchievement, so an unknown name can still
		/// count as success and be added to m_SentAchievs.
		/// </summary>
		bool Set(string achievementName)
		{
			bool setAchievement = SteamInterface.Stats.SetAchievement(achievementName);
			bool storeStats = SteamInterface.Stats.StoreStats();

			if(debugEnabled)
				Debug.Log("Steam SetAchievement: achievementName:" + achievementName + " - found:" + setAchievement + " - storeStats:" + storeStats);

			return storeStats;
		}

		bool Clear(string achievementName)
		{
			bool clearAchievement = SteamInterface.Stats.ClearAchievement(achievementName);
			bool storeStats = SteamInterface.Stats.StoreStats();
			
			if(debugEnabled)
				Debug.Log("Steam ClearAchievement: achievementName:" + achievementName + " - found:" + clearAchievement + " - storeStats:" + storeStats);
			
			return storeStats;
		}

		/// <summary>
		/// Each true flag i unlocks achievementName + i; for example, "IngameRed" with flags
		/// {false, true} unlocks only "IngameRed1". A 7-second wait follows every true flag,
		/// including ones already achieved.
		/// </summary>
		System.Collections.IEnumerator UnlockIngameRoutine(string achievementName, bool[] achievements, float delay)
		{
			yield return new WaitForSeconds(delay);

			for(int i=0; i<achievements.Length; i++)
			{
				if(achievements[i])
				{
					string sendAchiev = achievementName + i.ToString();
					if(!IsAlreadyAchieved(sendAchiev))
					{
						if(Set(sendAchiev))
						{
							m_SentAchievs.Add(sendAchiev);
						}
						else if(debugEnabled)
						{
							Debug.LogWarning("Steamworks: achievement " + sendAchiev + " not found!");
						}
					}
					yield return new WaitForSeconds(7f);
				}
			}
		}
	#endregion

	#region STATIC METHODS
		/// <summary>
		/// The coroutine runs on the singleton, so it keeps running if the caller is destroyed.
		/// </summary>
		public static void UnlockIngame(string teamName, bool[] achievements, float delay = 0f)
		{
			string achievementName = "Ingame" + teamName;
			m_Instance.StartCoroutine(m_Instance.UnlockIngameRoutine(achievementName, achievements, delay));
		}
	
		/// <summary>
		/// The element is cast according to the category, so it must be an EGameMode for GameMode
		/// and an ETeam otherwise, or the cast throws. For example, Team with a team value named
		/// Red gives "UnlockedTeamRed". A category with no case leaves the name as "Unlocked".
		/// </summary>
		public static void UnlockReward(Constants.Game.ELockable lockable, System.Object elt)
		{
			string achievementName = "Unlocked";
			
			switch((Constants.Game.ELockable) lockable)
			{
				case Constants.Game.ELockable.GameMode:
					achievementName += "Mode"+((Constants.Game.EGameMode) elt).ToString();
					break;
				case Constants.Game.ELockable.Field:
					achievementName += "Field"+((Constants.Game.ETeam) elt).ToString();
					break;
				case Constants.Game.ELockable.Team:
					achievementName += "Team"+((Constants.Game.ETeam) elt).ToString();
					break;
				case Constants.Game.ELockable.SuperSkill:
					achievementName += "Skill"+((Constants.Game.ETeam) elt).ToString();
					break;
				case Constants.Game.ELockable.Dribble:
					achievementName += "Dribble"+((Constants.Game.ETeam) elt).ToString();
					break;
				case Constants.Game.ELockable.Spirit:
					achievementName += "Spirit"+((Constants.Game.ETeam) elt).ToString();
					break;
			}
		
			if(!m_Instance.IsAlreadyAchieved(achievementName))
			{
				if(m_Instance.Set(achievementName))
				{
					m_Instance.m_SentAchievs.Add(achievementName);
				}
				else
				{
					Debug.LogWarning("Steamworks: achievement " + achievementName + " not found!");
				}
			}
		}

		public static void UnlockTrophy(string achievementName)
		{
			if(!m_Instance.IsAlreadyAchieved(achievementName))
			{
				if(m_Instance.Set(achievementName))
				{
					m_Instance.m_SentAchievs.Add(achievementName);
				}
				else
				{
					Debug.LogWarning("Steamworks: achievement " + achievementName + " not found!");
				}
			}
		}
		#endregion

		/// <summary>
		/// Debug panel only; it calls Steam only when Steamworks reports that it is initialized,
		/// and it bypasses the sent-achievements list.
		/// </summary>
		void OnGUI()
		{
			if(!debugEnabled)
				return;

			GUILayout.BeginVertical();

			GUILayout.Space(50);
			m_AchievementText = GUILayout.TextField(m_AchievementText, GUILayout.Width(150));
			if(GUILayout.Button("Send Achievement", GUILayout.Width(150)))
			{
				if(Steamworks.IsInitialized)
				{
					Set(m_AchievementText);
				}
			}
			if(GUILayout.Button("Clear Achievement", GUILayout.Width(150)))
			{
				if(Steamworks.IsInitialized)
				{
					Clear(m_AchievementText);
				}
			}

			GUILayout.EndVertical();
		}
	}
}
