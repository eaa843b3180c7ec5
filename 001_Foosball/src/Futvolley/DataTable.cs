/*
 * Holds the per-match setup and object registry for a futvolley game. PrepareDataTable first reads
 * the selection values from an exchange table and allocates fixed-size storage. These values are
 * the human player count, difficulty, sides, controllers, per-team player limits and avatar types.
 * The Add methods then fill that storage as scene objects are created, and the getters expose it
 * to the rest of the game. Clear shuts down the human players and drops the references, so
 * PrepareDataTable has to run again before anything is added.
 */
using System.Collections.Generic;

using Futvolley.Avatar;
using Futvolley.Ai;
using Futvolley.Ball;
using Futvolley.Field;
using Futvolley.Team;
using MelvoNia.Constants.ExchangeTable;
using static MelvoNia.Constants.Game;
using MelvoNia.HumanPlayer;

using Sports.View;

using JalbeVio;

using UnityEngine;

namespace Futvolley
{
	public class DataTable : Sports.ADataTable
	{
		/// <summary>
		/// Capacity of the avatar and avatar-controller arrays, and the upper clamp for each team's
		/// player limit.
		/// </summary>
		private const int c_AvatarsMaxCount= 4;

		private ITeam[] m_Teams;
		private Futvolley.Avatar.Avatar[] m_Avatars;
		private AvatarController[] m_AvatarControllers;
		private IField m_Field;
		
		private Futvolley.Ball.Ball m_Ball;

		private int[] m_PlayersSide;
		private HumanPlayer<AvatarController, ITeam>[] m_Players;
		
		private EAvatar[] m_AvatarTypes;

		private int m_AvatarsCount;
		private int m_AvatarControllersCount;
		private int m_TeamsCount;
		private int m_PlayersCount;
		/// <summary>
		/// Per-team counter advanced by TeamPlayersCount; PrepareDataTable creates it with two zero
		/// entries.
		/// </summary>
		private int[] m_TeamPlayersCount;
		
		private int m_PlayersMaxCount;
		private int[] m_TeamPlayersMaxCount;
		private int[] m_PlayersControllerType;
		private int[] m_PlayersControllerIdx;
		
		private int m_RoundCount = 1;
		
		private StatsTable m_StatsTable;
		private Dictionary<AvatarController, AiAvatar> m_AiAgents;
		private EDifficulty m_Difficulty = EDifficulty.Medium;
		private EDifficulty[] m_AiDifficulty;
		
		////////////////////////////////////////////////////////////////////////
		public DataTable()
			: base()
		{
		}
		
		////////////////////////////////////////////////////////////////////////
		public DataTable(ExchangeTable exchangeTable)
			:base(exchangeTable)
		{
		}
		
		////////////////////////////////////////////////////////////////////////
		public override bool PrepareDataTable(ExchangeTable exchangeTable)
		{
			m_ExchangeTableReference = exchangeTable;
			object obj = null;
								
			// success is combined with &=, which still calls GetElement for every later key. Once
			// one read fails, every following if(success) is false, so no later value is assigned
			// and the method returns false.
			bool success= true;
			success &= exchangeTable.GetElement(ESelection_Key.HumanPlayersCount, ref obj);
			if(success)
				m_PlayersMaxCount = (int)obj;
                        
			success &= exchangeTable.GetElement(ESelection_Key.DifficultyEnum, ref obj);
			if(success)
            	m_Difficulty = (EDifficulty)obj;
            
            // Both AI sides start with the same difficulty, taken from the selection or left at
            // Medium when the read failed.
            m_AiDifficulty = new EDifficulty[]{ m_Difficulty, m_Difficulty };
            m_AiAgents = new Dictionary<Futvolley.Avatar.AvatarController, Ai.AiAvatar>();
            m_Avatars = new Futvolley.Avatar.Avatar[c_AvatarsMaxCount];
            m_AvatarControllers = new AvatarController[c_AvatarsMaxCount];
            // With zero or a negative count of human players, the player arrays stay null and the
            // side and controller keys are not read. AddPlayer still never touches the null array,
            // because its count check fails.
            if(m_PlayersMaxCount > 0)
            {
                m_Players = new HumanPlayer<AvatarController, ITeam>[m_PlayersMaxCount];
                m_PlayersSide = new int[m_PlayersMaxCount];
                success &= exchangeTable.GetElement(ESelection_Key.PlayersSide, ref obj);
                if (success)
                    m_PlayersSide = obj as int[];
    
                success &= exchangeTable.GetElement(ESelection_Key.PlayersController, ref obj);
                if (success)
                    m_PlayersControllerType = obj as int[];
    
                success &= exchangeTable.GetElement(ESelection_Key.PlayersControllerIdx, ref obj);
                if (success)
                    m_PlayersControllerIdx = obj as int[];
            }
            
                
            // Exactly two teams are held; AddTeam fills these two slots in order.
            m_Teams = new ITeam[ 2 ];
			m_TeamPlayersMaxCount = new int[2];
			m_TeamPlayersCount = new int[2];
			success &= exchangeTable.GetElement(ESelection_Key.TeamPlayerCount, ref obj);
			if (success)
				m_TeamPlayersMaxCount = obj as int[];
            
			// Each team limit is kept within 0..4; for example a stored 6 becomes 4 and -1 becomes
			// 0.
			for( int i = 0; i < 2; ++i )
				m_TeamPlayersMaxCount[ i ] = Mathf.Clamp( m_TeamPlayersMaxCount[ i ], 0, c_AvatarsMaxCount );
            
			m_StatsTable = new StatsTable();
			
			success &= exchangeTable.GetElement(ESelection_Key.AvatarTypes, ref obj);
			if (success)
				m_AvatarTypes = obj as EAvatar[];
			
			return success; 
		}//PrepareDataTables()

		#region Methods to build dataTable
        ////////////////////////////////////////////////////////////////////////
        public void AddAvatar(Futvolley.Avatar.Avatar avatar)
        {
            // Avatars beyond the fourth are ignored without error; the count doubles as the index
            // of the next free slot.
            if (m_AvatarsCount < c_AvatarsMaxCount)
            {
                m_Avatars[m_AvatarsCount] = avatar;
                ++m_AvatarsCount;
            }
        }//AddAvatar()

        ////////////////////////////////////////////////////////////////////////
        public void AddAvatarControllers(AvatarController avatarControllers)
        {
            if (m_AvatarControllersCount < c_AvatarsMaxCount)
            {
                m_AvatarControllers[m_AvatarControllersCount] = avatarControllers;
                ++m_AvatarControllersCount;
            }            
        }//AddAvatarControllers()

        ////////////////////////////////////////////////////////////////////////
		public void AddField(IField field)
		{
			// Only the first non-null field is kept, and later calls are ignored until Clear
			// resets it.
			if( m_Field == null )
				m_Field = field;
		}//AddField()

        ////////////////////////////////////////////////////////////////////////
		public void AddBall(Futvolley.Ball.Ball ball)
		{
			if( m_Ball == null )
				m_Ball = ball;
		}//AddBall()
		
        ////////////////////////////////////////////////////////////////////////
        public void AddPlayer(HumanPlayer<AvatarController, ITeam> player)
        {
            // The limit is set by PrepareDataTable, so players added before it runs, or beyond the
            // selected count, are dropped.
            if (m_PlayersCount < m_PlayersMaxCount)
            {
                m_Players[m_PlayersCount] = player;
                ++m_PlayersCount;
            }
        }//AddPlayer()

        ////////////////////////////////////////////////////////////////////////
        public void AddTeam(ITeam team)
        {
            if (m_TeamsCount < 2)
            {
                m_Teams[m_TeamsCount] = team;
                ++m_TeamsCount;
            }
        }//AddTeam()

        ////////////////////////////////////////////////////////////////////////
        public void AddAgent(AvatarController avatar, AiAvatar agent)
        {
            // Dictionary.Add throws when the same controller is registered twice or the key is
            // null. The dictionary exists only between PrepareDataTable and Clear.
            m_AiAgents.Add(avatar, agent);
        }//AddAgent()
		#endregion

		#region Getter methods
		////////////////////////////////////////////////////////////////////////
		public int RoundCount { get { return m_RoundCount; } }

		////////////////////////////////////////////////////////////////////////
		public IField Field { get { return m_Field; } }
		
		////////////////////////////////////////////////////////////////////////
		public ITeam[] Teams { get { return m_Teams; } }
		
		////////////////////////////////////////////////////////////////////////
		public Futvolley.Avatar.Avatar[] Avatars { get { return m_Avatars; } }
		
		////////////////////////////////////////////////////////////////////////
		public EAvatar[] AvatarTypes { get { return m_AvatarTypes; } }

		////////////////////////////////////////////////////////////////////////
		public AvatarController[] AvatarControllers { get { return m_AvatarControllers; } }

		////////////////////////////////////////////////////////////////////////
		public Futvolley.Ball.Ball Ball { get { return m_Ball; } }
		
		////////////////////////////////////////////////////////////////////////
		public HumanPlayer<AvatarController, ITeam>[] Players { get { return m_Players; } }
		
		////////////////////////////////////////////////////////////////////////
		public int PlayersMaxCount { get { return m_PlayersMaxCount; } }
		
		////////////////////////////////////////////////////////////////////////
		public int[] TeamPlayerMaxCount { get { return m_TeamPlayersMaxCount; } }

		////////////////////////////////////////////////////////////////////////
		public int[] PlayersSide { get { return m_PlayersSide; } }

		////////////////////////////////////////////////////////////////////////
		public int[] PlayersControllerType { get { return m_PlayersControllerType; } }
		
		////////////////////////////////////////////////////////////////////////
		public int[] PlayersControllerIdx { get { return m_PlayersControllerIdx; } }
		
		////////////////////////////////////////////////////////////////////////
		public int TeamPlayersCount(int teamIndex)
		{
			// Returns the team's count before incrementing it, so successive calls for team 0
			// yield 0, 1, 2. Every call therefore both reads and advances the counter.
			return m_TeamPlayersCount[teamIndex]++;
		}
		
		////////////////////////////////////////////////////////////////////////
		public Dictionary<AvatarController, Ai.AiAvatar> AiAgents{ get{ return m_AiAgents; } }
		
		////////////////////////////////////////////////////////////////////////
		public EDifficulty[] AiDifficulty{ get{ return m_AiDifficulty; } }
		#endregion
		
        ////////////////////////////////////////////////////////////////////////
        public override void Clear()
        {
            // Players are shut down before their references are dropped. Null slots are skipped
            // because unused slots stay null when fewer players were added than allowed.
            if (m_Players != null)
            {
                foreach (HumanPlayer<AvatarController, ITeam> player in m_Players)
                    if (player != null)
                        player.Shutdown();
            }
            // The stats table, avatar types, controller indices, difficulty and round count are
            // left as they are here.
            m_Teams = null;
            m_Avatars = null;
            m_AvatarControllers = null;
            m_Field = null;
            m_Ball = null;
            m_PlayersSide = null;
            m_Players = null;
			// Counts return to zero, so the Add methods start again from the first slot once
			// PrepareDataTable has rebuilt the arrays.
			m_AvatarsCount = 0;
			m_AvatarControllersCount = 0;
			m_TeamsCount = 0;
			m_PlayersCount = 0;
			m_TeamPlayersCount = null;
			m_PlayersMaxCount = 0;
			m_TeamPlayersMaxCount = null;
			m_PlayersControllerType = null;
			m_AiAgents = null;
			m_AiDifficulty = null;
        }//Clear()

		
		////////////////////////////////////////////////////////////////////////
		public StatsTable StatsTable{ get{ return m_StatsTable; } }
	}
}
