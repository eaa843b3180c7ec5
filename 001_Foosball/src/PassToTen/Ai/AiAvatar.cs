/*
 * Drives one computer-controlled foosball avatar using a stack of avatar states, steering
 * components attached to the avatar's GameObject, and a table of named tuning constants read from
 * the Ai config file. Each tick, Update falls back to DefaultState when no state is active, eases
 * the home marker toward its target and may trigger the team's special skill.
 * UpdateAvatarsinformations rebuilds the pass and center target lists and the signed timers that
 * the Could/Will/Is queries read. States are entered through guarded setter methods that respect
 * two lock flags, one set by ball events and one by team orders. Constants must exist before the
 * steers are built, and the clocks are only added when ModulateDifficulty runs. Pause stores the
 * enabled flag in its returned array and Resume restores it from there.
 */
using PassToTen.Observation;
using PassToTen.Steering;
using PassToTen.Ai.Team;
using PassToTen.Avatar;
using PassToTen.Field;
using PassToTen.Ball;
using PassToTen.Team;
using PassToTen.Ai.Avatar;

using MelvoNia.Config;

using UnityEngine;

using Sports.Observation;

using System;
using System.Collections;
using System.Collections.Generic;

namespace PassToTen.Ai
{
  using Camera = UnityEngine.Camera;
  /// <summary>
  /// AI brain for one avatar. The constructor installs it as the avatar's AiBrain and sets the post
  /// to defender. It is registered as pausable and observes avatar action events, forwarding the
  /// end of each action to the current state when that state can finish.
  /// </summary>
  public class AiAvatar : MelvoNia.Ai.AAiAvatar<IAvatar>
                        , JalbeVio.Pause.IPausable
                        , IObjectObserver<AvatarActionEvent>
  {
    /// <summary>
    /// Chooses how WhoToGiveTheBall ranks candidates. Retreat and ByDefault try a ground pass
    /// first, while Tactical and Pressing try a center first. Goal matches no case there and yields
    /// no target.
    /// </summary>
    public enum EPassType
    {
      Tactical,
      Retreat,
      Pressing,
      Goal,
      ByDefault,
    }

    /// <summary>
    /// GetClock, ResetClock and AddClock pass the value's ToString() as the clock key, so renaming
    /// a value changes which clock it addresses. CreateClocks registers Sprint, Tackle, Dribble,
    /// Shoot, Pass, Clear, Overflow, Demark and Intercept, but not InterceptBall or
    /// InterceptPlayer.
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
    /// Bit flags over the ten players: teammates use the low five bits and opponents the next five.
    /// Composites are unions of those bits, and TeamMates and EnnemyTeamExceptGoal leave out the
    /// goal bit of their side. Count is one past AllPlayer.
    /// </summary>
    public enum ETeamMask
    {
      NoBody              = 0,              // Binary 0b0000000000

      TeamMateGoal        = 1 << 0,         // Binary 0b0000000001
      TeamMate2           = 1 << 1,         // Binary 0b0000000010
      TeamMate3           = 1 << 2,         // Binary 0b0000000100
      TeamMate4           = 1 << 3,         // Binary 0b0000001000
      TeamMate5           = 1 << 4,         // Binary 0b0000010000
      TeamMates           = 30,             // Binary 0b0000011110

      EnnemyGoal          = 1 << 5,         // Binary 0b0000100000
      Ennemy2             = 1 << 6,         // Binary 0b0001000000
      Ennemy3             = 1 << 7,         // Binary 0b0010000000
      Ennemy4             = 1 << 8,         // Binary 0b0100000000
      Ennemy5             = 1 << 9,         // Binary 0b1000000000
      EnnemyTeamExceptGoal= 960,            // Binary 0b1111000000

      EnnemyTeam          =  992,           // Binary 0b1111100000

      AllPlayerExceptGoals=  990,           // Binary 0b1111011110
      AllPlayer           = 1023,           // Binary 0b1111111111

      Count               = 1024,           // Binary 0b10000000000
    }

    #region Members
    #region AiAvatar Local to be casted
    /// <summary>
    /// There are two independent locks. The event lock is set when the avatar is handed a ball task
    /// (receiving a pass or center, taking the ball), and the team lock is set by GoHome and
    /// EndAction. Locked is true while either is set, and most state setters then refuse to change
    /// state.
    /// </summary>
    protected bool m_LockedByEvent;
    protected bool m_LockedByTeam;

    private AiTeam m_AiTeam;

    /// <summary>
    /// Transform of a helper GameObject created in CreateAllSteers. The home-position seek steer
    /// targets it, so moving this transform moves where Replacment steers the avatar.
    /// </summary>
    private Transform m_HomePosition;

    /// <summary>
    /// The HomePosition setter writes only the target. Update eases the marker toward it with
    /// SmoothDamp, which keeps its running velocity in the second field between frames.
    /// </summary>
    private Vector3 m_TargetHomePosition      = Vector3.zero;
    private Vector3 m_HomePositionVelocity    = Vector3.zero;

    private JalbeVio.Steering.SteerForSeek                m_HomePositionSteer;
    private JalbeVio.Steering.SteerForSeparation          m_SeparationSteer;
    private JalbeVio.Steering.SteerForSeparation          m_FreeSteer;
    private JalbeVio.Steering.SteerForWander              m_WanderSteer;

    private JalbeVio.Steering.SteerForDirection           m_DirectionSteer;
    private JalbeVio.Steering.SteerForSeek                m_SeekSteer;
    private JalbeVio.Steering.SteerForFlee                m_FleeSteer;
    private JalbeVio.Steering.SteerForArrival             m_ArrivalSteer;
    private JalbeVio.Steering.SteerForPursuit             m_PursuitSteer;
    private JalbeVio.Steering.SteerForEvasion             m_EvasionSteer;
    private JalbeVio.Steering.SteerForUnalignment         m_UnalignmentSteer;

    protected JalbeVio.Steering.SteerForSeek              m_ContainmentSteer;
    private JalbeVio.Steering.SteerForSphericalObstacleAvoidance m_ObstacleSteer;
    private JalbeVio.Steering.SteerForCollisionAvoidance  m_AvoidanceSteer;
    private RadarPTT                      m_Radar;

    /// <summary>
    /// Keyed by an integer distance and sorted ascending, so index 0 is the nearest avatar.
    /// UpdateMarking compares that key with SqrMarkingDistance. The list is replaced through the
    /// ClosestEnnemies setter.
    /// </summary>
    private SortedList<int, AiAvatar> m_ClosestEnnemies = new SortedList<int, AiAvatar>();
    private SortedList<int, AiAvatar> m_ClosestFriends  = new SortedList<int, AiAvatar>();

    private AiAvatar m_OverFlowTarget;
    private AiAvatar m_Tackler;

    /// <summary>
    /// Teammates currently worth a ground pass and teammates worth a center.
    /// UpdatePassAndCenterTarget edits these lists in place. Entries stay unique because
    /// AddAvatarToTargetList checks Contains first.
    /// </summary>
    private List<AiAvatar> m_PassTargets    = new List<AiAvatar>();
    private List<AiAvatar> m_CenterTargets  = new List<AiAvatar>();

    /// <summary>
    /// Timers in seconds. For m_DemarkedTime and m_MarkedTime, a negative value counts how long a
    /// current condition has held and a positive value counts how long a predicted change has held.
    /// m_PassTime goes negative while passing and positive while the avatar holds the ball with
    /// targets. m_BallHolderTime and m_IdleTime grow while their condition holds and drop to zero
    /// otherwise.
    /// </summary>
    private float m_PassTime        = 0.0f;
    private float m_DemarkedTime    = 0.0f;
    private float m_MarkedTime      = 0.0f;
    private float m_BallHolderTime  = 0.0f;
    private float m_IdleTime        = 0.0f;

    /// <summary>
    /// Position the vehicle is predicted to reach SensePredictionTime ahead, refreshed in
    /// UpdatePredictions. Teammates read it through SenseFuturePosition to judge future pass lanes.
    /// </summary>
    private Vector3 m_SenseFuturePosition = Vector3.zero;

    /// <summary>
    /// Tuning values by name. A missing key reads as 0 and logs an error, so every key must be set
    /// before its first use.
    /// </summary>
    protected Dictionary<string, float> m_Constants = new Dictionary<string, float>();
    #endregion AiAvatar Local to be casted
    #endregion Members

    #region Methods
      #region Class
    public AiAvatar(IAvatar avatar, DataTable dataTable) : base(avatar, dataTable)
    {
      m_AvatarControlled.Post      = MelvoNia.Constants.Game.EPost.Defender;
      m_AvatarControlled.AiBrain   = this;

      // Constants come first because CreateAllSteers reads ForceBaseWeight from them.
      CreateConstants();
      CreateAllSteers();

      // SteersOff needs the steer components that CreateAllSteers has just added. Sleep only acts
      // when m_Enabled is set.
      SteersOff();
      Sleep();

      // Registered on both the Game and GUI pause layers. Shutdown removes the object from the
      // pause manager.
      Register(JalbeVio.Pause.PauseManager.ELayer.Game);
      Register(JalbeVio.Pause.PauseManager.ELayer.GUI);
    }

    public override void Shutdown()
    {
      Unregister();

      base.Shutdown();
    }

    /// <summary>
    /// Does nothing when the brain is already disabled. Otherwise it freezes the vehicle and turns
    /// every steer off, then turns containment off as well, because SteersOff leaves it on.
    /// DefaultState runs last and returns early when Enable is false or a lock is set.
    /// </summary>
    public override void Sleep()
    {
      if (m_Enabled)
      {
        base.Sleep();

        AvatarControlled.Vehicle.CanMove   = false;

        SteersOff();
        Containment = false;

        DefaultState();
      }
    }

    /// <summary>
    /// Only the change from disabled to enabled lets the vehicle move again. The steers are not
    /// touched here.
    /// </summary>
    public override void WakeUp()
    {
      if (!m_Enabled)
      {
        base.WakeUp();

        AvatarControlled.Vehicle.CanMove   = true;
      }
    }

    public override void Update()
    {
      // Falls back to DefaultState when no state is current. That call changes nothing while the
      // brain is disabled or locked, so the state can still be null afterwards.
      if(CurrentState == null)
      {
        DefaultState();
      }

      base.Update();

      // The marker eases toward m_TargetHomePosition over HomePositionSmoothTime instead of
      // jumping. SetInstantHomePosition is the way to snap it into place.
      if(m_HomePosition.position != m_TargetHomePosition)
      {
        m_HomePosition.position = Vector3.SmoothDamp(m_HomePosition.position, m_TargetHomePosition, ref m_HomePositionVelocity, GetConstant("HomePositionSmoothTime"));
      }

      if(MustActiveSpecialSkill())
      {
        bool activeSpecialSkill = true;
        // A special skill is held back while the current ball holder is a goalkeeper.
        if(DataTable.BallHolder != null)
        {
          if(DataTable.BallHolder.IsGoalKeeper())
          {
            activeSpecialSkill = false;
          }
        }

        // Decorates every teammate with the skill's behaviour, then tells the team and this avatar
        // to start it.
        if(activeSpecialSkill)
        {
          InflateAvatarBehaviour(AvatarControlled.SpecialSkillAvailable());
          Team.ActiveSpecialSkill();
          AvatarControlled.PrepareSpecialSkillAction();
        }
      }
    }

    /// <summary>
    /// Debug overlay. The state panel lists this avatar's states when the debug index selects it;
    /// index 0 never does, because the test requires a value above 0. The labels above the avatar
    /// are drawn only while the brain is enabled.
    /// </summary>
    public override void OnGUI()
    {
      GUI.color = Color.white;
      if(DebugComponent_AI.DisplayAvatarFSM > 0 && DebugComponent_AI.DisplayAvatarFSM < DataTable.Avatars.Length && DataTable.Avatars[DebugComponent_AI.DisplayAvatarFSM] == AvatarControlled)
      {
        GUILayout.BeginArea(new Rect(10, Screen.height * 0.25f, 250, Screen.height * 0.5f));
        GUILayout.BeginVertical();
        GUILayout.Label("Team"+AvatarControlled.Team.TeamIdentifier + " " + AvatarControlled.Name);
        GUILayout.Label("First is the current state");
        foreach(AvatarState state in States)
        {
          state.OnGUI();
        }
        GUILayout.EndVertical();
        GUILayout.EndArea();
      }

      if(!Enable)
      {
        Gizmos.color = Color.white;
        return;
      }

      GUI.color = Color.red;

      // WorldToScreenPoint measures y from the bottom of the screen, while GUI rectangles measure
      // from the top. That is why each Rect uses Screen.height minus y.
      Vector3 playerPosition = Camera.main.WorldToScreenPoint(Position + Vector3.up * 1.5f);
      if(CurrentState != null)
      {
        GUI.color = ((AvatarState)CurrentState).GetStateColor();
        GUI.Label(new Rect(playerPosition.x, Screen.height - playerPosition.y + 0, 250, 30), CurrentState.TypeNameClean);
      }

      GUI.color = Color.yellow;
      if(DebugComponent_AI.DisplayAiPost)
      {
        GUI.Label(new Rect(playerPosition.x, Screen.height - playerPosition.y + 20, 250, 30), AvatarControlled.Post.ToString().ClassNameClean());
      }

      // Five stat values are stacked at heights 0.2 to 1.0 above a point 1.5 units to the left.
      // They use the same colours as the bars drawn by DisplayAvatarStats.
      if(DebugComponent_AI.DisplayAvatarStats)
      {
        GUI.color = Color.yellow;
        playerPosition = Camera.main.WorldToScreenPoint(Position + Vector3.left * 1.5f + Vector3.up * 0.2f);
        Rect stats = new Rect(playerPosition.x, Screen.height - playerPosition.y - 10, 200, 20);
        GUI.Label(stats, AvatarControlled.Stats.GetTiredNess().ToString());

        GUI.color = Color.cyan;
        playerPosition = Camera.main.WorldToScreenPoint(Position + Vector3.left * 1.5f + Vector3.up * 0.4f);
        stats.y = Screen.height - playerPosition.y - 10;
        GUI.Label(stats, AvatarControlled.Stats.GetTeamPlay().ToString());

        GUI.color = Color.magenta;
        playerPosition = Camera.main.WorldToScreenPoint(Position + Vector3.left * 1.5f + Vector3.up * 0.6f);
        stats.y = Screen.height - playerPosition.y - 10;
        GUI.Label(stats, AvatarControlled.Stats.GetMoral().ToString());

        GUI.color = Color.green;
        playerPosition = Camera.main.WorldToScreenPoint(Position + Vector3.left * 1.5f + Vector3.up * 0.8f);
        stats.y = Screen.height - playerPosition.y - 10;
        GUI.Label(stats, AvatarControlled.Stats.GetEfficienty().ToString());

        GUI.color = Color.red;
        playerPosition = Camera.main.WorldToScreenPoint(Position + Vector3.left * 1.5f + Vector3.up * 1f);
        stats.y = Screen.height - playerPosition.y - 10;
        GUI.Label(stats, AvatarControlled.Stats.GetAggressivity().ToString());
      }

      Gizmos.color = Color.white;
    }

    /// <summary>
    /// Gizmos are drawn only in play mode, each group behind its own debug switch.
    /// </summary>
    public override void OnDrawGizmos()
    {
      if(!Application.isPlaying)
      {
        return;
      }

      if(DebugComponent_AI.DisplayHomePosition)
      {
        DisplayHomePosition();
      }

      if(DebugComponent_AI.DisplayAvatarStats)
      {
        DisplayAvatarStats();
      }

      if(DebugComponent_Actor.AvatarShowHasTheBall)
      {
        AvatarShowHasTheBall();
      }

      if(DebugComponent_AI.DisplayAvatarStateGizmos)
      {
        DisplayAvatarStateGizmos();
      }

      if(DebugComponent_AI.DisplayAvatarInformations)
      {
        DisplayAvatarInformations();
      }

      Gizmos.color = Color.white;

      if(DebugComponent_AI.DisplayAvatarFSM > 0 && DebugComponent_AI.DisplayAvatarFSM < DataTable.Avatars.Length)
      {
        DisplayAvatarFSM();
      }
    }

    /// <summary>
    /// Rebuilds the difficulty-dependent constants from the config and scales each one by base × (1
    /// + modulate × slider), so a negative modulate shrinks the value as the slider rises. For
    /// example, SenseTime with base 0.4 and modulate −0.5 gives 0.4 at slider 0 and 0.2 at slider
    /// 1.
    /// </summary>
    public virtual void ModulateDifficulty(float difficultySlider)
    {
      ConfigAi configAvatar = JalbeVio.Singleton<JalbeVio.ConfigManager>.Instance.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.Ai) as ConfigAi;

      // Difficulty is stored unscaled so that SenseIsCenter can read the slider value.
      SetConstant("Difficulty", difficultySlider);

      SetConstant("SprintClock"                   , configAvatar.TryGetvalue("SprintClock"                    ), -0.90f, difficultySlider);
      SetConstant("TackleClock"                   , configAvatar.TryGetvalue("TackleClock"                    ), -0.60f, difficultySlider);
      SetConstant("PassOverShootChoice"           , configAvatar.TryGetvalue("PassOverShootChoice"            ),  0.00f, difficultySlider);
      SetConstant("PassOverDribbleChoice"         , configAvatar.TryGetvalue("PassOverDribbleChoice"          ),  0.00f, difficultySlider);
      SetConstant("MoralPassOverDribbleInfluence" , configAvatar.TryGetvalue("MoralPassOverDribbleInfluence"  ),  0.00f, difficultySlider);
      SetConstant("TeamplayPassOverShootInfluence", configAvatar.TryGetvalue("TeamplayPassOverShootInfluence" ),  0.00f, difficultySlider);
      SetConstant("AggressivityTackleInfluence"   , configAvatar.TryGetvalue("AggressivityTackleInfluence"    ),  0.00f, difficultySlider);
      SetConstant("SenseTime"                     , configAvatar.TryGetvalue("SenseTime"                      ), -0.50f, difficultySlider);
      SetConstant("BlockSenseTime"                , configAvatar.TryGetvalue("BlockSenseTime"                 ), -0.50f, difficultySlider);
      SetConstant("TackleSenseTime"               , configAvatar.TryGetvalue("TackleSenseTime"                ), -0.50f, difficultySlider);
      SetConstant("WillMarkedSenseTime"           , configAvatar.TryGetvalue("WillMarkedSenseTime"            ), -0.50f, difficultySlider);
      SetConstant("SensePredictionTime"           , configAvatar.TryGetvalue("SensePredictionTime"            ),  5.00f, difficultySlider);
      SetConstant("ShootConeMin"                  , configAvatar.TryGetvalue("ShootConeMin"                   ), -0.50f, difficultySlider);
      SetConstant("AlwaysShootMinCone"            , configAvatar.TryGetvalue("AlwaysShootMinCone"             ), -0.30f, difficultySlider);
      // ActionWaitTime is doubled before scaling, and with modulate −1 it reaches 0 at slider 1.
      // For example, a base of 0.3 gives 0.6 at slider 0, 0.3 at 0.5 and 0 at 1.
      SetConstant("ActionWaitTime"                , configAvatar.TryGetvalue("ActionWaitTime") * 2            , -1.00f, difficultySlider);
      SetConstant("TacklePredictionRefreshClock"  , configAvatar.TryGetvalue("TacklePredictionRefreshClock"   ), -0.75f, difficultySlider);
      SetConstant("PressingPredictionRefreshClock", configAvatar.TryGetvalue("PressingPredictionRefreshClock" ), -0.50f, difficultySlider);
      SetConstant("BlockingPredictionRefreshClock", configAvatar.TryGetvalue("BlockingPredictionRefreshClock" ), -0.75f, difficultySlider);
      SetConstant("FeintProbability"              , configAvatar.TryGetvalue("FeintProbability"               ),  0.50f, difficultySlider);
      SetConstant("TackleChoice"                  , configAvatar.TryGetvalue("TackleChoice"                   ),  2.00f, difficultySlider);
      SetConstant("OverflowChoice"                , configAvatar.TryGetvalue("OverflowChoice"                 ),  2.00f, difficultySlider);
      SetConstant("DodgeChoice"                   , configAvatar.TryGetvalue("DodgeChoice"                    ),  2.00f, difficultySlider);
      SetConstant("PassChoice"                    , configAvatar.TryGetvalue("PassChoice"                     ),  2.00f, difficultySlider);
      SetConstant("CenterChoice"                  , configAvatar.TryGetvalue("CenterChoice"                   ),  2.00f, difficultySlider);
      SetConstant("BallHolderMaxDuration"         , configAvatar.TryGetvalue("BallHolderMaxDuration"          ), -0.30f, difficultySlider);
      SetConstant("StrategyTimeOut"               , configAvatar.TryGetvalue("StrategyTimeOut"                ), -0.50f, difficultySlider);
      SetConstant("InterceptingDuration"          , configAvatar.TryGetvalue("InterceptingDuration"           ),  0.50f, difficultySlider);
      SetConstant("DemarkingDuration"             , configAvatar.TryGetvalue("DemarkingDuration"              ),  0.50f, difficultySlider);
      SetConstant("UnaligningWaitDuration"        , configAvatar.TryGetvalue("UnaligningWaitDuration"         ), -0.50f, difficultySlider);
      SetConstant("RecieveTouchWaitDuration"      , configAvatar.TryGetvalue("RecieveTouchWaitDuration"       ), -0.50f, difficultySlider);
      SetConstant("MarkFoulMinWaitTime"           , configAvatar.TryGetvalue("MarkFoulMinWaitTime"            ), -0.75f, difficultySlider);
      SetConstant("MarkFoulMaxWaitTime"           , configAvatar.TryGetvalue("MarkFoulMaxWaitTime"            ), -0.25f, difficultySlider);
      // Clocks are added after the constants they read. SprintClock and TackleClock are not set by
      // CreateConstants, so CreateClocks depends on this method having filled them.
      CreateClocks();
    }
      #endregion Class


    #region States
    /// <summary>
    /// Difficulty-independent constants, read once at construction. Keys starting with Sqr hold
    /// squared distances, and their plain-distance versions are derived as square roots.
    /// </summary>
    protected virtual void CreateConstants()
    {
      ConfigAi configAvatar = JalbeVio.Singleton<JalbeVio.ConfigManager>.Instance.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.Ai) as ConfigAi;

      SetConstant("DribbleClock"                  , configAvatar.TryGetvalue("DribbleClock"                   ) );
      SetConstant("ShootClock"                    , configAvatar.TryGetvalue("ShootClock"                     ) );
      SetConstant("PassClock"                     , configAvatar.TryGetvalue("PassClock"                      ) );
      SetConstant("ClearClock"                    , configAvatar.TryGetvalue("ClearClock"                     ) );
      SetConstant("OverflowClock"                 , configAvatar.TryGetvalue("OverflowClock"                  ) );
      SetConstant("DemarkClock"                   , configAvatar.TryGetvalue("DemarkClock"                    ) );
      SetConstant("InterceptClock"                , configAvatar.TryGetvalue("InterceptClock"                 ) );

      SetConstant("ForceBaseWeight"               , configAvatar.TryGetvalue("ForceBaseWeight"                ) );
      SetConstant("HomePositionSmoothTime"        , configAvatar.TryGetvalue("HomePositionSmoothTime"         ) );
      SetConstant("SqrGoalRangeDistance"          , configAvatar.TryGetvalue("SqrGoalRangeDistance"           ) );

      SetConstant("WalkSpeed"                     , configAvatar.TryGetvalue("WalkSpeed"                      ) );
      SetConstant("TrotsSpeed"                    , configAvatar.TryGetvalue("TrotsSpeed"                     ) );

      SetConstant("PushStopDist"                  , configAvatar.TryGetvalue("PushStopDist"                   ) );
      SetConstant("CenterMinDistance"             , configAvatar.TryGetvalue("CenterMinDistance"              ) );
      SetConstant("SqrPassMargin"                 , configAvatar.TryGetvalue("SqrPassMargin"                  ) );
      SetConstant("SqrMarkingDistance"            , configAvatar.TryGetvalue("SqrMarkingDistance"             ) );
      SetConstant("ClearMaxDuration"              , configAvatar.TryGetvalue("ClearMaxDuration"               ) );
      SetConstant("OverflowStopDist"              , configAvatar.TryGetvalue("OverflowStopDist"               ) );
      SetConstant("OverflowDist"                  , configAvatar.TryGetvalue("OverflowDist"                   ) );
      SetConstant("OverFlowSafeDist"              , configAvatar.TryGetvalue("OverFlowSafeDist"               ) );
      SetConstant("OverflowInTeamSide"            , configAvatar.TryGetvalue("OverflowInTeamSide"             ) );
      SetConstant("FeintDuration"                 , configAvatar.TryGetvalue("FeintDuration"                  ) );
      SetConstant("TackleLaunchDistance"          , configAvatar.TryGetvalue("TackleLaunchDistance"           ) );
      SetConstant("TackleSlidedLaunchDistance"    , configAvatar.TryGetvalue("TackleSlidedLaunchDistance"     ) );
      SetConstant("TackleDistTolerance"           , configAvatar.TryGetvalue("TackleDistTolerance"            ) );
      SetConstant("TackleExclusionCone"           , configAvatar.TryGetvalue("TackleExclusionCone"            ) );
      SetConstant("TacklePredictionTime"          , configAvatar.TryGetvalue("TacklePredictionTime"           ) );
      SetConstant("PressingPredictionTime"        , configAvatar.TryGetvalue("PressingPredictionTime"         ) );
      SetConstant("BlockingPredictionTime"        , configAvatar.TryGetvalue("BlockingPredictionTime"         ) );
      SetConstant("SqrGoalRangeDistance"          , configAvatar.TryGetvalue("SqrGoalRangeDistance"           ) );
      // For example, a SqrGoalRangeDistance of 16 gives a GoalRangeDistance of 4.
      // HomeBaseReachDistance is derived the same way.
      SetConstant("GoalRangeDistance"             , Mathf.Sqrt(configAvatar.TryGetvalue("SqrGoalRangeDistance")           ) );
      SetConstant("SqrInterceptionDistance"       , configAvatar.TryGetvalue("SqrInterceptionDistance"        ) );
      SetConstant("SlowDistance"                  , configAvatar.TryGetvalue("SlowDistance"                   ) );
      SetConstant("PassMinDistance"               , configAvatar.TryGetvalue("PassMinDistance"                ) );
      SetConstant("PassMaxDistance"               , configAvatar.TryGetvalue("PassMaxDistance"                ) );
      SetConstant("StartTacklingDist"             , configAvatar.TryGetvalue("StartTacklingDist"              ) );
      SetConstant("SqrHomeBaseReachDistance"      , configAvatar.TryGetvalue("SqrHomeBaseReachDistance"       ) );
      SetConstant("HomeBaseReachDistance"         , Mathf.Sqrt(configAvatar.TryGetvalue("SqrHomeBaseReachDistance")       ) );
      SetConstant("GoHomeBlockedTimeOut"          , configAvatar.TryGetvalue("GoHomeBlockedTimeOut"           ) );
      SetConstant("DribbleSafeDistance"           , configAvatar.TryGetvalue("DribbleSafeDistance"            ) );
      SetConstant("PeacefullSqrGoalDist"          , configAvatar.TryGetvalue("PeacefullSqrGoalDist"           ) );
      SetConstant("MakeCornerWaitDuration"        , configAvatar.TryGetvalue("MakeCornerWaitDuration"         ) );
      SetConstant("MakeTouchWaitDuration"         , configAvatar.TryGetvalue("MakeTouchWaitDuration"          ) );
    }

    /// <summary>
    /// Each clock is registered under the enum value's name, with its period taken from the
    /// matching constant. A constant still missing at this point reads as 0.
    /// </summary>
    protected virtual void CreateClocks()
    {
      AddClock(EClockName.Sprint            , GetConstant("SprintClock"                   ) );
      AddClock(EClockName.Tackle            , GetConstant("TackleClock"                   ) );
      AddClock(EClockName.Dribble           , GetConstant("DribbleClock"                  ) );
      AddClock(EClockName.Shoot             , GetConstant("ShootClock"                    ) );
      AddClock(EClockName.Pass              , GetConstant("PassClock"                     ) );
      AddClock(EClockName.Clear             , GetConstant("ClearClock"                    ) );

      AddClock(EClockName.Overflow          , GetConstant("OverflowClock"                 ) );
      AddClock(EClockName.Demark            , GetConstant("DemarkClock"                   ) );

      AddClock(EClockName.Intercept         , GetConstant("InterceptClock"                ) );
    }

    /// <summary>
    /// Picks the baseline state in priority order. It chooses Idle while the team is not in play,
    /// BallHolder when this avatar has the ball or is the AI ball holder, Marking when its team
    /// lacks the ball, and Demarked when a teammate has it. Nothing changes while the brain is
    /// disabled or locked.
    /// </summary>
    public virtual void DefaultState()
    {
      if(!Enable || Locked)
        return;

      if(DoesIdle())
      {
        Idle();
      }
      else if(AvatarControlled.HasTheBall() || BallHolder == this)
      {
        BallHolderState();
      }
      else if(!Team.HasTheBall())
      {
        Marking();
      }
      else
      {
        Demarked();
      }
    }

    public void Demarked()
    {
      if(Locked)
        return;
      Log("Demarked");

      // A substring test on the state type name. Requesting the state that is already running
      // keeps that instance instead of restarting it; the setters below use the same test.
      if(CurrentState == null || !CurrentState.TypeName.Contains("Demarked"))
      {
        ChangeState(new Demarked());
      }
    }

    public void Marking()
    {
      if (Locked)
        return;
      Log("Marking");

      if(CurrentState == null || !CurrentState.TypeName.Contains("Marking"))
      {
        ChangeState(new PassToTen.Ai.Avatar.Marking());
      }
    }

    /// <summary>
    /// Unlike the neighbouring setters, this one ignores Locked, so it can replace the state even
    /// while a lock is set.
    /// </summary>
    public void Idle()
    {
      Log("Idle");
      if(CurrentState == null || !CurrentState.TypeName.Contains("Idle"))
      {
        ChangeState(new PassToTen.Ai.Avatar.Idle());
      }
    }

    public void BallHolderState()
    {
      if(Locked)
        return;
      Log("BallHolder");

      if(CurrentState == null || !CurrentState.TypeName.Contains("BallHolder"))
      {
        ChangeState(new PassToTen.Ai.Avatar.BallHolder());
      }
    }

    public void CatchBall()
    {
      if(Locked)
        return;
      if(CurrentState == null || !CurrentState.TypeName.Contains("CatchBall"))
      {
        ChangeState(new PassToTen.Ai.Avatar.CatchBall());
      }
    }


    public void MakeTouch()
    {
      if(Locked)
        return;
      if(CurrentState == null || !CurrentState.TypeName.Contains("MakeTouch"))
      {
        ChangeState(new PassToTen.Ai.Avatar.MakeTouch());
      }
    }

    /// <summary>
    /// If a MarkPlayer state is already current, only its target is swapped, so the running state
    /// keeps its progress. The state is found through the first MarkPlayer in States.
    /// </summary>
    public void MarkPlayer(AiAvatar playerTarget)
    {
      if(Locked)
        return;
      if(CurrentState == null || !CurrentState.TypeName.Contains("MarkPlayer"))
      {
        Log("MarkPlayer");
        ChangeState(new PassToTen.Ai.Avatar.MarkPlayer(playerTarget));
      }
      else
      {
        Log("MarkPlayer update");
        PassToTen.Ai.Avatar.MarkPlayer state = FindFirstStateOfType(typeof(PassToTen.Ai.Avatar.MarkPlayer).ToString()) as PassToTen.Ai.Avatar.MarkPlayer;
        state.MarkedPlayer = playerTarget;
      }
    }

    public void RecieveTouch()
    {
      if(Locked)
        return;
      if(CurrentState == null || !CurrentState.TypeName.Contains("RecieveTouch"))
      {
        Log("RecieveTouch");
        ChangeState(new PassToTen.Ai.Avatar.RecieveTouch());
      }
    }
  #endregion States

    #region Events
    /// <summary>
    /// Team-ordered moves enable the brain and set the team lock before switching state, and
    /// EndAction does the same. The guarded setters therefore cannot override them until StopGoHome
    /// clears the lock.
    /// </summary>
    public void GoHome(JalbeVio.Event.Event inPlaceEvent)
    {
      Enable            = true;
      LockedByTeam      = true;
      ChangeState(new GoHome(inPlaceEvent));
    }

    public void EndAction(JalbeVio.Event.Event stoppedEvent, bool isEndGame)
    {
      Enable            = true;
      LockedByTeam      = true;
      ChangeState(new EndAction(stoppedEvent, isEndGame));
    }

    /// <summary>
    /// EndAction counts as going home too, so StopGoHome finishes either state.
    /// </summary>
    public bool IsGoingHome()
    {
      if(this.CurrentState is GoHome)
        return true;

      if(this.CurrentState is EndAction)
        return true;

      return false;
    }

    /// <summary>
    /// Clears the team lock before asking the state to send its event, then reports whether there
    /// was anything to stop. The event lock is left as it is.
    /// </summary>
    public bool StopGoHome()
    {
      if(IsGoingHome())
      {
        LockedByTeam = false;

        if(this.CurrentState is GoHome)
          ((GoHome)this.CurrentState).SendEvent();
        else if(this.CurrentState is EndAction)
          ((EndAction)this.CurrentState).SendEvent();
        return true;
      }

      return false;
    }

    public void ReceivePass(float passTime, Vector3 position, Vector3 ballPosition, bool interception)
    {
      // Entry is allowed when unlocked, or when already receiving a pass that is not an
      // interception, so a new pass can retarget the reception in progress. An interception in
      // progress blocks entry while locked. On entry the event lock is set and the brain is
      // enabled; ReceiveCenter follows the same rules.
      if(Locked && !IsReceivingPass())
      {
        JalbeVio.Logger.LogYellow("ReceivePass Locked " + CurrentState + " " + m_LockedByEvent + " " + m_LockedByTeam);
        return;
      }

      LockedByEvent = true;
      Enable        = true;
      Log("ReceivePass");
      ChangeState(new ReceivePass(passTime, position, ballPosition, interception));
    }

    public void ReceiveCenter(float passTime, Vector3 position, Vector3 ballPosition, bool interception)
    {
      if(Locked && !IsReceivingPass())
      {
        JalbeVio.Logger.LogYellow("ReceiveCenter Locked " + CurrentState + " " + m_LockedByEvent + " " + m_LockedByTeam);
        return;
      }

      LockedByEvent = true;
      Enable        = true;
      Log("ReceiveCenter");
      ChangeState(new ReceiveCenter(passTime, position, ballPosition, interception));
    }

    /// <summary>
    /// True only for a reception that is not an interception. IsInterceptingPass is the other half
    /// for the same two states, and both return false for any other state.
    /// </summary>
    public bool IsReceivingPass()
    {
      if(CurrentState == null)
        return false;

      if(CurrentState.TypeName.Contains("ReceivePass"))
        return !((ReceivePass)CurrentState).IsIntercepting();

      if(CurrentState.TypeName.Contains("ReceiveCenter"))
        return !((ReceiveCenter)CurrentState).IsIntercepting();

      return false;
    }
    public bool IsInterceptingPass()
    {
      if (CurrentState == null)
        return false;

      if (CurrentState.TypeName.Contains("ReceivePass"))
        return ((ReceivePass)CurrentState).IsIntercepting();

      if (CurrentState.TypeName.Contains("ReceiveCenter"))
        return ((ReceiveCenter)CurrentState).IsIntercepting();

      return false;
    }

    /// <summary>
    /// Ends either kind of reception, intercepting or not, through the state's own end method. The
    /// locks are not changed here.
    /// </summary>
    public bool StopReceivingPass()
    {
      if(IsReceivingPass() || IsInterceptingPass())
      {
        if(this.CurrentState is ReceivePass)
          ((ReceivePass)this.CurrentState).EndRecievePass();
        else if(this.CurrentState is ReceiveCenter)
          ((ReceiveCenter)this.CurrentState).EndRecieveCenter();
        return true;
      }

      return false;
    }

    /// <summary>
    /// Starts TakeBall only when it is not already running and the brain is both unlocked and
    /// disabled. It then sets the event lock and enables the brain; AbortTakeBall clears that lock
    /// and falls back to DefaultState.
    /// </summary>
    public void TakeBall()
    {
      if(!IsTakingBall())
      {
        if(Locked)
          return;
        if(Enable)
          return;
        LockedByEvent = true;
        Enable        = true;
        ChangeState(new TakeBall());
      }
    }

    public bool IsTakingBall()
    {
      if(CurrentState == null || !CurrentState.TypeName.Contains("TakeBall"))
        return false;

      return true;
    }

    public bool AbortTakeBall()
    {
      if(IsTakingBall())
      {
        m_LockedByEvent = false;
        DefaultState();
        return true;
      }
      return false;
    }

    public void Dodging(AiAvatar threat)
    {
      if(Locked)
        return;
      if(CurrentState == null || !CurrentState.TypeName.Contains("Dodging"))
      {
        Log("Dodging");
        ChangeState(new Dodging(threat.AvatarControlled.Vehicle));
      }
    }

    public void Dribbling()
    {
      if(Locked)
        return;
      if(CurrentState == null || !CurrentState.TypeName.Contains("Dribbling"))
      {
        Log("Dribbling");
        ChangeState(new Dribbling());
      }
    }

    public void Passing(AiAvatar player, bool isCenter)
    {
      if(Locked)
        return;
      if(CurrentState == null || !CurrentState.TypeName.Contains("Passing"))
      {
        Log("Passing");
        ChangeState(new Passing(player, isCenter));
      }
    }

    /// <summary>
    /// A second request while Tackling is current only replaces the target of the existing state.
    /// </summary>
    public virtual void Tackling(AiAvatar target)
    {
      if(Locked)
        return;
      if(CurrentState == null || !CurrentState.TypeName.Contains("Tackling"))
      {
        Log("Tackling");
        ChangeState(new Tackling(target.AvatarControlled));
      }
      else
      {
        Log("Tackling update");
        Tackling state = FindFirstStateOfType(typeof(Tackling).ToString()) as Tackling;
        state.Target = target.AvatarControlled;
      }
    }

    public void Blocking()
    {
      if(Locked)
        return;
      if(CurrentState == null || !CurrentState.TypeName.Contains("Blocking"))
      {
        Log("Blocking");
        ChangeState(new Blocking());
      }
    }

    public void Demarking(IAvatar playerToHelp)
    {
      if(Locked)
        return;
      if(CurrentState == null || !CurrentState.TypeName.Contains("Demarking"))
      {
        Log("Demarking");
        ChangeState(new Demarking(playerToHelp));
      }
    }

    /// <summary>
    /// A repeated request while Intercepting is current passes the new player to the running state
    /// through SetPlayers, instead of restarting it.
    /// </summary>
    public void Intercepting(AiAvatar player)
    {
      if(Locked)
        return;
      if(CurrentState == null || !CurrentState.TypeName.Contains("Intercepting"))
      {
        Log("Intercepting");
        ChangeState(new Intercepting(player));
      }
      else
      {
        Log("Intercepting update");
        Intercepting state = FindFirstStateOfType(typeof(Intercepting).ToString()) as Intercepting;
        state.SetPlayers(player);
      }
    }
    #endregion Event

    #region Functions
    public AiAvatar WhoToGiveTheBall(EPassType passType)
    {
      bool isCenter;
      return WhoToGiveTheBall(passType, out isCenter);
    }
		/// <summary>
		/// isCenter tells which list the returned avatar came from. Retreat and ByDefault prefer a
		/// ground pass and fall back to a center, while Tactical and Pressing do the reverse.
		/// WhoToPass has no Retreat case, so Retreat always ends up in WhoToCenter with isCenter
		/// true. When the fallback also finds no one, the result is null with isCenter describing
		/// the fallback list.
		/// </summary>
		public AiAvatar WhoToGiveTheBall(EPassType passType, out bool isCenter)
		{
			AiAvatar passTarget = null;
			switch(passType)
			{
				case EPassType.Retreat:
				case EPassType.ByDefault:
					passTarget = WhoToPass(passType);
					if(passTarget == null)
          {
            isCenter = true;
            return WhoToCenter(passType);
          }
					isCenter = false;
          return passTarget;
				case EPassType.Tactical:
				case EPassType.Pressing:
					passTarget = WhoToCenter(passType);
					if(passTarget == null)
          {
            isCenter = false;
            return WhoToPass(passType);
          }
					isCenter = true;
          return passTarget;
				default:
					break;
			}
			isCenter = false;
			return null;
		}

    public AiAvatar WhoToPass(EPassType passType)
    {
      // Returns null while CouldPass is false, that is, until the pass timer has run past
      // SenseTime.
      if(!CouldPass())
        return null;

      switch(passType)
      {
        case EPassType.ByDefault:
          if(m_PassTargets.Count > 0)
            return m_PassTargets[0];
          return null;

        // Starts from the passer's own squared distance to its home position, so only a target
        // closer to that spot than the passer qualifies. For example, a passer 5 units from home
        // (25) with targets at 4 and 6 units (16 and 36) picks the 4-unit one. With no closer
        // target the result is null.
        case EPassType.Tactical:
          float bestRatio = (HomePosition - Position).sqrMagnitude;
          AiAvatar tactical = null;
          foreach(var target in m_PassTargets)
          {
            float targetDiff = (HomePosition - target.Position).sqrMagnitude;
            if(targetDiff < bestRatio)
            {
              bestRatio = targetDiff;
              tactical = target;
            }
          }
          return tactical;

        // Picks the target most in line with the facing direction. Starting at −1 admits any
        // target not exactly behind, and the first of several equal scores wins.
        case EPassType.Pressing:
          float bestScal = -1;
          AiAvatar pressing = null;
          foreach(var target in m_PassTargets)
          {
            float Targetscal = Vector3.Dot((target.Position - Position).NormalizedSafe(), AvatarControlled.Forward);
            if(Targetscal > bestScal)
            {
              bestScal = Targetscal;
              pressing = target;
            }
          }
          return pressing;
      }

      return null;
    }

    /// <summary>
    /// Uses the same rankings as WhoToPass over the center list, plus Retreat, but without the
    /// CouldPass check.
    /// </summary>
    public AiAvatar WhoToCenter(EPassType passType)
    {
      switch(passType)
      {
        case EPassType.ByDefault:
          if(m_CenterTargets.Count > 0)
            return m_CenterTargets[0];
          return null;

        case EPassType.Tactical:
          float bestRatio = (HomePosition - Position).sqrMagnitude;
          AiAvatar tactical = null;
          foreach(var target in m_CenterTargets)
          {
            float targetDiff = (HomePosition - target.Position).sqrMagnitude;
            if(targetDiff < bestRatio)
            {
              bestRatio = targetDiff;
              tactical = target;
            }
          }
          return tactical;

        case EPassType.Pressing:
          float bestScal = -1;
          AiAvatar pressing = null;
          foreach(var target in m_CenterTargets)
          {
            float Targetscal = Vector3.Dot((target.Position - Position).NormalizedSafe(), AvatarControlled.Forward);
            if(Targetscal > bestScal)
            {
              bestScal = Targetscal;
              pressing = target;
            }
          }
          return pressing;

        // Returns the first center target on the passer's own side along x: smaller x when the
        // team plays from the left, larger x otherwise. The result is null when none qualifies.
        case EPassType.Retreat:
          if(Team.IsLeftSide)
            return m_CenterTargets.Find(T => T.Position.x < Position.x);
          else
            return m_CenterTargets.Find(T => T.Position.x > Position.x);

        default:
          return null;
      }
    }

    /// <summary>
    /// Blocking, pass interception and tackling all count here. IsCatchingBall shares the last two.
    /// </summary>
    public bool IsBlocking()
    {
      if(CurrentState != null)
      {
        if(CurrentState.TypeNameClean.Contains("Blocking"))
          return true;
        if(CurrentState.TypeNameClean.Contains("InterceptPass"))
          return true;
        if(CurrentState.TypeNameClean.Contains("Tackling"))
          return true;
      }
      return false;
    }

    public bool IsCatchingBall()
    {
      if(CurrentState != null)
      {
        if(CurrentState.TypeNameClean.Contains("CatchBall"))
          return true;
        if(CurrentState.TypeNameClean.Contains("InterceptPass"))
          return true;
        if(CurrentState.TypeNameClean.Contains("Tackling"))
          return true;
      }
      return false;
    }

    /// <summary>
    /// The avatar idles when there is no team brain or team state, or while the team is in a
    /// formation, waiting or phase state. DefaultState checks this first.
    /// </summary>
    public bool DoesIdle()
    {
      if(m_AiTeam == null)
        return true;

      if(m_AiTeam.CurrentState == null)
        return true;

      if(m_AiTeam.CurrentState is PassToTen.Ai.Team.MatchToFormation)
        return true;

      if(m_AiTeam.CurrentState is PassToTen.Ai.Team.Waiting)
        return true;

      if(m_AiTeam.CurrentState is PassToTen.Ai.Team.PhaseTeamState)
        return true;

      return false;
    }

    /// <summary>
    /// Returns the first opponent standing near the straight line from this avatar to target, or
    /// null when the lane is open.
    /// </summary>
    public IAvatar HaveNothingBetweenMeAnd(Vector3 target)
    {
      // An opponent blocks only when GetSqrDistance reports it between the endpoints and its
      // squared distance is under (2 × radius)². For example, a radius of 0.5 gives 1, meaning
      // within 1 unit of the line. The first such opponent in array order is returned, not the
      // nearest.
      bool isBetween = false;
      float minimumSqrDistance;
      Vector3 closestPointOnSegment;

      for(int i = 0; i < OpponentTeam.Avatars.Length; ++i)
      {
        float currentSqrDist = JalbeVio.Matht.GetSqrDistance(AvatarControlled.Position, target, OpponentTeam.Avatars[i].Position, out isBetween, out minimumSqrDistance, out closestPointOnSegment);

        if (isBetween && (currentSqrDist < (AvatarControlled.Vehicle.Radius * AvatarControlled.Vehicle.Radius * 4)))
        {
          return AvatarControlled.Team.OpponentTeam.Avatars[i];
        }
      }

      return null;
    }

    /// <summary>
    /// Runs the same lane test toward another avatar's position; null means the lane is open.
    /// </summary>
    public IAvatar CanShareBallWith(IAvatar avatar)
    {
      return HaveNothingBetweenMeAnd(avatar.Position);
    }

    /// <summary>
    /// Fails when an opponent stands within SqrPassMargin of the lane, or when the receiver stands
    /// outside the field.
    /// </summary>
    public bool CanPassTo(AiAvatar otherAvatar)
    {
      for(int i = 0; i < OpponentTeam.Avatars.Length; ++i)
      {
        if(!IsPassPossibleBetWeen(AvatarControlled.Position, otherAvatar.Position, OpponentTeam.Avatars[i].Position))
        {
          return false;
        }

        if(Field.IsPositionOutField(otherAvatar.Position))
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Works like CanPassTo but on SenseFuturePosition for the passer, the receiver and every
    /// opponent AI. It therefore reads the positions refreshed in each avatar's UpdatePredictions.
    /// </summary>
    public bool WillBeThePassPossibleBetween(AiAvatar otherAvatar)
    {
      for(int i = 0; i < OpponentTeam.AiBrain.AvatarsAi.Count; ++i)
      {
        if(!IsPassPossibleBetWeen(SenseFuturePosition, otherAvatar.SenseFuturePosition, OpponentTeam.AiBrain.AvatarsAi[i].SenseFuturePosition))
        {
          return false;
        }

        if(Field.IsPositionOutField(otherAvatar.SenseFuturePosition))
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Returns false when the obstacle's closest point lies between the endpoints and its squared
    /// distance is below SqrPassMargin. An obstacle beyond either end does not block.
    /// </summary>
    public bool IsPassPossibleBetWeen(Vector3 positionA, Vector3 positionB, Vector3 possibleObstacle)
    {
      bool isBetween = false;
      float minimumSqrDistance;
      Vector3 closestPointOnSegment;

      float currentSqrDist = JalbeVio.Matht.GetSqrDistance(positionA, positionB, possibleObstacle, out isBetween, out minimumSqrDistance, out closestPointOnSegment);

      if(isBetween && currentSqrDist < GetConstant("SqrPassMargin"))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Refuses while locked, so a team or event task is not cut off. Returns whether Enable was
    /// cleared.
    /// </summary>
    public bool TryDisable()
    {
      if(!Locked)
      {
        Enable = false;
        return true;
      }
      return false;
    }

    /// <summary>
    /// A missing key logs an error and yields 0, which quietly turns thresholds off. For example,
    /// with SenseTime missing, CouldPass holds as soon as m_PassTime is positive.
    /// </summary>
    public float GetConstant(string key)
    {
      if(m_Constants.ContainsKey(key))
      {
        return m_Constants[key];
      }
      JalbeVio.Logger.LogRed("Error", "MissingAI Tweak Value : " + key);
      return 0;
    }

    /// <summary>
    /// Stores base × (1 + modulate × level), adding or overwriting the key. For example, base 2
    /// with modulate −0.9 at level 1 gives 2 × 0.1 = 0.2, and modulate 2 at level 1 triples the
    /// base.
    /// </summary>
    public void SetConstant(string key, float baseValue, float modulate, float level)
    {
      if(m_Constants.ContainsKey(key))
      {
        m_Constants[key] = baseValue * (1.0f + modulate * level);
        return;
      }

      m_Constants.Add(key, baseValue * (1.0f + modulate * level));
    }

    /// <summary>
    /// Plain add-or-overwrite, used for the difficulty-independent constants.
    /// </summary>
    public void SetConstant(string key, float value)
    {
      if(m_Constants.ContainsKey(key))
      {
        m_Constants[key] = value;
        return;
      }
      m_Constants.Add(key, value);
    }

    /// <summary>
    /// Messages from the ball holder go to the BallHolder channel with the team identifier and
    /// name. All others go to AiAvatar with the team name, avatar name and post.
    /// </summary>
    public void Log(string outMessage)
    {
      if(AvatarControlled.HasTheBall())
      {
        JalbeVio.Logger.Log("BallHolder", AvatarControlled.Team.TeamIdentifier + " " + AvatarControlled.Name + " " + outMessage);
      }
      else
      {
        JalbeVio.Logger.Log("AiAvatar", AvatarControlled.Team.TeamName + " " + AvatarControlled.AvatarName + " " + m_AvatarControlled.Post.ToString() + " : " + outMessage);
      }
    }

    /// <summary>
    /// Logs the avatar and then each state type name in States under WarnAI. Logs nothing when
    /// States is null.
    /// </summary>
    public void Dump()
    {
      if(States!=null)
      {
        JalbeVio.Logger.LogYellow("WarnAI", AvatarControlled.Team.TeamName + " " + AvatarControlled.AvatarName + " " + m_AvatarControlled.Post.ToString());
        foreach(AvatarState state in States)
        {
          JalbeVio.Logger.LogYellow("WarnAI", state.TypeNameClean);
        }
      }
    }

    /// <summary>
    /// Turns every steer off except two: containment is switched on, and obstacle avoidance is left
    /// as it is. Looking is disabled as well, and the home-position, wander, separation and freeing
    /// steers are switched through their properties.
    /// </summary>
    public void SteersOff()
    {
      m_DirectionSteer.Active       = false;
      Replacment                    = false;
      Wander                        = false;
      Separation                    = false;
      Freeing                       = false;

      m_SeekSteer.Active            = false;
      m_FleeSteer.Active            = false;
      m_ArrivalSteer.Active         = false;
      m_PursuitSteer.Active         = false;
      m_EvasionSteer.Active         = false;
      m_AvoidanceSteer.Active       = false;
      m_UnalignmentSteer.Active     = false;
      Containment                   = true;

      AvatarControlled.Vehicle.LookEnabled = false;
    }

    /// <summary>
    /// The enum overloads forward the value's name to the string-keyed clocks of the base class.
    /// </summary>
    public bool GetClock(EClockName key)
    {
      return GetClock(key.ToString());
    }

    public void ResetClock(EClockName key)
    {
      ResetClock(key.ToString());
    }

    /// <summary>
    /// Moves the home marker straight to its target, skipping the smoothing in Update.
    /// </summary>
    public void SetInstantHomePosition()
    {
      m_HomePosition.position = m_TargetHomePosition;
    }

    #region Update Cast has to Disapear
    /// <summary>
    /// Per-tick refresh of what this avatar perceives. The target lists are rebuilt before
    /// UpdatePassing reads their count. UpdatePredictions runs last, so the target pass uses the
    /// future positions from the previous call.
    /// </summary>
    public void UpdateAvatarsinformations(float deltaTime)
    {
      UpdatePassAndCenterTarget();
      UpdatePassing(deltaTime);
      UpdateMarking(deltaTime);
      UpdatePredictions(deltaTime);
    }
    #endregion Update Cast has to Disapear

    #region Actions
    /// <summary>
    /// True only while the team's special skill is enabled and this avatar is the AI ball holder.
    /// The skill then covers one action: dribble for three teams, shoot for three and pass for one.
    /// Values that are not playable skills log an error, and EasternIceCubes falls to the default
    /// false.
    /// </summary>
    public bool IsMySpecialSkill(MelvoNia.Constants.Game.EAction action)
    {
      if(Team.IsSpecialSkillEnabled() && AiBallHolder == this)
      {
        switch(AvatarControlled.SpecialSkillAvailable())
        {
          case MelvoNia.Constants.Game.ETeam.IntentionalFoolers:
          case MelvoNia.Constants.Game.ETeam.PinkGang:
          case MelvoNia.Constants.Game.ETeam.Granates:
            return action == MelvoNia.Constants.Game.EAction.Dribble;

          case MelvoNia.Constants.Game.ETeam.Stripped:
          case MelvoNia.Constants.Game.ETeam.RollingPlayers:
          case MelvoNia.Constants.Game.ETeam.Tanneds:
            return action == MelvoNia.Constants.Game.EAction.Shoot;

          case MelvoNia.Constants.Game.ETeam.Unibrownies:
            return action == MelvoNia.Constants.Game.EAction.Pass;

          case MelvoNia.Constants.Game.ETeam.Ultimate:
          case MelvoNia.Constants.Game.ETeam.Count:
          case MelvoNia.Constants.Game.ETeam.Common:
          case MelvoNia.Constants.Game.ETeam.Unibrownies_Test:
            JalbeVio.Logger.LogYellow("Error", "It seems there is a problem with special skill : " + AvatarControlled.SpecialSkillAvailable());
            return false;

          default:
            return false;
        }
      }

      return false;
    }

    /// <summary>
    /// Resets the Sprint clock, then sets speed 1.5, above Run's 1.0.
    /// </summary>
    public void Sprint()
    {
      ResetClock(EClockName.Sprint.ToString());
      Log("Sprint");
      AvatarControlled.Vehicle.SetSpeed(1.5f);
    }

    public void DontMove()
    {
      AvatarControlled.Vehicle.SetSpeed(0.0f);
    }

    public void JustTurnYourself()
    {
      AvatarControlled.Vehicle.SetSpeed(0.05f);
    }

    /// <summary>
    /// With atLeast, SetMinSpeed is used instead of SetSpeed. The Walk, Trots and Run overloads
    /// follow the same pattern with their own values.
    /// </summary>
    public void JustTurnYourself(bool atLeast)
    {
      if(atLeast)
        AvatarControlled.Vehicle.SetMinSpeed(0.05f);
      else
        AvatarControlled.Vehicle.SetSpeed(0.05f);
    }

    public void Walk()
    {
      AvatarControlled.Vehicle.SetSpeed(GetConstant("WalkSpeed"));
    }

    public void Walk(bool atLeast)
    {
      if(atLeast)
        AvatarControlled.Vehicle.SetMinSpeed(GetConstant("WalkSpeed"));
      else
        AvatarControlled.Vehicle.SetSpeed(GetConstant("WalkSpeed"));
    }

    public void Trots()
    {
      AvatarControlled.Vehicle.SetSpeed(GetConstant("TrotsSpeed"));
    }

    public void Trots(bool atLeast)
    {
      if(atLeast)
        AvatarControlled.Vehicle.SetMinSpeed(GetConstant("TrotsSpeed"));
      else
        AvatarControlled.Vehicle.SetSpeed(GetConstant("TrotsSpeed"));
    }

    public void Run()
    {
      AvatarControlled.Vehicle.SetSpeed(1.0f);
    }

    public void Run(bool atLeast)
    {
      if(atLeast)
        AvatarControlled.Vehicle.SetMinSpeed(1.0f);
      else
        AvatarControlled.Vehicle.SetSpeed(1.0f);
    }

    /// <summary>
    /// Restarts the Dribble clock before handing the direction to the avatar.
    /// </summary>
    public void Dribble(Vector3 direction)
    {
      ResetClock(EClockName.Dribble);
      Log("Dribble");
      AvatarControlled.Dribble(direction);
    }

    public virtual void PreparePass(AiAvatar target, bool isCenter)
    {
      // Pass power grows with distance relative to half the field width. For example, 10 units on
      // a field 40 wide gives 10 × 2 / 40 = 0.5.
      float passPower = (target.Position - Position).magnitude * 2.0f / Field.FieldSize.x;
      // Outside a team phase the power is jittered by ±0.1 and clamped to 0..1. Inside a phase the
      // raw value is used without clamping.
      if(!AiTeam.IsInPhase())
      {
        passPower = UnityEngine.Random.Range(passPower - 0.1f, passPower + 0.1f);
        passPower = Mathf.Clamp(passPower, 0.0f, 1.0f);
      }

      IAvatar targetAvatar = target.AvatarControlled;
      AvatarControlled.PreparePass(ref targetAvatar, passPower, isCenter ? MelvoNia.Constants.Game.EPassType.Center : MelvoNia.Constants.Game.EPassType.Normal);
    }

    public void Pass()
    {
      ResetClock(EClockName.Pass.ToString());
      Log("Pass");
      AvatarControlled.Pass();
    }

    public void Tackle(Vector3 direction)
    {
      ResetClock(EClockName.Tackle.ToString());
      Log("Tackle");
      // The direction is flattened to the ground plane and normalised before the tackle.
      direction.y = 0.0f;
      direction = direction.NormalizedSafe();
      AvatarControlled.Tackle(direction);
    }

    /// <summary>
    /// Seconds this avatar has been the AI ball holder, counted in UpdatePredictions.
    /// </summary>
    public float TimeSinceHasTheBall()
    {
      return m_BallHolderTime;
    }

    /// <summary>
    /// CouldPass holds once the avatar has held the ball with targets for longer than SenseTime,
    /// and IsPassing once it has been passing for longer than SenseTime. For example, with
    /// SenseTime 0.25 and ticks of 0.1 s, CouldPass turns true on the third tick (0.3).
    /// </summary>
    public bool CouldPass()
    {
      return m_PassTime > GetConstant("SenseTime");
    }

    public bool IsPassing()
    {
      return m_PassTime < -GetConstant("SenseTime");
    }

    public float PassTime()
    {
      return m_PassTime;
    }

    /// <summary>
    /// These queries follow the sign convention of UpdateMarking. A positive timer means a
    /// predicted change and a negative one a current condition, each counted once it lasts beyond
    /// SenseTime. WillBeMarked uses its own WillMarkedSenseTime threshold instead.
    /// </summary>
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
      return m_MarkedTime > GetConstant("WillMarkedSenseTime");
    }

    public bool IsMarked()
    {
      return m_MarkedTime < -GetConstant("SenseTime");
    }

    /// <summary>
    /// True once the vehicle speed has stayed roughly zero for longer than SenseTime.
    /// </summary>
    public bool IsInIdle()
    {
      return m_IdleTime > GetConstant("SenseTime");
    }
    #endregion Actions

    #region Update Utility
    /// <summary>
    /// Edits the two lists in place instead of clearing them, so a teammate no branch matches keeps
    /// whatever membership it had. SenseIsCenter decides which list a teammate belongs to, based on
    /// its distance from this passer. Its entry in the other list is dropped first.
    /// </summary>
    private void UpdatePassAndCenterTarget()
    {
      float sqrDist;
      float sqrDistFuture;

      foreach(AiAvatar friend in AiTeam.AvatarsAi)
      {
        // Skips this avatar itself, and any avatar with the same name.
        if(friend.Equals(this) || AvatarControlled.Name == friend.AvatarControlled.Name)
          continue;

        // Stunned or vanished teammates are removed from both lists.
        if(friend.AvatarControlled.IsStunned() || friend.AvatarControlled.IsVanished())
        {
          RemoveAvatarToTargetList(friend, friend.SenseIsCenter(this));
          RemoveAvatarToTargetList(friend, !friend.SenseIsCenter(this));
          continue;
        }

        RemoveAvatarToTargetList(friend, !friend.SenseIsCenter(this));

        sqrDist       = (friend.Position               - this.Position      ).sqrMagnitude;
        sqrDistFuture = (friend.SenseFuturePosition    - m_SenseFuturePosition     ).sqrMagnitude;

        // A teammate that has been free for a while is judged on current positions.
        if(friend.IsDemarked())
        {
          if(friend.WillBeMarked())
          {
            RemoveAvatarToTargetList(friend, friend.SenseIsCenter(this));
            continue;
          }

          if(!CanPassTo(friend))
          {
            RemoveAvatarToTargetList(friend, friend.SenseIsCenter(this));
            continue;
          }

          // A center-range teammate goes to the center list when its squared distance is under
          // PassMaxDistance and beyond CenterMinDistance. If it is closer but still beyond
          // PassMinDistance, it goes to the pass list instead. For example, with CenterMinDistance
          // 100, PassMinDistance 16 and difficulty 1, a teammate 8 units away (64) goes to the
          // pass list.
          if(friend.SenseIsCenter(this))
          {
            if(sqrDist < GetConstant("PassMaxDistance"))
            {
              if(sqrDist > GetConstant("CenterMinDistance"))
              {
                AddAvatarToTargetList(friend, true);
                continue;
              }
              else  if(sqrDist > GetConstant("PassMinDistance"))
              {
                AddAvatarToTargetList(friend, false);
                continue;
              }
            }
          }
          else if(sqrDist.IsBetween(GetConstant("PassMinDistance"), GetConstant("PassMaxDistance")))
          {
            AddAvatarToTargetList(friend, friend.SenseIsCenter(this));
            continue;
          }
          // A teammate out of range in either case is removed from its list.
          RemoveAvatarToTargetList(friend, friend.SenseIsCenter(this));
          continue;
        }

        // A teammate about to get free is judged on predicted positions. Out of range, it stays in
        // whichever list it was already in.
        if(friend.WillBeDemarked())
        {
          if(!WillBeThePassPossibleBetween(friend))
          {
            RemoveAvatarToTargetList(friend, friend.SenseIsCenter(this));
            continue;
          }

          if(friend.SenseIsCenter(this))
          {
            if(sqrDistFuture < GetConstant("PassMaxDistance"))
            {
              if(sqrDistFuture > GetConstant("CenterMinDistance"))
              {
                AddAvatarToTargetList(friend, true);
              }
              else  if(sqrDistFuture > GetConstant("PassMinDistance"))
              {
                AddAvatarToTargetList(friend, false);
              }
            }
          }
          else if(sqrDistFuture.IsBetween(GetConstant("PassMinDistance"), GetConstant("PassMaxDistance")))
          {
            AddAvatarToTargetList(friend, friend.SenseIsCenter(this));
          }
          continue;
        }

        // A marked teammate is removed unless it will soon be free, its predicted distance is in
        // range and the predicted lane is open. Passing all three checks leaves its membership
        // unchanged.
        if(friend.IsMarked())
        {
          if(!friend.WillBeDemarked())
          {
            RemoveAvatarToTargetList(friend, friend.SenseIsCenter(this));
            continue;

          }

          if(!sqrDistFuture.IsBetween(GetConstant("PassMinDistance"), GetConstant("PassMaxDistance")))
          {
            RemoveAvatarToTargetList(friend, friend.SenseIsCenter(this));
            continue;
          }

          if(!WillBeThePassPossibleBetween(friend))
          {
            RemoveAvatarToTargetList(friend, friend.SenseIsCenter(this));
            continue;
          }
        }
      }
    }

    private void AddAvatarToTargetList(AiAvatar avatar, bool inCenterList)
    {
      if(inCenterList)
      {
        if(!m_CenterTargets.Contains(avatar))
          m_CenterTargets.Add(avatar);
      }
      else
      {
        if(!m_PassTargets.Contains(avatar))
          m_PassTargets.Add(avatar);
      }
    }

    /// <summary>
    /// Removing an avatar that is not in the list has no effect.
    /// </summary>
    private void RemoveAvatarToTargetList(AiAvatar avatar, bool inCenterList)
    {
      if(inCenterList)
      {
        m_CenterTargets.Remove(avatar);
      }
      else
      {
        m_PassTargets.Remove(avatar);
      }
    }

    /// <summary>
    /// While passing, the timer goes negative and keeps falling. While holding the ball with at
    /// least one pass target, it rises from 0. Holding with no targets, or not holding the ball,
    /// resets it to 0. The Min and Max calls clamp at 0, so switching between passing and holding
    /// restarts the count from zero.
    /// </summary>
    private void UpdatePassing(float time)
    {
      if(AvatarControlled.HasTheBall())
      {
        if(AvatarControlled.IsPassing())
        {
          m_PassTime = Mathf.Min(m_PassTime - time, 0);
        }
        else
        {
          if(m_PassTargets.Count > 0)
          {
            m_PassTime = Mathf.Max(0, m_PassTime + time);
          }
          else
          {
            m_PassTime = 0.0f;
          }
        }
      }
      else
      {
        m_PassTime = 0.0f;
      }
    }

    private void UpdateMarking(float time)
    {
      // Marking is not updated until the nearest-enemy list has at least one entry.
      if(ClosestEnnemies == null || ClosestEnnemies.Count == 0)
        return;

      // The current distance is the lowest key of the sorted enemy list. The predicted distance is
      // the squared distance between this avatar and the nearest enemy, both projected
      // SensePredictionTime ahead.
      float ennemyDist   = ClosestEnnemies.Keys[0];
      float currentDist  = (AvatarControlled.Vehicle.PredictFuturePosition(GetConstant("SensePredictionTime")) - ClosestEnnemy.AvatarControlled.Vehicle.PredictFuturePosition(GetConstant("SensePredictionTime"))).sqrMagnitude;
      // When not marked now, the demarked timer falls below 0 and keeps counting, and the marked
      // timer rises only while the prediction puts the enemy inside marking distance, otherwise it
      // resets. The marked-now branch mirrors this. For example, with SqrMarkingDistance 4, key 9
      // and predicted 2, the demarked timer keeps falling while the marked timer rises, so
      // IsDemarked and WillBeMarked can both hold.
      if(ennemyDist > GetConstant("SqrMarkingDistance"))
      {
        m_DemarkedTime = Mathf.Min(m_DemarkedTime - time, 0);
        if(currentDist < GetConstant("SqrMarkingDistance"))
        {
          m_MarkedTime = Mathf.Max(0, m_MarkedTime + time);
        }
        else
        {
          m_MarkedTime = 0;
        }
      }
      else
      {
        m_MarkedTime = Mathf.Min(m_MarkedTime - time, 0);
        if(currentDist > GetConstant("SqrMarkingDistance"))
        {
          m_DemarkedTime = Mathf.Max(0, m_DemarkedTime + time);
        }
        else
        {
          m_DemarkedTime = 0;
        }
      }
    }

    /// <summary>
    /// Ball-holding time accumulates while this avatar is the AI ball holder. The future position
    /// is refreshed for the lane checks of other avatars. Idle time accumulates while
    /// MoreOrLessEquals finds the speed about zero.
    /// </summary>
    private void UpdatePredictions(float time)
    {
      if(AiBallHolder == this)
      {
        m_BallHolderTime += time;
      }
      else
      {
        m_BallHolderTime = 0.0f;
      }

      m_SenseFuturePosition = AvatarControlled.Vehicle.PredictFuturePosition(GetConstant("SensePredictionTime"));

      if(JalbeVio.Matht.MoreOrLessEquals(AvatarControlled.Vehicle.Speed, 0))
      {
        m_IdleTime += time;
      }
      else
      {
        m_IdleTime = 0.0f;
      }
    }
    #endregion Update Utility

    #region Debug information
    /// <summary>
    /// Green while the home-position steer is active, red otherwise. The tall thin cube marks the
    /// home spot, and a line joins it to the avatar.
    /// </summary>
    private void DisplayHomePosition()
    {
      if (Replacment)
        Gizmos.color = Color.green;
      else
        Gizmos.color = Color.red;

      Gizmos.DrawCube(HomePosition, new Vector3(0.1f, 3.5f, 0.1f));

      Gizmos.DrawLine(HomePosition, Position);
    }

    /// <summary>
    /// Draws one bar per stat along +x, each as long as the stat value, at the heights the OnGUI
    /// labels use.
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
      Gizmos.DrawLine(Position + Vector3.up , Position + Vector3.up + Vector3.right * AvatarControlled.Stats.Aggressivity);
    }

    /// <summary>
    /// Draws nested rings: 0.5 when the team has the ball, 1 when this avatar has it, and 1.5 when
    /// it is the AI ball holder. They are red when no one holds the ball.
    /// </summary>
    private void AvatarShowHasTheBall()
    {
      if(BallHolder == null)
        Gizmos.color = Color.red;
      else
        Gizmos.color = Color.green;
      if(Team.HasTheBall())
      {
        Gizmos.DrawWireSphere(Position, 0.5f);
      }

      if(AvatarControlled.HasTheBall())
      {
        Gizmos.DrawWireSphere(Position, 1);
      }

      if(AiBallHolder == this)
      {
        Gizmos.DrawWireSphere(Position, 1.5f);
      }
    }

    private void DisplayAvatarStateGizmos()
    {
      if(CurrentState != null)
      {
        ((AvatarState)CurrentState).OnDrawGizmos();
      }
    }

    /// <summary>
    /// Cubes show the marked timer and spheres show the demarked timer. Yellow marks the negative
    /// (current) side, and red or green the positive (predicted) side. Each is sized by the timer
    /// divided by SenseTime, clamped to 0..1.
    /// </summary>
    private void DisplayAvatarInformations()
    {
      Vector3 offset = Vector3.up * 0.5f;

      if ((Team.HasTheBall() || AiTeam.ActionInProgress))
      {
        if(m_MarkedTime < 0)
        {
          Gizmos.color = Color.yellow;
          Gizmos.DrawWireCube(Position + offset, Vector3.one * Mathf.Clamp01(-m_MarkedTime / GetConstant("SenseTime")));
        }
        else if(m_MarkedTime > 0)
        {
          Gizmos.color = Color.red;
          Gizmos.DrawWireCube(Position + offset, Vector3.one * Mathf.Clamp01(m_MarkedTime / GetConstant("SenseTime")));
        }

        if(m_DemarkedTime < 0)
        {
          Gizmos.color = Color.yellow;
          Gizmos.DrawWireSphere(Position + offset, 0.5f * Mathf.Clamp01(-m_DemarkedTime / GetConstant("SenseTime")));
        }
        else if(m_DemarkedTime > 0)
        {
          Gizmos.color = Color.green;
          Gizmos.DrawWireSphere(Position + offset, 0.5f * Mathf.Clamp01(m_DemarkedTime / GetConstant("SenseTime")));
        }
      }

      if(AvatarControlled == BallHolder && m_PassTime > 0)
      {
        foreach(AiAvatar passTarget in m_PassTargets)
        {
          Gizmos.color = Color.blue;
          // Arrows toward each pass target grow as m_PassTime approaches SenseTime. Vector3.Lerp
          // clamps its factor, so past that point they stay at full length.
          JalbeVio.GizmosTools.DrawArrow(1, Position + offset, Vector3.Lerp(Position + offset, passTarget.Position + offset, m_PassTime / GetConstant("SenseTime")), 0.2f);
        }
      }
    }

    /// <summary>
    /// Draws a sphere around the avatar whose index DisplayAvatarFSM selects.
    /// </summary>
    private void DisplayAvatarFSM()
    {
      if (DataTable.Avatars[DebugComponent_AI.DisplayAvatarFSM] == AvatarControlled)
      {
        Gizmos.DrawWireSphere(Position, 1.0f);
      }
    }
    #endregion Debug information
    #endregion Functions
    #region Steering
    /// <summary>
    /// Applies the skill's decorator to every avatar of the team, this one included, through each
    /// builder's shared Instance. Values that are not playable skills log an error and decorate
    /// nothing.
    /// </summary>
    protected void InflateAvatarBehaviour(MelvoNia.Constants.Game.ETeam specialSkill)
    {
      foreach(IAvatar avatar in AvatarControlled.Team.Avatars)
      {
        switch(specialSkill)
        {
          case MelvoNia.Constants.Game.ETeam.EasternIceCubes:
            avatar.DecorateBehaviour(PassToTen.Avatar.AvatarDecoratorEasternIceCubesSS.Builder.Instance);
            break;

          case MelvoNia.Constants.Game.ETeam.Granates:
            avatar.DecorateBehaviour(PassToTen.Avatar.AvatarDecoratorGranatesSS.Builder.Instance);
            break;

          case MelvoNia.Constants.Game.ETeam.IntentionalFoolers:
            avatar.DecorateBehaviour(PassToTen.Avatar.AvatarDecoratorIntentionalFoolersSS.Builder.Instance);
            break;

          case MelvoNia.Constants.Game.ETeam.PinkGang:
            avatar.DecorateBehaviour(PassToTen.Avatar.AvatarDecoratorPinkGangSS.Builder.Instance);
            break;

          case MelvoNia.Constants.Game.ETeam.RollingPlayers:
            avatar.DecorateBehaviour(PassToTen.Avatar.AvatarDecoratorRollingPlayersSS.Builder.Instance);
            break;

          case MelvoNia.Constants.Game.ETeam.Stripped:
            avatar.DecorateBehaviour(PassToTen.Avatar.AvatarDecoratorStrippedSS.Builder.Instance);
            break;

          case MelvoNia.Constants.Game.ETeam.Tanneds:
            avatar.DecorateBehaviour(PassToTen.Avatar.AvatarDecoratorTannedsSS.Builder.Instance);
            break;

          case MelvoNia.Constants.Game.ETeam.Unibrownies:
            avatar.DecorateBehaviour(PassToTen.Avatar.AvatarDecoratorUnibrowniesSS.Builder.Instance);
            break;

          case MelvoNia.Constants.Game.ETeam.Ultimate:
          case MelvoNia.Constants.Game.ETeam.Common:
          case MelvoNia.Constants.Game.ETeam.Count:
          case MelvoNia.Constants.Game.ETeam.Unibrownies_Test:
            JalbeVio.Logger.LogYellow("Error", "It seems there is a problem with special skill : " + specialSkill);
            break;
        }
      }
    }

    private bool MustActiveSpecialSkill()
    {
      // The skill is considered only when the team can activate it and this avatar has been the AI
      // ball holder for more than one second. Each playable skill then has its own condition
      // below. Invalid values return false, logged only with the debug switch on, and any value
      // not listed returns true.
      if(Team.CanActiveSpecialSkill() && AiBallHolder == this && (m_BallHolderTime > 1.0f))
      {
        switch(AvatarControlled.SpecialSkillAvailable())
        {
          case MelvoNia.Constants.Game.ETeam.EasternIceCubes:
            return EasternIceCubesSpecialSkillCondition();

          case MelvoNia.Constants.Game.ETeam.Granates:
            return GranatesSpecialSkillCondition();

          case MelvoNia.Constants.Game.ETeam.IntentionalFoolers:
            return IntentionalFoolersSpecialSkillCondition();

          case MelvoNia.Constants.Game.ETeam.PinkGang:
            return PinkGangSpecialSkillCondition();

          case MelvoNia.Constants.Game.ETeam.RollingPlayers:
            return RollingPlayersSpecialSkillCondition();

          case MelvoNia.Constants.Game.ETeam.Stripped:
            return StrippedSpecialSkillCondition();

          case MelvoNia.Constants.Game.ETeam.Tanneds:
            return TannedsSpecialSkillCondition();

          case MelvoNia.Constants.Game.ETeam.Unibrownies:
            return UnibrowniesSpecialSkillCondition();

          case MelvoNia.Constants.Game.ETeam.Ultimate:
          case MelvoNia.Constants.Game.ETeam.Common:
          case MelvoNia.Constants.Game.ETeam.Count:
          case MelvoNia.Constants.Game.ETeam.Unibrownies_Test:
            if(DebugComponent_PassToTen.SpecialSkills)
            {
              JalbeVio.Logger.LogYellow("Error", "It seems there is a problem with special skill : " + AvatarControlled.SpecialSkillAvailable());
            }
            return false;

          default:
            return true;
        }
      }

      return false;
    }

    #region Special Skill
    /// <summary>
    /// Fires when this avatar is marked or will soon be.
    /// </summary>
    private bool EasternIceCubesSpecialSkillCondition()
    {
      if(WillBeMarked() || IsMarked())
        return true;

      return false;
    }

    private bool GranatesSpecialSkillCondition()
    {
      if(!CouldPass())
        return true;

      return true;
    }

    /// <summary>
    /// Fires while CouldPass is still false; PinkGang uses the same rule.
    /// </summary>
    private bool IntentionalFoolersSpecialSkillCondition()
    {
      if(!CouldPass())
        return true;

      return false;
    }

    private bool PinkGangSpecialSkillCondition()
    {
      if(!CouldPass())
        return true;

      return false;
    }

    private bool RollingPlayersSpecialSkillCondition()
    {
      return false;
    }

    private bool StrippedSpecialSkillCondition()
    {
      return false;
    }

    private bool TannedsSpecialSkillCondition()
    {
      return false;
    }

    /// <summary>
    /// Fires when this avatar is marked or about to be, but only if a pass is available.
    /// </summary>
    private bool UnibrowniesSpecialSkillCondition()
    {
      if(IsMarked() || WillBeMarked())
      {
        if(CouldPass())
          return true;
      }
      return false;
    }
    #endregion Special Skill

    /// <summary>
    /// Creates the home marker and adds every steer as a component on the avatar's GameObject.
    /// Weights are multiples of ForceBaseWeight, so the constants must already be loaded. It is
    /// called once, from the constructor; another call would add a second set of components.
    /// </summary>
    private void CreateAllSteers()
    {
      GameObject home = new GameObject(AvatarControlled.AvatarName + " Home");
      m_HomePosition = home.transform;
      // The marker is parented to the avatar's parent rather than to the avatar, so the avatar's
      // own movement does not carry it along.
      JalbeVio.Scene.SetParent(m_HomePosition, AvatarControlled.Transform.parent, false);

      m_SeparationSteer = AvatarControlled.GameObject.AddComponent<JalbeVio.Steering.SteerForSeparation>();
      m_SeparationSteer.Weight = GetConstant("ForceBaseWeight");
      // Separation keeps 1.1 × Field.Radius from teammates, excluding this avatar itself. The
      // freeing steer below uses the same distance against every opponent.
      m_SeparationSteer.SeparationDistance = Field.Radius * 1.1f;
      m_SeparationSteer.Neighbors = new List<JalbeVio.Steering.Vehicle>();
      foreach(PassToTen.Avatar.IAvatar mate in Team.Avatars)
      {
        if(mate == AvatarControlled)
          continue;
        m_SeparationSteer.Neighbors.Add(mate.Vehicle);
      }

      m_FreeSteer = AvatarControlled.GameObject.AddComponent<JalbeVio.Steering.SteerForSeparation>();
      m_FreeSteer.Weight = GetConstant("ForceBaseWeight");
      m_FreeSteer.SeparationDistance = Field.Radius * 1.1f;
      m_FreeSteer.Neighbors = new List<JalbeVio.Steering.Vehicle>();
      foreach(PassToTen.Avatar.IAvatar mate in OpponentTeam.Avatars)
      {
        m_FreeSteer.Neighbors.Add(mate.Vehicle);
      }


      m_HomePositionSteer = AvatarControlled.GameObject.AddComponent<JalbeVio.Steering.SteerForSeek>();
      m_HomePositionSteer.TargetTransform = m_HomePosition;
      m_HomePositionSteer.SqrCatchDistance = 0.5f;
      // Its squared catch distance of 0.5 is the threshold the Replacment setter checks before
      // activating this steer. Its weight is half the base weight.
      m_HomePositionSteer.DoesDeactive = true;
      m_HomePositionSteer.Weight = 0.5f * GetConstant("ForceBaseWeight");

      m_WanderSteer = AvatarControlled.GameObject.AddComponent<JalbeVio.Steering.SteerForWander>();
      m_WanderSteer.Weight = GetConstant("ForceBaseWeight") * 0.33f;
      m_WanderSteer.WanderDistance = 3.0f;
      m_WanderSteer.WanderRadius = 0.5f;
      // Wander ticks on a framerate controller with parameter 4; obstacle avoidance below uses 15.
      m_WanderSteer.Tick.Mode = JalbeVio.Performance.UpdateController.EControllerMode.Framerate;
      m_WanderSteer.Tick.Parameter = 4.0f;

      m_DirectionSteer = AvatarControlled.GameObject.AddComponent<JalbeVio.Steering.SteerForDirection>();
      m_DirectionSteer.Weight = GetConstant("ForceBaseWeight");

      m_SeekSteer = AvatarControlled.GameObject.AddComponent<JalbeVio.Steering.SteerForSeek>();
      m_SeekSteer.Weight = GetConstant("ForceBaseWeight");

      m_FleeSteer = AvatarControlled.GameObject.AddComponent<JalbeVio.Steering.SteerForFlee>();
      m_FleeSteer.Weight = GetConstant("ForceBaseWeight");

      m_PursuitSteer = AvatarControlled.GameObject.AddComponent<JalbeVio.Steering.SteerForPursuit>();
      m_PursuitSteer.Weight = GetConstant("ForceBaseWeight");

      m_EvasionSteer = AvatarControlled.GameObject.AddComponent<JalbeVio.Steering.SteerForEvasion>();
      m_EvasionSteer.Weight = GetConstant("ForceBaseWeight");

      m_AvoidanceSteer = AvatarControlled.GameObject.AddComponent<JalbeVio.Steering.SteerForCollisionAvoidance>();
      m_AvoidanceSteer.Weight = GetConstant("ForceBaseWeight") * 0.5f;
      m_AvoidanceSteer.PredictionTime = 0.25f;
      m_AvoidanceSteer.SafeDistance = 1.0f;

      m_UnalignmentSteer = AvatarControlled.GameObject.AddComponent<JalbeVio.Steering.SteerForUnalignment>();
      m_UnalignmentSteer.PredictionTime = 0.5f;
      m_UnalignmentSteer.Weight = GetConstant("ForceBaseWeight");

      m_ArrivalSteer = AvatarControlled.GameObject.AddComponent<JalbeVio.Steering.SteerForArrival>();
      m_ArrivalSteer.Weight = GetConstant("ForceBaseWeight");

      m_ContainmentSteer = AvatarControlled.GameObject.AddComponent<JalbeVio.Steering.SteerForSeek>();
      // Containment has five times the base weight and a squared catch distance of (Radius − 1)²;
      // for example, Radius 10 gives 81. It is active from the start, and SteersOff switches it
      // back on.
      m_ContainmentSteer.SqrCatchDistance = (Field.Radius - 1.0f) * (Field.Radius - 1.0f);
      m_ContainmentSteer.Weight = GetConstant("ForceBaseWeight") * 5.0f;
      m_ContainmentSteer.Active = true;
      m_ContainmentSteer.DoesDeactive = false;

      m_ObstacleSteer = AvatarControlled.GameObject.AddComponent<JalbeVio.Steering.SteerForSphericalObstacleAvoidance>();
      m_ObstacleSteer.Weight = GetConstant("ForceBaseWeight") * 3.0f;
      m_ObstacleSteer.PredictionTime = 0.25f;
      m_ObstacleSteer.Active = true;
      m_ObstacleSteer.Tick.Mode = JalbeVio.Performance.UpdateController.EControllerMode.Framerate;
      m_ObstacleSteer.Tick.Parameter = 15.0f;
      // Obstacle avoidance tests only physics layer 20 with three times the base weight. SteersOff
      // leaves it untouched.
      m_ObstacleSteer.TestedLayers = 1 << 20;

      // GetOrAddComponent reuses an existing radar. AvoidMask reads and writes its filter.
      m_Radar = AvatarControlled.GameObject.GetOrAddComponent<RadarPTT>();
      m_Radar.Avatar = AvatarControlled;
    }
    #endregion Steering

    #region Accessor
    #region Accessor Console
    protected void AddClock(EClockName name, float clock)
    {
      AddClock(name.ToString(), clock);
    }
    #endregion Accessor Console
    #region Accessor
    public AiTeam AiTeam
    {
      get
      {
        return m_AiTeam;
      }
      set
      {
        m_AiTeam = value;
      }
    }

    /// <summary>
    /// Casts the base class's data table to the game's DataTable on each access.
    /// </summary>
    public DataTable DataTable
    {
      get
      {
        return (DataTable)m_DataTable;
      }
    }

    public IField Field
    {
      get
      {
        return DataTable.Field;
      }
    }

    public IBall Ball
    {
      get
      {
        return DataTable.Ball;
      }
    }

    public ITeam Team
    {
      get
      {
        return m_AvatarControlled.Team;
      }
    }

    public ITeam OpponentTeam
    {
      get
      {
        return Team.OpponentTeam;
      }
    }

    public IAvatar BallHolder
    {
      get
      {
        return DataTable.BallHolder;
      }
    }

    public AiAvatar AiBallHolder
    {
      get
      {
        return DataTable.AiBallHolder;
      }
    }

    public bool Replacment
    {
      get
      {
        return m_HomePositionSteer.Active;
      }
      set
      {
        if(value)
        {
          // Activation takes effect only when the avatar is farther from the marker than the
          // squared catch distance; otherwise the steer stays off. Setting false always turns it
          // off.
          if((m_HomePosition.position - Position).sqrMagnitude > m_HomePositionSteer.SqrCatchDistance)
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
      get
      {
        return m_ContainmentSteer.Active;
      }
      set
      {
        m_ContainmentSteer.Active = value;
      }
    }

    public bool Separation
    {
      get
      {
        return m_SeparationSteer.Active;
      }
      set
      {
        m_SeparationSteer.Active = value;
      }
    }

    public bool Freeing
    {
      get
      {
        return m_FreeSteer.Active;
      }
      set
      {
        m_FreeSteer.Active = value;
      }
    }

    public bool Avoidance
    {
      get
      {
        return m_AvoidanceSteer.Active;
      }
      set
      {
        m_AvoidanceSteer.Active = value;
      }
    }

    public RadarPTT.EFilterMask AvoidMask
    {
      get
      {
        return m_Radar.FilterMask;
      }
      set
      {
        m_Radar.FilterMask = value;
      }
    }

    public bool Wander
    {
      get
      {
        return m_WanderSteer.Active;
      }
      set
      {
        m_WanderSteer.Active = value;
      }
    }

    public JalbeVio.Steering.SteerForDirection DirectionSteer
    {
      get
      {
        return m_DirectionSteer;
      }
    }

    public JalbeVio.Steering.SteerForSeek SeekSteer
    {
      get
      {
        return m_SeekSteer;
      }
    }

    public JalbeVio.Steering.SteerForFlee FleeSteer
    {
      get
      {
        return m_FleeSteer;
      }
    }

    public JalbeVio.Steering.SteerForArrival ArrivalSteer
    {
      get
      {
        return m_ArrivalSteer;
      }
    }

    public JalbeVio.Steering.SteerForPursuit PursuitSteer
    {
      get
      {
        return m_PursuitSteer;
      }
    }

    public JalbeVio.Steering.SteerForEvasion EvasionSteer
    {
      get
      {
        return m_EvasionSteer;
      }
    }

    public JalbeVio.Steering.SteerForUnalignment UnalignmentSteer
    {
      get
      {
        return m_UnalignmentSteer;
      }
    }

    public bool LockedByEvent
    {
      get
      {
        return m_LockedByEvent;
      }
      set
      {
        m_LockedByEvent = value;
      }
    }
    public bool LockedByTeam
    {
      get
      {
        return m_LockedByTeam;
      }
      set
      {
        m_LockedByTeam = value;
      }
    }
    public bool Locked
    {
      get
      {
        return m_LockedByEvent || m_LockedByTeam;
      }
    }

    public Vector3 Position
    {
      get
      {
        return AvatarControlled.Position;
      }
    }

    public Vector3 TargetHomePosition
    {
      get
      {
        return m_TargetHomePosition.NoY();
      }
    }
    /// <summary>
    /// Both home accessors drop the y component. The getter returns the smoothed marker while the
    /// setter writes the target, so a read right after a write returns the old spot until Update
    /// moves the marker.
    /// </summary>
    public Vector3 HomePosition
    {
      get
      {
        return m_HomePosition.position.NoY();
      }
      set
      {
        m_TargetHomePosition = value.NoY();
      }
    }

    public Transform HomePositionObj
    {
      get
      {
        return m_HomePosition;
      }
    }

    /// <summary>
    /// The nearest enemy is the first value of the sorted list, or null when the list is empty or
    /// missing.
    /// </summary>
    public AiAvatar ClosestEnnemy
    {
      get
      {
        if(m_ClosestEnnemies != null && m_ClosestEnnemies.Count > 0)
          return m_ClosestEnnemies.Values[0];

        return null;
      }
    }
    public SortedList<int, AiAvatar> ClosestEnnemies
    {
      get
      {
        return m_ClosestEnnemies;
      }
      set
      {
        m_ClosestEnnemies = value;
      }
    }

    public AiAvatar ClosestFriend
    {
      get
      {
        if(m_ClosestFriends != null && m_ClosestFriends.Count > 0)
          return m_ClosestFriends.Values[0];

        return null;
      }
    }
    public SortedList<int, AiAvatar> ClosestFriends
    {
      get
      {
        return m_ClosestFriends;
      }
      set
      {
        m_ClosestFriends = value;
      }
    }

    public List<AiAvatar> PassTargets
    {
      get
      {
        return m_PassTargets;
      }
    }
    public List<AiAvatar> CenterTargets
    {
      get
      {
        return m_CenterTargets;
      }
    }
    public AiAvatar OverFlowTarget
    {
      get
      {
        return m_OverFlowTarget;
      }
    }
    public AiAvatar Tackler
    {
      get
      {
        return m_Tackler;
      }
    }

    public Vector3 SenseFuturePosition
    {
      get
      {
        return m_SenseFuturePosition;
      }
    }

    #region Utilities
    /// <summary>
    /// A teammate counts as a center target when its squared distance to the passer exceeds 81 − 32
    /// × Difficulty. That is 81 (9 units) at difficulty 0 and 49 (7 units) at difficulty 1, and a
    /// missing Difficulty reads as 0.
    /// </summary>
    public bool SenseIsCenter(AiAvatar passer)
    {
      return ((passer.Position - Position).sqrMagnitude > (9 * 9) - (4 * 8) * GetConstant("Difficulty"));
    }
    #endregion Utilities
    #endregion Accessor
    #endregion Accessor

    #region EventHandling
    public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
    {
    }
    public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
    {
    }
    /// <summary>
    /// Subscribes OnAction when the observed object asks for it.
    /// </summary>
    public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
    {
      observableObject.RegisterToEvent(this, new AObservableObject<AvatarActionEvent>.ObservableEventDelegate(OnAction));
    }
    public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
    {
      observableObject.UnregisterFromEvent(this, new AObservableObject<AvatarActionEvent>.ObservableEventDelegate(OnAction));
    }

    /// <summary>
    /// A finished CatchBall resets the Pass clock and a finished DropBall resets the Tackle clock;
    /// other actions change nothing here. Every End event then reaches the current state if that
    /// state implements IFinishableState.
    /// </summary>
    protected virtual void OnAction(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
    {
      if(evt.m_Time != AvatarActionEvent.ETime.End)
        return;

      // AiAvatar only cares about action end
      switch(evt.m_Action)
      {
        case AvatarActionEvent.EValue.Pass:
          break;

        case AvatarActionEvent.EValue.Shoot:
          break;

        case AvatarActionEvent.EValue.Tackle:
          break;

        case AvatarActionEvent.EValue.Dribble:
          break;

        case AvatarActionEvent.EValue.CatchBall:
          ResetClock(EClockName.Pass);
          break;

        case AvatarActionEvent.EValue.DropBall:
          ResetClock(EClockName.Tackle);
          break;
      }

      if(CurrentState != null && CurrentState is IFinishableState)
      {
        ((IFinishableState)CurrentState).OnActionFinished(owner, evt);
      }
    }
    #endregion

    #region Pausable Interface
    public void Register(System.Object layer)
    {
      JalbeVio.Singleton<JalbeVio.Pause.PauseManager>.Instance.RegisterObject(this, layer);
    }

    public void Unregister()
    {
      JalbeVio.Singleton<JalbeVio.Pause.PauseManager>.Instance.UnregisterObject(this);
    }

    /// <summary>
    /// Returns the enabled flag as the saved parameter and disables the brain; Resume restores it
    /// from param[0]. The brain is registered on two layers, and each Pause call saves the flag as
    /// it is at that moment.
    /// </summary>
    public System.Object[] Pause(System.Object layer)
    {
      List<System.Object> parameters = new List<System.Object>();
      parameters.Add(m_Enabled);

      if(!m_Enabled && DebugComponent_AI.DisplayFabsther)
        JalbeVio.Logger.LogRed("Pause " + Team.TeamIdentifier + " " + AvatarControlled.Name);
      m_Enabled = false;

      return parameters.ToArray();
    }

    public void Resume(System.Object[] param, System.Object layer)
    {
      // A null parameter array leaves the enabled flag unchanged.
      if(param == null)
        return;

      m_Enabled = (bool)param[0];
      if(!m_Enabled && DebugComponent_AI.DisplayFabsther)
        JalbeVio.Logger.LogRed("Resume " + Team.TeamIdentifier + " " + AvatarControlled.Name);
    }
    #endregion
    #endregion Methods
  }
}
