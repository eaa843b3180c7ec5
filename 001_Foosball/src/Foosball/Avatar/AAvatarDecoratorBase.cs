/*
 * Wraps an avatar component in a decorator layer. Each member passes the call on to
 * InternalComponent, the next component down the chain, so a subclass overrides only the members
 * it wants to change and calls base to keep the rest of the chain working. When InternalComponent
 * is null, queries return a fixed fallback (mostly false, zero or Vector3.zero, with the
 * exceptions noted below) and commands do nothing. Each decorator is itself an IAvatarComponent,
 * so another decorator can wrap it, and RemoveDecorator peels one layer off. Concrete decorators
 * come from singleton Builder subclasses.
 */
using UnityEngine;
using Sports.Actor;
using Foosball.Ball;
using Foosball.Observation;
using MelvoNia.Constants;
using EMoveType = MelvoNia.Constants.Game.EMoveType;
using EAction = MelvoNia.Constants.Game.EAction;
using EShootType = MelvoNia.Constants.Game.EShootType;
using EPassType = MelvoNia.Constants.Game.EPassType;
using ETeam = MelvoNia.Constants.Game.ETeam;

namespace Foosball.Avatar
{
    /// <summary>
    /// SubclassType is the concrete decorator itself, constrained to the library's typed decorator
    /// base, so the base type is parameterised by the class that derives from it. The class also
    /// implements IActorComponent, so a decorator can stand wherever an actor component is
    /// expected.
    /// </summary>
    public abstract class AAvatarDecoratorBase<SubclassType> : JalbeVio.DecoratableBehaviour.IxteFenTypedDecoratorBase<Avatar, IAvatarPrivate, SubclassType, IAvatarComponent>, IAvatarComponent, IActorComponent
        where SubclassType : JalbeVio.DecoratableBehaviour.IxteFenTypedDecoratorBase<Avatar, IAvatarPrivate, SubclassType, IAvatarComponent>, IAvatarComponent 
    {
        /// <summary>
        /// Not virtual: the Avatar is always read from the inner chain, so every layer reports the
        /// same Avatar as the layers beneath it, and a decorator with nothing wrapped reports null.
        /// </summary>
        public Avatar Avatar
        {
            get 
            {
                if (InternalComponent != null)
                    return InternalComponent.Avatar;

                return null;
            }
        }

        /// <summary>
        /// The wrapped component is handed to the library base, which exposes it as
        /// InternalComponent. If that ends up null, every member below takes its fallback path
        /// instead of dereferencing it.
        /// </summary>
        public AAvatarDecoratorBase(JalbeVio.DecoratableBehaviour.IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(internalComponent)
        {
        }
        
        /// <summary>
        /// Animation and render hooks are passed down unchanged. An override that does its own work
        /// must still call base, or deeper layers stop receiving the hook.
        /// </summary>
        public virtual void OnAnimatorMove()
        {
            if (InternalComponent != null)
                InternalComponent.OnAnimatorMove();
        }
        
        public virtual void OnRenderObject()
        {
            if (InternalComponent != null)
                InternalComponent.OnRenderObject();
        }

        public virtual void OnAnimatorIK(int layerIndex)
        {
            if (InternalComponent != null)
                InternalComponent.OnAnimatorIK(layerIndex);
        }

        /// <summary>
        /// The controller state hooks (enter, exit, update, fixed update and late update) all
        /// forward the same stateIdentifier. An override reacting to one state should still forward
        /// every call, or inner layers miss the transition.
        /// </summary>
        public virtual void OnControllerStateEnter(int stateIdentifier)
        {
            if (InternalComponent != null)
                InternalComponent.OnControllerStateEnter(stateIdentifier);
        }

        public virtual void OnControllerStateExit(int stateIdentifier)
        {
            if (InternalComponent != null)
                InternalComponent.OnControllerStateExit(stateIdentifier);
        }

        /// <summary>
        /// Starts false and ORs in the inner answer, so at this layer the result simply equals the
        /// inner answer. An override that ORs its own condition onto base lets any layer force an
        /// exit without cancelling one the inner component asked for. Example: the inner component
        /// returns true and the override adds false, giving true; with nothing wrapped the result
        /// is false.
        /// </summary>
        public virtual bool ControllerShouldExitState(int stateIdentifier)
        {
            bool shouldExitState = false;
            
            if (InternalComponent != null)
                shouldExitState |= InternalComponent.ControllerShouldExitState(stateIdentifier);

            return shouldExitState;
        }

        public virtual void OnControllerStateUpdate(int stateIdentifier)
        {
            if (InternalComponent != null)
                InternalComponent.OnControllerStateUpdate(stateIdentifier);
        }

        public virtual void OnControllerStateFixedUpdate(int stateIdentifier)
        {
            if (InternalComponent != null)
                InternalComponent.OnControllerStateFixedUpdate(stateIdentifier);
        }

        public virtual void OnControllerStateLateUpdate(int stateIdentifier)
        {
            if (InternalComponent != null)
                InternalComponent.OnControllerStateLateUpdate(stateIdentifier);
        }

        /// <summary>
        /// Reset and CancelAllActions only forward. State held by a decorator itself is not cleared
        /// unless its override clears it before or after calling base.
        /// </summary>
        public virtual void Reset()
        {
            if (InternalComponent != null)
                InternalComponent.Reset();
        }

        public virtual void CancelAllActions()
        {
            if (InternalComponent != null)
                InternalComponent.CancelAllActions();
        }

        /// <summary>
        /// The readiness queries (idle, move, prepare shoot or pass, tackle, dribble) all fall back
        /// to false. A decorator with nothing wrapped therefore never reports itself ready for any
        /// action.
        /// </summary>
        public virtual bool IsReadyToIdle()
        {
            if (InternalComponent != null)
                return InternalComponent.IsReadyToIdle();

            return false;
        }

        public virtual void Idle()
        {
            if (InternalComponent != null)
                InternalComponent.Idle();
        }

        public virtual bool IsReadyToMove()
        {
            if (InternalComponent != null)
                return InternalComponent.IsReadyToMove();

            return false;
        }

        public virtual bool IsTurningBack()
        {
            if (InternalComponent != null)
                return InternalComponent.IsTurningBack();

            return false;
        }

        public virtual bool IsInField()
        {
            if (InternalComponent != null)
                return InternalComponent.IsInField();

            return false;
        }

        /// <summary>
        /// direction and moveType go down unchanged. An override that wants to alter movement
        /// changes the arguments before calling base.
        /// </summary>
        public virtual void Move(Vector3 direction, EMoveType moveType)
        {
            if (InternalComponent != null)
                InternalComponent.Move(direction, moveType);
        }

        public virtual void Orient(Vector3 direction)
        {
            if (InternalComponent != null)
                InternalComponent.Orient(direction);
        }

        /// <summary>
        /// Overload with an explicit rotation speed. Each overload forwards to its own counterpart,
        /// so overriding one does not affect calls made through the other.
        /// </summary>
        public virtual void Orient(Vector3 direction, float rotationSpeed)
        {
            if (InternalComponent != null)
                InternalComponent.Orient(direction, rotationSpeed);
        }

        /// <summary>
        /// Falls back to 0.0f, so a caller reading this as a speed sees a stationary avatar when
        /// nothing is wrapped.
        /// </summary>
        public virtual float ComputeSpeed()
        {
            if (InternalComponent != null)
                return InternalComponent.ComputeSpeed();

            return 0.0f;
        }
        
        public virtual void SetHasBall(bool hasBall)
        {
            if (InternalComponent != null)
                InternalComponent.SetHasBall(hasBall);
        }
        
        /// <summary>
        /// All three arguments are ref, so the inner component may overwrite the caller's
        /// transform, animation time and rotation flag. With nothing wrapped, they keep exactly the
        /// values the caller passed.
        /// </summary>
        public virtual void CatchBallInto(ref Transform inTransform, ref float animationTime, ref bool canRotate)
        {
            if (InternalComponent != null)
                InternalComponent.CatchBallInto(ref inTransform, ref animationTime, ref canRotate);
        }

        /// <summary>
        /// The three position properties fall back to Vector3.zero, the world origin. A caller
        /// cannot tell a missing inner component from a real position at the origin.
        /// </summary>
        public virtual Vector3 CatchPosition
        {
            get 
            {
                if (InternalComponent != null)
                    return InternalComponent.CatchPosition;

                return Vector3.zero; 
            }
        }

        public virtual Vector3 LeftHandPosition
        {
            get 
            {
                if (InternalComponent != null)
                    return InternalComponent.LeftHandPosition;

                return Vector3.zero; 
            }
        }

        public virtual Vector3 RightHandPosition
        {
            get 
            {
                if (InternalComponent != null)
                    return InternalComponent.RightHandPosition;

                return Vector3.zero; 
            }
        }
        
        public virtual bool HasTheBall()
        {
            if (InternalComponent != null)
                return InternalComponent.HasTheBall();

            return false;
        }

        /// <summary>
        /// One of only two queries whose fallback is true, the other being CanOrient. With nothing
        /// wrapped, the avatar still counts as able to catch the ball, while HasTheBall and the
        /// control queries report false.
        /// </summary>
        public virtual bool IsAbleToCatchBall()
        {
            if (InternalComponent != null)
                return InternalComponent.IsAbleToCatchBall();

            return true;
        }

        public virtual void DropBall(IBall ball)
        {
            if (InternalComponent != null)
                InternalComponent.DropBall(ball);
        }

        public virtual bool IsBallControlled()
        {
            if (InternalComponent != null)
                return InternalComponent.IsBallControlled();

            return false;
        }

        public virtual bool IsControllingBall()
        {
            if (InternalComponent != null)
                return InternalComponent.IsControllingBall();

            return false;
        }

        /// <summary>
        /// All five values, including the pass flag and the action to run after control, are
        /// forwarded in the same order. Nothing is checked at this layer.
        /// </summary>
        public virtual void ControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, EAction nextAction)
        {
            if (InternalComponent != null)
                InternalComponent.ControlBall(ballPosition, ballFinalPosition, arrivalTime, fromPass, nextAction);
        }

        public virtual bool IsReadyToPrepareShoot()
        {
            if (InternalComponent != null)
                return InternalComponent.IsReadyToPrepareShoot();

            return false;
        }

        public virtual void PrepareShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
        {
            if (InternalComponent != null)
                InternalComponent.PrepareShoot(angleBetweenDirAndGoalCenter, gaugePercent);
        }

        public virtual float ComputeShootCone(out Vector3 leftPos, out Vector3 rightPos, out Vector3 topPos, out float accuracy)
        {
            if (InternalComponent != null)
                return InternalComponent.ComputeShootCone(out leftPos, out rightPos, out topPos, out accuracy);

            // The out parameters must be assigned even with nothing wrapped. The three cone points
            // become Vector3.zero and the return value 0.0f, but accuracy falls back to 1.0f
            // rather than zero.
            leftPos = Vector3.zero; rightPos = Vector3.zero; topPos = Vector3.zero;
            accuracy = 1.0f;
            return 0.0f;
        }

        public virtual void Shoot()
        {
            if (InternalComponent != null)
                InternalComponent.Shoot();
        }

        /// <summary>
        /// time and direction are ref, so the inner component can fill them in for the caller. With
        /// nothing wrapped, the request is answered false and both keep the caller's values.
        /// </summary>
        public virtual bool AskedForShoot(IAvatar shooter, EShootType shootType, ref float time, ref Vector3 direction)
        {
            if (InternalComponent != null)
                return InternalComponent.AskedForShoot(shooter, shootType, ref time, ref direction);

            return false;
        }

        /// <summary>
        /// Every argument is ref, so layers below can rewrite the shot direction, gauge, time and
        /// type that the caller reads back.
        /// </summary>
        public virtual void Shooted(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType)
        {
            if (InternalComponent != null)
                InternalComponent.Shooted(ref shootDirection, ref gaugePercent, ref time, ref shootType);
        }

        public virtual bool IsReadyToPreparePass()
        {
            if (InternalComponent != null)
                return InternalComponent.IsReadyToPreparePass();

            return false;
        }

        public virtual void PreparePass(IAvatar passDestination, float gaugePercent, bool center)
        {
            if (InternalComponent != null)
                InternalComponent.PreparePass(passDestination, gaugePercent, center);
        }

        public virtual void Pass()
        {
            if (InternalComponent != null)
                InternalComponent.Pass();
        }

        /// <summary>
        /// time, position, ballPosition and passType are ref and may be set by the inner component.
        /// passSender and gaugePercent are plain inputs.
        /// </summary>
        public virtual void AskedForPass(IAvatar passSender, float gaugePercent, ref float time, ref Vector3 position, ref Vector3 ballPosition, ref EPassType passType)
        {
            if (InternalComponent != null)
                InternalComponent.AskedForPass(passSender, gaugePercent, ref time, ref position, ref ballPosition, ref passType);
        }

        /// <summary>
        /// Unlike its neighbours this member is not virtual, so a subclass cannot override it.
        /// Calls through this type always forward straight to the inner component.
        /// </summary>
        public void Passed(ref IAvatar passDestination, ref Vector3 ballDestination, ref Vector3 receiverPosition, ref float time, ref float gaugePercent, ref EPassType passType)
        {
            if (InternalComponent != null)
                InternalComponent.Passed(ref passDestination, ref ballDestination, ref receiverPosition, ref time, ref gaugePercent, ref passType);
        }

        public virtual void MissControlPass()
        {
            if (InternalComponent != null)
                InternalComponent.MissControlPass();
        }

        public virtual bool IsReadyToTackle()
        {
            if (InternalComponent != null)
                return InternalComponent.IsReadyToTackle();

            return false;
        }

        public virtual bool IsTackling()
        {
            if (InternalComponent != null)
                return InternalComponent.IsTackling();

            return false;
        }

        public virtual bool IsTackleDangerous()
        {
            if (InternalComponent != null)
                return InternalComponent.IsTackleDangerous();

            return false;
        }

        /// <summary>
        /// Falls back to Vector3.zero, so a caller that adds the offset to a position leaves it
        /// unchanged when nothing is wrapped.
        /// </summary>
        public virtual Vector3 GetTacklePositionOffest()
        {
            if (InternalComponent != null)
                return InternalComponent.GetTacklePositionOffest();

            return Vector3.zero;
        }

        public virtual void Tackle(Vector3 direction)
        {
            if (InternalComponent != null)
                InternalComponent.Tackle(direction);
        }

        public virtual bool IsReadyToDribble()
        {
            if (InternalComponent != null)
                return InternalComponent.IsReadyToDribble();

            return false;
        }

        public virtual void Dribble(Vector3 direction)
        {
            if (InternalComponent != null)
                InternalComponent.Dribble(direction);
        }

        public virtual bool IsDribbling()
		{
            if (InternalComponent != null)
                return InternalComponent.IsDribbling();

            return false;
		}

        /// <summary>
        /// The observable is handed down as-is, so the inner component decides whether the
        /// finished-action event counts as a dribble.
        /// </summary>
        public virtual bool IsDribbleEvent(AvatarFinishedActionObservable observableObject)
        {
            if (InternalComponent != null)
                return InternalComponent.IsDribbleEvent(observableObject);

            return false;
        }

        public virtual bool IsDribbleInvincible()
		{
            if (InternalComponent != null)
                return InternalComponent.IsDribbleInvincible();

            return false;
		}

        /// <summary>
        /// With nothing wrapped this returns ETeam.Count, the same fallback SpecialSkillAvailable
        /// uses, so callers can test one value for both.
        /// </summary>
        public virtual ETeam GetDribble()
        {
            if (InternalComponent != null)
                return InternalComponent.GetDribble();

            return ETeam.Count;
        }

        public virtual void FallOnContact(Vector3 direction)
        {
            if (InternalComponent != null)
                InternalComponent.FallOnContact(direction);
        }

        public virtual bool IsFalling()
        {
            if (InternalComponent != null)
                return InternalComponent.IsFalling();

            return false;
        }

        public virtual bool IsProjectable()
		{
            if (InternalComponent != null)
                return InternalComponent.IsProjectable();

            return false;
		}

        public virtual void MarkTheFoul()
        {
            if (InternalComponent != null)
                InternalComponent.MarkTheFoul();
        }

        /// <summary>
        /// The setter drops the value when nothing is wrapped, and the getter then returns false.
        /// On a bare decorator, writing true and reading it back gives false.
        /// </summary>
        public virtual bool CanMarkTheFoul
        {
            get
            {
                if (InternalComponent != null)
                    return InternalComponent.CanMarkTheFoul;

                return false;
            }

            set
            {
                if (InternalComponent != null)
                    InternalComponent.CanMarkTheFoul = value;
            }
        }

        public virtual bool IsMarkingTheFoul()
        {
            if (InternalComponent != null)
                return InternalComponent.IsMarkingTheFoul();

            return false;
        }

        public virtual bool IsGoalKeeper()
		{
            if (InternalComponent != null)
                return InternalComponent.IsGoalKeeper();

            return false;
		}

        public virtual bool IsDiving()
        {
            if (InternalComponent != null)
                return InternalComponent.IsDiving();

            return false;
        }

        public virtual bool IsBlocking()
        {
            if (InternalComponent != null)
                return InternalComponent.IsBlocking();

            return false;
        }

        public virtual bool HasBallInHands()
        {
            if (InternalComponent != null)
                return InternalComponent.HasBallInHands();

            return false;
        }

        /// <summary>
        /// The skill is forwarded as given. Special skill queries fall back to false, and
        /// SpecialSkillAvailable falls back to ETeam.Count.
        /// </summary>
        public virtual bool HasSpecialSkill(EAction skill)
		{
            if (InternalComponent != null)
                return InternalComponent.HasSpecialSkill(skill);

            return false;
		}

        public virtual ETeam SpecialSkillAvailable()
        {
            if (InternalComponent != null)
                return InternalComponent.SpecialSkillAvailable();

            return ETeam.Count;
        }

        public virtual void SetSpecialSkillActive(bool active)
		{
            if (InternalComponent != null)
                InternalComponent.SetSpecialSkillActive(active);
		}

        public virtual bool IsReadyToPrepareSpecialSkill(EAction skill)
		{
            if (InternalComponent != null)
                return InternalComponent.IsReadyToPrepareSpecialSkill(skill);

            return false;
		}

        /// <summary>
        /// The PrepareSpecialSkill methods take the same arguments as PrepareShoot, PreparePass,
        /// Dribble and Tackle. Each is forwarded separately, so overriding the normal variant does
        /// not change the special one.
        /// </summary>
        public virtual void PrepareSpecialSkillShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
		{
            if (InternalComponent != null)
                InternalComponent.PrepareSpecialSkillShoot(angleBetweenDirAndGoalCenter, gaugePercent);
		}

        public virtual void PrepareSpecialSkillPass(IAvatar passDestination, float gaugePercent, bool center)
        {
            if (InternalComponent != null)
                InternalComponent.PrepareSpecialSkillPass(passDestination, gaugePercent, center);
        }

        public virtual void PrepareSpecialSkillDribble(Vector3 direction)
		{
            if (InternalComponent != null)
                InternalComponent.PrepareSpecialSkillDribble(direction);
		}

        public virtual void PrepareSpecialSkillTackle(Vector3 direction)
		{
            if (InternalComponent != null)
                InternalComponent.PrepareSpecialSkillTackle(direction);
		}

        public virtual void PrepareSpecialSkillAction()
		{
            if (InternalComponent != null)
                InternalComponent.PrepareSpecialSkillAction();
		}

        public virtual void SpecialSkill(Vector3 direction)
		{
            if (InternalComponent != null)
                InternalComponent.SpecialSkill(direction);
		}

        /// <summary>
        /// Like Shooted, every argument is ref and may be rewritten by inner layers before the
        /// caller reads it back.
        /// </summary>
        public virtual void SpecialSkillShootDone(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType)
		{
            if (InternalComponent != null)
                InternalComponent.SpecialSkillShootDone(ref shootDirection, ref gaugePercent, ref time, ref shootType);
		}

        /// <summary>
        /// center and minSpeed travel by ref here, unlike PreparePass where center is a plain
        /// input, so inner layers can change them when the pass completes.
        /// </summary>
        public virtual void SpecialSkillPassDone(ref IAvatar passDestination, ref Vector3 passDirection, ref float time, ref float gaugePercent, ref float minSpeed, ref bool center)
		{
            if (InternalComponent != null)
                InternalComponent.SpecialSkillPassDone(ref passDestination, ref passDirection, ref time, ref gaugePercent, ref minSpeed, ref center);
		}	

        public virtual void SpecialSkillDribbleDone()
		{
            if (InternalComponent != null)
                InternalComponent.SpecialSkillDribbleDone();
		}

        public virtual void SpecialSkillTackleDone()
		{
            if (InternalComponent != null)
                InternalComponent.SpecialSkillTackleDone();
		}

        public virtual void SpecialSkillActionDone()
		{
            if (InternalComponent != null)
                InternalComponent.SpecialSkillActionDone();
		}
		
        public virtual bool IsInSpecialSkill()
        {
            if (InternalComponent != null)
                return InternalComponent.IsInSpecialSkill();

            return false;
        }

        public virtual void Vanish()
		{
            if (InternalComponent != null)
                InternalComponent.Vanish();
		}

        public virtual void Stun()
		{
            if (InternalComponent != null)
                InternalComponent.Stun();
		}

        public virtual void Curtsy()
		{
            if (InternalComponent != null)
                InternalComponent.Curtsy();
		}

        /// <summary>
        /// The requested state is forwarded. AnimatorState below reads it back from the inner
        /// component and returns EAnimatorState.Count when nothing is wrapped.
        /// </summary>
        public virtual void PlayAnimation(EAnimatorState animState)
		{
            if (InternalComponent != null)
                InternalComponent.PlayAnimation(animState);
		}

        /// <summary>
        /// Clip name and layer matching are left to the inner component. A bare decorator reports
        /// no clip as playing.
        /// </summary>
        public virtual bool IsPlayingAnimation(string animationClipName, int indexLayer)
		{
            if (InternalComponent != null)
                return InternalComponent.IsPlayingAnimation(animationClipName, indexLayer);

            return false;
		}

        public virtual void SetAnimatorState(EAnimatorState state)
		{
            if (InternalComponent != null)
                InternalComponent.SetAnimatorState(state);
		}

        public virtual EAnimatorState AnimatorState
		{
            get 
            {
                if (InternalComponent != null) 
                    return InternalComponent.AnimatorState;

                return EAnimatorState.Count;
            }
		}

        /// <summary>
        /// Returns the next component down, which is how one layer is unwrapped: replacing a
        /// reference to this decorator with the result drops this layer and keeps everything
        /// beneath it. With nothing wrapped, the decorator returns itself, so the result is never
        /// null.
        /// </summary>
        public virtual IAvatarComponent RemoveDecorator()
		{
            if (InternalComponent != null) 
                return InternalComponent;

            return this;
		}

        public virtual void DebugAvatar(MelvoNia.Constants.Debug.EAvatarCapacity debug, bool active)
		{
            if (InternalComponent != null)
                InternalComponent.DebugAvatar(debug, active);
		}

        /// <summary>
        /// Fallback is true, like IsAbleToCatchBall, so orientation is permitted when nothing is
        /// wrapped.
        /// </summary>
        public virtual bool CanOrient()
		{
            if (InternalComponent != null)
                return InternalComponent.CanOrient();

            return true;
		}

        public virtual void SelectPlayer(bool select)
        {
            if (InternalComponent != null)
                InternalComponent.SelectPlayer(select);
        }

        public virtual void SetControllerColor(Color controllerColor)
        {
            if (InternalComponent != null)
                InternalComponent.SetControllerColor(controllerColor);
        }

        /// <summary>
        /// Falls back to false, so a bare decorator counts as not human.
        /// </summary>
        public virtual bool IsHuman()
		{
            if (InternalComponent != null)
                return InternalComponent.IsHuman();

            return false;
		}

        public virtual void CollisionWithAvatar(Avatar otherAvatar)
		{
            if (InternalComponent != null)
                InternalComponent.CollisionWithAvatar(otherAvatar);
		}

        public virtual void ResetGoal()
        {
            if (InternalComponent != null)
                InternalComponent.ResetGoal();
        }

        /// <summary>
        /// Each builder derives from the library Singleton parameterised by its own subclass, so
        /// each concrete builder type has one shared instance. The constraint ties BuilderSubClass
        /// to the Builder of this same SubclassType.
        /// </summary>
        public abstract class Builder<BuilderSubClass> : JalbeVio.Singleton<BuilderSubClass> where BuilderSubClass : AAvatarDecoratorBase<SubclassType>.Builder<BuilderSubClass>
        {
            /// <summary>
            /// Takes an existing component and returns a decorator for it. The result is itself an
            /// IAvatarComponent, so it can be passed to another builder's Build to stack layers.
            /// </summary>
            public abstract AAvatarDecoratorBase<SubclassType> Build(IAvatarComponent component);
        }
    }
}
