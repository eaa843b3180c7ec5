/*
 * Holds the setup data for a match: selection values read from an exchange table, plus the
 * avatars, controllers, field, ball, players, teams and AI agents registered afterwards.
 * PrepareDataTable must run first, since it allocates the arrays and dictionary that the Add
 * methods fill. The Add methods write into fixed-size arrays with running counts and drop items
 * past capacity, while the properties hand out those arrays directly. Clear shuts down the human
 * players and drops most references so the table can be prepared again.
 */
using UnityEngine;

using System.Collections.Generic;

using Sports;

using Sports.View;

using MelvoNia.Constants;

using MelvoNia.HumanPlayer;

using Jokgu.Ai;

using Jokgu.Avatar;

using Jokgu.Field;

using Jokgu.Ball;

using Jokgu.Team;






using Futvolley;



namespace Jokgu {

  public class DataTable : ADataTable {

    private const int c_AvatarsMaxCount = 6;

    public DataTable() { }



    public DataTable( Sports.View.ExchangeTable exchangeTable ) : base( exchangeTable ) { }



    #region ADataTable's Override Member Functions

    /// <summary>
    /// Every GetElement call runs, because &amp;= does not short-circuit, but once one lookup fails
    /// result stays false, so that step and every later if (result) assignment is skipped and the
    /// method returns false.
    /// </summary>
    public override bool PrepareDataTable( Sports.View.ExchangeTable exchangeTable ) {

      object value = null;

      m_ExchangeTableReference = exchangeTable;

      bool result = true;

      // Get stuff from de exchange table

      #region -- Get Stuff --

      // Get HumanPlayerCount

      result &= exchangeTable.GetElement( MelvoNia.Constants.ExchangeTable.ESelection_Key.HumanPlayersCount, ref value );

      if ( result ) {

        // If this lookup fails, m_PlayersMaxCount keeps its earlier value, 0 on a new table or
        // after Clear, and no player arrays are made.
        m_PlayersMaxCount = (int)value;

      }



      m_AiAgents = new Dictionary<AvatarController, AiAvatar>();

      

      m_Avatars = new Jokgu.Avatar.Avatar[c_AvatarsMaxCount];

      m_AvatarControllers = new AvatarController[c_AvatarsMaxCount];



      if ( m_PlayersMaxCount > 0 ) {

        m_Players = new HumanPlayer<AvatarController, ITeam>[m_PlayersMaxCount];

        m_PlayersSide = new int[m_PlayersMaxCount];



        result &= exchangeTable.GetElement( MelvoNia.Constants.ExchangeTable.ESelection_Key.PlayersSide, ref value );

        if ( result ) {

          // The freshly allocated array is replaced by the one from the exchange table; as gives
          // null if the stored value is not an int[].
          m_PlayersSide = value as int[];

        }

        result &= exchangeTable.GetElement( MelvoNia.Constants.ExchangeTable.ESelection_Key.PlayersController, ref value );

        if ( result ) {

          m_PlayersControllerType = value as int[];

        }



        result &= exchangeTable.GetElement( MelvoNia.Constants.ExchangeTable.ESelection_Key.PlayersControllerIdx, ref value );

        if ( result ) {

          m_PlayersControllerIdx = value as int[];

        }

      }



      // Get teams

      m_Teams = new ITeam[2];



      // Get Player for each team

      m_TeamPlayersMaxCount = new int[2];

      m_TeamPlayersCount = new int[2];

      result &= exchangeTable.GetElement( MelvoNia.Constants.ExchangeTable.ESelection_Key.TeamPlayerCount, ref value );

      if ( result ) {

        m_TeamPlayersMaxCount = value as int[];

      }



      // The loop reads indices 0 and 1 of the fetched array and limits each team to 0..4 players,
      // so 6 becomes 4 and -1 becomes 0.
      for ( int i = 0; i < 2; ++i ) {

        m_TeamPlayersMaxCount[i] = Mathf.Clamp( m_TeamPlayersMaxCount[i], 0, 4 );

      }



      // Get EDifficulty enum

      result &= exchangeTable.GetElement( MelvoNia.Constants.ExchangeTable.ESelection_Key.DifficultyEnum, ref value );

      if ( result ) {

        m_Difficulty = (MelvoNia.Constants.Game.EDifficulty)(int)value;

      }

      // Both AI sides get the single selected difficulty; if its lookup failed, m_Difficulty keeps
      // its earlier value.
      m_AiDifficulty = new MelvoNia.Constants.Game.EDifficulty[2] { m_Difficulty, m_Difficulty };

      #endregion

      // Each call starts a new stats table.
      m_StatsTable = new Futvolley.StatsTable();

      return result;

    }

    #endregion



    // Add Item Member Functions

    #region -- Items --

    public void AddAvatar(Jokgu.Avatar.Avatar avatar) {

      // Avatars past c_AvatarsMaxCount are dropped without notice; AddAvatarControllers and
      // AddPlayer follow the same rule with their own limits.
      if ( m_AvatarsCount < c_AvatarsMaxCount ) {

        m_Avatars[m_AvatarsCount] = avatar;

        ++m_AvatarsCount;

      }

    }



    public void AddAvatarControllers( AvatarController avatarControllers ) {

      if ( m_AvatarControllersCount < c_AvatarsMaxCount ) {

        m_AvatarControllers[m_AvatarControllersCount] = avatarControllers;

        ++m_AvatarControllersCount;

      }

    }



    public void AddField( IField field ) {

      // The first field registered stays, and later calls are ignored; AddBall behaves the same
      // way.
      if ( m_Field == null ) {

        m_Field = field;

      }

    }



    public void AddBall( Jokgu.Ball.Ball ball ) {

      if ( m_Ball == null ) {

        m_Ball = ball;

      }

    }



    public void AddPlayer( HumanPlayer<AvatarController, ITeam> player ) {

      if ( m_PlayersCount < m_PlayersMaxCount ) {

        m_Players[m_PlayersCount] = player;

        ++m_PlayersCount;

      }

    }



    public void AddTeam( ITeam team ) {

      if ( m_TeamsCount < 2 ) {

        m_Teams[m_TeamsCount] = team;

        ++m_TeamsCount;

      }

    }



    public void AddAgent( AvatarController avatar, AiAvatar agent ) {

      // Dictionary.Add throws if the controller is already a key, and m_AiAgents exists only
      // between PrepareDataTable and Clear.
      m_AiAgents.Add( avatar, agent );

    }



    #endregion



    /// <summary>
    /// Each non-null player is shut down before the array is dropped. m_PlayersControllerIdx,
    /// m_StatsTable and m_Difficulty are not reset here and keep their values until the next
    /// PrepareDataTable.
    /// </summary>
    public override void Clear() {

      if ( m_Players != null ) {

        foreach ( var player in m_Players ) {

          if ( player != null ) {

            player.Shutdown();

          }

        }

      }

      m_Teams = null;

      m_Avatars = null;

      m_AvatarControllers = null;

      m_Field = null;

      m_Ball = null;

      m_PlayersSide = null;

      m_Players = null;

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

    }





    // Properties

    #region -- Get Props --

    public int RoundCount {

      get { return m_RoundCount; }

    }



    public IField Field {

      get {

        return m_Field;

      }

    }



    /// <summary>
    /// This and the other array properties return the internal arrays, so changes made by callers
    /// change the table's contents.
    /// </summary>
    public ITeam[] Teams {

      get {

        return m_Teams;

      }

    }



    public Jokgu.Avatar.Avatar[] Avatars {

      get {

        return m_Avatars;

      }

    }



    public AvatarController[] AvatarControllers {

      get {

        return m_AvatarControllers;

      }

    }



    public Jokgu.Ball.Ball Ball {

      get {

        return m_Ball;

      }

    }



    public HumanPlayer<AvatarController, ITeam>[] Players {

      get {

        return m_Players;

      }

    }



    public int PlayersMaxCount {

      get {

        return m_PlayersMaxCount;

      }

    }



    public int[] TeamPlayerMaxCount {

      get {

        return m_TeamPlayersMaxCount;

      }

    }



    public int[] PlayersSide {

      get {

        return m_PlayersSide;

      }

    }



    public int[] PlayersControllerType {

      get {

        return m_PlayersControllerType;

      }

    }



    public int[] PlayersControllerIdx {

      get {

        return m_PlayersControllerIdx;

      }

    }



    /// <summary>
    /// The count is returned and then incremented, so repeated calls for one team give 0, 1, 2 and
    /// so on, handing each caller the next slot. The method needs m_TeamPlayersCount from
    /// PrepareDataTable.
    /// </summary>
    public int TeamPlayersCount( int teamIndex ) {

      return m_TeamPlayersCount[teamIndex]++;

    }



    public Dictionary<AvatarController, AiAvatar> AiAgents {

      get {

        return m_AiAgents;

      }

    }



    public MelvoNia.Constants.Game.EDifficulty[] AiDifficulty {

      get {

        return m_AiDifficulty;

      }

    }



    public Futvolley.StatsTable StatsTable {

      get { return m_StatsTable; }

    }

    #endregion



    // Members

    private ITeam[] m_Teams;

    private Jokgu.Avatar.Avatar[] m_Avatars;

    private AvatarController[] m_AvatarControllers;

    private IField m_Field;

    private Jokgu.Ball.Ball m_Ball;

    private int[] m_PlayersSide;

    private HumanPlayer<AvatarController, ITeam>[] m_Players;



    private int m_AvatarsCount;

    private int m_AvatarControllersCount;

    private int m_TeamsCount;

    private int m_PlayersCount;

    private int[] m_TeamPlayersCount;

    private int m_PlayersMaxCount;



    private int[] m_TeamPlayersMaxCount;

    private int[] m_PlayersControllerType;

    private int[] m_PlayersControllerIdx;



    /// <summary>
    /// Nothing in this class assigns the round count after this initializer.
    /// </summary>
    private int m_RoundCount = 1;

    private Futvolley.StatsTable m_StatsTable;

    // For Ai

    private Dictionary<AvatarController, AiAvatar> m_AiAgents;

    private MelvoNia.Constants.Game.EDifficulty[] m_AiDifficulty;

    private MelvoNia.Constants.Game.EDifficulty m_Difficulty;

  }

}
