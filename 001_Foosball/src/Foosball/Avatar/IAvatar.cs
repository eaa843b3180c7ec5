using UnityEngine;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Debug;
using Sports.Actor;
using Sports.Observation;
using Foosball.Ai;
using Foosball.Ball;
using Foosball.Observation;
using Foosball.Steering;
using Foosball.Team;

namespace Foosball.Avatar
{
    /// <summary>
    /// Player contract, met by the Avatar and by the AvatarDirector that drives it: what the AI,
    /// the rules, the human controllers and the game ask of a player. It is also a generic sports
    /// actor and avatar.
    /// </summary>
    public interface IAvatar : IActorBase, Sports.Avatar.IAvatar
    {
        #region Setter/Getter
        AvatarVehicle Vehicle { get; }
        Transform RightFoot { get; }
        EPost Post { get; set; }
        AiAvatar AiBrain { get; set; }
        ITeam Team { get; set; }
        EAvatar AvatarEnum { set; }
        bool IsLeftSide { get; set; }
        float CurrentSpeed { get; }
        Vector3 CatchPosition { get; }
        bool CanMarkTheFoul { get; }
        /// <summary>
        /// The Avatar gives its base visibility here through an explicit implementation.
        /// </summary>
        bool Visible { get; }
        float MoveEasinessCoef { set; }
        float MoveMalus { set; }
        AvatarStats Stats { get; }
        #endregion

        #region public method
        void Reset();
        void CancelAllActions();
        void Move(Vector3 direction, EMoveType moveType);
        void Orient(Vector3 direction, float rotationSpeed);
        bool IsMoving();
        bool IsTurningBack();
        void CatchBall(IBall ball);
        void DropBall(IBall ball);
        bool HasTheBall();
        bool IsAbleToCatchBall();
        void PrepareShoot(float angleBetweenDirAndGoalCenter, float gaugePercent);
        float ComputeShootCone(out Vector3 leftPos, out Vector3 rightPos, out Vector3 topPos, out float accuracy);
        void Shoot();
        bool AskedForShoot(IAvatar shooter, EShootType shootType, ref float time, ref Vector3 direction);
        bool IsShooting();
        void PreparePass(IAvatar passDestination, float gaugePercent, bool center);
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
        void FallOnContact(Vector3 direction);
        bool IsFalling();
        bool IsProjectable();

        // step :
        bool IsControllingBall();
        bool IsBallControlled();
        /// <summary>
        /// With no next action (None) the avatar only takes the ball.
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
        ETeam SpecialSkillAvailable();
        void RegisterSpecialSkill(ETeam specialSkill);
        void ResetSpecialSkill();
        void ResetSpecialSkillComponent();
        void PrepareSpecialSkillPass(IAvatar passDestination, float gaugePercent, bool center);
        void PrepareSpecialSkillAction();
        bool SpecialSkillActive();
        void Vanish();
        bool IsVanished();
        void Stun();
        bool IsStunned();
        void Curtsy();
        bool IsPlayingAnimation(string animationClipName, int indexLayer = 0);
        void DecorateBehaviour<DecoratorClass, BuilderSubclass>(
            AAvatarDecoratorBase<DecoratorClass>.Builder<BuilderSubclass> decoratorBuilder)
            where DecoratorClass : AAvatarDecoratorBase<DecoratorClass>
            where BuilderSubclass : AAvatarDecoratorBase<DecoratorClass>.Builder<BuilderSubclass>;
        /// <summary>
        /// The builder type is looked up by name at run time (team dribble, special skill).
        /// </summary>
        void DecorateBehaviour(System.Type decoratorBuilderType);
        bool IsPerformingAction();
        bool IsHuman();
        /// <summary>
        /// Takes its own and the opponent goal again, once the teams have switched sides.
        /// </summary>
        void ResetGoal();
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
        void AddChangeOwnerObserver(IObjectObserver<ActorChangeOwnerEvent> observer);
        void AddAvatarActionObserver(IObjectObserver<AvatarActionEvent> observer);
        #endregion

        #region sound
        void GiveBallSound();
        #endregion
    }
}
