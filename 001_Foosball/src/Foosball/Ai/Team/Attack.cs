/*
 * Attack states for the AI team: each one aims the AI ball holder at a target point near the
 * opponent goal and keeps the formation following the ball. Enter clears the blocker, marker and
 * presser roles and forces a formation pass, and Update refreshes the formation and the holder's
 * target every frame. When the "Strategy" clock fires, Update resets it and asks the team to
 * re-evaluate its strategy. The subclasses shift the target toward the centre or a touchline, and
 * their timeouts chain the states together. Push checks the ball's attack zone and switches to a
 * side attack or to a retreat.
 */
using UnityEngine;
using System.Collections.Generic;
using static MelvoNia.Constants.Game;
using System;

namespace Foosball.Ai.Team
{
	class Attack : TimedTeamState
	{
		protected Vector3 m_CenterOfAttack = Vector3.zero;
		public Attack() : base() { }


		public override void Enter()
		{
			AiTeam.CurrentPhase = EGamePhase.Attack;
			base.Enter();
            m_CenterOfAttack = Team.OpponentGoal.Position;
			// Keeps the target 2 units inside the field's x bounds. For example, a goal at x = 20
			// with a right bound of 19 gives a target x of 17.
			m_CenterOfAttack.x = Mathf.Clamp(m_CenterOfAttack.x, Field.BottomLeftBound.x + 2f, Field.TopRightBound.x - 2f);
			// The sign is +1 or -1, the direction from our goal toward theirs. UpdateFormation
			// halves the x prediction when the ball moves against it. force = true makes the
			// formation reassign posts on entry even if the ball has not moved.
			UpdateFormation(true, Mathf.Sign(Team.OpponentGoal.Position.x - Team.OwnGoal.Position.x));
			RefreshBallHolderTarget();
            SetCurrentBlocker(null);
            SetCurrentMarker(null, null);
            SetCurrentPresser(null);
		}

		public override void Update()
		{
			UpdateFormation(false, Mathf.Sign(Team.OpponentGoal.Position.x - Team.OwnGoal.Position.x));
			base.Update();
			RefreshBallHolderTarget();
			if (AiTeam.GetClock("Strategy"))
			{
				AiTeam.ResetClock("Strategy");
				AiTeam.EvaluateStrategy();
			}
		}


		protected void UpdateAttack()
		{
			
		}

		/// <summary>
		/// Picks the attacker whose home position is nearest the opponent goal by squared distance,
		/// skipping the one controlling the ball. It removes the pick from the caller's list so
		/// later picks cannot repeat it. It returns null if the list is empty or holds only the
		/// ball holder.
		/// </summary>
		protected AiAvatar GetBestCaller(List<AiAvatar> attackers)
		{
			AiAvatar foundAvatar = null;
			float distance = float.MaxValue;
			foreach(AiAvatar avatar in attackers)
			{
				if(avatar.AvatarControlled == BallHolder) continue;
				float sqrDistance = (avatar.HomePosition - Team.OpponentGoal.Position).sqrMagnitude;
				if(sqrDistance < distance)
				{
					distance = sqrDistance;
					foundAvatar = avatar;
				}
			}
			if(foundAvatar != null) attackers.Remove(foundAvatar);
			return foundAvatar;
		}
		
		private void RefreshBallHolderTarget()
		{
			// Only acts while our team holds the ball and the AI holder is not the goalkeeper. The
			// home position is applied instantly rather than eased.
			if(Team.HasTheBall() && AiBallHolder != null && !AiBallHolder.IsGoal)
			{
				AiBallHolder.HomePosition = m_CenterOfAttack;
				AiBallHolder.SetInstantHomePosition();
			}
		}
	}


	class AttackCenter : Attack
	{
		public AttackCenter() : base() { }
		
		public override void Enter()
		{
            base.Enter();
			// Narrows the margin to 6.5 units after base.Enter has already placed the holder with
			// the 2-unit margin. The narrower target reaches the holder on the next Update through
			// RefreshBallHolderTarget.
			m_CenterOfAttack.x = Mathf.Clamp(m_CenterOfAttack.x, Field.BottomLeftBound.x + 6.5f, Field.TopRightBound.x - 6.5f);
		}

		public override void Update()
		{
			base.Update();
		}

		protected override void TimeOut()
		{
			// A coin flip chooses which flank to attack when the centre attack times out.
			if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
			{
				AiTeam.AttackSideLeft();
			}
			else
			{
				AiTeam.AttackSideRight();
			}
		}
	}

	class AttackSideLeft : Attack
	{
		public AttackSideLeft() : base() { }
		
		public override void Enter()
		{
			base.Enter();
			// The bound's y component is used as the field's z, so the target sits 2 units inside
			// the top touchline. AttackSideRight mirrors this on the bottom one.
			m_CenterOfAttack.z = Field.TopRightBound.y - 2f;
		}

		public override void Update()
		{
			base.Update();
			if (AiTeam.GetClock("Tactic"))
			{
				UpdateAttack();
			}
		}

		protected override void TimeOut()
		{
			AiTeam.Push();
		}
	}

	class AttackSideRight : Attack
	{
		public AttackSideRight() : base() { }
		
		public override void Enter()
		{
			base.Enter();
			m_CenterOfAttack.z = Field.BottomLeftBound.y + 2f;
		}

		public override void Update()
		{
			base.Update();
			if (AiTeam.GetClock("Tactic"))
			{
				UpdateAttack();
			}
		}

		protected override void TimeOut()
		{
			AiTeam.Push();
		}
	}

	class Push : Attack
	{
		public Push() : base() { }
		
		public override void Enter()
		{
			AiTeam.CurrentPhase = EGamePhase.Attack;
			base.Enter();
		}

		public override void Update()
		{
			base.Update();
			// Losing the ball ends the push at once. The early return stops the zone logic below
			// from queuing an attack state in the same frame.
			if(OpponentTeam.HasTheBall())
			{
				AiTeam.Retreat();
				return;
			}

			// Left and Right zones switch to a side attack. Pre zones run the tactic and strategy
			// clocks, and PreCenter or Center only re-evaluates the strategy, so the push stays in
			// place until a flank opens.
			AiTeam.EAttackZone attackZone = AiTeam.GetAttackZone(Ball.Position);
			if(attackZone == AiTeam.EAttackZone.Left) { AiTeam.AttackSideLeft(); }
			else if (attackZone == AiTeam.EAttackZone.Right) { AiTeam.AttackSideRight(); }
			else if (attackZone == AiTeam.EAttackZone.PreLeft || attackZone == AiTeam.EAttackZone.PreRight)
			{
				if (AiTeam.GetClock("Tactic"))
				{
					UpdateAttack();
				}
				if (AiTeam.GetClock("Strategy"))
				{
					AiTeam.EvaluateStrategy();
				}
			}
			else if (attackZone == AiTeam.EAttackZone.PreCenter || attackZone == AiTeam.EAttackZone.Center)
			{
				if (AiTeam.GetClock("Strategy"))
				{
					AiTeam.EvaluateStrategy();
				}
			}
		}
	}
}
