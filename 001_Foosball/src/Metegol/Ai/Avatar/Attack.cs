/*
 * Runs an AI avatar whose team holds the ball: reflexes go first, then it returns to the default
 * state if the team lost the ball, switches to demarking when possible, or else enables
 * replacement.
 */
using UnityEngine;
using JalbeVio.Event;
using JalbeVio.Steering;
using Metegol;
using Metegol.Ai;
using static MelvoNia.Constants.Game;
using JalbeVio;
using MelvoNia.Config;
using Metegol.Ai.Avatar;

namespace Metegol.Ai.Avatar
{
	internal class Attack : AvatarState
	{
		public Attack() : base()
		{}
		
		public override void Enter()
		{
			base.Enter();
			Brain.Avoidance = true;
			Brain.AvoidMask = Metegol.Steering.RadarME.EFilterMask.AllPlayer;
		}
		
		public override void Update ()
		{
			// A true result ends this update, so the later steps cannot override the reflex.
			if(ReflexPass())
			{
				return;
			}
			
			if(!TeamHasBall())
			{
				Brain.DefaultState();
				return;
			}
			
			if(DoesDemark())
			{
				Brain.Demarking();
				return;
			}
			
			Brain.Replacment = true;
			
			// standing still: keep an eye on the ball.
			if(Matht.MoreOrLessEquals(AvatarVehicle.Speed, 0))
			{
				LookAt(Ball.Position);
			}
		}
		
		protected bool NeedToHurryUp()
		{
			Vector3 futureBallPosition = Ball.Vehicle.PredictFuturePosition(Brain.GetConstant("SensePredictionTime"));
			
			// Example: home z 0, ball z 5, predicted ball z 6, avatar z 7 gives true.
			if(Brain.TargetHomePosition.z < Ball.Position.z)
			{
				if(Position.z > futureBallPosition.z)
				{
					return(true);
				}
			}
			return(false);
		}
	}
}
