/*
 * Runs the defender that cuts off the opposing ball holder. It keeps a predicted interception
 * point on the ball's path and moves to a spot just off it, blending between the ball-to-goal
 * direction and the ball's own motion. It tackles when the ball gets past it in x or the holder is
 * stunned or vanished. Enter registers the avatar as the team's Blocker and reads the prediction
 * constants, and Exit clears the Blocker slot. The interception point is recomputed on a
 * randomised timer, and its z is otherwise only ever lowered to follow the ball.
 */
using System;
using System.Linq;

using UnityEngine;

using JalbeVio;
using Metegol.Steering;

namespace Metegol.Ai.Avatar
{
	public class Blocking : TimedAvatarState
	{
		/// <summary>
		/// Hysteresis flag for facing the holder: it turns on within about 15 degrees of the
		/// ball-to-goal line (cos 0.966) and off beyond about 30 degrees (cos 0.866).
		/// </summary>
		private bool m_Ahead;
		private float m_BlockingPredictionRefreshClock;
		private float m_BlockingPredictionTime = 0.25f;
		private float m_BlockingTimer;
		private Vector3 m_InterceptionPosition = Vector3.zero;

		public Blocking()
		{
		}

		public override void Enter()
		{
			base.Enter();
			ComputeInterceptionPosition();

			Brain.AiTeam.Blocker = Brain;
			Brain.Avoidance = true;
			Brain.AvoidMask = RadarME.EFilterMask.Team;

			m_BlockingPredictionRefreshClock = Brain.GetConstant("BlockingPredictionRefreshClock");
			m_BlockingPredictionTime = Brain.GetConstant("BlockingPredictionTime");
		}

		public override void Update()
		{
			if(TeamHasBall() || this.BallHolder == null)
			{
				Brain.DefaultState();
				return;
			}

			base.Update();

			m_BlockingTimer -= Time.deltaTime;

			if(m_BlockingTimer < 0.0f)
			{
				ComputeInterceptionPosition();
			}

			// Once MakeAction reports success, the avatar checks whether it should defend on the
			// holder. If it shouldn't, a fresh interception point is computed.
			if (MakeAction() && !ChooseHowToDefendOnBallHolder())
			{
				ComputeInterceptionPosition();
			}
		}

		public override void Exit()
		{
			base.Exit();
			Brain.AiTeam.Blocker = null;

			AvatarVehicle.LookEnabled = false;
		}

		public override void FallBack()
		{
			if (!ChooseHowToDefendOnBallHolder())
			{
				Brain.DefaultState();
			}
		}

		private bool MakeAction()
		{
			UpdateInterceptionPosition();

			// t is the angle at the goal between the penalty spot and the ball, divided by 90 and
			// clamped to [0, 1]. At 45 degrees, t is 0.5, and the aim point sits 2 units from the
			// interception point along a half-and-half blend of the two directions.
			float t = Mathf.Clamp01(Vector3.Angle(Goal.PenaltySpot.position - Goal.Position, Ball.Position - Goal.Position) / 90.0f);

			Vector3 aimAtBall = (Goal.Position - Ball.Position).NormalizedSafe();
			Vector3 aimAtGoal = (Ball.Vehicle.PredictFuturePosition(m_BlockingPredictionTime) - Ball.Position).NormalizedSafe();
			Vector3 aimAt = m_InterceptionPosition + Vector3.Lerp(aimAtBall, aimAtGoal, t) * 2.0f;

			float angle;

			angle = Vector3.Dot(aimAtBall, (Position - Ball.Position).NormalizedSafe());

			if(m_Ahead)
			{
				if (angle < 0.866f)
				{
					m_Ahead = false;
				}

				AvatarVehicle.LookDir = BallHolder.Position - Position;
				AvatarVehicle.LookEnabled = true;
			}
			else
			{
				if (angle > 0.966f)
				{
					m_Ahead = true;
				}

				AvatarVehicle.LookEnabled = false;
			}

			TrySprint();
			// The 0.5 margin means the ball must be more than half a unit past the avatar in x
			// before a tackle is tried.
			if (Ball.Position.x > Position.x + 0.5f || BallHolder.IsStunned() || BallHolder.IsVanished())
			{
				if (CanTackle(DataTable.AiBallHolder))
				{
					Brain.Tackling(DataTable.AiBallHolder);
					return true;
				}
			}

			if (GoToPosition(aimAt))
			{
				return true;
			}
			
			return false;
		}

		public override void OnDrawGizmos()
		{
			if (BallHolder == null)
			{
				return;
			}

			float t = Mathf.Clamp01(Vector3.Angle(Goal.PenaltySpot.position - Goal.Position, Ball.Position - Goal.Position) / 90.0f);

			Vector3 aimAtBall = (Goal.Position - Ball.Position).NormalizedSafe();
			Vector3 aimAtGoal = (Ball.Vehicle.PredictFuturePosition(0.25f) - Ball.Position).NormalizedSafe();
			Vector3 aimAt = m_InterceptionPosition + Vector3.Lerp(aimAtBall, aimAtGoal, t) * 2.0f;

			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(m_InterceptionPosition, 0.5f);

			Gizmos.color = Color.blue;
			Gizmos.DrawWireSphere(aimAt, 0.5f);
		}

		private void ComputeInterceptionPosition()
		{
			// The refresh delay is drawn from 75% to 125% of the constant, so a clock of 0.4 gives
			// a delay of 0.3 to 0.5 seconds.
			m_BlockingTimer = UnityEngine.Random.Range(m_BlockingPredictionRefreshClock * 0.75f, m_BlockingPredictionRefreshClock * 1.25f);

			m_InterceptionPosition = Ball.Vehicle.PredictFuturePosition(m_BlockingPredictionTime);
			// x is clamped to the field, y is flattened to the ground, and z is capped at the
			// ball's current z.
			m_InterceptionPosition.x = Mathf.Clamp(m_InterceptionPosition.x, Field.BottomLeftBound.x, Field.TopRightBound.x);
			m_InterceptionPosition.y = 0.0f;
			m_InterceptionPosition.z = Mathf.Min(m_InterceptionPosition.z, Ball.Position.z);
		}

		private void UpdateInterceptionPosition()
		{
			m_InterceptionPosition.z = Mathf.Min(m_InterceptionPosition.z, Ball.Position.z);
		}
	}
}
