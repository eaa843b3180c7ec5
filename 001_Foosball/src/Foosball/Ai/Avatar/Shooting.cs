/*
 * Makes an AI ball carrier turn toward the opponent goal and shoot, with enemy players avoided.
 * The shot is fired from MakeAction or FallBack while the avatar still holds the ball. Exit also
 * fires it if the action never ran, so leaving the state with the ball always produces a shot. A
 * finished shot or a dropped ball returns the brain to its default state.
 */
namespace Foosball.Ai.Avatar
{
  using UnityEngine;
  using Foosball.Avatar;
  using Foosball.Steering;
  using Observation;
  using Sports.Observation;

  class Shooting : ActionState, IFinishableState
  {
    /// <summary>
    /// Angle returned by PrepareShoot, used only by the gizmo as a half-angle in radians through
    /// Mathf.Tan.
    /// </summary>
    float m_Cone;
    /// <summary>
    /// When true, PrepareAction is ready without the goal being ahead.
    /// </summary>
    bool m_IsInstant = false;

    #region Constructors and Destructors

    public Shooting(bool instant)
      : base()
    {
      m_IsInstant = instant;
    }

    #endregion

    #region Public Methods

    #region Methods from State

    public override void Enter()
    {
      base.Enter();
      this.Brain.Avoidance = true;
      this.Brain.AvoidMask = RadarFB.EFilterMask.EnnemyTeam;
      this.Brain.JustTurnYourself();
    }

    public override void Update()
    {
      if (!this.IsBallHolder())
      {
        this.Brain.DefaultState();
      }

      base.Update();
    }

    public override void Exit()
    {
      if (!m_ActionDone && this.IsBallHolder())
      {
        m_Cone = this.Brain.PrepareShoot();
        this.Brain.Shoot();
      }
    }

    #endregion

    public override void OnDrawGizmos()
    {
      Vector3 offset = 0.1f * Vector3.up;
      Vector3 toGoal = this.OpponentGoal.Position - this.Position;
      Vector3 perp = Vector3.Cross(Vector3.up, toGoal.NormalizedSafe());
      // Half width of the drawn cone at the goal's distance; the two lines end at the goal plus
      // and minus that width along the horizontal perpendicular.
      float m = Mathf.Tan(m_Cone) * toGoal.magnitude;

      Gizmos.color = Color.red;
      Gizmos.DrawLine(offset + this.Position, offset + this.Position + toGoal + perp * m);
      Gizmos.DrawLine(offset + this.Position, offset + this.Position + toGoal - perp * m);
      // The sphere's radius grows with the action timer's fraction of the wait time and reaches
      // the goal distance when the wait ends.
      Gizmos.DrawWireSphere(offset + this.Position, toGoal.magnitude * m_ActionTimer / m_LastTimeToWait);
    }

    #region Methods from ActionState

    public override bool PrepareAction()
    {
      // Turning is requested every frame, even in instant mode.
      LookAt(OpponentGoal.Position);
      return (this.AvatarVehicle.isAhead(this.OpponentGoal.Position)|| m_IsInstant);
    }

    public override bool MakeAction()
    {
      if (this.IsBallHolder())
      {
        m_Cone = this.Brain.PrepareShoot();
        this.Brain.Shoot();
      }
      return true;
    }

    public override void FallBack()
    {
      if (this.IsBallHolder())
      {
        m_Cone = this.Brain.PrepareShoot();
        this.Brain.Shoot();
      }
      base.FallBack();
    }

    #endregion

    #region Methods from IFinishable

    public void OnActionFinished(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
    {
      if ((evt.m_Action == AvatarActionEvent.EValue.Shoot) || (evt.m_Action == AvatarActionEvent.EValue.DropBall))
      {
        this.Brain.DefaultState();
      }
    }

    #endregion

    #endregion
  }
}
