/*
 * Sends a loose-ball chaser toward the ball: it pursues the ball's vehicle and tunes the pursuit
 * prediction to the nearest approach time. Within 3 units it turns off avoidance and either turns
 * toward the ball or faces it and slows down. A non-goalkeeper is registered as the team's
 * BallCatcher until Exit. The state gives up as soon as anyone holds the ball, or, for a
 * goalkeeper, once the ball leaves the keeper zone.
 */
using UnityEngine;

using JalbeVio;

using Metegol.Avatar;
using Metegol.Steering;

using MelvoNia.Constants.Event;


namespace Metegol.Ai.Avatar
{
	internal class CatchBall : TimedAvatarState
	{

		public CatchBall()
		{
		}

		public override void Enter()
		{
			base.Enter();
			Brain.Avoidance = true;
			Brain.AvoidMask = RadarME.EFilterMask.Team;
			Brain.Containment = false;

			
			if (!Brain.IsGoal)
			{
				Brain.AiTeam.BallCatcher = Brain;
			}
		}

		public override void Update()
		{
			if (IsBallHolder() || TeamHasBall() || SomebodyHasBall())
			{
				Brain.DefaultState();
				return;
			}

			if (Brain.IsGoal && !Goal.IsInGoalKeeperZone(Ball.Position))
			{
				Brain.DefaultState();
				return;
			}

			if (ReflexPass())
			{
				return;
			}

			base.Update();

			GoToVehicle(Ball.Vehicle,0.01f);
			
			Brain.PursuitSteer.PredictionTime = AvatarVehicle.PredictNearestApproachTime(Ball.Vehicle);

			var to = Ball.Position - Position;

			float sqrmagnitude = to.sqrMagnitude;
			// 9.0 is 3 units squared. The 0.99 threshold requires the ball to be almost straight
			// ahead before the avatar looks at it and slows down.
			if(sqrmagnitude < 9.0f)
			{
				var orientationCos = AvatarVehicle.isAhead(Ball.Position, 0.99f);

				if (!orientationCos)
				{
					Brain.JustTurnYourself();
				}
				else
				{
					AvatarControlled.Transform.LookAt(Ball.Position, Vector3.up);
					ModulateSpeed(to.magnitude, 0.5f);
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
			if (!Brain.IsGoal)
			{
				Brain.AiTeam.BallCatcher = null;
			}
		}
	}
}
