using static MelvoNia.Constants.Game;
namespace PassToTen.Ai.Avatar
{
  using JalbeVio;
  using PassToTen.Steering;

  class Demarked : AvatarState
  {
    #region State
    public override void Enter()
    {
      // The base Enter stops previous steers first. The flags set below apply on top of that.
      base.Enter();

      // after the clock has been set to false, have the behaviour under control
      Brain.Avoidance = true;
      Brain.AvoidMask = RadarPTT.EFilterMask.AllPlayer;
      Brain.Containment = true;
      Brain.Separation = true;
    }

    /// <summary>
    /// ReflexPass comes first so a new holder switches to the ball-holder state before the
    /// possession exit.
    /// </summary>
    public override void Update()
    {
      // Is the avatar the ball holder? Does the avatar have to give the ball?
      if (ReflexPass())
        return;

      // no more demark when my team doesn't have the ball
      if (OpponentTeam.HasTheBall())
      {
        Brain.DefaultState();
        return;
      }

      // check conditions for demark
      if (DoesDemark())
      {
        Brain.Demarking(BallHolder);
        return;
      }

      // Turns toward the ball only when standing still.
      if (Matht.MoreOrLessEquals(AvatarVehicle.Speed, 0f))
      {
        LookAt(Ball.Position);
      }
    }
    #endregion
  }
}
