/*
 * Declares further avatar operations over the same IActorBase and Sports.Avatar.IAvatar bases,
 * without the observer interfaces. Next to commands shared with IAvatar it adds Idle, a CatchBall
 * overload with ref transform, time and rotation values, and the completion methods Shooted,
 * Passed and SpecialSkill...Done, none of which IAvatar declares. Every member is a void method;
 * there are no queries or properties.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Debug;
using Sports.Actor;
using Metegol.Ball;

namespace Metegol.Avatar
{
    public interface IAvatarPrivate : IActorBase, Sports.Avatar.IAvatar
    {
        void Reset();
        void CancelAllActions();
        void Idle();
        void Move(Vector3 direction, EMoveType moveType);
        /// <summary>
        /// Overloads CatchBall(IBall) below; this form has the same ref parameters as
        /// IAvatarComponent.CatchBallInto.
        /// </summary>
        void CatchBall(ref Transform inTransform, ref float animationTime, ref bool canRotate);
        void CatchBall(IBall ball);
        void DropBall(IBall ball);
        void PrepareShoot(float angleBetweenDirAndGoalCenter, float gaugePercent);
        void Shoot();
        /// <summary>
        /// Shooted and Passed return their results only through ref parameters, since both are
        /// void.
        /// </summary>
        void Shooted(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType);
        void PreparePass(IAvatar passDestination, float gaugePercent, bool center);
        void Pass();
        void Passed(ref IAvatar passDestination, ref Vector3 ballDestination, ref Vector3 receiverPosition, ref float time, ref float gaugePercent, ref EPassType passType);
        void Tackle(Vector3 direction);
        void Dribble(Vector3 direction);
        void FallOnContact(Vector3 direction);
		void PrepareSpecialSkillShoot(float angleBetweenDirAndGoalCenter, float gaugePercent); // forSpecialSkill only
		void PrepareSpecialSkillPass(IAvatar passDestination, float gaugePercent, bool center); // forSpecialSkill only
		void PrepareSpecialSkillDribble(Vector3 direction); // forSpecialSkill only
		void PrepareSpecialSkillTackle(Vector3 direction); // forSpecialSkill only
        void PrepareSpecialSkillAction();
		void SpecialSkill(Vector3 direction);
		/// <summary>
		/// The special-skill completion methods have the same ref parameter lists as their
		/// IAvatarComponent counterparts.
		/// </summary>
		void SpecialSkillShootDone(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType); // forSpecialSkill only
		void SpecialSkillPassDone(ref IAvatar passDestination, ref Vector3 passDirection, ref float time, ref float gaugePercent, ref float minSpeed, ref bool center); // forSpecialSkill only
		void SpecialSkillDribbleDone(); // forSpecialSkill only
		void SpecialSkillTackleDone(); // forSpecialSkill only
		void SpecialSkillActionDone(); // forSpecialSkill only
        void PlayAnimation(EAnimatorState animState);
        void DebugAvatar(EAvatarCapacity debug, bool active);
        void SelectPlayer(bool select);
        void SetControllerColor(Color controllerColor);
    }
}
