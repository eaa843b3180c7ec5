/*
 * Makes an AI ball carrier pass to a chosen teammate, optionally as a centre, with avoidance of
 * enemy players switched on. It waits in PrepareAction until it faces the target, then triggers
 * the pass in MakeAction or FallBack. When a pass or a ball drop is reported, it restarts the pass
 * clock and returns to the default state.
 */
namespace Foosball.Ai.Avatar
{
  using Foosball.Avatar;
  using Foosball.Steering;
  using Observation;
  using Sports.Observation;

  class Passing : ActionState, IFinishableState
  {
    #region Fields

    private AiAvatar m_Target;
    private bool m_IsCenter;

    #endregion

    #region Constructors and Destructors

    public Passing(AiAvatar target, bool isCenter)
      : base()
    {
      this.m_Target = target;
      this.m_IsCenter = isCenter;
    }

    #endregion

    #region Public Methods

    #region Methods from State

    public override void Enter()
    {
      base.Enter();
      this.Brain.Avoidance = true;
      this.Brain.AvoidMask = RadarFB.EFilterMask.EnnemyTeam;
    }

    public override void Update()
    {
      if (!this.IsBallHolder())
      {
        this.Brain.DefaultState();
      }

      base.Update();
    }

    #endregion

    #region Methods from ActionState

    public override bool PrepareAction()
    {
      // Ready when LookAt reports the target within a 45 degree tolerance, or whenever the vehicle
      // has any nonzero speed.
      return (this.LookAt(this.m_Target.Position, 45f) || this.AvatarVehicle.Speed != 0f);
    }

    public override bool MakeAction()
    {
      // The pass is only issued for a non-null target, but true is returned either way.
      if (this.m_Target != null)
      {
        this.Brain.PreparePass(this.m_Target, this.m_IsCenter);
        this.Brain.Pass();
      }
      return true;
    }

    public override void FallBack()
    {
      this.Brain.PreparePass(this.m_Target, this.m_IsCenter);
      this.Brain.Pass();
    }

    #endregion

    #region Methods from IFinisable

    public void OnActionFinished(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
    {
      // Only a pass or a dropped ball ends the state; other action events are ignored.
      if ((evt.m_Action == AvatarActionEvent.EValue.Pass) || (evt.m_Action == AvatarActionEvent.EValue.DropBall))
      {
        this.Brain.ResetClock(AiAvatar.EClockName.Pass);
        this.Brain.DefaultState();
      }
    }

    #endregion

    #endregion
  }
}
