/*
 * Runs an AI avatar back toward Brain.TargetHomePosition while its team does not have the ball,
 * returning to Brain.DefaultState as soon as the team gains it. A ReflexPass check runs first each
 * frame. Speed is modulated by the distance to the target, with half the factor when facing the
 * opponent goal, unless the ball is getting past the avatar, in which case it tries to sprint.
 * Once Brain.Replacment is cleared and the avatar has stopped, it turns to face the ball.
 */
using JalbeVio;

using UnityEngine;

using Foosball.Avatar;
using Foosball.Ai.Team;
using static Foosball.Steering.RadarFB;

namespace Foosball.Ai.Avatar
{
    internal class Defend :
        AvatarState
    {

        //—————————————————————————————————————————————————————————————————————————
        public Defend()
        {
            
        }

        //—————————————————————————————————————————————————————————————————————————
        public override void Enter()
        {
            base.Enter();
            
            Brain.Avoidance = true;
            Brain.AvoidMask = EFilterMask.AllPlayer;
        }

        //—————————————————————————————————————————————————————————————————————————
        public override void Update()
        {
            if (this.ReflexPass())
            {
                return;
            }

            if (this.Team.HasTheBall())
            {
                this.Brain.DefaultState();
                return;
            }

            // Set every frame and read below after the speed calls, so the face-the-ball step runs
            // only if something during those calls cleared it.
            this.Brain.Replacment = true;

            float ModulateSpeedFactor = 1.0f;
            // A positive dot product means the avatar faces along the direction from its own goal
            // toward the opponent goal.
            if(Vector3.Dot(AvatarControlled.Forward, (OpponentGoal.Position - Goal.Position).NormalizedSafe()) > 0.0f)
            {
                ModulateSpeedFactor = 0.5f;
            }

            if(!this.NeedToHurryUp())
            {
                this.ModulateSpeed((Brain.TargetHomePosition - this.Position).magnitude, ModulateSpeedFactor);
            }
            else
            {
                this.TrySprint();
            }

            if(!Brain.Replacment && Matht.MoreOrLessEquals(AvatarVehicle.Speed, 0.0f))
            {
                this.LookAt(this.Ball.Position);
            }
        }
        
        //—————————————————————————————————————————————————————————————————————————
        public override void Exit()
        {
            base.Exit();
        }

        //—————————————————————————————————————————————————————————————————————————
        protected bool NeedToHurryUp()
        {
            // For a left-side team this is true when the target x is below the ball's x and the
            // ball's predicted x is below the avatar's x; a right-side team uses the mirrored
            // tests. Example, left side: target 2, ball 5, avatar 4, predicted ball 3 gives true.
            Vector3 BallPredictedPosition = this.Ball.Vehicle.PredictFuturePosition(Brain.GetConstant("SensePredictionTime"));
            if( this.Team.IsLeftSide)
            {
                if( Brain.TargetHomePosition.x < this.Ball.Position.x && Position.x > BallPredictedPosition.x)
                {
                    return true;
                }
            }
            else
            {
                if( Brain.TargetHomePosition.x > this.Ball.Position.x && Position.x < BallPredictedPosition.x)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
