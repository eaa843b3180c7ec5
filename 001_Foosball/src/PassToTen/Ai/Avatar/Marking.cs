namespace PassToTen.Ai.Avatar
{
  using UnityEngine;
  using PassToTen.Steering;
  using static MelvoNia.Constants.Game;

  class Marking : AvatarState
  {
    #region State
    public override void Enter()
    {
      base.Enter();

      Brain.Avoidance = true;
      Brain.AvoidMask = RadarPTT.EFilterMask.AllPlayer;
      Brain.Containment = true;
      Brain.Separation = true;
    }

    public override void Update()
    {
      // Is the avatar the ball holder? Does the avatar have to give the ball?
      if (ReflexPass())
        return;

      // If my team has the ball
      if (Team.HasTheBall())
      {
        Brain.DefaultState();
        return;
      }

      // If there is a pass in progress...
      if (DoesBlock())
      {
        Brain.Blocking();
        return;
      }

      // If there is a pass in progress...
      AiAvatar willingAvatar = DoesIntercept();
      if (willingAvatar != null)
      {
        Brain.Intercepting(willingAvatar);
        return;
      }

      // case of ball holder is NULL : f.e. ball goes out, goal...
      if (BallHolder == null || Brain.AiTeam.CurrentPhase == EGamePhase.KickOff ||
          Brain.AiTeam.CurrentPhase == EGamePhase.KickOffVersus)
      {
        GoToPosition(Ball.Position);
      }
    }
    #endregion
  }
}
