/*
 * A base for avatar components in which every member of the avatar component interface has a
 * neutral default: most actions do nothing, most queries return false, zero or the avatar's own
 * position, and a few return fixed sentinel-like values. A concrete component inherits from it,
 * naming itself as the subclass type parameter, and overrides only the capacities it implements.
 * The component also takes part in the pause system. Initialize registers it with the PauseManager
 * singleton on the Game layer after the base setup, and ShutDown unregisters it before the base
 * teardown. Pause and Resume are hooks here that save and restore nothing. Avatar exposes the
 * typed behaviour the component was built for, and the nested Builder is the factory contract for
 * creating a component for a given avatar.
 */
using Sports.Actor;
using JalbeVio;
using JalbeVio.Pause;
using UnityEngine;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Debug;
using JalbeVio.DecoratableBehaviour;
using PassToTen.Ball;
using PassToTen.Observation;

namespace PassToTen
{
    namespace Avatar
    {
        /**
         * @brief      Abstract implementation of IAvatarComponent.
         */
        public abstract class AAvatarComponentBase<SubclassType>
            : IxteFenTypedComponentBase<Avatar, IAvatarPrivate, SubclassType, IAvatarComponent>, IPausable, IAvatarComponent
            where SubclassType : IxteFenTypedComponentBase<Avatar, IAvatarPrivate, SubclassType, IAvatarComponent>, IAvatarComponent
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="AAvatarComponentBase"/> class.
            /// </summary>
            public AAvatarComponentBase(Avatar avatar)
                                        : base(avatar)
            {
            }

            /// <summary>
            /// Destroy the avactor.
            /// </summary>
            public override void ShutDown()
            {
                // no more observing
                this.Unregister();

                // onshutdown
                base.ShutDown();
            }
            
            /// <summary>
            /// Initialize this instance.
            /// </summary>
            public override void Initialize()
            {
                // The base is set up before registration so the component is fully initialized
                // before the pause manager can call into it; ShutDown does the reverse and
                // unregisters first, so the manager keeps no reference to a component that is
                // being torn down.
                base.Initialize();

                //Register
                Register(PauseManager.ELayer.Game);
            }

            /*
             * Unity's functions
             */
            #region UnitysFunctions
            virtual public void OnAnimatorMove() { }
            /// <summary>
            /// These Unity callbacks are empty by default; a subclass overrides only the ones it
            /// needs.
            /// </summary>
            virtual public void OnRenderObject() { }
            virtual public void OnAnimatorIK(int layerIndex) { }

            #endregion

            /*
             * FSM's functions
             */
            #region ControllerFunctions
            virtual public void OnControllerStateEnter(int stateIdentifier) { }
            /// <summary>
            /// The controller hooks receive the controller's integer state identifier and do
            /// nothing by default.
            /// </summary>
            virtual public void OnControllerStateExit(int stateIdentifier) { }
            /// <summary>
            /// Returning false means that, by default, a component never asks the controller to
            /// leave the current state.
            /// </summary>
            virtual public bool ControllerShouldExitState(int stateIdentifier) { return false; }
            virtual public void OnControllerStateUpdate(int stateIdentifier) { }
            virtual public void OnControllerStateFixedUpdate(int stateIdentifier) { }
            virtual public void OnControllerStateLateUpdate(int stateIdentifier) { }
            #endregion

            /*
             * Avatar interface's functions
             */
            #region AvatarIterface.

            ///<summary>
            /// Reset the Avatar
            ///</summary>
            virtual public void Reset() { }
            
            /// <summary>
            /// Stock the wanted action of the avatar in a variable that albe to suppress all others actions
            /// </summary>
            virtual public void CancelAllActions() { }
            
            #region Idle Method
            /// <summary>
            /// Determines whether this instance of avatar can Idle.
            /// </summary>
            virtual public bool IsReadyToIdle() { return false; }

            /// <summary>
            /// Idle this instance.
            /// </summary>
            virtual public void Idle() { }
            #endregion

            #region Move Method
            /// <summary>
            /// Determines whether this instance of avatar can Move.
            /// </summary>
            virtual public bool IsReadyToMove() { return false; }

            /// <summary>
            /// Determines whether the avatar is turning its back.
            /// </summary>
            virtual public bool IsTurningBack() { return false; }

            /// <summary>
            /// Determines whether the avatar is on 1/3 of field when facing the estate goal.
            /// </summary>
            virtual public bool IsInField() { return false; }

            /// <summary>
            /// Moves this instance of avatar.
            /// </summary>
            /// <param name="direction">The direction to move in</param>
            /// <param name="moveType">The move type</param>
            virtual public void Move(Vector3 direction, EMoveType moveType) { }

            /// <summary>
            /// Rotate to the specified direction.
            /// </summary>
            /// <param name="direction">Direction to rotate in</param>
            virtual public void Orient(Vector3 direction) { }

            /// <summary>
            /// Rotate to the specified direction and with a custom speed.
            /// </summary>
            /// <param name="direction">The direction.</param>
            /// <param name="rotationSpeed">The rotation speed.</param>
            virtual public void Orient(Vector3 direction, float rotationSpeed) { }

            /// <summary>
            /// The default speed is 0, so an avatar whose component does not override this has no
            /// computed speed.
            /// </summary>
            virtual public float ComputeSpeed() { return 0; }

            #endregion

            #region Control Ball Method
            /// <summary>
            /// In this group every default reports that there is no ball and no control, and every
            /// action does nothing.
            /// </summary>
            virtual public void SetHasBall(bool hasBall) { }
            virtual public void CatchBallInto(ref Transform inTransform, ref float animationTime, ref bool canRotate) { }
            virtual public bool HasTheBall() { return false; }
            /// <summary>
            /// This is the only permissive default in the ball group: without an override, an
            /// avatar is always considered able to catch.
            /// </summary>
            virtual public bool IsAbleToCatchBall() { return true; }
            virtual public void DropBall(IBall ball) { }
            virtual public bool IsBallControlled() { return false; }
            virtual public bool IsControllingBall() { return false; }
            virtual public void ControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, EAction nextAction) { }
            #endregion

            #region Shoot Method
            virtual public bool IsReadyToPrepareShoot() { return false; }
            virtual public void PrepareShoot(float angleBetweenDirAndGoalCenter, float gaugePercent) { }
            /// <summary>
            /// The out parameters must be assigned on every path, so the default fills them with
            /// neutral values: zero vectors, an accuracy of 1, and a returned cone value of 0.
            /// </summary>
            virtual public float ComputeShootCone(out Vector3 leftPos, out Vector3 rightPos, out Vector3 topPos, out float accuracy)
            {
                leftPos = Vector3.zero;
                rightPos = Vector3.zero;
                topPos = Vector3.zero;
                accuracy = 1.0f;
                
                return 0;
            }
            virtual public void Shoot() { }
            /// <summary>
            /// The ref parameters let an override adjust the caller's timing and direction; the
            /// default leaves them as they were and refuses the shoot.
            /// </summary>
            virtual public bool AskedForShoot(IAvatar shooter, EShootType shootType, ref float time, ref Vector3 direction) { return false; }
            /// <summary>
            /// The default leaves every ref value unchanged, so the caller's shoot data passes
            /// through as given.
            /// </summary>
            virtual public void Shooted(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType) { }
            #endregion

            #region Pass Method
            virtual public bool IsReadyToPreparePass() { return false; }
            /// <summary>
            /// The pass destination is passed by ref so an overriding component can redirect the
            /// pass; the default leaves it unchanged.
            /// </summary>
            virtual public void PreparePass(ref IAvatar passDestination, float gaugePercent, EPassType passType) { }
            virtual public void Pass() { }
            //Receiver Ball's receiving behaviour
            virtual public void AskedForPass(IAvatar passSender, float gaugePercent, ref float time, ref Vector3 position, ref Vector3 ballPosition, ref EPassType passType) { }
            //BallHolder Ball's passing behaviour
            virtual public void Passed(ref IAvatar passDestination, ref Vector3 ballDestination, ref Vector3 receiverPosition, ref float time, ref float gaugePercent, ref EPassType passType) { }
            /// <summary>
            /// Unlike its neighbours this is declared public virtual, but it has the same effect:
            /// an empty default.
            /// </summary>
            public virtual void MissControlPass() { }
            #endregion

            #region Tackle Method
            /// <summary>
            /// No tackle is possible by default. The offset at 186 is Vector3.zero, so callers that
            /// add it to a position get that position back.
            /// </summary>
            virtual public bool IsReadyToTackle() { return false; }
            virtual public bool IsTackling() { return false; }
            virtual public bool IsTackleDangerous() { return false; }
            virtual public Vector3 GetTacklePositionOffest() { return Vector3.zero; }
            virtual public void Tackle(Vector3 direction) { }
            #endregion

            #region Dribble Method
            virtual public bool IsReadyToDribble() { return false; }
            virtual public void Dribble(Vector3 direction) { }
            virtual public bool IsDribbling() { return false; }
            virtual public bool IsDribbleEvent(AvatarFinishedActionObservable observableObject) { return false; }
            virtual public bool IsDribbleInvincible() { return false; }
            /// <summary>
            /// This returns the owning avatar's own team through Avatar.Team, so it needs the
            /// avatar and its team to be set.
            /// </summary>
            virtual public ETeam GetDribble() { return Avatar.Team.TeamEnum; }
            #endregion

            #region FallOnContact Method
            virtual public void FallOnContact(Vector3 direction) { }
            virtual public bool IsFalling() { return false; }
            virtual public bool IsProjectable() { return false; }
            #endregion

            #region Referee Method
            virtual public void MarkTheFoul() { }
            virtual public bool IsMarkingTheFoul() { return false; }
            virtual public bool IsGoalKeeper() { return false; }
            #endregion

            #region Diving/BlockingFeet Method
            virtual public bool IsDiving() { return false; }
            virtual public bool IsBlocking() { return false; }
            #endregion

            #region SpecialSkill Methods
            virtual public bool HasBallInHands() { return false; }
            virtual public bool HasSpecialSkill(EAction skill) { return false; }
            /// <summary>
            /// The default returns ETeam.Count instead of a real team member.
            /// </summary>
            virtual public ETeam SpecialSkillAvailable() { return ETeam.Count; }
            virtual public void SetSpecialSkillActive(bool active) { }
            virtual public bool IsReadyToPrepareSpecialSkill(EAction skill) { return false; }
            virtual public void PrepareSpecialSkillShoot(float angleBetweenDirAndGoalCenter, float gaugePercent) { }
            virtual public void PrepareSpecialSkillPass(IAvatar passDestination, float gaugePercent, bool center) { }
            virtual public void PrepareSpecialSkillDribble(Vector3 direction) { }
            virtual public void PrepareSpecialSkillTackle(Vector3 direction) { }
            virtual public void PrepareSpecialSkillAction() { }
            virtual public void SpecialSkill(Vector3 direction) { }
            virtual public void SpecialSkillShootDone(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType) { }
            virtual public void SpecialSkillPassDone(ref IAvatar passDestination, ref Vector3 passDirection, ref float time, ref float gaugePercent, ref float minSpeed, ref bool center) { }
            virtual public void SpecialSkillDribbleDone() { }
            virtual public void SpecialSkillTackleDone() { }
            virtual public void SpecialSkillActionDone() { }
            virtual public bool IsInSpecialSkill() { return false; }
            #endregion

            #region ActorBehavior Method
            virtual public void Vanish() { }
            virtual public void Stun() { }
            virtual public void Curtsy() { }
            #endregion

            #region PlayAnimation Methods
            virtual public void PlayAnimation(EAnimatorState animState) { }
            virtual public bool IsPlayingAnimation(string animationClipName, int indexLayer) { return false; }
            virtual public void SetAnimatorState(EAnimatorState state) { }
            /// <summary>
            /// Returning this ends a decorator unwrap at this component, since nothing sits beneath
            /// it.
            /// </summary>
            virtual public IAvatarComponent RemoveDecorator() { return this; }
            #endregion

            virtual public void DebugAvatar(EAvatarCapacity debug, bool active) {}
            /// <summary>
            /// Like IsAbleToCatchBall, this defaults to permissive: without an override, the avatar
            /// may always orient.
            /// </summary>
            virtual public bool CanOrient() { return true;  }



            #endregion

            #region IAvatarComponent Implementation.

            /// <summary>
            /// All three anchor positions fall back to the avatar's own position, so catch and hand
            /// positions coincide until a subclass overrides them.
            /// </summary>
            virtual public Vector3 CatchPosition
            {
                get { return Avatar.Position;  }
            }

            virtual public Vector3 LeftHandPosition
            {
                get { return Avatar.Position;  }
            }

            virtual public Vector3 RightHandPosition
            {
                get { return Avatar.Position;  }
            }
            
            /// <summary>
            /// The setter discards the value and the getter always reads false, so assigning this
            /// has no effect unless it is overridden.
            /// </summary>
            virtual public bool CanMarkTheFoul

            {
                get { return false; }
                set { }
            }

            virtual public EAnimatorState AnimatorState
            {
                // With no animator handled here, the state reads as the Count member of
                // EAnimatorState.
                get { return EAnimatorState.Count; }
            }

            virtual public void SelectPlayer(bool select) { }

            virtual public void SetControllerColor(Color controllerColor) { }

            virtual public void CollisionWithAvatar(Avatar otherAvatar) { }
            #endregion

            #region PausableImplementation

            /**
              * @see JalbeVio.Pause.IPausable::Pause
              */
            virtual public object[] Pause(object layer)
            {
                // This returns null as the saved pause state, and Resume at 307 ignores both its
                // arguments, so by default pausing keeps no state.
                return null;
            }

            /**
              * @see JalbeVio.Pause.IPausable::Resume
              */
            virtual public void Resume(object[] param, object layer)
            {
                return;
            }

            #endregion

            #region AvatarImplementation

            virtual public void Register(object layer)
            {
                // Because the class implements IPausable, the as-cast always yields this same
                // object and never null.
                Singleton<PauseManager>.Instance.RegisterObject(this as IPausable, layer);
            }

            virtual public void Unregister()
            {
                // This is called from ShutDown, before the base teardown.
                Singleton<PauseManager>.Instance.UnregisterObject(this as IPausable);
            }

            #endregion

            #region Builders

            /// <summary>
            /// Abstract class for AvatarComponent Builders.
            /// </summary>
            public abstract class Builder
            {
                /// <summary>
                /// Abstract expectation for the Build function of the AvatarComponent Builders.
                /// </summary>
                /// <param name="avatar">The Avatar to decorate.</param>
                public abstract AAvatarComponentBase<SubclassType> Build(Avatar avatar);
            }
            #endregion

            #region Utilities
            /// <summary>
            /// Gets the avatar.
            /// </summary>
            /// <value>The avatar.</value>
            public Avatar Avatar { get { return BehaviourTyped; } }
            #endregion
        }
    }
}
