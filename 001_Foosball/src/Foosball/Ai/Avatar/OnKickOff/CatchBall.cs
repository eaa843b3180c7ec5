/*
 * Chases the ball for an AI avatar, registered as the team's BallCatcher until Exit. Each frame it
 * leaves the state when anyone holds the ball, or when an IsGoal avatar sees the ball outside the
 * goalkeeper zone, then runs a reflex pass check. Steering switches between arrival at the ball's
 * position and pursuit of the ball's vehicle, depending on whether the own goal is ahead. Within 3
 * units it stops avoiding players and turns or slows to take the ball; farther away it runs and
 * tries to sprint.
 */
using JalbeVio;

using UnityEngine;

using Foosball.Avatar;
using Foosball.Ai.Team;
using static Foosball.Steering.RadarFB;

namespace Foosball.Ai.Avatar
{
    internal class CatchBall :
        TimedAvatarState
    {
        //—————————————————————————————————————————————————————————————————————————
        public CatchBall()
        {
        }

        //—————————————————————————————————————————————————————————————————————————
        public override void Enter()
        {
            base.Enter();
            
            Brain.Avoidance                         = true;
            // While chasing, only teammates are avoided and containment is off.
            Brain.AvoidMask                         = EFilterMask.Team;
            Brain.Containment                       = false;

            Brain.AiTeam.BallCatcher                = this.Brain;
        }

        //—————————————————————————————————————————————————————————————————————————
        public override void Update()
        {
			if(this.IsBallHolder() || this.TeamHasBall() || this.SomebodyHasBall())
			{
				Brain.DefaultState();
				return;
			}

			if(Brain.IsGoal && !this.Goal.IsInGoalKeeperZone(Ball.Position))
			{
				Brain.DefaultState();
				return;
			}
			
			if(this.ReflexPass())
			{
				return;
			}
			
			// The timed base update runs only after the exit checks and the reflex pass.
			base.Update ();

            // Arrive to the ball
            if(this.AvatarVehicle.isAhead(this.Goal.Position))
            {
                // Only one of the two steers acts: arrival when the own goal is ahead, pursuit of
                // the ball's vehicle otherwise.
                this.ArriveToPosition(Ball.Position, 0.01f);
                ((JalbeVio.Steering.Steer)Brain.PursuitSteer).Disable();
            }
            else
            {
                this.GoToVehicle(Ball.Vehicle, 0.01f);
                ((JalbeVio.Steering.Steer)Brain.ArrivalSteer).Disable();
            }
            // Refreshed every frame with the predicted nearest-approach time, whichever steer is
            // active.
            Brain.PursuitSteer.PredictionTime = this.AvatarVehicle.PredictNearestApproachTime(Ball.Vehicle);

            Vector3 ToVector = Ball.Position - Position;
            float ToSqrMagnitude = ToVector.sqrMagnitude;

            // 3 × 3 = 9 is compared with the squared distance, so this branch covers 3 units.
            if(ToSqrMagnitude < 3.0f * 3.0f)
            {
                // If the ball is not ahead within the 0.99 threshold, the avatar turns in place.
                // Otherwise it snaps to face the ball and slows with distance at a 0.5 factor.
                if(!this.AvatarVehicle.isAhead(Ball.Position, 0.99f))
                {
                    Brain.JustTurnYourself();
                }
                else
                {
                    AvatarControlled.Transform.LookAt(Ball.Position, Vector3.up);
                    this.ModulateSpeed(ToVector.magnitude, 0.5f);
                }

                this.Brain.Avoidance   = false;
            }
            else
            {
                this.Brain.Avoidance = true;

                this.Brain.Run();
                this.TrySprint();
            }
        }

        //—————————————————————————————————————————————————————————————————————————
        public override void Exit()
        {
            base.Exit();
            // Clearing on Exit keeps the team from pointing at an avatar that is no longer
            // catching.
            Brain.AiTeam.BallCatcher    = null;
        }
    }
}
