/*
 * Holds the shared state of one match: teams, avatars, human and AI controllers, field, ball,
 * scores, possession and selection settings. PrepareDataTable builds the containers and reads the
 * selections from an ExchangeTable. The Add methods then fill the containers as scene objects are
 * created, each with a fixed capacity or a first-one-wins rule. Properties expose the data to
 * other systems, and the BallHolder setter keeps the ball and the latest holder and toucher in
 * step. Clear shuts down human players and drops most references, so PrepareDataTable must run
 * again before any further Add call.
 */
using UnityEngine;

using System.Collections.Generic;

using MelvoNia.Constants;
using MelvoNia.Formation;
using MelvoNia.HumanPlayer;

using Sports;
using Sports.View;

namespace Metegol
{
	public class DataTable : ADataTable
	{
		Team.ITeam[] m_Teams;
		Avatar.IAvatar[] m_Avatars;
		Field.IField m_Field;
		Avatar.IAvatar m_GoalKeeper;
		int[] m_PlayersSide;
		/// <summary>
		/// Human players in the order they were added, sized from the HumanPlayersCount selection;
		/// null when that count is 0 or less.
		/// </summary>
		HumanPlayer<Avatar.IAvatar, Team.ITeam>[] m_Players;
		/// <summary>
		/// Each added avatar maps to null here at first; Clear shuts down only the non-null values.
		/// </summary>
		Dictionary<Avatar.IAvatar, HumanPlayer<Avatar.IAvatar, Team.ITeam>> m_HumanPlayers;
		Ball.IBall m_Ball;
		int[] m_TeamsScore;
		bool m_GoldGoal;
		bool m_WaitForInField;
		Avatar.IAvatar m_BallHolder;
		Avatar.IAvatar m_LatestBallHolder;
		Avatar.IAvatar m_LatestBallToucher;
		List<Ai.AiAvatar> m_AiAgents;
		int m_AvatarsCount;
		int m_TeamsCount;
		int m_PlayersCount;
		/// <summary>
		/// Per-team counters handed out by TeamPlayersCount.
		/// </summary>
		int[] m_TeamPlayersCount;
		int m_PlayersMaxCount;
		int[] m_TeamPlayersMaxCount;
		FormationTable m_FormationTable;
		int[] m_PlayersControllerType;
		int[] m_PlayersControllerIdx;
		float m_ElapsedTime;
		int[] m_ValuesToReach;
		int m_Handicap;
		StatsTable m_StatsTable;
		float m_LockShootTime;
		/// <summary>
		/// Defaults used unless RoundCount or RoundTime set them.
		/// </summary>
		int m_RoundCount = 3;
		float m_RoundTime = 120f;

		public DataTable()
		{
		}

		public DataTable(Sports.View.ExchangeTable exchangeTable)
			: base(exchangeTable)
		{
		}

		public override bool PrepareDataTable(Sports.View.ExchangeTable exchangeTable)
		{
			m_ExchangeTableReference = exchangeTable;

			FormationReader formationReader = new FormationReader();
			m_FormationTable = formationReader.FormationTable;

			// result is combined with &=, which still performs every later lookup. Once one lookup
			// fails, each following if (result) block is skipped, so those fields keep their
			// defaults and the method returns false.
			bool result = true;

			// outResult is reused for every lookup.
			object outResult = null;
			result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.HumanPlayersCount, ref outResult);
			if (result)
			{
				m_PlayersMaxCount = (int)outResult;
			}

			m_AiAgents = new List<Ai.AiAvatar>();
			m_HumanPlayers = new Dictionary<Avatar.IAvatar, HumanPlayer<Avatar.IAvatar, Team.ITeam>>();
			m_Avatars = new Avatar.IAvatar[5];

			// Player arrays and controller selections are read only when at least one human player
			// is expected; otherwise they stay null.
			if (m_PlayersMaxCount > 0)
			{
				m_Players = new HumanPlayer<Avatar.IAvatar, Team.ITeam>[m_PlayersMaxCount];

				m_PlayersSide = new int[m_PlayersMaxCount];
				result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.PlayersSide, ref outResult);
				if (result)
				{
					// The as cast leaves the field null if the stored value is not an int[].
					m_PlayersSide = outResult as int[];
				}
				result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.PlayersController, ref outResult);
				if (result)
				{
					m_PlayersControllerType = outResult as int[];
				}
				result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.PlayersControllerIdx, ref outResult);
				if (result)
				{
					m_PlayersControllerIdx = outResult as int[];
				}
			}

			m_Teams = new Team.ITeam[2];
			m_TeamsScore = new int[2];
			m_TeamPlayersMaxCount = new int[2];
			m_TeamPlayersCount = new int[2];
			result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.TeamPlayerCount, ref outResult);
			if (result)
			{
				m_TeamPlayersMaxCount = outResult as int[];
			}
			// Clamps each team's size to 0–4, so a stored 6 becomes 4; the array needs at least
			// two entries.
			for (int i = 0; i < 2; ++i)
				m_TeamPlayersMaxCount[i] = Mathf.Clamp(m_TeamPlayersMaxCount[i], 0, 4);

			m_ValuesToReach = new int[2];
			result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.ValuesToReach, ref outResult);
			if (result)
			{
				m_ValuesToReach = outResult as int[];
			}

			// Handicap is read apart from result, so a missing value falls back to 0 without
			// failing the preparation.
			if (exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.Handicap, ref outResult))
			{
				m_Handicap = (int)outResult;
			}
			else
			{
				m_Handicap = 0;
			}
			// A fresh StatsTable is created on each preparation.
			m_StatsTable = new StatsTable();

			return result;
		}

		/// <summary>
		/// Avatars and the goalkeeper share five slots, and further calls are ignored.
		/// Dictionary.Add throws if the same avatar is added twice.
		/// </summary>
		public void AddAvatar(Avatar.IAvatar avatar)
		{
			if (m_AvatarsCount < 5)
			{
				m_Avatars[m_AvatarsCount] = avatar;
				m_HumanPlayers.Add(avatar, null);
				m_AvatarsCount++;
			}
		}
		public void AddAgent(Ai.AiAvatar agent)
		{
			m_AiAgents.Add(agent);
		}
		/// <summary>
		/// The first field is kept; later calls are ignored, as AddBall does for the ball.
		/// </summary>
		public void AddField(Field.IField field)
		{
			if (m_Field == null)
			{
				m_Field = field;
			}
		}

		public void AddGoalKeeper(Avatar.IAvatar goalAvatar)
		{
			if (m_AvatarsCount < 5)
			{
				m_Avatars[m_AvatarsCount] = goalAvatar;
				m_HumanPlayers.Add(goalAvatar, null);
				m_AvatarsCount++;
			}
			// The goalkeeper reference is set and parented under the Game root even when all five
			// slots are full.
			m_GoalKeeper = goalAvatar;
			JalbeVio.Scene.SetParent(m_GoalKeeper.GameObject.transform, JalbeVio.Finder.FindRoot("Game"), false);
		}
		public void AddGoalKeeperAgent(Ai.AiGoalKeeper goalAgent)
		{
			m_AiAgents.Add(goalAgent);
		}

		public void AddBall(Ball.IBall ball)
		{
			if (m_Ball == null)
			{
				m_Ball = ball;
			}
		}
		public void AddPlayer(HumanPlayer<Avatar.IAvatar, Team.ITeam> player)
		{
			// Ignored once the selected human player count is reached, including when that count
			// is 0.
			if (m_PlayersCount < m_PlayersMaxCount)
			{
				m_Players[m_PlayersCount] = player;
				m_PlayersCount++;
			}
		}
		public void AddTeam(Team.ITeam team)
		{
			// Only two teams are kept.
			if (m_TeamsCount < 2)
			{
				m_Teams[m_TeamsCount] = team;
				m_TeamsCount++;
			}
		}

		/// <summary>
		/// Scores, the gold goal flag, elapsed time, values to reach, handicap, goalkeeper and
		/// stats table are not reset here.
		/// </summary>
		public override void Clear()
		{
			if (m_HumanPlayers != null)
			{
				foreach(HumanPlayer<Avatar.IAvatar, Team.ITeam> humanPlayer in m_HumanPlayers.Values)
				{
					if (humanPlayer != null)
					{
						humanPlayer.Shutdown();
					}
				}
			}

			m_Teams = null;
			m_Avatars = null;
			m_Field = null;

			m_PlayersSide = null;
			m_Players = null;
			m_HumanPlayers = null;

			m_Ball = null;

			m_WaitForInField = false;
			m_BallHolder = null;
			m_LatestBallHolder = null;
			m_LatestBallToucher = null;
			
			m_AiAgents = null;

			m_AvatarsCount = 0;
			m_TeamsCount = 0;
			m_PlayersCount = 0;
			m_TeamPlayersCount = null;
			m_PlayersMaxCount = 0;
			m_TeamPlayersMaxCount = null;

			m_FormationTable = null;
			m_PlayersControllerType = null;
			m_PlayersControllerIdx = null;
		}

		/// <summary>
		/// Returns null both for unknown avatars and for added avatars with no human player
		/// assigned.
		/// </summary>
		public HumanPlayer<Avatar.IAvatar, Team.ITeam> GetHumanPlayer(Avatar.IAvatar avatar)
		{
			if (m_HumanPlayers.ContainsKey(avatar))
			{
				return m_HumanPlayers[avatar];
			}
			return null;
		}

		public float LockShootTime
		{
			get { return m_LockShootTime; }
			set { m_LockShootTime = value; }
		}
		public StatsTable StatsTable
		{
			get { return m_StatsTable; }
		}

		public Field.IField Field
		{
			get { return m_Field; }
		}
		/// <summary>
		/// Requires a field to have been added.
		/// </summary>
		public Field.GoalME Goal
		{
			get { return m_Field.Goal; }
		}
		public Avatar.IAvatar GoalKeeper
		{
			get { return m_GoalKeeper; }
		}
		public Ai.AiGoalKeeper AiGoalKeeper
		{
			// Null if the goalkeeper's brain is not an AiGoalKeeper.
			get { return m_GoalKeeper.AiBrain as Ai.AiGoalKeeper; }
		}

		public Team.ITeam[] Teams
		{
			get { return m_Teams; }
		}
		public int[] TeamsScore
		{
			get { return m_TeamsScore; }
			set { m_TeamsScore = value; }
		}
		public Avatar.IAvatar[] Avatars
		{
			get { return m_Avatars; }
		}
		public List<Ai.AiAvatar> AiAgents
		{
			get { return m_AiAgents; }
		}
		public Dictionary<Avatar.IAvatar, HumanPlayer<Avatar.IAvatar, Team.ITeam>> HumanPlayers
		{
			get { return m_HumanPlayers; }
		}

		public Ball.IBall Ball
		{
			get { return m_Ball; }
		}

		public int RoundCount
		{
			get { return m_RoundCount; }
			set { m_RoundCount = value; }
		}
		public float RoundTime
		{
			get { return m_RoundTime; }
			set { m_RoundTime = value; }
		}

		public bool WaitForInField
		{
			get { return m_WaitForInField; }
			set { m_WaitForInField = value; }
		}

		public Avatar.IAvatar BallHolder
		{
			get { return m_BallHolder; }
			// Needs the ball to have been added first. A non-null holder also becomes the latest
			// holder and toucher. Setting null keeps both, so they still name the last holder.
			set
			{
				m_BallHolder = value;
				m_Ball.Holder = value;

				if (m_BallHolder != null)
				{
					m_LatestBallHolder = m_BallHolder;
					m_LatestBallToucher = m_BallHolder;
				}
			}
		}
		public Ai.AiAvatar AiBallHolder
		{
			get { return (m_BallHolder != null ? m_BallHolder.AiBrain : null); }
		}
		public Avatar.IAvatar LatestBallHolder
		{
			get { return m_LatestBallHolder; }
		}
		public Avatar.IAvatar LatestBallToucher
		{
			get { return m_LatestBallToucher; }
			set { m_LatestBallToucher = value; }
		}

		public HumanPlayer<Avatar.IAvatar, Team.ITeam>[] Players
		{
			get { return m_Players; }
		}
		public int PlayersMaxCount
		{
			get { return m_PlayersMaxCount; }
		}
		public int[] TeamPlayerMaxCount
		{
			get { return m_TeamPlayersMaxCount; }
		}

		public FormationTable FormationTable
		{
			get { return m_FormationTable; }
		}

		public int[] PlayersSide
		{
			get { return m_PlayersSide; }
		}
		public int[] PlayersControllerType
		{
			get { return m_PlayersControllerType; }
		}
		public int[] PlayersControllerIdx
		{
			get { return m_PlayersControllerIdx; }
		}

		/// <summary>
		/// Returns the team's current count and then increments it, so successive calls for team 0
		/// give 0, 1, 2. It hands out slot indexes rather than only reading a count.
		/// </summary>
		public int TeamPlayersCount(int teamIndex)
		{
			return m_TeamPlayersCount[teamIndex]++;
		}

		public float ElapsedTime
		{
			get { return m_ElapsedTime; }
			set { m_ElapsedTime = value; }
		}
		public int[] ValuesToReach
		{
			get { return m_ValuesToReach; }
		}
		public int Handicap
		{
			get { return m_Handicap; }
		}
		public bool GoldGoal
		{
			get { return m_GoldGoal; }
			set { m_GoldGoal = value; }
		}
		/// <summary>
		/// True only in gold goal mode with unequal scores: 2–2 gives false and 3–2 gives true.
		/// Outside gold goal mode it is always false.
		/// </summary>
		public bool IsGameOver()
		{
			return m_GoldGoal && !(m_TeamsScore[0] == m_TeamsScore[1]);
		}
	}
}
