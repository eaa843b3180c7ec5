/*
 * Keeps the avatar close to one opposing player, between that player and the ball. Every 0.5
 * seconds the mark point is refreshed to 1.5 units from the marked player toward the ball. For
 * example, with the player at the origin and the ball at (10,0,0), the mark point is (1.5,0,0).
 * Near that point the avatar keeps approaching and faces the ball. The avatar is the team's Marker
 * from Enter until Exit.
 */
using UnityEngine;
using JalbeVio;
using Metegol.Steering;

namespace Metegol.Ai.Avatar
{
	internal class MarkPlayer : TimedAvatarState
	{
		AiAvatar m_MarkedPlayer;
		private float m_MarkPositionTimer;
		private Vector3 m_MarkPosition=Vector3.zero;
		private float m_MarkPositionRefreshTime = 0.5f;

		public MarkPlayer(AiAvatar markedPlayer)
		{
			m_MarkedPlayer = markedPlayer;
		}

		public override void Enter()
		{
			base.Enter();
			Brain.Avoidance = true;
			Brain.AvoidMask = RadarME.EFilterMask.AllPlayer;
			Brain.AiTeam.Marker = Brain;

			m_MarkPosition = Position;
		}

		public override void Update()
		{
			base.Update();

			if(Team.HasTheBall())
			{
				Brain.DefaultState();
			}

			m_MarkPositionTimer += Time.deltaTime;

			if(m_MarkPositionTimer > m_MarkPositionRefreshTime)
			{
				m_MarkPositionTimer = 0.0f;
				m_MarkPosition = m_MarkedPlayer.Position + (Ball.Position - m_MarkedPlayer.Position).NormalizedSafe() * 1.5f;
			}

			
			// Within the 4.0 radius, a second GoToPosition call with the default radius makes the
			// final approach, and look steering turns toward the ball. Farther out, look steering
			// is turned off.
			if(GoToPosition(m_MarkPosition,4.0f))
			{
				GoToPosition(m_MarkPosition);
				AvatarVehicle.LookDir = Ball.Position - Position;
				AvatarVehicle.LookEnabled = true;
			}
			else
			{
				AvatarVehicle.LookEnabled = false;
			}
		}

		public override void OnDrawGizmos()
		{
			// The gizmo blend points are only drawn; Update never uses them.
			float t = Mathf.Clamp01(Vector3.Angle(Goal.PenaltySpot.position - Goal.Position,m_MarkedPlayer.Position - Goal.Position) / 90.0f);

			Vector3 aimAtBall = m_MarkedPlayer.Position + (Ball.Position - m_MarkedPlayer.Position).NormalizedSafe();
			Vector3 aimAtGoal = (Goal.Position + m_MarkedPlayer.AvatarControlled.Vehicle.PredictFuturePosition(0.25f))/2f;
			Vector3 aimAt = Vector3.Lerp(aimAtGoal, aimAtBall, t);

			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(aimAtBall, 0.25f);

			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(aimAtGoal, 0.25f);

			Gizmos.color = Color.Lerp(Color.red, Color.yellow, t);
			Gizmos.DrawWireSphere(aimAt, 0.25f);

			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(m_MarkPosition, 0.25f);

			Gizmos.color = Color.white;
		}

		public override void Exit()
		{
			base.Exit();
			Brain.AiTeam.Marker = null;
		}

		public AiAvatar MarkedPlayer
		{
			get { return m_MarkedPlayer; }
			set { m_MarkedPlayer = value; }
		}
	}
}
