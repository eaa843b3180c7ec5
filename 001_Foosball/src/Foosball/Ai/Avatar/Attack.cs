/*
 * Moves a non-holding teammate toward its home target while its team keeps the ball. ReflexPass
 * and demarking get first say, and losing the ball sends the brain to its default state. Speed
 * eases with distance to the target, or the avatar sprints when NeedToHurryUp returns true.
 */
using UnityEngine;
using Foosball.Steering;
using Foosball.Avatar;


namespace Foosball.Ai.Avatar
{
	class Attack : AvatarState
	{
		public Attack()
		{
		}		
		
		public override void Enter()
		{
			base.Enter ();
			Brain.Avoidance = true;			
			Brain.AvoidMask = RadarFB.EFilterMask.AllPlayer;
		}
		
		public override void Update ()
		{
			if (ReflexPass())
				return;
			
			if (!Team.HasTheBall())
			{
				Brain.DefaultState();
				return;
			}
			
			if (DoesDemark())
			{
				Brain.Demarking(BallHolder);	
				return;
			}
			
			
			Brain.Replacment = true;
			
			float slowDownFactor = 1.0f;
			
			// A negative dot means the avatar faces from the opponent goal toward its own. A
			// factor of 0.5 halves the easing distance: with SlowDistance 4 and 1 unit to go,
			// speed is 0.6 instead of 0.4.
			if (Vector3.Dot(AvatarControlled.Forward, OpponentGoal.Position - Goal.Position) < 0.0f)
				slowDownFactor = 0.5f;
				
			if (!NeedToHurryUp())
				ModulateSpeed((Brain.TargetHomePosition - Position).magnitude, slowDownFactor);
			else 
				TrySprint();

			if (!Brain.Replacment)
				if (JalbeVio.Matht.MoreOrLessEquals(AvatarVehicle.Speed,0.0f))
					LookAt(Ball.Position);
		}
		
		
		protected bool NeedToHurryUp()
		{
			Vector3 futureBallPos = Ball.Vehicle.PredictFuturePosition(Brain.GetConstant("SensePredictionTime")); 
			
			// Example for the right side: home x 2, ball x 5, predicted ball x 4 and avatar x 6
			// give true. The left branch mirrors the signs.
			if (!Team.IsLeftSide) /* Avatar on Right Side*/
			{
				if (Brain.TargetHomePosition.x < Ball.Position.x) /*After*/
				{
					if (Position.x > futureBallPos.x) /*After*/						
					{
						return true;
					}
				}
			}
			else
			{
				if (Brain.TargetHomePosition.x > Ball.Position.x) /*Before*/
				{
					if (Position.x < futureBallPos.x) /*Before*/						
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
