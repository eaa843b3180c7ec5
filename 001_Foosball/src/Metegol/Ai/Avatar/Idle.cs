/*
 * Stops the avatar: Enter turns off steering and issues a zero move, and Update keeps the move at
 * zero and looks at the ball once speed is about zero. Update then calls DefaultState on every
 * pass.
 */
using UnityEngine;

using JalbeVio;

using Metegol;
using Metegol.Avatar;


namespace Metegol.Ai.Avatar
{
	internal class Idle : AvatarState
	{
		public Idle()
		{
		}

		public override void Enter()
		{
			base.Enter();

			Brain.SteersOff();
			Brain.JustTurnYourself();

			Brain.AvatarControlled.Move(Vector3.zero, MelvoNia.Constants.Game.EMoveType.NormalWithoutTurnBack);

		}

		public override void Update()
		{
			Brain.AvatarControlled.Move(Vector3.zero, MelvoNia.Constants.Game.EMoveType.NormalWithoutTurnBack);

			if (Matht.MoreOrLessEquals(AvatarVehicle.Speed, 0f))
			{
				LookAt(Ball.Position);
			}

			Brain.DefaultState();

		}
	}

}
