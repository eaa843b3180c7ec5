/*
 * Declares the public contract of a Metegol player avatar. It combines the shared actor and
 * sports-avatar interfaces with properties for rendering, steering, animation, team, AI and stats.
 * Its actions cover moving, catching, shooting, passing, tackling, dribbling, falling, ball
 * control, foul marking and special skills, and many of them pair a command with an Is... query
 * over the same state. Behaviour is plugged in through SetDefaultBehaviour and DecorateBehaviour,
 * whose generic constraints tie each builder to its own component or decorator class.
 */
using System;
using UnityEngine;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Debug;
using Sports.Actor;
using Sports.Observation;
using Metegol.Ai;
using Metegol.Ball;
using Metegol.Observation;
using Metegol.Steering;
using Metegol.Team;
using JalbeVio.Anim;

namespace Metegol.Avatar
{
    /// <summary>
    /// Implementers must also handle CatchBallEvent and ActorChangeOwnerEvent through the two
    /// IObjectObserver bases, so an avatar can be registered directly as an observer of those
    /// events.
    /// </summary>
    public interface IAvatar : IObjectObserver<CatchBallEvent>, IObjectObserver<ActorChangeOwnerEvent>, IActorBase, Sports.Avatar.IAvatar
    {
        #region Setter/Getter
        Renderer BodyRenderer { get; }
        AvatarVehicle Vehicle { get; }
        Mecanimator Animator { get; }
        Transform RightFoot { get; }
        /// <summary>
        /// Post, AiBrain, Team, AvatarEnum and IsLeftSide have setters, unlike the rendering,
        /// steering and stat members, so they can be reassigned after the avatar exists.
        /// </summary>
        EPost Post { get; set; }
        AiAvatar AiBrain { get; set; }
        ITeam Team { get; set; }
        EAvatar AvatarEnum { get; set; }
        bool IsLeftSide { get; set; }
        float CurrentSpeed { get; }
        Vector3 CatchPosition { get; }
        bool CanMarkTheFoul { get; set; }
        bool Visible { get; }
        float MoveEasinessCoef { get; set; }
        float MoveMalus { get; set; }
        float Acceleration { get; }
        AvatarStats Stats { get; }
        #endregion
        
        #region public method
        void Reset();
        void CancelAllActions();
        void Move(Vector3 direction, EMoveType moveType);
        void Orient(Vector3 direction);
        void Orient(Vector3 direction, float rotationSpeed);
        bool IsMoving();
        bool IsTurningBack();
        bool IsInField();
        void CatchBall(IBall ball);
        void DropBall(IBall ball);
        bool HasTheBall();
        bool IsAbleToCatchBall();
        void PrepareShoot(float angleBetweenDirAndGoalCenter, float gaugePercent);
        /// <summary>
        /// Besides the float it returns, every implementation must assign all four out values (the
        /// left, right and top cone positions and an accuracy), as C# requires for out parameters.
        /// </summary>
        float ComputeShootCone(out Vector3 leftPos, out Vector3 rightPos, out Vector3 topPos, out float accuracy);
        void Shoot();
        /// <summary>
        /// time and direction are passed by ref, so the callee sees the caller's values and may
        /// overwrite them in place, next to the bool it returns.
        /// </summary>
        bool AskedForShoot(IAvatar shooter, EShootType shootType, ref float time, ref Vector3 direction);
        bool IsShooting();
        void PreparePass(IAvatar passDestination, float gaugePercent, bool center);
        void Pass();
        /// <summary>
        /// Same ref pattern as AskedForShoot, but void: time, position, ballPosition and passType
        /// all come back through the caller's own variables.
        /// </summary>
        void AskedForPass(IAvatar passSender, float gaugePercent, ref float time, ref Vector3 position, ref Vector3 ballPosition, 
            ref EPassType passType);
        bool IsPassing();
        bool IsCentering();
        bool IsClearing();
        void MissControlPass();
        void Tackle(Vector3 direction);
        bool IsTackling();
        bool IsTackleDangerous();
        Vector3 GetTacklePositionOffest();
        void Dribble(Vector3 direction);
        bool IsDribbling();
        bool IsDribbleInvincible();
        ETeam GetDribble();
        
        // fall :
        void FallOnContact();
        void FallOnContact(Vector3 direction);
        bool IsFalling();
        bool IsProjectable();
        
        // step :
        bool IsControllingBall();
        bool IsBallControlled();
        /// <summary>
        /// nextAction falls back to EAction.None only when the call binds to this interface,
        /// because C# takes optional values from the declaration the compiler resolves.
        /// </summary>
        void ControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, EAction nextAction = EAction.None);
        
        // finisher :
        void MarkTheFoul();
        bool IsMarkingTheFoul();
        bool IsGoalKeeper();
        bool IsDiving();
        bool IsBlocking();
        bool HasBallInHands();
        bool HasSpecialSkill(EAction skill);
        /// <summary>
        /// Special skills travel as ETeam values: this method and GetDribble return one, and
        /// RegisterSpecialSkill and ActivateSkill take one.
        /// </summary>
        ETeam SpecialSkillAvailable();
        void RegisterSpecialSkill(ETeam specialSkill);
        void ResetSpecialSkill();
        void ResetSpecialSkillComponent();
        void PrepareSpecialSkillShoot(float angleBetweenDirAndGoalCenter, float gaugePercent);
        void PrepareSpecialSkillPass(IAvatar passDestination, float gaugePercent, bool center);
        void PrepareSpecialSkillDribble(Vector3 direction);
        void PrepareSpecialSkillTackle(Vector3 direction);
        void PrepareSpecialSkillAction();
        bool SpecialSkillActive();
        void SpecialSkill(Vector3 direction);
        void Vanish();
        bool IsVanished();
        void Stun();
        bool IsStunned();
        void Curtsy();
        bool IsCurtsying();
        void PlayAnimation(EAnimatorState animState);
        bool IsPlayingAnimation(string animationClipName, int indexLayer = 0);
        /// <summary>
        /// The self-referencing constraint ties the builder to the component class it builds, so a
        /// builder for another component type does not compile here.
        /// </summary>
        void SetDefaultBehaviour<ComponentClass>(AAvatarComponentBase<ComponentClass>.Builder componentBuilder) where ComponentClass : AAvatarComponentBase<ComponentClass>;
        void DecorateBehaviour<DecoratorClass, BuilderSubclass>(
            AAvatarDecoratorBase<DecoratorClass>.Builder<BuilderSubclass> decoratorBuilder)
            where DecoratorClass : AAvatarDecoratorBase<DecoratorClass>
            where BuilderSubclass : AAvatarDecoratorBase<DecoratorClass>.Builder<BuilderSubclass>;
        /// <summary>
        /// Because this overload takes the builder as a System.Type, the choice is made at run time
        /// and the generic constraints above are not checked.
        /// </summary>
        void DecorateBehaviour(System.Type decoratorBuilderType);
        bool IsPerformingAction();
        #endregion

        #region debug
        void DebugAvatar(EAvatarCapacity debug, bool active);
        void SelectPlayer(bool select); 
        void SetControllerColor(Color controllerColor);
        #endregion

        #region skill
        void ActivateSkill(ETeam skill, bool activate);
        #endregion
        
        #region Weak ref observer add
        /// <summary>
        /// These register other observers on this avatar, the reverse of the IObjectObserver bases,
        /// which make the avatar itself an observer.
        /// </summary>
        void AddChangeOwnerObserver(IObjectObserver<ActorChangeOwnerEvent> observer);
        void AddAvatarActionObserver(IObjectObserver<AvatarActionEvent> observer);
        #endregion

        #region sound
        void GiveBallSound();
        #endregion
    }
}
