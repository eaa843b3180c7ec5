/*
 * Holds the shared state of a pass-game match and the rules built on it, plus per-round stats and
 * the circular field with its in-field triggers. DataTable is filled in two stages:
 * PrepareDataTable reads selection values from an exchange table and allocates arrays, then the
 * Add methods register avatars, agents, field, ball, players and teams into fixed slots. During
 * play, callers write BallHolder, scores, pass counts and elapsed time, and IsGameOver and
 * WhoHasWon read them. Field.Initialize derives the playing radius from a child transform and
 * hands the DataTable to each InFieldPTT, whose trigger exits set WaitForInField and raise an
 * out-of-field event that StatsTable counts per team. Clear shuts down human players and nulls the
 * arrays, so PrepareDataTable has to run again before any Add method is used.
 */
using System.Collections.Generic;
using UnityEngine;
using Sports.View;
using Sports;
using MelvoNia.HumanPlayer;
using MelvoNia.Constants;
using PassToTen.Team;
using PassToTen.HumanPlayer;
using PassToTen.Avatar;
using PassToTen.Field;
using PassToTen.Ai;
using PassToTen.Ball;
using JalbeVio;

namespace PassToTen {

    /// <summary>
    /// Uses fixed slots: two teams, six avatars and PlayersMaxCount human players; Add calls past
    /// those limits are ignored without any signal.
    /// </summary>
    public class DataTable : ADataTable {
        /* Private members */
        private ITeam[] m_Teams;
        private IAvatar[] m_Avatars;
        private IField m_Field;
        private int[] m_PlayersSide;
        private HumanPlayer<IAvatar, ITeam>[] m_Players;
        private Dictionary<IAvatar, HumanPlayer<IAvatar, ITeam>> m_HumanPlayers;
        private IBall m_Ball;
        /// <summary>
        /// Round length that IsGameOver compares against m_ElapsedTime; it starts at 90 and neither
        /// Clear nor ResetDataTableValues resets it.
        /// </summary>
        private float m_RoundTime = 90f;
        private int[] m_TeamsScore;
        private int[] m_TeamsPassCounts;
        private bool m_WaitForInField;
        private IAvatar m_BallHolder;
        private AiAvatar m_AiBallHolder;
        /// <summary>
        /// The latest holder and latest toucher keep the last non-null holder after the ball is
        /// released; the toucher can also be set on its own, so the two can differ.
        /// </summary>
        private IAvatar m_LatestBallHolder;
        private IAvatar m_LatestBallToucher;
        private List<AiAvatar> m_AiAgents;
        private int m_AvatarsCount;
        private int m_TeamsCount;
        private int m_PlayersCount;
        /// <summary>
        /// Starts at zero on each PrepareDataTable and is advanced only by TeamPlayersCount.
        /// </summary>
        private int[] m_TeamPlayersCount;
        private int m_PlayersMaxCount;
        private int[] m_TeamPlayersMaxCount;
        private int[] m_PlayersControllerType;
        private int[] m_PlayersControllerIdx;
        private float m_ElapsedTime;
        private int[] m_ValuesToReach;
        private int m_Handicap;
        private int m_PassCount;
        private StatsTable m_StatsTable;

        public DataTable() {
        }

        public DataTable(Sports.View.ExchangeTable exchangeTable)
            : base(exchangeTable) {
        }

        /// <summary>
        /// Zeroes the timer, both teams' scores and pass counts, and the shared pass count; the
        /// arrays must already be allocated by PrepareDataTable. Round stats are kept separately
        /// and are archived by StatsTable.ResetStats.
        /// </summary>
        public void ResetDataTableValues() {
            m_ElapsedTime = 0;

            for (int i = 0; i < 2; ++i) {
                m_TeamsPassCounts[i] = 0;
                m_TeamsScore[i] = 0;
            }

            m_PassCount = 0;
        }

        /* ADataTable's methods */
        public override bool PrepareDataTable(Sports.View.ExchangeTable exchangeTable) {
            m_ExchangeTableReference = exchangeTable;
            object value = null;
            bool result = true;

            // result accumulates with &=, so after the first failed lookup every later if (result)
            // block is skipped even when its own lookup succeeds, leaving that field at its
            // default; the lookups themselves still run.
            result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.HumanPlayersCount, ref value);
            if (result) {
                m_PlayersMaxCount = (int)value;
            }

            m_AiAgents = new List<AiAvatar>();
            m_HumanPlayers = new Dictionary<IAvatar, HumanPlayer<IAvatar, ITeam>>();
            m_Avatars = new IAvatar[6];
            // The per-player arrays are allocated only when at least one human player is
            // configured; with zero, AddPlayer never stores anything because 0 < 0 is false.
            if (m_PlayersMaxCount > 0) {
                m_Players = new HumanPlayer<IAvatar, ITeam>[m_PlayersMaxCount];
                // This allocation is replaced by the exchange table's array when the PlayersSide
                // lookup succeeds.
                m_PlayersSide = new int[m_PlayersMaxCount];

                result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.PlayersSide, ref value);
                if (result) {
                    m_PlayersSide = value as int[];
                }

                result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.PlayersController, ref value);
                if (result) {
                    m_PlayersControllerType = value as int[];
                }

                result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.PlayersControllerIdx, ref value);
                if (result) {
                    m_PlayersControllerIdx = value as int[];
                }
            }

            m_Teams = new ITeam[2];
            m_TeamsScore = new int[2];
            m_TeamsPassCounts = new int[2];
            m_TeamPlayersMaxCount = new int[2];
            m_TeamPlayersCount = new int[2];

            result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.TeamPlayerCount, ref value);
            if (result) {
                m_TeamPlayersMaxCount = value as int[];
            }
            // Each team's size is clamped to 0..4; for example a requested {5, 3} becomes {4, 3},
            // and a skipped lookup leaves the freshly allocated {0, 0}.
            for (int i = 0; i < 2; ++i) {
                m_TeamPlayersMaxCount[i] = Mathf.Clamp(m_TeamPlayersMaxCount[i], 0, 4);
            }

            m_ValuesToReach = new int[2];
            result &= exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.ValuesToReach, ref value);
            if (result) {
                m_ValuesToReach = value as int[];
            }

            // Handicap is optional: its lookup does not feed result, and a missing value means 0.
            if (exchangeTable.GetElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.Handicap, ref value)) {
                m_Handicap = (int)value;
            }
            else {
                m_Handicap = 0;
            }

            m_PassCount = 0;

            // A new StatsTable is made on each preparation, and its constructor registers its own
            // out-of-field listener.
            m_StatsTable = new StatsTable();

            return result;
        }

        /// <summary>
        /// Stores up to six avatars in arrival order and registers each in m_HumanPlayers with no
        /// player yet, so GetHumanPlayer returns null for it. Adding the same avatar twice makes
        /// Dictionary.Add throw after the array slot is written, and the count is not advanced.
        /// </summary>
        public void AddAvatar(IAvatar avatar) {
            if (m_AvatarsCount < 6) {
                m_Avatars[m_AvatarsCount] = avatar;
                m_HumanPlayers.Add(avatar, null);
                m_AvatarsCount++;
            }
        }

        public void AddAgent(AiAvatar agent) {
            m_AiAgents.Add(agent);
        }

        /// <summary>
        /// Only the first field is kept, and AddBall below works the same way; later calls are
        /// ignored until Clear nulls them.
        /// </summary>
        public void AddField(IField field) {
            if (m_Field == null) {
                m_Field = field;
            }
        }

        public void AddBall(IBall ball) {
            if (m_Ball == null) {
                m_Ball = ball;
            }
        }

        /// <summary>
        /// Fills m_Players in order up to PlayersMaxCount; extra players are dropped.
        /// </summary>
        public void AddPlayer(HumanPlayer<IAvatar, ITeam> player) {
            if (m_PlayersCount < m_PlayersMaxCount) {
                m_Players[m_PlayersCount] = player;
                m_PlayersCount++;
            }
        }

        public void AddTeam(ITeam team) {
            if (m_TeamsCount < 2) {
                m_Teams[m_TeamsCount] = team;
                m_TeamsCount++;
            }
        }

        /// <summary>
        /// Calls Shutdown on every value in m_HumanPlayers that is a PassToTen HumanPlayer; null
        /// entries left by AddAvatar fail the cast and are skipped. It then drops references and
        /// counters, but keeps scores, pass counts, elapsed time, round time, values to reach,
        /// handicap, the AI holder and the StatsTable.
        /// </summary>
        public override void Clear() {
            if (m_HumanPlayers != null) {
                PassToTen.HumanPlayer.HumanPlayer humanPlayer;
                foreach (HumanPlayer<IAvatar, ITeam> hp in m_HumanPlayers.Values) {
                    humanPlayer = hp as PassToTen.HumanPlayer.HumanPlayer;
                    if (humanPlayer != null) {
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
            m_PassCount = 0;
            m_PlayersControllerType = null;
            m_PlayersControllerIdx = null;
        }

        /// <summary>
        /// Returns null both for an unknown avatar and for one registered by AddAvatar without a
        /// player assigned.
        /// </summary>
        public HumanPlayer<IAvatar, ITeam> GetHumanPlayer(IAvatar avatar) {
            if (m_HumanPlayers.ContainsKey(avatar)) {
                return m_HumanPlayers[avatar];
            }
            else {
                return null;
            }
        }

        /* Properties */
        public float RoundTime {
            get { return m_RoundTime; }
            set { m_RoundTime = value; }
        }

        public IField Field {
            get { return m_Field; }
        }

        public ITeam[] Teams {
            get { return m_Teams; }
        }

        public int[] TeamsScore {
            get { return m_TeamsScore; }
            set { m_TeamsScore = value; }
        }

        public int[] TeamsPassCounts {
            get { return m_TeamsPassCounts; }
            set { m_TeamsPassCounts = value; }
        }

        public IAvatar[] Avatars {
            get { return m_Avatars; }
        }

        public List<AiAvatar> AiAgents {
            get { return m_AiAgents; }
        }

        public Dictionary<IAvatar, HumanPlayer<IAvatar, ITeam>> HumanPlayers {
            get { return m_HumanPlayers; }
        }

        public IBall Ball {
            get { return m_Ball; }
        }

        public int RoundCount {
            // RoundCount is stored as the second entry of the values-to-reach array, so writing it
            // changes ValuesToReach[1] too.
            get { return m_ValuesToReach[1]; }
            set { m_ValuesToReach[1] = value; }
        }

        public bool WaitForInField {
            get { return m_WaitForInField; }
            set { m_WaitForInField = value; }
        }

        public IAvatar BallHolder {
            get { return m_BallHolder; }

            // Also writes the ball's holder, so AddBall must have run first. A non-null holder
            // becomes both the latest holder and the latest toucher, and its AiBrain is cached
            // when it is an AiAvatar; setting null clears only the current and AI holder, leaving
            // the latest values for IsGameOver and WhoHasWon.
            set {
                m_BallHolder = value;
                m_Ball.Holder = value;

                if (m_BallHolder != null) {
                    m_LatestBallHolder = m_BallHolder;
                    m_LatestBallToucher = m_BallHolder;

                    m_AiBallHolder = m_BallHolder.AiBrain as AiAvatar;
                }
                else {
                    m_AiBallHolder = null;
                }
            }
        }

        public AiAvatar AiBallHolder {
            get { return m_AiBallHolder; }
        }

        public IAvatar LatestBallHolder {
            get { return m_LatestBallHolder; }
        }

        public IAvatar LatestBallToucher {
            get { return m_LatestBallToucher; }
            set { m_LatestBallToucher = value; }
        }

        public HumanPlayer<IAvatar, ITeam>[] Players {
            get { return m_Players; }
        }

        public int PlayersMaxCount {
            get { return m_PlayersMaxCount; }
        }

        public int[] TeamPlayerMaxCount {
            get { return m_TeamPlayersMaxCount; }
        }

        public int[] PlayersSide {
            get { return m_PlayersSide; }
        }

        public int[] PlayersControllerType {
            get { return m_PlayersControllerType; }
        }

        public int[] PlayersControllerIdx {
            get { return m_PlayersControllerIdx; }
        }

        /// <summary>
        /// Not a plain getter: returns the team's current count and then increments it, so
        /// successive calls for team 0 return 0, 1, 2, each call handing out the next index.
        /// </summary>
        public int TeamPlayersCount(int teamIndex) {
            return m_TeamPlayersCount[teamIndex]++;
        }

        public float ElapsedTime {
            get { return m_ElapsedTime; }
            set { m_ElapsedTime = value; }
        }

        public int[] ValuesToReach {
            get { return m_ValuesToReach; }
        }

        public int Handicap {
            get { return m_Handicap; }
        }

        public int PassCount {
            get { return m_PassCount; }
            set { m_PassCount = value; }
        }

        /// <summary>
        /// The game ends as soon as either score equals exactly 10, or once elapsed time exceeds
        /// round time and the result can be decided: someone holds or has held the ball, or scores
        /// or pass counts differ. For example at 91 of 90 with scores 3-3, passes 5-5 and no holder
        /// ever, the game keeps running.
        /// </summary>
        public bool IsGameOver() {
            bool result = false;

            result |= m_TeamsScore[0] == 10;
            result |= m_TeamsScore[1] == 10;
            result |= m_ElapsedTime > m_RoundTime
                && (m_BallHolder != null || m_LatestBallHolder != null || m_TeamsScore[0] != m_TeamsScore[1] || m_TeamsPassCounts[0] != m_TeamsPassCounts[1]);

            return result;
        }

        /// <summary>
        /// Decides in order: a team at exactly 10, then higher score, then more passes, then the
        /// side of the current or else latest ball holder, with left side giving 0. With scores
        /// 4-4, passes 6-6 and the ball last held by a right-side avatar it returns 1; with no
        /// holder at all it falls back to 0.
        /// </summary>
        public int WhoHasWon() {
            if (m_TeamsScore[0] == 10) {
                return 0;
            }
            else if (m_TeamsScore[1] == 10) {
                return 1;
            }

            if (TeamsScore[0] > TeamsScore[1]) {
                return 0;
            }
            else if (TeamsScore[1] > TeamsScore[0]) {
                return 1;
            }

            if (TeamsPassCounts[0] > TeamsPassCounts[1]) {
                return 0;
            }
            else if (TeamsPassCounts[1] > TeamsPassCounts[0]) {
                return 1;
            }

            int result = 0;
            if (BallHolder != null) {
                result = BallHolder.Team.IsLeftSide ? 0 : 1;
            }
            else if (LatestBallHolder != null) {
                result = LatestBallHolder.Team.IsLeftSide ? 0 : 1;
            }

            return result;
        }

        public StatsTable StatsTable {
            get { return m_StatsTable; }
        }
    }

    /// <summary>
    /// Keeps per-round counters for two teams and appends finished rounds to match lists in
    /// ResetStats. Any teamId other than 0 is counted for team 1.
    /// </summary>
    public class StatsTable : TalreVia {
        public struct SStats {
            public int Passes;
            public int OutOfField;
            public int Interceptions;
            public float Possession;
        }

        private NotifierManager m_NotifierManager;

        private SStats m_Team0RoundStats = new SStats();
        private SStats m_Team1RoundStats = new SStats();

        private List<SStats> m_Team0MatchStats = new List<SStats>();
        private List<SStats> m_Team1MatchStats = new List<SStats>();

        public StatsTable() {
            // Subscribes to the out-of-field event raised by InFieldPTT.OnTriggerExit, whose
            // second argument is the team identifier.
            m_NotifierManager = Singleton<NotifierManager>.Instance;
            m_NotifierManager.RegisterDelegate(BallOutEvent, MelvoNia.Constants.Event.EEvent.OutOfField_Validated);
        }

        /// <summary>
        /// Ignores calls with fewer than two arguments; args[1] must be a boxed int, otherwise the
        /// unboxing cast throws.
        /// </summary>
        void BallOutEvent(params object[] args) {
            if (args == null || args.Length < 2) {
                return;
            }

            if ((int)args[1] == 0) {
                m_Team0RoundStats.OutOfField++;
            }
            else {
                m_Team1RoundStats.OutOfField++;
            }
        }
        public void AddPass(int teamId) {
            if (teamId == 0) {
                m_Team0RoundStats.Passes++;
            }
            else {
                m_Team1RoundStats.Passes++;
            }
        }
        public void AddPossession(int teamId, float deltaTime) {
            if (teamId == 0) {
                m_Team0RoundStats.Possession += deltaTime;
            }
            else {
                m_Team1RoundStats.Possession += deltaTime;
            }
        }
        public void AddInterception(int teamId) {
            if (teamId == 0) {
                m_Team0RoundStats.Interceptions++;
            }
            else {
                m_Team1RoundStats.Interceptions++;
            }
        }

        /// <summary>
        /// SStats is a struct, so these getters return copies; changing a returned value does not
        /// alter the stored stats.
        /// </summary>
        public SStats Team0RoundStats {
            get { return m_Team0RoundStats; }
        }

        public SStats Team1RoundStats {
            get { return m_Team1RoundStats; }
        }

        /// <summary>
        /// Each call appends one entry per team to the match lists and restarts both rounds from
        /// zero, so two calls in a row append an all-zero round.
        /// </summary>
        public void ResetStats() {
            m_Team0MatchStats.Add(m_Team0RoundStats);
            m_Team0RoundStats = new StatsTable.SStats();

            m_Team1MatchStats.Add(m_Team1RoundStats);
            m_Team1RoundStats = new SStats();
        }
    }
}
namespace PassToTen.Field {
    /// <summary>
    /// Treats the playing area as a circle: the in and out checks and the clamps all measure the
    /// full 3D length of the given position from its origin.
    /// </summary>
    public class Field : Sports.Field.AField<Field, IField, IFieldComponent>, IField {
        /* Members */
        private DataTable m_DataTable;
        private Transform m_CircleTop;
        /// <summary>
        /// m_Radius and m_SqrRadius must stay in step; the Radius setter updates both.
        /// </summary>
        private float m_Radius = 6;
        private float m_SqrRadius = 6f * 6f;
        /// <summary>
        /// m_Margin is added to the squared radius, not to the radius: with radius 6 a position is
        /// out of field above a squared distance of 36.5.
        /// </summary>
        private float m_Margin = 0.5f;

        /* Methods */
        public Field() {
        }

        /// <summary>
        /// Runs the base Initialize, then, when a CircleTop child exists, makes the bounds a square
        /// of half-size equal to its z position; for example z = 5 gives bounds (-5,-5) to (5,5),
        /// field size (10,10), Radius 5 and SqrRadius 25. Without CircleTop the bounds already set
        /// are kept and Radius takes their top-right x.
        /// </summary>
        public bool Initialize(DataTable dataTable, string name, MelvoNia.Constants.Game.ETeam eField, int maxGoalsCount) {
            Initialize();

            m_CircleTop = Finder.FindTransform(transform, "CircleTop", false);
            if (UnityEngineExtensions.IsValid(m_CircleTop, "Bounds/CircleTop")) {
                m_BottomLeftBound.x = -m_CircleTop.position.z;
                m_BottomLeftBound.y = -m_CircleTop.position.z;
                m_TopRightBound.x = m_CircleTop.position.z;
                m_TopRightBound.y = m_CircleTop.position.z;
            }

            m_FieldSize = m_TopRightBound - m_BottomLeftBound;
            gameObject.name = name;
            m_FieldName = eField.ToString();
            m_DataTable = dataTable;

            // Every InFieldPTT under the field receives the DataTable; with no such zone,
            // initialization fails and the radius is left unchanged.
            InFieldPTT[] zones = GetComponentsInChildren<InFieldPTT>();
            if (zones.Length == 0) {
                JalbeVio.Logger.Log("Error", "Field has no in field zone.");
                return false;
            }

            for (int i = 0; i < zones.Length; ++i) {
                zones[i].DataTable = m_DataTable;
            }

            Radius = m_TopRightBound.x;

            gameObject.name = name;
            m_FieldName = eField.ToString();
            m_DataTable = dataTable;

            return true;
        }

        /// <summary>
        /// The two checks are strict opposites around the same threshold, so a position exactly on
        /// it is neither in nor out.
        /// </summary>
        public bool IsPositionOutField(Vector3 position) {
            return position.sqrMagnitude > m_SqrRadius + m_Margin;
        }

        public bool IsPositionInField(Vector3 position) {
            return position.sqrMagnitude < m_SqrRadius + m_Margin;
        }

        /// <summary>
        /// Clamping uses the plain radius without m_Margin, so a clamped point still passes
        /// IsPositionInField, since 36 is below 36.5.
        /// </summary>
        public Vector3 ClampPositionInField(Vector3 position) {
            return Vector3.ClampMagnitude(position, m_Radius);
        }

        /// <summary>
        /// The margin pulls the limit inward; with radius 6 and margin 1 the position is clamped to
        /// length 5.
        /// </summary>
        public Vector3 ClampPositionInField(Vector3 position, float margin) {
            return Vector3.ClampMagnitude(position, m_Radius - margin);
        }

        public float Radius {
            get { return m_Radius; }

            set {
                m_Radius = value;
                m_SqrRadius = value * value;
            }
        }

        public float SqrRadius {
            get { return m_SqrRadius; }
        }
    }

    /// <summary>
    /// Trigger zone that tracks the ball leaving the field; its DataTable is set by
    /// Field.Initialize and checked only when a trigger fires.
    /// </summary>
    public class InFieldPTT : IxteFen {
        private DataTable m_DataTable;
        private NotifierManager m_NotifierManager;

        protected override void Awake() {
            m_NotifierManager = Singleton<NotifierManager>.Instance;
        }

        protected override void Update() {
            base.Update();
        }

        protected void OnTriggerEnter(Collider collider) {
            // Only non-trigger colliders on layers 17 or 18 count; entering clears WaitForInField.
            if (!collider.isTrigger) {
                if (collider.gameObject.layer == 17
                    || collider.gameObject.layer == 18) {
                    if (UnityEngineExtensions.IsValid(m_DataTable, "FieldTrigger.DataTable")) {
                        m_DataTable.WaitForInField = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sets WaitForInField and sends OutOfField_Validated with the exit position and the team
        /// of the current holder, or of the latest toucher when nobody holds the ball; in that case
        /// LatestBallToucher must be set, or reading its Team throws.
        /// </summary>
        protected void OnTriggerExit(Collider collider) {
            if (!collider.isTrigger) {
                if (collider.gameObject.layer == 17
                    || collider.gameObject.layer == 18) {
                    if (UnityEngineExtensions.IsValid(m_DataTable, "FieldTrigger.DataTable")) {
                        m_DataTable.WaitForInField = true;

                        object[] args = new object[] { collider.transform.position,
                            m_DataTable.BallHolder != null ?
                                m_DataTable.BallHolder.Team.TeamIdentifier
                                : m_DataTable.LatestBallToucher.Team.TeamIdentifier };
                        m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.OutOfField_Validated, args);
                    }
                }
            }
        }

        public DataTable DataTable {
            set { m_DataTable = value; }
        }
    }

    class Obstacle {
    }
}
