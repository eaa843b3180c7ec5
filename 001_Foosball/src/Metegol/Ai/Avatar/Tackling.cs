/*
 * AI state that brings an avatar near the ball holder and launches one tackle. Enter sends other
 * teammates holding the presser or tackler role back to their default state and seeds the launch
 * distances. Each Update drops back to the default state when tackling no longer makes sense.
 * Otherwise PrepareAction steers the avatar into a ring around a predicted ball position, and
 * MakeAction fires the tackle once. OnActionFinished picks the next state when the tackle ends,
 * and Exit clears any team role slot still pointing at this brain.
 */
using UnityEngine;
using System;
using Sports.Observation;
using JalbeVio.Steering;
using Metegol.Avatar;
using Metegol.Observation;

namespace Metegol.Ai.Avatar
{
	/// <summary>
	/// Tackling.
	/// </summary>
	internal class Tackling : TimedAvatarState, IFinishableState
	{
		/// <summary>
		/// Avatar being tackled; its forward and right vectors orient the exclusion cone and the
		/// side approach points.
		/// </summary>
		private IAvatar m_Target = null;
		/// <summary>
		/// Ball velocity scaled by a time factor, added to Ball.Position everywhere as the aim
		/// point; only TryRefreshPrediction changes it.
		/// </summary>
		private Vector3 m_Prediction = Vector3.zero;
		/// <summary>
		/// Seconds left before the prediction is recomputed; starting at zero makes the first
		/// PrepareAction refresh it at once.
		/// </summary>
		private float m_PredictionClock = 0.0f;
		/// <summary>
		/// Set by MakeAction; once true, Update no longer calls MakeAction.
		/// </summary>
		private bool m_ActionDone = false; 
		/// <summary>
		/// Centre radius of the ring around the predicted ball where a tackle may start;
		/// PrepareAction recomputes it with the tolerance every frame.
		/// </summary>
		private float m_TackleLaunchDistance = 0.0f;
		private float m_TackleDistTolerance = 0.0f;
		
		
		public IAvatar Target
		{
			get {return m_Target;}
			set {m_Target = value;}
		}
		
		public Tackling(IAvatar target)
		{
			m_Target = target;
		}
		
		public override void Enter()
		{
			base.Enter();
			
			Brain.Avoidance = false;
			AvatarVehicle.HasInertia = true;
			AvatarVehicle.LookEnabled = false;
			
			// Only roles held by another brain are reset, so this avatar becomes the sole one
			// engaging; Enter itself does not assign any role.
			if (Brain.AiTeam.Presser != null && Brain.AiTeam.Presser != Brain)
			{
				Brain.AiTeam.Presser.DefaultState();
			}
			
			if (Brain.AiTeam.Tackler != null && Brain.AiTeam.Tackler != Brain)
			{
				Brain.AiTeam.Tackler.DefaultState();
			}
			
			// Seeds the sliding values so OnDrawGizmos has a ring to draw before the first
			// PrepareAction.
			m_TackleLaunchDistance = Brain.GetConstant("TackleSlidedLaunchDistance");
			m_TackleDistTolerance = Brain.GetConstant("TackleDistTolerance");
		}
		
		public override void Update()
		{
			// Inertia is on only between Enter and the first Update.
			AvatarVehicle.HasInertia = false;
			
			// Leaves when this avatar holds the ball, nobody holds it, its own team has it, or
			// StillCanTackle rejects the situation.
			if (IsBallHolder() || BallHolder == null || Team.HasTheBall() || !StillCanTackle())
			{
				Brain.DefaultState();
				return;
			}
			
			base.Update();
			
			// if we have quit the PrepareAction phase, we can't quit it anymore
			if (PrepareAction() && !m_ActionDone)
			{				
				MakeAction();
			}
		}
		
		public override void Exit()
		{
			base.Exit();
			
			if (Brain.AiTeam.Blocker == Brain)
			{
				Brain.AiTeam.Blocker = null;
			}
			
			if (Brain.AiTeam.Presser == Brain)
			{
				Brain.AiTeam.Presser = null;
			}
			
			if (Brain.AiTeam.Tackler == Brain)
			{
				Brain.AiTeam.Tackler = null;
			}	
		}
		
		public bool PrepareAction()
		{
			// A near-still avatar uses the standing launch distance with a quarter of the
			// tolerance, e.g. a tolerance of 0.4 gives a ring of ±0.1.
			if (AvatarControlled.CurrentSpeed < 1.0f)
			{
				m_TackleLaunchDistance = Brain.GetConstant("TackleLaunchDistance");
				m_TackleDistTolerance = Brain.GetConstant("TackleDistTolerance") / 4.0f;
			}
			else
			{
				m_TackleLaunchDistance = Brain.GetConstant("TackleSlidedLaunchDistance");
				m_TackleDistTolerance = Brain.GetConstant("TackleDistTolerance");
			}
			
			TryRefreshPrediction();
			var ballPosition = Ball.Position + m_Prediction;
			
			var dist = (ballPosition - Position).magnitude;
			
			// A dot product at or below minus the cone constant means this avatar lies against the
			// target's facing, measured from the ball; from there only an aggressive avatar
			// already in the ring tackles, and others move to a side point.
			if (Vector3.Dot(m_Target.Forward, (Position - ballPosition).NormalizedSafe()) <= -Brain.GetConstant("TackleExclusionCone"))
			{
				// No tackle => approach of the ball
				if (dist >= m_TackleLaunchDistance - m_TackleDistTolerance && dist <= m_TackleLaunchDistance + m_TackleDistTolerance && AvatarControlled.Stats.GetAggressivity() == AvatarStats.EAggressivity.Aggressive)
				{
					return true;
				}
				else
				{
					GoToPosition(GetTarget(), 0.01f);
					Brain.FleeSteer.Disable();
				}
			}
			else if (dist < m_TackleLaunchDistance - m_TackleDistTolerance)
			{
				// Too close: back away from the predicted ball and stop seeking so the two
				// steerings do not fight.
				FleeFrom(Ball.Position + m_Prediction, m_TackleLaunchDistance * m_TackleLaunchDistance);
				Brain.SeekSteer.Disable();
			}
			else if (dist > m_TackleLaunchDistance + m_TackleDistTolerance)
			{
				GoToPosition(Ball.Position + m_Prediction, m_TackleLaunchDistance * m_TackleLaunchDistance);
				Brain.FleeSteer.Disable();
			}
			else
			{			
				// stop the attack if goal don't wanna chase you
				if (!Brain.IsGoal && AvatarControlled.Stats.GetAggressivity() == AvatarStats.EAggressivity.Peacefull)
				{
					if ((Target.Position - Goal.Position).sqrMagnitude < Brain.GetConstant("PeacefullSqrGoalDist"))
					{
						AiAvatar aiAvatar = Target.AiBrain;
						if (aiAvatar.CurrentState != null && !(aiAvatar.CurrentState is Shooting))
						{
							return false;
						}
					}
				}
				
				return true;
			}
			
			return false;
		}
		
		public bool MakeAction()
		{
			var ballPosition = Ball.Position + m_Prediction;
			
			// Tackles toward the predicted ball, not its current position.
			Brain.Tackle(direction: (ballPosition - Position).NormalizedSafe());
			
			m_ActionDone = true;
			Brain.AiTeam.ResetClock("TeamTackleClock");
			
			return true;
		}
		
		public override void OnDrawGizmos()
		{
			var padding = 0.2f * Vector3.up;
			
			var ballPosition = Ball.Position + m_Prediction;
			
			// Same cone test as PrepareAction: red when the avatar is in the exclusion zone, green
			// otherwise.
			if (Vector3.Dot(m_Target.Forward, (Position - ballPosition).NormalizedSafe()) <= -Brain.GetConstant("TackleExclusionCone"))
				Gizmos.color = Color.red;
			else
				Gizmos.color = Color.green;
			
			Gizmos.DrawSphere(Position, 0.25f);
			
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(padding + Position, padding + GetTarget());
			
			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(padding + ballPosition, padding + ballPosition + (  - Target.Forward * Brain.GetConstant("TackleExclusionCone") + Target.Transform.right) * (m_TackleLaunchDistance + m_TackleDistTolerance));
			Gizmos.DrawLine(padding + ballPosition, padding + ballPosition + (  - Target.Forward * Brain.GetConstant("TackleExclusionCone") - Target.Transform.right) * (m_TackleLaunchDistance + m_TackleDistTolerance));
			
			// Inner and outer edges of the launch ring.
			Gizmos.DrawWireSphere(ballPosition, m_TackleLaunchDistance - m_TackleDistTolerance);
			Gizmos.DrawWireSphere(ballPosition, m_TackleLaunchDistance + m_TackleDistTolerance);
			
			Gizmos.color = Color.Lerp(Color.yellow, Color.red, 0.5f);
			Gizmos.DrawLine(padding + Target.Position, padding + Target.Position + m_Prediction);
			Gizmos.color = Color.magenta;
			Gizmos.DrawLine(Position, Ball.Position + m_Prediction);
		}
		
		public void OnActionFinished(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
		{
			// Other action events are ignored; after a tackle, winning the ball switches to
			// Pushing, otherwise to the default state.
			if (evt.m_Action == AvatarActionEvent.EValue.Tackle)
			{
				if (AvatarControlled.HasTheBall())
				{
					Brain.Pushing();
				}
				else
				{
					Brain.DefaultState();
				}
			}
		}
		
		/// <summary>
		/// Cette methode permet de savoir si un agent peut encore tacler
		/// </summary>
		/// <returns>True si l'agent peut encore tacler, false sinon</returns>
		private bool StillCanTackle()
		{   
			// is team mate has the ball return false
			if (TeamHasBall()) { return false; }
			
			// dont tackle a goal
			if (AiBallHolder.IsGoal)
			{
				// A ball already in the goalkeeper zone means the goal holder is no longer a
				// tackle target.
				if (Goal.IsInGoalKeeperZone(Ball.Position)) // the goal has already throw the ball
				{
					return false;
				}
			}
			
			if (AvatarVehicle.isAhead(Goal.Position))
			{
				// Compares the squared distance to Goal with the constant times 2.25 while Goal is
				// ahead of the vehicle.
				if ((Goal.Position - Position).sqrMagnitude < Brain.GetConstant("StartTacklingDist") * 2.25f)
				{
					return false;
				}
			}
			
			return true;
		}
		
		private Vector3 GetTarget()
		{
			if (isTargetStatic())
				return GetStaticTarget();
			else
				return GetMovingTarget();
		}
		
		private Vector3 GetStaticTarget()
		{
			Vector3 ret = Ball.Position;
			
			// Positive when this avatar is on the target's right, so the point is launch distance
			// to the right of the ball; otherwise to the left.
			float side = Vector3.Dot(Position - m_Target.Position, m_Target.Transform.right);
			if (side > 0.0f)
				ret += m_Target.Transform.right * m_TackleLaunchDistance;
			else
				ret -= m_Target.Transform.right * m_TackleLaunchDistance;
			
			return ret;
		}
		
		private Vector3 GetMovingTarget()
		{
			// Unlike the static case, starts from the target's position shifted by the ball
			// prediction.
			Vector3 ret = m_Target.Position + m_Prediction;
			
			float side = Vector3.Dot(Position - m_Target.Position, m_Target.Transform.right);
			if (side > 0.0f)
				ret += m_Target.Transform.right * m_TackleLaunchDistance;
			else
				ret -= m_Target.Transform.right * m_TackleLaunchDistance;
			
			return ret;
		}
		
		private void TryRefreshPrediction()
		{
			if (m_PredictionClock <= 0.0f)
			{
				// Random interval between the refresh constant and twice it.
				m_PredictionClock = UnityEngine.Random.Range(Brain.GetConstant("TacklePredictionRefreshClock"), Brain.GetConstant("TacklePredictionRefreshClock") * 2.0f);
				m_Prediction = Ball.Velocity;
				if (AvatarControlled.CurrentSpeed < 1.0f)
				{
					// A near-still avatar scales by a small fixed factor instead of
					// TacklePredictionTime.
					m_Prediction *= 0.016f;
				}
				else
				{
					m_Prediction *= Brain.GetConstant("TacklePredictionTime");
				}
			}
			else
			{
				m_PredictionClock = m_PredictionClock - UnityEngine.Time.deltaTime;
			}
		}
		
		private bool isTargetStatic()
		{
			return !Target.IsMoving();
		}
	}
}
