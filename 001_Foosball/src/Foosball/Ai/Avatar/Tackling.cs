/*
 * Steers an AI defender into a tackle on the opponent carrying the ball, aiming at a prediction of
 * where the ball will be. Each Update first checks whether tackling still makes sense.
 * PrepareAction then refreshes the prediction and picks a launch distance from the avatar's speed.
 * It either moves the avatar into a ring around the predicted ball or reports it ready, after
 * which MakeAction tackles once. Enter sends any other team presser or tackler to its default
 * state, and Exit clears every team role that points at this brain. The tackle's finish event then
 * sends the brain to pushing if it won the ball, or back to default.
 */
namespace Foosball.Ai.Avatar
{
  using System;
  using UnityEngine;
  using Foosball.Avatar; 
  using Foosball.Steering;
  using Foosball.Observation;
  using Sports.Observation;

  class Tackling : TimedAvatarState, IFinishableState
  {
    /// <summary>
    /// Ball velocity scaled by a time factor and added to the ball's or target's position;
    /// refreshed only when m_PredictionClock runs out.
    /// </summary>
    private Vector3 m_Prediction = Vector3.zero;
    private IAvatar m_Target;
    private float m_PredictionClock = 0;
    /// <summary>
    /// Set by MakeAction and never reset here, so one state instance tackles at most once.
    /// </summary>
    private bool m_ActionDone;

    /// <summary>
    /// Preferred distance from the predicted ball at launch; the tackle fires only within plus or
    /// minus m_TackleDistTolerance of it.
    /// </summary>
    private float m_TackleLaunchDistance;
    private float m_TackleDistTolerance;

    #region Constructors and Destructors

    public Tackling(IAvatar target)
    {
      m_Target = target;
    }

    #endregion

    #region Public Methods

    #region Methods from State

    public override void Enter()
    {
      base.Enter();
      this.Brain.Avoidance = false;
      this.AvatarVehicle.HasInertia = true;
      this.AvatarVehicle.LookEnabled = false;

      // Other brains holding the presser or tackler role are sent back to default, leaving this
      // brain to press.
      if (this.Brain.AiTeam.Presser != null && this.Brain.AiTeam.Presser != this.Brain)
      {
        this.Brain.AiTeam.Presser.DefaultState();
      }
      if (this.Brain.AiTeam.Tackler != null && this.Brain.AiTeam.Tackler != this.Brain)
      {
        this.Brain.AiTeam.Tackler.DefaultState();
      }

      this.m_TackleLaunchDistance = this.Brain.GetConstant("TackleSlidedLaunchDistance");
      this.m_TackleDistTolerance = this.Brain.GetConstant("TackleDistTolerance");
    }

    public override void Update()
    {
      // Inertia is therefore only on between Enter and the first Update.
      this.AvatarVehicle.HasInertia = false;

      // Gives up when this avatar has the ball, nobody has it, its own team has it, or
      // StillCanTackle refuses.
      if (this.IsBallHolder() || this.BallHolder == null || this.Team.HasTheBall() || !this.StillCanTackle())
      {
        this.Brain.DefaultState();
        return;
      }

      base.Update();

      if (this.PrepareAction())
      {
        if (!this.m_ActionDone)
        {
          this.MakeAction();
        }
      }
    }

    public override void Exit()
    {
      base.Exit();
      if (this.Brain.AiTeam.Blocker == this.Brain)
      {
        this.Brain.AiTeam.Blocker = null;
      }
      if (this.Brain.AiTeam.Presser == this.Brain)
      {
        this.Brain.AiTeam.Presser = null;
      }
      if (this.Brain.AiTeam.Tackler == this.Brain)
      {
        this.Brain.AiTeam.Tackler = null;
      }
    }

    #endregion

    #region Methods from ActionState

    /// <summary>
    /// Returns true when the avatar may launch the tackle; otherwise it issues the steering for
    /// this frame.
    /// </summary>
    public bool PrepareAction()
    {
      // Below speed 1 the standing launch distance is used with a quarter of the tolerance.
      // Example: a tolerance of 0.8 gives a band of plus or minus 0.2.
      if (this.AvatarControlled.CurrentSpeed < 1f)
      {
        this.m_TackleLaunchDistance = this.Brain.GetConstant("TackleLaunchDistance");
        this.m_TackleDistTolerance = this.Brain.GetConstant("TackleDistTolerance") / 4f;
      }
      else
      {
        this.m_TackleLaunchDistance = this.Brain.GetConstant("TackleSlidedLaunchDistance");
        this.m_TackleDistTolerance = this.Brain.GetConstant("TackleDistTolerance");
      }

      TryRefreshPrediction();

      Vector3 vector = this.Ball.Position + this.m_Prediction;
      float d = (vector - this.Position).magnitude;
      // f is the cosine between the target's facing and the direction from the predicted ball to
      // this avatar; it is negative when the avatar is behind the target.
      float f = Vector3.Dot(this.m_Target.Forward, (this.Position - vector).NormalizedSafe());
      // Inside the rear exclusion cone, only an aggressive avatar already in the distance band may
      // tackle. Any other avatar moves to a point beside the target with fleeing turned off.
      if (f <= -this.Brain.GetConstant("TackleExclusionCone"))
      {
        if ((d >= this.m_TackleLaunchDistance - this.m_TackleDistTolerance)
          && (d <= this.m_TackleLaunchDistance + this.m_TackleDistTolerance)
          && (this.AvatarControlled.Stats.GetAggressivity() == AvatarStats.EAggressivity.Aggressive))
        {
          return true;
        }

        this.GoToPosition(this.GetTarget(), 0.01f);
        this.Brain.FleeSteer.Disable();
        return false;
      }

      // Closer than the band: back away from the predicted ball with seeking off.
      if (d < this.m_TackleLaunchDistance - this.m_TackleDistTolerance)
      {
        this.FleeFrom(this.Ball.Position + this.m_Prediction, this.m_TackleLaunchDistance * this.m_TackleLaunchDistance);
        this.Brain.SeekSteer.Disable();
        return false;
      }

      // Beyond the band: approach the predicted ball with fleeing off.
      if (d > this.m_TackleLaunchDistance + this.m_TackleDistTolerance)
      {
        this.GoToPosition(this.Ball.Position + this.m_Prediction, this.m_TackleLaunchDistance * this.m_TackleLaunchDistance);
        this.Brain.FleeSteer.Disable();
        return false;
      }

      // When the brain is not IsGoal and is peaceful, it holds back while the target is within
      // PeacefullSqrGoalDist (squared) of the Goal position. The exception is when the target's
      // brain has no state or is already shooting.
      if (!this.Brain.IsGoal && this.AvatarControlled.Stats.GetAggressivity() == AvatarStats.EAggressivity.Peacefull &&
        (this.m_Target.Position - this.Goal.Position).sqrMagnitude < this.Brain.GetConstant("PeacefullSqrGoalDist"))
      {
        AiAvatar targetBrain = this.m_Target.AiBrain;
        if (targetBrain.CurrentState != null && !(targetBrain.CurrentState is Shooting))
        {
          return false;
        }
      }

      return true;
    }

    public bool MakeAction()
    {
      // The normalized direction to the predicted ball is the tackle direction.
      this.Brain.Tackle((this.Ball.Position + this.m_Prediction - this.Position).NormalizedSafe());
      this.m_ActionDone = true;
      // Restarts the team-wide tackle clock.
      this.Brain.AiTeam.ResetClock("TeamTackleClock");
      return true;
    }

    public override void OnDrawGizmos()
    {
      Vector3 offset = 0.2f * Vector3.up;
      Vector3 ball = this.Ball.Position + this.m_Prediction;
      float d = Vector3.Dot(this.m_Target.Forward, (this.Position - ball).NormalizedSafe());
      // Red means the avatar is within the rear exclusion cone, where only aggressive tackles are
      // allowed.
      if (d <= -this.Brain.GetConstant("TackleExclusionCone"))
      {
        Gizmos.color = Color.red;
      }
      else
      {
        Gizmos.color = Color.green;
      }
      Gizmos.DrawSphere(this.Position, 0.25f);

      Gizmos.color = Color.blue;
      Gizmos.DrawLine(offset + this.Position, offset + this.GetTarget());

      // Exclusion area
      Gizmos.color = Color.yellow;
      Gizmos.DrawLine(offset + ball, offset + ball + (-Target.Forward * this.Brain.GetConstant("TackleExclusionCone") + Target.Transform.right) * (this.m_TackleLaunchDistance + this.m_TackleDistTolerance));
      Gizmos.DrawLine(offset + ball, offset + ball + (-Target.Forward * this.Brain.GetConstant("TackleExclusionCone") - Target.Transform.right) * (this.m_TackleLaunchDistance + this.m_TackleDistTolerance));

      // Player distance
      Gizmos.DrawWireSphere(ball, this.m_TackleLaunchDistance - this.m_TackleDistTolerance);
      Gizmos.DrawWireSphere(ball, this.m_TackleLaunchDistance + this.m_TackleDistTolerance);

      // Prediction line
      Gizmos.color = Color.Lerp(Color.yellow, Color.red, 0.5f);
      Gizmos.DrawLine(offset + Target.Position, offset + Target.Position + m_Prediction);

      // Ball -> Me
      Gizmos.color = Color.magenta;
      Gizmos.DrawLine(this.Position, this.Ball.Position + this.m_Prediction);

    }

    #endregion

    #region Methods from IFinishable

    public void OnActionFinished(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
    {
      // Only the tackle's own finish event is handled.
      if (evt.m_Action == AvatarActionEvent.EValue.Tackle)
      {
        if (this.AvatarControlled.HasTheBall())
        {
          this.Brain.Pushing();
        }
        else
        {
          this.Brain.DefaultState();
        }
      }
    }

    #endregion

    #endregion

    #region Private Methods

    /// <summary>
    /// Returns false when this team holds the ball, or when AiBallHolder.IsGoal is set and the ball
    /// is inside the opponent goal's keeper zone. It also returns false when the Goal position is
    /// ahead of the avatar and close by.
    /// </summary>
    private bool StillCanTackle()
    {
      if (this.TeamHasBall())
      {
        return false;
      }
      if (this.AiBallHolder.IsGoal && this.OpponentGoal.IsInGoalKeeperZone(this.Ball.Position))
      {
        return false;
      }
      if (this.AvatarVehicle.isAhead(this.Goal.Position))
      {
        // The squared distance is compared with StartTacklingDist times 2.25. Example: a constant
        // of 4 gives a threshold of 9, so the cutoff is 3 units.
        if ((this.Goal.Position - this.Position).sqrMagnitude < (this.Brain.GetConstant("StartTacklingDist") * 2.25f))
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Chooses the approach point used from inside the exclusion cone.
    /// </summary>
    private Vector3 GetTarget() // Attaquer le joueur.
    {
      if (this.isTargetStatic())
      {
        return GetStaticTarget();
      }
      else
      {
        return GetMovingTarget();
      }
    }

    private Vector3 GetStaticTarget() // Attaquer la balle.
    {
      // For a standing target, the point is taken beside the ball itself.
      Vector3 enemyRight = this.Ball.Position;

      // The sign of side tells which side of the target's right axis this avatar is on, so the
      // point is placed on that same side, m_TackleLaunchDistance away.
      float side = Vector3.Dot(this.Position - this.m_Target.Position, this.m_Target.Transform.right);
      if (side > 0f)
      {
        enemyRight += this.m_Target.Transform.right * this.m_TackleLaunchDistance;
      }
      else
      {
        enemyRight -= this.m_Target.Transform.right * this.m_TackleLaunchDistance;
      }
      return enemyRight;
    }

    private Vector3 GetMovingTarget() // Attaquer le joueur.
    {
      // For a moving target, the point starts at the target's position plus the ball prediction.
      Vector3 enemyRight = m_Target.Position + this.m_Prediction;

      float side = Vector3.Dot(this.Position - this.m_Target.Position, this.m_Target.Transform.right);
      if (side > 0f)
      {
        enemyRight += this.m_Target.Transform.right * this.m_TackleLaunchDistance;
      }
      else
      {
        enemyRight -= this.m_Target.Transform.right * this.m_TackleLaunchDistance;
      }
      return enemyRight;
    }

    /// <summary>
    /// Runs once per PrepareAction. The clock starts at 0, so the first call refreshes; each
    /// refresh draws a new interval between TacklePredictionRefreshClock and twice that value.
    /// </summary>
    private void TryRefreshPrediction()
    {
      if (m_PredictionClock <= 0)
      {
        this.m_PredictionClock = UnityEngine.Random.Range(this.Brain.GetConstant("TacklePredictionRefreshClock"), this.Brain.GetConstant("TacklePredictionRefreshClock") * 2);
        this.m_Prediction = this.Ball.Velocity;

        if (this.AvatarControlled.CurrentSpeed < 1f)
        {
          // Example: a slow avatar with a ball velocity of (5,0,0) gets a prediction of
          // (0.08,0,0).
          this.m_Prediction *= 0.016f;
        }
        else
        {
          this.m_Prediction *= this.Brain.GetConstant("TacklePredictionTime");
        }
      }
      else
      {
        this.m_PredictionClock -= UnityEngine.Time.deltaTime;
      }
    }

    private bool isTargetStatic()
    {
      return (!this.Target.IsMoving());
    }

    #endregion

    #region Properties

    /// <summary>
    /// Read by isTargetStatic and the gizmos; other members use m_Target directly.
    /// </summary>
    public IAvatar Target
    {
      get { return this.m_Target; }
      set { this.m_Target = value; }
    }

    #endregion
  }
}
