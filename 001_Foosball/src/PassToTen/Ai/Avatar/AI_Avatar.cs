/*
 * Defines AI avatar states for a ball game: a ball holder dodging a threat, dribbling or passing,
 * and a defender closing in to tackle. Each state steers through its Brain and returns to
 * Brain.DefaultState once its ball condition fails. The action states also return there from
 * OnActionFinished when the avatar reports that its dribble, pass, tackle or ball drop has ended.
 * Tuning values come from Brain.GetConstant by name. Tackling shares the team's Tackler and
 * Blocker slots and its tackle clock with the rest of the AI team.
 */
using System;

using JalbeVio.Pause;
using JalbeVio.Sound;
using JalbeVio.Steering;

using PassToTen.Observation;
using PassToTen.Steering;
using PassToTen.Avatar;

using Sports.Observation;
using Sports.Team;
using Sports.View;

using UnityEngine;

namespace PassToTen.Ai.Avatar
{
	#region Dodging
	/// <summary>
	/// The ball holder sidesteps a threatening vehicle, sometimes after a feint the other way. It
	/// ends once it faces against the threat's heading, or once GoToward reports true with no feint
	/// pending.
	/// </summary>
	class Dodging : TimedAvatarState
	{
		/// ====================================================================
		/// Attributes
		/// --------------------------------------------------------------------
		private Vehicle m_Threat;
		private Vector3 m_DodgeDir = Vector3.zero;
		private bool m_DodgeWithFeint;
		private float m_FeintTimer;

		/// ====================================================================
		/// Class definition
		/// --------------------------------------------------------------------
		public Dodging (Vehicle threat)
		{
			m_Threat = threat;
		}

		public override void Enter()
		{
			base.Enter();
			Brain.Containment = true;
			// The feint is decided once per entry; a FeintProbability of 0.3 feints on about 30%
			// of entries.
			m_DodgeWithFeint = UnityEngine.Random.value < Brain.GetConstant("FeintProbability");
			ComputeDodgeDirection();
		}

		public override void Update()
		{
			if (!IsBallHolder())
			{
				Brain.DefaultState();
				return;
			}
			
			base.Update();
			
			if (MakeAction())
			{
				Brain.DefaultState();
				return;
			}
		}

		public override void Exit()
		{
			base.Exit();
			Brain.Replacment = true;
		}

		public override void OnDrawGizmos()
		{
			Vector3 up = Vector3.up * 0.1f;
			Gizmos.color = Color.yellow;
			// The yellow line runs to the home position. The dodge line is red while the feint
			// lasts and green otherwise.
			Gizmos.DrawLine(up + Position, up + Brain.HomePosition);
			
			if (m_DodgeWithFeint)
			{
				if (m_FeintTimer < Brain.GetConstant("FeintDuration"))
					Gizmos.color = Color.red;
				else
					Gizmos.color = Color.green;
			}
			else
			{
				Gizmos.color = Color.green;	
			}
			
			Gizmos.DrawLine(up + Position, up + Position + m_DodgeDir);
		}

		private bool MakeAction()
		{
			ComputeDodgeDirection();
			
			// A negative dot means the avatar now faces against the threat's heading, which ends
			// the dodge.
			if (Vector3.Dot(AvatarControlled.Forward, m_Threat.TransformCpmt.forward) < 0.0f)
				return true;

			if (GoToward(m_DodgeDir) && !m_DodgeWithFeint)
				return true;
			
			return false;
		}

		private void ComputeDodgeDirection()
		{
			Vector3 forward = (Brain.ClosestEnnemy.Position - Position).NormalizedSafe();
			
			Vector3 up = Vector3.up;
			
			Vector3 side = m_Threat.TransformCpmt.forward;
			
			// OrthoNormalize normalises forward, makes up perpendicular to it, then makes side
			// perpendicular to both while keeping side's component along the threat's heading. The
			// dodge therefore runs across the line to the enemy.
			Vector3.OrthoNormalize(ref forward, ref up, ref side);
			
			if (m_DodgeWithFeint)
			{
				// The feint timer advances here, so it counts every call, including the one from
				// Enter. With a FeintDuration of 0.4, the avatar heads along side for 0.4 seconds,
				// then flips to -side and the feint ends.
				m_FeintTimer += UnityEngine.Time.deltaTime;
				
				if (m_FeintTimer < Brain.GetConstant("FeintDuration"))
				{
					m_DodgeDir = side;
				}
				else
				{
					m_DodgeDir = -side;
					m_DodgeWithFeint = false;
				}
			}
			else
			{
				// Without a feint, the dodge always takes -side.
				m_DodgeDir = -side;
			}
		}
	}
	#endregion Dodging

	#region Dribbling
	/// <summary>
	/// Dribbles straight along the heading the avatar had on entry while avoiding the enemy team.
	/// </summary>
	class Dribbling : ActionState, IFinishableState
	{
		/// ====================================================================
		/// Attributes
		/// --------------------------------------------------------------------
		private Vector3 m_DribbleDirection = Vector3.zero;
		
		/// ====================================================================
		/// Class definition
		/// --------------------------------------------------------------------
		public override void Enter()
		{
			base.Enter();
			m_DribbleDirection = AvatarControlled.Forward;
			Brain.Avoidance = true;
			Brain.AvoidMask = RadarPTT.EFilterMask.EnnemyTeam;
		}
		
		public override void Update()
		{
			// No return follows DefaultState here, so base.Update and GoToward still run in this
			// frame.
			if (!IsBallHolder())
				Brain.DefaultState();

			base.Update();
			
			GoToward(m_DribbleDirection);
		}

		public override bool MakeAction()
		{
			Brain.Dribble(m_DribbleDirection);
			return true;
		}

		public void OnActionFinished(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
		{
			// A finished dribble resumes the previous state when the brain kept one; a dropped
			// ball goes back to the default state.
			if (evt.m_Action == AvatarActionEvent.EValue.Dribble)
			{
				if (Brain.LastState != null)
					Brain.RevertToLastState();
				else
					Brain.DefaultState();
			}
			else if (evt.m_Action == AvatarActionEvent.EValue.DropBall)
			{
				Brain.DefaultState();
			}
		}
	}
	#endregion Dribbling
	
	#region Passing
	/// <summary>
	/// Turns toward a chosen teammate and passes, with m_IsCenter handed through to PreparePass.
	/// </summary>
	class Passing : ActionState, IFinishableState
	{
		/// ====================================================================
		/// Attributes
		/// --------------------------------------------------------------------
		private AiAvatar m_Target;
		private bool m_IsCenter;
	
		/// ====================================================================
		/// Class definition
		/// --------------------------------------------------------------------
		public Passing (AiAvatar target, bool isCenter)
		{
			m_Target = target;
			m_IsCenter = isCenter;
		}

		public override void Enter()
		{
			base.Enter();
			Brain.Avoidance = true;
			Brain.AvoidMask = RadarPTT.EFilterMask.EnnemyTeam;
		}

		public override void Update()
		{
			if (!IsBallHolder())
				Brain.DefaultState();

			base.Update();
		}

		public override bool PrepareAction()
		{
			// True when LookAt reports true or the vehicle still has speed.
			return (LookAt(m_Target.Position) || AvatarVehicle.Speed != 0.0f);
		}

		public override bool MakeAction()
		{
			if (m_Target != null)
			{
				Brain.PreparePass(m_Target, m_IsCenter);
				Brain.Pass();
			}
			
			return true;
		}
		
		public override void FallBack ()
		{
			Brain.PreparePass(m_Target, m_IsCenter);
			Brain.Pass();
		}
		
		public void OnActionFinished(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
		{
			if (evt.m_Action == AvatarActionEvent.EValue.Pass || evt.m_Action == AvatarActionEvent.EValue.DropBall)
			{
				// The pass clock restarts only when a pass or a ball drop ends the action.
				Brain.ResetClock(AiAvatar.EClockName.Pass);
				Brain.DefaultState();
			}
		}
	}
	#endregion Passing

	#region Tackling
	/// <summary>
	/// Closes on the carrier's predicted ball position and holds a ring around it whose size
	/// depends on this avatar's own speed. It fires one tackle from inside the ring.
	/// </summary>
	class Tackling : TimedAvatarState, IFinishableState
	{
		/// ====================================================================
		/// Getters/Setters
		/// --------------------------------------------------------------------
		public IAvatar Target
		{
			get { return m_Target; }
			set { m_Target = value; }
		}

		/// ====================================================================
		/// Attributes
		/// --------------------------------------------------------------------
		private IAvatar m_Target;
		private float m_PredictionClock;
		private Vector3 m_Prediction = Vector3.zero;
		private bool m_ActionDone;
		private float m_TackleLaunchDistance;
		private float m_TackleDistTolerance;

		/// ====================================================================
		/// Class definition
		/// --------------------------------------------------------------------
		public Tackling(IAvatar target)
		{
			m_Target = target;
		}

		public override void Enter ()
		{
			base.Enter();
			// Avoidance, containment and automatic facing are switched off. Inertia is on only
			// until the first Update clears it.
			Brain.Avoidance = false;
			Brain.Containment = false;
			AvatarVehicle.HasInertia = true;
			AvatarVehicle.LookEnabled = false;

			// If a different brain holds the team's Tackler slot, that brain is sent back to its
			// default state.
			if (Brain.AiTeam.Tackler != null && Brain.AiTeam.Tackler != Brain)
				Brain.AiTeam.Tackler.DefaultState();

			m_TackleLaunchDistance = Brain.GetConstant("TackleSlidedLaunchDistance");
			m_TackleDistTolerance = Brain.GetConstant("TackleDistTolerance");
		}

		public override void Update()
		{
			AvatarVehicle.HasInertia = false;
			
			// Gives up when this avatar holds the ball, nobody holds it, or its own team has it.
			if (IsBallHolder() || BallHolder == null || Team.HasTheBall() || !StillCanTackle())
			{
				Brain.DefaultState();
				return;
			}
				
			base.Update();

			if (PrepareAction())
			{
				// m_ActionDone limits this state instance to one tackle.
				if (!m_ActionDone)
				{
					MakeAction();
				}
			}
		}

		public override void Exit()
		{
			base.Exit();
			
			// Frees the team's Blocker and Tackler slots only if they still point at this brain.
			if (Brain.AiTeam.Blocker == Brain)
				Brain.AiTeam.Blocker = null;
			
			if (Brain.AiTeam.Tackler == Brain)
				Brain.AiTeam.Tackler = null;
		}

		public bool PrepareAction()
		{
			// Slow avatars, with speed below 1, use the standing launch distance and a quarter of
			// the tolerance. Moving ones use the sliding distance and the full tolerance. For
			// example, a tolerance of 0.4 becomes 0.1 when slow.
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
			
			Vector3 ballPosition = Ball.Position + m_Prediction;
			float distFromBall = (ballPosition - Position).magnitude;

			// This is the dot of the target's heading with the direction from the predicted ball
			// to this avatar. A value at or below -TackleExclusionCone puts this avatar behind the
			// ball along that heading.
			float ballDiffAlign = Vector3.Dot(m_Target.Forward, (Position - ballPosition).NormalizedSafe());

			// We are in the opposite cone - We need to move to another position
			if (ballDiffAlign <= -Brain.GetConstant("TackleExclusionCone"))
			{
				// Worked band: a launch distance of 2 and a tolerance of 0.5 accept distances from
				// 1.5 to 2.5. Inside the cone, only an Aggressive avatar in the band tackles; any
				// other avatar steers to the side point from GetTarget.
				if (distFromBall >= m_TackleLaunchDistance - m_TackleDistTolerance && distFromBall <= m_TackleLaunchDistance + m_TackleDistTolerance
					&& AvatarControlled.Stats.GetAggressivity() == AvatarStats.EAggressivity.Aggressive)
				{
					return true;
				}

				GoToPosition(GetTarget(), 0.01f);
				Brain.FleeSteer.Disable();
			}
			else if (distFromBall < m_TackleLaunchDistance - m_TackleDistTolerance)
			{
				// When too close, the avatar backs off from the predicted ball, passing the
				// squared launch distance, and switches seek steering off.
				FleeFrom(Ball.Position + m_Prediction, m_TackleLaunchDistance * m_TackleLaunchDistance);
				Brain.SeekSteer.Disable();
			}
			else if (distFromBall > m_TackleLaunchDistance + m_TackleDistTolerance)
			{
				// We set an extra tolerance in case the ball is moving
				GoToPosition(Ball.Position + m_Prediction, m_TackleLaunchDistance * m_TackleLaunchDistance);
				Brain.FleeSteer.Disable();
			}
			else
			{
				// In the band, an aggressivity of 0 holds position and any other value tackles;
				// with the band above, a distance of 2.1 tackles.
				if (AvatarControlled.Stats.GetAggressivity() == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}

			return false;
		}

		public bool MakeAction()
		{
			// Tackles toward the predicted ball, marks the action done and restarts the team
			// tackle clock.
			Brain.Tackle((Ball.Position + m_Prediction - Position).NormalizedSafe() );
			m_ActionDone = true;

			Brain.AiTeam.ResetClock("TeamTackleClock");
			return true;
		}

		public void OnActionFinished(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
		{
			if (evt.m_Action == AvatarActionEvent.EValue.Tackle)
			{
				Brain.DefaultState();
			}
		}

		public override void OnDrawGizmos()
		{
			// The sphere shows the cone test, red inside the cone. The blue line marks the side
			// point, the yellow lines the cone edges, and the wire spheres the band. The orange
			// line shows the prediction from the target, and the magenta line the tackle
			// direction.
			Vector3 up = 0.2f * Vector3.up;

			Vector3 ballPosition = Ball.Position + m_Prediction;

			float dotProduct = Vector3.Dot(m_Target.Forward, (Position - ballPosition).NormalizedSafe());
			if (dotProduct <= -Brain.GetConstant("TackleExclusionCone"))
				Gizmos.color = Color.red;
			else
				Gizmos.color = Color.green;
				
			Gizmos.DrawSphere(Position, 0.25f);
			
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(up + Position, up + GetTarget());
			
			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(	up + ballPosition,
								up + ballPosition + ((-Target.Forward * Brain.GetConstant("TackleExclusionCone")) + Target.Transform.right) * (m_TackleLaunchDistance + m_TackleDistTolerance));

			Gizmos.DrawLine(	up + ballPosition,
								up + ballPosition + ((-Target.Forward * Brain.GetConstant("TackleExclusionCone")) - Target.Transform.right) * (m_TackleLaunchDistance + m_TackleDistTolerance));

			Gizmos.DrawWireSphere(ballPosition, m_TackleLaunchDistance - m_TackleDistTolerance);
			Gizmos.DrawWireSphere(ballPosition, m_TackleLaunchDistance + m_TackleDistTolerance);
			
			Gizmos.color = Color.Lerp(Color.yellow, Color.red, 0.5f);
			Gizmos.DrawLine(up + Target.Position, up + Target.Position + m_Prediction);
			
			Gizmos.color = Color.magenta;
			Gizmos.DrawLine(Position, Ball.Position + m_Prediction);
		}

		private bool StillCanTackle()
		{
			if (TeamHasBall())
				return false;
			
			return true;
		}

		/// <summary>
		/// The side point lies one launch distance along the target's right axis, on whichever side
		/// this avatar already is: a diff of 0.7 picks the right and a diff of -0.2 the left.
		/// Static targets are offset from the ball, and moving ones from the target plus the
		/// prediction.
		/// </summary>
		private Vector3 GetTarget()
		{
			if (isTargetStatic())
				return GetStaticTarget();

			return GetMovingTarget();
		}

		private Vector3 GetStaticTarget()
		{
			Vector3 myTargetPosition = Ball.Position;
			
			// If we are at the right of our target we go right
			float diff = Vector3.Dot( Position - m_Target.Position, m_Target.Transform.right );
			if (diff > 0.0f)
			{
				myTargetPosition += (m_Target.Transform.right * m_TackleLaunchDistance);
			}
			else
			{
				myTargetPosition -= (m_Target.Transform.right * m_TackleLaunchDistance);
			}
			
			return myTargetPosition;
		}

		private Vector3 GetMovingTarget()
		{
			Vector3 myTargetPosition = m_Target.Position + m_Prediction;
			
			// If we are at the right of our target we go right
			float diff = Vector3.Dot( Position - m_Target.Position, m_Target.Transform.right );
			if (diff > 0.0f)
			{
				myTargetPosition += (m_Target.Transform.right * m_TackleLaunchDistance);
			}
			else
			{
				myTargetPosition -= (m_Target.Transform.right * m_TackleLaunchDistance);
			}
			
			return myTargetPosition;
		}

		private void TryRefreshPrediction()
		{
			if (m_PredictionClock <= 0.0f)
			{
				// The clock starts at 0, so the first call refreshes. Each refresh waits a random
				// R to 2R seconds, where R is TacklePredictionRefreshClock. It stores ball
				// velocity times a time as an offset: a velocity of (4,0,0) and a
				// TacklePredictionTime of 0.5 give (2,0,0). When this avatar is slower than 1, the
				// factor is 0.016.
				m_PredictionClock = UnityEngine.Random.Range(Brain.GetConstant("TacklePredictionRefreshClock"), Brain.GetConstant("TacklePredictionRefreshClock") * 2.0f);
				m_Prediction = Ball.Velocity;
				
				if (AvatarControlled.CurrentSpeed < 1)
					m_Prediction *= 0.016f;
				else
					m_Prediction *= Brain.GetConstant("TacklePredictionTime");
			}
			else
			{
				m_PredictionClock -= UnityEngine.Time.deltaTime;
			}
		}

		private bool isTargetStatic()
		{
			// A target that is not moving counts as static, so GetTarget offsets from the ball.
			return !Target.IsMoving();
		}
	}
	#endregion Tackling
}
