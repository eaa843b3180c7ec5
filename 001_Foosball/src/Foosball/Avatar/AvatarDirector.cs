/*
 * Puts one Avatar actor, plus any actors attached to it such as a caught ball, behind a finite
 * state machine whose states are indexed by EStatesId. Public commands such as Move, PrepareShoot
 * or Tackle first check guards. They write their parameters onto the matching state object and
 * then request that state through SetCurrentState. That request is gated by an actor readiness
 * check and by CanChangeNextState. The EnterIn*, Update* and ExitFrom* methods forward each step
 * to the actor and to every attached IAvatarPrivate, then report it through the action observable.
 * CheckNextState replays a queued state by re-running its command with the stored parameters, and
 * a ball-collision notifier can force a fall.
 */
using System;
using UnityEngine;
using Sports.Actor;
using Sports.Avatar;
using Sports.Observation;
using JalbeVio;
using MelvoNia.Constants;
using Foosball.Ball;
using Foosball.Observation;

namespace Foosball.Avatar
{	
	using Game = MelvoNia.Constants.Game;
	public class AvatarDirector : AAvatarDirectorTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>, IAvatar, IAvatarPrivate,
		IObjectObserver<CatchBallEvent>,
		IObjectObserver<ActorChangeOwnerEvent>
	{
		/// <summary>
		/// Values 0 to 18 index m_InternalStates, whose size is Count. None (-1) is the value
		/// ControlBall switches on when nothing is queued.
		/// </summary>
		public enum EStatesId
		{
			None			= -1,
			Move			= 0,
			Idle			= 1,
			PrepareShoot	= 2,
			Shoot			= 3,
			FinishShoot		= 4,
			PreparePass		= 5,
			Pass			= 6,
			FinishPass		= 7,
			Tackle			= 8,
			FallOnContact	= 9,
			Dribble			= 10,
			PrepareSpecialSkill	= 11,
			SpecialSkill		= 12,
			FinishSpecialSkill	= 13,
			ControlBall		= 14,
			Vanish			= 15,
			Stun			= 16,
			Curtsy			= 17,
			PlayAnimation	= 18,
			/// <summary>
			/// Count is passed to the base constructor as the state count, and the constructor
			/// fills one state object for every id below it (19 slots, 0 to 18).
			/// </summary>
			Count			= 19,
			// Named by the ControlBall and PrepareShoot exit checks, but no state of the director
			// has them, so they sit after Count with no slot and no state ever reports them.
			Defend			= 20,
			Celebrate		= 21
		}
		
		/// <summary>
		/// Carries the add and remove notices for actors attached to this director;
		/// ActorAddedToDirector and ActorRemovedFromDirector fill its Event before each notify.
		/// </summary>
		private ActorChangeOwnerObservable				m_ChangeOwnerObservable			= null;
		/// <summary>
		/// Every action report of this director goes through this one observable: the method writes
		/// the fields it needs on Event, then calls NotifyObserversOnEvent.
		/// </summary>
		private AvatarFinishedActionObservable			m_AvatarActionObservable		= null;
		
		/// <summary>
		/// Cached notifier singleton; used for the Stats_SpecialSkill sends and, through the
		/// constructor, to receive BallAvatarCollision.
		/// </summary>
		private NotifierManager							m_NotifierManager				= null;

		// - PUBLIC METHODS -

		public AvatarDirector(Avatar actor) : base(actor, (int)EStatesId.Count)
		{
			// The vehicle's Avatar is set to the director rather than to the raw actor, so
			// steering code that reads it goes through the director's guards and FSM.
			actor.Vehicle.Avatar = this;

			// Both observables are created here, before any state exists, so the notifying methods
			// can rely on them being non-null.
			m_ChangeOwnerObservable = new ActorChangeOwnerObservable();
			m_AvatarActionObservable = new AvatarFinishedActionObservable();
			
			// One state instance per id lives for the whole life of the director. Commands write
			// parameters onto these instances, and the Restore* methods read them back, so the
			// values stay until the next command overwrites them.
			m_InternalStates[(int)AvatarDirector.EStatesId.Move]				= new States.AvatarDirectorMove() as ActorControllerState;
			m_InternalStates[(int)AvatarDirector.EStatesId.Idle]				= new States.AvatarDirectorIdle() as ActorControllerState;
			m_InternalStates[(int)AvatarDirector.EStatesId.PrepareShoot]		= new States.AvatarDirectorPrepareShoot() as ActorControllerState;
			m_InternalStates[(int)AvatarDirector.EStatesId.Shoot]				= new States.AvatarDirectorShoot() as ActorControllerState;
			m_InternalStates[(int)AvatarDirector.EStatesId.FinishShoot]			= new States.AvatarDirectorFinishShoot() as ActorControllerState;
			m_InternalStates[(int)AvatarDirector.EStatesId.PreparePass]			= new States.AvatarDirectorPreparePass() as ActorControllerState;
			m_InternalStates[(int)AvatarDirector.EStatesId.Pass]				= new States.AvatarDirectorPass() as ActorControllerState;
			m_InternalStates[(int)AvatarDirector.EStatesId.FinishPass]			= new States.AvatarDirectorFinishPass() as ActorControllerState;
			m_InternalStates[(int)AvatarDirector.EStatesId.Tackle]				= new States.AvatarDirectorTackle() as ActorControllerState;
			m_InternalStates[(int)AvatarDirector.EStatesId.Dribble]				= new States.AvatarDirectorDribble() as ActorControllerState;
			m_InternalStates[(int)AvatarDirector.EStatesId.FallOnContact]		= new States.AvatarDirectorFallOnContact() as ActorControllerState;
			m_InternalStates[(int)AvatarDirector.EStatesId.PrepareSpecialSkill]	= new States.AvatarDirectorPrepareSpecialSkill() as ActorControllerState;
			m_InternalStates[(int)AvatarDirector.EStatesId.SpecialSkill]		= new States.AvatarDirectorSpecialSkill() as ActorControllerState;
			m_InternalStates[(int)AvatarDirector.EStatesId.FinishSpecialSkill]	= new States.AvatarDirectorFinishSpecialSkill() as ActorControllerState;
			m_InternalStates[(int)AvatarDirector.EStatesId.ControlBall]			= new States.AvatarDirectorControlBall() as ActorControllerState;
			m_InternalStates[(int)AvatarDirector.EStatesId.PlayAnimation]		= new States.AvatarDirectorPlayAnimation() as ActorControllerState;
			m_InternalStates[(int)AvatarDirector.EStatesId.Vanish]				= new States.AvatarDirectorVanish() as ActorControllerState;
			m_InternalStates[(int)AvatarDirector.EStatesId.Stun]				= new States.AvatarDirectorStun() as ActorControllerState;
			m_InternalStates[(int)AvatarDirector.EStatesId.Curtsy]				= new States.AvatarDirectorCurtsy() as ActorControllerState;

			// Each constructed director registers AvatarHitByBall for the collision event;
			// Shutdown removes the same registration.
			m_NotifierManager = JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance;
			m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(this.AvatarHitByBall), MelvoNia.Constants.Event.EEvent.BallAvatarCollision);
		}
		
		/// <summary>
		/// Reports that an actor was attached to this director, with this director as its new
		/// parent. A director that observes this observable runs ProceedOwnerChange and removes
		/// that same actor from itself.
		/// </summary>
		protected override void ActorAddedToDirector(IActorBase actor)
		{
			ActorChangeOwnerEvent evt = m_ChangeOwnerObservable.Event;

			evt.TargetActor			= actor;
			evt.NewParentDirector	= this;
			evt.Value				= ActorChangeOwnerEvent.EValue.AddedToController;

			m_ChangeOwnerObservable.NotifyObserversOnEvent();
		}

		/// <summary>
		/// Reports a detach with a null parent director, which ProceedOwnerChange ignores because
		/// it acts on AddedToController only.
		/// </summary>
		protected override void ActorRemovedFromDirector(IActorBase actor)
		{
			ActorChangeOwnerEvent evt = m_ChangeOwnerObservable.Event;

			evt.TargetActor			= actor;
			evt.NewParentDirector	= null;
			evt.Value				= ActorChangeOwnerEvent.EValue.RemovedFromController;

			m_ChangeOwnerObservable.NotifyObserversOnEvent();
		}

		/// <summary>
		/// Replays a queued state. Each case calls a Restore* method, and nearly all of them re-run
		/// the public command with the parameters stored on the state object, so the vanished,
		/// stunned and special-skill guards are checked again at that moment.
		/// </summary>
		override public void CheckNextState(ActorControllerState state)
		{
			// The state is dereferenced just below, so a null state is caught by this assertion
			// first.
			JalbeVio.Scene.CheckAssertion(state, "FoosballAvatar: Try to go to NULL state.");

			switch((AvatarDirector.EStatesId)state.StateIdentifier)
			{
				// Example: a queued Idle reaches RestoreIdle, then Idle(), which still refuses
				// while the avatar is stunned and not falling.
				case AvatarDirector.EStatesId.Idle:
					RestoreIdle();
				break;

				case AvatarDirector.EStatesId.Move:
					RestoreMove();
				break;

				case AvatarDirector.EStatesId.PrepareShoot:
					RestorePrepareShoot();
				break;

				case AvatarDirector.EStatesId.Shoot:
					RestoreShoot();
				break;

				case AvatarDirector.EStatesId.FinishShoot:
					RestoreFinishShoot();
				break;

				case AvatarDirector.EStatesId.PreparePass:
					RestorePreparePass();
				break;

				case AvatarDirector.EStatesId.Pass:
					RestorePass();
				break;

				case AvatarDirector.EStatesId.FinishPass:
					RestoreFinishPass();
				break;

				case AvatarDirector.EStatesId.Tackle:
					RestoreTackle();
				break;

				case AvatarDirector.EStatesId.Dribble:
					RestoreDribble();
				break;

				case AvatarDirector.EStatesId.FallOnContact:
					RestoreFallOnContact();
				break;

				case AvatarDirector.EStatesId.PrepareSpecialSkill:
					RestorePrepareSpecialSkill();
				break;

				case AvatarDirector.EStatesId.SpecialSkill:
					RestoreSpecialSkill();
				break;

				case AvatarDirector.EStatesId.FinishSpecialSkill:
					RestoreFinishSpecialSkill();
				break;

				case AvatarDirector.EStatesId.ControlBall:
					RestoreControlBall();
				break;

				case AvatarDirector.EStatesId.Vanish:
					RestoreVanish();
				break;

				case AvatarDirector.EStatesId.Stun:
					RestoreStun();
				break;

				// PlayAnimation and Curtsy have no case, so a queued state with either id is only
				// logged here.
				default:
					JalbeVio.Logger.Log("FoosballAvatar", "State not handled : " + state.TypeNameClean);
				break;
			}

			// next state must be sent and we are following same state
			// visual state would be in stutter mode
			if(IsCurrentState(m_InternalFSM.NextState))
			{
				// The Restore* call asks for the state through SetCurrentState, which does nothing
				// when that state is already current. The queued entry is cleared here so the same
				// state is not replayed again.
				SetNextState(null);
			}
		}

		/// <summary>
		/// Removes only the collision delegate registered in the constructor; the two observables
		/// and their observers are left as they are.
		/// </summary>
		override public void Shutdown()
		{
			JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance.UnregisterDelegate(new NotifierManager.EventReceiver(this.AvatarHitByBall), MelvoNia.Constants.Event.EEvent.BallAvatarCollision);
		}

		/// <summary>
		/// After the base reset and the cancel, Idle is written straight into CurrentState instead
		/// of going through ChangeState. Neither the actor's readiness check nor CanChangeNextState
		/// is consulted.
		/// </summary>
		override public void Reset()
		{
			base.Reset();
			
			CancelAllActions();
			
			m_InternalFSM.CurrentState = m_InternalStates[(int)EStatesId.Idle];
		}
		
		// - IAvatarPrivate implementation -
		// ------------------------

		public void CancelAllActions()
		{
			// The queued next state is cleared first, so a cancel also drops any pending replay
			// before the actor and each attached actor cancel their own actions.
			SetNextState(null);

			Actor.CancelAllActions();
			
			// Every attached actor is driven through IAvatarPrivate; the same loop pattern below
			// broadcasts each command to them after the main actor.
			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.CancelAllActions();
			}
		}

		// Idle

		public void Idle()
		{
			// Being vanished or stunned blocks Idle only while not falling. Example: stunned and
			// not falling returns early; stunned and falling goes on to request Idle.
			if(!IsFalling() && (IsVanished() || IsStunned()))
			{
				return;
			}
			
			// Actor.IsReadyToIdle is handed to the FSM as the condition for the change, alongside
			// CanChangeNextState.
			SetCurrentState(EStatesId.Idle, Actor.IsReadyToIdle);
		}

		/// <summary>
		/// Puts the actor into idle first, then each attached actor.
		/// </summary>
		public void EnterInIdle()
		{
			Actor.Idle();

			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.Idle();
			}
		}

		/// <summary>
		/// Replays Idle with no stored parameters, since the Idle state carries none.
		/// </summary>
		private void RestoreIdle()
		{
			Idle();
		}
		
		// Move

		public void Move(Vector3 direction, Game.EMoveType moveType)
		{
			// A vanished or stunned avatar ignores move input entirely, and the stored direction
			// and move type are not updated.
			if(IsVanished() || IsStunned())
			{
				return;
			}
			
			(m_InternalStates[(int)AvatarDirector.EStatesId.Move] as States.AvatarDirectorMove).MoveDirection = direction;
			(m_InternalStates[(int)AvatarDirector.EStatesId.Move] as States.AvatarDirectorMove).MoveType = moveType;

			// A zero direction becomes an Idle request. The zero is still stored on the Move state
			// first, so a later RestoreMove replays it as Idle again.
			if(direction == Vector3.zero)
			{
				Idle();
				return;
			}

			// Actor.IsReadyToMove gates the change; if the avatar is already in Move,
			// SetCurrentState does nothing and only the stored direction changed.
			SetCurrentState(EStatesId.Move, Actor.IsReadyToMove);
		}
		
		/// <summary>
		/// Orientation bypasses the FSM and goes to the actor only, so it applies in any state.
		/// </summary>
		public void Orient(Vector3 direction)
		{
			Actor.Orient(direction);
		}
		
		public void Orient(Vector3 direction, float rotationSpeed)
		{
			Actor.Orient(direction, rotationSpeed);
		}

		/// <summary>
		/// Only the director's FSM is checked here, not the actor's own movement.
		/// </summary>
		public bool IsMoving()
		{
			return IsCurrentState(EStatesId.Move);
		}
		
		public bool IsTurningBack()
		{
			return Actor.IsTurningBack();
		}
		
		public bool IsInField()
		{
			return Actor.IsInField();
		}

		/// <summary>
		/// Pushes the direction and move type to the actor, then to every attached actor.
		/// </summary>
		public void UpdateMove(Vector3 direction, Game.EMoveType moveType)
		{
			Actor.Move(direction, moveType);
			
			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.Move(direction, moveType);
			}
		}

		/// <summary>
		/// Reads back the last direction and move type written by Move and runs Move again, guards
		/// included.
		/// </summary>
		private void RestoreMove()
		{
			Vector3 direction = (m_InternalStates[(int)AvatarDirector.EStatesId.Move] as States.AvatarDirectorMove).MoveDirection;
			Game.EMoveType moveType = (m_InternalStates[(int)AvatarDirector.EStatesId.Move] as States.AvatarDirectorMove).MoveType;

			Move(direction, moveType);
		}

		// - IAvatar implementation -
		// --------------------------
		
		// Caught

		public void CatchBall(IBall ball)
		{
			// The ball becomes an attached actor of this director before the actor is told it
			// caught it. FlushAdd runs right away so the addition is not left pending.
			this.AddActor(ball, true);
			FlushAdd();
			
			Actor.CatchBall(ball);
			
			// Trigger the animation
			Transform outTransform = null;
			// The out values start as null, 0 and true, and are handed by reference through the
			// actor and then each attached actor, as below.
			float outTime = 0.0f;
			bool outRotate = true;
			CatchBall(ref outTransform, ref outTime, ref outRotate);
			
			// The catch is reported as already finished (End), with this director as the avatar
			// parameter.
			m_AvatarActionObservable.Event.m_AvatarParam	= this;
			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.CatchBall;
			m_AvatarActionObservable.Event.m_Time			= AvatarActionEvent.ETime.End;
			m_AvatarActionObservable.NotifyObserversOnEvent();
		}

		/// <summary>
		/// The three values are passed by reference along the chain, so each attached actor
		/// receives whatever the actor, or the previous attached actor, left in them.
		/// </summary>
		public void CatchBall(ref Transform inTransform, ref float animationTime, ref bool canRotate)
		{
			Actor.CatchBall(ref inTransform, ref animationTime, ref canRotate);
			
			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.CatchBall(ref inTransform, ref animationTime, ref canRotate);
			}
		}
		
		/// <summary>
		/// The ball is detached first, so the broadcast below reaches only the actors still
		/// attached; then the drop is reported as End.
		/// </summary>
		public void DropBall(IBall ball)
		{
			RemoveActor(ball);
			Actor.DropBall(ball);

			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.DropBall(ball);
			}

			m_AvatarActionObservable.Event.m_AvatarParam	= this;
			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.DropBall;
			m_AvatarActionObservable.Event.m_Time			= AvatarActionEvent.ETime.End;
			m_AvatarActionObservable.NotifyObserversOnEvent();
		}

		public bool HasTheBall()
		{
			return Actor.HasTheBall();
		}

		public bool IsAbleToCatchBall()
		{
			return Actor.IsAbleToCatchBall();
		}

		// Shoot

		public void PrepareShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
		{
			// The request is ignored while vanished, stunned, or while either slide-tackle clip
			// plays on layer 0. IsPlayingAnimation is also true whenever the director is in
			// PlayAnimation, so any PlayAnimation state blocks it too.
			if( IsVanished() || IsStunned() ||
				IsPlayingAnimation("RunSlideTackle", 0) ||
				IsPlayingAnimation("RunSlideTackle_Woman", 0))
			{
				return;
			}

			// With a shoot special skill and the team's special skills enabled, the request is
			// routed to PrepareSpecialSkillShoot and the normal shoot state is not touched.
			if(HasSpecialSkill(Game.EAction.Shoot) && Team.SpecialSkillEnabled)
			{
				PrepareSpecialSkillShoot(angleBetweenDirAndGoalCenter, gaugePercent);
				return;
			}

			(m_InternalStates[(int)AvatarDirector.EStatesId.PrepareShoot] as States.AvatarDirectorPrepareShoot).AngleBetweenDirAndGoalCenter	= angleBetweenDirAndGoalCenter;
			(m_InternalStates[(int)AvatarDirector.EStatesId.PrepareShoot] as States.AvatarDirectorPrepareShoot).GaugePercent					= gaugePercent;

			// While shooting or passing, only the stored angle and gauge change. Otherwise all
			// actions are cancelled and PrepareShoot is requested. If the avatar is already in
			// PrepareShoot, the cancel still runs and SetCurrentState then leaves the state as it
			// is.
			if( !IsCurrentState(EStatesId.Shoot) && !IsCurrentState(EStatesId.FinishShoot) &&
				!IsCurrentState(EStatesId.PreparePass) && !IsCurrentState(EStatesId.Pass) && !IsCurrentState(EStatesId.FinishPass))
			{
				CancelAllActions();
			
				SetCurrentState(EStatesId.PrepareShoot, Actor.IsReadyToPrepareShoot);
			}
		}

		/// <summary>
		/// The cone corners and accuracy come from the actor through the out parameters; the
		/// director adds nothing.
		/// </summary>
		public float ComputeShootCone(out Vector3 leftPos, out Vector3 rightPos, out Vector3 topPos, out float accuracy)
		{
			return Actor.ComputeShootCone(out leftPos, out rightPos, out topPos, out accuracy);
		}

		/// <summary>
		/// After the actor and attached actors are updated, an InProgress report goes out with the
		/// gauge in FloatParam1 and the angle in FloatParam2.
		/// </summary>
		public void UpdatePrepareShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
		{
			Actor.PrepareShoot(angleBetweenDirAndGoalCenter, gaugePercent);

			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.PrepareShoot(angleBetweenDirAndGoalCenter, gaugePercent);
			}

			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.PrepareShoot;
			m_AvatarActionObservable.Event.m_Time			= AvatarActionEvent.ETime.InProgress;
			m_AvatarActionObservable.Event.m_FloatParam1	= gaugePercent;
			m_AvatarActionObservable.Event.m_AvatarCaller	= this;
			m_AvatarActionObservable.Event.m_AvatarParam	= this;
			m_AvatarActionObservable.Event.m_FloatParam2	= angleBetweenDirAndGoalCenter;
			m_AvatarActionObservable.NotifyObserversOnEvent();
		}

		/// <summary>
		/// Replays PrepareShoot with the angle and gauge last stored on its state object.
		/// </summary>
		private void RestorePrepareShoot()
		{
			float angleBetweenDirAndGoalCenter = (m_InternalStates[(int)AvatarDirector.EStatesId.PrepareShoot] as States.AvatarDirectorPrepareShoot).AngleBetweenDirAndGoalCenter;
			float gaugePercent = (m_InternalStates[(int)AvatarDirector.EStatesId.PrepareShoot] as States.AvatarDirectorPrepareShoot).GaugePercent;
			
			PrepareShoot(angleBetweenDirAndGoalCenter, gaugePercent);
		}

		/// <summary>
		/// Does not change state. It raises ImmediateShoot on the PrepareShoot state object, and
		/// does nothing when a shoot special skill is available and enabled.
		/// </summary>
		public void Shoot()
		{
			if(HasSpecialSkill(Game.EAction.Shoot) && Actor.Team.SpecialSkillEnabled)
			{
				return;
			}

			States.AvatarDirectorPrepareShoot prepareShoot = m_InternalStates[(int)AvatarDirector.EStatesId.PrepareShoot] as States.AvatarDirectorPrepareShoot;
			if(prepareShoot != null)
			{
				prepareShoot.ImmediateShoot = true;
			}
		}

		/// <summary>
		/// The actor alone answers, and fills time and direction through the ref parameters.
		/// </summary>
		public bool AskedForShoot(IAvatar shooter, Game.EShootType shootType, ref float time, ref Vector3 direction)
		{
			return Actor.AskedForShoot(shooter, shootType, ref time, ref direction);
		}

		/// <summary>
		/// The shot values pass by reference through the actor and each attached actor. The values
		/// that come out are reported as End, with direction in VectorParam1, time in FloatParam1
		/// and gauge in FloatParam2.
		/// </summary>
		public void Shooted(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref Game.EShootType shootType)
		{
			Actor.Shooted(ref shootDirection, ref gaugePercent, ref time, ref shootType);

			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.Shooted(ref shootDirection, ref gaugePercent, ref time, ref shootType);
			}

			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.Shoot;
			m_AvatarActionObservable.Event.m_Time			= AvatarActionEvent.ETime.End;
			m_AvatarActionObservable.Event.m_VectorParam1	= shootDirection;
			m_AvatarActionObservable.Event.m_AvatarCaller	= this;
			m_AvatarActionObservable.Event.m_AvatarParam	= this;
			m_AvatarActionObservable.Event.m_FloatParam1	= time;
			m_AvatarActionObservable.Event.m_FloatParam2	= gaugePercent;
			m_AvatarActionObservable.Event.m_ShootType		= shootType;
			m_AvatarActionObservable.NotifyObserversOnEvent();
		}

		/// <summary>
		/// True in any of the three shoot phases of the FSM, or when the actor reports shooting by
		/// itself.
		/// </summary>
		public bool IsShooting()
		{
			return	IsCurrentState(EStatesId.PrepareShoot) ||
					IsCurrentState(EStatesId.Shoot) ||
					IsCurrentState(EStatesId.FinishShoot) ||
					Actor.IsShooting();
		}

		/// <summary>
		/// Starts the shot on the actor and attached actors, then reports Start with no other
		/// parameters set.
		/// </summary>
		public void EnterInShoot()
		{
			Actor.Shoot();

			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.Shoot();
			}

			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.Shoot;
			m_AvatarActionObservable.Event.m_Time			= AvatarActionEvent.ETime.Start;
			m_AvatarActionObservable.Event.m_AvatarCaller	= this;
			m_AvatarActionObservable.NotifyObserversOnEvent();
		}

		/// <summary>
		/// The shot outcome is reported only if the actor still holds the ball. The values start at
		/// zero, 0, -1 and Normal, and the actor chain may overwrite them.
		/// </summary>
		public void ExitFromShoot()
		{
			Vector3 shootDirection	= Vector3.zero;;
			float gaugePercent		= 0.0f;
			float time				= -1.0f;
			Game.EShootType shootType = Game.EShootType.Normal;

			if(HasTheBall())
				Shooted(ref shootDirection, ref gaugePercent, ref time, ref shootType);
		}

		/// <summary>
		/// No readiness condition is used when replaying Shoot or FinishShoot; only
		/// CanChangeNextState applies.
		/// </summary>
		private void RestoreShoot()
		{
			SetCurrentState(EStatesId.Shoot, null);
		}

		private void RestoreFinishShoot()
		{
			SetCurrentState(EStatesId.FinishShoot, null);
		}

		// Pass
		
		public void PreparePass(IAvatar passDestination, float gaugePercent, bool center)
		{
			// Vanished or stunned avatars ignore pass requests.
			if(IsVanished() || IsStunned())
			{
				return;
			}

			// The special-skill path needs a non-null destination. A pass with no destination,
			// which IsClearing treats as a clearance, always takes the normal path.
			if(HasSpecialSkill(Game.EAction.Pass) && Actor.Team.SpecialSkillEnabled && passDestination != null)
			{
				PrepareSpecialSkillPass(passDestination, gaugePercent, center);
				return;
			}
			
			(m_InternalStates[(int)EStatesId.PreparePass] as States.AvatarDirectorPreparePass).PassDestination		= passDestination;
			(m_InternalStates[(int)EStatesId.PreparePass] as States.AvatarDirectorPreparePass).GaugePercent			= gaugePercent;
			(m_InternalStates[(int)EStatesId.PreparePass] as States.AvatarDirectorPreparePass).Center				= center;
			
			// Like PrepareShoot: while already passing or shooting, only the stored destination,
			// gauge and center flag change; otherwise all actions are cancelled and PreparePass is
			// requested.
			if( !IsCurrentState(EStatesId.Pass) && !IsCurrentState(EStatesId.FinishPass) &&
				!IsCurrentState(EStatesId.PrepareShoot) && !IsCurrentState(EStatesId.Shoot) && !IsCurrentState(EStatesId.FinishShoot))
			{
				CancelAllActions();
			
				SetCurrentState(EStatesId.PreparePass, Actor.IsReadyToPreparePass);
			}
		}
		
		/// <summary>
		/// Reports InProgress with the destination as AvatarParam and the pass type set to Center
		/// when center is true, otherwise Normal.
		/// </summary>
		public void UpdatePreparePass(IAvatar passDestination, float gaugePercent, bool center)
		{
			Actor.PreparePass(passDestination, gaugePercent, center);

			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.PreparePass(passDestination, gaugePercent, center);
			}
			
			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.PreparePass;
			m_AvatarActionObservable.Event.m_Time			= AvatarActionEvent.ETime.InProgress;
			m_AvatarActionObservable.Event.m_FloatParam1	= gaugePercent;
			m_AvatarActionObservable.Event.m_AvatarCaller	= this;
			m_AvatarActionObservable.Event.m_AvatarParam	= passDestination;
			m_AvatarActionObservable.Event.m_BoolParam		= center;
			m_AvatarActionObservable.Event.m_PassType		= center ? Game.EPassType.Center : Game.EPassType.Normal;
			m_AvatarActionObservable.NotifyObserversOnEvent();
		}
		
		/// <summary>
		/// Replays PreparePass with the destination, gauge and center flag stored on its state
		/// object.
		/// </summary>
		private void RestorePreparePass()
		{
			IAvatar passDestination = (m_InternalStates[(int)EStatesId.PreparePass] as States.AvatarDirectorPreparePass).PassDestination;
			float gaugePercent		= (m_InternalStates[(int)EStatesId.PreparePass] as States.AvatarDirectorPreparePass).GaugePercent;
			bool center				= (m_InternalStates[(int)EStatesId.PreparePass] as States.AvatarDirectorPreparePass).Center;

			PreparePass(passDestination, gaugePercent, center);
		}
		
		/// <summary>
		/// Does not change state; it raises ImmediatePass on the PreparePass state object.
		/// </summary>
		public void Pass()
		{
			States.AvatarDirectorPreparePass preparePass = m_InternalStates[(int)AvatarDirector.EStatesId.PreparePass] as States.AvatarDirectorPreparePass;
			if(preparePass != null)
			{
				preparePass.ImmediatePass = true;
			}
		}
		
		/// <summary>
		/// The actor fills time, positions and pass type through the ref parameters.
		/// </summary>
		public void AskedForPass(IAvatar passSender, float gaugePercent, ref float time, ref Vector3 position, ref Vector3 ballPosition, ref Game.EPassType passType)
		{
			Actor.AskedForPass(passSender, gaugePercent, ref time, ref position, ref ballPosition, ref passType);
		}
		
		/// <summary>
		/// The pass values pass by reference through the actor and each attached actor before they
		/// are reported.
		/// </summary>
		public void Passed(ref IAvatar passDestination, ref Vector3 ballDestination, ref Vector3 receiverPosition, ref float time, ref float gaugePercent, ref Game.EPassType passType)
		{
			Actor.Passed(ref passDestination, ref ballDestination, ref receiverPosition, ref time, ref gaugePercent, ref passType);

			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.Passed(ref passDestination, ref ballDestination, ref receiverPosition, ref time, ref gaugePercent, ref passType);
			}
			
			// The reported receiver falls back to this director when the chain left no destination
			// or one on the other team. Example: a ball passed to an opponent is reported with
			// this avatar as AvatarParam.
			if(passDestination == null || passDestination.Team != Team)
			{
				passDestination = this;
			}
			
			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.Pass;
			m_AvatarActionObservable.Event.m_Time			= AvatarActionEvent.ETime.End;
			m_AvatarActionObservable.Event.m_AvatarCaller	= this;
			m_AvatarActionObservable.Event.m_AvatarParam	= passDestination;
			m_AvatarActionObservable.Event.m_VectorParam1	= ballDestination;
			m_AvatarActionObservable.Event.m_VectorParam2	= receiverPosition;
			m_AvatarActionObservable.Event.m_FloatParam1	= time;
			m_AvatarActionObservable.Event.m_FloatParam2	= gaugePercent;
			m_AvatarActionObservable.Event.m_PassType		= passType;
			m_AvatarActionObservable.NotifyObserversOnEvent();
		}
		
		/// <summary>
		/// Pass, centre and clearance are told apart by the parameters stored on PreparePass:
		/// destination set and no center means pass. Those values persist after the action ends, so
		/// even the actor's own IsPassing counts only while they still match. Example: after a
		/// clearance the destination stays null, and this stays false until the next PreparePass.
		/// </summary>
		public bool IsPassing()
		{
			IAvatar passDestination = (m_InternalStates[(int)AvatarDirector.EStatesId.PreparePass] as States.AvatarDirectorPreparePass).PassDestination;
			bool center				= (m_InternalStates[(int)AvatarDirector.EStatesId.PreparePass] as States.AvatarDirectorPreparePass).Center;

			return passDestination != null && !center &&
			(
				IsCurrentState(EStatesId.PreparePass) ||
				IsCurrentState(EStatesId.Pass) ||
				IsCurrentState(EStatesId.FinishPass) ||
				Actor.IsPassing()
			);
		}
		
		/// <summary>
		/// Destination set and center true means a centre, under the same FSM-or-actor check as
		/// IsPassing.
		/// </summary>
		public bool IsCentering()
		{
			IAvatar passDestination	= (m_InternalStates[(int)AvatarDirector.EStatesId.PreparePass] as States.AvatarDirectorPreparePass).PassDestination;
			bool center				= (m_InternalStates[(int)AvatarDirector.EStatesId.PreparePass] as States.AvatarDirectorPreparePass).Center;
			
			return passDestination != null && center &&
			(
				IsCurrentState(EStatesId.PreparePass) ||
				IsCurrentState(EStatesId.Pass) ||
				IsCurrentState(EStatesId.FinishPass) ||
				Actor.IsCentering()
			);
		}
		
		/// <summary>
		/// A null stored destination means a clearance, whatever the center flag holds.
		/// </summary>
		public bool IsClearing()
		{
			IAvatar passDestination	= (m_InternalStates[(int)AvatarDirector.EStatesId.PreparePass] as States.AvatarDirectorPreparePass).PassDestination;
			
			return passDestination == null &&
			(
				IsCurrentState(EStatesId.PreparePass) ||
				IsCurrentState(EStatesId.Pass) ||
				IsCurrentState(EStatesId.FinishPass) ||
				Actor.IsClearing()
			);
		}
		
		/// <summary>
		/// Starts the pass on the actor and attached actors, then reports Start.
		/// </summary>
		public void EnterInPass()
		{
			Actor.Pass();

			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.Pass();
			}

			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.Pass;
			m_AvatarActionObservable.Event.m_Time			= AvatarActionEvent.ETime.Start;
			m_AvatarActionObservable.Event.m_AvatarCaller	= this;
			m_AvatarActionObservable.NotifyObserversOnEvent();
		}
		
		/// <summary>
		/// As with shots, the pass outcome is reported only while the actor still has the ball; all
		/// values start empty and the chain may fill them.
		/// </summary>
		public void ExitFromPass()
		{
			IAvatar passDestination		= null;
			Vector3 ballDestination		= Vector3.zero;
			Vector3 receiverPosition	= Vector3.zero;
			float gaugePercent			= 0.0f;
			float time					= 0.0f;
			Game.EPassType passType		= Game.EPassType.Normal;

			if(HasTheBall())
				Passed(ref passDestination, ref ballDestination, ref receiverPosition, ref time, ref gaugePercent, ref passType);
		}

		/// <summary>
		/// Pass and FinishPass are replayed with no readiness condition.
		/// </summary>
		private void RestorePass()
		{
			SetCurrentState(EStatesId.Pass, null);
		}
		
		private void RestoreFinishPass()
		{
			SetCurrentState(EStatesId.FinishPass, null);
		}

		/// <summary>
		/// ControlMissed is set on the ControlBall state object. Idle is requested, then Reset
		/// cancels everything and writes Idle straight into CurrentState, so the avatar ends in
		/// Idle even if the conditional request was refused. The miss is reported last.
		/// </summary>
		public void MissControlPass()
		{
			Actor.MissControlPass();

			(m_InternalStates[(int)AvatarDirector.EStatesId.ControlBall] as States.AvatarDirectorControlBall).ControlMissed = true;

			SetCurrentState(EStatesId.Idle, null);
			Reset();
			
			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.MissControlPass;
			m_AvatarActionObservable.Event.m_AvatarCaller	= this;
			m_AvatarActionObservable.NotifyObserversOnEvent();
		}

		// Tackle
		
		public void Tackle(Vector3 direction)
		{
			// Vanished or stunned avatars ignore tackle requests.
			if(IsVanished() || IsStunned())
			{
				return;
			}

			// With a tackle special skill and the team's special skills enabled, the call goes to
			// PrepareSpecialSkillTackle instead of the normal tackle.
			if(HasSpecialSkill(Game.EAction.Tackle) && Actor.Team.SpecialSkillEnabled)
			{
				PrepareSpecialSkillTackle(direction);
				return;
			}
			
			(m_InternalStates[(int)EStatesId.Tackle] as States.AvatarDirectorTackle).TackleDirection = direction;

			// The direction is stored first, so RestoreTackle can replay it; Actor.IsReadyToTackle
			// gates the change.
			SetCurrentState(EStatesId.Tackle, Actor.IsReadyToTackle);
		}

		/// <summary>
		/// True while the FSM is in Tackle or while the actor reports tackling.
		/// </summary>
		public bool IsTackling()
		{
			return IsCurrentState(EStatesId.Tackle) || Actor.IsTackling();
		}

		public bool IsTackleDangerous()
		{
			return Actor.IsTackleDangerous();
		}

		public Vector3 GetTacklePositionOffest()
		{
			return Actor.GetTacklePositionOffest();
		}

		/// <summary>
		/// Starts the tackle on the actor and attached actors in the given direction, then reports
		/// Start.
		/// </summary>
		public void EnterInTackle(Vector3 direction)
		{
			m_Actor.Tackle(direction);

			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.Tackle(direction);
			}

			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.Tackle;
			m_AvatarActionObservable.Event.m_Time			= AvatarActionEvent.ETime.Start;
			m_AvatarActionObservable.Event.m_AvatarCaller	= this;
			m_AvatarActionObservable.NotifyObserversOnEvent();
		}
		
		/// <summary>
		/// Reports the tackle End only; nothing is forwarded to the actor.
		/// </summary>
		public void ExitFromTackle()
		{
			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.Tackle;
			m_AvatarActionObservable.Event.m_Time			= AvatarActionEvent.ETime.End;
			m_AvatarActionObservable.Event.m_AvatarCaller	= this;
			m_AvatarActionObservable.NotifyObserversOnEvent();
		}
		
		/// <summary>
		/// Replays Tackle with the stored direction.
		/// </summary>
		private void RestoreTackle()
		{
			Vector3 direction = (m_InternalStates[(int)AvatarDirector.EStatesId.Tackle] as States.AvatarDirectorTackle).TackleDirection;

			Tackle(direction);
		}

		// Dribble

		public void Dribble(Vector3 direction)
		{
			// Vanished or stunned avatars ignore dribble requests.
			if(IsVanished() || IsStunned())
			{
				return;
			}

			// A dribble special skill, when enabled, goes to PrepareSpecialSkillDribble instead.
			if(HasSpecialSkill(Game.EAction.Dribble) && Actor.Team.SpecialSkillEnabled)
			{
				PrepareSpecialSkillDribble(direction);
				return;
			}
			
			(m_InternalStates[(int)EStatesId.Dribble] as States.AvatarDirectorDribble).Direction = direction;
			
			// Actor.IsReadyToDribble gates the change. While already in Dribble, only the stored
			// direction changes.
			SetCurrentState(EStatesId.Dribble, Actor.IsReadyToDribble);
		}

		public bool IsDribbling()
		{
			return IsCurrentState(EStatesId.Dribble) || Actor.IsDribbling();
		}

		public bool IsDribbleInvincible()
		{
			return Actor.IsDribbleInvincible();
		}
		
		public Game.ETeam GetDribble()
		{
			return Actor.GetDribble();
		}

		/// <summary>
		/// Starts the dribble on the actor and attached actors, then reports Start.
		/// </summary>
		public void EnterInDribble(Vector3 direction)
		{
			m_Actor.Dribble(direction);

			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.Dribble(direction);
			}

			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.Dribble;
			m_AvatarActionObservable.Event.m_Time			= AvatarActionEvent.ETime.Start;
			m_AvatarActionObservable.Event.m_AvatarCaller	= this;
			m_AvatarActionObservable.NotifyObserversOnEvent();
		}

		/// <summary>
		/// Keeps steering the actor and attached actors each update. An Event-time report goes out
		/// only when the actor, which is handed the observable, reports a dribble event.
		/// </summary>
		public void UpdateDribble(Vector3 direction)
		{
			m_Actor.Dribble(direction);
			
			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.Dribble(direction);
			}

			if(Actor.IsDribbleEvent(m_AvatarActionObservable))
			{
				m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.Dribble;
				m_AvatarActionObservable.Event.m_Time			= AvatarActionEvent.ETime.Event;
				m_AvatarActionObservable.Event.m_AvatarCaller	= this;
				m_AvatarActionObservable.NotifyObserversOnEvent();
			}
		}

		/// <summary>
		/// Reports the dribble End without forwarding anything to the actor.
		/// </summary>
		public void ExitFromDribble()
		{
			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.Dribble;
			m_AvatarActionObservable.Event.m_Time			= AvatarActionEvent.ETime.End;
			m_AvatarActionObservable.Event.m_AvatarCaller	= this;
			m_AvatarActionObservable.NotifyObserversOnEvent();
		}

		/// <summary>
		/// Replays Dribble with the direction last stored by Dribble.
		/// </summary>
		private void RestoreDribble()
		{
			Vector3 direction = (m_InternalStates[(int)AvatarDirector.EStatesId.Dribble] as States.AvatarDirectorDribble).Direction;

			Dribble(direction);
		}
		
		// FallOnContact

		public void FallOnContact(Vector3 direction)
		{
			// Vanished or stunned avatars cannot be knocked down.
			if(IsVanished() || IsStunned())
			{
				return;
			}

			(m_InternalStates[(int)AvatarDirector.EStatesId.FallOnContact] as States.AvatarDirectorFallOnContact).Direction = direction;

			// No readiness condition: a fall is requested whatever the actor is doing, subject
			// only to CanChangeNextState.
			SetCurrentState(EStatesId.FallOnContact, null);
		}

		/// <summary>
		/// Without a direction, the fall uses the director's Forward as its direction.
		/// </summary>
		public void FallOnContact()
		{
			if(IsVanished() || IsStunned())
			{
				return;
			}

			(m_InternalStates[(int)AvatarDirector.EStatesId.FallOnContact] as States.AvatarDirectorFallOnContact).Direction = Forward;
			
			SetCurrentState(EStatesId.FallOnContact, null);
		}

		/// <summary>
		/// True while in FallOnContact or when the actor reports falling; Idle uses this to let a
		/// fall override vanish and stun.
		/// </summary>
		public bool IsFalling()
		{
			return IsCurrentState(EStatesId.FallOnContact) || Actor.IsFalling();
		}

		public bool IsProjectable()
		{
			return Actor.IsProjectable();
		}
		
		/// <summary>
		/// The actor falls before the cancel. Attached actors are cancelled by CancelAllActions and
		/// then told to fall, so both steps reach them in that order.
		/// </summary>
		public void EnterInFallOnContact(Vector3 direction)
		{
			Actor.FallOnContact(direction);
			
			CancelAllActions();

			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.FallOnContact(direction);
			}
		}

		/// <summary>
		/// Reports the fall End with this director as the avatar parameter.
		/// </summary>
		public void ExitFromFallOnContact()
		{
			m_AvatarActionObservable.Event.m_AvatarParam	= this;
			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.FallOnContact;
			m_AvatarActionObservable.Event.m_Time			= AvatarActionEvent.ETime.End;
			m_AvatarActionObservable.NotifyObserversOnEvent();
		}

		/// <summary>
		/// Replays the fall with its stored direction through the guarded overload.
		/// </summary>
		private void RestoreFallOnContact()
		{
			Vector3 direction = (m_InternalStates[(int)AvatarDirector.EStatesId.FallOnContact] as States.AvatarDirectorFallOnContact).Direction;

			FallOnContact(direction);
		}

		// ControlBall

		public bool IsControllingBall()
		{
			// Only the FSM is checked here; the actor's own ball-control state is read by
			// IsBallControlled.
			return m_InternalFSM.CurrentState == m_InternalStates[(int)EStatesId.ControlBall];
		}

		public bool IsBallControlled()
		{
			return Actor.IsBallControlled();
		}

		/// <summary>
		/// The nextAction passed in is overwritten below, so callers, including RestoreControlBall,
		/// cannot choose it. It is derived from whatever state is queued at this moment.
		/// </summary>
		public void ControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, Game.EAction nextAction)
		{
			if(IsVanished() || IsStunned())
			{
				return;
			}

			(m_InternalStates[(int)EStatesId.ControlBall] as States.AvatarDirectorControlBall).BallPosition			= ballPosition;
			(m_InternalStates[(int)EStatesId.ControlBall] as States.AvatarDirectorControlBall).BallFinalPosition	= ballFinalPosition;
			(m_InternalStates[(int)EStatesId.ControlBall] as States.AvatarDirectorControlBall).ArrivalTime			= arrivalTime;
			(m_InternalStates[(int)EStatesId.ControlBall] as States.AvatarDirectorControlBall).FromPass				= fromPass;

			// A null NextState maps to -1 (None). Example: a queued PrepareShoot gives Shoot, a
			// queued PreparePass gives Pass, and anything else gives None.
			switch((EStatesId)(m_InternalFSM.NextState!=null ? m_InternalFSM.NextState.StateIdentifier : -1))
			{
				case EStatesId.PrepareShoot:
					nextAction = Game.EAction.Shoot;
				break;
				
				case EStatesId.PreparePass:
					nextAction = Game.EAction.Pass;
				break;
				
				default:
					nextAction = Game.EAction.None;
				break;
			}
			
			(m_InternalStates[(int)EStatesId.ControlBall] as States.AvatarDirectorControlBall).NextAction			= nextAction;
			
			// No readiness condition is used for ball control.
			SetCurrentState(EStatesId.ControlBall, null);
		}

		/// <summary>
		/// Entering and updating both hand the same five values to Actor.ControlBall; attached
		/// actors are not told.
		/// </summary>
		public void EnterInControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, Game.EAction nextAction)
		{
			Actor.ControlBall(ballPosition, ballFinalPosition, arrivalTime, fromPass, nextAction);
		}

		public void UpdateControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, Game.EAction nextAction)
		{
			Actor.ControlBall(ballPosition, ballFinalPosition, arrivalTime, fromPass, nextAction);
		}

		/// <summary>
		/// Reports the control End without forwarding to the actor.
		/// </summary>
		public void ExitFromControlBall()
		{
			m_AvatarActionObservable.Event.m_Action					= AvatarActionEvent.EValue.ControlBall;
			m_AvatarActionObservable.Event.m_Time					= AvatarActionEvent.ETime.End;
			m_AvatarActionObservable.Event.m_AvatarCaller			= this;
			m_AvatarActionObservable.NotifyObserversOnEvent();
		}

		/// <summary>
		/// Reads back all five stored values, though ControlBall recomputes nextAction from the
		/// queued state.
		/// </summary>
		private void RestoreControlBall()
		{
			Vector3 ballPosition		= (m_InternalStates[(int)EStatesId.ControlBall] as States.AvatarDirectorControlBall).BallPosition;
			Vector3 ballFinalPosition	= (m_InternalStates[(int)EStatesId.ControlBall] as States.AvatarDirectorControlBall).BallFinalPosition;
			float arrivalTime			= (m_InternalStates[(int)EStatesId.ControlBall] as States.AvatarDirectorControlBall).ArrivalTime;
			Game.EAction nextAction		= (m_InternalStates[(int)EStatesId.ControlBall] as States.AvatarDirectorControlBall).NextAction;
			bool fromPass				= (m_InternalStates[(int)EStatesId.ControlBall] as States.AvatarDirectorControlBall).FromPass;

			ControlBall(ballPosition, ballFinalPosition, arrivalTime, fromPass, nextAction);
		}
		
		// MarkTheFoul

		public void MarkTheFoul()
		{
			// && binds tighter than ||, so this reads: vanished, or stunned, or in neither Move
			// nor Idle. Marking a foul is allowed from Move or Idle only.
			if(	IsVanished() || IsStunned() 
			   || !IsCurrentState(EStatesId.Move) && !IsCurrentState(EStatesId.Idle))
			{
				return;
			}
			
			// Only the actor acts; the FSM state is not changed.
			Actor.MarkTheFoul();
		}
		
		public bool IsMarkingTheFoul()
		{
			return Actor.IsMarkingTheFoul();
		}
		
		// GoalKeeper
		
		public bool IsGoalKeeper()
		{
			// Goalkeeper queries and actions are answered by the actor alone.
			return Actor.IsGoalKeeper();
		}
		
		public bool IsDiving()
		{
			return Actor.IsDiving();
		}
		
		public bool IsBlocking()
		{
			return Actor.IsBlocking();
		}
		
		public bool HasBallInHands()
		{
			return Actor.HasBallInHands();
		}
		
		// - SPECIAL SKILLS -

		// Interface

		public bool HasSpecialSkill(Game.EAction skill)
		{
			// A goalkeeper never reports a special skill through this method. The Prepare*
			// special-skill methods call Actor.HasSpecialSkill directly, so this rule holds only
			// for callers of this method.
			if(Actor.IsGoalKeeper())
			{
				return false;
			}
			
			return Actor.HasSpecialSkill(skill);
		}

		public Game.ETeam SpecialSkillAvailable()
		{
			// Which special skill is available, and its registration and reset, are kept on the
			// actor.
			return Actor.SpecialSkillAvailable();
		}

		public void RegisterSpecialSkill(Game.ETeam specialSkill)
		{
			Actor.RegisterSpecialSkill(specialSkill);
		}

		public void ResetSpecialSkill()
		{
			Actor.ResetSpecialSkill();
		}
		
		public void ResetSpecialSkillComponent()
		{
			Actor.ResetSpecialSkillComponent();
		}

		// Prepare
		
		public void PrepareSpecialSkillShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
		{
			// No vanished or stunned check here; PrepareShoot checks both before routing to this
			// method.
			if(!Team.SpecialSkillEnabled || !Actor.HasSpecialSkill(Game.EAction.Shoot))
			{
				return;
			}
			
			(m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as States.AvatarDirectorPrepareSpecialSkill).AngleBetweenDirAndGoalCenter	= angleBetweenDirAndGoalCenter;
			(m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as States.AvatarDirectorPrepareSpecialSkill).GaugePercent					= gaugePercent;
			(m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as States.AvatarDirectorPrepareSpecialSkill).SpecialSkill 					= Game.EAction.Shoot;
			
			// Already in a special-skill, shoot or pass phase, only the stored angle, gauge and
			// skill change. PrepareSpecialSkill itself is not in the list, so calling again while
			// preparing updates the values, and SetCurrentState leaves the state unchanged.
			if( !IsCurrentState(EStatesId.SpecialSkill) && !IsCurrentState(EStatesId.FinishSpecialSkill) &&
				!IsCurrentState(EStatesId.PrepareShoot) && !IsCurrentState(EStatesId.Shoot) && !IsCurrentState(EStatesId.FinishShoot) &&
				!IsCurrentState(EStatesId.PreparePass) && !IsCurrentState(EStatesId.Pass) && !IsCurrentState(EStatesId.FinishPass))
			{
				// The parameter overload passes Game.EAction.Shoot to
				// Actor.IsReadyToPrepareSpecialSkill, so readiness can depend on the skill.
				SetCurrentState(EStatesId.PrepareSpecialSkill, Actor.IsReadyToPrepareSpecialSkill, Game.EAction.Shoot);
			}
		}

		/// <summary>
		/// The center argument is not stored; RestorePrepareSpecialSkill and
		/// UpdatePrepareSpecialSkillPass both pass false.
		/// </summary>
		public void PrepareSpecialSkillPass(IAvatar passDestination, float gaugePercent, bool center)
		{
			if(IsVanished() || IsStunned())
			{
				return;
			}

			if(!Team.SpecialSkillEnabled || !Actor.HasSpecialSkill(Game.EAction.Pass))
			{
				return;
			}

			(m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as States.AvatarDirectorPrepareSpecialSkill).PassDestination		= passDestination;
			(m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as States.AvatarDirectorPrepareSpecialSkill).GaugePercent			= gaugePercent;
			(m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as States.AvatarDirectorPrepareSpecialSkill).SpecialSkill			= Game.EAction.Pass;
			
			// Same blocking list as the shoot variant; the change request carries
			// Game.EAction.Pass as its condition parameter.
			if( !IsCurrentState(EStatesId.SpecialSkill) && !IsCurrentState(EStatesId.FinishSpecialSkill) &&
			   !IsCurrentState(EStatesId.PrepareShoot) && !IsCurrentState(EStatesId.Shoot) && !IsCurrentState(EStatesId.FinishShoot) &&
			   !IsCurrentState(EStatesId.PreparePass) && !IsCurrentState(EStatesId.Pass) && !IsCurrentState(EStatesId.FinishPass))
			{
				SetCurrentState(EStatesId.PrepareSpecialSkill, Actor.IsReadyToPrepareSpecialSkill, Game.EAction.Pass);
			}
		}
		
		public void PrepareSpecialSkillTackle(Vector3 direction)
		{
			if(IsVanished() || IsStunned())
			{
				return;
			}

			if(!Team.SpecialSkillEnabled || !Actor.HasSpecialSkill(Game.EAction.Tackle))
			{
				return;
			}
		}
		
		/// <summary>
		/// Three outcomes. If not in SpecialSkill or FinishSpecialSkill and not dribbling,
		/// PrepareSpecialSkill is requested. If in SpecialSkill or dribbling, only the
		/// special-skill direction is updated. If in FinishSpecialSkill and not dribbling, nothing
		/// happens beyond storing the skill and direction.
		/// </summary>
		public void PrepareSpecialSkillDribble(Vector3 direction)
		{
			if(IsVanished() || IsStunned())
			{
				return;
			}

			if(!Team.SpecialSkillEnabled || !Actor.HasSpecialSkill(Game.EAction.Dribble))
			{
				return;
			}
			
			(m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as States.AvatarDirectorPrepareSpecialSkill).SpecialSkill = Game.EAction.Dribble;
			(m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as States.AvatarDirectorPrepareSpecialSkill).Direction 	= direction;
			
			if(!IsCurrentState(EStatesId.SpecialSkill) && !IsCurrentState(EStatesId.FinishSpecialSkill) && !IsDribbling())
			{
				SetCurrentState(EStatesId.PrepareSpecialSkill, Actor.IsReadyToPrepareSpecialSkill, Game.EAction.Dribble);
			}
			else if(IsCurrentState(EStatesId.SpecialSkill) || IsDribbling())
			{
				SpecialSkill(direction);
			}
		}
		
		/// <summary>
		/// The generic action skill carries no parameters; only the skill id is stored before the
		/// request.
		/// </summary>
		public void PrepareSpecialSkillAction()
		{
			if(IsVanished() || IsStunned())
			{
				return;
			}

			if(!Team.SpecialSkillEnabled || !Actor.HasSpecialSkill(Game.EAction.Action))
			{
				return;
			}
			
			(m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as States.AvatarDirectorPrepareSpecialSkill).SpecialSkill = Game.EAction.Action;

			// Unlike shoot and pass, only the special-skill and finish states block this request.
			if(!IsCurrentState(EStatesId.SpecialSkill) && !IsCurrentState(EStatesId.FinishSpecialSkill))
			{
				SetCurrentState(EStatesId.PrepareSpecialSkill, Actor.IsReadyToPrepareSpecialSkill, Game.EAction.Action);
			}
		}
		
		/// <summary>
		/// The Update* variants forward the prepare step to the actor and each attached actor, with
		/// no FSM change and no report.
		/// </summary>
		public void UpdatePrepareSpecialSkillAction()
		{
			Actor.PrepareSpecialSkillAction();

			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.PrepareSpecialSkillAction();
			}
		}
		
		/// <summary>
		/// The pass variant always sends center as false.
		/// </summary>
		public void UpdatePrepareSpecialSkillPass(IAvatar passDestination, float gaugePercent)
		{
			Actor.PrepareSpecialSkillPass(passDestination, gaugePercent, false);

			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.PrepareSpecialSkillPass(passDestination, gaugePercent, false);
			}
		}
		
		public void UpdatePrepareSpecialSkillShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
		{
			Actor.PrepareSpecialSkillShoot(angleBetweenDirAndGoalCenter, gaugePercent);

			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.PrepareSpecialSkillShoot(angleBetweenDirAndGoalCenter, gaugePercent);
			}
		}
		
		public void UpdatePrepareSpecialSkillDribble(Vector3 direction)
		{
			Actor.PrepareSpecialSkillDribble(direction);

			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.PrepareSpecialSkillDribble(direction);
			}
		}
		
		/// <summary>
		/// Replays the preparation recorded in the SpecialSkill field. Tackle replays nothing, and
		/// any value without a case, such as the Count written by RestoreFinishSpecialSkill, falls
		/// through with no effect.
		/// </summary>
		public void RestorePrepareSpecialSkill()
		{
			Game.EAction eSpecialSkill = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as States.AvatarDirectorPrepareSpecialSkill).SpecialSkill;
			
			switch(eSpecialSkill)
			{
				case Game.EAction.Pass:
					
					IAvatar passDestination	= (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as States.AvatarDirectorPrepareSpecialSkill).PassDestination;
					float gaugePass			= (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as States.AvatarDirectorPrepareSpecialSkill).GaugePercent;
					
					PrepareSpecialSkillPass(passDestination, gaugePass, false);
					
				break;
				
				case Game.EAction.Dribble:
					
					Vector3 prepareDirection = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as States.AvatarDirectorPrepareSpecialSkill).Direction;
					
					PrepareSpecialSkillDribble(prepareDirection);
					
				break;
				
				case Game.EAction.Shoot:
					
					float angleBetweenDirAndGoalCenter	= (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as States.AvatarDirectorPrepareSpecialSkill).AngleBetweenDirAndGoalCenter;
					float gaugeShoot					= (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as States.AvatarDirectorPrepareSpecialSkill).GaugePercent;
					
					PrepareSpecialSkillShoot(angleBetweenDirAndGoalCenter, gaugeShoot);
					
				break;
				
				case Game.EAction.Tackle:
				break;
				
				case Game.EAction.Action:
					
					PrepareSpecialSkillAction();
					
				break;
				
			}
		}

		// Update
		
		public bool SpecialSkillActive()
		{
			// True during any of the three special-skill phases of the FSM; the actor is not
			// asked.
			return	IsCurrentState(EStatesId.PrepareSpecialSkill) ||
				IsCurrentState(EStatesId.SpecialSkill) ||
				IsCurrentState(EStatesId.FinishSpecialSkill);
		}
		
		/// <summary>
		/// Only stores the direction on the SpecialSkill state object. RestoreSpecialSkill reads
		/// it, and PrepareSpecialSkillDribble uses this to steer a running dribble skill.
		/// </summary>
		public void SpecialSkill(Vector3 direction)
		{
			(m_InternalStates[(int)EStatesId.SpecialSkill] as States.AvatarDirectorSpecialSkill).Direction = direction;
		}
		
		/// <summary>
		/// Each *Done method reports SpecialSkill End with its skill in SSParam, then sends
		/// Stats_SpecialSkill with the team side, the skill and the team enum.
		/// </summary>
		public void SpecialSkillActionDone()
		{
			Actor.SpecialSkillActionDone();
			
			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.SpecialSkillActionDone();
			}
			
			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.SpecialSkill;
			m_AvatarActionObservable.Event.m_SSParam		= Game.EAction.Action;
			m_AvatarActionObservable.Event.m_Time			= AvatarActionEvent.ETime.End;
			m_AvatarActionObservable.Event.m_AvatarCaller	= this;
			m_AvatarActionObservable.NotifyObserversOnEvent();
			
			m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_SpecialSkill,
			                            Team.IsLeftSide,
			                            Game.EAction.Action,
			                            (object)Team.TeamEnum);
		}
		
		/// <summary>
		/// The shot values pass by reference through the actor chain. Direction, time and gauge are
		/// reported, and the shoot type is not put on the event.
		/// </summary>
		public void SpecialSkillShootDone(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref Game.EShootType shootType)
		{
			Actor.SpecialSkillShootDone(ref shootDirection, ref gaugePercent, ref time, ref shootType);

			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.SpecialSkillShootDone(ref shootDirection, ref gaugePercent, ref time, ref shootType);
			}

			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.SpecialSkill;
			m_AvatarActionObservable.Event.m_SSParam		= Game.EAction.Shoot;
			m_AvatarActionObservable.Event.m_Time			= AvatarActionEvent.ETime.End;
			m_AvatarActionObservable.Event.m_VectorParam1	= shootDirection;
			m_AvatarActionObservable.Event.m_AvatarCaller	= this;
			m_AvatarActionObservable.Event.m_AvatarParam	= this;
			m_AvatarActionObservable.Event.m_FloatParam1	= time;
			m_AvatarActionObservable.Event.m_FloatParam2	= gaugePercent;
			m_AvatarActionObservable.NotifyObserversOnEvent();

			m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_SpecialSkill,
			                            Team.IsLeftSide,
			                            Game.EAction.Shoot,
			                            (object)Team.TeamEnum);
		}
		
		/// <summary>
		/// Destination, direction and time are reported; gauge, minSpeed and center go through the
		/// actor chain only.
		/// </summary>
		public void SpecialSkillPassDone(ref IAvatar passDestination, ref Vector3 passDirection, ref float time, ref float gaugePercent, ref float minSpeed, ref bool center)
		{
			Actor.SpecialSkillPassDone(ref passDestination, ref passDirection, ref time, ref gaugePercent, ref minSpeed, ref center);

			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.SpecialSkillPassDone(ref passDestination, ref passDirection, ref time, ref gaugePercent, ref minSpeed, ref center);
			}
			
			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.SpecialSkill;
			m_AvatarActionObservable.Event.m_SSParam		= Game.EAction.Pass;
			m_AvatarActionObservable.Event.m_Time			= AvatarActionEvent.ETime.End;
			m_AvatarActionObservable.Event.m_AvatarCaller	= this;
			m_AvatarActionObservable.Event.m_AvatarParam	= passDestination;
			m_AvatarActionObservable.Event.m_VectorParam1	= passDirection;
			m_AvatarActionObservable.Event.m_FloatParam1	= time;
			m_AvatarActionObservable.NotifyObserversOnEvent();
			
			m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_SpecialSkill,
			                            Team.IsLeftSide,
			                            Game.EAction.Pass,
			                            (object)Team.TeamEnum);
		}
		
		/// <summary>
		/// Nothing is forwarded to the actor for a finished dribble skill; only the report and the
		/// stats event are sent.
		/// </summary>
		public void SpecialSkillDribbleDone()
		{
			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.SpecialSkill;
			m_AvatarActionObservable.Event.m_SSParam		= Game.EAction.Dribble;
			m_AvatarActionObservable.Event.m_Time			= AvatarActionEvent.ETime.End;
			m_AvatarActionObservable.Event.m_AvatarCaller	= this;
			m_AvatarActionObservable.Event.m_AvatarParam	= this;
			 m_AvatarActionObservable.NotifyObserversOnEvent();

			m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_SpecialSkill,
			                            Team.IsLeftSide, 
			                            Game.EAction.Dribble,
			                            (object)Team.TeamEnum);
		}

		/// <summary>
		/// A finished tackle skill sends only the stats event, with no observer report.
		/// </summary>
		public void SpecialSkillTackleDone()
		{
			m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_SpecialSkill,
			                            Team.IsLeftSide,
			                            Game.EAction.Tackle,
			                            (object)Team.TeamEnum);
		}

		// Entry states
		
		public void EnterInSpecialSkill()
		{
			// The skill starts with a zero direction; UpdateSpecialSkill supplies the real one
			// afterwards.
			Actor.SpecialSkill(Vector3.zero);

			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.SpecialSkill(Vector3.zero);
			}

			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.SpecialSkill;
			// The running skill is read from the PrepareSpecialSkill state object, which is the
			// single record of which special skill is in progress.
			m_AvatarActionObservable.Event.m_SSParam		= (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as States.AvatarDirectorPrepareSpecialSkill).SpecialSkill;
			m_AvatarActionObservable.Event.m_Time			= AvatarActionEvent.ETime.Start;
			m_AvatarActionObservable.Event.m_AvatarCaller	= this;
			m_AvatarActionObservable.Event.m_AvatarParam	= this;
			m_AvatarActionObservable.NotifyObserversOnEvent();
		}
		
		public void ExitFromSpecialSkill()
		{
			// Dispatches to the matching *Done method. For shoot and pass, all values start at
			// zero or null, so only what the actor chain writes is reported.
			Game.EAction skill = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as States.AvatarDirectorPrepareSpecialSkill).SpecialSkill;
			
			switch(skill)
			{
				case Game.EAction.Pass:
					
					IAvatar passDestination	= null;
					Vector3 passDirection	= Vector3.zero;
					
					float gaugePercent		= 0.0f;
					float minSpeed			= 0.0f;
					float time				= 0.0f;
					bool center				= false;
					
					SpecialSkillPassDone(ref passDestination, ref passDirection, ref time, ref gaugePercent, ref minSpeed, ref center);
				
				break;
				
				case Game.EAction.Dribble:
					
					SpecialSkillDribbleDone();
				
				break;
				
				case Game.EAction.Shoot:
					
					Vector3 shootDirection	= Vector3.zero;
					float gaugeShoot		= 0.0f;
					float timeShoot			= 0.0f;
					Game.EShootType shootType = Game.EShootType.Normal;
					
					SpecialSkillShootDone(ref shootDirection, ref gaugeShoot, ref timeShoot, ref shootType);
					
				break;
				
				case Game.EAction.Tackle:
					
					SpecialSkillTackleDone();
				
				break;
				
				case Game.EAction.Action:
					
					SpecialSkillActionDone();
					
				break;
			}
		}
		
		/// <summary>
		/// Steers the actor and attached actors each update. Only a dribble skill can raise an
		/// Event-time report, and only when the actor reports a dribble event.
		/// </summary>
		public void UpdateSpecialSkill(Vector3 direction)
		{
			Actor.SpecialSkill(direction);
			
			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.SpecialSkill(direction);
			}

			Game.EAction skill = (m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as States.AvatarDirectorPrepareSpecialSkill).SpecialSkill;

			if(skill == Game.EAction.Dribble && Actor.IsDribbleEvent(m_AvatarActionObservable))
			{
				m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.SpecialSkill;
				m_AvatarActionObservable.Event.m_Time			= AvatarActionEvent.ETime.Event;
				m_AvatarActionObservable.Event.m_AvatarCaller	= this;
				m_AvatarActionObservable.NotifyObserversOnEvent();
			}
		}
		
		public void RestoreSpecialSkill()
		{
			// The stored direction is written back and SpecialSkill is requested with no readiness
			// condition.
			Vector3 direction = (m_InternalStates[(int)EStatesId.SpecialSkill] as States.AvatarDirectorSpecialSkill).Direction;
			
			SpecialSkill(direction);
			
			SetCurrentState(EStatesId.SpecialSkill, null);
		}
		
		public void RestoreFinishSpecialSkill()
		{
			// After finishing is requested, the skill id is set to Count, which matches no case in
			// RestorePrepareSpecialSkill, ExitFromSpecialSkill or UpdateSpecialSkill. Later
			// replays and exits of that skill then do nothing.
			SetCurrentState(EStatesId.FinishSpecialSkill, null);
			
			(m_InternalStates[(int)EStatesId.PrepareSpecialSkill] as States.AvatarDirectorPrepareSpecialSkill).SpecialSkill		= Game.EAction.Count;
		}

		// PlayAnimation
		
		public void PlayAnimation(EAnimatorState animState)
		{
			// Vanished or stunned avatars cannot be sent into an animation state.
			if(IsVanished() || IsStunned())
			{
				return;
			}

			(m_InternalStates[(int)EStatesId.PlayAnimation] as States.AvatarDirectorPlayAnimation).AnimationState = animState;
			
			SetCurrentState(EStatesId.PlayAnimation, null);
		}

		public bool IsPlayingAnimation(string animationClipName, int indexLayer)
		{
			// Any PlayAnimation state counts as playing, whatever clip name is asked for;
			// otherwise the actor checks the clip on the given layer.
			return	IsCurrentState(EStatesId.PlayAnimation) ||
					Actor.IsPlayingAnimation(animationClipName, indexLayer);
		}

		/// <summary>
		/// Starts the animator state on the actor, then on each attached actor.
		/// </summary>
		public void EnterInPlayAnimation(EAnimatorState animState)
		{
			m_Actor.PlayAnimation(animState);
		
			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.PlayAnimation(animState);
			}
		}
		
		// Vanish
		
		public void Vanish()
		{
			// Vanish has no guards and no readiness condition; only CanChangeNextState can refuse
			// it.
			SetCurrentState(EStatesId.Vanish, null);
		}

		public bool IsVanished()
		{
			// Most commands return early when this is true, so a vanished avatar ignores input
			// until it leaves Vanish and the actor no longer reports it.
			return IsCurrentState(EStatesId.Vanish) || Actor.IsVanished();
		}
		
		public void EnterInVanish()
		{
			// Pending actions are cancelled before the actor vanishes, then Vanish is reported.
			CancelAllActions();

			Actor.Vanish();

			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.Vanish;
			m_AvatarActionObservable.Event.m_AvatarCaller	= this;
			m_AvatarActionObservable.NotifyObserversOnEvent();
		}

		private void RestoreVanish()
		{
			Vanish();
		}

		// Stun

		public void Stun()
		{
			// Like Vanish, Stun is requested with no guard or readiness condition.
			SetCurrentState(EStatesId.Stun, null);
		}

		public bool IsStunned()
		{
			return IsCurrentState(EStatesId.Stun) || Actor.IsStunned();
		}
		
		public void EnterInStun()
		{
			// Cancels all actions, stuns the actor, then reports Stun.
			CancelAllActions();

			Actor.Stun();

			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.Stun;
			m_AvatarActionObservable.Event.m_AvatarCaller	= this;
			m_AvatarActionObservable.NotifyObserversOnEvent();
		}

		private void RestoreStun()
		{
			Stun();
		}

		// Curtsy

		public void Curtsy()
		{
			// Curtsy is requested with no guard; CheckNextState has no case for it, so a queued
			// Curtsy is not replayed.
			SetCurrentState(EStatesId.Curtsy, null);
		}

		public bool IsCurtsying()
		{
			return IsCurrentState(EStatesId.Curtsy) || Actor.IsCurtsying();
		}
		
		public void EnterInCurtsy()
		{
			// Cancels all actions before the actor curtsies.
			CancelAllActions();

			Actor.Curtsy();

			m_AvatarActionObservable.Event.m_Action			= AvatarActionEvent.EValue.Stun;
			m_AvatarActionObservable.Event.m_AvatarCaller	= this;
			m_AvatarActionObservable.NotifyObserversOnEvent();
		}
		
		private void RestoreCurtsy()
		{
			Curtsy();
		}
		
		// IAvatar

		public UnityEngine.Renderer BodyRenderer
		{
			// These properties read and write straight through to the actor; the director keeps no
			// copy of them.
			get
			{
				return Actor.BodyRenderer;
			}
		}

		public Foosball.Steering.AvatarVehicle Vehicle
		{
			get
			{
				return Actor.Vehicle;
			}
		}

		public JalbeVio.Anim.Mecanimator Animator
		{
			get
			{
				return Actor.Animator;
			}
		}

		public Transform RightFoot
		{
			get
			{
				return Actor.RightFoot;
			}
		}

		public Foosball.Ai.AiAvatar AiBrain
		{
			get
			{
				return Actor.AiBrain;
			}
			set
			{
				Actor.AiBrain = value;
			}
		}

		public Game.EPost Post
		{
			get
			{
				return Actor.Post;
			}
			set
			{
				Actor.Post = value;
			}
		}
		
		/// <summary>
		/// Reads and writes the actor's team. The special-skill checks above read
		/// SpecialSkillEnabled through it.
		/// </summary>
		public Foosball.Team.ITeam Team
		{
			get
			{
				return Actor.Team;
			}
			set
			{
				Actor.Team = value;
			}
		}
		
		public Game.EAvatar AvatarEnum
		{
			get
			{
				return Actor.AvatarEnum;
			}
			set
			{
				Actor.AvatarEnum = value;
			}
		}
		
		public bool IsLeftSide
		{
			get
			{
				return Actor.IsLeftSide;
			}
			set
			{
				Actor.IsLeftSide = value;
			}
		}

		public float CurrentSpeed
		{
			get
			{
				return Actor.CurrentSpeed;
			}
		}

		public Vector3 CatchPosition
		{
			get
			{
				return Actor.CatchPosition;
			}
		}
		
		public bool CanMarkTheFoul
		{
			get
			{
				return Actor.CanMarkTheFoul;
			}
			set
			{
				Actor.CanMarkTheFoul = value;
			}
		}
		
		public bool Visible
		{
			get
			{
				return Actor.Visible;
			}
		}
		
		public float MoveEasinessCoef
		{
			get
			{
				return Actor.MoveEasinessCoef;
			}
			set
			{
				Actor.MoveEasinessCoef = value;
			}
		}

		public float MoveMalus
		{
			get
			{
				return Actor.MoveMalus;
			}
			set
			{
				Actor.MoveMalus = value;
			}
		}
		
		public float Acceleration
		{
			get
			{
				return Actor.Acceleration;
			}
		}
		
		public AvatarStats Stats
		{
			get
			{
				return Actor.Stats;
			}
		}

		/// <summary>
		/// Gives the queued state's clean type name, or an empty string when nothing is queued.
		/// </summary>
		public string NextStateName
		{
			get
			{
				if(m_InternalFSM.NextState != null)
				{
					return m_InternalFSM.NextState.TypeNameClean;
				}
				return string.Empty;
			}
		}
		
		// Misc
		
		public void SetDefaultBehaviour<ComponentClass>(AAvatarComponentBase<ComponentClass>.Builder componentBuilder) where ComponentClass : AAvatarComponentBase<ComponentClass>
		{
			// Behaviour components and decorators are built on the actor; the director only
			// forwards the builder.
			Actor.SetDefaultBehaviour<ComponentClass>(componentBuilder);
		}
		
		public void DecorateBehaviour<DecoratorClass, BuilderSubclass>(AAvatarDecoratorBase<DecoratorClass>.Builder<BuilderSubclass> decoratorBuilder) where DecoratorClass : AAvatarDecoratorBase<DecoratorClass> where BuilderSubclass : AAvatarDecoratorBase<DecoratorClass>.Builder<BuilderSubclass>
		{
			Actor.DecorateBehaviour<DecoratorClass, BuilderSubclass>(decoratorBuilder);
		}
		
		public void DecorateBehaviour(System.Type decoratorBuilderType)
		{
			Actor.DecorateBehaviour(decoratorBuilderType);
		}
		
		/// <summary>
		/// Observers added here receive the change-owner events sent by ActorAddedToDirector and
		/// ActorRemovedFromDirector.
		/// </summary>
		public void AddChangeOwnerObserver(IObjectObserver<ActorChangeOwnerEvent> observer)
		{
			m_ChangeOwnerObservable.AddObserver(observer);
		}

		/// <summary>
		/// Observers added here receive every action report of this director.
		/// </summary>
		public void AddAvatarActionObserver(IObjectObserver<AvatarActionEvent> observer)
		{
			m_AvatarActionObservable.AddObserver(observer);
		}

		public void ActivateSkill(Game.ETeam skill, bool activate)
		{
			Actor.ActivateSkill(skill, activate);
		}
		
		public bool IsPerformingAction()
		{
			// True in the prepare and main shoot and pass states and in all three special-skill
			// states. FinishShoot and FinishPass do not count.
			bool bPerforming = false;

			bPerforming |= IsCurrentState(EStatesId.PreparePass);
			bPerforming |= IsCurrentState(EStatesId.PrepareShoot);
			bPerforming |= IsCurrentState(EStatesId.Pass);
			bPerforming |= IsCurrentState(EStatesId.Shoot);
			
			bPerforming |= IsCurrentState(EStatesId.PrepareSpecialSkill);
			bPerforming |= IsCurrentState(EStatesId.SpecialSkill);
			bPerforming |= IsCurrentState(EStatesId.FinishSpecialSkill);

			return bPerforming;
		}
		
		public void DebugAvatar(MelvoNia.Constants.Debug.EAvatarCapacity debug, bool active)
		{
			// Debug flags, selection and controller colour are set on the actor, then on each
			// attached actor.
			Actor.DebugAvatar(debug, active);
			
			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.DebugAvatar(debug, active);
			}
		}
		
		public void SelectPlayer(bool select)
		{
			Actor.SelectPlayer(select);
			
			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.SelectPlayer(select);
			}
		}
		
		public void SetControllerColor(Color controllerColor)
		{
			Actor.SetControllerColor(controllerColor);
			
			foreach(IAvatarPrivate avtPrivate in m_Actors.Values)
			{
				avtPrivate.SetControllerColor(controllerColor);
			}
		}
		
		public bool IsHuman()
		{
			return Actor.IsHuman();
		}

		public void RegisterAsBallCatcher(IBall ball)
		{
			// The ball registers this director as a catch observer; NotifyEventRegisterNeeded then
			// hooks ProceedOwnerChange for CatchBallEvent.
			ball.AddCatchBallObserver(this);
		}

		public void GiveBallSound()
		{
			Actor.GiveBallSound();
		}

		public void ResetGoal()
		{
			Actor.ResetGoal();
		}

		// - PRIVATE METHODS -

		private void SetCurrentState(EStatesId stateId, ActorControllerFSM.ChangeStateConditionDelegate conditionFunc)
		{
			// A request for the state already current is dropped. Otherwise ChangeState gets the
			// target, the readiness condition (null for none) and CanChangeNextState.
			if(!IsCurrentState(stateId))
			{
				m_InternalFSM.ChangeState(m_InternalStates[(int)stateId], conditionFunc, CanChangeNextState);
			}
		}
		
		private void SetCurrentState(ActorControllerState state, ActorControllerFSM.ChangeStateConditionDelegate conditionFunc)
		{
			if(m_InternalFSM.CurrentState != state)
			{
				m_InternalFSM.ChangeState(state, conditionFunc, CanChangeNextState);
			}
		}
		
		private void SetCurrentState(EStatesId stateId, ActorControllerFSM.ChangeStateConditionDelegateWithParam conditionFunc, object conditionParam)
		{
			// The parameter overload passes conditionParam to the condition; the special-skill
			// requests use it to pass the skill id.
			if(!IsCurrentState(stateId))
			{
				m_InternalFSM.ChangeState(m_InternalStates[(int)stateId], conditionFunc, conditionParam, CanChangeNextState);
			}
		}
		
		private void SetCurrentState(ActorControllerState state, ActorControllerFSM.ChangeStateConditionDelegateWithParam conditionFunc, object conditionParam)
		{
			if(m_InternalFSM.CurrentState != state)
			{
				m_InternalFSM.ChangeState(state, conditionFunc, conditionParam, CanChangeNextState);
			}
		}
		
		private void SetNextState(EStatesId stateId)
		{
			m_InternalFSM.NextState = m_InternalStates[(int)stateId];
		}
		
		/// <summary>
		/// CancelAllActions' SetNextState(null) binds to this overload, because null cannot convert
		/// to the EStatesId enum.
		/// </summary>
		private void SetNextState(ActorControllerState state)
		{
			m_InternalFSM.NextState = state;
		}
		
		public bool IsCurrentState(EStatesId stateId)
		{
			// Compares references with the array entry, so it is true only for the exact state
			// object registered under that id.
			return m_InternalFSM.CurrentState == m_InternalStates[(int)stateId];
		}

		public bool IsNextState(EStatesId stateId)
		{
			return m_InternalFSM.NextState == m_InternalStates[(int)stateId];
		}
		
		/// <summary>
		/// CheckNextState uses this overload to compare the queued state object with the current
		/// one.
		/// </summary>
		public bool IsCurrentState(ActorControllerState state)
		{
			return m_InternalFSM.CurrentState == state;
		}
		
		public bool IsNextState(ActorControllerState state)
		{
			return m_InternalFSM.NextState == state;
		}
		
		/// <summary>
		/// Handed to every ChangeState call and returns whether the given state may be taken. From
		/// Tackle, PrepareShoot and Shoot are refused. From Dribble, Dribble is refused. From any
		/// shoot or pass phase, Dribble, PreparePass and PrepareShoot are refused. A null state, or
		/// a null current state, skips these checks.
		/// </summary>
		private bool CanChangeNextState(ActorControllerState state)
		{
			bool bRes = true;
			
			if(state!=null && m_InternalFSM.CurrentState!=null)
			{
				switch((AvatarDirector.EStatesId)(m_InternalFSM.CurrentState as ActorControllerState).StateIdentifier)
				{
					case AvatarDirector.EStatesId.Tackle:
						bRes = bRes && CanChangeNextStateAfterTackle((EStatesId)state.StateIdentifier);
					break;
					
					case AvatarDirector.EStatesId.Dribble:
						 bRes = bRes && CanChangeNextStateAfterDribble((EStatesId)state.StateIdentifier);
					break;
					
					case AvatarDirector.EStatesId.PrepareShoot:
					case AvatarDirector.EStatesId.Shoot:
					case AvatarDirector.EStatesId.FinishShoot:
					case AvatarDirector.EStatesId.PreparePass:
					case AvatarDirector.EStatesId.Pass:
					case AvatarDirector.EStatesId.FinishPass:
						bRes = bRes && state.StateIdentifier != (int)EStatesId.Dribble;
						bRes = bRes && state.StateIdentifier != (int)EStatesId.PreparePass;
						bRes = bRes && state.StateIdentifier != (int)EStatesId.PrepareShoot;
					break;
				}
			}

			// Move and Idle are refused whatever the current state. Example: current Pass and
			// requested Idle gives false; a null state still gives true here.
			bRes = bRes && state != m_InternalStates[(int)EStatesId.Move];
			bRes = bRes && state != m_InternalStates[(int)EStatesId.Idle];
			
			return bRes;
		}
		
		/// <summary>
		/// Example: current Tackle and requested Shoot gives false; requested Pass gives true.
		/// </summary>
		private bool CanChangeNextStateAfterTackle(EStatesId stateId)
		{
			switch(stateId)
			{
				case AvatarDirector.EStatesId.PrepareShoot:
				case AvatarDirector.EStatesId.Shoot:
					return false;
				default:
					return true;
			}
		}

		/// <summary>
		/// Only a second Dribble is refused while dribbling; every other state passes this check.
		/// </summary>
		private bool CanChangeNextStateAfterDribble(EStatesId stateId)
		{
			switch(stateId)
			{
			case AvatarDirector.EStatesId.Dribble:
				return false;
			default:
				return true;
			}
		}

		/// <summary>
		/// Every registered director receives each collision. A director acts only when args holds
		/// exactly two values and the first is exactly of type Avatar and is its own actor; the
		/// second is taken as the fall direction.
		/// </summary>
		private void AvatarHitByBall(params object[] args)
		{
			if(args == null || args.Length != 2)
			{
				return;
			}

			// GetType is compared with typeof(Avatar), so an instance of a type derived from
			// Avatar does not match.
			if((args[0].GetType() == typeof(Avatar)) && (Avatar)args[0] == m_Actor)
			{
				FallOnContact((Vector3)args[1]);
			}
		}

		// - OBSERVATION -
		// ---------------
		
		// CatchBallEvent
		
		public void NotifyObserverAdded(IObjectObserver<CatchBallEvent> objectObserver, AObservableObject<CatchBallEvent> observableObject)
		{
		}

		/// <summary>
		/// Adding or removing an observer needs no work here; only registration for the event does.
		/// </summary>
		public void NotifyObserverRemoved(IObjectObserver<CatchBallEvent> objectObserver, AObservableObject<CatchBallEvent> observableObject)
		{
		}

		/// <summary>
		/// Hooks the CatchBallEvent overload of ProceedOwnerChange on the ball that needs it; the
		/// unregister below removes the same handler.
		/// </summary>
		public void NotifyEventRegisterNeeded(AObservableObject<CatchBallEvent> observableObject)
		{
			observableObject.RegisterToEvent(this, ProceedOwnerChange);
		}

		public void NotifyEventUnregisterNeeded(AObservableObject<CatchBallEvent> observableObject)
		{
			observableObject.UnregisterFromEvent(this, ProceedOwnerChange);
		}

		/// <summary>
		/// If the event names this director's raw actor as the catcher, it is replaced by the
		/// director, so later handlers of the event see the director instead.
		/// </summary>
		private void ProceedOwnerChange(AObservableObject<CatchBallEvent> owner, CatchBallEvent evt)
		{
			if(evt.Avatar == Actor)
			{
				evt.Avatar = this;
			}
		}

		// ActorChangeOwnerEvent

		public void NotifyObserverAdded(IObjectObserver<ActorChangeOwnerEvent> objectObserver, AObservableObject<ActorChangeOwnerEvent> observableObject)
		{
		}
		
		public void NotifyObserverRemoved(IObjectObserver<ActorChangeOwnerEvent> objectObserver, AObservableObject<ActorChangeOwnerEvent> observableObject)
		{
		}
		
		/// <summary>
		/// Hooks the ActorChangeOwnerEvent overload of ProceedOwnerChange on the observed director.
		/// </summary>
		public void NotifyEventRegisterNeeded(AObservableObject<ActorChangeOwnerEvent> observableObject)
		{
			observableObject.RegisterToEvent(this, ProceedOwnerChange);
		}
		
		public void NotifyEventUnregisterNeeded(AObservableObject<ActorChangeOwnerEvent> observableObject)
		{
			observableObject.UnregisterFromEvent(this, ProceedOwnerChange);
		}
		
		private void ProceedOwnerChange(AObservableObject<ActorChangeOwnerEvent> owner, ActorChangeOwnerEvent evt)
		{
			// Only an addition is acted on. An actor another director reports as added is dropped
			// here, so that only its new owner holds it.
			switch(evt.Value)
			{
				case ActorChangeOwnerEvent.EValue.AddedToController:
				{
					RemoveActor(evt.TargetActor);
				}
				break;
			}
		}
	}
}
