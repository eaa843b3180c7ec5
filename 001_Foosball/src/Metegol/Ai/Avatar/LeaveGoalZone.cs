/*
 * Flees from the goal, with 64 as the distance argument, and switches to Idle once FleeFrom
 * reports true.
 */
using UnityEngine;

using JalbeVio;

using Metegol.Avatar;
using Metegol.Steering;


namespace Metegol.Ai.Avatar
{
	internal class LeaveGoalZone : AvatarState
	{
		public LeaveGoalZone()
		{
		}

		public override void Update()
		{
			if (FleeFrom(Goal.Position, 64.0f))
			{
				Brain.Idle();
			}
		}
	}
}
