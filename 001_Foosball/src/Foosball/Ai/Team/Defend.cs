/*
 * Defensive team states that assign presser, blocker and marker roles to outfield AI avatars while
 * the opponent holds the ball. DoesUpdateDefense counts how many defenders stand between the ball
 * holder and our goal, and returns that count when the "Tactic" clock fires or a role it needs is
 * empty. UpdateDefense then fills the roles from that count. UpdateBallHolderStatus runs first
 * each frame, so its idle and shooting flags decide between blocker and presser. Retreat picks a
 * centre or side defence from the ball's zone and resets every AI avatar.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using MelvoNia.Config;
using System.Collections.Generic;
using JalbeVio;

namespace Foosball.Ai.Team
{
	class Defend : TeamState
	{
		private Vector3 m_MarkPosition = Vector3.zero;
        private AiAvatar m_MarkedPlayer;
		private bool m_BallHolderDontMove;
		private bool m_BallHolderIsShooting;

		public Defend() : base() { }

		public override void Enter()
		{
			AiTeam.CurrentPhase = EGamePhase.Defense;
			base.Enter();
			int updateDefenseIndex = DoesUpdateDefense();
			if (updateDefenseIndex > -1)
			{
				UpdateDefense(updateDefenseIndex);
			}
			SetCurrentCenterCaller(null);
		}

		public override void Update()
		{
			UpdateBallHolderStatus();
			UpdateFormation(false, Mathf.Sign(Team.OwnGoal.Position.x - Team.OpponentGoal.Position.x));
			base.Update();
			int updateDefenseIndex = DoesUpdateDefense();
			if (updateDefenseIndex > -1)
			{
				UpdateDefense(updateDefenseIndex);
			}
		}

		public override void OnDrawGizmos()
		{
			
		}

		protected void UpdateDefense(int playerIndex)
		{
			if (OpponentTeam.HasTheBall())
			{
                // When their goalkeeper holds the ball inside its keeper zone, no one presses,
                // marks or blocks.
                if (AiBallHolder.IsGoal && OpponentGoal.IsInGoalKeeperZone(AiBallHolder.Position))
                {
                    SetCurrentPresser(null);
                    SetCurrentMarker(null, null);
                    SetCurrentBlocker(null);
                    return;
                }
				List<AiAvatar> avatars = GetDefender();
                // Index 0 means no defender is goal-side of the holder, so the deepest defender
                // presses. Index 1 means one defender is goal-side: that one blocks and the next
                // one out presses.
                if (playerIndex == 0)
                {
                    if (AiTeam.Presser == null)
                    {
                        SetCurrentPresser(avatars[0]);
                    }
                }
                else if (playerIndex == 1)
                {
                    if (AiTeam.Presser == null)
                    {
                        SetCurrentPresser(avatars[1]);
                    }
                    if (AiTeam.Blocker == null)
                    {
                        SetCurrentBlocker(avatars[0]);
                    }
                }
                else
                {
                    // The mark target is the first of our keeper's closest enemies that is not the
                    // ball holder. If there is none, the previous mark position and marked player
                    // are kept.
                    foreach (AiAvatar attacker in AiTeam.GoalKeeper.ClosestEnnemies.Values)
                    {
                        if (AiBallHolder == attacker) { continue; }
                        UpdateMarkPosition(attacker);
                        break;
                    }

                    int index;
                    float distance = float.MaxValue;
                    float distanceMark = float.MaxValue;
                    int foundIndex = 0;
                    int foundIndexMark = 0;
                    int foundIndexM = 0;
                    for (index = 0; index < playerIndex; ++index)
                    {
                        float sqrDistance = (avatars[index].Position - BallHolder.Position).sqrMagnitude;
                        // Home position counts at half its distance, so a defender whose post is
                        // near can win over one that is nearer now. For example, a defender 10
                        // units away (100) with home 6 units away (36 / 4 = 9) scores 9. Only the
                        // playerIndex defenders goal-side of the holder are candidates.
                        sqrDistance = Mathf.Min(sqrDistance, (avatars[index].HomePosition - BallHolder.Position).sqrMagnitude / 4f);
                        if (sqrDistance < distance && avatars[index] != AiTeam.Marker)
                        {
                            distance = sqrDistance;
                            foundIndex = index;
                        }
                        sqrDistance = (avatars[index].Position - m_MarkPosition).sqrMagnitude;
                        sqrDistance = Mathf.Min(sqrDistance, (avatars[index].HomePosition - m_MarkPosition).sqrMagnitude / 4f);
                        if (sqrDistance < distanceMark && avatars[index] != AiTeam.Blocker)
                        {
                            distanceMark = sqrDistance;
                            // foundIndexM keeps the previous best mark candidate at each
                            // improvement. If blocker and marker end up as the same defender, the
                            // marker falls back to that earlier candidate.
                            foundIndexM = foundIndexMark;
                            foundIndexMark = index;
                        }
                    }
                    if (foundIndexMark == foundIndex)
                    {
                        foundIndexMark = foundIndexM;
                    }
					if (AiTeam.Marker == null)
					{
						SetCurrentMarker(avatars[foundIndexMark], m_MarkedPlayer);
					}
					// A moving holder that is not shooting gets a blocker in its path. An idle or
					// shooting holder gets a presser instead.
					if (!m_BallHolderDontMove && !m_BallHolderIsShooting)
					{
						if(AiTeam.Blocker == null)
						{
							SetCurrentBlocker(avatars[foundIndex]);
						}
					}
					else
					{
						if(AiTeam.Presser == null)
						{
							SetCurrentPresser(avatars[foundIndex]);
						}
					}
                }
			}
		}
		
		protected int DoesUpdateDefense()
		{
			if (OpponentTeam.HasTheBall() && BallHolder != null)
			{
				List<AiAvatar> avatars = GetDefender();
                int playerForCentering = avatars.Count - 1;
                // GetDefender orders defenders from our goal outward, so i is the first defender
                // not goal-side of the holder, which is the count of those that are. If the holder
                // is beyond every defender, the count defaults to Count - 1. For example, with
                // four outfielders and the holder between the second and third, the result is 2.
                for (int i = 0; i < avatars.Count; ++i)
                {
                    if (Team.IsLeftSide)
                    {
                        if (BallHolder.Position.x <= avatars[i].Position.x)
                        {
                            playerForCentering = i;
                            break;
                        }
                    }
                    else if (BallHolder.Position.x >= avatars[i].Position.x)
                    {
                        playerForCentering = i;
                        break;
                    }
                }
				// A firing "Tactic" clock forces a full reassignment and resets the clock.
				// Otherwise the function only returns an index when a role that index needs is
				// empty, and -1 means leave the roles as they are.
				if (AiTeam.GetClock("Tactic"))
				{
					AiTeam.ResetClock("Tactic");
					return playerForCentering;
				}
                if (playerForCentering == 0)
                {
                    if (AiTeam.Presser == null)
                    {
                        return playerForCentering;
                    }
                }
                else if (playerForCentering == 1)
                {
                    if (AiTeam.Presser == null || AiTeam.Blocker == null)
                    {
                        return playerForCentering;
                    }
                }
                else
                {
                    if (AiTeam.Marker == null)
                    {
                        return playerForCentering;
                    }
					if (!m_BallHolderDontMove && !m_BallHolderIsShooting)
					{
						if(AiTeam.Blocker == null)
						{
							return playerForCentering;
						}
					}
					else
					{
						if(AiTeam.Presser == null)
						{
							return playerForCentering;
						}
					}
                }
			}
			return -1;
        }

        protected void UpdateMarkPosition(AiAvatar target)
		{
            m_MarkedPlayer = target;
			// 0 when the target stands straight out from the goal toward the penalty spot, 1 at 90
			// degrees or more. At 45 degrees the mark point is halfway between the two positions
			// below: a central target is marked midway between goal and its position 0.25 s ahead,
			// and a wide one is marked 1.5 units from it toward the ball.
			float lerpParameter = Mathf.Clamp01(Vector3.Angle(Team.OwnGoal.PenaltySpot.position - Team.OwnGoal.Position, target.Position - Team.OwnGoal.Position) / 90f);
			Vector3 centerPosition = target.Position + (Ball.Position - target.Position).NormalizedSafe() * 1.5f;
			Vector3 centerPredictionPosition = (Team.OwnGoal.Position + target.AvatarControlled.Vehicle.PredictFuturePosition(0.25f)) / 2f;
			m_MarkPosition = Vector3.Lerp(centerPredictionPosition, centerPosition, lerpParameter);
		}

		protected void UpdateBallHolderStatus()
		{
			if (BallHolder == null)
			{
				m_BallHolderDontMove = false;
				m_BallHolderIsShooting = false;
				return;
			}
            m_BallHolderDontMove = AiBallHolder.IsInIdle();
            m_BallHolderIsShooting = AiBallHolder.IsShooting();
		}
	}


	class DefendCenter : Defend
	{
		public DefendCenter() : base() { }
	}

	class DefendSide : Defend
	{
		public DefendSide() : base() { }
	}
	
	class Retreat : Defend
	{
		public Retreat() : base() { }
		
		public override void Enter()
		{
			AiTeam.CurrentPhase = EGamePhase.Defense;
			base.Enter();
			AiTeam.ResetClock("Strategy");
		}

		public override void Update()
		{
			base.Update();

			AiTeam.EDefenseZone defenseZone = AiTeam.GetDefenseZone(Ball.Position);
			// Any zone other than Left or Right falls back to the centre defence. After the switch
			// is requested, every AI avatar drops its current action.
			if (defenseZone == AiTeam.EDefenseZone.Center) { AiTeam.DefendCenter(); }
			else if (defenseZone == AiTeam.EDefenseZone.Left || defenseZone == AiTeam.EDefenseZone.Right) { AiTeam.DefendSide(); }
			else
			{
				AiTeam.DefendCenter();
			}
			foreach (AiAvatar avatar in AvatarsAi)
			{
				avatar.DefaultState();
			}
		}
	}
}
