namespace PassToTen.Ai.Avatar
{
  using UnityEngine;
  using JalbeVio;
  using JalbeVio.Event;
  using JalbeVio.FSM;
  using JalbeVio.Steering;
  using PassToTen.Avatar;
  using PassToTen.Ball;
  using PassToTen.Field;
  using PassToTen.Team;
  using PassToTen.Steering;
  using MelvoNia.Config;
  using static MelvoNia.Constants.Game;
  using Event = JalbeVio.Event.Event;


  /// <summary>
  /// Base state. It caches the avatar, ball and teams on Enter and wraps the owning AiAvatar's
  /// steering behaviours in helpers that return true once their goal is already met.
  /// </summary>
  public class AvatarState : FSMState
  {
    #region Members

    private AiAvatar m_AiAvatar;
    private PassToTen.Avatar.IAvatar m_Avatar;
    private IBall m_Ball;
    private ITeam m_Team;
    private ITeam m_OpponentTeam;

    #endregion
    // ------------------------------------------------------------------------

    #region State
    public override void Enter()
    {
      // Team, Ball, OpponentTeam and Position read these caches, so they are only valid after
      // Enter has run.
      m_Avatar = m_AiAvatar.AvatarControlled;
      m_Ball = DataTable.Ball;
      m_Team = m_Avatar.Team;
      m_OpponentTeam = m_Team.OpponentTeam;

      // stop previous steerings
      m_AiAvatar.SteersOff();
      // active saccade!
      AvatarVehicle.LookEnabled = false;

      Brain.Run(true);
    }

    public override void Exit()
    {
      base.Exit();
    }
    #endregion
    // ------------------------------------------------------------------------

    #region Methods

    public virtual void OnGUI()
    {
      GUILayout.Label(TypeNameClean);
    }

    public virtual void OnDrawGizmos()
    {

    }

    public virtual Color GetStateColor()
    {
      return Color.white;
    }
    #endregion
    // ------------------------------------------------------------------------

    #region Implementation & helpers

    public override IFiniteStateMachine FSM
    {
      get
      {
        return base.FSM;
      }
      set
      {
        base.FSM = value;
        // This setter is the only place Brain is assigned. The FSM must be an AiAvatar, otherwise
        // Brain is null and Enter dereferences it.
        m_AiAvatar = value as AiAvatar;
      }
    }

    /// <summary>
    /// Reflexes shared by several states at the top of Update. Returns true when the caller should
    /// stop for this frame: it became the holder, or it is stepping out of a teammate's lane. A
    /// tackle launched here still returns false.
    /// </summary>
    protected virtual bool ReflexPass()
    {
      // Is the avatar the ball holder?
      if (IsBallHolder())
      {
        Brain.BallHolderState();
        return true;
      }

      // Is somebody held the ball?
      if (SomebodyHasBall())
      {
        // The holder of the ball is a teammate
        if (TeamHasBall())
        {
          // am I on the path of the ball ? If so fix it!
          if (BallHolder.Vehicle.IsInNeighborhood(m_Avatar.Vehicle, 0, 2f, 0.707f /* 45° */))
          {
            // Projects my position onto the holder's forward line. With the holder at the origin
            // facing +z and me at (1,0,3), the point is (0,0,3), and fleeing it pushes me sideways
            // out of the lane.
            Vector3 pointTarget = BallHolder.Position + BallHolder.Forward*Vector3.Dot(BallHolder.Forward, Position - BallHolder.Position);
            FleeFrom(pointTarget);
            return true;
          }
        }
          // at least one opponent holds the ball
        else
        {
          // decide if AI is the closest one from the opponent holder to tackle him
          if (AmIClosestFromBallHolder())
          {
            ChooseHowToDefendOnBallHolder();
          }

          if (AvatarControlled.Stats.GetAggressivity() != PassToTen.Avatar.AvatarStats.EAggressivity.Peacefull)
          {
            // try to make a tackle
            if (CanTackle())
            {
              // Needs the team tackle clock or a stunned or vanished holder, and then either
              // closeness or being the holder's closest enemy.
              if (Brain.AiTeam.GetClock("TeamTackleClock") || BallHolder.IsStunned() || BallHolder.IsVanished())
              {
                if ((AiBallHolder.Position - Position).sqrMagnitude < Brain.GetConstant("StartTacklingDist") || AiBallHolder.ClosestEnnemy == Brain)
                {
                  Brain.Tackling(AiBallHolder);
                }
              }
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Returns true only when a tackle was actually launched. Without the team clock, only a stunned
    /// or vanished holder is still considered here.
    /// </summary>
    protected bool ChooseHowToDefendOnBallHolder()
    {
      bool tryToTackle = CanTackle();
      if (!Brain.AiTeam.GetClock("TeamTackleClock"))
      {
        if (!BallHolder.IsStunned() && !BallHolder.IsVanished())
        {
          return false;
        }
      }

      // Passive avatars still consider a tackle when the holder could pass or is in the Shooting
      // state.
      tryToTackle &= AvatarControlled.Stats.GetAggressivity() != PassToTen.Avatar.AvatarStats.EAggressivity.Peacefull || (AiBallHolder.CouldPass() || (AiBallHolder.CurrentState != null && AiBallHolder.CurrentState as Foosball.Ai.Avatar.Shooting != null));
      float range = Brain.GetConstant("TackleSlidedLaunchDistance");
      // A nearly stationary holder (speed below 1) uses StartTacklingDist instead of the slide
      // launch distance.
      if (BallHolder.CurrentSpeed < 1)
      {
        range = Brain.GetConstant("StartTacklingDist");
      }

      tryToTackle &= ((AiBallHolder.Position - Position).sqrMagnitude < range);
      // Tackling from behind the holder is allowed only for Aggressive avatars.
      tryToTackle &= (!AvatarVehicle.isBehind(BallHolder.Position) || AvatarControlled.Stats.GetAggressivity() == PassToTen.Avatar.AvatarStats.EAggressivity.Aggressive);
            
      // A stunned or vanished holder skips the range and facing checks and goes straight to the
      // roll.
      if (tryToTackle || BallHolder.IsStunned() || BallHolder.IsVanished())
      {
        float tackleChance = Brain.GetConstant("TackleChoice");
        if (AvatarControlled.Stats.GetAggressivity() == PassToTen.Avatar.AvatarStats.EAggressivity.Peacefull)
        {
          // With TackleChoice 0.4 and influence 0.5, Passive gives 0.2 and Aggressive gives 0.6.
          tackleChance -= tackleChance*Brain.GetConstant("AggressivityTackleInfluence");
        }
        else if (AvatarControlled.Stats.GetAggressivity() == PassToTen.Avatar.AvatarStats.EAggressivity.Aggressive)
        {
          tackleChance += tackleChance*Brain.GetConstant("AggressivityTackleInfluence");
        }

        // Random.value lies in [0,1], so a chance of 1 or more always tackles and a chance of 0 or
        // less never does.
        if (Random.value < tackleChance)
        {
          Brain.Tackling(AiBallHolder);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Go to a position (Seek)
    /// </summary>
    /// <param name="position"></param>
    /// <returns>true if I am at position</returns>
    protected bool GoToPosition(Vector3 position)
    {
      return GoToPosition(position, 0.25f, null);
    }
    protected bool GoToPosition(Vector3 position, float sqrReachDist)
    {
      return GoToPosition(position, sqrReachDist, null);
    }
    /// <summary>
    /// Shared pattern of the steering helpers. While the steer is inactive, the distance is checked
    /// and true is returned when already in range. While it is active, it is only re-targeted and
    /// false is returned. Reach distances are squared: 0.25 means 0.5 units.
    /// </summary>
    protected bool GoToPosition(Vector3 position, float sqrReachDist, Event successEvent)
    {
      if (!m_AiAvatar.SeekSteer.Active)
      {
        Vector3 distance = (position - m_Avatar.Position);
        // Height is ignored so only planar distance decides arrival.
        distance.y = 0;
        if (distance.sqrMagnitude > sqrReachDist)
        {
          ConfigureSeek(position, sqrReachDist, successEvent);
        }
        else
        {
          return true;
        }
      }
      else
      {
        ConfigureSeek(position, sqrReachDist, successEvent);
      }
      return false;
    }

    /// <summary>
    /// Go to a position (Arrive)
    /// </summary>
    /// <param name="position"></param>
    /// <returns>true if I am at position</returns>
    protected bool ArriveToPosition(Vector3 position)
    {
      return ArriveToPosition(position, 0.25f);
    }
    protected bool ArriveToPosition(Vector3 position, float sqrReachDist)
    {
      return ArriveToPosition(position, sqrReachDist, 3f);
    }
    protected bool ArriveToPosition(Vector3 position, float sqrReachDist, float startBrakeDistance)
    {
      return ArriveToPosition(position, sqrReachDist, startBrakeDistance, null);
    }
    protected bool ArriveToPosition(Vector3 position, float sqrReachDist, float startBrakeDistance, Event successEvent)
    {
      if (!m_AiAvatar.ArrivalSteer.Active)
      {
        Vector3 distance = position - m_Avatar.Position;
        distance.y = 0;
        if (distance.sqrMagnitude > sqrReachDist)
        {
          ConfigureArrival(position, sqrReachDist, startBrakeDistance, successEvent);
        }
        else
        {
          return true;
        }
      }
      else
      {
        ConfigureArrival(position, sqrReachDist, startBrakeDistance, successEvent);
      }
      return false;
    }


    /// <summary>
    /// Go to (Pursuit)
    /// </summary>
    /// <param name="target"></param>
    /// <returns>true if reach target</returns>
    protected bool GoToVehicle(Vehicle target)
    {
      // A squared distance of 1e-2 means 0.1 units.
      return GoToVehicle(target, 1e-2f, null);
    }
    protected bool GoToVehicle(Vehicle target, float sqrReachDist)
    {
      return GoToVehicle(target, sqrReachDist, null);
    }
    protected bool GoToVehicle(Vehicle target, float sqrReachDist, Event successEvent)
    {
      if (!m_AiAvatar.PursuitSteer.Active)
      {
        if ((target.Position - m_Avatar.Position).sqrMagnitude > sqrReachDist)
        {
          ConfigurePursuit(target, sqrReachDist, successEvent);
        }
        else
        {
          return true;
        }
      }
      else
      {
        ConfigurePursuit(target, sqrReachDist, successEvent);
      }
      return false;
    }

    /// <summary>
    /// Go in a particular direction (all direction are supported)
    /// </summary>
    /// <param name="direction"></param>
    /// <param name="disableWhenAligned"></param>
    /// <returns></returns>
    protected bool GoToward(Vector3 direction)
    {
      return GoToward(direction, true, null);
    }
    protected bool GoToward(Vector3 direction, bool disableWhenAligned)
    {
      return GoToward(direction, disableWhenAligned, null);
    }
    protected bool GoToward(Vector3 direction, bool disableWhenAligned, Event successEvent)
    {
      // Exact float comparison: any vector not exactly of unit length is normalized.
      if (direction.sqrMagnitude != 1)
      {
        direction = direction.NormalizedSafe();
      }

      if (!m_AiAvatar.DirectionSteer.Active)
      {
        // Both vectors are unit length, so a chord of 0.05 is about 2.9 degrees of heading.
        if (Vector3.Distance(direction, m_Avatar.Transform.forward) < 0.05f)
        {
          if (disableWhenAligned)
          {
            m_AiAvatar.DirectionSteer.Active = false;
          }
          return true;
        }
        else
        {
          ConfigureDirection(direction, disableWhenAligned, successEvent);
        }
      }
      else
      {
        ConfigureDirection(direction, disableWhenAligned, successEvent);
      }
      return false;
    }

    // Evade

    /// <summary>
    /// Evade from menace
    /// </summary>
    /// <param name="menace"></param>
    /// <returns>true if success</returns>
    protected bool EvadeFrom(PassToTen.Avatar.IAvatar menace)
    {
      // A squared distance of 4 means a safe radius of 2 units.
      return EvadeFrom(menace, 4f, null);
    }
    protected bool EvadeFrom(PassToTen.Avatar.IAvatar menace, float sqrEvadeDist)
    {
      return EvadeFrom(menace, sqrEvadeDist, null);
    }
    protected bool EvadeFrom(PassToTen.Avatar.IAvatar menace, float sqrEvadeDist, Event successEvent)
    {
      if (!m_AiAvatar.EvasionSteer.Active)
      {
        // Inverted test: success (true) means the menace is already at or beyond the safe
        // distance.
        if ((menace.Position - Position).sqrMagnitude < sqrEvadeDist)
        {
          ConfigureEvasion(menace.Vehicle, successEvent, sqrEvadeDist);
        }
        else
        {
          return true;
        }
      }
      else
      {
        ConfigureEvasion(menace.Vehicle, successEvent, sqrEvadeDist);
      }
      return false;
    }

    protected bool EvadeFrom(JalbeVio.Steering.Vehicle menace, float sqrEvadeDist)
    {
      if (!m_AiAvatar.EvasionSteer.Active)
      {
        if ((menace.Position - Position).sqrMagnitude < sqrEvadeDist)
        {
          ConfigureEvasion(menace.Vehicle, null, sqrEvadeDist);
        }
        else
        {
          return true;
        }
      }
      else
      {
        ConfigureEvasion(menace.Vehicle, null, sqrEvadeDist);
      }
      return false;
    }

    /// <summary>
    /// Flee to a position
    /// </summary>
    /// <param name="menace"></param>
    /// <returns></returns>
    protected bool FleeFrom(Vector3 menace)
    {
      return FleeFrom(menace, 4f, null);
    }
    protected bool FleeFrom(Vector3 menace, float sqrSafeDist)
    {
      return FleeFrom(menace, sqrSafeDist, null);
    }
    protected bool FleeFrom(Vector3 menace, float sqrSafeDist, Event successEvent)
    {
      if (!m_AiAvatar.FleeSteer.Active)
      {
        if ((menace - Position).sqrMagnitude < sqrSafeDist)
        {
          ConfigureFlee(menace, sqrSafeDist, successEvent);
        }
        else
        {
          return true;
        }
      }
      else
      {
        ConfigureFlee(menace, sqrSafeDist, successEvent);
      }
      return false;
    }

    /// <summary>
    /// Unalign the avatar from the target
    /// </summary>
    /// <param name="menace"></param>
    /// <param name="target"></param>
    protected void Unalign(Vehicle menace, Transform target)
    {
      ConfigureUnalignment(menace, target, null);
    }
    protected void Unalign(Vehicle menace, Transform target, Event successEvent)
    {
      ConfigureUnalignment(menace, target, successEvent);
    }

    /// <summary>
    /// Look to... direction and aligned the feet to the head
    /// </summary>
    protected bool LookTo(Vector3 direction)
    {
      // is the head oriented on direction?
      if (Vector3.Distance(direction, AvatarControlled.Transform.forward) > 0.05f)
      {
        // no: prepare to look to direction
        AvatarVehicle.LookAt(direction);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Look at... position (look at planar direction)
    /// </summary>
    protected bool LookAt(Vector3 position)
    {
      // The target is flattened to my own height so only yaw is compared.
      Vector3 direction = (new Vector3(position.x, Position.y, position.z) - Position).NormalizedSafe();

      // is the head oriented on direction?
      if (Vector3.Distance(direction, AvatarControlled.Transform.forward) > 0.05f)
      {
        // no: prepare to look to direction
        AvatarVehicle.LookAt(direction);
        return false;
      }
      return true;
    }

    /// <summary>
    /// The tolerance is in degrees, unlike the chord test of the other overloads.
    /// </summary>
    protected bool LookAt(Vector3 position, float angleTolerance)
    {
      Vector3 direction = (new Vector3(position.x, Position.y, position.z) - Position).NormalizedSafe();

      // is the head oriented on direction?
      if (Vector3.Angle(direction, AvatarControlled.Transform.forward) > angleTolerance)
      {
        // no: prepare to look to direction
        AvatarVehicle.LookAt(direction);
        return false;
      }
      return true;
    }


    protected void TrySprint()
    {
      if (CanSprint())
      {
        Brain.Sprint();
        // The sprint clock restarts after each sprint, so CanSprint gates the next one.
        Brain.ResetClock(AiAvatar.EClockName.Sprint);
      }
    }

    protected bool DoesTackle()
    {
      if (!OpponentTeam.AiBrain.ActionInProgress && BallHolder == null)
        return true;
      return false;
    }

    /// <summary>
    /// The AI wants to intercept if the team doesn't have the ball, an opponent have and the AI doesn't make another action
    /// </summary>
    /// <returns>null if no avatar willing to make an interception, the avatar if he wants</returns>
    protected AiAvatar DoesIntercept()
    {
      // Returns the first nearby opponent, in dictionary order, that the holder lists as a pass
      // target and that is not already taken. The holder's closest enemy is excluded because it
      // blocks instead.
      if (Brain.GetClock(AiAvatar.EClockName.Intercept) && OpponentTeam.HasTheBall() && !Brain.AiTeam.ActionInProgress && BallHolder != null && Brain != AiBallHolder.ClosestEnnemy)
      {
        foreach (AiAvatar avatar in Brain.ClosestEnnemies.Values)
        {
          // can't intercept a ball I have!
          if (avatar == AiBallHolder)
            continue;

          // an avatar already taken can't make an interception
          if (Brain.AiTeam.TakenAvatars.Contains(avatar))
            continue;

          // only intercept the giver if it willing to give it to me!
          if (AiBallHolder.PassTargets.Contains(avatar))
            return avatar;
        }
      }
      return null;
    }

    /// <summary>
    /// The AI wants to block if the opponent team has the ball, an opponent hold the ball, AI is the closest one from ball holder, the ball holder could pass
    /// </summary>
    /// <returns>true if the AI wants to block</returns>
    protected bool DoesBlock()
    {
      if (OpponentTeam.HasTheBall() && BallHolder != null && Brain == AiBallHolder.ClosestEnnemy && AiBallHolder.CouldPass())
        return true;
      return false;
    }

    /// <summary>
    /// The AI wants to demark if the AI team has the ball, the AI is not the holder, and the clock has finish
    /// </summary>
    /// <returns>true if the AI wants to demark</returns>
    protected bool DoesDemark()
    {
      // Avatars the holder already lists as pass targets do not demark.
      if (Brain.GetClock(AiAvatar.EClockName.Demark) && TeamHasBall() && !IsBallHolder() && !AiBallHolder.PassTargets.Contains(Brain))
        return true;
      return false;
    }

    /// <summary>
    /// True only when the team does not hold the ball, no team tackler yet, the
    /// ball within StartTacklingDist, and the tackle clock ready.
    /// </summary>
    protected bool CanTackle()
    {
      if (!TeamHasBall())
      {
        if (Brain.AiTeam.Tackler != null)
        {
          return false;
        }
        if ((Ball.Position - Position).magnitude > Brain.GetConstant("StartTacklingDist"))
        {
          return false;
        }
        if (Brain.AiTeam.Tackler != null)
        {
          return false;
        }
        if (Brain.GetClock(AiAvatar.EClockName.Tackle))
          return true;
      }

      return false;
    }

    protected bool CanSprint()
    {
      return m_AiAvatar.GetClock(AiAvatar.EClockName.Sprint);
    }

    protected bool AmIClosestFromBallHolder()
    {
      // Is it me who is closest?
      // is the holder teammate
      if (TeamHasBall())
      {
        return (AiBallHolder.ClosestFriend == Brain);
      }
      // is a opponent who has the ball
      if (OpponentTeamHasBall())
      {
        return (AiBallHolder.ClosestEnnemy == Brain);
      }
      return false;
    }
    #endregion
    // ------------------------------------------------------------------------

    #region Evaluation

    protected bool SomebodyHasBall()
    {
      return (BallHolder != null);
    }

    protected bool IsBallHolder()
    {
      return BallHolder == AvatarControlled;
    }

    protected bool OpponentTeamHasBall()
    {
      // Requires both a current holder and the opposing team reporting possession.
      return SomebodyHasBall() && (OpponentTeam).HasTheBall();
    }

    protected bool TeamHasBall()
    {
      return SomebodyHasBall() && Team.HasTheBall();
    }
    #endregion
    // ------------------------------------------------------------------------

    #region Control
    protected void ModulateSpeed(float distToTarget, float factor)
    {
      // Speed factor runs from 0.2 to 1.0. With SlowDistance 4 and factor 0.5, full speed is
      // reached at 2 units, it is 0.6 at 1 unit and 0.2 at 0.
      AvatarVehicle.SetSpeed(0.2f + Mathf.Clamp01(distToTarget/(factor*Brain.GetConstant("SlowDistance"))) * 0.8f);
    }
    #endregion
    // ------------------------------------------------------------------------

    #region Configuration
    // Set up the seek steering
    private void ConfigureSeek(Vector3 position, float sqrReachDist, Event successEvent)
    {
      m_AiAvatar.SeekSteer.Target = position;
      m_AiAvatar.SeekSteer.Active = true;
      m_AiAvatar.SeekSteer.SqrCatchDistance = sqrReachDist;
      m_AiAvatar.SeekSteer.SuccessEvent = successEvent;
      // The helpers only report arrival from their inactive branch, so the steer must switch
      // itself off on success.
      m_AiAvatar.SeekSteer.DoesDeactive = true;
    }

    // set up the arrive steering behaviour
    private void ConfigureArrival(Vector3 position, float sqrReachDist, float startBrakeDistance, Event successEvent)
    {
      m_AiAvatar.ArrivalSteer.Target = position;
      m_AiAvatar.ArrivalSteer.Active = true;
      m_AiAvatar.ArrivalSteer.SqrCatchDistance = sqrReachDist;
      m_AiAvatar.ArrivalSteer.StartBrakeDistance = startBrakeDistance;
      m_AiAvatar.ArrivalSteer.SuccessEvent = successEvent;
      m_AiAvatar.ArrivalSteer.DoesDeactive = true;
    }

    // Set up the flee steering
    private void ConfigureFlee(Vector3 position, float sqrSafeDist, Event successEvent)
    {
      m_AiAvatar.FleeSteer.Menace = position;
      m_AiAvatar.FleeSteer.Active = true;
      m_AiAvatar.FleeSteer.SqrSafeDistance = sqrSafeDist;
      m_AiAvatar.FleeSteer.SuccessEvent = successEvent;
      m_AiAvatar.FleeSteer.DoesDeactive = true;
    }

    // Set up the pursuit steering
    private void ConfigurePursuit(Vehicle target, float sqrReachDist, Event successEvent)
    {
      m_AiAvatar.PursuitSteer.Target = target;
      m_AiAvatar.PursuitSteer.Active = true;
      m_AiAvatar.PursuitSteer.SqrCatchDistance = sqrReachDist;
      // The pursuit aims 0.25 s ahead of the target. CatchBall overwrites this on every update.
      m_AiAvatar.PursuitSteer.PredictionTime = 0.25f;
      m_AiAvatar.PursuitSteer.SuccessEvent = successEvent;
      m_AiAvatar.PursuitSteer.DoesDeactive = true;
    }

    /// <summary>
    /// Configure the direction steer
    /// </summary>
    /// <param name="direction"></param>
    /// <param name="disableWhenAligned"></param>
    /// <param name="successEvent"></param>
    private void ConfigureDirection(Vector3 direction, bool disableWhenAligned, Event successEvent)
    {
      m_AiAvatar.DirectionSteer.Active = true;
      m_AiAvatar.DirectionSteer.Direction = direction;
      m_AiAvatar.DirectionSteer.SuccessEvent = successEvent;
      // The direction steer deactivates itself only when asked to disable on alignment.
      m_AiAvatar.DirectionSteer.DoesDeactive = disableWhenAligned;
    }

    /// <summary>
    /// Configure the evasion behaviour
    /// </summary>
    /// <param name="menace"></param>
    /// <param name="successEvent"></param>
    private void ConfigureEvasion(Vehicle menace, Event successEvent, float sqrEvadeDist)
    {
      m_AiAvatar.EvasionSteer.Active = true;
      m_AiAvatar.EvasionSteer.Menace = menace;
      m_AiAvatar.EvasionSteer.SqrSafeDistance = sqrEvadeDist;
      m_AiAvatar.EvasionSteer.PredictionTime = 0.5f;
      m_AiAvatar.EvasionSteer.SuccessEvent = successEvent;
      m_AiAvatar.EvasionSteer.DoesDeactive = true;
    }

    /// <summary>
    /// Configure the unalign behaviour
    /// </summary>
    /// <param name="menace"></param>
    /// <param name="target"></param>
    /// <param name="successEvent"></param>
    private void ConfigureUnalignment(JalbeVio.Steering.Vehicle menace, Transform target, Event successEvent)
    {
      m_AiAvatar.UnalignmentSteer.Active = true;
      m_AiAvatar.UnalignmentSteer.Menace = menace;
      // A fixed 1.5-unit safe distance, not a squared one like the other steers.
      m_AiAvatar.UnalignmentSteer.SafeDistance = 1.5f;
      m_AiAvatar.UnalignmentSteer.TargetTransform = target;
      m_AiAvatar.UnalignmentSteer.SuccessEvent = successEvent;
      m_AiAvatar.UnalignmentSteer.DoesDeactive = true;
    }
    #endregion
    // ------------------------------------------------------------------------

    #region Accessor

    public AiAvatar Brain
    {
      get { return m_AiAvatar; }
    }

    public PassToTen.Avatar.IAvatar AvatarControlled
    {
      get { return m_AiAvatar.AvatarControlled; }
    }

    public AvatarVehicle AvatarVehicle
    {
      get { return AvatarControlled.Vehicle; }
    }

    public ITeam Team
    {
      get { return m_Team; }
    }

    public IBall Ball
    {
      get { return m_Ball; }
    }

    public ITeam OpponentTeam
    {
      get { return m_OpponentTeam; }
    }

    public DataTable DataTable
    {
      get
      {
        return m_AiAvatar.DataTable;
      }
    }

    public IField Field
    {
      get { return DataTable.Field; }
    }

    public Vector3 Position
    {
      // This is the avatar position with y dropped.
      get { return m_Avatar.Position.NoY(); }
    }

    public PassToTen.Avatar.IAvatar BallHolder
    {
      get { return DataTable.BallHolder; }
    }

    public AiAvatar AiBallHolder
    {
      get { return DataTable.AiBallHolder; }
    }
    #endregion
  }
}
