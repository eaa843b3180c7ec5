using System;
using UnityEngine;
using JalbeVio.Event;
using JalbeVio.FSM;
using JalbeVio.Steering;
using Metegol;
using Metegol.Steering;
using Metegol.Ai.Avatar;
using Metegol.Ai;
using Metegol.Avatar;
using Metegol.Ball;
using Metegol.Field;
using Metegol.Team;
using static MelvoNia.Constants.Game;
using Event = JalbeVio.Event.Event;

namespace Metegol.Ai.Avatar
{
	/// <summary>
	/// Avatar state.
	/// </summary>
	public class AvatarState : FSMState
	{
		#region Data
		private AiAvatar   m_AiAvatar;
		
		// some members... to write letter less.
		private Metegol.Avatar.IAvatar   m_Avatar;
		private Metegol.Ball.IBall       m_Ball;
		private Metegol.Team.ITeam       m_Team;
		private Metegol.Field.GoalME     m_Goal;
		private Metegol.Team.ITeam       m_OpponentTeam;
		#endregion
		
		
		public AvatarState() : base()
		{}
		
		/// <summary>
		/// Relies on the FSM setter having stored the brain; without it m_AiAvatar is null and
		/// every line below throws.
		/// </summary>
		public override void Enter()
		{
			m_Avatar     = m_AiAvatar.AvatarControlled;
			m_Ball       = m_AiAvatar.Ball;
			m_Team       = m_AiAvatar.Team;
			m_OpponentTeam = m_AiAvatar.OpponentTeam;
			m_Goal       = m_AiAvatar.Goal;
			m_AiAvatar.SteersOff();
			AvatarVehicle.LookEnabled = false;
			Brain.Run(true);
		}
		
		public override void Exit()
		{
			base.Exit ();
		}
		
		/// <summary>
		/// Gui each state.
		/// </summary>
		public virtual void OnGUI()
		{
			GUILayout.Label(TypeNameClean);
		}
		
		/// <summary>
		/// These all states will draw gizmos.
		/// </summary>
		public virtual void OnDrawGizmos()
		{}
		
		/// <summary>
		/// Gets the state color to display above the head.
		/// </summary>
		/// <returns>
		/// The state color.
		/// </returns>
		public virtual Color GetStateColor()
		{
			return(Color.white);
		}
		
		#region properties
		public override JalbeVio.FSM.IFiniteStateMachine FSM
		{
			get {
				return base.FSM;
			}
			set {
				base.FSM = value;
				// Any FSM that is not an AiAvatar leaves m_AiAvatar null.
				m_AiAvatar = value as AiAvatar;
			}
		}
		#endregion
		
		#region Reflex do if need (block any scenario)
		/// <summary>
		/// Reflexes are always in pass, dispached in all states
		/// used to don't forget to play with ball, when avatar is with no ball.
		/// </summary>
		protected virtual bool ReflexPass()
		{
			// The goal keeper has no reflexes. Only the pass-lane dodge returns true; branches
			// that switch state or start a tackle still return false.
			if(!Brain.IsGoal)
			{
				// reflexes about ball and other avatar in field.
				if(OpponentTeamHasBall())
				{
					// if the enemy goal keeper has the ball, keep away from the goal.
					if(AiBallHolder.IsGoal)
					{
						AvoidEnnemyGoal(Brain.GetConstant("GoalRangeDistance"));
					}
				}
				else if(IsBallHolder())
				{
					// with the ball, go look for running back...
					Brain.BallHolderState();
				}
				else if(SomebodyHasBall())
				{
					// is a friend have it ?
					if(TeamHasBall())
					{
						// if in the pass way.
						if(BallHolder.Vehicle.IsInNeighborhood(m_Avatar.Vehicle, 0, 2 , 0.707f)) // 45°
						{
							// avoid the pass way, go in front the windshield.
							Vector3 pointInWindshield = BallHolder.Position + 
								                        BallHolder.Forward * Vector3.Dot(BallHolder.Forward, Position - BallHolder.Position);
							
							// The point is my position projected onto the holder's forward line.
							// With the holder at the origin facing +z and me at (1,0,3), the point
							// is (0,0,3), so fleeing pushes me sideways off the lane.
							FleeFrom(pointInWindshield);
							return(true);
						}
					}
					else
					{
						if(AmIClosestFromBallHolder())
							ChooseHowToDefendOnBallHolder();
					
						// do not tackle on cooldown.
						if(AvatarControlled.Stats.GetAggressivity() != AvatarStats.EAggressivity.Peacefull &&
							 CanTackle(AiBallHolder))
						{
							// (for example an opponent can be stunned, even if I don't have the clock, I can tackle)
							if(Brain.AiTeam.GetClock("TeamTackleClock") ||
								 BallHolder.IsStunned()   ||
							   BallHolder.IsVanished()
							  )
							{
								// StartTacklingDist is compared with a squared distance here.
								if( (AiBallHolder.Position - this.Position).sqrMagnitude < Brain.GetConstant("StartTacklingDist") ||
								       AiBallHolder.ClosestEnnemy == Brain)
								{
									Brain.Tackling(AiBallHolder); //sneak to the ballHolder ...
								}
							}
						}
					}
				}
			}
			
			return(false);
		}
		
		/// <summary>
		/// Returns true only when a tackle was actually launched by the random roll.
		/// </summary>
		protected bool ChooseHowToDefendOnBallHolder()
		{
			bool ballOwnerInRange;
			float tackleChoice;
			bool tackleNow;
			
			ballOwnerInRange = CanTackle(AiBallHolder);
			
			// Without the team tackle clock, only a stunned or vanished holder is still considered.
			if(!Brain.AiTeam.GetClock("TeamTackleClock"))
				if(!BallHolder.IsStunned() && !BallHolder.IsVanished())
					return(false);
			
			// A low-aggressivity player stays in range only near its own goal (squared
			// PeacefullSqrGoalDist) or when the holder is shooting.
			ballOwnerInRange &= AvatarControlled.Stats.GetAggressivity() != AvatarStats.EAggressivity.Peacefull ||
													(BallHolder.Position - Goal.Position).sqrMagnitude < Brain.GetConstant("PeacefullSqrGoalDist")
															|| (AiBallHolder.CurrentState != null && AiBallHolder.CurrentState as Shooting != null);
			
			float tackleSlidedDist = Brain.GetConstant("TackleSlidedLaunchDistance");
			// A holder moving slower than 1 uses the shorter standing tackle distance; both
			// constants are squared distances.
			if(BallHolder.CurrentSpeed < 1) // sliding
			  tackleSlidedDist = Brain.GetConstant("StartTacklingDist");
			
			ballOwnerInRange &= (AiBallHolder.Position - Position).sqrMagnitude < tackleSlidedDist;
			
			ballOwnerInRange  &= !AvatarVehicle.isBehind(BallHolder.Position) || AvatarControlled.Stats.GetAggressivity() == AvatarStats.EAggressivity.Aggressive;
															
			// A stunned or vanished holder reaches the roll even out of range; this point is only
			// reached when the team clock allows it.
			if(ballOwnerInRange || BallHolder.IsStunned() || BallHolder.IsVanished())
			{
				tackleChoice = Brain.GetConstant("TackleChoice");
				
				// modulate the tackleChoice by the aggressivity: low == less tackle choice.
				if(AvatarControlled.Stats.GetAggressivity() == AvatarStats.EAggressivity.Peacefull)
				{
					// With TackleChoice 0.4 and influence 0.5, low gives 0.2 and aggressive gives
					// 0.6. A choice of 1 or more always tackles, and 0 or less never does.
					tackleChoice -= tackleChoice * Brain.GetConstant("AggressivityTackleInfluence");
				}
				// strong == higher choice.
				else if(AvatarControlled.Stats.GetAggressivity() == AvatarStats.EAggressivity.Aggressive)
				{
					tackleChoice += tackleChoice * Brain.GetConstant("AggressivityTackleInfluence");
				}
				
				tackleNow = UnityEngine.Random.value < tackleChoice;
				
				if(tackleNow)
				{
					Brain.Tackling(AiBallHolder);
					return(true);
				}
			}
			
			return(false);
		}
		#endregion
		
		#region Steering helper
		/// <summary>
		/// 0.25 is squared, so it means half a unit.
		/// </summary>
		protected bool GoToPosition(Vector3 position)
		{
			return GoToPosition(position, 0.25f, null);
		}
		
		protected bool GoToPosition(Vector3 position, float sqrReachDist)
		{
			return GoToPosition(position, sqrReachDist, null);
		}
		
		
		/// <summary>
		/// Goes to a simple position to attain (filter Y).
		/// </summary>
		/// <returns>
		/// true when attained position has been reached ! better.. ;)
		/// </returns>
		protected bool GoToPosition(Vector3 position, float sqrReachDist, Event successEvent)
		{
			// While the seek steer is active, each call only re-targets it and returns false. True
			// comes only once the steer is off and the target lies within reach on the XZ plane.
			if(!m_AiAvatar.SeekSteer.Active)
			{
				Vector3 distToTarget = position - m_Avatar.Position;
				distToTarget.y = 0;
				
				if(distToTarget.sqrMagnitude > sqrReachDist)
				{
					ConfigureSeek(position, sqrReachDist, successEvent);
				}
				else return(true);
			}
			else
				ConfigureSeek(position, sqrReachDist, successEvent);
			
			return(false);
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
		
		protected bool ArriveToPosition(Vector3 position, float sqrReachDist, float startBrakeDistance, Event successEvent)
		{
			// Same polling rule as GoToPosition. The default braking starts 3 units out.
			if(!m_AiAvatar.ArrivalSteer.Active)
			{
				Vector3 distToTarget = position - m_Avatar.Position;
				distToTarget.y = 0;
				
				if(distToTarget.sqrMagnitude > sqrReachDist)
				{
					ConfigureArrival(position, sqrReachDist, startBrakeDistance, successEvent);
				}
				else return(true);
			}
			else
				ConfigureArrival(position, sqrReachDist, startBrakeDistance, successEvent);
				
			return(false);
		}
		
		/// <summary>
		/// Goes to vehicule
		/// </summary>
		/// <returns>
		/// <c>true</c>, when attained vehicle has been reached.
		/// </returns>
		protected bool GoToVehicle(Vehicle target)
		{
			// 0.01 is squared, so it means 0.1 units. Unlike the position helpers, this distance
			// keeps Y.
			return GoToVehicle(target, 0.01f, null);
		}
		
		protected bool GoToVehicle(Vehicle target, float sqrReachDist)
		{
			return GoToVehicle(target, sqrReachDist, null);
		}
		
		protected bool GoToVehicle(Vehicle target, float sqrReachDist, Event successEvent)
		{
			if(!m_AiAvatar.PursuitSteer.Active)
			{	
				if( (target.Position - m_Avatar.Position).sqrMagnitude > sqrReachDist)
				{
					ConfigurePursuit(target, sqrReachDist, successEvent);
				}
				else return(true);
			}
			else
				ConfigurePursuit(target,sqrReachDist, successEvent);
				
			return(false);
		}
		
		/// <summary>
		/// Goes to direction.
		/// </summary>
		/// <returns>
		/// <c>true</c> when avatar has orientation (attained) direction 
		/// </returns>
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
			// The check is an exact float compare, so a nearly unit vector is normalized again.
			if(direction.sqrMagnitude != 1)
			{
				direction = direction.NormalizedSafe();
			}
			
			if(!m_AiAvatar.DirectionSteer.Active)
			{
				//angle with target direction
				if(Vector3.Distance(direction, m_Avatar.Transform.forward) < 0.05f)
				{
					if(disableWhenAligned)
						m_AiAvatar.DirectionSteer.Active = false;
					return(true);
				}
					
				ConfigureDirection(direction, disableWhenAligned, successEvent);
			}
			else
				ConfigureDirection(direction, disableWhenAligned, successEvent);
			
			return(false);
		}
		
		/// <summary>
		/// Evade from the specified menace.
		/// </summary>
		/// <returns>
		/// True when avatar has evades the menace.
		/// </returns>
		protected bool EvadeFrom(Metegol.Avatar.IAvatar menace)
		{
			// The default of 4 is squared, so true comes once the menace is more than 2 units
			// away.
			return EvadeFrom(menace, 4.0f, null);
		}
		
		protected bool EvadeFrom(Metegol.Avatar.IAvatar menace, float sqrEvadeDist)
		{
			return EvadeFrom(menace, sqrEvadeDist, null);
		}
		
		protected bool EvadeFrom(Metegol.Avatar.IAvatar menace, float sqrEvadeDist, Event successEvent)
		{
			if(!m_AiAvatar.EvasionSteer.Active)
			{
				if( (menace.Position - this.Position).sqrMagnitude < sqrEvadeDist)
				{
					ConfigureEvasion(menace.Vehicle, successEvent, sqrEvadeDist);
				}
				else return(true);
			}
			else
				ConfigureEvasion(menace.Vehicle, successEvent, sqrEvadeDist);
			
			return(false);
		}
		
		protected bool EvadeFrom(Vehicle menace, float sqrEvadeDist)
		{
			if(!m_AiAvatar.EvasionSteer.Active)
			{
				if( (menace.Position - this.Position).sqrMagnitude < sqrEvadeDist)
				{
					ConfigureEvasion(menace.Vehicle, null, sqrEvadeDist);
				}
				else return(true);
			}
			else
				ConfigureEvasion(menace.Vehicle, null, sqrEvadeDist);
			
			return(false);
		}
		
		protected void AvoidEnnemyGoal(float safeDist)
		{
			Vector3 goalToSide   = (Goal.Position - Goal.Position).NormalizedSafe();
			Vector3 playerToSide = (Position - Goal.Position).NormalizedSafe();
			
			float angle  = Mathf.Abs(Vector3.Angle(goalToSide, playerToSide));
			float cosine = Mathf.Cos(angle) * safeDist;
			
			// The flee target sits at the goal's x but at my own z, so the push runs along x. The
			// value passed as the safe distance is treated as squared.
			Vector3 attainablePos = Goal.Position;
			attainablePos.z = Position.z;
			
			FleeFrom(attainablePos, cosine);
		}
		
		/// <summary>
		/// Flees from the specified menacing position.
		/// </summary>
		/// <returns>
		/// True, when attained safeDist is reached.
		/// </returns>
		protected bool FleeFrom(Vector3 menace)
		{
			// The default of 4 is squared, so the safe distance is 2 units.
			return FleeFrom(menace, 4.0f, null);
		}
		
		protected bool FleeFrom(Vector3 menace, float sqrSafeDist)
		{
			return FleeFrom(menace, sqrSafeDist, null);
		}
		
		protected bool FleeFrom(Vector3 menace, float sqrSafeDist, Event successEvent)
		{
			if(!m_AiAvatar.FleeSteer.Active)
			{
				if( (menace - this.Position).sqrMagnitude < sqrSafeDist)
				{
					ConfigureFlee(menace, sqrSafeDist, successEvent);
				}
				else return(true);
			}
			else
				ConfigureFlee(menace, sqrSafeDist, successEvent);
			
			return(false);
		}
		
		/// <summary>
		/// No result is returned; completion is known only through successEvent.
		/// </summary>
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
			// The 0.05 tolerance is a vector distance and assumes a unit direction. The overload
			// below takes degrees instead.
			if(Vector3.Distance(direction, AvatarControlled.Transform.forward) > 0.05f)
			{
				AvatarVehicle.LookAt(direction);
				return(false);
			}
			return(true);
		}
		
		protected bool LookTo(Vector3 direction, float angleTolerance)
		{
			if(Vector3.Angle(direction, AvatarControlled.Transform.forward) > angleTolerance)
			{
				AvatarVehicle.LookAt(direction);
				return(false);
			}
			return(true);
		}
		
		protected bool LookAt(Vector3 position)
		{
			// The target takes my height, so only the horizontal heading is compared.
			Vector3 dir = (new Vector3(position.x, Position.y, position.z) - Position).NoY().NormalizedSafe();
			
			if(Vector3.Distance(dir, AvatarControlled.Transform.forward) > 0.05f)
			{
				AvatarVehicle.LookAt(dir);
				return(false);
			}
			return(true);
		}
		
		protected bool LookAt(Vector3 position, float angleTolerance)
		{
			Vector3 dir = (new Vector3(position.x, Position.y, position.z) - Position).NoY().NormalizedSafe();
			
			if(Vector3.Angle(dir, AvatarControlled.Transform.forward) > angleTolerance)
			{
				AvatarVehicle.LookAt(dir);
				return(false);
			}
			return(true);
		}
		#endregion
		
		#region helpers part

		/// <summary>
		/// The sprint clock is reset right after sprinting, so the next sprint waits for it to run
		/// again.
		/// </summary>
		protected void TrySprint()
		{
		  // try to sprint as avatar can't spring. can't sprint even AI doesn't allow to go with this state.
			if(CanSprint())
			{
		  	Brain.Sprint();
				Brain.ResetClock(AiAvatar.EClockName.Sprint);
			}
		}
		
		/// <summary>
		/// True means the midpoint between the holder and this brain's closest enemy lies farther
		/// than the square root of SqrInterceptionDistance.
		/// </summary>
		protected bool DoesIntercept()
		{		
			// if team doesn't have the ball && team doesn't a play && ballHolder exist.
			if(
				!m_Team.HasTheBall() && 
				!Brain.AiTeam.ActionInProgress     &&
				BallHolder != null
			  )
			{
				// manage our tactique: choose or not to intercept, test sqr distance,
				if((Brain == AiBallHolder.ClosestEnnemy || 
					  AvatarControlled.Stats.GetTiredNess() == AvatarStats.ETiredNess.OverCharged))
				{
					// clock off...
					if(Brain.GetClock(AiAvatar.EClockName.Intercept))
					{
						// go just between me and the ballholder.
						Vector3 middle = (BallHolder.Position + Brain.ClosestEnnemy.Position) * 0.5f;
						
						if( (middle - this.Position).sqrMagnitude > Brain.GetConstant("SqrInterceptionDistance") )
						{
							return(true);
						}
					}
				}
			}
			return(false);
		}
		
		/// <summary>
		/// Does do a demark. (Smart pass).
		/// </summary>
		protected bool DoesDemark()
		{
			// if my team has ball && is not ball holder && not far from home position.
			if( TeamHasBall()    &&
			    !IsBallHolder()  &&
					// do not go far from the player position,
					// but do it !!
			    (Position - Brain.HomePosition).sqrMagnitude < 20
			  )
			{
					// and if avatar has no one near it or if a pass is possible.
					if(Brain.CanShareBallWith(BallHolder) != null || Brain.CanShootToGoal() != null)
					{
						// then, we do a demark.
						return(true);
					}
			}
			
			return(false);
		}
		
		/// <summary>
		/// can launch a tackle ?
		/// </summary>
		protected bool CanTackle(AiAvatar target)
		{
			// can't tackle if the avatar has the ball, just try to sneak ;p
			if(!TeamHasBall())
			{
				// if enemy holder goal and he is in goal keeper zone don't 
				// go to tackle but just avoid it: else without this avatar can be forced in goal car enemy pick the ball.	
				if(target.IsGoal && Goal.IsInGoalKeeperZone(Ball.Position))
				{
					return(false);
				}
				
				// if avatar don't want to cancel shoot on its goal...
				if(AvatarVehicle.isAhead(Goal.Position))
				{
					// if shoot will not go in its goal... 
					if((Goal.Position - this.Position).sqrMagnitude < Brain.GetConstant("StartTacklingDist") * 2.25f)
					{
						return(false);
					}
				}
					
				// only one guy will do tackle at the same time in the team.
				if(Brain.AiTeam.Tackler != null)
				{
					return(false);
				}
				
				if(Brain.GetClock(AiAvatar.EClockName.Tackle))
					return(true);
			}
			return(false);
		}
		
		/// <summary>
		/// Can avatar sprint ?
		/// </summary>
		protected bool CanSprint()
		{
			return m_AiAvatar.GetClock(AiAvatar.EClockName.Sprint);
		}
		
		/// <summary>
		/// Check if avatar is closest from ballholder, will be called by surrounding check in ai sense manager...
		/// </summary>
		protected bool AmIClosestFromBallHolder()
		{
			// find difference between Friend and ennemy.
			if(TeamHasBall())
				return(AiBallHolder.ClosestFriend == Brain);
			else if(OpponentTeamHasBall())
				return(AiBallHolder.ClosestEnnemy == Brain);
			else // no one has the ball, cannot exist, but without this test could be true, and undefine behaviour.
				return(false);
		}
		
		protected bool SomebodyHasBall()
		{
			return(!(BallHolder == null) );
		}
		
		protected bool IsBallHolder()
		{
			return(BallHolder == AvatarControlled);
		}

		/// <summary>
		/// For the goal keeper, any other holder counts as the opponent, teammates included.
		/// </summary>
		protected bool OpponentTeamHasBall()
		{
			if(Brain.IsGoal)
			{
				return(SomebodyHasBall() && !IsBallHolder());
			}
			return(SomebodyHasBall() && !TeamHasBall());
		}
		
		protected bool TeamHasBall()
		{
			bool HasBallTrue = true; // false if opponent team.
			
			// The goal keeper counts its team as having the ball only when it holds it itself.
			if(Brain.IsGoal)
			{
				return(IsBallHolder());
			}
			return(SomebodyHasBall() && Team.HasTheBall() == HasBallTrue);
		}
		
		/// <summary>
		/// Modulates the speed.
		/// </summary>
		/// <param name='distToTarget'>
		/// Distance to target, sqr.
		/// </param>
		protected void ModulateSpeed(float distToTarget, float factor)
		{
			// speed of the avatar is relative to the distance of the target:diff between two point
			// stop before zero (this mult float allows to stop little far..)
			AvatarVehicle.SetSpeed(0.2f + Mathf.Clamp01(distToTarget / (factor*Brain.GetConstant("SlowDistance"))) * 0.8f );
		}
		
		protected bool IsInGoalRange()
		{
			if( (Position - Goal.Position).sqrMagnitude < Brain.GetConstant("SqrGoalRangeDistance") )
			{
				return(true);
			}
			return(false);
		}
		#endregion

		#region steering configuration
		/// <summary>
		/// Configures the seek helper.
		/// </summary>
		/// <param name='position'>
		/// The position to seek.
		/// </param>
		/// <param name='sqrReachDist'>
		/// Sqr reach distance in world coorners.
		/// </param>
		/// <param name='successEvent'>
		/// When reach the steering send this event.
		/// </param>
		private void ConfigureSeek(Vector3 position, float sqrReachDist, Event successEvent)
		{
			m_AiAvatar.SeekSteer.Target            = position;
			m_AiAvatar.SeekSteer.Active            = true;
			m_AiAvatar.SeekSteer.SqrCatchDistance      = sqrReachDist;
			m_AiAvatar.SeekSteer.SuccessEvent      = successEvent;
			// While Active stays true, GoToPosition keeps returning false.
			m_AiAvatar.SeekSteer.DoesDeactive      = true;
		}
		
		/// <summary>
		/// Configures the arrival helper.
		/// </summary>
		/// <param name='position'>
		/// Position to arrival.
		/// </param>
		/// <param name='sqrReachDist'>
		/// Sqr reach distance in world coorners.
		/// </param>
		/// <param name='successEvent'>
		/// When reach the steering send this event.
		/// </param>
		private void ConfigureArrival(Vector3 position, float sqrReachDist, float startBrakeDistance, Event successEvent)
		{
			m_AiAvatar.ArrivalSteer.Target            = position;
			m_AiAvatar.ArrivalSteer.Active            = true;
			m_AiAvatar.ArrivalSteer.SqrCatchDistance  = sqrReachDist;
			m_AiAvatar.ArrivalSteer.StartBrakeDistance  = startBrakeDistance;
			m_AiAvatar.ArrivalSteer.SuccessEvent      = successEvent;
			m_AiAvatar.ArrivalSteer.DoesDeactive      = true;
		}
		
		/// <summary>
		/// Configures the flee helper.
		/// </summary>
		/// <param name='position'>
		/// position to flee from.
		/// </param>
		/// <param name='sqrSafeDist'>
		/// Sqr safe distance in world.
		/// </param>
		/// <param name='successEvent'>
		/// When reach the steering send this event.
		/// </param>
		private void ConfigureFlee(Vector3 position, float sqrSafeDist, Event successEvent)
		{
			m_AiAvatar.FleeSteer.Menace     = position;
			m_AiAvatar.FleeSteer.Active     = true;
			m_AiAvatar.FleeSteer.SqrSafeDistance = sqrSafeDist;
			m_AiAvatar.FleeSteer.SuccessEvent = successEvent;
			m_AiAvatar.FleeSteer.DoesDeactive = true;
		}
		
		/// <summary>
		/// Configures the pursuit helper.
		/// </summary>
		/// <param name='target'>
		/// target to pursuit.
		/// </param>
		/// <param name='sqrReachDist'>
		/// Sqr reach distance in world coorners.
		/// </param>
		/// <param name='successEvent'>
		/// When reach the steering send this event.
		/// </param>
		private void ConfigurePursuit(Vehicle target, float sqrReachDist, Event successEvent)
		{
			m_AiAvatar.PursuitSteer.Target         = target;
			m_AiAvatar.PursuitSteer.Active         = true;
			m_AiAvatar.PursuitSteer.SqrCatchDistance   = sqrReachDist;
			// The pursuit aims at where the target will be 0.25 seconds ahead.
			m_AiAvatar.PursuitSteer.PredictionTime     = 0.25f;
			m_AiAvatar.PursuitSteer.SuccessEvent   = successEvent;
			m_AiAvatar.PursuitSteer.DoesDeactive   = true;
		}
		
		/// <summary>
		/// Configures the direction helper.
		/// </summary>
		/// <param name='direction'>
		/// Direction to go.
		/// </param>
		/// <param name='disableWhenAligned'>
		/// Steer is canceled once direction is atteined.
		/// </param>
		/// <param name='successEvent'>
		/// When reach the steering send this event.
		/// </param>
		private void ConfigureDirection(Vector3 direction, bool disableWhenAligned, Event successEvent )
		{
			m_AiAvatar.DirectionSteer.Active      = true;
			m_AiAvatar.DirectionSteer.Direction   = direction;
			m_AiAvatar.DirectionSteer.SuccessEvent = successEvent;
			// This is the only steer whose DoesDeactive follows the caller.
			m_AiAvatar.DirectionSteer.DoesDeactive = disableWhenAligned;
		}
		
		/// <summary>
		/// Configures the evasion helper.
		/// </summary>
		/// <param name='menace'>
		/// target to flee speed pursuit.
		/// </param>
		/// <param name='sqrEvadeDist'>
		/// Sqr safe distance in world.
		/// </param>
		/// <param name='successEvent'>
		/// When reach the steering send this event.
		/// </param>
 		private void ConfigureEvasion(Vehicle menace, Event successEvent, float sqrEvadeDist)
		{
			m_AiAvatar.EvasionSteer.Active         = true;
			m_AiAvatar.EvasionSteer.Menace         = menace;
			m_AiAvatar.EvasionSteer.SqrSafeDistance = sqrEvadeDist;
			// Evasion predicts the menace 0.5 seconds ahead, twice the pursuit horizon.
			m_AiAvatar.EvasionSteer.PredictionTime     = 0.5f;
			m_AiAvatar.EvasionSteer.SuccessEvent   = successEvent;
			m_AiAvatar.EvasionSteer.DoesDeactive   = true;
		}
		
		/// <summary>
		/// Configures the unalignment helper.
		/// unalignment allow us to go elsewhere in a direction but sneak the menace if it targets us.
		/// </summary>
		/// <param name='menace'>
		/// target to sneak.
		/// </param>
		/// <param name='target'>
		/// target position to reach. Get out !
		/// </param>
		/// <param name='successEvent'>
		/// When reach the target position, send this event.
		/// </param>
		private void ConfigureUnalignment(Vehicle menace, Transform target, Event successEvent)
		{
			m_AiAvatar.UnalignmentSteer.Active         = true;
			m_AiAvatar.UnalignmentSteer.Menace         = menace;
			// A fixed 1.5, not squared, unlike the other steers.
			m_AiAvatar.UnalignmentSteer.SafeDistance   = 1.5f;
			m_AiAvatar.UnalignmentSteer.TargetTransform= target;
			m_AiAvatar.UnalignmentSteer.SuccessEvent   = successEvent;
			m_AiAvatar.UnalignmentSteer.DoesDeactive   = true;
		}
		#endregion
		
		#region shortcut
		
		/// <summary>
		/// Gets the brain.
		/// </summary>
		public AiAvatar Brain
		{
			get{return(m_AiAvatar);}
		}

		/// <summary>
		/// Gets the avatar controlled.
		/// </summary>
		public Metegol.Avatar.IAvatar AvatarControlled
		{
			get{return(m_AiAvatar.AvatarControlled);}
		}
		
		public AvatarVehicle AvatarVehicle
		{
			get { return( m_AiAvatar.AvatarControlled.Vehicle ); }
		}
		
		public Metegol.Team.ITeam Team
		{
			get{return(m_Team);}
		}
		
		public Metegol.Ball.IBall Ball
		{
			get{return(m_Ball);}
		}
		
		public Metegol.Field.GoalME Goal
		{
			get{return(m_Goal);}
		}
		
		public Metegol.Team.ITeam OpponentTeam
		{
			get{return(m_OpponentTeam);}
		}
		
		public DataTable DataTable
		{
			get { return(m_AiAvatar.DataTable);}
		}
		
		public Metegol.Field.IField Field
		{
			get { return(DataTable.Field); }
		}
		
		/// <summary>
		/// Distances taken through Position are on the ground plane; those using m_Avatar.Position
		/// directly keep Y.
		/// </summary>
		public Vector3 Position
		{
			// always filter Y !
			get { return( m_Avatar.Position.NoY() );}
		}
		
		public Metegol.Avatar.IAvatar BallHolder
		{
			get { return( DataTable.BallHolder ); }
		}
		
		public AiAvatar AiBallHolder
		{
			get { return( DataTable.AiBallHolder); }
		}
		#endregion
	}
}
