/*
 * Declares the PassToTen player avatar. Its properties match the Metegol avatar contract, but it
 * lacks PrepareShoot, ComputeShootCone, Shoot, AskedForShoot and IsShooting. PreparePass takes the
 * destination by ref with an EPassType instead of a center flag, and ControlBall and
 * IsPlayingAnimation have no default arguments. Types such as AiAvatar, ITeam and IBall resolve
 * through the PassToTen namespaces.
 */
using System;
using UnityEngine;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Debug;
using Sports.Actor;
using Sports.Observation;
using PassToTen.Ai;
using PassToTen.Ball;
using PassToTen.Observation;
using PassToTen.Steering;
using PassToTen.Team;
using JalbeVio.Anim;

namespace PassToTen.Avatar
{
    /// <summary>
    /// Implementers also observe CatchBallEvent and ActorChangeOwnerEvent through the
    /// IObjectObserver bases.
    /// </summary>
    public interface IAvatar : IObjectObserver<CatchBallEvent>, IObjectObserver<ActorChangeOwnerEvent>, IActorBase, Sports.Avatar.IAvatar
    {
        #region Setter/Getter
        Renderer BodyRenderer { get; }
        AvatarVehicle Vehicle { get; }
        Mecanimator Animator { get; }
        Transform RightFoot { get; }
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
        /// <summary>
        /// passDestination is ref, so the callee may replace the caller's chosen receiver, and the
        /// pass kind comes in as an EPassType.
        /// </summary>
        void PreparePass(ref IAvatar passDestination, float gaugePercent, EPassType passType);
        void Pass();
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
        /// nextAction has no default, so every caller must supply it.
        /// </summary>
        void ControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, EAction nextAction);
        
        // finisher :
        void MarkTheFoul();
        bool IsMarkingTheFoul();
        bool IsGoalKeeper();
        bool IsDiving();
        bool IsBlocking();
        bool HasBallInHands();
        bool HasSpecialSkill(EAction skill);
        ETeam SpecialSkillAvailable();
        void RegisterSpecialSkill(ETeam specialSkill);
        void ResetSpecialSkill();
        void ResetSpecialSkillComponent();
        /// <summary>
        /// Special-skill shoot preparation stays even though the regular shooting members are
        /// absent.
        /// </summary>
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
        /// <summary>
        /// Inside PassToTen.Avatar, EAnimatorState resolves to this namespace's enum before any
        /// using directive is consulted.
        /// </summary>
        void PlayAnimation(EAnimatorState animState);
        /// <summary>
        /// indexLayer must be passed explicitly; no default applies through this interface.
        /// </summary>
        bool IsPlayingAnimation(string animationClipName, int indexLayer);
        void SetDefaultBehaviour<ComponentClass>(AAvatarComponentBase<ComponentClass>.Builder componentBuilder) where ComponentClass : AAvatarComponentBase<ComponentClass>;
        void DecorateBehaviour<DecoratorClass, BuilderSubclass>(
            AAvatarDecoratorBase<DecoratorClass>.Builder<BuilderSubclass> decoratorBuilder)
            where DecoratorClass : AAvatarDecoratorBase<DecoratorClass>
            where BuilderSubclass : AAvatarDecoratorBase<DecoratorClass>.Builder<BuilderSubclass>;
        /// <summary>
        /// Takes a System.Type, so the generic constraints of the overload above are not checked at
        /// compile time.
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
        /// These register other observers on this avatar, the reverse of the observer bases.
        /// </summary>
        void AddChangeOwnerObserver(IObjectObserver<ActorChangeOwnerEvent> observer);
        void AddAvatarActionObserver(IObjectObserver<AvatarActionEvent> observer);
        #endregion

        #region sound
        void GiveBallSound();
        #endregion
    }
}
