namespace Metegol.Avatar
{
    using System;
    using UnityEngine;
    using Sports.Avatar;
    using static MelvoNia.Constants.Game;
    using MelvoNia.Constants.Debug;
    using JalbeVio;
    using Metegol.Ball;
    using Metegol.Team;

    // L'avatar proxy est la décoratrice de l'avatar pour permettre de l'influencer.
    public class AvatarProxy<ToProxyInterface> : AAvatarProxy<IAvatarPrivate, ToProxyInterface>, IAvatarPrivate where ToProxyInterface : Sports.Actor.IActorBase
    {
        /// <summary>
        /// Decorator with do-nothing defaults. A concrete proxy overrides only the hooks it wants
        /// to influence. Every ref parameter (CatchBall, Shooted, Passed, SpecialSkillShootDone,
        /// SpecialSkillPassDone) passes back to the caller whatever the override writes into it.
        /// Leaving a ref untouched keeps the caller's value, so the default here changes nothing.
        /// </summary>
        public AvatarProxy()
        {}

        /// <summary>
        /// Overrides of Reset should keep the base.Reset() call, so that the reset done by
        /// AAvatarProxy still runs under any extra reset logic.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
        }

        /// <summary>
        /// Cancels all actions.
        /// </summary>
        public virtual void CancelAllActions()
        {}

        /// <summary>
        /// Idle this instance.
        /// </summary>
        public virtual void Idle()
        {
        }

        /// <summary>
        /// Move in the specified direction.
        /// </summary>
        /// <param name="direction">Direction.</param>
        public virtual void Move(Vector3 direction, EMoveType moveType)
        {}

		/// <summary>
		/// Catch the ball by the avatar.
		/// </summary>
        /// <param name="inTransform">The transform of the ball. Can be modified by target to change the ball parent</param>
        /// <param name="animationTime">Applies a malus on the catch speed (only for goal keepers) </param>
		public virtual void CatchBall(ref Transform inTransform, ref float animationTime, ref bool canRotate)
        {}

		/// <summary>
		/// The director hands the caught ball to each attached actor; a proxy ignores it.
		/// </summary>
		public virtual void CatchBall(Metegol.Ball.IBall ball)
        {}

		/// <summary>
		/// Drop the ball by the avatar.
		/// </summary>
		public virtual void DropBall(Metegol.Ball.IBall ball)
        {}

        /// <summary>
        /// Prepare the shoot.
        /// </summary>
        /// <param name="angleBetweenDirAndGoalCenter">Angle between dir and goal center.</param>
        /// <param name="gaugePercent">The percentage of the gauge to test.</param>
        public virtual void PrepareShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
        {}

        /// <summary>
        /// Shoot in last prepared direction.
        /// </summary>
        public virtual void Shoot()
        {}

		/// <summary>
		/// If the shoot direction is allowed by the implementation, the direction can be modified
		/// </summary>
        /// <param name="shootDirection">direction that can be modified.</param>
        /// <param name="gaugePercent">The percentage of the gauge tested.</param>
        /// <param name="time">Time of the action.</param>
        /// <param name="shootType">Type of shoot.</param>
		public virtual void Shooted(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType)
        {}

        /// <summary>
        /// Prepare the pass.
        /// </summary>
        /// <param name="passDestination">Pass destination.</param>
        /// <param name="gaugePercent">The percentage of the gauge to test.</param>
        /// <param name="center">Can use the center avatar.</param>
        public virtual void PreparePass(IAvatar passDestination, float gaugePercent, bool center)
        {}

        /// <summary>
        /// Pass the ball to a destination.
        /// </summary>
        public virtual void Pass()
        {}

		/// <summary>
		/// If the pass is allowed by the implementation, modify the destination.
		/// </summary>
        /// <param name="passDestination">Avatar destination to modif pass to.</param>
        /// <param name="ballDestination">The position of the ball destination to modif pass to.</param>
        /// <param name="receiverPosition">The position of the receiver to modif pass to.</param>
        /// <param name="time">time of pass.</param>
        /// <param name="gaugePercent">gauge percent of the power.</param>
        /// <param name="passType">Type of pass.</param>
		public virtual void Passed(ref IAvatar passDestination, ref Vector3 ballDestination, ref Vector3 receiverPosition, ref float time, ref float gaugePercent, ref EPassType passType)
        {}

		/// <summary>
		/// Tackle the specified direction.
		/// </summary>
		/// <param name="direction">Direction de la tackle.</param>
		public virtual void Tackle(Vector3 direction)
        {}

		/// <summary>
		/// Called to fall when a contact is made between two players
		/// </summary>
		public virtual void FallOnContact(Vector3 direction)
		{}

		/// <summary>
		/// Dribble into the specified direction.
		/// </summary>
		/// <param name="direction">Direction.</param>
		public virtual void Dribble(Vector3 direction)
        {}

		/// <summary>
		/// Preparations the of the special skill on shoot.
		/// </summary>
        /// <param name="angleBetweenDirAndGoalCenter">Angle between dir and goal center.</param>
        /// <param name="gaugePercent">The percentage of the gauge to test.</param>
        public virtual void PrepareSpecialSkillShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
        {}

        /// <summary>
        /// Preparations the of the special skill on pass.
        /// </summary>
        /// <param name="passDestination">Pass destination.</param>
        /// <param name="gaugePercent">The percentage of the gauge to test.</param>
        /// <param name="center">Can use the center avatar.</param>
        public virtual void PrepareSpecialSkillPass(IAvatar passDestination, float gaugePercent, bool center)
        {}

		/// <summary>
		/// Preparations the of the special skill on dribble.
		/// </summary>
        /// <param name="direction">Direction.</param>
        public virtual void PrepareSpecialSkillDribble(Vector3 direction)
        {}

		/// <summary>
		/// Preparations the of the special skill on tackle.
		/// </summary>
        /// <param name="direction">Direction.</param>
        public virtual void PrepareSpecialSkillTackle(Vector3 direction)
        {}

        /// <summary>
        /// Preparations of the special skill.
        /// </summary>
        public virtual void PrepareSpecialSkillAction()
        {}

		/// <summary>
		/// Special skill in the specified direction.
		/// </summary>
		/// <param name="direction">Direction.</param>
		public virtual void SpecialSkill(Vector3 direction)
        {}

		/// <summary>
		/// Special skill called when the shoot is done.
		/// </summary>
        /// <param name="shootDirection">Shoot direction.</param>
        /// <param name="gaugePercent">The percentage of the gauge tested.</param>
        /// <param name="time">Time of the action.</param>
        /// <param name="shootType">Type of shoot.</param>
        public virtual void SpecialSkillShootDone(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType)
        {}

        /// <summary>
        /// Special skill called when the pass is done.
        /// </summary>
        /// <param name="passDestination">Avatar destination to pass to.</param>
        /// <param name="passDirection">Path direction to go from.</param>
        /// <param name="time">time of pass.</param>
        /// <param name="gaugePercent">gauge percent of the power.</param>
        /// <param name="minSpeed">Minimum speed for ball.</param>
        /// <param name="center">If true the center avatar can be used as destination.</param>
		public virtual void SpecialSkillPassDone(ref IAvatar passDestination, ref Vector3 passDirection, ref float time, ref float gaugePercent, ref float minSpeed, ref bool center)
        {}

		/// <summary>
		/// Special skill called when the dribble is done.
		/// </summary>
		public virtual void SpecialSkillDribbleDone()
        {}

		/// <summary>
		/// Special skill called when the tackle is done.
		/// </summary>
		public virtual void SpecialSkillTackleDone()
        {}

        /// <summary>
        /// Called when the specail skill is ended.
        /// </summary>
        public virtual void SpecialSkillActionDone()
        {}

        /// <summary>
        /// Plays animation.
        /// </summary>
        /// <param name="animState">State of the animation.</param>
        public virtual void PlayAnimation(EAnimatorState animState)
        {}

        /// <summary>
        /// Plays the animation.
        /// </summary>
        /// <returns>The animation.</returns>
        public virtual Boolean PlayAnimation()
        {
            // The default reports that no animation was played. An override that plays one returns
            // true instead.
            return (false);
        }

		/// <summary>
		/// Debug the specified debug capacity into active/desactive state.
		/// </summary>
		/// <param name="debug">Capacity.</param>
		/// <param name="active">If set to <c>true</c> active.</param>
		public virtual void DebugAvatar(EAvatarCapacity debug, Boolean active)
		{}

        /// <summary>
        /// Selects the player.
        /// </summary>
        /// <param name="select">If set to <c>true</c> select.</param>
        public virtual void SelectPlayer(Boolean select)
        {
        }

		/// <summary>
		/// Sets the color of the avatar selected controller.
		/// </summary>
		/// <param name="controllerColor">Controller color.</param>
		public virtual void SetControllerColor(Color controllerColor)
		{}
    }
}
