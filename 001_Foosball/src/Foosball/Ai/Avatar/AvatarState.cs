/*
 * Shared base for the AI avatar's state-machine states. It gives cached access to the avatar,
 * ball, teams and goals, reflex reactions to who holds the ball, tackle and positioning decisions,
 * and wrappers over the brain's steering behaviors. The FSM setter must run first, since it stores
 * the AiAvatar that Enter and nearly every member read through; Enter then caches the scene
 * objects and resets steering. The steering helpers share one pattern: while their steer is
 * inactive they return true if the goal is already met, otherwise they activate the steer and
 * return false, so callers poll them each frame.
 */
using UnityEngine;


using JalbeVio.FSM;
using Foosball.Steering;
using Foosball.Avatar;
using Foosball.Ball;
using Foosball.Field;
using Foosball.Team;

using JalbeVio.Steering;
using JalbeVio.Event;
using JalbeVio;

using Event = JalbeVio.Event.Event;

 
namespace Foosball.Ai.Avatar
{
	public class AvatarState : FSMState
	{
		/// <summary>
		/// Assigned only through the FSM setter and null until then.
		/// </summary>
		AiAvatar m_AiAvatar;
		
		/// <summary>
		/// These are cached by Enter and stay null before the first Enter. Team, Ball, Goal and the
		/// opponent properties return these cached values.
		/// </summary>
		private IAvatar m_Avatar;
		private IBall m_Ball;
		private ITeam m_Team;
		private GoalFB m_Goal;
		
		private ITeam m_OpponentTeam;
		private GoalFB m_OpponentGoal;
		
		
		public AvatarState()
		{
		}
				
		
		public override void Enter()
		{
			// Re-read on every Enter, so a state the machine enters again picks up a changed team
			// or ball.
			m_Avatar = m_AiAvatar.AvatarControlled;
			
			m_Ball = DataTable.Ball;
			
			m_Team = m_Avatar.Team;
			
			m_OpponentTeam = m_Team.OpponentTeam;
			
			m_OpponentGoal = m_OpponentTeam.OwnGoal;
			m_Goal = (GoalFB)m_Team.OwnGoal;
			
			// Clears steering left by the previous state, disables look steering and calls
			// Run(true) on the brain before the subclass acts.
			m_AiAvatar.SteersOff();
			AvatarVehicle.LookEnabled = false; 
			Brain.Run(true); 
		}
		
			
		public override void Exit()
		{
			base.Exit();
		}
		
		
		public virtual void OnGUI()
		{
			GUILayout.Label(TypeNameClean);
		}
		
		
		public virtual void OnDrawGizmos()
		{
		}		
		
		public virtual Color GetStateColor()
		{
			return Color.white;
		}		
		
		
		
		public override IFiniteStateMachine FSM 
		{
			get { return base.FSM; }
			set 
			{
				base.FSM = value;
				
				// A machine that is not an AiAvatar leaves this null.
				m_AiAvatar = value as AiAvatar;
			}
		}	
						
		
		
		/// <summary>
		/// Reacts to ball possession before the state's own logic. It returns true only when this
		/// avatar was set to flee a teammate holder's path. After requesting BallHolderState or a
		/// tackle it still returns false, so the caller carries on with its Update.
		/// </summary>
		protected virtual bool ReflexPass()
		{			
			// A goalkeeper brain never takes these reflexes.
			if (m_AiAvatar.IsGoal)
				return false;
				
		
			if (OpponentTeamHasBall())
			{			
				if (AiBallHolder.IsGoal)
				{
					float safeDist = Brain.GetConstant("GoalRangeDistance");
					AvoidEnnemyGoal(safeDist); 					
				}
			}
			else if (IsBallHolder())
			{		
				Brain.BallHolderState();
			}
			else if (SomebodyHasBall())
			{				
				if (TeamHasBall())
				{			
					if (BallHolder.Vehicle.IsInNeighborhood(m_Avatar.Vehicle,0.0f,2.0f,0.707f))
					{
						// Projects this avatar onto the holder's forward line. For example, a
						// holder at the origin facing +x and an avatar at (3,0,1) give (3,0,0),
						// and fleeing that point moves the avatar sideways off the path.
						Vector3 pos = BallHolder.Position + BallHolder.Forward * Vector3.Dot(BallHolder.Forward, Position - BallHolder.Position);
						FleeFrom(pos);
						return true;
					}
				}
				else
				{					
					if (AmIClosestFromBallHolder())
					{
						ChooseHowToDefendOnBallHolder();					
					}
										
					
					// Separately from the closest-defender choice above, any non-peaceful avatar
					// may also tackle here. StartTacklingDist is compared with a squared distance,
					// so it is a squared value.
					if (AvatarControlled.Stats.GetAggressivity() != AvatarStats.EAggressivity.Peacefull)
					{
						if (CanTackle(AiBallHolder))
						{
							if (Brain.AiTeam.GetClock("TeamTackleClock") || BallHolder.IsStunned() || BallHolder.IsVanished())
							{
								if((AiBallHolder.Position - Position).sqrMagnitude < Brain.GetConstant("StartTacklingDist") || AiBallHolder.ClosestEnnemy == this.Brain)
								{
									Brain.Tackling(AiBallHolder);
								}
							}
						}
					}
				}
			}
			
			return false;
		}
		
		
		
		protected bool ChooseHowToDefendOnBallHolder()
		{	
			// trigger starts from CanTackle and is narrowed by each &= below. A stunned or
			// vanished holder bypasses it entirely at the final check.
			bool trigger = CanTackle(AiBallHolder);
			if (!Brain.AiTeam.GetClock("TeamTackleClock"))
			{
				// With the team tackle clock not ready, only a stunned or vanished holder is
				// still considered.
				if (!BallHolder.IsStunned() && !BallHolder.IsVanished())
				{
					return false;
				}
			}
			
			// Peaceful avatars qualify only when the holder is within the squared
			// PeacefullSqrGoalDist of this team's goal or is shooting.
			trigger &= AvatarControlled.Stats.GetAggressivity() != AvatarStats.EAggressivity.Peacefull
					|| (BallHolder.Position - Goal.Position).sqrMagnitude < Brain.GetConstant("PeacefullSqrGoalDist")
					|| (AiBallHolder.CurrentState != null && AiBallHolder.CurrentState is Shooting);

			float trueTackleDist = Brain.GetConstant("TackleSlidedLaunchDistance");
			// A holder moving slower than 1 switches to the StartTacklingDist threshold. Both
			// constants are compared with a squared distance.
			if ((BallHolder.CurrentSpeed < 1.0f))	
			{
				trueTackleDist = Brain.GetConstant("StartTacklingDist");
			}
	
			
			trigger &= ((AiBallHolder.Position - Position).sqrMagnitude < trueTackleDist);	
	
		
			// Being behind the holder blocks the tackle unless the avatar is aggressive.
			trigger &= !AvatarVehicle.isBehind(BallHolder.Position) || AvatarControlled.Stats.GetAggressivity() == AvatarStats.EAggressivity.Aggressive;
	
			if (trigger || BallHolder.IsStunned() || BallHolder.IsVanished())
			{
				// Example: TackleChoice 0.4 with influence 0.5 gives 0.2 for peaceful avatars, 0.6
				// for aggressive ones and 0.4 for any other. Random.value in [0,1] then decides.
				float trueChoice = Brain.GetConstant("TackleChoice");
				if (AvatarControlled.Stats.GetAggressivity() == AvatarStats.EAggressivity.Peacefull)
				{
					trueChoice -= trueChoice * Brain.GetConstant("AggressivityTackleInfluence");
				}
				else if (AvatarControlled.Stats.GetAggressivity() == AvatarStats.EAggressivity.Aggressive)
				{
					trueChoice += trueChoice * Brain.GetConstant("AggressivityTackleInfluence");
				
				}
				
				if (Random.value < trueChoice)
				{
					Brain.Tackling(AiBallHolder);
					return true;
				}
			}
			
			return false;
		}
		
	
		
		///////////////////////Steering Functions/////////////////////////////
		
		protected bool GoToPosition(Vector3 position)
		{
			// 0.25 is a squared distance, so the target counts as reached within 0.5 units.
			return GoToPosition(position, 0.25f, null);
		}	
		
		protected bool GoToPosition(Vector3 position, float sqrReachDist)
		{
			return GoToPosition(position, sqrReachDist, null);
		}		
		
		/// <summary>
		/// Returns true only when the seek steer is inactive and the horizontal distance is within
		/// range. While the steer is active, its target and settings are overwritten and false is
		/// returned, which lets callers retarget every frame.
		/// </summary>
		protected bool GoToPosition(Vector3 position, float sqrReachDist, Event successEvent)
		{
			if (!m_AiAvatar.SeekSteer.Active)
			{
				Vector3 dist = position - m_Avatar.Position;
				dist.y = 0;
				
				if (dist.sqrMagnitude > sqrReachDist)
				{
					ConfigureSeek(position, sqrReachDist, successEvent);
					return false;
				}
				else return true;
			}
			else ConfigureSeek(position, sqrReachDist, successEvent);
			
			return false;
		}		
		
		protected bool ArriveToPosition(Vector3 position)	
		{
			return ArriveToPosition(position, 0.25f);
		}
		
		
		protected bool ArriveToPosition(Vector3 position, float sqrReachDist)	
		{
			return ArriveToPosition(position, sqrReachDist, 3.0f);
		}
		
		
		protected bool ArriveToPosition(Vector3 position, float sqrReachDist, float startBrakeDistance)	
		{
			return ArriveToPosition(position, sqrReachDist, startBrakeDistance, null);
		}
			
		/// <summary>
		/// Same pattern with the arrival steer, which also receives startBrakeDistance (3 by
		/// default).
		/// </summary>
		protected bool ArriveToPosition(Vector3 position, float sqrReachDist, float startBrakeDistance, Event successEvent)	
		{
			if (!m_AiAvatar.ArrivalSteer.Active)
			{
				Vector3 dist = position - m_Avatar.Position;
				dist.y = 0;
				
				if (dist.sqrMagnitude > sqrReachDist)
				{
					ConfigureArrival(position, sqrReachDist, startBrakeDistance, successEvent);
					return false;
				}
				else return true;
			}
			else ConfigureArrival(position, sqrReachDist, startBrakeDistance, successEvent);
			
			return false;
		}
		
		
		protected bool GoToVehicle(Vehicle target)
		{
			// 0.01 squared means within 0.1 units. This check uses full 3D distance, unlike the
			// position helpers.
			return GoToVehicle(target, 0.01f, null);
		}
		
		protected bool GoToVehicle(Vehicle target, float sqrReachDist)
		{
			return GoToVehicle(target, sqrReachDist, null);
		}		
		
		protected bool GoToVehicle(Vehicle target, float sqrReachDist, Event successEvent)
		{
			if (!m_AiAvatar.PursuitSteer.Active)
			{
				if ((target.Position - m_Avatar.Position).sqrMagnitude > sqrReachDist)
				{
					ConfigurePursuit(target, sqrReachDist, successEvent);
					return false;
				}
				else return true;
			}
			else ConfigurePursuit(target, sqrReachDist, successEvent);
			
			return false;
		}		


		protected bool GoToward(Vector3 direction)
		{
			return GoToward(direction, true, null);
		}
		
		protected bool GoToward(Vector3 direction, bool disableWhenAligned)
		{
			return GoToward(direction, disableWhenAligned, null);
		}		
		
		protected bool GoToward(Vector3 direction, bool disableWhenAligned, Event successEvent)
		{
			// Non-unit input is normalized so the comparison with the unit forward vector means
			// alignment.
			if (direction.sqrMagnitude != 1.0f)
				direction = direction.NormalizedSafe();
			
			if (!m_AiAvatar.DirectionSteer.Active)
			{
				// A distance below 0.05 between unit vectors means an angle of about 2.9 degrees
				// or less.
				if (Vector3.Distance(direction, m_Avatar.Transform.forward) < 0.05f)
				{
					if (disableWhenAligned)
						m_AiAvatar.DirectionSteer.Active = false;
					return true;
				}
				else ConfigureDirection(direction, disableWhenAligned, successEvent);
			}
			else ConfigureDirection(direction, disableWhenAligned, successEvent);
			
			return false;
		}		
			
			
			
		protected bool EvadeFrom(IAvatar menace)
		{
			return EvadeFrom(menace, 4.0f, null);
		}
		
		
		protected bool EvadeFrom(IAvatar menace, float sqrEvadeDist)	
		{
			return EvadeFrom(menace, sqrEvadeDist, null);
		}	

		
		/// <summary>
		/// Works in the opposite sense to the approach helpers: true means the menace is already at
		/// least sqrt(sqrEvadeDist) away, and the default 4 means 2 units.
		/// </summary>
		protected bool EvadeFrom(IAvatar menace, float sqrEvadeDist, Event successEvent)	
		{
			if (!m_AiAvatar.EvasionSteer.Active)
			{
				if ((menace.Position - Position).sqrMagnitude < sqrEvadeDist)
				{			
					ConfigureEvasion(menace.Vehicle, successEvent, sqrEvadeDist);
					return false;
				}
				else return true;
			}
			else ConfigureEvasion(menace.Vehicle, successEvent, sqrEvadeDist);
			
			return false;
		}
		
		
		
		protected bool EvadeFrom(Vehicle menace, float sqrEvadeDist)	
		{
			if (!m_AiAvatar.EvasionSteer.Active)
			{
				if ((menace.Position - Position).sqrMagnitude < sqrEvadeDist)
				{			
					ConfigureEvasion(menace.Vehicle, null, sqrEvadeDist);
					return false;
				}
				else return true;
			}
			else ConfigureEvasion(menace.Vehicle, null, sqrEvadeDist);
			
			return false;
		}
		
		
		protected void AvoidEnnemyGoal(float safeDist)
		{				
			// Both directions point away from the opponent goal, so the angle is 0 when this
			// avatar lies on the line toward its own goal.
			Vector3 goalDir = (Goal.Position - OpponentGoal.Position).NormalizedSafe();
			Vector3 safeDir = (Position - OpponentGoal.Position).NormalizedSafe();
			float angle = Mathf.Abs(Vector3.Angle(goalDir, safeDir));
			
			// The cosine scales the safe distance: 0 degrees keeps all of it and 60 degrees halves
			// it. Beyond 90 degrees it turns negative, so FleeFrom finds nothing in range and
			// returns true without fleeing.
			float newDist = Mathf.Cos(angle * Mathf.Deg2Rad) * safeDist;
			
			Vector3 ennemyGoal = OpponentGoal.Position;
			// Using this avatar's z puts the flee point level with it, so the offset to flee from
			// lies along x.
			ennemyGoal.z = Position.z;
			
			FleeFrom(ennemyGoal, newDist);
		}
		
		
		protected bool FleeFrom(Vector3 menace)
		{
			return FleeFrom(menace, 4.0f, null);
		}
		
		protected bool FleeFrom(Vector3 menace, float sqrSafeDist)	
		{
			return FleeFrom(menace, sqrSafeDist, null);
		}
		
		protected bool FleeFrom(Vector3 menace, float sqrSafeDist, Event successEvent)	
		{			
			if (!m_AiAvatar.FleeSteer.Active)
			{
				if ((menace - Position).sqrMagnitude < sqrSafeDist)
				{			
					ConfigureFlee(menace, sqrSafeDist, successEvent);
					return false;
				}
				else return true;
			}
			else ConfigureFlee(menace, sqrSafeDist, successEvent);
			
			return false;
		}
		
		
		
		protected void Unalign(Vehicle menace, Transform target)	
		{
			ConfigureUnalignment(menace, target, null);
		}
		
		protected void Unalign(Vehicle menace, Transform target, Event successEvent)	
		{
			ConfigureUnalignment(menace, target, successEvent);
		}
		

	
		protected bool LookTo(Vector3 direction)
		{
			// direction is not normalized here, so callers must pass a unit vector for the 0.05
			// test to mean alignment.
			if (Vector3.Distance(direction, AvatarControlled.Transform.forward) > 0.05f)
			{	
				AvatarVehicle.LookAt(direction);
				return false;
			}
			return true;
		}
		
		
		protected bool LookAt(Vector3 position)
		{
			// Flattens the target to this avatar's height so only the horizontal bearing is
			// compared.
			Vector3 target = new Vector3(position.x, Position.y, position.z);
			Vector3 dir = (target - Position).NoY().NormalizedSafe();
			if (Vector3.Distance(dir, AvatarControlled.Transform.forward) > 0.05f)
			{
				AvatarVehicle.LookAt(dir);
				return false;
			}
			return true;
		}		
		
		
		/// <summary>
		/// angleTolerance is in degrees, as returned by Vector3.Angle.
		/// </summary>
		protected bool LookAt(Vector3 position, float angleTolerance)
		{
			Vector3 target = new Vector3(position.x, Position.y, position.z);
			Vector3 dir = (target - Position).NoY().NormalizedSafe();
			
			float angle = Vector3.Angle(dir, AvatarControlled.Transform.forward);
			if (angle > angleTolerance)
			{
				AvatarVehicle.LookAt(dir);
				return false;
			}
			return true;
		}	
		
		
		
		protected void TrySprint()
		{
			// Resets the sprint clock right after sprinting, and CanSprint reads that same clock.
			if (CanSprint())
			{
				Brain.Sprint();
				Brain.ResetClock(AiAvatar.EClockName.Sprint);
			}
		}
		

		protected bool DoesIntercept()
		{		
			// Applies only to the defending side when no team action is in progress. The avatar
			// must be its holder's closest enemy or overcharged, with its own intercept clock
			// ready.
			if (!m_Team.HasTheBall() && !Brain.AiTeam.ActionInProgress && BallHolder != null)
			{
				if (Brain == AiBallHolder.ClosestEnnemy
				|| AvatarControlled.Stats.GetTiredNess() == AvatarStats.ETiredNess.OverCharged)
				{
					if (Brain.GetClock(AiAvatar.EClockName.Intercept))
					{			
						// This is the midpoint between the holder and this avatar's own closest
						// enemy. Interception is chosen only when that point lies beyond the
						// squared SqrInterceptionDistance.
						Vector3 interceptPos = (BallHolder.Position+(m_AiAvatar.ClosestEnnemy.Position))/2;
						if ((interceptPos - Position).sqrMagnitude > Brain.GetConstant("SqrInterceptionDistance"))
						{

							return true;							
						}
					}
				}
			}
			
			return false;
		}
		
		
		protected bool DoesDemark()
		{
			// Demarks only when marked, a teammate holds the ball, and that holder can neither
			// pass nor center.
			if (Brain.IsMarked() && 
				TeamHasBall() && !IsBallHolder() 
				&& !AiBallHolder.CouldPass() && !AiBallHolder.CouldCenter())
			{
				if (AmIClosestFromBallHolder() || AvatarControlled.Stats.GetTiredNess() == AvatarStats.ETiredNess.OverCharged)
				{
					return true;
				}
			}
			return false;
		}
		
		protected bool CanTackle(AiAvatar target)
		{
			// TeamHasBall is also false when nobody holds the ball, so these checks apply then
			// too.
			if (!TeamHasBall())
			{			
				if (target.IsGoal && OpponentGoal.IsInGoalKeeperZone(Ball.Position))
				{
					return false;
				}
											
				if (AvatarVehicle.isAhead(Goal.Position))
				{
					// Multiplying the squared constant by 2.25 widens the radius by 1.5, so a
					// squared 4 (2 units) becomes 9 (3 units). Having the own goal ahead and that
					// close blocks the tackle.
					if ((Goal.Position - Position).sqrMagnitude < Brain.GetConstant("StartTacklingDist")*2.25f)
					{
						return false;
					}
				}
				
				
				// Only one tackler per team is allowed; otherwise the avatar's own tackle clock
				// decides.
				if (Brain.AiTeam.Tackler != null)
				{			
					return false;		
				}
				else if (Brain.GetClock(AiAvatar.EClockName.Tackle))
				{
					return true;
				}
			}
			return false;
		}
		
		
		protected bool CanSprint()
		{
			return (m_AiAvatar.GetClock(AiAvatar.EClockName.Sprint));
		}
		
		protected bool IsBallOnOurSide()
		{
			// A ball exactly at x = 0 counts as on neither side.
			if (Team.IsLeftSide) /* Avatar on Left Side*/
			{
				if (Ball.Position.x < 0.0f)
				{
					return true;
				}
			}
			else
			{
				if (Ball.Position.x > 0.0f)
				{
					return true;
				}			
			}
			
			return false;
		}
		
		
		protected bool AmIClosestFromBallHolder()
		{
			// Compares with the holder's closest friend or enemy as the brain records them, and is
			// false when nobody holds the ball.
			if (TeamHasBall())
			{
				return (AiBallHolder.ClosestFriend == this.Brain);
			}
			else if (OpponentTeamHasBall())
			{
				return (AiBallHolder.ClosestEnnemy == this.Brain);
			}
			return false;
		}
		
		
		
		protected bool SomebodyHasBall()
		{
			return (BallHolder != null);
		}
		
		protected bool IsBallHolder()
		{
			return (BallHolder == AvatarControlled);
		}
		
		
		protected bool OpponentTeamHasBall()
		{
			return (BallHolder != null) && OpponentTeam.HasTheBall();
		}
		
		
		protected bool TeamHasBall()
		{
			return (BallHolder != null) && Team.HasTheBall();
		}
		

		protected void ModulateSpeed(float distToTarget, float factor)
		{
			// Speed runs from 0.2 at the target to 1 at factor times SlowDistance away. For
			// example, SlowDistance 4, factor 1 and distance 2 give 0.2 + 0.5 * 0.8 = 0.6.
			AvatarVehicle.SetSpeed(0.2f + Mathf.Clamp01(distToTarget / (factor * Brain.GetConstant("SlowDistance"))) * 0.8f);
		}
		
		
		protected bool IsInGoalRange()
		{
			if ((Position - OpponentGoal.Position).sqrMagnitude < Brain.GetConstant("SqrGoalRangeDistance"))
			{
				return true;
			}
			return false;
		}
		
		/////////////////////Steering Configurations
		
		private void ConfigureSeek(Vector3 position, float sqrReachDist, Event successEvent)	
		{
			// The public helpers test distance only while this steer is inactive, so they report
			// true only after Active has been cleared. DoesDeactive is set true here, as in every
			// Configure method except ConfigureDirection.
			m_AiAvatar.SeekSteer.Target = position;
			m_AiAvatar.SeekSteer.Active = true;
			m_AiAvatar.SeekSteer.SqrCatchDistance = sqrReachDist;			
			m_AiAvatar.SeekSteer.SuccessEvent = successEvent;
			
			m_AiAvatar.SeekSteer.DoesDeactive  = true;
		}
		
		
		private void ConfigureArrival(Vector3 position, float sqrReachDist, float startBrakeDistance, Event successEvent)	
		{
			m_AiAvatar.ArrivalSteer.Target	= position;
			m_AiAvatar.ArrivalSteer.Active	= true;
			m_AiAvatar.ArrivalSteer.SqrCatchDistance = sqrReachDist;			
			m_AiAvatar.ArrivalSteer.StartBrakeDistance = startBrakeDistance;
			m_AiAvatar.ArrivalSteer.SuccessEvent = successEvent;
			
			m_AiAvatar.ArrivalSteer.DoesDeactive = true;
		}
		
		
	
		private void ConfigureFlee(Vector3 position, float sqrSafeDist, Event successEvent)	
		{
			m_AiAvatar.FleeSteer.Menace				= position;	
			m_AiAvatar.FleeSteer.Active				= true;	
			m_AiAvatar.FleeSteer.SqrSafeDistance	= sqrSafeDist;
			m_AiAvatar.FleeSteer.SuccessEvent		= successEvent;
			
			m_AiAvatar.FleeSteer.DoesDeactive		 = true;
		}
	
		
		
		private void ConfigurePursuit(Vehicle target, float sqrReachDist, Event successEvent)	
		{
			m_AiAvatar.PursuitSteer.Target = target;
			m_AiAvatar.PursuitSteer.Active = true;
			m_AiAvatar.PursuitSteer.SqrCatchDistance = sqrReachDist;			
			m_AiAvatar.PursuitSteer.PredictionTime = 0.25f;			
			m_AiAvatar.PursuitSteer.SuccessEvent = successEvent;
			
			m_AiAvatar.PursuitSteer.DoesDeactive = true;			
		}		
		
		
		private void ConfigureDirection(Vector3 direction, bool disableWhenAligned, Event successEvent)
		{
			m_AiAvatar.DirectionSteer.Active = true;
			m_AiAvatar.DirectionSteer.Direction = direction;
			m_AiAvatar.DirectionSteer.SuccessEvent = successEvent;
			
			// With disableWhenAligned false, the steer is not told to deactivate, so GoToward
			// keeps returning false once it is active unless Active is cleared elsewhere.
			m_AiAvatar.DirectionSteer.DoesDeactive = disableWhenAligned;
		}		
		
		
		private void ConfigureEvasion(Vehicle menace, Event successEvent, float sqrEvadeDist)	
		{
			m_AiAvatar.EvasionSteer.Active = true;
			m_AiAvatar.EvasionSteer.Menace = menace;
			
			m_AiAvatar.EvasionSteer.SqrSafeDistance = sqrEvadeDist;
			m_AiAvatar.EvasionSteer.PredictionTime = 0.5f;			
			m_AiAvatar.EvasionSteer.SuccessEvent = successEvent;
			
			m_AiAvatar.EvasionSteer.DoesDeactive = true;			
			
		}


		
		
		private void ConfigureUnalignment(Vehicle menace, Transform target, Event successEvent)	
		{
			m_AiAvatar.UnalignmentSteer.Active = true;
			
			m_AiAvatar.UnalignmentSteer.Menace = menace;
			m_AiAvatar.UnalignmentSteer.SafeDistance = 1.5f;
			m_AiAvatar.UnalignmentSteer.TargetTransform = target;
			m_AiAvatar.UnalignmentSteer.SuccessEvent = successEvent;
			
			m_AiAvatar.UnalignmentSteer.DoesDeactive = true;
		
		}
		
		
		public AiAvatar Brain
		{
			get {return m_AiAvatar;}
		}		
		
		
		public IAvatar AvatarControlled
		{
			// Read live through the brain on each call, unlike Team, Ball and the goals, which are
			// cached at Enter.
			get {return m_AiAvatar.AvatarControlled;}
		}
		public AvatarVehicle AvatarVehicle
		{
			get { return m_AiAvatar.AvatarControlled.Vehicle; }
		}
				
		public ITeam Team
		{
			get {return m_Team;}
		}						
		
		
		
		public IBall Ball
		{
			get {return m_Ball;}
		}						
		
		public GoalFB Goal
		{
			get {return m_Goal;}
		}							
		
		public ITeam OpponentTeam
		{
			get {return m_OpponentTeam;}
		}	
		
		public GoalFB OpponentGoal
		{
			get {return m_OpponentGoal;}
		}
		
		
		public DataTable DataTable
		{
			get {return m_AiAvatar.DataTable;}
		}
		
		public IField Field
		{
			get { return DataTable.Field; }
		}
		
		public Vector3 Position
		{
			// Height is dropped, so distances built from Position are horizontal only when the
			// other point is flattened too.
			get {return m_Avatar.Position.NoY();}
		}
		
		public IAvatar BallHolder
		{
			// Both holder properties come from the shared DataTable, so every state sees the same
			// holder.
			get { return DataTable.BallHolder; }
		}
		
		public AiAvatar AiBallHolder 
		{
			get { return DataTable.AiBallHolder; }
		}
	}
}
