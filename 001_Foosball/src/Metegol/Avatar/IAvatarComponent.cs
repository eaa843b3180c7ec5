/*
 * Declares the per-avatar behaviour component contract. It extends IActorComponent and points back
 * to the concrete Avatar class. Next to the commands it has readiness queries for idle, move,
 * shoot, pass, tackle, dribble and special skills, plus completion methods (Shooted, Passed,
 * SpecialSkill...Done) whose ref parameters hand the action's values back to the caller. Animator
 * state is read through AnimatorState and written through SetAnimatorState. RemoveDecorator
 * returns an IAvatarComponent rather than void, so the caller receives the component that remains
 * after the removal.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Debug;
using Sports.Actor;
using Metegol.Ball;
using Metegol.Observation;

namespace Metegol.Avatar
{
    public interface IAvatarComponent : IActorComponent
    {
        #region Setter/Getter
        /// <summary>
        /// Typed as the concrete Avatar class, not IAvatar, so implementers can reach members
        /// outside the public interface.
        /// </summary>
        Avatar Avatar { get; }
        Vector3 CatchPosition { get; }
        /// <summary>
        /// Hand positions are exposed only here; IAvatar offers just CatchPosition.
        /// </summary>
        Vector3 LeftHandPosition { get; }
        Vector3 RightHandPosition { get; }
        EAnimatorState AnimatorState { get; }
        bool CanMarkTheFoul { get; set; }
        #endregion
        #region public method
        void Reset();
        void CancelAllActions();
        void ResetGoal();
        bool IsReadyToIdle();
        void Idle();
        bool IsReadyToMove();
        bool IsTurningBack();
        bool IsInField();
        void Move(Vector3 direction, EMoveType moveType);
        void Orient(Vector3 direction);
        void Orient(Vector3 direction, float rotationSpeed);
        float ComputeSpeed();
        void SetHasBall(bool hasBall);
        /// <summary>
        /// All three arguments are ref, so the caller's transform, animation time and rotation flag
        /// may be replaced; the transform and time have the same types that IBall.TookMove accepts.
        /// </summary>
        void CatchBallInto(ref Transform inTransform, ref float animationTime, ref bool canRotate);
        bool HasTheBall();
        bool IsAbleToCatchBall();
        void DropBall(IBall ball);
        bool IsReadyToPrepareShoot();
        void PrepareShoot(float angleBetweenDirAndGoalCenter, float gaugePercent);
        float ComputeShootCone(out Vector3 leftPos, out Vector3 rightPos, out Vector3 topPos, out float accuracy);
        void Shoot();
        bool AskedForShoot(IAvatar shooter, EShootType shootType, ref float time, ref Vector3 direction);
        /// <summary>
        /// Returns direction, gauge, time and shoot type through four ref parameters, the same
        /// shape as SpecialSkillShootDone.
        /// </summary>
        void Shooted(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType);
        bool IsReadyToPreparePass();
        void PreparePass(IAvatar passDestination, float gaugePercent, bool center);
        void AskedForPass(IAvatar passSender, float gaugePercent, ref float time, ref Vector3 position, ref Vector3 ballPosition, 
            ref EPassType passType);
        void Pass();
        /// <summary>
        /// Six ref parameters carry the pass target avatar, ball destination, receiver position,
        /// time, gauge and pass type back to the caller.
        /// </summary>
        void Passed(ref IAvatar passDestination, ref Vector3 ballDestination, ref Vector3 receiverPosition, ref float time, 
            ref float gaugePercent, ref EPassType passType);
        void MissControlPass();
        bool IsReadyToTackle();
        bool IsTackling();
        bool IsTackleDangerous();
        void Tackle(Vector3 direction);
        Vector3 GetTacklePositionOffest();
        bool IsReadyToDribble();
        void Dribble(Vector3 direction);
        /// <summary>
        /// Decides from an AvatarFinishedActionObservable whether that finished action belongs to a
        /// dribble.
        /// </summary>
        bool IsDribbleEvent(AvatarFinishedActionObservable observableObject);
        bool IsDribbling();
        bool IsDribbleInvincible();
        ETeam GetDribble();
        void FallOnContact(Vector3 direction);
        bool IsFalling();
        bool IsProjectable();
        bool IsBallControlled();
        bool IsControllingBall();
        /// <summary>
        /// Unlike the Metegol IAvatar declaration, nextAction has no default here, so every call
        /// through this interface must pass it.
        /// </summary>
        void ControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime,  bool fromPass, EAction nextAction);
        void MarkTheFoul();
        bool IsMarkingTheFoul();
        bool IsGoalKeeper();
        bool IsDiving();
        bool IsBlocking();
        bool HasBallInHands();
        bool HasSpecialSkill(EAction skill);
        void SetSpecialSkillActive(bool active);
        bool IsReadyToPrepareSpecialSkill(EAction skill);
        ETeam SpecialSkillAvailable();
        void PrepareSpecialSkillShoot(float angleBetweenDirAndGoalCenter, float gaugePercent); // forSpecialSkill only
        void PrepareSpecialSkillPass(IAvatar passDestination, float gaugePercent, bool center); // forSpecialSkill only
        void PrepareSpecialSkillDribble(Vector3 direction); // forSpecialSkill only
        void PrepareSpecialSkillTackle(Vector3 direction); // forSpecialSkill only
        void PrepareSpecialSkillAction();
        void SpecialSkill(Vector3 direction);
        void SpecialSkillShootDone(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType); // forSpecialSkill only
        /// <summary>
        /// Differs from Passed: it gives a pass direction instead of a ball destination, and a
        /// minimum speed and center flag instead of receiver position and pass type.
        /// </summary>
        void SpecialSkillPassDone(ref IAvatar passDestination, ref Vector3 passDirection, ref float time, ref float gaugePercent, 
            ref float minSpeed, ref bool center); // forSpecialSkill only
        void SpecialSkillDribbleDone(); // forSpecialSkill only
        void SpecialSkillTackleDone(); // forSpecialSkill only
        void SpecialSkillActionDone(); // forSpecialSkill only
        bool IsInSpecialSkill();
        void Vanish();
        void Stun();
        void Curtsy();
        void PlayAnimation(EAnimatorState animState);
        bool IsPlayingAnimation(string animationClipName, int indexLayer);
        void SetAnimatorState(EAnimatorState state);
        void DebugAvatar(EAvatarCapacity debug, bool active);
        IAvatarComponent RemoveDecorator();
        bool CanOrient();
        void SelectPlayer(bool select);
        void SetControllerColor(Color controllerColor);
        /// <summary>
        /// Takes the concrete Avatar that was hit, not an IAvatar.
        /// </summary>
        void CollisionWithAvatar(Avatar otherAvatar);
        #endregion
    }
}
