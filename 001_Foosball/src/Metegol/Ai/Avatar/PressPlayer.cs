/*
 * Pressures the opposing ball holder, aiming at where the holder is predicted to be, and tackles
 * once within StartTacklingDist when CanTackle allows. It stays registered as the team's Presser
 * from Enter until Exit. It resets the team's TeamTackleClock every update while pressing. It
 * returns to default when nobody holds the ball or its own team has it.
 */
using System;

using UnityEngine;

using JalbeVio;
using Metegol.Steering;

namespace Metegol.Ai.Avatar
{
	internal class PressPlayer : TimedAvatarState
	{
		private float m_PredictionClock;
		private Vector3 m_Prediction = Vector3.zero;

		public PressPlayer()
		{
		}

		public override void Enter()
		{
			base.Enter();
			Brain.AiTeam.Presser = Brain;
			Brain.Avoidance = true;
			Brain.AvoidMask = RadarME.EFilterMask.Team;
		}

		public override void Update()
		{
			if(ReflexPass())
			{
				return;
			}

			base.Update();

			if (BallHolder == null || Team.HasTheBall())
			{
				Brain.DefaultState();
				return;
			}

			Brain.AiTeam.ResetClock("TeamTackleClock");

			TryRefreshPrediction();
			TrySprint();

			if (GoToPosition(GetTarget(), Brain.GetConstant("StartTacklingDist")) && CanTackle(this.AiBallHolder))
			{
				Brain.Tackling(this.AiBallHolder);
			}
		}

		public override void Exit()
		{
			base.Exit();
			Brain.AiTeam.Presser = null;
		}

		public override void OnDrawGizmos()
		{
			if (BallHolder == null)
			{
				return;
			}

			Vector3 offset = 0.2f * Vector3.up;

			Gizmos.color = Color.green;
			Gizmos.DrawLine(offset + Position, offset + GetTarget());

			Gizmos.color = Color.Lerp(Color.yellow, Color.red, 0.5f);
			Gizmos.DrawLine(offset + BallHolder.Position, offset + BallHolder.Position + m_Prediction);
		}

		private Vector3 GetTarget()
		{
			if (isTargetStatic())
				return BallHolder.Position;
			else
				return BallHolder.Position + m_Prediction;
		}

		private void TryRefreshPrediction()
		{
			if (m_PredictionClock <= 0)
			{
				// The refresh interval is random between one and two times
				// PressingPredictionRefreshClock. The prediction is the holder's velocity scaled
				// by PressingPredictionTime: a velocity of (2,0,0) and a time of 0.5 give a 1-unit
				// lead ahead of the holder.
				m_PredictionClock = UnityEngine.Random.Range(Brain.GetConstant("PressingPredictionRefreshClock"),
															 Brain.GetConstant("PressingPredictionRefreshClock") * 2f);

				m_Prediction = BallHolder.Vehicle.Velocity;
				m_Prediction *= Brain.GetConstant("PressingPredictionTime");
			}
			else
			{
				m_PredictionClock -= Time.deltaTime;
			}
		}

		private bool isTargetStatic()
		{
			// A lead shorter than 0.1 units (squared 0.01) counts as static, so the target is the
			// holder's own position.
			return (m_Prediction.sqrMagnitude < 0.01f);
		}
	}
}
