/*
 * Chases a loose ball while no one holds it. The state registers itself as the team's BallCatcher
 * on Enter and clears it on Exit, and it falls back to the default state once anyone gets the
 * ball.
 */
namespace PassToTen.Ai.Avatar
{
  using UnityEngine;
  using JalbeVio.Steering;
  using PassToTen.Ball;
  using PassToTen.Team;
  using JalbeVio;
  using PassToTen.Steering;

  class CatchBall : TimedAvatarState
  {
    #region State
    public CatchBall()
    {
    }

    public override void Enter()
    {
      base.Enter();

      Brain.Avoidance = true;
      Brain.AvoidMask = RadarPTT.EFilterMask.Team;
      Brain.Containment = false;

      Brain.AiTeam.BallCatcher = Brain;
    }

    public override void Update()
    {
      if (IsBallHolder() || TeamHasBall() || SomebodyHasBall())
      {
        Brain.DefaultState();
        return;
      }

      if (ReflexPass())
        return;

      base.Update();

      // Pursues the ball until within 0.1 units. Arrival is disabled, and the pursuit prediction
      // time is set to the nearest-approach time each frame.
      GoToVehicle(Ball.Vehicle, 1e-2f);
      Steer seek = Brain.ArrivalSteer;
      seek.Disable();
      Brain.PursuitSteer.PredictionTime = AvatarVehicle.PredictNearestApproachTime(Ball.Vehicle);

      Vector3 targetDir = Ball.Position - Position;
      float distance = targetDir.sqrMagnitude;
      // A squared distance below 9 means within 3 units.
      if (distance < 9)
      {
        // active saccade
        // is our avatar heading towards target?
        if (!AvatarVehicle.isAhead(Ball.Position, 0.99f))
        {
          // no: be sure feet are aligned to the head
          Brain.JustTurnYourself();
        }
        else
        {
          // Speed is 0.2 + clamp01(d / (0.5 * SlowDistance)) * 0.8. With a SlowDistance of 4 and d
          // = 1, this gives 0.6.
          AvatarControlled.Transform.LookAt(Ball.Position, Vector3.up);

          // Speed scales with distance from the ball, with factor 0.5.
          ModulateSpeed(targetDir.magnitude, 0.5f);
        }
        Brain.Avoidance = false;
      }
      else
      {
        Brain.Avoidance = true;

        Brain.Run();

        TrySprint();
      }
    }

    public override void Exit()
    {
      base.Exit();
      Brain.AiTeam.BallCatcher = null;
    }
    #endregion
  }
}
