using MelvoNia.Constants;
using Metegol.Avatar;
using Metegol.Observation;
using MelvoNia.Config;
using Metegol.Ai.Avatar;
using Metegol.Ai.Team;
using Metegol.Field;
using Metegol.Ball;
using Metegol.Steering;
using MelvoNia.Ai;
using Sports.Ai;
using Sports.Observation;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;
using JalbeVio.FSM;
using JalbeVio.Performance;
using JalbeVio.Pause;
using JalbeVio.Steering;
using Logger = JalbeVio.Logger;

namespace Metegol.Ai
{
    using Game = MelvoNia.Constants.Game;
    using Camera = UnityEngine.Camera;
    using Layer = MelvoNia.Constants.Layer;
    /// <summary>
    /// Brain for one IAvatar. It registers with the pause manager as an IPausable and observes
    /// AvatarActionEvent, so the current state can be told when an avatar action ends.
    /// </summary>
    public class AiAvatar : AAiAvatar<IAvatar>,
        IPausable,
        IObjectObserver<AvatarActionEvent>
    {
        // ------------------------------
        // Enums
        // ------------------------------
        public enum EPassType
        {
            /// <summary>
            /// Choice policies for WhoToPass and WhoToCenter. Goal is handled only by WhoToPass.
            /// WhoToGiveTheBall has no case for Goal, so it returns null with isCenter false.
            /// </summary>
            Decisive,
            Tactical,
            Retreat,
            Pressing,
            Goal,
            ByDefault,
        }

        /// <summary>
        /// Clock keys: every use turns the member into a string with ToString, so renaming a member
        /// changes the key that AddClock, GetClock and ResetClock use.
        /// </summary>
        public enum EClockName
        {
            Tackle,
            Dribble,
            Shoot,
            Sprint,
            Pass,
            Clear,
            Overflow,
            Demark,
            Intercept,
            InterceptBall,
            InterceptPlayer,
        }

        /// <summary>
        /// First indices of the scans over DataTable.Avatars in HaveNothingBetweenMeAnd. The table
        /// holds the field players first and the goalkeeper last, so both scans start at the
        /// first avatar: the goalkeeper then skips only itself, a field player its own team.
        /// </summary>
        public enum EAvatar
        {
            GKFriend = 0,
            GKEnnemy = 0,
        }

        /// <summary>
        /// One bit per player slot: bits 1 to 16 for own players, 32 to 512 for opponents, with the
        /// goalkeeper in the lowest bit of each group. Combined masks are ORs of those bits.
        /// </summary>
        public enum ETeamMask
        {
            NoBody           = 0,

            TeamMateGoal     = 1,
            TeamMate2        = 2,
            TeamMate3        = 4,
            TeamMate4        = 8,
            TeamMate5        = 16,
            TeamMates        = TeamMate2 | TeamMate3 | TeamMate4 | TeamMate5,

            EnnemyGoal       = 32,
            Ennemy2          = 64,
            Ennemy3          = 128,
            Ennemy4          = 256,
            Ennemy5          = 512,
            EnnemyTeamExceptGoal = Ennemy2 | Ennemy3 | Ennemy4 | Ennemy5,
            EnnemyTeam       = EnnemyGoal | EnnemyTeamExceptGoal,

            AllPlayerExceptGoals = TeamMates | EnnemyTeamExceptGoal,
            /// <summary>
            /// AllPlayer ORs all ten bits, which gives 1023.
            /// </summary>
            AllPlayer        = TeamMateGoal | TeamMates | EnnemyTeam,

            /// <summary>
            /// Count is AllPlayer + 1, so 1023 + 1 = 1024, one past every combination of the ten
            /// bits.
            /// </summary>
            Count            = AllPlayer + 1,
        }


        // ------------------------------
        // Constants and Statics
        // ------------------------------
        private const float c_GoalPassRefDistance = 3f;


        // ------------------------------
        // Fields
        // ------------------------------
        protected bool m_LockedByEvent;
        /// <summary>
        /// Locked is the OR of the two flags. ReceivePass, ReceiveCenter and TakeBall set the event
        /// flag, and GoHome and EndAction set the team flag. While either is set, most state
        /// requests below return without changing state.
        /// </summary>
        protected bool m_LockedByTeam;
        /// <summary>
        /// Assigned through the AiTeam property. UpdatePassAndCenterTarget, UpdateShooting and
        /// PreparePass dereference it, so it must be set before those run.
        /// </summary>
        private AiTeam m_AiTeam;

        /// <summary>
        /// Stays false in this class. When a subclass sets it, goalkeeper paths apply:
        /// HaveNothingBetweenMeAnd scans every other avatar, CanPassTo answers false, OpponentTeam
        /// is null and no special skill is triggered.
        /// </summary>
        protected bool m_IsGoal = false;

        // Positions
        private Transform m_HomePosition;
        /// <summary>
        /// Every steer below is added as a component on the avatar's own GameObject in
        /// CreateAllSteers. The home-position target is the transform of a separate GameObject.
        /// </summary>
        private SteerForSeek m_HomePositionSteer;
        private SteerForDirection m_DirectionSteer;
        private SteerForSeek m_SeekSteer;
        private SteerForFlee m_FleeSteer;
        private SteerForArrival m_ArrivalSteer;
        private SteerForPursuit m_PursuitSteer;
        private SteerForEvasion m_EvasionSteer;
        private SteerForUnalignment m_UnalignmentSteer;
        protected SteerForContainment m_ContainmentSteer;
        private SteerForSphericalObstacleAvoidance m_ObstacleSteer;
        private SteerForCollisionAvoidance m_AvoidanceSteer;
        private RadarME m_Radar;

        // SeakSide
        private MelvoNia.Constants.Game.ESide m_CurrentVSide = MelvoNia.Constants.Game.ESide.Count;
        /// <summary>
        /// Both sides start at Count and are only stored and returned here, through the
        /// CurrentLSide and CurrentVSide properties.
        /// </summary>
        private MelvoNia.Constants.Game.ESide m_CurrentLSide = MelvoNia.Constants.Game.ESide.Count;

        // Closests
        private SortedList<int, AiAvatar> m_ClosestEnnemies = new SortedList<int, AiAvatar>();
        /// <summary>
        /// The int keys are compared with squared-distance constants in the Update* sense methods.
        /// SortedList iterates in ascending key order, so loops meet the smallest key first, and
        /// ClosestEnnemy/ClosestFriend return the first value.
        /// </summary>
        private SortedList<int, AiAvatar> m_ClosestFriends = new SortedList<int, AiAvatar>();

        // Block and TakeBall
        private AiAvatar m_OverFlowTarget;

        // Tackle
        private AiAvatar m_Tackler;

        // Pass or Center
        private Vector3 m_TargetHomePosition = Vector3.zero;
        /// <summary>
        /// The marker moves toward m_TargetHomePosition through Vector3.SmoothDamp in Update. The
        /// velocity is SmoothDamp's ref state and must survive between frames, or the easing
        /// restarts from rest every frame.
        /// </summary>
        private Vector3 m_HomePositionVelocity = Vector3.zero;

        /// <summary>
        /// Lists are kept free of duplicates by AddAvatarToTargetList. Order is insertion order,
        /// which is what the ByDefault pass and center choices rely on when they take element 0.
        /// </summary>
        private List<AiAvatar> m_PassTargets = new List<AiAvatar>();
        private List<AiAvatar> m_CenterTargets = new List<AiAvatar>();

        // Sense
        private Vector3 m_SenseFuturePosition = Vector3.zero;

        /// <summary>
        /// True when this avatar's predicted position lies in the goal's center receive zone.
        /// Teammates read it to decide which target list this avatar belongs in.
        /// </summary>
        private bool m_SenseIsCenter = false;
        private float m_CenterTime = 0f;
        private float m_PassTime = 0f;
        private float m_ShootTime = 0f;
        private float m_ClearTime = 0f;

        private float m_BlockedTime = 0;
        private float m_InterceptedTime = 0f;
        private float m_TackledTime = 0f;

        private float m_DemarkedTime = 0f;
        private float m_MarkedTime = 0;

        /// <summary>
        /// m_BallHolderTime grows while this brain is DataTable's AiBallHolder and resets
        /// otherwise. m_IdleTime grows while vehicle speed is about zero.
        /// </summary>
        private float m_BallHolderTime = 0;
        private float m_IdleTime = 0;

        // Special
        protected Dictionary<string, float> m_Constants = new Dictionary<string, float>();

        // ------------------------------
        // Constructor
        // ------------------------------
        public AiAvatar(IAvatar avatar, DataTable dataTable)
            : base(avatar, dataTable)
        {

            // Every brain starts with the Defender post and links itself into the avatar as its
            // AiBrain.
            m_AvatarControlled.Post = Game.EPost.Defender;
            m_AvatarControlled.AiBrain = this;

            // Constants come before the steers because CreateAllSteers reads ForceBaseWeight. A
            // missing key makes GetConstant return 0, which would give every steer a zero weight.
            CreateConstants();
            CreateAllSteers();
            
            // SteersOff needs the steers created just above; it turns them off except containment
            // and obstacle avoidance.
            SteersOff();

            // Sleep does its work only when m_Enabled is true on entry.
            Sleep();

            // Register pausable behaviour.
            Register(PauseManager.ELayer.Game);
            // Registered under both the Game and the GUI pause layers, so pausing either layer
            // reaches Pause and Resume.
            Register(PauseManager.ELayer.GUI);
        }

        public override void Shutdown()
        {
            // Leaves the pause manager before the base shutdown, so no later pause or resume
            // reaches this brain.
            Unregister();
            base.Shutdown();
        }


        // ------------------------------
        // Functions
        // ------------------------------

        // ------------------------------
        // Virtual
        public override void Sleep()
        {
            // Sleep acts only on an enabled brain. It freezes the vehicle, switches the steers off
            // and asks for the default state.
            if (m_Enabled == true)
            {
                if (DebugComponent_AI.DisplayFabsther == true && Team != null)
                    Logger.Log("Sleep " + Team.TeamIdentifier + " " + AvatarControlled.Name);

                base.Sleep();

                AvatarControlled.Vehicle.CanMove = false;

                SteersOff();

                // SteersOff switches containment on, so a sleeping brain turns it back off after
                // that call.
                Containment = false;

                DefaultState();
            }
        }

        public override void WakeUp()
        {
            // WakeUp acts only on a disabled brain. It lets the vehicle move again but does not
            // reactivate any steer; the next state chooses those.
            if (m_Enabled == false)
            {
                if (DebugComponent_AI.DisplayFabsther == true && Team != null)
                    Logger.Log("WakeUp " + Team.TeamIdentifier + " " + AvatarControlled.Name);

                base.WakeUp();

                AvatarControlled.Vehicle.CanMove = true;
            }
        }

        public override void Update()
        {
            // A brain with no state gets one before base.Update ticks the state machine.
            if (CurrentState == null)
            {
                DefaultState();
            }

            base.Update();

            // Every registered clock is updated once per frame. ModulateDifficulty fills the
            // dictionary through CreateClocks, so before that call the loop does nothing.
            if (m_Clocks != null && m_Clocks.Count > 0)
            {
                foreach (KeyValuePair<string, IAClock> current in m_Clocks)
                {
                    current.Value.Update();
                }
            }

            // The home marker eases toward its target over about HomePositionSmoothTime seconds.
            // SetInstantHomePosition skips the easing.
            if(m_HomePosition.position != m_TargetHomePosition)
            {
                m_HomePosition.position = Vector3.SmoothDamp(m_HomePosition.position, m_TargetHomePosition, ref m_HomePositionVelocity, GetConstant("HomePositionSmoothTime"));
            }

            // Special skills apply only to field players. Teammates are decorated first, then the
            // team is told, and only then does the avatar prepare the action.
            if (IsGoal == false)
            {
                if (MustActiveSpecialSkill() == true)
                {
                    InflateAvatarBehaviour(AvatarControlled.SpecialSkillAvailable());

                    this.Team.ActiveSpecialSkill();

                    AvatarControlled.PrepareSpecialSkillAction();
                }
            }
        }

        public override void OnGUI()
        {
            GUI.color = Color.white;

            // The debug FSM index must be between 1 and Avatars.Length - 1. Only the avatar at
            // that index in DataTable.Avatars draws its state list.
            if (DebugComponent_AI.DisplayAvatarFSM > 0 && DebugComponent_AI.DisplayAvatarFSM < DataTable.Avatars.Length)
            {
                if (DataTable.Avatars[DebugComponent_AI.DisplayAvatarFSM] == AvatarControlled)
                {
                    GUILayout.BeginArea(new Rect(10.0f, Screen.height * 0.25f, 250.0f, Screen.height * 0.5f));
                    GUILayout.BeginVertical();
                    GUILayout.Label("Team" + AvatarControlled.Team.TeamIdentifier + " " + AvatarControlled.Name);
                    GUILayout.Label("First is the current state");

                    foreach (AvatarState state in States)
                    {
                        state.OnGUI();
                    }

                    GUILayout.EndVertical();
                    GUILayout.EndArea();
                }
            }

            // A disabled brain draws the FSM panel above but no state or stat labels.
            if (Enable == false)
            {
                Gizmos.color = Color.white;
                return;
            }

            GUI.color = Color.red;

            // Labels are anchored 1.5 units above the avatar in screen space.
            Vector3 guiPosition = Camera.main.WorldToScreenPoint(Position + Vector3.up * 1.5f);

            if (CurrentState != null)
            {
                GUI.color = (CurrentState as AvatarState).GetStateColor();
                // WorldToScreenPoint measures y from the bottom of the screen, while GUI rects
                // measure from the top, so y is flipped with Screen.height.
                GUI.Label(new Rect(guiPosition.x, Screen.height - guiPosition.y, 250.0f, 30.0f), CurrentState.TypeNameClean);
            }

            GUI.color = Color.yellow;

            if (DebugComponent_AI.DisplayAiPost == true)
                GUI.Label(new Rect(guiPosition.x, Screen.height - guiPosition.y + 20.0f, 250.0f, 30.0f), AvatarControlled.Post.ToString().ClassNameClean());

            // The five stat labels sit 0.2 units apart above a point 1.5 units to the avatar's
            // left. One Rect is reused, and only its y changes for each label.
            if (DebugComponent_AI.DisplayAvatarStats == true)
            {
                GUI.color = Color.yellow;
                guiPosition = Camera.main.WorldToScreenPoint(Position + Vector3.left * 1.5f + Vector3.up * 0.2f);
                Rect rect = new Rect(guiPosition.x, Screen.height - guiPosition.y - 10.0f, 200.0f, 20.0f);
                GUI.Label(rect, AvatarControlled.Stats.GetTiredNess().ToString());

                GUI.color = Color.cyan;
                guiPosition = Camera.main.WorldToScreenPoint(Position + Vector3.left * 1.5f + Vector3.up * 0.4f);
                rect.y = Screen.height - guiPosition.y - 10.0f;
                GUI.Label(rect, AvatarControlled.Stats.GetTeamPlay().ToString());

                GUI.color = Color.magenta;
                guiPosition = Camera.main.WorldToScreenPoint(Position + Vector3.left * 1.5f + Vector3.up * 0.6f);
                rect.y = Screen.height - guiPosition.y - 10.0f;
                GUI.Label(rect, AvatarControlled.Stats.GetMoral().ToString());

                GUI.color = Color.green;
                guiPosition = Camera.main.WorldToScreenPoint(Position + Vector3.left * 1.5f + Vector3.up * 0.8f);
                rect.y = Screen.height - guiPosition.y - 10.0f;
                GUI.Label(rect, AvatarControlled.Stats.GetEfficienty().ToString());

                GUI.color = Color.red;
                guiPosition = Camera.main.WorldToScreenPoint(Position + Vector3.left * 1.5f + Vector3.up);
                rect.y = Screen.height - guiPosition.y - 10.0f;
                GUI.Label(rect, AvatarControlled.Stats.GetAggressivity().ToString());
            }

            Gizmos.color = Color.white;
        }

        public override void OnDrawGizmos()
        {
            // Gizmos need live brain data, so nothing is drawn outside play mode.
            if(Application.isPlaying == false)
            {
                return;
            }

            if (DebugComponent_AI.DisplayHomePosition == true)
            {
                DisplayHomePosition();
            }

            if(DebugComponent_AI.DisplayAvatarStats == true)
            {
                DisplayAvatarStats();
            }

            if (DebugComponent_Actor.AvatarShowHasTheBall == true)
            {
                AvatarShowHasTheBall();
            }

            if (DebugComponent_AI.DisplayAvatarStateGizmos == true)
            {
                DisplayAvatarStateGizmos();
            }

            if (DebugComponent_AI.DisplayAvatarInformations == true)
            {
                DisplayAvatarInformations();
            }

            Gizmos.color = Color.white;

            // Same index range as in OnGUI: indices from 1 to Avatars.Length - 1 draw the FSM
            // highlight sphere.
            if (DebugComponent_AI.DisplayAvatarFSM > 0 && DebugComponent_AI.DisplayAvatarFSM < DataTable.Avatars.Length)
            {
                DisplayAvatarFSM();
            }
        }

        // ==================
        //  WANTED FROM TEAM
        public virtual void ModulateDifficulty(float difficultySlider)
        {
            // Each modulated constant is baseValue * (1 + modulate * difficultySlider). A negative
            // modulate shrinks a value as the slider rises, and a positive one grows it. The
            // method ends by creating the clocks, so the clocks use these scaled values.
            ConfigAi config = ConfigManager.Instance.GetConfigFile(Game.EConfigFile.Ai) as ConfigAi;

            // Stored raw: PrepareShoot divides the shot cone by 2 + Difficulty.
            SetConstant("Difficulty", difficultySlider);

            // Example: a base SprintClock of 4 with a slider of 1 gives 4 * (1 - 0.9) = 0.4; with
            // a slider of 0 it stays 4.
            SetConstant("SprintClock"                   , config.TryGetvalue("SprintClock")                   , -0.9f, difficultySlider);
            SetConstant("TackleClock"                   , config.TryGetvalue("TackleClock")                   , -0.6f, difficultySlider);
            SetConstant("PassOverShootChoice"           , config.TryGetvalue("PassOverShootChoice")           , +0.0f, difficultySlider);
            SetConstant("PassOverDribbleChoice"         , config.TryGetvalue("PassOverDribbleChoice")         , +0.0f, difficultySlider);
            SetConstant("MoralPassOverDribbleInfluence" , config.TryGetvalue("MoralPassOverDribbleInfluence") , +0.0f, difficultySlider);
            SetConstant("TeamplayPassOverShootInfluence", config.TryGetvalue("TeamplayPassOverShootInfluence"), +0.0f, difficultySlider);
            SetConstant("AggressivityTackleInfluence"   , config.TryGetvalue("AggressivityTackleInfluence")   , +0.0f, difficultySlider);
            SetConstant("SenseTime"                     , config.TryGetvalue("SenseTime")                     , -0.5f, difficultySlider);
            SetConstant("BlockSenseTime"                , config.TryGetvalue("BlockSenseTime")                , -0.5f, difficultySlider);
            SetConstant("TackleSenseTime"               , config.TryGetvalue("TackleSenseTime")               , -0.5f, difficultySlider);
            SetConstant("WillMarkedSenseTime"           , config.TryGetvalue("WillMarkedSenseTime")           , -0.5f, difficultySlider);
            // Prediction time grows instead: a base of 0.5 with a slider of 1 gives 0.5 * 6 = 3
            // seconds of look-ahead for every predicted position.
            SetConstant("SensePredictionTime"           , config.TryGetvalue("SensePredictionTime")           , +5f  , difficultySlider);
            SetConstant("ShootConeMin"                  , config.TryGetvalue("ShootConeMin")                  , -0.5f, difficultySlider);
            SetConstant("AlwaysShootMinCone"            , config.TryGetvalue("AlwaysShootMinCone")            , -0.3f, difficultySlider);
            SetConstant("ActionWaitTime"                , config.TryGetvalue("ActionWaitTime")                , -0.8f, difficultySlider);
            SetConstant("TacklePredictionRefreshClock"  , config.TryGetvalue("TacklePredictionRefreshClock")  , -0.75f, difficultySlider);
            SetConstant("PressingPredictionRefreshClock", config.TryGetvalue("PressingPredictionRefreshClock"), -0.5f, difficultySlider);
            SetConstant("BlockingPredictionRefreshClock", config.TryGetvalue("BlockingPredictionRefreshClock"), -0.75f, difficultySlider);

            // FeintProbability grows by half its base at a slider of 1.
            SetConstant("FeintProbability"               , config.TryGetvalue("FeintProbability")               , +0.5f, difficultySlider);

            // Choice weights are tripled at a slider of 1: 1 + 2 * 1 = 3.
            SetConstant("TackleChoice"                  , config.TryGetvalue("TackleChoice"),                    +2f, difficultySlider);
            SetConstant("OverflowChoice"                , config.TryGetvalue("OverflowChoice"),                  +2f, difficultySlider);

            SetConstant("DodgeChoice"                   , config.TryGetvalue("DodgeChoice"),                     +2f, difficultySlider);
            SetConstant("PassChoice"                    , config.TryGetvalue("PassChoice"),                      +2f, difficultySlider);
            SetConstant("CenterChoice"                  , config.TryGetvalue("CenterChoice"),                    +2f, difficultySlider);
            
            // Durations and wait times mostly shrink with the slider. InterceptingDuration and
            // DemarkingDuration grow.
            SetConstant("BallHolderMaxDuration"         , config.TryGetvalue("BallHolderMaxDuration"),           -0.3f, difficultySlider);
            SetConstant("StrategyTimeOut"               , config.TryGetvalue("StrategyTimeOut"),                 -0.5f, difficultySlider);
            SetConstant("InterceptingDuration"          , config.TryGetvalue("InterceptingDuration"),            +0.5f, difficultySlider);
            SetConstant("DemarkingDuration"             , config.TryGetvalue("DemarkingDuration"),               +0.5f, difficultySlider);
            SetConstant("UnaligningWaitDuration"        , config.TryGetvalue("UnaligningWaitDuration"),          -0.5f, difficultySlider);
            SetConstant("RecieveTouchWaitDuration"      , config.TryGetvalue("RecieveTouchWaitDuration"),        -0.5f, difficultySlider);
                                                                                                                        
            // Example for the foul wait window: bases of 1 and 3 at a slider of 1 become 0.25 and
            // 2.25.
            SetConstant("MarkFoulMinWaitTime"           , config.TryGetvalue("MarkFoulMinWaitTime"),             -0.75f, difficultySlider);
            SetConstant("MarkFoulMaxWaitTime"           , config.TryGetvalue("MarkFoulMaxWaitTime"),             -0.25f, difficultySlider);

            // CreateClocks reads SprintClock and TackleClock, which exist only after the
            // SetConstant calls above.
            CreateClocks();
        }

        // ------------------------------
        // Pseudo-virtual
        protected virtual void CreateConstants()
        {
            // Constants that don't depend on difficulty, read once from the Ai config. Derived
            // values are computed here.
            ConfigAi config = ConfigManager.Instance.GetConfigFile(Game.EConfigFile.Ai) as ConfigAi;

            // DribbleClock is the configured value times three.
            SetConstant("DribbleClock"                  , config.TryGetvalue("DribbleClock") * 3.0f);
            SetConstant("ShootClock"                    , config.TryGetvalue("ShootClock"));
            SetConstant("PassClock"                     , config.TryGetvalue("PassClock"));
            SetConstant("ClearClock"                    , config.TryGetvalue("ClearClock"));
            SetConstant("OverflowClock"                 , config.TryGetvalue("OverflowClock"));
            SetConstant("DemarkClock"                   , config.TryGetvalue("DemarkClock"));
            SetConstant("InterceptClock"                , config.TryGetvalue("InterceptClock"));
            
            SetConstant("ForceBaseWeight"               , config.TryGetvalue("ForceBaseWeight"));
            
            SetConstant("HomePositionSmoothTime"        , config.TryGetvalue("HomePositionSmoothTime"));
            SetConstant("SqrGoalRangeDistance"          , config.TryGetvalue("SqrGoalRangeDistance"));
                                                        
            SetConstant("WalkSpeed"                     , config.TryGetvalue("WalkSpeed"));
            SetConstant("TrotsSpeed"                    , config.TryGetvalue("TrotsSpeed"));
                                                        
            SetConstant("PushStopDist"                  , config.TryGetvalue("PushStopDist"));
            SetConstant("CenterMinDistance"             , config.TryGetvalue("CenterMinDistance"));
            SetConstant("SqrPassMargin"                 , config.TryGetvalue("SqrPassMargin"));
            SetConstant("SqrMarkingDistance"            , config.TryGetvalue("SqrMarkingDistance"));
                                                        
            SetConstant("ClearMaxDuration"              , config.TryGetvalue("ClearMaxDuration"));
            SetConstant("OverflowStopDist"              , config.TryGetvalue("OverflowStopDist"));
            SetConstant("OverflowDist"                  , config.TryGetvalue("OverflowDist"));
            SetConstant("OverFlowSafeDist"              , config.TryGetvalue("OverFlowSafeDist"));
            SetConstant("OverflowInTeamSide"            , config.TryGetvalue("OverflowInTeamSide"));
            SetConstant("FeintDuration"                 , config.TryGetvalue("FeintDuration"));
                                                        
            SetConstant("TackleWithHandLaunchDistance"  , config.TryGetvalue("TackleWithHandLaunchDistance"));
            SetConstant("TackleLaunchDistance"          , config.TryGetvalue("TackleLaunchDistance"));
            SetConstant("TackleSlidedLaunchDistance"    , config.TryGetvalue("TackleSlidedLaunchDistance"));
            SetConstant("TackleDistTolerance"           , config.TryGetvalue("TackleDistTolerance"));
            SetConstant("TackleExclusionCone"           , config.TryGetvalue("TackleExclusionCone"));
            
            SetConstant("TacklePredictionTime"          , config.TryGetvalue("TacklePredictionTime"));
            SetConstant("PressingPredictionTime"        , config.TryGetvalue("PressingPredictionTime"));
            SetConstant("BlockingPredictionTime"        , config.TryGetvalue("BlockingPredictionTime"));
            
            SetConstant("SqrGoalRangeDistance"          , config.TryGetvalue("SqrGoalRangeDistance"));
            // GoalRangeDistance is the root of the squared config value: a SqrGoalRangeDistance of
            // 100 gives 10.
            SetConstant("GoalRangeDistance"             , Mathf.Sqrt(config.TryGetvalue("SqrGoalRangeDistance")));
            SetConstant("SqrInterceptionDistance"       , config.TryGetvalue("SqrInterceptionDistance"));
            SetConstant("SlowDistance"                  , config.TryGetvalue("SlowDistance"));
                                                        
            SetConstant("PassMinDistance"               , config.TryGetvalue("PassMinDistance"));
            SetConstant("PassMaxDistance"               , config.TryGetvalue("PassMaxDistance"));
            SetConstant("StartTacklingDist"             , config.TryGetvalue("StartTacklingDist"));
            SetConstant("SqrHomeBaseReachDistance"      , config.TryGetvalue("SqrHomeBaseReachDistance"));
            // The same derivation gives HomeBaseReachDistance: a squared value of 4 gives 2.
            SetConstant("HomeBaseReachDistance"         , Mathf.Sqrt(config.TryGetvalue("SqrHomeBaseReachDistance")));
            SetConstant("GoHomeBlockedTimeOut"          , config.TryGetvalue("GoHomeBlockedTimeOut"));
                                                        
            SetConstant("DribbleSafeDistance"           , config.TryGetvalue("DribbleSafeDistance"));
            SetConstant("PeacefullSqrGoalDist"          , config.TryGetvalue("PeacefullSqrGoalDist"));
            SetConstant("MakeCornerWaitDuration"        , config.TryGetvalue("MakeCornerWaitDuration"));
            SetConstant("MakeTouchWaitDuration"         , config.TryGetvalue("MakeTouchWaitDuration"));
        }

        protected virtual void CreateClocks()
        {
            // Sprint and Tackle take values that ModulateDifficulty has scaled; the other seven
            // come straight from CreateConstants.
            AddClock(EClockName.Sprint, GetConstant("SprintClock"));
            AddClock(EClockName.Tackle, GetConstant("TackleClock"));
            AddClock(EClockName.Dribble, GetConstant("DribbleClock"));
            AddClock(EClockName.Shoot,    GetConstant("ShootClock"));
            AddClock(EClockName.Pass,    GetConstant("PassClock"));
            AddClock(EClockName.Clear,   GetConstant("ClearClock"));
            AddClock(EClockName.Overflow, GetConstant("OverflowClock"));
            AddClock(EClockName.Demark,  GetConstant("DemarkClock"));
            AddClock(EClockName.Intercept, GetConstant("InterceptClock"));
        }

        /// <summary>
        /// Ask to go to default state
        /// </summary>
        public virtual void DefaultState()
        {
            // Priority: idle while team 0's brain is in a formation, waiting or phase state; then
            // the ball holder; then defend or attack depending on team possession. Disabled or
            // locked brains keep their state.
            if (Enable == false || Locked == true)
            {
                return;
            }

            // Checked first, so a formation or phase overrides holding the ball.
            if (DoesIdle() == true)
            {
                Idle();
            }                
            else if (AvatarControlled.HasTheBall() == true || BallHolder == this)
            {
                // A brain counts as ball holder either through its avatar or when it is
                // DataTable's BallHolder.
                BallHolderState();
            }
            else
            {
                // Team possession decides between the default defend and attack states.
                if (Team.HasTheBall() == false)
                {
                    Defend();
                }
                else
                {
                    Attack();
                }
            }
        }

        /// <summary>
        /// Ask to go to default attack state
        /// </summary>
        private void Attack()
        {
            // Returns when locked. Requests made while already in such a state don't restart it.
            if(Locked == true)
            {
                return;
            }

            Log("Attack");

            // The test is a substring match on the type name, so any current state whose name
            // contains "Attack" counts as attacking.
            if (CurrentState == null || CurrentState.TypeName.Contains("Attack") == false)
            {
                ChangeState(new Avatar.Attack());
            }
        }

        /// <summary>
        /// Ask to go to default defend state
        /// </summary>
        private void Defend()
        {
            // Mirrors Attack with the "Defend" substring.
            if (Locked == true)
            {
                return;
            }

            Log("Defend");

            if (CurrentState == null || CurrentState.TypeName.Contains("Defend") == false)
            {
                ChangeState(new Avatar.Defend());
            }
        }

        /// <summary>
        /// Ask to go to idle state
        /// </summary>
        public void Idle()
        {
            // Idle has no lock check, so it replaces the state even while Locked is true.
            Log("Idle");

            if (CurrentState == null || CurrentState.TypeName.Contains("Idle") == false)
            {
                ChangeState(new Idle());
            }
        }

        /// <summary>
        /// Ask to go to ball holder state
        /// </summary>
        public void BallHolderState()
        {
            // Same substring guard on "BallHolder"; a locked brain keeps its state.
            if (Locked == true)
            {
                return;
            }

            Log("BallHolder");

            if (CurrentState == null || CurrentState.TypeName.Contains("BallHolder") == false)
            {
                ChangeState(new BallHolder());
            }
        }

        /// <summary>
        /// Enters LeaveGoalZone unless locked or already in a state whose name contains it; the log
        /// line is written only on entry.
        /// </summary>
        public void LeaveGoalZone()
        {
            if (Locked == true)
            {
                return;
            }

            if (CurrentState == null || CurrentState.TypeName.Contains("LeaveGoalZone") == false)
            {
                Log("LeaveGoalZone");
                ChangeState(new LeaveGoalZone());
            }
        }

        /// <summary>
        /// IsCallingCenter doubles as the re-entry guard.
        /// </summary>
        public void CallCenter()
        {
            if (Locked == true)
            {
                return;
            }

            if (IsCallingCenter() == false)
            {
                Log("CallCenter");
                ChangeState(new CallCenter());
            }
        }

        /// <summary>
        /// Substring test on the current state's type name; false when there is no state.
        /// </summary>
        public bool IsCallingCenter()
        {
            if (CurrentState == null || CurrentState.TypeName.Contains("CallCenter") == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same lock and substring guard as the other requests. Nothing is logged.
        /// </summary>
        public void CatchBall()
        {
            if (Locked == true)
            {
                return;
            }

            if (CurrentState == null || CurrentState.TypeName.Contains("CatchBall") == false)
            {
                ChangeState(new CatchBall());
            }
        }

        /// <summary>
        /// When already marking, the existing state is retargeted instead of being replaced.
        /// </summary>
        public void MarkPlayer(AiAvatar playerTarget)
        {
            if (Locked == true)
            {
                return;
            }

            if (CurrentState == null || CurrentState.TypeName.Contains("MarkPlayer") == false)
            {
                Log("MarkPlayer");

                ChangeState(new MarkPlayer(playerTarget));
            }
            else
            {
                Log("MarkPlayer update");

                // The lookup uses the full type name from typeof(...).ToString(), and the state
                // found gets the new target.
                MarkPlayer markpState = FindFirstStateOfType(typeof(MarkPlayer).ToString()) as MarkPlayer;
                markpState.MarkedPlayer = playerTarget;
            }
        }

        /// <summary>
        /// The args array is handed to the MarkFoul state as is.
        /// </summary>
        public void MarkFoul(object[] args)
        {
            if (Locked == true)
            {
                return;
            }

            if (CurrentState == null || CurrentState.TypeName.Contains("MarkFoul") == false)
            {
                Log("MarkFoul");

                ChangeState(new MarkFoul(args));
            }
        }

        /// <summary>
        /// The log text says PressurePlayer while the guard checks the "PressPlayer" substring.
        /// </summary>
        public void PressPlayer()
        {
            if (Locked == true)
            {
                return;
            }

            if (CurrentState == null || CurrentState.TypeName.Contains("PressPlayer") == false)
            {
                Log("PressurePlayer");

                ChangeState(new PressPlayer());
            }
        }

        /// <summary>
        /// Forces the brain on and sets the team lock, so every lock-checked request is refused
        /// until StopGoHome clears it. The lock is set before the state change, so the new state
        /// starts already locked.
        /// </summary>
        public void GoHome(JalbeVio.Event.Event inPlaceEvent)
        {
            Enable = true;
            LockedByTeam = true;

            ChangeState(new GoHome(inPlaceEvent));
        }

        /// <summary>
        /// Same forcing as GoHome, for the end-of-action state. StopGoHome also ends it.
        /// </summary>
        public void EndAction(JalbeVio.Event.Event stoppedEvent, bool isEndGame)
        {
            Enable = true;
            LockedByTeam = true;

            ChangeState(new EndAction(stoppedEvent, isEndGame));
        }

        /// <summary>
        /// Exact type checks, unlike the substring checks used elsewhere. Both GoHome and EndAction
        /// count.
        /// </summary>
        public bool IsGoingHome()
        {
            if (CurrentState is GoHome)
            {
                return true;
            }

            if (CurrentState is EndAction)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears only the team lock, then lets the running GoHome or EndAction state send its
        /// event. When not going home, it returns false and leaves the lock as it is.
        /// </summary>
        public bool StopGoHome()
        {
            if (IsGoingHome() == true)
            {
                LockedByTeam = false;

                if (CurrentState is GoHome == true)
                {
                    (CurrentState as GoHome).SendEvent();
                }
                else if (CurrentState is EndAction == true)
                {
                    (CurrentState as EndAction).SendEvent();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// A locked brain still accepts a pass when it is already receiving one without
        /// intercepting. That lets a new reception replace the old one.
        /// </summary>
        public void ReceivePass(float passTime, Vector3 position, Vector3 ballPosition, bool interception)
        {
            if(Locked == true && IsReceivingPass() == false)
            {
                Logger.LogYellow("ReceivePass Locked " + CurrentState + " " + m_LockedByEvent + " " + m_LockedByTeam);
                return;
            }

            // The event lock makes later lock-checked requests return until something clears it.
            LockedByEvent = true;

            Enable = true;

            Log("ReceivePass");
            ChangeState(new ReceivePass(passTime, position, ballPosition, interception));
        }

        /// <summary>
        /// Same gating and locking as ReceivePass, for a center.
        /// </summary>
        public void ReceiveCenter(float passTime, Vector3 position, Vector3 ballPosition, bool interception)
        {
            if (Locked == true && IsReceivingPass() == false)
            {
                Logger.LogYellow("ReceiveCenter Locked " + CurrentState + " " + m_LockedByEvent + " " + m_LockedByTeam);
                return;
            }

            LockedByEvent = true;

            Enable = true;

            Log("ReceiveCenter");
            ChangeState(new ReceiveCenter(passTime, position, ballPosition, interception));
        }

        /// <summary>
        /// True only in a ReceivePass or ReceiveCenter state that is not intercepting;
        /// IsInterceptingPass covers the other half.
        /// </summary>
        public bool IsReceivingPass()
        {
            if (CurrentState == null)
            {
                return false;
            }

            if (CurrentState.TypeName.Contains("ReceivePass") == true)
            {
                return (CurrentState as ReceivePass).IsIntercepting() == false;
            }

            if(CurrentState.TypeName.Contains("ReceiveCenter") == true)
            {
                return (CurrentState as ReceiveCenter).IsIntercepting() == false;
            }

            return false;
        }

        /// <summary>
        /// The complement of IsReceivingPass among the two reception states.
        /// </summary>
        public bool IsInterceptingPass()
        {
            if (CurrentState == null)
            {
                return false;
            }

            if (CurrentState.TypeName.Contains("ReceivePass") == true)
            {
                return (CurrentState as ReceivePass).IsIntercepting() == true;
            }

            if (CurrentState.TypeName.Contains("ReceiveCenter") == true)
            {
                return (CurrentState as ReceiveCenter).IsIntercepting() == true;
            }

            return false;
        }

        /// <summary>
        /// Ends either kind of reception through the state's own end method. The event lock is not
        /// cleared here.
        /// </summary>
        public bool StopReceivingPass()
        {
            if (IsReceivingPass() == true || IsInterceptingPass() == true)
            {
                if (CurrentState is ReceivePass == true)
                {
                    (CurrentState as ReceivePass).EndRecievePass();
                }
                else if (CurrentState is ReceiveCenter == true)
                {
                    (CurrentState as ReceiveCenter).EndRecieveCenter();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Proceeds only when not already taking the ball, not locked, and Enable is false. It then
        /// sets the event lock and enables the brain before entering TakeBall.
        /// </summary>
        public void TakeBall()
        {
            if (IsTakingBall() == false)
            {
                if (Locked == true)
                {
                    return;
                }

                if (Enable == true)
                {
                    return;
                }

                LockedByEvent = true;

                Enable = true;

                ChangeState(new TakeBall());
            }
        }

        /// <summary>
        /// Substring test for "TakeBall".
        /// </summary>
        public bool IsTakingBall()
        {
            if (CurrentState == null || CurrentState.TypeName.Contains("TakeBall") == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears only the event lock before asking for the default state. If the team lock is
        /// still set, DefaultState returns without changing state.
        /// </summary>
        public bool AbortTakeBall()
        {
            if (IsTakingBall() == true)
            {
                m_LockedByEvent = false;

                DefaultState();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Enters Clearing unless locked or already in a state whose name contains it.
        /// </summary>
        public void Clearing()
        {
            if (Locked == true)
            {
                return;
            }

            if (CurrentState == null || CurrentState.TypeName.Contains("Clearing") == false)
            {
                Log("Clearing");
                ChangeState(new Clearing());
            }
        }

        /// <summary>
        /// The state receives the threat's vehicle, so threat must not be null.
        /// </summary>
        public void Dodging(AiAvatar threat)
        {
            if (Locked == true)
            {
                return;
            }

            if (CurrentState == null || CurrentState.TypeName.Contains("Dodging") == false)
            {
                Log("Dodging");
                ChangeState(new Dodging(threat.AvatarControlled.Vehicle));
            }
        }

        /// <summary>
        /// Enters Dribbling unless locked or already in a state whose name contains it.
        /// </summary>
        public void Dribbling()
        {
            if (Locked == true)
            {
                return;
            }

            if (CurrentState == null || CurrentState.TypeName.Contains("Dribbling") == false)
            {
                Log("Dribbling");
                ChangeState(new Dribbling());
            }
        }

        /// <summary>
        /// Like Dodging: the threat's vehicle is passed, so threat must not be null.
        /// </summary>
        public void Overflowing(AiAvatar threat)
        {
            if (Locked == true)
            {
                return;
            }

            if (CurrentState == null || CurrentState.TypeName.Contains("Overflowing") == false)
            {
                Log("Overflowing");
                ChangeState(new Overflowing(threat.AvatarControlled.Vehicle));
            }
        }

        /// <summary>
        /// The target and the center flag are fixed when the state is created; a second request
        /// while passing is ignored.
        /// </summary>
        public void Passing(AiAvatar player, bool isCenter)
        {
            if (Locked == true)
            {
                return;
            }

            if (CurrentState == null || CurrentState.TypeName.Contains("Passing") == false)
            {
                Log("Passing");
                ChangeState(new Passing(player,isCenter));
            }
        }
        
        /// <summary>
        /// The instant flag is handed to the Shooting state when the state is created.
        /// </summary>
        public void Shooting(bool instant)
        {
            if (Locked == true)
            {
                return;
            }

            if (CurrentState == null || CurrentState.TypeName.Contains("Shooting") == false)
            {
                Log("Shooting");
                ChangeState(new Shooting(instant));
            }
        }

        /// <summary>
        /// When already tackling, the current Tackling state is retargeted instead of restarted.
        /// </summary>
        public virtual void Tackling(AiAvatar target)
        {
            if (Locked == true)
            {
                return;
            }

            if (CurrentState == null || CurrentState.TypeName.Contains("Tackling") == false)
            {
                Log("Tackling");
                ChangeState(new Tackling(target.AvatarControlled));
            }
            else
            {
                Log("Tackling update");
                // The lookup uses the full type name, as in MarkPlayer.
                Tackling tackling = FindFirstStateOfType(typeof(Tackling).ToString()) as Tackling;
                tackling.Target = target.AvatarControlled;
            }
        }

        /// <summary>
        /// Enters Blocking unless locked or already in a state whose name contains it.
        /// </summary>
        public void Blocking()
        {
            if (Locked == true)
            {
                return;
            }

            if (CurrentState == null || CurrentState.TypeName.Contains("Blocking") == false)
            {
                Log("Blocking");
                ChangeState(new Blocking());
            }
        }

        /// <summary>
        /// Enters Demarking unless locked or already in a state whose name contains it.
        /// </summary>
        public void Demarking()
        {
            if (Locked == true)
            {
                return;
            }

            if (CurrentState == null || CurrentState.TypeName.Contains("Demarking") == false)
            {
                Log("Demarking");
                ChangeState(new Demarking());
            }
        }

        /// <summary>
        /// Target and threat are passed straight to the Unaligning state.
        /// </summary>
        public void Unaligning(Transform target, Vehicle threat)
        {
            if (Locked == true)
            {
                return;
            }

            if (CurrentState == null || CurrentState.TypeName.Contains("Unaligning") == false)
            {
                Log("Unaligning");
                ChangeState(new Unaligning(target, threat));
            }
        }

        /// <summary>
        /// Enters Pushing unless locked or already in a state whose name contains it.
        /// </summary>
        public void Pushing()
        {
            if (Locked == true)
            {
                return;
            }

            if (CurrentState == null || CurrentState.TypeName.Contains("Pushing") == false)
            {
                Log("Pushing");
                ChangeState(new Pushing());
            }
        }

        /// <summary>
        /// Returns the avatar UpdateBlocking recorded, but only once the anticipated-block timer
        /// has passed BlockSenseTime; otherwise null.
        /// </summary>
        public AiAvatar WhoToOverflow()
        {
            if (CouldBeBlocked() == true)
            {
                return OverFlowTarget;
            }

            return null;
        }

        /// <summary>
        /// Convenience overload that drops the center flag.
        /// </summary>
        public AiAvatar WhoToGiveTheBall(EPassType passType)
        {
            bool throwaway;
            return WhoToGiveTheBall(passType, out throwaway);
        }

        /// <summary>
        /// Retreat and ByDefault try a ground pass first and fall back to a center. Decisive,
        /// Tactical and Pressing try a center first and fall back to a pass. isCenter reports which
        /// chooser produced the result, even when that result is null.
        /// </summary>
        public AiAvatar WhoToGiveTheBall(EPassType passType, out bool isCenter)
        {
            AiAvatar chosenAvatar = null;

            switch (passType)
            {
                case EPassType.Retreat:
                case EPassType.ByDefault:
                    chosenAvatar = WhoToPass(passType);
                    if (chosenAvatar == null)
                    {
                        isCenter = true;
                        return WhoToCenter(passType);
                    }
                    isCenter = false;
                    return chosenAvatar;
                case EPassType.Decisive:
                case EPassType.Tactical:
                case EPassType.Pressing:
                    chosenAvatar = WhoToCenter(passType);
                    if (chosenAvatar == null)
                    {
                        isCenter = false;
                        return WhoToPass(passType);
                    }
                    isCenter = true;
                    return chosenAvatar;
            }

            isCenter = false;
            return null;
        }


        /// <summary>
        /// Returns null until CouldPass is true. Each case chooses only among m_PassTargets as
        /// UpdatePassAndCenterTarget left them.
        /// </summary>
        public AiAvatar WhoToPass(EPassType passType)
        {
            if (CouldPass() == false)
            {
                return null;
            }

            switch (passType)
            {
                case EPassType.ByDefault:
                    if (m_PassTargets.Count > 0)
                    {
                        return m_PassTargets[0];
                    }
                    return null;
                case EPassType.Decisive:
                    // Decisive: picks the target with the widest open shot, where width is left
                    // angle minus right angle from ComputeShootDirection. Only targets that can
                    // shoot and have a width above 0 qualify. ComputeShootDirection is random when
                    // an opponent is near the shot line, so repeated calls can choose differently.
                    float bestTargetMargin = 0f;
                    AiAvatar bestTarget = null;
                    foreach (AiAvatar target in m_PassTargets)
                    {
                        if (target.CouldShoot() == false)
                        {
                            continue;
                        }

                        Vector2 direction = target.ComputeShootDirection();
                        float margin = direction.y - direction.x;

                        if (margin > bestTargetMargin)
                        {
                            bestTargetMargin = margin;
                            bestTarget = target;
                        }
                    }
                    return bestTarget;
                case EPassType.Tactical:
                    // Tactical: the starting bound is this avatar's own distance to its home
                    // marker, so only targets nearer that marker than the passer qualify. The
                    // nearest one wins.
                    float nearestHomePosition = (HomePosition - Position).sqrMagnitude;
                    AiAvatar nearestTarget = null;
                    foreach (AiAvatar target in m_PassTargets)
                    {
                        float distanceToHome = (HomePosition - target.Position).sqrMagnitude;

                        if (distanceToHome < nearestHomePosition)
                        {
                            nearestHomePosition = distanceToHome;
                            nearestTarget = target;
                        }
                    }
                    return nearestTarget;
                case EPassType.Pressing:
                    // Pressing: picks the target whose direction best matches the avatar's forward
                    // vector. A dot product of 1 means straight ahead.
                    float bestPressing = -1f;
                    AiAvatar pressingTarget = null;
                    foreach (AiAvatar target in m_PassTargets)
                    {
                        float pressing = Vector3.Dot(UnityEngineExtensions.NormalizedSafe(target.Position - Position), AvatarControlled.Forward);

                        if (pressing > bestPressing)
                        {
                            bestPressing = pressing;
                            pressingTarget = target;
                        }
                    }
                    return pressingTarget;
                case EPassType.Goal:
                    // Goal: only targets within 40% of the field's x size of the goal in x are
                    // considered. Example: a field 50 wide gives a band of 20.
                    float goalMargin = DataTable.Field.FieldSize.x * 0.4f;
                    float bestGoalPassDistance = -1f;
                    AiAvatar bestGoalPassTarget = null;
                    foreach (AiAvatar target in m_PassTargets)
                    {
                        if (Mathf.Abs(target.Position.x - Goal.Position.x) >= goalMargin)
                        {
                            continue;
                        }

                        Vector3 direction = target.Position - Position;
                        float distance = direction.magnitude;
                        direction = UnityEngineExtensions.NormalizedSafe(direction);
                        // The ray starts one unit up and one unit along the pass direction, so it
                        // doesn't begin inside the passer.
                        Ray rayObstacle = new Ray(Vector3.up + Position + direction, direction);
                        // The ray stops two units short of the target and is at least 1 long. A
                        // target at 10 gives 8; one at 2.5 gives 1.
                        float clampedDistance = Mathf.Max(1f, distance - 2f);
                        // Only walls and the goal block this ray; players are ignored here.
                        int layerMask = (int)Layer.ELayers.Wall;
                        layerMask |= (int)Layer.ELayers.Goal;
                        // A target must be farther than c_GoalPassRefDistance (3). An accepted
                        // target stores its clamped ray length, and a later target wins when its
                        // full distance exceeds that stored value.
                        if (Physics.Raycast(rayObstacle, clampedDistance, layerMask) == false
                            && distance > c_GoalPassRefDistance
                            && distance > bestGoalPassDistance)
                        {
                            bestGoalPassDistance = clampedDistance;
                            bestGoalPassTarget = target;
                        }
                    }
                    return bestGoalPassTarget;
                case EPassType.Retreat:
                    // Retreat: the first target in list order with a smaller z than the passer, or
                    // null if there is none.
                    return m_PassTargets.Find(T => T.Position.z < Position.z);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Same policies as WhoToPass, applied to m_CenterTargets and gated by CouldCenter. There
        /// is no Goal case, so Goal returns null.
        /// </summary>
        public AiAvatar WhoToCenter(EPassType passType)
        {
            if (CouldCenter() == false)
            {
                return null;
            }

            switch (passType)
            {
                case EPassType.ByDefault:
                    if (m_CenterTargets.Count > 0)
                    {
                        return m_CenterTargets[0];
                    }
                    return null;
                case EPassType.Decisive:                 
                    float bestTargetMargin = 0f;
                    AiAvatar bestTarget = null;
                    foreach (AiAvatar target in m_CenterTargets)
                    {
                        if (target.CouldShoot() == false)
                        {
                            continue;
                        }

                        Vector2 direction = target.ComputeShootDirection();
                        float margin = direction.y - direction.x; 
                        
                        if (margin > bestTargetMargin)
                        {
                            bestTargetMargin = margin;
                            bestTarget = target;
                        }
                    }
                    return bestTarget;
                case EPassType.Tactical:
                    float nearestHomePosition = (HomePosition - Position).sqrMagnitude;
                    AiAvatar nearestTarget = null;
                    foreach (AiAvatar target in m_CenterTargets)
                    {
                        float distanceToHome = (HomePosition - target.Position).sqrMagnitude;
                        
                        if (distanceToHome < nearestHomePosition)
                        {
                            nearestHomePosition = distanceToHome;
                            nearestTarget = target;
                        }
                    }
                    return nearestTarget;
                case EPassType.Pressing:
                    float bestPressing = -1f;
                    AiAvatar pressingTarget = null;
                    foreach (AiAvatar target in m_CenterTargets)
                    {
                        float pressing = Vector3.Dot(UnityEngineExtensions.NormalizedSafe(target.Position - Position), AvatarControlled.Forward);
                        
                        if (pressing > bestPressing)
                        {
                            bestPressing = pressing;
                            pressingTarget = target;
                        }
                    }
                    return pressingTarget;
                case EPassType.Retreat:
                    return m_CenterTargets.Find(T => T.Position.z < Position.z);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Tackling counts as blocking. Matching uses the cleaned type name.
        /// </summary>
        public bool IsBlocking()
        {
            if (CurrentState != null)
            {
                if (CurrentState.TypeNameClean.Contains("Blocking") == true)
                {
                    return true;
                }

                if (CurrentState.TypeNameClean.Contains("Tackling") == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tackling also counts as pressing.
        /// </summary>
        public bool IsPressingPlayer()
        {
            if (CurrentState != null)
            {
                if (CurrentState.TypeNameClean.Contains("PressPlayer") == true)
                {
                    return true;
                }

                if (CurrentState.TypeNameClean.Contains("Tackling") == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the brain of DataTable.Teams[0] is consulted, so both teams idle together while
        /// that team is in formation, waiting or a phase state.
        /// </summary>
        public bool DoesIdle()
        {
            if (DataTable.Teams[0].AiBrain.CurrentState is MatchToFormation == true)
            {
                return true;
            }

            if (DataTable.Teams[0].AiBrain.CurrentState is Waiting == true)
            {
                return true;
            }

            if (DataTable.Teams[0].AiBrain.CurrentState is PhaseTeamState == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first avatar in table order whose position comes close to the segment from
        /// this avatar to the target. The match needs GetSqrDistance's intercepted flag and a
        /// squared distance under 4 * radius². With a radius of 0.4, anyone within 0.8 units, or
        /// two radii, counts. The first match is returned, not the nearest.
        /// </summary>
        public IAvatar HaveNothingBetweenMeAnd(Vector3 target)
        {
            bool intercepted = false;           
            float distance = 0f;
            Vector3 intersect = Vector3.zero;

            if(IsGoal == true)
            {                
                // Goalkeeper branch: scans every avatar except itself, teammates included.
                for (int i = (int)EAvatar.GKEnnemy; i < DataTable.Avatars.Length; i++)
                {
                    if (DataTable.Avatars[i] == AvatarControlled)
                    {
                        continue;
                    }

                    float dist2 = JalbeVio.Matht.GetSqrDistance(AvatarControlled.Position, target, DataTable.Avatars[i].Position, out intercepted, out distance, out intersect);
                    // The threshold is the squared form of twice this avatar's vehicle radius.
                    if (intercepted == true && dist2 < AvatarControlled.Vehicle.Radius * AvatarControlled.Vehicle.Radius * 4f)
                    {
                        return DataTable.Avatars[i];
                    }
                }
            }
            else
            {
                for (int i = (int)EAvatar.GKFriend; i < DataTable.Avatars.Length; i++)
                {
                    // Field-player branch: every avatar of its own team is skipped, its own
                    // goalkeeper included.
                    if (DataTable.Avatars[i].Team == Team)
                    {
                        continue;
                    }

                    float dist2 = JalbeVio.Matht.GetSqrDistance(AvatarControlled.Position, target, DataTable.Avatars[i].Position, out intercepted, out distance, out intersect);
                    if (intercepted == true && dist2 < AvatarControlled.Vehicle.Radius * AvatarControlled.Vehicle.Radius * 4f)
                    {
                        return DataTable.Avatars[i];
                    }
                }
            }
            
        
            return null;
        }

        /// <summary>
        /// A blocking goalkeeper is ignored: the result is null when the shot line is clear or only
        /// a keeper is in it. Otherwise it is the field player in the way.
        /// </summary>
        public IAvatar CanShootToGoal()
        {
            IAvatar avatar = HaveNothingBetweenMeAnd(Goal.Position);

            if (avatar == null || avatar.AiBrain.IsGoal == true)
            {
                return null;
            }

            return avatar;
        }

        /// <summary>
        /// Returns the first avatar on the line to the other avatar, with the same rules as
        /// HaveNothingBetweenMeAnd; null means the line is clear.
        /// </summary>
        public IAvatar CanShareBallWith(IAvatar avatar)
        {
            return HaveNothingBetweenMeAnd(avatar.Position);
        }

        /// <summary>
        /// Goalkeepers never pass here. Each current opponent position is tested against the
        /// segment from passer to target with the SqrPassMargin test, and the target must stay on
        /// the field.
        /// </summary>
        public bool CanPassTo(AiAvatar otherAvatar)
        {
            if(IsGoal == true)
            {
                return false;
            }

            for (int i = 0; i < OpponentTeam.Avatars.Length; i++)
            {                
                if (IsPassPossibleBetWeen(AvatarControlled.Position, otherAvatar.Position, OpponentTeam.Avatars[i].Position) == false)
                {
                    return false;
                }

                if (Field.IsOutOfField(otherAvatar.Position) == true)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The same test on predicted positions: this avatar's, the target's and each opponent's
        /// SenseFuturePosition, with opponents taken from the opposing AI team's list.
        /// </summary>
        public bool WillBeThePassPossibleBetween(AiAvatar otherAvatar)
        {
            if (IsGoal == true)
            {
                return false;
            }

            for (int i = 0; i < OpponentTeam.AiBrain.AvatarsAi.Count; i++)
            {
                if (IsPassPossibleBetWeen(SenseFuturePosition, otherAvatar.SenseFuturePosition, OpponentTeam.AiBrain.AvatarsAi[i].SenseFuturePosition) == false)
                {
                    return false;
                }

                if (Field.IsOutOfField(otherAvatar.SenseFuturePosition) == true)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// An obstacle blocks only when GetSqrDistance sets its intersection flag and its squared
        /// distance to the segment is under SqrPassMargin. Example: with a margin of 1, an opponent
        /// 0.8 from the line blocks and one at 1.2 doesn't.
        /// </summary>
        public bool IsPassPossibleBetWeen(Vector3 positionA, Vector3 positionB, Vector3 possibleObstacle)
        {
            bool intersection = false;
            float dist = 0f;
            Vector3 intersect = Vector3.zero;
            float dist2 = JalbeVio.Matht.GetSqrDistance(positionA, positionB, possibleObstacle, out intersection, out dist, out intersect);

            if (intersection == true && dist2 < GetConstant("SqrPassMargin"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns (right, left) angles in degrees relative to the line to the goal; left minus
        /// right is the open width. The angle is measured against the first avatar of the opposing
        /// team's list.
        /// </summary>
        public Vector2 ComputeShootDirection()
        {
            Vector3 left;
            Vector3 right;
            Vector3 middle;
            float middleModulate;

            float coneAngle = AvatarControlled.ComputeShootCone(out left, out right, out middle, out middleModulate);

            Vector3 forward = AvatarControlled.AiBrain.Goal.Position - AvatarControlled.Position;
            forward.y = 0f;
            Vector3 enemySmasher = AvatarControlled.Team.OpponentTeam.Avatars[0].Position - AvatarControlled.Position;
            enemySmasher.y = 0f;

            // Unsigned angle between the goal direction and the direction to that avatar, from the
            // acos of the normalized dot product.
            float enemySmasherAngle = (Mathf.Acos(Vector3.Dot(UnityEngineExtensions.NormalizedSafe(forward), UnityEngineExtensions.NormalizedSafe(enemySmasher))) * Mathf.Rad2Deg);
            // The sign of the cross product's y says which side of the goal line the avatar is on.
            float side = Vector3.Cross(UnityEngineExtensions.NormalizedSafe(forward), UnityEngineExtensions.NormalizedSafe(enemySmasher)).y;
            // Reduces side to +1 or -1. When the avatar lies exactly on the goal line, this is
            // 0/0, which gives NaN; NaN < 0 is false, so the second branch below runs.
            side /= Mathf.Abs(side);

            // An avatar within a quarter of the cone counts as central and triggers the random
            // choice.
            float halfConeAngle = coneAngle * 0.25f;

            float coneRightAngle = 0f;
            float coneLeftAngle = 0f;

            if (side < 0f)
            {
                if(enemySmasherAngle <= halfConeAngle)
                {
                    // Random.Range over 0 to 2 with a split at 1 picks each half roughly equally.
                    float dice = UnityEngine.Random.Range(0f, 2f);

                    if (dice <= 1f)
                    {
                        coneRightAngle = 0f;
                        coneLeftAngle = coneAngle * 0.5f;
                    }
                    else
                    {
                        coneRightAngle = -coneAngle * 0.5f;
                        coneLeftAngle = -enemySmasherAngle;
                    }
                }
                else
                {
                    // Example with side < 0 and the avatar outside the central zone: a cone of 40
                    // and an angle of 30 give (-30, 20), a width of 50.
                    coneRightAngle = -enemySmasherAngle;
                    coneLeftAngle = coneAngle * 0.5f;
                }
            }
            else
            {
                if (enemySmasherAngle <= halfConeAngle)
                {
                    float dice = UnityEngine.Random.Range(0f, 2f);

                    if (dice <= 1f)
                    {
                        coneRightAngle = -coneAngle * 0.5f;
                        coneLeftAngle = 0f;
                    }
                    else
                    {
                        // Example with side > 0 and a central avatar: a cone of 40 and an angle of
                        // 5 give (-20, 0) for a low roll or (5, 20) for a high one.
                        coneRightAngle = enemySmasherAngle;
                        coneLeftAngle = coneAngle * 0.5f;
                    }
                }
                else
                {
                    // Example with side > 0 and the avatar outside the central zone: a cone of 40
                    // and an angle of 30 give (-20, 30), a width of 50.
                    coneRightAngle = -coneAngle * 0.5f;
                    coneLeftAngle = enemySmasherAngle;
                }
            }

            return new Vector2(coneRightAngle, coneLeftAngle);         
        }

        /// <summary>
        /// Disables only an unlocked brain and reports whether it did so.
        /// </summary>
        public bool TryDisable()
        {
            if(Locked == false)
            {
                Enable = false;
                return true;
            }

            return false;
        }

        public float GetConstant(string key)
        {
            if (m_Constants.ContainsKey(key))
            {
                return m_Constants[key];
            }

            Logger.LogRed("Error", "MissingAI Tweak Value : " + key);

            return 0f;
        }

        /// <summary>
        /// Stores baseValue * (1 + modulate * level), adding or overwriting the key.
        /// </summary>
        public void SetConstant(string key, float baseValue, float modulate, float level)
        {
            if (m_Constants.ContainsKey(key))
            {
                m_Constants[key] = baseValue * (1f + modulate * level);
            }
            else
            {
                m_Constants.Add(key, baseValue * (1f + modulate * level));
            }
        }

        /// <summary>
        /// Stores the value as is, adding or overwriting the key.
        /// </summary>
        public void SetConstant(string key, float value)
        {
            if (m_Constants.ContainsKey(key))
            {
                m_Constants[key] = value;
            }
            else
            {
                m_Constants.Add(key, value);
            }
        }

        /// <summary>
        /// Ball holders log under a separate channel. Nothing is logged for an avatar without a
        /// team.
        /// </summary>
        public void Log(string outMessage)
        {
            if(AvatarControlled.Team != null)
            {
                if (AvatarControlled.HasTheBall() == true)
                {
                    Logger.Log("BallHolder", AvatarControlled.Team.TeamIdentifier + " " + AvatarControlled.Name + " " + outMessage);
                }
                else
                {
                    Logger.Log("AiAvatar", AvatarControlled.Team.TeamName + " " + AvatarControlled.AvatarName + " " + m_AvatarControlled.Post.ToString() + " : " + outMessage);
                }
            }            
        }

        /// <summary>
        /// Writes the team, name, post and every state's type name as warnings.
        /// </summary>
        public void Dump()
        {
            if (AvatarControlled.Team != null && States != null)
            {
                Logger.LogYellow("WarnAI", AvatarControlled.Team.TeamName + " " + AvatarControlled.AvatarName + " " + m_AvatarControlled.Post.ToString());
                foreach (AvatarState state in States)
                {
                    Logger.LogYellow("WarnAI", state.TypeNameClean);
                }
            }
        }

        /// <summary>
        /// Obstacle avoidance is not touched, and containment is switched on. Replacment false
        /// stops the home-position seek, and the vehicle stops turning to look.
        /// </summary>
        public void SteersOff()
        {
            m_DirectionSteer.Active = false;
            Replacment = false;
            m_SeekSteer.Active = false;
            m_FleeSteer.Active = false;
            m_ArrivalSteer.Active = false;
            m_PursuitSteer.Active = false;
            m_EvasionSteer.Active = false;
            m_AvoidanceSteer.Active = false;
            m_UnalignmentSteer.Active = false;
            Containment = true;

            AvatarControlled.Vehicle.LookEnabled = false;
        }

        /// <summary>
        /// Converts the enum to its string key for the string-based clock lookup.
        /// </summary>
        public bool GetClock(EClockName key)
        {
            return GetClock(key.ToString());
        }

        /// <summary>
        /// Converts the enum to its string key before resetting the clock.
        /// </summary>
        public void ResetClock(EClockName key)
        {
            ResetClock(key.ToString());
        }

        /// <summary>
        /// Jumps the marker straight to its target. The SmoothDamp velocity is kept.
        /// </summary>
        public void SetInstantHomePosition()
        {
            m_HomePosition.position = m_TargetHomePosition;
        }

        /// <summary>
        /// Order matters. Target lists are rebuilt first because centering and passing read their
        /// counts. Clearing follows shoot, pass and center because it reads their timers.
        /// Predictions come last, so SenseFuturePosition values used earlier in a call come from
        /// the previous call, and clearing sees the marked timer from the previous call as well.
        /// </summary>
        public void UpdateAvatarsinformations(float deltaTime)
        {
            UpdatePassAndCenterTarget();

            UpdateCentering(deltaTime);
            UpdatePassing(deltaTime);
            UpdateShooting(deltaTime);
            UpdateClearing(deltaTime);

            UpdateBlocking(deltaTime);
            UpdateIntercepted(deltaTime);
            UpdateTackled(deltaTime);
            UpdateMarking(deltaTime);
            UpdatePredictions(deltaTime);
        }
       
        /// <summary>
        /// Field players only. It is true when the team's skill is enabled, this brain holds the
        /// ball, and the action matches the skill: dribble, shoot or pass depending on the team.
        /// Teams not listed fall through to false.
        /// </summary>
        public bool IsMySpecialSkill(MelvoNia.Constants.Game.EAction action)
        {
            if (IsGoal == true)
            {
                return false;
            }

            if (Team.IsSpecialSkillEnabled() == true && AiBallHolder == this)
            {
                switch (AvatarControlled.SpecialSkillAvailable())
                {
                    case MelvoNia.Constants.Game.ETeam.IntentionalFoolers:
                    case MelvoNia.Constants.Game.ETeam.PinkGang:
                    case MelvoNia.Constants.Game.ETeam.Granates: return action == MelvoNia.Constants.Game.EAction.Dribble;
                    case MelvoNia.Constants.Game.ETeam.Stripped:
                    case MelvoNia.Constants.Game.ETeam.RollingPlayers:
                    case MelvoNia.Constants.Game.ETeam.Tanneds: return action == MelvoNia.Constants.Game.EAction.Shoot;
                    case MelvoNia.Constants.Game.ETeam.Unibrownies: return action == MelvoNia.Constants.Game.EAction.Pass;
                    case MelvoNia.Constants.Game.ETeam.Ultimate:
                    case MelvoNia.Constants.Game.ETeam.Count:
                    case MelvoNia.Constants.Game.ETeam.Common:
                    case MelvoNia.Constants.Game.ETeam.Unibrownies_Test: Logger.LogYellow("Error", "It seems there is a problem with special skill : " + AvatarControlled.SpecialSkillAvailable().ToString()); return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Resets the Sprint clock and sets speed factor 1.5, above Run's 1.
        /// </summary>
        public void Sprint()
        {
            ResetClock(EClockName.Sprint.ToString());

            Log("Sprint");

            AvatarControlled.Vehicle.SetSpeed(1.5f);
        }

        public void DontMove()
        {
            AvatarControlled.Vehicle.SetSpeed(0f);
        }

        public void JustTurnYourself()
        {
            AvatarControlled.Vehicle.SetSpeed(0.05f);
        }

        /// <summary>
        /// With atLeast, the value becomes a minimum speed instead of the speed; the same holds for
        /// the Walk, Trots and Run overloads.
        /// </summary>
        public void JustTurnYourself(bool atLeast)
        {
            if (atLeast == true)
            {
                AvatarControlled.Vehicle.SetMinSpeed(0.05f);
            }
            else
            {
                AvatarControlled.Vehicle.SetSpeed(0.05f);
            }
        }

        /// <summary>
        /// Speed comes from the WalkSpeed constant, which is 0 if the key is missing.
        /// </summary>
        public void Walk()
        {
            AvatarControlled.Vehicle.SetSpeed(GetConstant("WalkSpeed"));
        }

        public void Walk(bool atLeast)
        {
            if (atLeast == true)
            {
                AvatarControlled.Vehicle.SetMinSpeed(GetConstant("WalkSpeed"));
            }
            else
            {
                AvatarControlled.Vehicle.SetSpeed(GetConstant("WalkSpeed"));
            }
        }

        public void Trots()
        {
            AvatarControlled.Vehicle.SetSpeed(GetConstant("TrotsSpeed"));
        }

        public void Trots(bool atLeast)
        {
            if (atLeast == true)
            {
                AvatarControlled.Vehicle.SetMinSpeed(GetConstant("TrotsSpeed"));
            }
            else
            {
                AvatarControlled.Vehicle.SetSpeed(GetConstant("TrotsSpeed"));
            }
        }

        public void Run()
        {
            AvatarControlled.Vehicle.SetSpeed(1f);
        }

        public void Run(bool atLeast)
        {
            if (atLeast == true)
            {
                AvatarControlled.Vehicle.SetMinSpeed(1f);
            }
            else
            {
                AvatarControlled.Vehicle.SetSpeed(1f);
            }
        }

        /// <summary>
        /// Resets the Dribble clock before handing the direction to the avatar.
        /// </summary>
        public void Dribble(Vector3 direction)
        {
            ResetClock(EClockName.Dribble);

            Log("Dribble");

            AvatarControlled.Dribble(direction);
        }

        /// <summary>
        /// Picks a random aim offset inside the shot cone and a jittered power, and passes both to
        /// the avatar. It returns the offset.
        /// </summary>
        public float PrepareShoot()
        {
            Log("PrepareShoot");

            Vector3 left;
            Vector3 right;
            Vector3 middle;
            float middleModulate;

            float coneAngle = AvatarControlled.ComputeShootCone(out left, out right, out middle, out middleModulate);

            // The aim spread narrows with difficulty. A cone of 30 gives ±15 at Difficulty 0 and
            // ±10 at Difficulty 1.
            float modulated = UnityEngine.Random.Range(-coneAngle / (2f + GetConstant("Difficulty")), coneAngle / (2f + GetConstant("Difficulty")));

            // Power scales with distance: 20 units on a field 40 wide gives 1.0. It is jittered by
            // ±0.25 and clamped to 0..1, so the example ends between 0.75 and 1.
            float puissance = (Goal.Position - Position).magnitude * 2f / Field.FieldSize.x;
            puissance = UnityEngine.Random.Range(puissance - 0.25f, puissance + 0.25f);
            puissance = Mathf.Clamp01(puissance);

            AvatarControlled.PrepareShoot(modulated, puissance);

            return modulated;
        }

        /// <summary>
        /// Resets the Shoot clock before the avatar shoots.
        /// </summary>
        public void Shoot()
        {
            ResetClock(EClockName.Shoot.ToString());       

            Log("Shoot");

            AvatarControlled.Shoot();
        }

        public void Tackle(Vector3 direction)
        {
            ResetClock(EClockName.Tackle.ToString());

            Log("Tackle");

            // The direction is flattened to the ground plane and normalized before the avatar
            // tackles.
            direction.y = 0f;
            direction = UnityEngineExtensions.NormalizedSafe(direction);

            AvatarControlled.Tackle(direction);
        }

        /// <summary>
        /// Pass power is the distance to the target times two over the field's x size. Example: 15
        /// units on a field 60 wide gives 0.5.
        /// </summary>
        public virtual void PreparePass(AiAvatar target, bool isCenter)
        {
            float power = (target.Position - Position).magnitude * 2f / Field.FieldSize.x;

            // Outside a team phase the power is jittered by ±0.1 and clamped to 0..1; during a
            // phase it stays exact.
            if(AiTeam.IsInPhase() == false)
            {
                power = UnityEngine.Random.Range(power - 0.1f, power + 0.1f);
                power = Mathf.Clamp(power, 0f, 1f);
            }

            AvatarControlled.PreparePass(target.AvatarControlled, power, isCenter);
        }       

        public void Pass()
        {
            ResetClock(EClockName.Pass.ToString());

            Log("Pass");

            AvatarControlled.Pass();
        }

        /// <summary>
        /// A clearance has no receiver, a fixed power of 0.9 and the center flag set.
        /// </summary>
        public void PrepareClear()
        {
            AvatarControlled.PreparePass(null, 0.9f, true);
        }

        /// <summary>
        /// Clear resets its own clock and then sends the ball through the avatar's Pass.
        /// </summary>
        public void Clear()
        {
            ResetClock(EClockName.Clear.ToString());

            Log("Clear");

            AvatarControlled.Pass();
        }

        public void MarkFoul()
        {
            AvatarControlled.MarkTheFoul();
        }

        /// <summary>
        /// Seconds this brain has been DataTable's AiBallHolder without a break; UpdatePredictions
        /// counts it.
        /// </summary>
        public float TimeSinceHasTheBall()
        {
            return m_BallHolderTime;
        }

        // Sens
        public bool CouldCenter()
        {
            // Uses the same SenseTime threshold for anticipation as every other timer except
            // blocked, tackled and will-be-marked.
            return m_CenterTime > GetConstant("SenseTime");
        }

        public bool IsCentering()
        {
            return m_CenterTime < -GetConstant("SenseTime");
        }

        public bool CouldPass()
        {
            return m_PassTime > GetConstant("SenseTime");
        }

        public bool IsPassing()
        {
            return m_PassTime < -GetConstant("SenseTime");
        }        

        public bool CouldShoot()
        {
            bool shootAvailable = true;

            // Besides the timer, the team's ShootAvailable flag must be true.
            return m_ShootTime > GetConstant("SenseTime") && Team.ShootAvailable == shootAvailable;
        }

        public bool IsShooting()
        {
            return m_ShootTime < -GetConstant("SenseTime");
        }

        public bool CouldClear()
        {
            return m_ClearTime > GetConstant("SenseTime");
        }

        public bool IsClearing()
        {
            return m_ClearTime < -GetConstant("SenseTime");
        }

        public bool CouldBeBlocked()
        {
            // Anticipation uses BlockSenseTime while IsBlocked uses SenseTime, so the two tests
            // can have different thresholds.
            return m_BlockedTime > GetConstant("BlockSenseTime");
        }

        public bool IsBlocked()
        {
            return m_BlockedTime < -GetConstant("SenseTime");
        }      

        public bool CouldBeIntercepted()
        {
            return m_InterceptedTime > GetConstant("SenseTime");
        }

        public bool IsIntercepted()
        {
            return m_InterceptedTime < -GetConstant("SenseTime");
        }

        public bool CouldBeTackled()
        {
            // Both tackle tests use TackleSenseTime.
            return m_TackledTime > GetConstant("TackleSenseTime");
        }

        public bool IsTackled()
        {
            return m_TackledTime < -GetConstant("TackleSenseTime");
        }

        public bool WillBeDemarked()
        {
            return m_DemarkedTime > GetConstant("SenseTime");
        }

        public bool IsDemarked()
        {
            return m_DemarkedTime < -GetConstant("SenseTime");
        }

        public bool WillBeMarked()
        {
            // Anticipation uses WillMarkedSenseTime; IsMarked uses SenseTime.
            return m_MarkedTime > GetConstant("WillMarkedSenseTime");
        }

        public bool IsMarked()
        {
            return m_MarkedTime < -GetConstant("SenseTime");
        }

        public bool IsInIdle()
        {
            // The idle timer only counts up, so this is its sole test.
            return m_IdleTime > GetConstant("SenseTime");
        }

        /// <summary>
        /// A duplicate add is ignored, so each avatar appears at most once in each list.
        /// </summary>
        private void AddAvatarToTargetList(AiAvatar avatar, bool inCenterList)
        {
            if (inCenterList == true)
            {
                if (m_CenterTargets.Contains(avatar) == false)
                {
                    m_CenterTargets.Add(avatar);
                }
            }
            else
            {
                if(m_PassTargets.Contains(avatar) == false)
                {
                    m_PassTargets.Add(avatar);
                }
            }
        }

        /// <summary>
        /// Removing an absent avatar has no effect.
        /// </summary>
        private void RemoveAvatarToTargetList(AiAvatar avatar, bool inCenterList)
        {
            if (inCenterList == true)
            {
                m_CenterTargets.Remove(avatar);
            }
            else
            {
                m_PassTargets.Remove(avatar);
            }
        }

        /// <summary>
        /// Rebuilds pass and center eligibility for each teammate from its mark timers, the
        /// distance between the two and whether the line is open. Currently free teammates are
        /// judged on present positions, and soon-free ones on predicted positions. Distances are
        /// squared and compared with PassMinDistance, CenterMinDistance and PassMaxDistance as
        /// stored.
        /// </summary>
        private void UpdatePassAndCenterTarget()
        {
            float sqrDistance;
            float futureSqrDistance;

            foreach(AiAvatar aiAvatar in AiTeam.AvatarsAi)
            {
                // Skips this brain by reference and by avatar name.
                if(aiAvatar.Equals(this) == true || AvatarControlled.Name == aiAvatar.AvatarControlled.Name)
                {
                    continue;
                }

                // Stunned or vanished teammates leave both lists.
                if (aiAvatar.AvatarControlled.IsStunned() == true || aiAvatar.AvatarControlled.IsVanished() == true)
                {
                    RemoveAvatarToTargetList(aiAvatar, aiAvatar.SenseIsCenter);                    
                    RemoveAvatarToTargetList(aiAvatar, !aiAvatar.SenseIsCenter);
                    continue;
                }

                // Drops the teammate from the list opposite its sense zone; center-zone teammates
                // leave the pass list here. The branches below can add it back to either list.
                RemoveAvatarToTargetList(aiAvatar, !aiAvatar.SenseIsCenter);

                // The present distance feeds the demarked branch, and the predicted distance feeds
                // the will-be-demarked and marked branches.
                sqrDistance = (aiAvatar.Position - Position).sqrMagnitude;
                futureSqrDistance = (aiAvatar.SenseFuturePosition - m_SenseFuturePosition).sqrMagnitude;

                // Currently free and not about to be marked, with an open lane now: center-zone
                // teammates split by distance, others must fall in the pass band. If no rule adds
                // it, it is removed from its zone's list.
                if(aiAvatar.IsDemarked() == true)
                {
                    if (aiAvatar.WillBeMarked() == false)
                    {
                        if (CanPassTo(aiAvatar) == true)
                        {
                            // Example with PassMinDistance 4, CenterMinDistance 100 and
                            // PassMaxDistance 400: a center-zone teammate at squared distance 225
                            // goes to the center list, and one at 64 goes to the pass list.
                            if (aiAvatar.SenseIsCenter == true)
                            {
                                if (sqrDistance < GetConstant("PassMaxDistance"))
                                {
                                    if (sqrDistance > GetConstant("CenterMinDistance"))
                                    {
                                        AddAvatarToTargetList(aiAvatar, true);
                                        continue;
                                    }
                                    else if (sqrDistance > GetConstant("PassMinDistance"))
                                    {
                                        AddAvatarToTargetList(aiAvatar, false);
                                        continue;
                                    }
                                }
                            }
                            else if (sqrDistance.IsBetween(GetConstant("PassMinDistance"), GetConstant("PassMaxDistance")))
                            {
                                // SenseIsCenter is false in this branch, so the add always targets
                                // the pass list.
                                AddAvatarToTargetList(aiAvatar, aiAvatar.SenseIsCenter);
                                continue;
                            }
                        }
                    }

                    // Reached when any test above fails, which removes the teammate from its
                    // zone's list.
                    RemoveAvatarToTargetList(aiAvatar, aiAvatar.SenseIsCenter);
                }
                else if (aiAvatar.WillBeDemarked() == true)
                {
                    // About to become free: the same distance rules applied to predicted
                    // positions. This branch only adds and never removes.
                    if (WillBeThePassPossibleBetween(aiAvatar) == true)
                    {
                        if(aiAvatar.SenseIsCenter == true)
                        {
                            if (futureSqrDistance < GetConstant("PassMaxDistance"))
                            {
                                if (futureSqrDistance > GetConstant("CenterMinDistance"))
                                {
                                    AddAvatarToTargetList(aiAvatar, true);
                                }
                                else if (futureSqrDistance > GetConstant("PassMinDistance"))
                                {
                                    AddAvatarToTargetList(aiAvatar, false);
                                }
                            }
                        }
                        else if (futureSqrDistance.IsBetween(GetConstant("PassMinDistance"), GetConstant("PassMaxDistance")))
                        {
                            AddAvatarToTargetList(aiAvatar, aiAvatar.SenseIsCenter);
                        }
                    }
                }
                else if(aiAvatar.IsMarked() == true)
                {
                    // Currently marked: removed from its zone's list unless it will soon be free,
                    // its predicted distance is in the pass band and the future lane is open. A
                    // teammate in none of the three mark states keeps its list membership.
                    if (aiAvatar.WillBeDemarked() == false)
                    {
                        RemoveAvatarToTargetList(aiAvatar, aiAvatar.SenseIsCenter);
                    }
                    else if (futureSqrDistance.IsBetween(GetConstant("PassMinDistance"), GetConstant("PassMaxDistance")) == false)
                    {
                        RemoveAvatarToTargetList(aiAvatar, aiAvatar.SenseIsCenter);
                    }
                    else if (WillBeThePassPossibleBetween(aiAvatar) == false)
                    {
                        RemoveAvatarToTargetList(aiAvatar, aiAvatar.SenseIsCenter);
                    }
                }
            }
        }

        /// <summary>
        /// Centering is reset when the avatar lacks the ball or already stands in the center
        /// receive zone. It counts down while centering and counts up only while center targets
        /// exist.
        /// </summary>
        private void UpdateCentering(float time)
        {
            if (AvatarControlled.HasTheBall() == false)
            {
                m_CenterTime = 0f;
            }
            else if (Goal.IsInCenterReceiveZone(Position) == true)
            {
                    m_CenterTime = 0f;
            }
            else if (AvatarControlled.IsCentering() == true)
            {
                // Min(t - dt, 0) jumps straight to zero or below as soon as centering starts,
                // whatever positive value was built up.
                m_CenterTime = Mathf.Min(m_CenterTime - time, 0f);
            }
            else if (m_CenterTargets.Count == 0)
            {
                m_CenterTime = 0f;
            }
            else
            {
                m_CenterTime = Mathf.Max(0f,m_CenterTime + time);
            }              
        }

        /// <summary>
        /// Same scheme as centering, using the pass targets and the avatar's passing state.
        /// </summary>
        private void UpdatePassing(float time)
        {
            if (AvatarControlled.HasTheBall() == false)
            {
                m_PassTime = 0f;
            }
            else if (AvatarControlled.IsPassing() == true)
            {
                m_PassTime = Mathf.Min(m_PassTime - time, 0f);
            }
            else if (m_PassTargets.Count == 0)
            {
                m_PassTime = 0f;
            }
            else
            {
                m_PassTime = Mathf.Max(0f, m_PassTime + time);
            }           
        }

        /// <summary>
        /// Runs whether or not the avatar has the ball. The open-shot width is recomputed each call
        /// with ComputeShootDirection's random choice, so near a central opponent the timer can
        /// reset from one step to the next.
        /// </summary>
        private void UpdateShooting(float time)
        {
            if ((AiTeam.CurrentPhase == Game.EGamePhase.KickOff || AiTeam.CurrentPhase == Game.EGamePhase.KickOffVersus))
            {
                m_ShootTime = 0f;
            }

            if (AvatarControlled.IsShooting() == true)
            {
                m_ShootTime = Mathf.Min(m_ShootTime - time, 0f);
            }
            else if (Position.z <= -Field.FieldSize.y * 0.25f)
            {
                // Reset in the back quarter of the field: z at or below minus a quarter of the
                // field's y size. A 60-long field puts that limit at z = -15.
                m_ShootTime = 0f;
            }
            else
            {
                Vector2 shootDirection = ComputeShootDirection();

                // The shot must be wider than ShootConeMin degrees to build up.
                if (shootDirection.y - shootDirection.x <= GetConstant("ShootConeMin"))
                {
                    m_ShootTime = 0f;
                }
                else
                {
                    m_ShootTime = Mathf.Max(0f, m_ShootTime + time);
                }
            }            
        }

        /// <summary>
        /// Clearing builds only while the marked timer is positive and the shoot, pass and center
        /// timers sum to zero. It also needs the ball and no clearance in progress.
        /// </summary>
        private void UpdateClearing(float time)
        {
            if(AvatarControlled.HasTheBall() == false)
            {
                m_ClearTime = 0f;
            }
            else if(AvatarControlled.IsClearing() == true)
            {
                m_ClearTime = Mathf.Min(m_ClearTime - time, 0f);
            }
            else if (m_MarkedTime <= 0f || m_ShootTime + m_PassTime + m_CenterTime != 0f)
            {
                m_ClearTime = 0f;
            }
            else
            {
                m_ClearTime = Mathf.Max(0f, m_ClearTime + time);
            }           
        }

        /// <summary>
        /// The first enemy in ascending key order that matches sets the result. An enemy inside
        /// marking distance and ahead means blocked now, and the timer counts down. A predicted
        /// meeting roughly along the predicted path means a block is coming, and it counts up.
        /// </summary>
        private void UpdateBlocking(float time)
        {
            if (AvatarControlled.HasTheBall() == false)
            {
                m_OverFlowTarget = null;
                m_BlockedTime = 0f;
            }
            else if (Mathf.Abs(Goal.Position.x - Position.x) <= GetConstant("OverFlowSafeDist"))
            {
                // Near the goal in x (within OverFlowSafeDist) blocking is ignored and the target
                // cleared.
                m_OverFlowTarget = null;
                m_BlockedTime = 0f;
            }
            else
            {
                float sqrDistanceToFutureEnnemyPosition;
                foreach (KeyValuePair<int, AiAvatar> pair in ClosestEnnemies)
                {
                    // The key is compared with SqrMarkingDistance, a squared distance.
                    if (pair.Key < GetConstant("SqrMarkingDistance"))
                    {
                        if (AvatarControlled.Vehicle.isAhead(pair.Value.Position) == true)
                        {
                            m_OverFlowTarget = pair.Value;
                            m_BlockedTime = Mathf.Min(m_BlockedTime - time, 0f);
                            return;
                        }
                    }

                    sqrDistanceToFutureEnnemyPosition = (pair.Value.SenseFuturePosition - m_SenseFuturePosition).sqrMagnitude;

                    if (sqrDistanceToFutureEnnemyPosition < GetConstant("SqrMarkingDistance"))
                    {
                        // 0.707 is about cos 45°: the enemy's predicted spot must lie within
                        // roughly 45 degrees of this avatar's predicted direction of travel.
                        if (Vector3.Dot(UnityEngineExtensions.NormalizedSafe(m_SenseFuturePosition - AvatarControlled.Position), UnityEngineExtensions.NormalizedSafe(pair.Value.SenseFuturePosition - m_SenseFuturePosition)) > 0.707f)
                        {
                            m_OverFlowTarget = pair.Value;
                            m_BlockedTime = Mathf.Max(0f, m_BlockedTime + time);
                            return;
                        }
                    }                   
                }

                m_OverFlowTarget = null;
                m_BlockedTime = 0f;
            }
        }

        /// <summary>
        /// The interception timer uses a freshly predicted position for this avatar and the stored
        /// predictions for enemies. An enemy is only a threat at a larger z than this avatar.
        /// </summary>
        private void UpdateIntercepted(float time)
        {
            Vector3 selfFuturePosition = AvatarControlled.Vehicle.PredictFuturePosition(GetConstant("SensePredictionTime"));

            if (AvatarControlled.HasTheBall() == false)
            {
                m_InterceptedTime = 0f;
            }
            else
            {
                foreach (KeyValuePair<int, AiAvatar> pair in ClosestEnnemies)
                {

                    if (pair.Key < GetConstant("SqrInterceptionDistance"))
                    {
                        // An enemy already within interception distance and at a larger z marks
                        // the ball as being intercepted now.
                        if (pair.Value.Position.z > Position.z)
                        {
                            m_InterceptedTime = Mathf.Min(m_InterceptedTime - time, 0f);
                            return;
                        }
                    }

                    Vector3 ennemyFuturePosition = pair.Value.SenseFuturePosition;
                    float sqrDistance = (selfFuturePosition - ennemyFuturePosition).sqrMagnitude;

                    if (sqrDistance < GetConstant("SqrInterceptionDistance"))
                    {
                        // Example: predicted self z of 10 and predicted enemy z of 12 within the
                        // distance make the timer count up.
                        if (ennemyFuturePosition.z > selfFuturePosition.z)
                        {
                            m_InterceptedTime = Mathf.Max(0f, m_InterceptedTime + time);
                            return;
                        }
                    }                    
                }

                m_InterceptedTime = 0f;
            }
        }

        /// <summary>
        /// Only enemies for which this avatar is ahead count. One already tackling counts down; one
        /// within StartTacklingDist counts up. The first match also becomes Tackler.
        /// </summary>
        private void UpdateTackled(float time)
        {
            if(AvatarControlled.HasTheBall() == false)
            {
                m_TackledTime = 0f;
            }
            else
            {
                foreach (KeyValuePair<int, AiAvatar> pair in ClosestEnnemies)
                {
                    if (pair.Value.AvatarControlled.Vehicle.isAhead(Position) == true)
                    {
                        if (pair.Value.AvatarControlled.IsTackling() == true)
                        {
                            m_TackledTime = Mathf.Min(m_TackledTime - time, 0f);
                            m_Tackler = pair.Value;
                            return;
                        }
                        else if (pair.Key < GetConstant("StartTacklingDist"))
                        {
                            m_TackledTime = Mathf.Max(0f, m_TackledTime + time);
                            m_Tackler = pair.Value;
                            return;
                        }                       
                    }                    
                }

                m_TackledTime = 0f;
            }
        }

        /// <summary>
        /// Without enemies the timers keep their values. Otherwise marked and demarked are mirror
        /// images: far from the closest enemy means free now, and close means marked now. The
        /// predicted distance drives the opposite timer, which anticipates the change.
        /// </summary>
        private void UpdateMarking(float time)
        {
            if (ClosestEnnemies == null || ClosestEnnemies.Count == 0)
            {
                return;
            }

            // The smallest key, which is the closest enemy's, as a float.
            float disToEnnemyPos = ClosestEnnemies.Keys[0];
            float sqrDistToFutureEnnemyPosition = (AvatarControlled.Vehicle.PredictFuturePosition(GetConstant("SensePredictionTime")) - ClosestEnnemy.AvatarControlled.Vehicle.PredictFuturePosition(GetConstant("SensePredictionTime"))).sqrMagnitude;

            // Free now: demarked counts down. Marked counts up only if the predicted positions
            // will be inside marking distance.
            if (disToEnnemyPos > GetConstant("SqrMarkingDistance"))
            {
                m_DemarkedTime = Mathf.Min(m_DemarkedTime - time, 0f);

                if (sqrDistToFutureEnnemyPosition < GetConstant("SqrMarkingDistance"))
                {
                    m_MarkedTime = Mathf.Max(0f, m_MarkedTime + time);
                }
                else
                {
                    m_MarkedTime = 0f;
                }
            }
            else
            {
                // Marked now: marked counts down. Demarked counts up only if the predicted
                // positions will be outside marking distance.
                m_MarkedTime = Mathf.Min(m_MarkedTime - time, 0f);

                if (sqrDistToFutureEnnemyPosition > GetConstant("SqrMarkingDistance"))
                {
                    m_DemarkedTime = Mathf.Max(0f, m_DemarkedTime + time);
                }
                else
                {
                    m_DemarkedTime = 0f;
                }
            }
        }

        /// <summary>
        /// Counts ball-holding time and stores the new predicted position for this avatar.
        /// SenseIsCenter ends up true exactly when that predicted position is in the center receive
        /// zone. Teammates and enemies read both fields during their own updates.
        /// </summary>
        private void UpdatePredictions(float time)
        {
            if (AiBallHolder == this)
            {
                m_BallHolderTime += time;
            }
            else
            {
                m_BallHolderTime = 0f;
            }

            m_SenseFuturePosition = AvatarControlled.Vehicle.PredictFuturePosition(GetConstant("SensePredictionTime"));

            if(Goal.IsInCenterReceiveZone(Position) == true)
            {
                if(Goal.IsInCenterReceiveZone(m_SenseFuturePosition) == true)
                {
                    m_SenseIsCenter = true;
                }
                else
                {
                    m_SenseIsCenter = false;
                }
            }
            else
            {
                if (Goal.IsInCenterReceiveZone(m_SenseFuturePosition) == true)
                {
                    m_SenseIsCenter = true;
                }
                else
                {
                    m_SenseIsCenter = false;
                }
            }

            // The idle timer grows only while the vehicle's speed is about zero.
            if(JalbeVio.Matht.MoreOrLessEquals(AvatarControlled.Vehicle.Speed, 0f) == true)
            {
                m_IdleTime += time;
            }
            else
            {
                m_IdleTime = 0f;
            }
        }

        /// <summary>
        /// The home marker is green while the home steer is active and red otherwise; a line joins
        /// it to the avatar.
        /// </summary>
        private void DisplayHomePosition()
        {
            if (Replacment == true)
            {
                Gizmos.color = Color.green;
            }
            else
            {
                Gizmos.color = Color.red;
            }
            Gizmos.DrawCube(HomePosition, new Vector3(0.1f, 3.5f, 0.1f));
            Gizmos.DrawLine(HomePosition, Position);
        }

        /// <summary>
        /// Each stat is a horizontal line whose length is the stat value, stacked 0.2 units apart.
        /// </summary>
        private void DisplayAvatarStats()
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(Position + Vector3.up * 0.2f, Position + Vector3.up * 0.2f + Vector3.right * AvatarControlled.Stats.Tiredness);
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(Position + Vector3.up * 0.4f, Position + Vector3.up * 0.4f + Vector3.right * AvatarControlled.Stats.Teamplay);
            Gizmos.color = Color.magenta;
            Gizmos.DrawLine(Position + Vector3.up * 0.6f, Position + Vector3.up * 0.6f + Vector3.right * AvatarControlled.Stats.Moral);
            Gizmos.color = Color.green;
            Gizmos.DrawLine(Position + Vector3.up * 0.8f, Position + Vector3.up * 0.8f + Vector3.right * AvatarControlled.Stats.Efficienty);
            Gizmos.color = Color.red;
            Gizmos.DrawLine(Position + Vector3.up * 1.0f, Position + Vector3.up * 1.0f + Vector3.right * AvatarControlled.Stats.Aggressivity);
        }

        /// <summary>
        /// Rings grow with possession: 0.5 for team possession, 1.0 when this avatar has the ball,
        /// 1.5 when this brain is AiBallHolder.
        /// </summary>
        private void AvatarShowHasTheBall()
        {
            if (BallHolder == null)
            {
                Gizmos.color = Color.red;
            }
            else
            {
                Gizmos.color = Color.green;
            }
            if (AvatarControlled.Team != null && AvatarControlled.Team.HasTheBall() == true)
            {
                Gizmos.DrawWireSphere(Position, 0.5f);
            }
            if (AvatarControlled.HasTheBall() == true)
            {
                Gizmos.DrawWireSphere(Position, 1.0f);
            }
            if (AiBallHolder == this)
            {
                Gizmos.DrawWireSphere(Position, 1.5f);
            }
        }

        /// <summary>
        /// Forwards gizmo drawing to the current state.
        /// </summary>
        private void DisplayAvatarStateGizmos()
        {
            if (CurrentState != null)
            {
                (CurrentState as AvatarState).OnDrawGizmos();
            }
        }

        /// <summary>
        /// Shape sizes and arrow lengths are timer / threshold clamped to 0..1, so a full cube or
        /// arrow means the threshold is reached. Marked and demarked shapes show only while the
        /// team holds the ball or an action is in progress.
        /// </summary>
        private void DisplayAvatarInformations()
        {
            Vector3 avatarShiftForDisplay = Vector3.up * 0.5f;

            if (IsGoal == false)
            {
                if (Team.HasTheBall() == true || AiTeam.ActionInProgress == true)
                {
                    if (m_MarkedTime < 0f)
                    {
                        Gizmos.color = Color.yellow;
                        // Example: a marked timer of -0.25 with a SenseTime of 0.5 gives a cube of
                        // size 0.5.
                        Gizmos.DrawWireCube(Position + avatarShiftForDisplay, Vector3.one * Mathf.Clamp01(-m_MarkedTime / GetConstant("SenseTime")));
                    }
                    else if (m_MarkedTime > 0f)
                    {
                        Gizmos.color = Color.red;
                        Gizmos.DrawWireCube(Position + avatarShiftForDisplay, Vector3.one * Mathf.Clamp01(m_MarkedTime / GetConstant("SenseTime")));
                    }

                    if (m_DemarkedTime < 0f)
                    {
                        Gizmos.color = Color.yellow;
                        Gizmos.DrawWireSphere(Position + avatarShiftForDisplay, 0.5f * Mathf.Clamp01(-m_DemarkedTime / GetConstant("SenseTime")));
                    }
                    else if (m_DemarkedTime > 0f)
                    {
                        Gizmos.color = Color.green;
                        Gizmos.DrawWireSphere(Position + avatarShiftForDisplay, 0.5f * Mathf.Clamp01(m_DemarkedTime / GetConstant("SenseTime")));
                    }
                }               
            }

            if (m_ShootTime < 0f)
            {
                Gizmos.color = Color.Lerp(Color.yellow, Color.red, -m_ShootTime / GetConstant("SenseTime"));
                GizmosTools.DrawArrow(Position + avatarShiftForDisplay, Goal.Position + avatarShiftForDisplay);
            }
            else if (m_ShootTime > 0f)
            {
                Gizmos.color = Color.yellow;
                GizmosTools.DrawArrow(Position + avatarShiftForDisplay, Vector3.Lerp(Position + avatarShiftForDisplay, Goal.Position + avatarShiftForDisplay, m_ShootTime / GetConstant("SenseTime")));
            }

            if (AvatarControlled == BallHolder)
            {
                if (m_PassTime > 0f)
                {
                    foreach (AiAvatar aiAvatar in m_PassTargets)
                    {
                        Gizmos.color = Color.blue;
                        // Pass arrows grow from the passer toward each target in proportion to the
                        // pass timer.
                        GizmosTools.DrawArrow(1f, Position + avatarShiftForDisplay, Vector3.Lerp(Position + avatarShiftForDisplay, aiAvatar.Position + avatarShiftForDisplay, m_PassTime / GetConstant("SenseTime")), 0.2f);
                    }
                }
                if (m_CenterTime > 0f)
                {
                    foreach (AiAvatar aiAvatar in m_CenterTargets)
                    {
                        Gizmos.color = Color.cyan;
                        GizmosTools.DrawArrow(1f, Position + avatarShiftForDisplay, Vector3.Lerp(Position + avatarShiftForDisplay, aiAvatar.Position + avatarShiftForDisplay, m_CenterTime / GetConstant("SenseTime")), 0.2f);
                    }
                }

                if (m_BlockedTime < 0f)
                {
                    Gizmos.color = Color.Lerp(Color.red, Color.yellow, 0.5f);
                    // Blocked-now arrows scale with BlockSenseTime, and anticipated-block arrows
                    // with SenseTime.
                    GizmosTools.DrawArrow(1f, Position + avatarShiftForDisplay, Vector3.Lerp(Position + avatarShiftForDisplay, m_OverFlowTarget.Position + avatarShiftForDisplay, -m_BlockedTime / GetConstant("BlockSenseTime")), 0.2f);
                }
                else if (m_BlockedTime > 0f)
                {
                    Gizmos.color = Color.yellow;
                    GizmosTools.DrawArrow(1f, Position + avatarShiftForDisplay, Vector3.Lerp(Position + avatarShiftForDisplay, m_OverFlowTarget.Position + avatarShiftForDisplay, m_BlockedTime / GetConstant("SenseTime")), 0.2f);
                }

                if (m_TackledTime < 0f)
                {
                    Gizmos.color = Color.red;
                    // Tackle arrows run from the tackler toward this avatar.
                    GizmosTools.DrawArrow(1f, Vector3.Lerp(m_Tackler.Position + avatarShiftForDisplay, Position + avatarShiftForDisplay, -m_TackledTime / GetConstant("SenseTime")), Position + avatarShiftForDisplay, 0.2f);
                }
                else if (m_TackledTime > 0f)
                {
                    Gizmos.color = Color.Lerp(Color.red, Color.yellow, 0.5f);
                    GizmosTools.DrawArrow(1f, Vector3.Lerp(m_Tackler.Position + avatarShiftForDisplay, Position + avatarShiftForDisplay, m_TackledTime / GetConstant("SenseTime")), Position + avatarShiftForDisplay, 0.2f);
                }
            }
        }

        /// <summary>
        /// Draws a highlight sphere on the avatar whose index is set for FSM display.
        /// </summary>
        private void DisplayAvatarFSM()
        {
            if (DataTable.Avatars[DebugComponent_AI.DisplayAvatarFSM] == AvatarControlled)
            {
                Gizmos.DrawWireSphere(Position, 1f);
            }
        }

        /// <summary>
        /// Decorates every non-goalkeeper avatar of this avatar's team, this one included, with the
        /// behaviour matching the skill. Unusable skill values only log.
        /// </summary>
        protected void InflateAvatarBehaviour(MelvoNia.Constants.Game.ETeam specialSkill)
        {
            IAvatar[] avatars = AvatarControlled.Team.Avatars;

            foreach (IAvatar avatar in avatars)
            {
                if (avatar.IsGoalKeeper() == true)
                {
                    continue;
                }

                switch (specialSkill)
                {
                    case MelvoNia.Constants.Game.ETeam.EasternIceCubes: avatar.DecorateBehaviour<AvatarDecoratorEasternIceCubesSS, AvatarDecoratorEasternIceCubesSS.Builder>(AvatarDecoratorEasternIceCubesSS.Builder.Instance); break;
                    case MelvoNia.Constants.Game.ETeam.Granates: avatar.DecorateBehaviour<AvatarDecoratorGranatesSS, AvatarDecoratorGranatesSS.Builder>(AvatarDecoratorGranatesSS.Builder.Instance); break;
                    case MelvoNia.Constants.Game.ETeam.IntentionalFoolers: avatar.DecorateBehaviour<AvatarDecoratorIntentionalFoolersSS, AvatarDecoratorIntentionalFoolersSS.Builder>(AvatarDecoratorIntentionalFoolersSS.Builder.Instance); break;
                    case MelvoNia.Constants.Game.ETeam.PinkGang: avatar.DecorateBehaviour<AvatarDecoratorPinkGangSS, AvatarDecoratorPinkGangSS.Builder>(AvatarDecoratorPinkGangSS.Builder.Instance); break;
                    case MelvoNia.Constants.Game.ETeam.RollingPlayers: avatar.DecorateBehaviour<AvatarDecoratorRollingPlayersSS, AvatarDecoratorRollingPlayersSS.Builder>(AvatarDecoratorRollingPlayersSS.Builder.Instance); break;
                    case MelvoNia.Constants.Game.ETeam.Stripped: avatar.DecorateBehaviour<AvatarDecoratorStrippedSS, AvatarDecoratorStrippedSS.Builder>(AvatarDecoratorStrippedSS.Builder.Instance); break;
                    case MelvoNia.Constants.Game.ETeam.Tanneds: avatar.DecorateBehaviour<AvatarDecoratorTannedsSS, AvatarDecoratorTannedsSS.Builder>(AvatarDecoratorTannedsSS.Builder.Instance); break;
                    case MelvoNia.Constants.Game.ETeam.Unibrownies: avatar.DecorateBehaviour<AvatarDecoratorUnibrowniesSS, AvatarDecoratorUnibrowniesSS.Builder>(AvatarDecoratorUnibrowniesSS.Builder.Instance); break;
                    case MelvoNia.Constants.Game.ETeam.Ultimate:
                    case MelvoNia.Constants.Game.ETeam.Count:
                    case MelvoNia.Constants.Game.ETeam.Common:
                    case MelvoNia.Constants.Game.ETeam.Unibrownies_Test: Logger.LogYellow("Error", "It seems there is a problem with special skill : " + specialSkill.ToString()); break;
                }
            }
        }

        /// <summary>
        /// Requires a skill the team can activate, this brain as AiBallHolder, a field player, and
        /// more than 0.5 s on the ball. The team's skill then picks the condition.
        /// </summary>
        private bool MustActiveSpecialSkill()
        {
            if (Team.CanActiveSpecialSkill() == true && AiBallHolder == this && IsGoal == false && m_BallHolderTime > 0.5f)
            {
                switch (AvatarControlled.SpecialSkillAvailable())
                {
                    case MelvoNia.Constants.Game.ETeam.Granates: return GranatesSpecialSkillCondition();
                    case MelvoNia.Constants.Game.ETeam.EasternIceCubes:
                    case MelvoNia.Constants.Game.ETeam.IntentionalFoolers:
                    case MelvoNia.Constants.Game.ETeam.PinkGang: return DribbleSpecialSkillCondition();
                    case MelvoNia.Constants.Game.ETeam.Stripped:
                    case MelvoNia.Constants.Game.ETeam.RollingPlayers:
                    case MelvoNia.Constants.Game.ETeam.Tanneds: return ShootSpecialSkillCondition();
                    case MelvoNia.Constants.Game.ETeam.Unibrownies: return PassSpecialSkillCondition();
                    case MelvoNia.Constants.Game.ETeam.Ultimate:
                    case MelvoNia.Constants.Game.ETeam.Count:
                    case MelvoNia.Constants.Game.ETeam.Common:
                    case MelvoNia.Constants.Game.ETeam.Unibrownies_Test: Logger.LogYellow("Error", "It seems there is a problem with special skill : " + AvatarControlled.SpecialSkillAvailable().ToString()); return false;
                    // Any value not named above triggers the skill at once.
                    default: return true;
                }
            }

            return false;
        }

        private bool GranatesSpecialSkillCondition()
        {
            // The ball and the goal have the same z sign. Unity's Mathf.Sign returns 1 for 0, so a
            // ball at z = 0 counts as on the positive side.
            bool ballExitField = Mathf.Sign(Ball.Position.z) * Mathf.Sign(Goal.Position.z) > 0;

            if (DribbleSpecialSkillCondition() == true && ballExitField == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool DribbleSpecialSkillCondition()
        {
            if (IsIntercepted() == true || IsBlocked() == true || CouldBeIntercepted() == true || CouldBeBlocked() == true)
            {
                // Fires in the last second of every 1.5 s window of possession: 0.7 s gives 0.7
                // and fires, 1.6 s gives 0.1 and doesn't, 2.2 s gives 0.7 and fires.
                if (TimeSinceHasTheBall() % 1.5f > 0.5f)
                {
                    return true;
                }
            }

            return false;
        }

        private bool ShootSpecialSkillCondition()
        {
            bool ballExitField = Mathf.Sign(Ball.Position.z) * Mathf.Sign(Goal.Position.z) > 0;

            // Fires when out of goal range, unable to shoot normally, and with the ball on the
            // opposite z side from the goal.
            if (IsInGoalRange() == false && CouldShoot() == false && ballExitField == false)
            {
                return true;
            }

            return false;
        }

        private bool PassSpecialSkillCondition()
        {
            // Fires when marked or about to be marked and a pass is already possible.
            if(IsMarked() == true || WillBeMarked() == true)
            {
                if(CouldPass() == true)
                {
                    return true;
                }
            }

            return false;
        }

        // ------------------------------
        // Privates
        private void CreateAllSteers()
        {
            // Creates the home marker as its own GameObject under the avatar's parent transform,
            // then adds all steers to the avatar. Weights come from ForceBaseWeight, so
            // CreateConstants must have run first.
            GameObject homePositionSteer = new GameObject(AvatarControlled.AvatarName + " Home");
            m_HomePosition = homePositionSteer.transform;
            JalbeVio.Scene.SetParent(m_HomePosition, AvatarControlled.Transform.parent, false);
            m_HomePositionSteer = AvatarControlled.GameObject.AddComponent<SteerForSeek>();
            m_HomePositionSteer.TargetTransform = m_HomePosition;
            // A squared catch distance of 0.5 means the seek counts as arrived within about 0.71
            // units.
            m_HomePositionSteer.SqrCatchDistance = 0.5f;
            m_HomePositionSteer.DoesDeactive = true;
            // The home seek pulls at half the base weight, so active behaviour steers outweigh it.
            m_HomePositionSteer.Weight = 0.5f * GetConstant("ForceBaseWeight");

            m_DirectionSteer = AvatarControlled.GameObject.AddComponent<SteerForDirection>();
            m_DirectionSteer.Weight = GetConstant("ForceBaseWeight");

            m_SeekSteer = AvatarControlled.GameObject.AddComponent<SteerForSeek>();
            m_SeekSteer.Weight = GetConstant("ForceBaseWeight");

            m_FleeSteer = AvatarControlled.GameObject.AddComponent<SteerForFlee>();
            m_FleeSteer.Weight = GetConstant("ForceBaseWeight");

            m_PursuitSteer = AvatarControlled.GameObject.AddComponent<SteerForPursuit>();
            m_PursuitSteer.Weight = GetConstant("ForceBaseWeight");

            m_EvasionSteer = AvatarControlled.GameObject.AddComponent<SteerForEvasion>();
            m_EvasionSteer.Weight = GetConstant("ForceBaseWeight");

            m_AvoidanceSteer = AvatarControlled.GameObject.AddComponent<SteerForCollisionAvoidance>();
            // Collision avoidance also uses half weight and looks 0.25 s ahead with a 1-unit safe
            // distance.
            m_AvoidanceSteer.Weight = GetConstant("ForceBaseWeight") * 0.5f;
            m_AvoidanceSteer.PredictionTime = 0.25f;
            m_AvoidanceSteer.SafeDistance = 1f;

            m_UnalignmentSteer = AvatarControlled.GameObject.AddComponent<SteerForUnalignment>();
            m_UnalignmentSteer.PredictionTime = 0.5f;
            m_UnalignmentSteer.Weight = GetConstant("ForceBaseWeight");

            m_ArrivalSteer = AvatarControlled.GameObject.AddComponent<SteerForArrival>();
            m_ArrivalSteer.Weight = GetConstant("ForceBaseWeight");

            m_ContainmentSteer = AvatarControlled.GameObject.AddComponent<SteerForContainment>();
            // Containment keeps the avatar inside the field's corner bounds and has triple weight,
            // so it beats any single base-weight steer.
            m_ContainmentSteer.MinBounds = new Vector2(Field.BottomLeftBound.x, Field.BottomLeftBound.y);
            m_ContainmentSteer.MaxBounds = new Vector2(Field.TopRightBound.x, Field.TopRightBound.y);
            m_ContainmentSteer.Margin = 0.05f;
            m_ContainmentSteer.Weight = GetConstant("ForceBaseWeight") * 3f;
            m_ContainmentSteer.Active = true;

            m_ObstacleSteer = AvatarControlled.GameObject.AddComponent<SteerForSphericalObstacleAvoidance>();
            // Obstacle avoidance has triple weight and stays active; SteersOff never switches it
            // off.
            m_ObstacleSteer.Weight = GetConstant("ForceBaseWeight") * 3f;
            m_ObstacleSteer.PredictionTime = 0.25f;
            m_ObstacleSteer.Active = true;
            // Obstacle avoidance ticks in Framerate mode with parameter 15 and only tests the
            // Obstacle layer.
            m_ObstacleSteer.Tick.Mode = UpdateController.EControllerMode.Framerate;
            m_ObstacleSteer.Tick.Parameter = 15;
            m_ObstacleSteer.TestedLayers = (int)Layer.ELayers.Obstacle;

            // Reuses an existing radar component if the GameObject already has one.
            m_Radar = AvatarControlled.GameObject.GetOrAddComponent<RadarME>();
            m_Radar.Avatar = AvatarControlled;
        }

        /// <summary>
        /// Converts the enum to its string key for the string-based clock registration.
        /// </summary>
        protected void AddClock(EClockName name, float clock)
        {
            AddClock(name.ToString(), clock);
        }

        /// <summary>
        /// Compares squared distance to the goal with SqrGoalRangeDistance: with a value of 100,
        /// anything under 10 units is in range.
        /// </summary>
        protected bool IsInGoalRange()
        {
            if ((Position - Goal.Position).sqrMagnitude < GetConstant("SqrGoalRangeDistance"))
            {
                return true;
            }
            return false;
        }

        // ------------------------------
        // Accessors
        public AiTeam AiTeam
        {
            get { return m_AiTeam; }
            set { m_AiTeam = value; }
        }

        public DataTable DataTable
        {
            // Returns the base table cast as the Metegol DataTable, which is null if the cast
            // fails.
            get { return m_DataTable as DataTable; }
        }

        public IField Field
        {
            get { return DataTable.Field; }
        }

        public IBall Ball
        {
            get { return DataTable.Ball; }
        }

        public GoalME Goal
        {
            get { return DataTable.Goal; }
        }

        public Metegol.Team.ITeam Team
        {
            get { return AvatarControlled.Team; }
        }

        public Metegol.Team.ITeam OpponentTeam
        {
            get
            {
                // Goalkeepers get no opponent team here, so callers that use it check IsGoal
                // first.
                if (IsGoal == true)
                {
                    return null;
                }
                return Team.OpponentTeam;
            }
        }

        public IAvatar BallHolder
        {
            get { return DataTable.BallHolder; }
        }

        public AiAvatar AiBallHolder
        {
            get { return DataTable.AiBallHolder; }
        }

        public bool Replacment
        {
            // Reports whether the home seek steer is active.
            get { return m_HomePositionSteer.Active; }
            set
            {
                if (value == true)
                {
                    // Switching it on has no effect when the avatar is already within the catch
                    // distance of its home marker, so the steer never starts already arrived.
                    if ((m_HomePosition.position - Position).sqrMagnitude > m_HomePositionSteer.SqrCatchDistance)
                    {
                        m_HomePositionSteer.Active = true;
                    }
                }
                else
                {
                    m_HomePositionSteer.Active = false;
                }
            }
        }

        public bool Containment
        {
            get { return m_ContainmentSteer.Active; }
            set { m_ContainmentSteer.Active = value; }
        }

        public bool Avoidance
        {
            get { return m_AvoidanceSteer.Active; }
            set { m_AvoidanceSteer.Active = value; }
        }

        public RadarME.EFilterMask AvoidMask
        {
            get { return m_Radar.FilterMask; }
            set { m_Radar.FilterMask = value; }
        }

        public SteerForDirection DirectionSteer
        {
            get { return m_DirectionSteer; }
        }

        public SteerForSeek SeekSteer
        {
            get { return m_SeekSteer; }
        }

        public SteerForFlee FleeSteer
        {
            get { return m_FleeSteer; }
        }

        public SteerForArrival ArrivalSteer
        {
            get { return m_ArrivalSteer; }
        }

        public SteerForPursuit PursuitSteer
        {
            get { return m_PursuitSteer; }
        }

        public SteerForEvasion EvasionSteer
        {
            get { return m_EvasionSteer; }
        }

        public SteerForUnalignment UnalignmentSteer
        {
            get { return m_UnalignmentSteer; }
        }

        public SteerForSphericalObstacleAvoidance ObstacleSteer
        {
            get { return m_ObstacleSteer; }
        }

        public bool LockedByEvent
        {
            get { return m_LockedByEvent; }
            set { m_LockedByEvent = value; }
        }

        public bool LockedByTeam
        {
            get { return m_LockedByTeam; }
            set { m_LockedByTeam = value; }
        }

        public bool Locked
        {
            // True when either the event lock or the team lock is set.
            get { return m_LockedByEvent || m_LockedByTeam; }
        }

        public bool IsGoal
        {
            get { return m_IsGoal; }
        }

        public Vector3 Position
        {
            get { return AvatarControlled.Position; }
        }

        public MelvoNia.Constants.Game.ESide CurrentLSide
        {
            get { return m_CurrentLSide; }
            set { m_CurrentLSide = value; }
        }

        public MelvoNia.Constants.Game.ESide CurrentVSide
        {
            get { return m_CurrentVSide; }
            set { m_CurrentVSide = value; }
        }

        public Vector3 TargetHomePosition
        {
            // The target with y set to zero.
            get { return m_TargetHomePosition.NoY(); }
        }

        public Vector3 HomePosition
        {
            // The getter returns where the eased marker is now; the setter only moves the target,
            // which Update approaches over time.
            get { return m_HomePosition.position.NoY(); }
            set { m_TargetHomePosition = value.NoY(); }
        }

        public Transform HomePositionObj
        {
            get { return m_HomePosition; }
        }

        public AiAvatar ClosestEnnemy
        {
            // The value with the smallest key, or null when there are no entries.
            get { if (m_ClosestEnnemies != null && m_ClosestEnnemies.Count > 0) return m_ClosestEnnemies.Values[0]; return null; }
        }

        public SortedList<int, AiAvatar> ClosestEnnemies
        {
            get { return m_ClosestEnnemies; }
            set { m_ClosestEnnemies = value; }
        }

        public AiAvatar ClosestFriend
        {
            // Same rule as ClosestEnnemy, applied to the friends list.
            get { if (m_ClosestFriends != null && m_ClosestFriends.Count > 0) return m_ClosestFriends.Values[0]; return null; }
        }

        public SortedList<int, AiAvatar> ClosestFriends
        {
            get { return m_ClosestFriends; }
            set { m_ClosestFriends = value; }
        }

        public List<AiAvatar> PassTargets
        {
            get { return m_PassTargets; }
        }

        public List<AiAvatar> CenterTargets
        {
            get { return m_CenterTargets; }
        }

        public AiAvatar OverFlowTarget
        {
            get { return m_OverFlowTarget; }
        }

        public AiAvatar Tackler
        {
            get { return m_Tackler; }
        }

        public Vector3 SenseFuturePosition
        {
            get { return m_SenseFuturePosition; }
        }

        public bool SenseIsCenter
        {
            get { return m_SenseIsCenter; }
        }
          
        public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {
        }
        public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {
        }
        public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            // Subscribes OnAction to the observed avatar's action events.
            observableObject.RegisterToEvent(this, OnAction);
        }
        public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, OnAction);
        }
        /// <summary>
        /// Only end-of-action events are handled. A caught ball resets the Pass clock and a dropped
        /// ball resets the Tackle clock; the event then goes to the current state if it can finish
        /// on actions.
        /// </summary>
        protected virtual void OnAction(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            if (evt.m_Time != AvatarActionEvent.ETime.End)
            {
                return;
            }

            switch (evt.m_Action)
            {
                case AvatarActionEvent.EValue.Tackle: break;
                case AvatarActionEvent.EValue.Pass: break;
                case AvatarActionEvent.EValue.Shoot: break;
                case AvatarActionEvent.EValue.Dribble: break;
                case AvatarActionEvent.EValue.CatchBall:
                    {
                        ResetClock(AiAvatar.EClockName.Pass);
                        break;
                    }
                case AvatarActionEvent.EValue.DropBall:
                    {
                        ResetClock(AiAvatar.EClockName.Tackle);
                        break;
                    }
            }

            // States that implement IFinishableState get every end event, whichever action it
            // concerns.
            if (CurrentState != null && CurrentState is IFinishableState)
            {
                (CurrentState as IFinishableState).OnActionFinished(owner, evt);
            }
        }


        // --------------------------|
        // Pausable
        //                           |
        // Register
        public void Register(object layer)
        {
            // Registers this brain with the pause manager under the given layer.
            Singleton<PauseManager>.Instance.RegisterObject(this, layer);
        }
        //                           |
        // Unregister                |
        public void Unregister()
        {
            Singleton<PauseManager>.Instance.UnregisterObject(this);
        }
        //                           |
        // Pause                     |
        public object[] Pause(object layer)
        {

            // Returns the enabled flag as the single saved parameter and then disables the brain.
            // Resume reads that same slot, so both must keep the same layout.
            List<object> parameters = new List<object>();

            parameters.Add(m_Enabled);

            if (m_Enabled == false && IsGoal == false && DebugComponent_AI.DisplayFabsther == true)
            {
                Logger.LogRed("Pause " + Team.TeamIdentifier + " " + AvatarControlled.Name);
            }

            // deactivated.
            m_Enabled = false;
            
            return parameters.ToArray();
        }
        //                           |
        // Resume                    |
        public void Resume(object[] param, object layer)
        {
            // A null parameter array leaves the brain as it is; otherwise the saved enabled flag
            // is restored. No steer or state is changed.
            if (param == null)
            {
                return;
            }

            m_Enabled = (bool)param[0];

            if (m_Enabled == false && IsGoal == false && DebugComponent_AI.DisplayFabsther == true)
            {
                Logger.LogRed("Resume " + Team.TeamIdentifier + " " + AvatarControlled.Name);
            }
        }
        //----------------------------|
    }
}
