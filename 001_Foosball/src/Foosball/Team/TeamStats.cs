/*
 * Holds one team's special-skill gauge, per-action gain table, fair-play chance and the seconds
 * the ball spent on each field side. The gauge is clamped to [0,1] by the SpecialSkill setter;
 * frame drain and fill scale by frame time, while event gains add fixed amounts from the table
 * filled by SetStats. A threshold shared by all instances, read once from the AI config, drives
 * GetSuggestedSide.
 */
using UnityEngine;
using System;
using static MelvoNia.Constants.Game;
using MelvoNia.Config;
using JalbeVio;

namespace Foosball.Team
{
	/// <summary>
	/// Serializable so Unity can store it as a serialized field of Team.
	/// </summary>
	[Serializable]
	public class TeamStats
	{
		// Serialized fields
		[SerializeField] private float m_DecreaseSpecialSkillValue = 0.03f;
		[SerializeField] private float m_IncreaseSpecialSkillValue;
		[SerializeField] private float m_SpecialSkill;
		/// <summary>
		/// Indexed by EAction; entries SetStats does not fill stay 0.
		/// </summary>
		[SerializeField] private float[] m_SpecialSkillValues = new float[(int)EAction.Count];
		[SerializeField] private float m_FairPlay = 0.25f;

		// Algo
		private static bool s_Initialized;

		// Private fields
		private ITeam m_Owner;
		private float[] m_BallSideTimes = new float[(int)ESide.Count];
		private ESide m_SuggestedSide = ESide.Middle;

		public TeamStats()
		{
			if (s_Initialized == false)
			{
				ConfigAi configAi = Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Ai) as ConfigAi;
				if (configAi != null)
				{
					s_SideChangeMinDif = configAi.TryGetvalue("TeamSideChangeMinDif");
				}

				s_Initialized = true;
			}

			// Integer Random.Range excludes its upper bound, so the start side is enum value 0 or
			// 1, never 2.
			m_SuggestedSide = (ESide)UnityEngine.Random.Range(0, 2);
		}

		#region Getters and Setters
		public float SpecialSkill
		{
			get { return m_SpecialSkill; }
			// Every change through this setter clamps to [0,1].
			private set
			{
				m_SpecialSkill = Mathf.Clamp01(value);
			}
		}
		public float FairPlay
		{
			get
			{
				// Requires SetOwner first, since the owner's spirit is read here.
				if (m_Owner.TeamSpirit == ESpirit.FairPlay)
				{
					return 0.9f;
				}

				return m_FairPlay;
			}
		}
		public Vector3 BallSideTimes
		{
			// Components x, y, z hold the times for side values 0, 1 and 2.
			get { return new Vector3(m_BallSideTimes[0], m_BallSideTimes[1], m_BallSideTimes[2]); }
		}
		#endregion

		#region Utility functions

		public void SetStats(ConfigTeams.STeamDatas stats)
		{
			m_FairPlay = stats.FairPlay;
			m_DecreaseSpecialSkillValue = stats.DecreaseSpecialSkillValue;
			m_IncreaseSpecialSkillValue = stats.IncreaseSpecialSkillValue;
			m_SpecialSkillValues[(int)EAction.Shoot] = stats.ShootSpecialSkillValue;
			m_SpecialSkillValues[(int)EAction.Dribble] = stats.DribbleSpecialSkillValue;
			m_SpecialSkillValues[(int)EAction.Pass] = stats.PassSpecialSkillValue;
			m_SpecialSkillValues[(int)EAction.Tackle] = stats.TackleSpecialSkillValue;
			m_SpecialSkillValues[(int)EAction.DodgeTackle] = stats.DodgeTackleSpecialSkillValue;
			m_SpecialSkillValues[(int)EAction.MarkFoul] = stats.MarkFoulSpecialSkillValue;
			m_SpecialSkillValues[(int)EAction.MakeFoul] = stats.MakeFoulSpecialSkillValue;
			m_SpecialSkillValues[(int)EAction.MakeArrest] = stats.MakeArrestSpecialSkillValue;
			m_SpecialSkillValues[(int)EAction.RetakeBall] = stats.RetakeBallSpecialSkillValue;
			m_SpecialSkillValues[(int)EAction.KeepBall] = stats.KeepBallSpecialSkillValue;
		}

		public void SetOwner(ITeam owner)
		{
			m_Owner = owner;
		}

		public bool SpecialSkillAvailable()
		{
			return m_SpecialSkill >= 1.0f;
		}

		public bool SpecialSkillDisabled()
		{
			return m_SpecialSkill <= 0.0f;
		}

		/// <summary>
		/// Drain is per second, e.g. at 0.03 per second a full gauge empties in about 33 seconds.
		/// </summary>
		public void UpdateDecreaseSpecialSkill()
		{
			SpecialSkill -= m_DecreaseSpecialSkillValue * Time.deltaTime;
		}

		public void UpdateIncreaseSpecialSkill()
		{
			if (SpecialSkill < 1.0f)
			{
				SpecialSkill += m_IncreaseSpecialSkillValue * Time.deltaTime;
			}
		}

		public void KeepTheBallIncreaseSpecialSkill()
		{
			if (SpecialSkill < 1.0f)
			{
				// The ball-holding rate is the KeepBall value plus the base rate, scaled by
				// smoothed frame time.
				SpecialSkill += m_SpecialSkillValues[(int)EAction.KeepBall] * Time.smoothDeltaTime + m_IncreaseSpecialSkillValue * Time.smoothDeltaTime;
			}
		}

		public void SetDebugSpecialSkillValue(float value)
		{
			// Bypasses the setter but clamps the same way.
			m_SpecialSkill = Mathf.Clamp01(value);
		}

		public void ResetSpecialSkill()
		{
			m_SpecialSkill = 0.0f;
		}
		#endregion
		
		#region Algo
		public void IncreaseSpecialSkill(EAction action)
		{
			if (SpecialSkill < 1.0f)
			{
				// A fixed step clamped at the top, e.g. 0.9 plus 0.2 gives 1.
				SpecialSkill += m_SpecialSkillValues[(int)action];
			}
		}
		#endregion

		#region Field usage
		public void UpdateFieldUsage(ESide side)
		{
			// Adds this frame's seconds to the side's total.
			m_BallSideTimes[(int)side] += Time.deltaTime;
		}

		public Vector3 GetFieldUsage()
		{
			Vector3 value = new Vector3(m_BallSideTimes[0], m_BallSideTimes[1], m_BallSideTimes[2]);
			float total = m_BallSideTimes[0] + m_BallSideTimes[1] + m_BallSideTimes[2];
			// Each side becomes a rounded percentage, e.g. times 10, 20, 10 give 25, 50, 25; after
			// rounding the sum need not be 100.
			value.x = Mathf.Round((value.x / total) * 100.0f);
			value.y = Mathf.Round((value.y / total) * 100.0f);
			value.z = Mathf.Round((value.z / total) * 100.0f);

			return value;
		}

		/// <summary>
		/// Default 30, replaced in the first constructor when the AI config is found.
		/// </summary>
		private static float s_SideChangeMinDif = 30.0f;
		/// <summary>
		/// If the current side has more than the threshold while the other two together have less,
		/// it moves at random to one of them. Then a side whose time plus the threshold is below
		/// both others overrides that; with threshold 30 and times 5, 50, 60 for Left, Middle,
		/// Right, Left is returned.
		/// </summary>
		public ESide GetSuggestedSide()
		{
			// Has to change side ?
			if (m_BallSideTimes[((int)m_SuggestedSide + 1) % 3] + m_BallSideTimes[((int)m_SuggestedSide + 2) % 3] < s_SideChangeMinDif &&
				m_BallSideTimes[(int)m_SuggestedSide] > s_SideChangeMinDif)
			{
				if (UnityEngine.Random.value >= 0.5f)
				{
					m_SuggestedSide = (ESide)(((int)m_SuggestedSide + 1) % 3);
				}
				else
				{
					m_SuggestedSide = (ESide)(((int)m_SuggestedSide + 2) % 3);
				}
			}

			// Choose the most currently used ball side for defensive
			if (m_BallSideTimes[(int)ESide.Left] + s_SideChangeMinDif < m_BallSideTimes[(int)ESide.Middle] &&
				m_BallSideTimes[(int)ESide.Left] + s_SideChangeMinDif < m_BallSideTimes[(int)ESide.Right])
			{
				m_SuggestedSide = ESide.Left;
			}

			// Choose the most currently used ball side for defensive
			if (m_BallSideTimes[(int)ESide.Middle] + s_SideChangeMinDif < m_BallSideTimes[(int)ESide.Left] &&
				m_BallSideTimes[(int)ESide.Middle] + s_SideChangeMinDif < m_BallSideTimes[(int)ESide.Right])
			{
				m_SuggestedSide = ESide.Middle;
			}

			// Choose the most currently used ball side for defensive
			if (m_BallSideTimes[(int)ESide.Right] + s_SideChangeMinDif < m_BallSideTimes[(int)ESide.Left] &&
				m_BallSideTimes[(int)ESide.Right] + s_SideChangeMinDif < m_BallSideTimes[(int)ESide.Middle])
			{
				m_SuggestedSide = ESide.Right;
			}

			return m_SuggestedSide;
		}
		#endregion
	}
}
