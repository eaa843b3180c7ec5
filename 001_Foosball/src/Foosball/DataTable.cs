/*
 * Holds the shared state of one foosball match: teams, avatars, field, ball, human players, AI
 * agents, scores and the match settings read from an exchange table. PrepareDataTable must run
 * first, because it reads the selection values and allocates the arrays that the Add methods then
 * fill. The Add methods fill fixed-capacity slots in call order and ignore extra calls, while the
 * field and the ball keep the first one given. The BallHolder setter keeps the ball, the AI holder
 * and the latest holder and toucher in step. Clear shuts down any registered human players and
 * drops the references.
 */
using UnityEngine;
using Sports.View;
using MelvoNia.HumanPlayer;
using System.Collections.Generic;
using Foosball.Ai;
using Foosball.Ball;
using Foosball.Avatar;
using Foosball.Team;
using Foosball.Field;
using MelvoNia.Constants;
using JalbeVio;
using Foosball.Game;
using MelvoNia.Formation;

namespace Foosball
{
	public class DataTable : Sports.ADataTable
	{
		private Team.ITeam[]						m_Teams;
		/// <summary>
		/// Has room for 10 avatars, allocated in PrepareDataTable, and AddAvatar fills it in order.
		/// </summary>
		private Avatar.IAvatar[]					m_Avatars;
		private Field.IField 						m_Field = null;
		/// <summary>
		/// Per-human-player values, indexed like m_Players and filled from the exchange table only
		/// when at least one human player is expected.
		/// </summary>
		private int[]								m_PlayersSide = null;
		private HumanPlayer<IAvatar,ITeam>[] m_Players;
        /// <summary>
        /// Holds a key for each added avatar, whose value stays null until a human player is stored
        /// for it.
        /// </summary>
        private Dictionary<IAvatar, HumanPlayer<IAvatar, ITeam>> m_HumanPlayers;
		private Ball.IBall 							m_Ball = null;
		private int[]								m_TeamsScore;
		private bool								m_GoldGoal = false;
		private int 								m_TeamAtHome = 0;
		private bool								m_WaitForInField = false;
		private Avatar.IAvatar						m_BallHolder = null;
		private AiAvatar							m_AiBallHolder = null;
		/// <summary>
		/// Unlike m_BallHolder, these keep the last non-null holder, so they still name the last
		/// avatar after the ball is released.
		/// </summary>
		private Avatar.IAvatar						m_LatestBallHolder = null;
		private Avatar.IAvatar						m_LatestBallToucher = null;
		private List<AiAvatar>						m_AiAgents;
		private int									m_AvatarsCount = 0;
		private int									m_TeamsCount = 0;
		private int									m_PlayersCount = 0;
		private int[]								m_TeamPlayersCount;

		private int									m_PlayersMaxCount = 0;

		private int[]								m_TeamPlayersMaxCount;
		private int[]								m_PlayersControllerType;
		private int[]								m_PlayersControllerIdx;

		private FormationTable						m_FormationTable = null;

		private float								m_ElapsedTime = 0f;

		/* Score stuff */
		private int[]								m_ValuesToReach;
		private int									m_Handicap;

		private StatsTable							m_StatsTable;

		public DataTable() { }
		public DataTable(Sports.View.ExchangeTable exchangeTable) : 
			base(exchangeTable) { }

		/// <summary>
		/// Each lookup is ANDed into result, so after the first failed lookup every later value is
		/// left unstored, even if that later lookup succeeds. For example, if PlayersSide is
		/// missing, PlayersController and TeamPlayerCount keep their defaults. Handicap is read on
		/// its own and does not affect the returned value.
		/// </summary>
		public override bool PrepareDataTable(Sports.View.ExchangeTable exchangeTable)
		{
			object value = null;
			this.m_ExchangeTableReference = exchangeTable;

			FormationReader formationReader = new FormationReader();
			this.m_FormationTable = formationReader.FormationTable;

			bool result = true;
			result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.HumanPlayersCount, ref value);
			if(result) { this.m_PlayersMaxCount = (int)value; }

			this.m_AiAgents = new List<AiAvatar>();
			this.m_HumanPlayers = new Dictionary<IAvatar, HumanPlayer<IAvatar,ITeam>>();
			this.m_Avatars = new Avatar.IAvatar[10];
			// With no human players, m_Players stays unallocated, and AddPlayer's guard (0 < 0)
			// never touches it.
			if(this.m_PlayersMaxCount > 0) 
			{
				this.m_Players = new HumanPlayer<IAvatar, ITeam>[this.m_PlayersMaxCount];
				this.m_PlayersSide = new int[this.m_PlayersMaxCount];
				result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.PlayersSide, ref value);
				if(result) { this.m_PlayersSide = value as int[]; }
				result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.PlayersController, ref value);
				if(result) { this.m_PlayersControllerType = value as int[]; }
				result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.PlayersControllerIdx, ref value);
				if(result) { this.m_PlayersControllerIdx = value as int[]; }

			}

			this.m_Teams = new Team.ITeam[2];
			this.m_TeamsScore = new int[2];
			this.m_TeamPlayersMaxCount = new int[2];
			this.m_TeamPlayersCount = new int[2];

			result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.TeamPlayerCount, ref value);
			if(result) { this.m_TeamPlayersMaxCount = value as int[]; }

			// Each team's maximum is limited to 0..4, so a requested 6 becomes 4 and -1 becomes 0.
			for(int i = 0; i < 2; ++i)
			{
				this.m_TeamPlayersMaxCount[i] = Mathf.Clamp(this.m_TeamPlayersMaxCount[i], 0, 4);
			}

			this.m_ValuesToReach = new int[2];
			result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.ValuesToReach, ref value);
			if(result) { this.m_ValuesToReach = value as int[]; }

			// A missing handicap falls back to 0 without failing the preparation.
			if(exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.Handicap, ref value))
				this.m_Handicap = (int)value;
			else
				this.m_Handicap = 0;

			m_StatsTable = new StatsTable(this);

			return result;
		}

		/// <summary>
		/// Calls past the tenth avatar are ignored. Dictionary.Add throws if the same avatar is
		/// added twice.
		/// </summary>
		public void AddAvatar(Avatar.IAvatar avatar)
		{
			if(this.m_AvatarsCount < 10)
			{
				this.m_Avatars[this.m_AvatarsCount] = avatar;
				// Registering the key here lets GetHumanPlayer recognise the avatar before any
				// player is linked to it.
				this.m_HumanPlayers.Add(avatar, null);
				this.m_AvatarsCount++;
			}
		}

		public void AddAgent(AiAvatar agent)
		{
			this.m_AiAgents.Add(agent);
		}

		/// <summary>
		/// Only the first field given is kept, and later calls are ignored. AddBall works the same
		/// way.
		/// </summary>
		public void AddField(Field.IField field)
		{
			if(this.m_Field == null)
			{
				this.m_Field = field;
			}
		}

		public void AddBall(Ball.IBall ball)
		{
			if(this.m_Ball == null)
			{
				this.m_Ball = ball;
			}
		}

		/// <summary>
		/// The slot index is the number of players added so far, and calls beyond PlayersMaxCount
		/// are ignored.
		/// </summary>
		public void AddPlayer(HumanPlayer<IAvatar, ITeam> player)
		{
			if(this.m_PlayersCount < this.m_PlayersMaxCount)
			{
				this.m_Players[this.m_PlayersCount] = player;
				this.m_PlayersCount++;
			}
		}

		public void AddTeam(Team.ITeam team)
		{
			if(this.m_TeamsCount < 2)
			{
				this.m_Teams[this.m_TeamsCount] = team;
				this.m_TeamsCount++;
			}
		}

		/// <summary>
		/// Human players are shut down before the dictionary reference is dropped, while they can
		/// still be reached. Null entries, meaning avatars with no player, are skipped.
		/// </summary>
		public override void Clear()
		{
			if(this.m_HumanPlayers != null)
			{
				foreach(HumanPlayer.HumanPlayer player in this.m_HumanPlayers.Values)
				{
					if(player != null) player.Shutdown();
				}
			}

			this.m_Teams = null;
			this.m_Avatars = null;
			this.m_Field = null;
			this.m_PlayersSide = null;
			this.m_Players = null;
			this.m_HumanPlayers = null;
			this.m_Ball = null;
			this.m_WaitForInField = false;
			this.m_BallHolder = null;
			this.m_LatestBallHolder = null;
			this.m_LatestBallToucher = null;
			this.m_AiAgents = null;
			this.m_AvatarsCount = 0;
			this.m_TeamsCount = 0;
			this.m_PlayersCount = 0;
			this.m_TeamPlayersCount = null;
			this.m_PlayersMaxCount = 0;
			this.m_TeamPlayersMaxCount = null;
			this.m_FormationTable = null;
			this.m_PlayersControllerType = null;
			this.m_PlayersControllerIdx = null;
		}

		/// <summary>
		/// Returns null both for unknown avatars and for registered avatars that have no human
		/// player yet.
		/// </summary>
		public HumanPlayer<IAvatar, ITeam> GetHumanPlayer(IAvatar avatar)
		{
			if (m_HumanPlayers.ContainsKey(avatar)) return m_HumanPlayers[avatar];

			return null;
		}

		/* Accessors, Mutators */
		public Field.IField Field		{ get { return this.m_Field; } }
		public Team.ITeam[] Teams		{ get { return this.m_Teams; } }
		public int[] TeamsScore { get { return this.m_TeamsScore; } set { this.m_TeamsScore = value; } }
		public Avatar.IAvatar[] Avatars	{ get { return this.m_Avatars; } }
		public List<AiAvatar> AiAgents	{ get { return this.m_AiAgents; } }
		public Dictionary<IAvatar, HumanPlayer<IAvatar, ITeam>> HumanPlayers	{ get { return this.m_HumanPlayers; } }
		public Ball.IBall Ball	{ get { return this.m_Ball; } }
		public StatsTable StatsTable { get { return m_StatsTable; } }
		/// <summary>
		/// In story mode the value is fixed at 2. Otherwise it is the second entry of
		/// ValuesToReach.
		/// </summary>
		public int RoundCount 
		{ 
			get 
			{
				if(JalbeVio.Singleton<GameFactory>.Instance.StoryMode) return 2;

				return this.m_ValuesToReach[1]; 
			} 
		}
		public bool WaitForInField	
		{ 
			get { return this.m_WaitForInField; } 
			set { this.m_WaitForInField = value; } 
		}

		/// <summary>
		/// The ball must already be added, since the setter writes the holder onto the ball first.
		/// </summary>
		public Avatar.IAvatar BallHolder 
		{
			get { return this.m_BallHolder; }
			set	
			{ 
				this.m_Ball.Holder = value; 

				this.m_BallHolder = value; 
				// A non-null holder also becomes the latest holder and the latest toucher, and its
				// AI brain becomes the AI holder. Setting null only clears the AI holder.
				if(this.m_BallHolder != null)
				{
					this.m_AiBallHolder = this.m_BallHolder.AiBrain;
					this.m_LatestBallHolder = this.m_BallHolder;
					this.m_LatestBallToucher = this.m_BallHolder;
				}
				else
				{
					this.m_AiBallHolder = null;
				}
			} 
		}
		public AiAvatar AiBallHolder				{ get { return this.m_AiBallHolder; } }
		public Avatar.IAvatar LatestBallHolder		{ get { return this.m_LatestBallHolder; } }
		/// <summary>
		/// Has its own setter, so a touch can be recorded without giving the avatar possession.
		/// </summary>
		public Avatar.IAvatar LatestBallToucher		{ get { return this.m_LatestBallToucher; } set { this.m_LatestBallToucher = value; } }
		public HumanPlayer<IAvatar, ITeam>[] Players	{ get { return this.m_Players; } }
		public int PlayersMaxCount						{ get { return this.m_PlayersMaxCount; } }
		public int[] TeamPlayerMaxCount					{ get { return this.m_TeamPlayersMaxCount; } }
		public FormationTable FormationTable			{ get { return this.m_FormationTable; } }
		public int[] PlayersSide						{ get { return this.m_PlayersSide; } }
		public int[] PlayersControllerType				{ get { return this.m_PlayersControllerType; } }
		public int[] PlayersControllerIdx				{ get { return this.m_PlayersControllerIdx; } }

		/// <summary>
		/// Returns the team's current count and then increments it, so successive calls for team 0
		/// give 0, 1, 2 and so on.
		/// </summary>
		public int TeamPlayersCount(int teamIndex)		{ return this.m_TeamPlayersCount[teamIndex]++; }

		public float ElapsedTime						{ get { return this.m_ElapsedTime; } set { this.m_ElapsedTime = value; } }
		public int[] ValuesToReach						{ get { return this.m_ValuesToReach; } }
		public int Handicap								{ get { return this.m_Handicap; } }

		public bool GoldGoal							{ get { return this.m_GoldGoal; } set { this.m_GoldGoal = value; } }
		public int	TeamAtHome							{ get { return this.m_TeamAtHome; } set { this.m_TeamAtHome = value; } }

		/// <summary>
		/// The match ends only in gold-goal play once the scores differ. For example, 3-3 with
		/// GoldGoal set gives false, and 4-3 gives true.
		/// </summary>
		public bool IsGameOver()
		{
			return this.m_GoldGoal && this.m_TeamsScore[0] != this.m_TeamsScore[1];
		}
	}
}
