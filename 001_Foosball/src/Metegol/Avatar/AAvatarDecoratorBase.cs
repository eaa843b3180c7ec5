/*
 * Forwards every avatar call to a wrapped inner component, so a concrete decorator can override
 * only the members whose behaviour it changes and inherit plain forwarding for the rest.
 * Decorators can be stacked: each one holds the next component, calls pass inward through each
 * layer, and ref and out arguments carry results back out along the same chain. When no inner
 * component is set, each member does nothing or returns a fixed fallback, mostly false, zero, null
 * or an enum Count member, with a few members defaulting to true. Concrete decorators supply their
 * own type through the SubclassType parameter.
 */
using UnityEngine;
using Metegol.Ball;
using Metegol.Observation;
using Sports.Actor;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Debug;
using JalbeVio.DecoratableBehaviour;


namespace Metegol.Avatar
{
	/// <summary>
	/// SubclassType is the concrete decorator itself, constrained to the same base and interface,
	/// so the base is typed by the class deriving from it, as AvatarDecoratorDefault does with
	/// AAvatarDecoratorBase&lt;AvatarDecoratorDefault&gt;.
	/// </summary>
	public abstract class AAvatarDecoratorBase<SubclassType>: IxteFenTypedDecoratorBase<Avatar, IAvatarPrivate, SubclassType, IAvatarComponent> , IAvatarComponent
	where SubclassType : IxteFenTypedDecoratorBase<Avatar, IAvatarPrivate, SubclassType, IAvatarComponent> , IAvatarComponent
	{
		/// <summary>
		/// Hands the wrapped component to the base class; every member below reaches it through
		/// InternalComponent and checks it for null before forwarding.
		/// </summary>
		public AAvatarDecoratorBase (IxteFenTypedComponentInterface< Avatar, IAvatarPrivate, IAvatarComponent > internalComponent) : base(internalComponent)
		{
	
		}

		/// <summary>
		/// Each concrete builder is a singleton through JalbeVio.Singleton and wraps a given
		/// component in a new decorator of its own kind.
		/// </summary>
		public abstract class Builder<BuilderSubClass> : JalbeVio.Singleton<BuilderSubClass>
		where BuilderSubClass : Builder<BuilderSubClass>
		{

			
			/// <summary>
			/// The result is an IAvatarComponent, so it can itself be passed to another Build call
			/// to stack one decorator on another.
			/// </summary>
			public abstract AAvatarDecoratorBase<SubclassType> Build (IAvatarComponent component);
			
		}

		/// <summary>
		/// These callbacks and the controller-state ones below return nothing and simply do nothing
		/// when no inner component is set.
		/// </summary>
		public virtual void OnAnimatorMove()
		{
			if(InternalComponent != null )
				InternalComponent.OnAnimatorMove();
		}

		public virtual void OnRenderObject()
		{
			if(InternalComponent != null )
				InternalComponent.OnRenderObject();
		}

		public virtual void OnAnimatorIK(int layerIndex)
		{
			if(InternalComponent != null )
				InternalComponent.OnAnimatorIK(layerIndex);
		}
		
		/// <summary>
		/// The stateIdentifier goes inward unchanged; this base does not interpret it.
		/// </summary>
		public virtual void OnControllerStateEnter (int stateIdentifier)
		{
			if(InternalComponent != null )
				InternalComponent.OnControllerStateEnter(stateIdentifier);
		}
		
		public virtual void OnControllerStateExit (int stateIdentifier)
		{
			if(InternalComponent != null )
				InternalComponent.OnControllerStateExit(stateIdentifier);
		}
		
		/// <summary>
		/// Starts from false and ORs in the inner answer, so the result equals the inner
		/// component's answer, or false when there is none; an override calling base can OR in its
		/// own condition to force an exit.
		/// </summary>
		public virtual bool ControllerShouldExitState (int stateIdentifier)
		{
			bool returnBool = false;
			
			if(InternalComponent != null )
				returnBool |=InternalComponent.ControllerShouldExitState(stateIdentifier);
			
			return returnBool;
		}
		
		public virtual void OnControllerStateUpdate (int stateIdentifier)
		{
			if(InternalComponent != null )
				InternalComponent.OnControllerStateUpdate(stateIdentifier);
		}
		
		public virtual void OnControllerStateFixedUpdate (int stateIdentifier)
		{
			
			if(InternalComponent != null )
				InternalComponent.OnControllerStateFixedUpdate(stateIdentifier);
		}

		public virtual void OnControllerStateLateUpdate (int stateIdentifier)
		{

			if(InternalComponent != null )
				InternalComponent.OnControllerStateLateUpdate(stateIdentifier);
		}

		#region IAvatarComponent implementation

		/// <summary>
		/// Reset, CancelAllActions and ResetGoal only forward; an override that skips the base call
		/// stops the call from reaching any inner layer.
		/// </summary>
		public virtual void Reset ()
		{
			if(InternalComponent != null )
				InternalComponent.Reset();
		}


		public virtual void CancelAllActions ()
		{
			if(InternalComponent != null )
				InternalComponent.CancelAllActions();
		}

		public virtual void ResetGoal ()
		{
			if(InternalComponent != null )
				InternalComponent.ResetGoal();
		}


		/// <summary>
		/// Readiness queries answer false without an inner component, so an avatar with nothing
		/// wrapped never reports itself ready to idle, move or act.
		/// </summary>
		public virtual bool IsReadyToIdle ()
		{
			if(InternalComponent != null )
				return InternalComponent.IsReadyToIdle();
			else return false;
		}
		
		
		public virtual void Idle ()
		{
			if(InternalComponent != null )
				InternalComponent.Idle();
		}
		
		public virtual bool IsReadyToMove ()
		{
			if(InternalComponent != null )
				return InternalComponent.IsReadyToMove();
			else return false;
		}
		
		public virtual bool IsTurningBack ()
		{
			if(InternalComponent != null )
				return InternalComponent.IsTurningBack();
			else return false;
		}

		public virtual bool IsInField ()
		{
			if(InternalComponent != null )
				return InternalComponent.IsInField();
			else return false;
		}

		/// <summary>
		/// Move and both Orient overloads pass their vectors unchanged; direction is neither
		/// normalised nor checked here.
		/// </summary>
		public virtual void Move (Vector3 direction, EMoveType moveType)
		{
			if(InternalComponent != null )
				InternalComponent.Move(direction, moveType);
		}
		
		public virtual void Orient (Vector3 direction)
		{
			if(InternalComponent != null )
				InternalComponent.Orient(direction);
		}
		
		public virtual void Orient (Vector3 direction, float rotationSpeed)
		{
			if(InternalComponent != null )
				InternalComponent.Orient(direction, rotationSpeed);
		}
		
		/// <summary>
		/// Falls back to 0f when nothing is wrapped.
		/// </summary>
		public virtual float ComputeSpeed ()
		{
			if(InternalComponent != null )
				return InternalComponent.ComputeSpeed();
			
			return 0f;
		}
		
	

		public virtual void SetHasBall (bool hasBall)
		{
			if(InternalComponent != null )
				InternalComponent.SetHasBall(hasBall);
		}
		
		/// <summary>
		/// The three ref arguments let the inner component overwrite the caller's transform,
		/// animation time and rotation flag; with no inner component the caller's values come back
		/// unchanged.
		/// </summary>
		public virtual void CatchBallInto (ref Transform inTransform, ref float animationTime, ref bool canRotate)
		{
			if(InternalComponent != null )
				InternalComponent.CatchBallInto(ref inTransform, ref animationTime, ref canRotate);
		}
		
		public virtual bool HasTheBall ()
		{
			if(InternalComponent != null )
				return InternalComponent.HasTheBall();
			
			return false;
			
		}
		
		/// <summary>
		/// Unlike most queries this falls back to true, so an avatar with no inner component still
		/// counts as able to catch the ball.
		/// </summary>
		public virtual bool IsAbleToCatchBall ()
		{
			if(InternalComponent != null )
				return InternalComponent.IsAbleToCatchBall();
			
			return true;
			
		}
		
		public virtual void DropBall (IBall ball)
		{
			if(InternalComponent != null )
				InternalComponent.DropBall(ball);
		}
		
		public virtual bool IsBallControlled ()
		{
			if(InternalComponent != null )
				return InternalComponent.IsBallControlled();
			
			return false;
			
		}
		
		public virtual bool IsControllingBall ()
		{
			if(InternalComponent != null )
				return InternalComponent.IsControllingBall();
			
			return false;
			
		}
		
		/// <summary>
		/// All five arguments go inward unchanged; arrivalTime and fromPass are not checked here.
		/// </summary>
		public virtual void ControlBall (Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, EAction nextAction)
		{
			if(InternalComponent != null )
				InternalComponent.ControlBall(ballPosition, ballFinalPosition, arrivalTime, fromPass, nextAction);
		}

		public virtual bool IsReadyToPrepareShoot ()
		{
			if(InternalComponent != null )
				return InternalComponent.IsReadyToPrepareShoot();
			
			return false;
			
		}
		
		public virtual void PrepareShoot (float angleBetweenDirAndGoalCenter, float gaugePercent)
		{
			if(InternalComponent != null )
				InternalComponent.PrepareShoot(angleBetweenDirAndGoalCenter, gaugePercent);
		}

		/// <summary>
		/// Out arguments must be assigned on every path, so without an inner component the cone
		/// becomes three zero vectors with accuracy 1f and a return value of 0f.
		/// </summary>
		public virtual float ComputeShootCone (out Vector3 leftPos, out Vector3 rightPos, out Vector3 topPos, out float accuracy)
		{
			if(InternalComponent != null )
				return InternalComponent.ComputeShootCone(out leftPos, out rightPos, out topPos, out accuracy);

			leftPos = Vector3.zero;
			rightPos = Vector3.zero;
			topPos = Vector3.zero;
			accuracy = 1f;
			return 0f;
		}

		public virtual void Shoot () 
		{
			if(InternalComponent != null )
				InternalComponent.Shoot();
		}

		/// <summary>
		/// Without an inner component this returns false and leaves time and direction as the
		/// caller passed them; otherwise the inner component may rewrite both.
		/// </summary>
		public virtual bool AskedForShoot (IAvatar shooter, EShootType shootType, ref float time, ref Vector3 direction)
		{
			if(InternalComponent != null )
				return InternalComponent.AskedForShoot(shooter, shootType, ref time, ref direction);

			return false;
		}


		/// <summary>
		/// An override that edits these ref values before calling base changes what inner layers
		/// receive, while edits after base change what the caller gets back.
		/// </summary>
		public virtual void Shooted (ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType)
		{
			if(InternalComponent != null )
				InternalComponent.Shooted(ref shootDirection, ref gaugePercent, ref time, ref shootType);
		}

		
		public virtual bool IsReadyToPreparePass ()
		{
			if(InternalComponent != null )
				return InternalComponent.IsReadyToPreparePass();
			
			return false;
			
		}
		
		public virtual void PreparePass (IAvatar passDestination, float gaugePercent, bool center)
		{
			if(InternalComponent != null )
				InternalComponent.PreparePass(passDestination, gaugePercent, center);
		}
		
		public virtual void Pass () 
		{
			if(InternalComponent != null )
				InternalComponent.Pass();
		}
	
		/// <summary>
		/// Void, so results reach the caller only through the four ref arguments; with no inner
		/// component they stay untouched.
		/// </summary>
		public virtual void AskedForPass (IAvatar passSender, float gaugePercent, 
		                                  ref float time, ref Vector3 position, ref Vector3 ballPosition, ref EPassType passType)
		{
			if(InternalComponent != null )
				InternalComponent.AskedForPass(passSender, gaugePercent, ref time, ref position, ref ballPosition, ref passType);
		}



		/// <summary>
		/// Not virtual, unlike the neighbouring members, so a subclass cannot override it and a
		/// call through this base type always forwards unchanged.
		/// </summary>
		public void Passed (ref IAvatar passDestination, ref Vector3 ballDestination, ref Vector3 receiverPosition, ref float time, 
		                    ref float gaugePercent, ref EPassType passType)
		{
			if(InternalComponent != null )
				InternalComponent.Passed(ref passDestination, ref ballDestination, ref receiverPosition, ref time, ref gaugePercent, ref passType);
		}
		
 		public virtual void MissControlPass ()
		{
			if(InternalComponent != null )
				InternalComponent.MissControlPass();
		}
		
		public virtual bool IsReadyToTackle ()
		{
			if(InternalComponent != null )
				return InternalComponent.IsReadyToTackle();
			
			return false;
		}
		
		public virtual bool IsTackling ()
		{
			if(InternalComponent != null )
				return InternalComponent.IsTackling();
			
			return false;
		}
		
		public virtual bool IsTackleDangerous ()
		{
			if(InternalComponent != null )
				return InternalComponent.IsTackleDangerous();
			
			return false;
		}



		 /// <summary>
		 /// Zero offset when nothing is wrapped.
		 /// </summary>
		 public virtual Vector3 GetTacklePositionOffest()
		{
			if(InternalComponent != null )
				return InternalComponent.GetTacklePositionOffest();
			
			return Vector3.zero;
		} 
		
		
		public virtual void Tackle (Vector3 direction)
		{
			if(InternalComponent != null )
				InternalComponent.Tackle(direction);
		}

		
		public virtual bool IsReadyToDribble ()
		{
			if(InternalComponent != null )
				return InternalComponent.IsReadyToDribble();
			
			return false;
		}
		
		public virtual void Dribble (Vector3 direction)
		{
			if(InternalComponent != null )
				InternalComponent.Dribble(direction);
		}
		
		public virtual bool IsDribbling ()
		{
			if(InternalComponent != null )
				return InternalComponent.IsDribbling();
			
			return false;
		}
		
		public virtual bool IsDribbleEvent (AvatarFinishedActionObservable observableObject)
		{
			if(InternalComponent != null )
				return InternalComponent.IsDribbleEvent(observableObject);
			
			return false;
		}
		
		public virtual bool IsDribbleInvincible ()
		{
			if(InternalComponent != null )
				return InternalComponent.IsDribbleInvincible();
			
			return false;
		}
		
		/// <summary>
		/// Returns an ETeam rather than a bool; without an inner component it falls back to
		/// ETeam.Count, as SpecialSkillAvailable does.
		/// </summary>
		public virtual ETeam GetDribble  ()
		{
			if(InternalComponent != null )
				return InternalComponent.GetDribble();
			
			return ETeam.Count;
		}
		 
		public virtual void FallOnContact (Vector3 direction)
		{
			if(InternalComponent != null )
				InternalComponent.FallOnContact(direction);
		}
		
		public virtual bool IsFalling ()
		{
			if(InternalComponent != null )
				return InternalComponent.IsFalling();
			
			return false;
		}
		
		public virtual bool IsProjectable ()
		{

			if(InternalComponent != null )
				return InternalComponent.IsProjectable();
			
			return false;
		}

		/// <summary>
		/// Only forwards; whether a foul may be marked is read separately through CanMarkTheFoul.
		/// </summary>
		public virtual void MarkTheFoul ()
		{
			if(InternalComponent != null )
				InternalComponent.MarkTheFoul();
		}

		public virtual bool IsMarkingTheFoul ()
		{
			if(InternalComponent != null )
				return InternalComponent.IsMarkingTheFoul();
			
			return false;
		}

		public virtual bool IsGoalKeeper ()
		{
			if(InternalComponent != null )
				return InternalComponent.IsGoalKeeper();
			
			return false;
			
		}
		
		
		public virtual bool IsDiving ()
		{
			if(InternalComponent != null )
				return InternalComponent.IsDiving();
			
			return false;		
		}
		
		public virtual bool IsBlocking ()
		{
			if(InternalComponent != null )
				return InternalComponent.IsBlocking();
			
			return false;	
		}
		

		
		public virtual bool HasBallInHands ()
		{
			if(InternalComponent != null )
				return InternalComponent.HasBallInHands();
			
			return false;
		}

		/// <summary>
		/// The skill argument passes through unchecked; without an inner component no skill is
		/// reported.
		/// </summary>
		public virtual bool HasSpecialSkill(EAction skill)
		{
			if(InternalComponent != null )
				return InternalComponent.HasSpecialSkill(skill);
			
			return false;
		}

		public virtual ETeam SpecialSkillAvailable()
		{
			if(InternalComponent != null )
				return InternalComponent.SpecialSkillAvailable();
			
			return ETeam.Count;
		}

		public virtual void SetSpecialSkillActive (bool active)
		{
			if(InternalComponent != null )
				InternalComponent.SetSpecialSkillActive(active);
		}

		public virtual bool IsReadyToPrepareSpecialSkill(EAction skill)
		{
			if(InternalComponent != null )
				return InternalComponent.IsReadyToPrepareSpecialSkill(skill);
			
			return false;
		}
		
		public virtual void PrepareSpecialSkillShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
		{
			if(InternalComponent != null )
				InternalComponent.PrepareSpecialSkillShoot(angleBetweenDirAndGoalCenter, gaugePercent);
		}

		public virtual void PrepareSpecialSkillPass (IAvatar passDestination, float gaugePercent, bool center)
		{
			if(InternalComponent != null )
				InternalComponent.PrepareSpecialSkillPass(passDestination, gaugePercent, center);
		}

		public virtual void PrepareSpecialSkillDribble (Vector3 direction)
		{
			if(InternalComponent != null )
				InternalComponent.PrepareSpecialSkillDribble(direction);
		}

		public virtual void PrepareSpecialSkillTackle (Vector3 direction)
		{
			if(InternalComponent != null )
				InternalComponent.PrepareSpecialSkillTackle(direction);
		}

		/// <summary>
		/// Each Prepare call and its matching Done call are forwarded independently; this base does
		/// not track whether one follows the other.
		/// </summary>
		public virtual void PrepareSpecialSkillAction ()
		{
			if(InternalComponent != null )
				InternalComponent.PrepareSpecialSkillAction ();
		}

		public virtual void SpecialSkill(Vector3 direction)
		{
			if(InternalComponent != null )
				InternalComponent.SpecialSkill(direction);
		}

		public virtual void SpecialSkillShootDone(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType)
		{
			if(InternalComponent != null )
				InternalComponent.SpecialSkillShootDone(ref shootDirection, ref gaugePercent, ref time, ref shootType);
		}

		/// <summary>
		/// Six ref values pass inward; this signature differs from Passed, carrying passDirection,
		/// minSpeed and center instead of a receiver position and pass type.
		/// </summary>
		public virtual void SpecialSkillPassDone(ref IAvatar passDestination, ref Vector3 passDirection, ref float time, 
		                                         ref float gaugePercent, ref float minSpeed, ref bool center)
		{
			if(InternalComponent != null )
				InternalComponent.SpecialSkillPassDone(ref passDestination, ref passDirection, ref time, 
				                                       ref gaugePercent, ref minSpeed, ref center);
		}

		public virtual void SpecialSkillDribbleDone()
		{
			if(InternalComponent != null )
				InternalComponent.SpecialSkillDribbleDone();
		}
		
		public virtual void SpecialSkillTackleDone()
		{
			if(InternalComponent != null )
				InternalComponent.SpecialSkillTackleDone();
		}

		public virtual void SpecialSkillActionDone()
		{
			if(InternalComponent != null )
				InternalComponent.SpecialSkillActionDone();
		}

		public virtual bool IsInSpecialSkill()
		{
			if(InternalComponent != null )
				return InternalComponent.IsInSpecialSkill();

			return false;
		}

		#endregion

		#region IActorComponent implementation


		/// <summary>
		/// Not virtual; returns null without an inner component, so callers must handle a null
		/// Avatar.
		/// </summary>
		public Avatar Avatar {
			get {	
				if(InternalComponent != null )
					return InternalComponent.Avatar;
				
				return null;
			}
		}

		/// <summary>
		/// This and the hand positions fall back to Vector3.zero when nothing is wrapped.
		/// </summary>
		public virtual Vector3 CatchPosition {
			get {
				if(InternalComponent != null )
					return InternalComponent.CatchPosition;

				return Vector3.zero;
			}
		}

		public virtual Vector3 LeftHandPosition {
			get {
				if(InternalComponent != null )
					return InternalComponent.LeftHandPosition;
				
				return Vector3.zero;
			}
		}
		
		public virtual Vector3 RightHandPosition {
			get {
				if(InternalComponent != null )
					return InternalComponent.RightHandPosition;
				
				return Vector3.zero;
			}
		}

		public virtual bool CanMarkTheFoul {
			get {
				if(InternalComponent != null )
					return InternalComponent.CanMarkTheFoul;
				
				return false;
			}
			// Without an inner component the assigned value is discarded and the getter keeps
			// returning false.
			set {
				if(InternalComponent != null )
					InternalComponent.CanMarkTheFoul = value;
			}
		}
		
		/// <summary>
		/// Falls back to EAnimatorState.Count when nothing is wrapped.
		/// </summary>
		public virtual EAnimatorState AnimatorState {
			get {
				if(InternalComponent != null )
					return InternalComponent.AnimatorState;

				return EAnimatorState.Count;
			}
		}

		#endregion
		

		public virtual void Vanish()
		{
			if(InternalComponent != null )
				InternalComponent.Vanish();
		}

		public virtual void Stun()
		{
			
			if(InternalComponent != null )
				InternalComponent.Stun();
		}

		public virtual void Curtsy()
		{
			if(InternalComponent != null )
				InternalComponent.Curtsy();
		}

		public virtual void PlayAnimation(EAnimatorState animState)
		{
			
			if(InternalComponent != null )
				InternalComponent.PlayAnimation(animState);
		}

		/// <summary>
		/// animationClipName and indexLayer go inward unchanged; false without an inner component.
		/// </summary>
		public virtual bool IsPlayingAnimation(string animationClipName, int indexLayer)
		{
			if(InternalComponent != null )
				return InternalComponent.IsPlayingAnimation(animationClipName, indexLayer);

			return false;
		}

		public virtual void SetAnimatorState(EAnimatorState state)
		{
			
			if(InternalComponent != null )
				InternalComponent.SetAnimatorState(state);
		}

		/// <summary>
		/// Unwraps one layer: for a chain A around B around C, A.RemoveDecorator() returns B,
		/// dropping A's overrides; with no inner component it returns this, so the result is never
		/// null.
		/// </summary>
		public virtual IAvatarComponent RemoveDecorator()
		{
			if(InternalComponent != null )
				return InternalComponent;
			
			return this;
		}

		public virtual void DebugAvatar(EAvatarCapacity debug, bool active)
		{
			if(InternalComponent != null )
				InternalComponent.DebugAvatar(debug, active);
		}
		
		/// <summary>
		/// Defaults to true, so orientation is allowed when nothing is wrapped.
		/// </summary>
		public virtual bool CanOrient()
		{
			if(InternalComponent != null )
				return InternalComponent.CanOrient();

			return true;
		}

		public virtual void SelectPlayer(bool select)
		{
			if(InternalComponent != null )
				InternalComponent.SelectPlayer(select);
		}

		public virtual void SetControllerColor(Color controllerColor)
		{
			if(InternalComponent != null )
				InternalComponent.SetControllerColor(controllerColor);
		}

		/// <summary>
		/// The other avatar is passed as the concrete Avatar type, not IAvatar.
		/// </summary>
		public virtual void CollisionWithAvatar(Avatar otherAvatar)
		{
			if(InternalComponent != null )
				InternalComponent.CollisionWithAvatar(otherAvatar);
		}

	}
}
