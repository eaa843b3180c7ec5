/*
 * Base FSM state for an AI team. Setting FSM caches the AiTeam, and every accessor at the bottom
 * reads through it. Enter forces a formation pass. Update runs BasePass, which picks the nearest
 * avatar to chase a loose ball and then switches between Push, Retreat, DefendCenter and
 * DefendSide based on which team holds the ball. UpdateFormation predicts the ball's position,
 * asks the team for a formation and hands each formation slot to the closest free avatar. The role
 * setters return a replaced role holder to its default state and issue role commands only to
 * avatars no human controls.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using JalbeVio.FSM;
using System.Collections.Generic;
using Foosball.Avatar;
using Foosball.Ball;
using Foosball.Field;
using Foosball.Team;
using JalbeVio;
using MelvoNia.Config;

namespace Foosball.Ai.Team
{
	class TeamState : FSMState
	{
		private AiTeam m_AiTeam;
		/// <summary>
		/// Starts at (0, 100, 0), far from any real ball, so the first unforced formation pass is
		/// not skipped by the distance check.
		/// </summary>
		private Vector3 m_LastBallposition = Vector2.up * 100f;


		public TeamState()
			: base()
		{
		}
		
		public override void Enter()
		{
            UpdateFormation(true, 0f);
		}

		public override void Update()
		{
			BasePass();
		}

		public virtual void OnDrawGizmos() 
		{
			
		}

		public virtual void UpdateFormation(bool force, float xPrediction)
		{
			Vector3 ballPosition = Ball.Position;
			Vector3 ballPrediction = Vector2.zero;
			if (!force)
			{
				// Unforced passes are skipped until the ball has moved FieldFormationChangeStep
				// from the last computed position.
				if (Vector3.Distance(ballPosition, m_LastBallposition) < AiTeam.Constants["FieldFormationChangeStep"])
				{
					return;
				}
				ballPrediction = new Vector3(Ball.Velocity.x, 0f, Ball.Velocity.z);
				ballPrediction *= AiTeam.Constants["FieldFormationPredictionTime"];
				// Mathf.Sign returns 1 for zero. When the ball's x movement opposes the attack or
				// defence direction, its x prediction is halved. For example, velocity (4, 0, 2)
				// with a prediction time of 0.5 gives (2, 0, 1), and then an x of 1 if the ball is
				// moving backward.
				if (Mathf.Sign(ballPosition.x - m_LastBallposition.x) != xPrediction)
				{
					ballPrediction.x /= 2f;
				}
				// Scales the z lead by the field's aspect ratio.
				ballPrediction.z *= Field.FieldSize.y / Field.FieldSize.x;
			}
			m_LastBallposition = ballPosition;
			Vector3 calculatedBallPosition = ballPosition + ballPrediction;
			calculatedBallPosition = Field.ClampPositionInField(calculatedBallPosition, 0.1f);

            EGamePhase currentPhase = AiTeam.CurrentPhase;
            // A goalkeeper holding the ball overrides the phase: our keeper gives GoalKick and
            // theirs gives GoalKickVersus.
            if (AiBallHolder != null && AiTeam.GoalKeeper == AiBallHolder)
            {
                currentPhase = EGamePhase.GoalKick;
            }
            else if (AiBallHolder != null && AiTeam.OpponentTeam.AiBrain.GoalKeeper == AiBallHolder)
            {
                currentPhase = EGamePhase.GoalKickVersus;
            }
			// Posts are reassigned only when SetFormation returns true or the pass is forced.
			if (Team.SetFormation(currentPhase, new Vector2(calculatedBallPosition.x, calculatedBallPosition.z)) || force)
			{
				List<AiAvatar> avatars = new List<AiAvatar>();
				avatars.AddRange(AvatarsAi);
				if (AiTeam.GoalKeeper != null)
				{
					avatars.Remove(AiTeam.GoalKeeper);
					// The goalkeeper is taken out of the pool and pinned to our goal, with x
					// clamped to ±18.
					AiTeam.GoalKeeper.HomePosition = new Vector3(Mathf.Clamp(Team.OwnGoal.Position.x, -18f, 18f), Team.OwnGoal.Position.y, Team.OwnGoal.Position.z);
					AiTeam.GoalKeeper.AvatarControlled.Post = MelvoNia.Constants.Game.EPost.Goalkeeper;
				}
				// When the formation reserves a slot for the ball holder and someone has the ball,
				// the AI holder is kept out of the pool, so its home set by the attack states is
				// not overwritten.
				if(Team.HasFormationBallHolderAtStart() && BallHolder != null)
				{
					avatars.Remove(AiBallHolder);
				}
				for(int i = 0; i < 4; i++)
				{
					SetFormationToAI(ref avatars, i);
				}
			}
		}

		protected virtual void BasePass() 
		{
			UpdateBallCatch();
			EvaluateSituation();
		}

		protected virtual void SetFormationToAI(ref List<AiAvatar> avatars, int index)
		{
			MelvoNia.Formation.Formation.SPlayer playerFormation = Team.GetAvatarFormation(index);
			
			Vector3 fieldPosition = playerFormation.GetFieldPosition(Team.IsLeftSide, 0f);
			
			// The ball-holder slot is never filled here. Other slots go to the avatar
			// GetClosestAvatar picks from the pool, which is passed by reference.
			AiAvatar foundAvatar = null;
			if (!playerFormation.IsBallHolderAtStart)
			{
				foundAvatar = AiTeam.GetClosestAvatar(ref avatars, fieldPosition);
			}
			if (foundAvatar != null)
			{
				foundAvatar.AvatarControlled.Post = playerFormation.Post;
				foundAvatar.HomePosition = fieldPosition;
			}
		}

		protected void SetCurrentBallCatcher(AiAvatar catcher)
		{
			// The previous catcher is reset only when it is being replaced. The new catcher is
			// told to catch only if no human controls its avatar.
			if (AiTeam.BallCatcher != catcher && AiTeam.BallCatcher != null)
			{
				AiTeam.BallCatcher.DefaultState();
			}
            if (catcher != null && DataTable.GetHumanPlayer(catcher.AvatarControlled) == null)
            {
                catcher.CatchBall();
            }
		}

        protected void SetCurrentPresser(AiAvatar presser)
		{
			if (AiTeam.Presser != presser)
			{
				if (AiTeam.Presser != null)
				{
					AiTeam.Presser.DefaultState();
				}
			}
            // Pressing also waits for "TeamTackleClock", and is not reissued to an avatar that is
            // already pressing.
            if (presser != null && !presser.IsPressingPlayer() && (DataTable.GetHumanPlayer(presser.AvatarControlled) == null && AiTeam.GetClock("TeamTackleClock")))
            {
                presser.PressPlayer();
            }
		}

        protected void SetCurrentBlocker(AiAvatar blocker)
		{
			if (AiTeam.Blocker != blocker)
			{
				if (AiTeam.Blocker != null)
				{
					AiTeam.Blocker.DefaultState();
				}
			}
			if (blocker != null && !blocker.IsBlocking() && (DataTable.GetHumanPlayer(blocker.AvatarControlled) == null))
			{
                blocker.Blocking();
			}
		}

        protected void SetCurrentMarker(AiAvatar marker, AiAvatar target)
		{
			if (AiTeam.Marker != marker)
			{
				if (AiTeam.Marker != null)
				{
					AiTeam.Marker.DefaultState();
				}
			}
			if (marker != null && (DataTable.GetHumanPlayer(marker.AvatarControlled) == null))
			{
                marker.MarkPlayer(target);
			}
		}

        protected void SetCurrentCenterCaller(AiAvatar caller)
		{
			if (AiTeam.CenterCaller != caller)
			{
				if (AiTeam.CenterCaller != null)
				{
					AiTeam.CenterCaller.DefaultState();
				}
			}
			if (caller != null && (DataTable.GetHumanPlayer(caller.AvatarControlled) == null))
			{
                caller.CallCenter();
			}
		}

		protected List<AiAvatar> GetAttacker()
		{
			AiAvatar ennemyGoalKeeper = Team.OpponentTeam.AiBrain.GoalKeeper;
			// Uses the enemy keeper's closest enemies, which are our players near their goal,
			// minus whoever has the ball. Returns null when the keeper or that collection is
			// missing or empty.
			if (ennemyGoalKeeper != null && ennemyGoalKeeper.ClosestEnnemies != null && ennemyGoalKeeper.ClosestEnnemies.Count > 0)
			{
				List<AiAvatar> avatars = new List<AiAvatar>();
				for(int i = 0; i < ennemyGoalKeeper.ClosestEnnemies.Count; i++)
				{
					avatars.Add(ennemyGoalKeeper.ClosestEnnemies.Values[i]);
				}
				avatars.RemoveAll(T => T.AvatarControlled.HasTheBall() == true);
				return avatars;
			}
			return null;
		}

		protected List<AiAvatar> GetDefender()
		{
			List<AiAvatar> list = new List<AiAvatar>(AvatarsAi);
			list.Remove(AiTeam.GoalKeeper);
			if (Team.IsLeftSide)
			{
				// Sorted by x so index 0 is the defender deepest toward our own goal for either
				// side.
				return System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(list, T=> T.Position.x));
			}
			else
			{
				return System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderByDescending(list, T => T.Position.x));
			}
		}

        protected void UpdateBallCatch()
        {
            if (AiTeam.BallCatcher != null && AiTeam.BallCatcher == AiTeam.GoalKeeper)
            {
                return;
            }
            // With the ball loose and no action running, the catcher is the non-goalkeeper nearest
            // either the ball now or its flattened position 0.25 s ahead. Once the ball is held or
            // an action starts, any catcher is released.
            if (BallHolder == null && !AiTeam.ActionInProgress)
            {
                float distance = float.MaxValue;
                AiAvatar foundAvatar = null;
                Vector3 ballPosition = Ball.Velocity;
                ballPosition *= 0.25f;
                ballPosition += Ball.Position;
                ballPosition.y = 0f;
                foreach (AiAvatar avatar in AvatarsAi)
                {
                    if(avatar.IsGoal) continue;
                    float sqrDistance = (avatar.AvatarControlled.Position - ballPosition).sqrMagnitude;
                    sqrDistance = Mathf.Min(sqrDistance, (avatar.AvatarControlled.Position - Ball.Position).sqrMagnitude);
                    if (sqrDistance < distance)
                    {
                        distance = sqrDistance;
                        foundAvatar = avatar;
                    }
                }
                if (foundAvatar != null)
                {
                    SetCurrentBallCatcher(foundAvatar);
                }
            }
            else if(AiTeam.BallCatcher != null)
            {
                SetCurrentBallCatcher(null);
            }
        }

		protected bool IsTheBallInOurSide(float offset)
		{
			bool isInOurSide = false;
			// A ball within ±offset of the centre line counts as on neither side.
			if (Team.IsLeftSide)
			{
				if (Ball.Position.x < -offset)
				{
					isInOurSide = true;
				}
			}
			else if (Ball.Position.x > offset)
			{
				isInOurSide = true;
			}
			return isInOurSide;
		}

		protected void EvaluateSituation()
		{
			if(AiTeam.CurrentState is EndGame) return;
			// A loose ball leaves the current state unchanged. Otherwise the team attacks or
			// defends according to possession, and while defending the centre or side variant
			// follows CurrentSide.
			if(Team.HasTheBall())
			{
				if(!AiTeam.IsAttacking())
				{
					AiTeam.Push();
				}
			}
			else if(Team.OpponentTeam.HasTheBall())
			{
				if(!AiTeam.IsDefending())
				{
					AiTeam.Retreat();
				}
				else
				{
                    if (AiTeam.CurrentSide == ESide.Middle)
                    {
						AiTeam.DefendCenter();
					}
					else
					{
						AiTeam.DefendSide();
					}
				}
			}
		}

		public override IFiniteStateMachine FSM
		{
			get
			{
				return base.FSM;
			}
			set
			{
				base.FSM = value;
				// Every accessor below reads through m_AiTeam, so the FSM must be an AiTeam before
				// Enter or Update run.
				m_AiTeam = value as AiTeam;
			}
		}

		public AiTeam AiTeam { get { return m_AiTeam; } }
		public ITeam Team { get { return m_AiTeam.Team; } }
		public List<AiAvatar> AvatarsAi { get { return m_AiTeam.AvatarsAi; } }
		public DataTable DataTable { get { return m_AiTeam.DataTable; } }
		public IField Field { get { return m_AiTeam.DataTable.Field; } }
		public IAvatar BallHolder { get { return m_AiTeam.DataTable.BallHolder; } }
		public AiAvatar AiBallHolder { get { return m_AiTeam.DataTable.AiBallHolder; } }
		public IBall Ball { get { return m_AiTeam.DataTable.Ball; } }
		public GoalFB Goal { get { return m_AiTeam.Team.OwnGoal; } }
		public ITeam OpponentTeam { get { return m_AiTeam.Team.OpponentTeam; } }
		public GoalFB OpponentGoal { get { return m_AiTeam.Team.OpponentGoal; } }
	}
}
