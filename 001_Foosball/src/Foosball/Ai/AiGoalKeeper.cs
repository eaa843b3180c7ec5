/*
 * Goalkeeper AI brain: it drives its avatar through goalkeeper FSM states (KeepGoal, DispatchBall,
 * Diving, Tackling, PlaceForDive) and reacts to other avatars' action events. DefaultState picks
 * the resting behaviour. OnAction turns an opponent's prepare-shoot or prepare-pass event into an
 * early PlaceForDive, and an actual shot or pass into a Diving state. Each dive decision predicts
 * the ball path with PhysicPrediction and requires the last predicted point to be inside the goal;
 * SearchForDivePoint then picks where and when to dive. CreateClocks reads constants set in
 * CreateConstants, so those must exist first.
 */
using UnityEngine;
using System;
using JalbeVio;
using JalbeVio.FSM;

using Foosball.Game;
using Foosball.Avatar;
using Foosball.Observation;

using Foosball.Team;
using Foosball.Ai.Avatar;
using Foosball.Ai.GoalKeeper;
using MelvoNia.Config;
using JalbeVio.Physics;
using static MelvoNia.Constants.Game;

namespace Foosball.Ai
{
  public class AiGoalKeeper : AiAvatar
  {
    #region Constructor

    /// <summary>
    /// Marks this brain as the goal's and sets the avatar's post. The containment bounds take the
    /// goal zone's x and z as their 2D x and y, limiting containment steering to the goal zone's
    /// ground rectangle.
    /// </summary>
    public AiGoalKeeper(IAvatar avatar, DataTable dataTable)
      : base(avatar, dataTable)
    {
      m_IsGoal = true;
      avatar.Post = EPost.Goalkeeper;

      m_ContainmentSteer.MinBounds = new Vector2(Goal.MinZoneBounds.x, Goal.MinZoneBounds.z);
      m_ContainmentSteer.MaxBounds = new Vector2(Goal.MaxZoneBounds.x, Goal.MaxZoneBounds.z);
    }

    #endregion

    #region Services

    /// <summary>
    /// Passes each goalkeeper constant's configured value, an offset (0 or -0.75) and the slider to
    /// SetConstant, then lets the base class modulate its own constants.
    /// </summary>
    override public void ModulateDifficulty(float difficultySlider)
    {
      //modulate default settings using the difficultySlider
      ConfigAi configAi = Singleton<ConfigManager>.Instance.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.Ai) as ConfigAi;
      SetConstant("GoalBallPredictionTime", configAi.TryGetvalue("GoalBallPredictionTime"),                   0.0f,  difficultySlider);
      SetConstant("DistanceAdvantageForOutlet",   configAi.TryGetvalue("DistanceAdvantageForOutlet"),                     0.0f,  difficultySlider);
      SetConstant("KeepGoalUpdatetime",           configAi.TryGetvalue("KeepGoalUpdatetime"),             -0.75f, difficultySlider);
      SetConstant("KeepGoalLazyUpdatetime",       configAi.TryGetvalue("KeepGoalLazyUpdatetime"),         -0.75f, difficultySlider);

      base.ModulateDifficulty(difficultySlider);
    }

    /// <summary>
    /// Loads the keeper's fixed constants by name from the Ai config before the base class adds its
    /// own; SqrGoalKeeperGoalMaxDistance, for example, is compared with a sqrMagnitude in
    /// GoalState.
    /// </summary>
    override protected void CreateConstants()
    {
      ConfigAi configAi = Singleton<ConfigManager>.Instance.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.Ai) as ConfigAi;

      SetConstant("GoalZoneSize",                     configAi.TryGetvalue("GoalZoneSize"));
      SetConstant("SqrMaxPlayerInterceptionDistance", configAi.TryGetvalue("SqrMaxPlayerInterceptionDistance"));
      SetConstant("SqrGoalKeeperGoalMaxDistance",     configAi.TryGetvalue("SqrGoalKeeperGoalMaxDistance"));
      SetConstant("InterceptBallClock",               configAi.TryGetvalue("InterceptBallClock"));
      SetConstant("InterceptPlayerClock",             configAi.TryGetvalue("InterceptPlayerClock"));
      SetConstant("SqrGoalKeeperDiveDist",            configAi.TryGetvalue("SqrGoalKeeperDiveDist"));

      base.CreateConstants();
    }

    /// <summary>
    /// Both clocks take their value from constants created in CreateConstants;
    /// GoalState.DoesInterceptBall polls InterceptBall.
    /// </summary>
    override protected void CreateClocks()
    {
      AddClock(EClockName.InterceptBall,              GetConstant("InterceptBallClock"));
      AddClock(EClockName.InterceptPlayer,            GetConstant("InterceptPlayerClock"));

      base.CreateClocks();
    }

    /// <summary>
    /// Priority order: do nothing while disabled or locked, dispatch when holding the ball, idle
    /// when DoesIdle says so, otherwise keep the goal. Each branch goes through a guarded setter,
    /// so calling this every frame does not restart a state that is already active.
    /// </summary>
    override public void DefaultState()
    {
      if (false == Enable || Locked)
      {
        return;
      }

      if (AvatarControlled.HasTheBall() || BallHolder == this)
      {
        DispatchBall();
        return;
      }
      else if (DoesIdle())
      {
        Idle();
      }
      else
      {
        KeepGoal();
      }
    }

    override public void PreparePass(AiAvatar target, bool isCenter)
    {
      // The pass parameter is drawn at random in [0.35, 0.65] on every call.
      AvatarControlled.PreparePass(target.AvatarControlled, UnityEngine.Random.Range(0.35f, 0.65f), isCenter);
    }

    #endregion

    #region Game Methods

    #region General Behaviours

    public void KeepGoal()
    {
      if (Locked)
      {
        return;
      }

      // TypeName.Contains is a substring test, so any state whose type name includes KeepGoal
      // counts as already active and is not replaced.
      if (CurrentState == null || false == CurrentState.TypeName.Contains("KeepGoal"))
      {
        Log("KeepGoal");
        ChangeState(new KeepGoal());
      }
    }

    public void DispatchBall()
    {
      if (Locked)
      {
        return;
      }

      if (CurrentState == null || false == CurrentState.TypeName.Contains("DispatchBall"))
      {
        Log("DispatchBall");
        ChangeState(new DispatchBall());
      }
    }

    public void Diving(Vector3 divingPoint, float time)
    {
      if (Locked)
      {
        return;
      }

      // IsDiving is also true during Tackling, so a dive request never interrupts a tackle or
      // restarts a dive in progress.
      if (false == IsDiving())
      {
        Log("Diving");
        ChangeState(new Diving(divingPoint, time));
      }
    }

    public bool IsDiving()
    {
      if (CurrentState == null) return false;
      if (false == CurrentState.TypeName.Contains("Diving") && false == CurrentState.TypeName.Contains("Tackling")) return false;
      return true;
    }

    public void Tackling(AiAvatar target)
    {
      if (Locked)
      {
        return;
      }

      if (CurrentState == null || false == CurrentState.TypeName.Contains("Tackling"))
      {
        Log("Tackling");
        ChangeState(new GoalKeeper.Tackling(target.AvatarControlled));
      }
      else
      {
        // Already tackling: the running state is retargeted instead of being restarted, which
        // keeps its approach and timeout.
        Log("Tackling update");
        GoalKeeper.Tackling TK = FindFirstStateOfType(typeof(GoalKeeper.Tackling).ToString()) as GoalKeeper.Tackling;
        TK.Target = target.AvatarControlled;
      }
    }

    public void PlaceForDive(Vector3 divingPoint, bool isAction)
    {
      if (Locked)
      {
        return;
      }

      // If a PlaceForDive is already active, only its IsAction flag is updated and the new diving
      // point is ignored.
      if (CurrentState == null || false == CurrentState.TypeName.Contains("PlaceForDive"))
      {
        Log("PlaceForDive");
        ChangeState(new PlaceForDive(divingPoint, isAction));
      }
      else
      {
        (CurrentState as PlaceForDive).IsAction = isAction;
      }
    }

    public bool IsPlacingForDive()
    {
      if (CurrentState == null) return false;
      return CurrentState.TypeName.Contains("PlaceForDive");
    }

    #endregion


    #region Avatar Actions

    /// <summary>
    /// Simulates the shot the caller is about to take. PrecomputeShootSpeed gives the launch
    /// velocity and may update time. The path is predicted until 2 seconds pass or the ball enters
    /// the goal, and a dive is only considered if the final predicted point is inside the goal.
    /// </summary>
    public bool MustDiveOnShoot(Vector3 direction, ref Vector3 divingPoint, ref float time, float power)
    {
      Vector3 speed = Ball.PrecomputeShootSpeed(direction, ref time, power, EShootType.Normal);

      Vector3[] ballPositions = PhysicPrediction.PredictPhysic(Ball.Position, speed, MustInterceptBallCondition);

      if (ballPositions == null || ballPositions.Length == 0)
      {
        return false;
      }

      if (false == Goal.IsPointInside(ballPositions[ballPositions.Length - 1]))
      {
        return false;
      }

      return SearchForDivePoint(ballPositions, ref divingPoint, ref time);
    }

    /// <summary>
    /// Stop condition for the predictions in this class: 2 seconds of simulated flight or the ball
    /// entering the goal.
    /// </summary>
    protected bool MustInterceptBallCondition(Vector3 position, Vector3 velocity, float timeElapsed)
    {
      return timeElapsed >= 2f || Goal.IsPointInside(position);
    }

    /// <summary>
    /// Same stop rule, but the horizon is the difficulty-modulated GoalBallPredictionTime.
    /// </summary>
    protected bool MustInterceptBallHolder(Vector3 position, Vector3 velocity, float timeElapsed)
    {
      return timeElapsed >= GetConstant("GoalBallPredictionTime") || Goal.IsPointInside(position);
    }

    public bool MustDiveOnPass(Vector3 direction, Vector3 ballDestination, ref Vector3 divingPoint, ref float time, float power)
    {
      // Without a positive time, the pass is assumed to travel along direction at the minimum pass
      // speed. AnticipatePass reaches this with -1 unless AskedForPass filled time in.
      Vector3 speed = direction * DataTable.Ball.Statistics.MinPassSpeed;

      if (time > 0f)
      {
        speed = Ball.PrecomputePassSpeed(direction, ballDestination, ref time, power, MelvoNia.Constants.Game.EPassType.Normal);
      }

      Vector3[] ballPositions = PhysicPrediction.PredictPhysic(Ball.Position, speed, MustInterceptBallCondition);

      if (ballPositions == null || ballPositions.Length == 0)
      {
        return false;
      }

      if (false == Goal.IsPointInside(ballPositions[ballPositions.Length - 1]))
      {
        return false;
      }

      return SearchForDivePoint(ballPositions, ref divingPoint, ref time);
    }

    public bool MustDiveOnBall(ref Vector3 divingPoint, ref float time)
    {
      // A ball already inside the goal gives no dive; otherwise its current velocity is
      // extrapolated.
      if (Goal.IsPointInside(Ball.Position)) return false;

      Vector3[] ballPositions = PhysicPrediction.PredictPhysic(Ball.Position, Ball.Velocity, MustInterceptBallCondition);

      if (ballPositions == null || ballPositions.Length == 0)
      {
        return false;
      }

      if (false == Goal.IsPointInside(ballPositions[ballPositions.Length - 1]))
      {
        return false;
      }

      return SearchForDivePoint(ballPositions, ref divingPoint, ref time);
    }

    /// <summary>
    /// Walks the predicted positions from the last one, which is inside the goal, back toward the
    /// first. Points within 0.4 of the goal's x on the field side are skipped. Any other point that
    /// lies behind the keeper's flat forward direction, or is no farther from the end point than
    /// the keeper's projection on the trajectory, stops the search and sets the result true. Until
    /// then each point overwrites divingPoint and its index, so the last one recorded before the
    /// stop wins. The array must be non-empty.
    /// </summary>
    public bool SearchForDivePoint(Vector3[] ballPositions, ref Vector3 divingPoint, ref float time)
    {
      if (ballPositions == null) return false;
      bool foundPoint = false;
      divingPoint = ballPositions[ballPositions.Length - 1];
      time = ballPositions.Length;

      Vector3 ballLastPosition = ballPositions[ballPositions.Length - 1];
      // distToGoalSqr is the squared length of the keeper's offset from the end point, projected
      // on the trajectory direction. A keeper 3 units back along the path gives 9, so only points
      // more than 3 units from the end are kept.
      Vector3 ballTrajectoryVec = (ballPositions[0] - ballLastPosition).NormalizedSafe();
      float tmp = Vector3.Dot(ballTrajectoryVec, AvatarControlled.Position - ballLastPosition);
      float distToGoalSqr = tmp * tmp;

      for (int i = ballPositions.Length - 1; i >= 0 && false == foundPoint; i--)
      {

        Vector3 ballPos = ballPositions[i];

        if (this.Team.IsLeftSide)
        {
          if (ballPos.x < Goal.Position.x + 0.4f) continue;
        }
        else
        {
          if (ballPos.x > Goal.Position.x - 0.4f) continue;
        }

        Vector3 keeperForward = AvatarControlled.Forward.NoY().NormalizedSafe();
        Vector3 ballDirection = (ballPos - AvatarControlled.Position).NoY();

        Vector3 distToGoal = ballPos - ballLastPosition;

        float keeperToBallAngle = Vector3.Dot(keeperForward, ballDirection);
        if (keeperToBallAngle < 0 || distToGoal.sqrMagnitude <= distToGoalSqr)
        {
          foundPoint = true;
          continue;
        }

        // time holds an index here. If the search never stops, the result stays false with the end
        // point and the full position count.
        time = i;
        divingPoint = ballPos;
      }

      // Converts the index to seconds at one fixed step per position: index 30 with a 0.02 s fixed
      // step gives 0.6 s.
      time = time * Time.fixedDeltaTime;
      return foundPoint;
    }

    /// <summary>
    /// Handles only opponents' shots, including special skills that shoot. A tricky shot dives
    /// straight to the event's vector, using its first float as time; other shots are simulated.
    /// Returns true whenever the event was an opponent shot, even when the keeper just falls back
    /// to DefaultState, so OnAction stops there.
    /// </summary>
    private bool DecideShootOnEvent(AvatarActionEvent evt)
    {
      if (evt.m_AvatarCaller.Team != AvatarControlled.Team)
      {
        if (evt.m_Action == AvatarActionEvent.EValue.Shoot || evt.m_SSParam == EAction.Shoot)
        {
          if (evt.m_ShootType == EShootType.NormalTricky)
          {
            Diving(evt.m_VectorParam1, evt.m_FloatParam1);
          }
          else
          {
            Vector3 divingPoint = Vector3.zero;
            float time = -1f;
            if (MustDiveOnShoot(evt.m_VectorParam1, ref divingPoint, ref time, evt.m_FloatParam2))
            {
              Diving(divingPoint, time);
            }
            else
            {
              DefaultState();
            }
          }

          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Same pattern for opponent passes: the event's vector is the destination, its first float the
    /// time and its second float the power.
    /// </summary>
    private bool DecidePassOnEvent(AvatarActionEvent evt)
    {
      if (evt.m_AvatarCaller.Team != AvatarControlled.Team)
      {
        if (evt.m_Action == AvatarActionEvent.EValue.Pass || evt.m_SSParam == EAction.Pass)
        {
          Vector3 divingPoint = Vector3.zero;
          float time = evt.m_FloatParam1;
          Vector3 direction = (evt.m_VectorParam1 - evt.m_AvatarCaller.Position).NormalizedSafe();
          if (MustDiveOnPass(direction, evt.m_VectorParam1, ref divingPoint, ref time, evt.m_FloatParam2))
          {
            Diving(divingPoint, time);
          }
          else
          {
            DefaultState();
          }

          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Predicts a shot before it happens. It aims from m_AvatarParam's position at the own goal on
    /// the ground plane, turns that direction by m_FloatParam2 degrees around up, and lifts it by
    /// m_FloatParam1 times the top post height; m_FloatParam1 is also the power. The diving point
    /// is flattened to the ground for PlaceForDive.
    /// </summary>
    public bool AnticipateShoot(AvatarActionEvent evt, ref Vector3 divingPoint)
    {
      divingPoint = Vector3.zero;

      if (evt.m_AvatarCaller.Team != AvatarControlled.Team)
      {
        Vector3 direction = Goal.Position - evt.m_AvatarParam.Position;
        direction = direction.NoY();

        direction = Quaternion.AngleAxis(evt.m_FloatParam2, Vector3.up) * direction;

        direction.y = evt.m_FloatParam1 * Goal.TopPost.y;

        divingPoint = Vector3.zero;
        float time = -1f;
        float power = evt.m_FloatParam1;
        if (MustDiveOnShoot(direction, ref divingPoint, ref time, power))
        {
          divingPoint.y = 0f;
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Without a receiver in m_AvatarParam, the pass is guessed along the caller's forward, landing
    /// 4 units ahead of the ball. With a receiver, AskedForPass supplies the expected flight time,
    /// which makes MustDiveOnPass use the precomputed pass speed; AskedForPass's other outputs are
    /// discarded.
    /// </summary>
    public bool AnticipatePass(AvatarActionEvent evt, ref Vector3 divingPoint)
    {
      if (evt.m_AvatarCaller.Team != AvatarControlled.Team)
      {
        // find pass dir
        Vector3 direction
          = (evt.m_AvatarParam != null) ? (evt.m_AvatarParam.Position - evt.m_AvatarCaller.Position).NormalizedSafe()
                                        : evt.m_AvatarCaller.Forward;

        direction = direction.NoY();

        Vector3 catchPos
          = (evt.m_AvatarParam != null) ? evt.m_AvatarParam.CatchPosition
                                        : Ball.Position + evt.m_AvatarCaller.Forward * 4f;

        divingPoint = Vector3.zero;
        float time = -1f;
        if (evt.m_AvatarParam != null)
        {
          Vector3 position = evt.m_AvatarCaller.Position;
          Vector3 askDest = Vector3.zero;
          MelvoNia.Constants.Game.EPassType temp = evt.m_PassType;
          evt.m_AvatarParam.AskedForPass(evt.m_AvatarCaller, evt.m_FloatParam1, ref time, ref position, ref askDest, ref temp);
        }

        if (MustDiveOnPass(direction, catchPos, ref divingPoint, ref time, evt.m_FloatParam1))
        {
          divingPoint.y = 0f;
          return true;
        }
      }

      return false;
    }

    #endregion Avatar Actions

    #endregion

    #region Events

    /// <summary>
    /// End events are ignored. Prepare events are ignored while a dive is under way. When
    /// anticipation finds a point, the keeper starts placing and returns early, skipping the state
    /// refresh and base handling. Handled shoot and pass events also return early. Everything else
    /// reaches the current refreshable state and then the base class.
    /// </summary>
    override protected void OnAction(Sports.Observation.AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
    {
      if (evt.m_Time == AvatarActionEvent.ETime.End)
      {
        return;
      }

      switch (evt.m_Action)
      {
        case AvatarActionEvent.EValue.PrepareShoot:
          if (IsDiving() || IsPlacingForDive())
          {
            return;
          }
          Vector3 divingPoint = Vector3.zero;
          if (AnticipateShoot(evt, ref divingPoint))
          {
            PlaceForDive(divingPoint, true);
            return;
          }
          break;
        case AvatarActionEvent.EValue.PreparePass:
          if (IsDiving() || IsPlacingForDive())
          {
            return;
          }
          Vector3 divingPoint2 = Vector3.zero;
          if (AnticipatePass(evt, ref divingPoint2))
          {
            PlaceForDive(divingPoint2, true);
            return;
          }
          break;
        case AvatarActionEvent.EValue.Shoot:
          if (DecideShootOnEvent(evt)) return;
          break;
        case AvatarActionEvent.EValue.Pass:
          if (DecidePassOnEvent(evt)) return;
          break;
        // A special skill may be a shot or a pass; the two Decide methods check m_SSParam to tell
        // which.
        case AvatarActionEvent.EValue.SpecialSkill:
          if (DecideShootOnEvent(evt)) return;
          if (DecidePassOnEvent(evt)) return;
          break;
        case AvatarActionEvent.EValue.ControlBall:
          // The keeper's own avatar took control of the ball: reset to the default state, which
          // dispatches a held ball, and still notify the state and base class below.
          if (evt.m_AvatarParam == AvatarControlled)
          {
            DefaultState();
            Dump();
            break;
          }
          break;
        default:
          break;
      }

      if (CurrentState != null && CurrentState is IRefreshableState)
      {
        (CurrentState as IRefreshableState).OnActionUpdated(owner, evt);
      }

      base.OnAction(owner, evt);
    }

    #endregion
	}
}
