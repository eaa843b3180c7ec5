/*
 * Stops all steering and keeps the avatar still. It faces the ball, or the origin when holding the
 * ball or within √2 of it, and then hands control straight back to the default state every update.
 */
using static MelvoNia.Constants.Game;
namespace PassToTen.Ai.Avatar
{
  using UnityEngine;
  using JalbeVio;


  class Idle : AvatarState
  {
    #region State
    public override void Enter()
    {
      base.Enter();

      Brain.SteersOff();
      Brain.JustTurnYourself();
      Brain.AvatarControlled.Move(Vector3.zero, EMoveType.NormalWithoutTurnBack);
    }

    public override void Update()
    {
      Brain.AvatarControlled.Move(Vector3.zero, EMoveType.NormalWithoutTurnBack);
      // during a goal...
      if (Matht.MoreOrLessEquals(AvatarVehicle.Speed, 0f))
      {
        Vector3 targetPosition = Ball.Position;
        targetPosition.y = 0;
        // A squared distance below 2 means closer than about 1.41 units.
        if (IsBallHolder() || (targetPosition - Position).sqrMagnitude < 2)
        {
          LookAt(Vector3.zero);
        }
        else
        {
          LookAt(targetPosition);
        }
      }

      Brain.DefaultState();
    }
    #endregion
  }
}
