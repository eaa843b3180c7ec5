/*
 * Decides each update how a player without the ball defends. It hands back to the default state
 * when its team has the ball. It switches to Blocking when it is the closest opponent of a holder
 * who could pass. It chases a free ball that is still on the field. When the opposing keeper holds
 * the ball, it steps to a spot at least 8 units from the goal. Otherwise it sets Replacment and
 * turns off seek and pursuit.
 */
using System;
using System.Linq;

using UnityEngine;

using JalbeVio;
using JalbeVio.Steering;

using Metegol.Avatar;
using Metegol.Steering;


namespace Metegol.Ai.Avatar
{
	internal class Defend : AvatarState
	{
		public Defend()
		{
		}

		public override void Enter()
		{
			base.Enter();
			Brain.Avoidance = true;
			Brain.AvoidMask = RadarME.EFilterMask.AllPlayer;
		}

		public override void Update()
		{

			if(ReflexPass())
			{
				return;
			}

			if (this.Team.HasTheBall())
			{
				Brain.DefaultState();
			}
			else if(DoesBlock())
			{
				Brain.Blocking();
			}
			else if (!SomebodyHasBall())
			{
				Brain.Replacment = false;
				Brain.SeekSteer.Disable();
				if (!Field.IsOutOfField(Ball.Position))
					GoToVehicle(Ball.Vehicle);
			}
			else if (this.BallHolder.IsGoalKeeper())
			{
				Brain.Replacment = false;

				Brain.PursuitSteer.Disable();

				Vector3 TargetPos = Position;

				// Example: a target 5 units from the goal is pushed out to 8, while one 12 units
				// away keeps its distance. The z is kept at least 2 units short of the keeper, and
				// x is offset 5 to 10 units along the keeper's forward x. The result is then
				// clamped into the field with a margin of 1.
				TargetPos.z = Mathf.Min(Position.z, DataTable.GoalKeeper.Position.z - 2.0f);
				TargetPos.x = DataTable.GoalKeeper.Position.x + DataTable.GoalKeeper.Forward.x * UnityEngine.Random.Range(5.0f, 10.0f);
				TargetPos -= Goal.Position;
				TargetPos = TargetPos.NormalizedSafe() * Mathf.Max(8.0f, TargetPos.magnitude);
				TargetPos += Goal.Position;

				TargetPos = Field.ClampPositionInField(TargetPos, 1.0f);
				GoToPosition(TargetPos);
			}
			else
			{
				Brain.Replacment = true;
				Brain.SeekSteer.Disable();
				Brain.PursuitSteer.Disable();

			}
		}

		public override void Exit()
		{
			base.Exit();
		}

		
		protected bool DoesBlock()
		{
			if (OpponentTeam.HasTheBall()
				&&	BallHolder != null
				&&	Brain == AiBallHolder.ClosestEnnemy
				&&	AiBallHolder.CouldPass())
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True only when the home target lies beyond the ball in z and the avatar is still short
		/// of the ball's predicted z after SensePredictionTime.
		/// </summary>
		protected bool NeedToHurryUp()
		{
			Vector3 ballPosPrediction = Ball.Vehicle.PredictFuturePosition(Brain.GetConstant("SensePredictionTime"));

			if (Brain.TargetHomePosition.z > Ball.Position.z)
			{
				if (Position.z < ballPosPrediction.z)
				{
					return true;
				}
			}

			return false;
		}
	}
}
