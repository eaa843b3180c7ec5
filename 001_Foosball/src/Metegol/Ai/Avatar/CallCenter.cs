/*
 * Runs a player that moves to the penalty area to receive a cross. It registers itself as the
 * team's CenterCaller on Enter and clears that slot on Exit or when the opponents win the ball. It
 * shoots at once if the ball reaches it. Once near the penalty spot, it faces the ball, and when
 * seek steering is idle it sidesteps away from the teammate or opponent that CanShareBallWith or
 * CanShootToGoal returns.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Steering;
using Metegol.Avatar;
using Metegol.Steering;


namespace Metegol.Ai.Avatar
{
	internal class CallCenter : TimedAvatarState
	{
		/// <summary>
		/// The constructor replaces this start value: the final value is 36, the square of a 6-unit
		/// radius around the penalty spot.
		/// </summary>
		private float m_SqrRadius = 12.0f;
		public CallCenter()
		{
			m_SqrRadius = 6.0f;
			m_SqrRadius *= m_SqrRadius;
		}

		public override void Enter()
		{
			base.Enter();
			Brain.AiTeam.CenterCaller = Brain;

			TrySprint();
		}

		public override void Update()
		{
			base.Update();

			if(ReflexPass())
			{
				return;
			}

			if (AvatarControlled.HasTheBall())
			{
				Brain.Shooting(true);
				return;
			}

			if (OpponentTeam.HasTheBall())
			{
				Brain.DefaultState();
				Brain.AiTeam.CenterCaller = null;
			}

			if(!GoToPosition(Goal.PenaltySpot.position, m_SqrRadius))
			{
				GoToPosition(Goal.PenaltySpot.position, m_SqrRadius);
				AvatarVehicle.LookEnabled = false;
			}
			else
			{
				AvatarVehicle.LookEnabled = true;
				AvatarVehicle.LookDir = (Ball.Position - Position).NoY().NormalizedSafe();

				if (!Brain.SeekSteer.Active)
				{
					IAvatar shareWith = Brain.CanShareBallWith(BallHolder);
					if (shareWith != null)
					{
						Avoid(shareWith.Position);
					}
					else
					{
						shareWith = Brain.CanShootToGoal();
						if (shareWith != null)
						{
							Avoid(shareWith.Position);
						}
					}

				}
			}
		}

		public override void Exit()
		{
			base.Exit();
			Brain.AiTeam.CenterCaller = null;
		}


		/// <summary>
		/// Sidesteps only while the 20 radius around home holds. It moves along its local x away
		/// from the given position and flips direction when 4 units that way would leave the
		/// field.
		/// </summary>
		private void Avoid(Vector3 EnnemyPosition)
		{
			if (GoToPosition(Brain.HomePosition, 20.0f))
			{
				// The enemy's position in the avatar's local space is negated, and only its local
				// x is kept, giving a sideways direction away from it.
				Vector3 localPos = -AvatarControlled.Transform.worldToLocalMatrix.MultiplyPoint(EnnemyPosition);
				// Multiplying a Matrix4x4 by a Vector3 converts the vector to a Vector4 with w of
				// 0. This applies rotation and scale but no translation, so the result stays a
				// direction.
				Vector3 dir = AvatarControlled.Transform.localToWorldMatrix * localPos.NoY().NoZ();
				dir = dir.NormalizedSafe();

				if (Field.IsOutOfField(Position + dir * 4.0f))
				{
					dir = dir * -1.0f;
				}

				// Fleeing from a point one unit behind dir moves the avatar along dir.
				FleeFrom(Position - dir, 16.0f);
			}
			else
			{
				GoToPosition(Brain.HomePosition, 1.5f);
			}
		}
	}
}
