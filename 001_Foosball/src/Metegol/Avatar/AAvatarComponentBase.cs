namespace Metegol.Avatar
{
    using System;
    using Metegol.Ball;
    using Metegol.Observation;
    using Metegol.Team;
    using MelvoNia.Constants.Debug;
    using static MelvoNia.Constants.Game;
    using UnityEngine;
    using JalbeVio;
    using Sports.Actor;
    using JalbeVio.DecoratableBehaviour;
    using JalbeVio.Pause;

    /// <summary>
    /// Base for avatar components. Every query returns a fixed default and every action does
    /// nothing, so a component overrides only what it supports. The component registers with the
    /// pause manager on the Game layer in Initialize and unregisters in ShutDown.
    /// </summary>
    public abstract class AAvatarComponentBase<SubclassType> : IxteFenTypedComponentBase<Avatar, IAvatarPrivate, SubclassType, IAvatarComponent>, IPausable, IAvatarComponent where SubclassType : IxteFenTypedComponentBase<Avatar, IAvatarPrivate, SubclassType, IAvatarComponent>, IAvatarComponent
    {
        #region Properties and Fields

        public Avatar Avatar { get { return BehaviourTyped; } }

        /// <summary>
        /// These positions fall back to the avatar's own position until a component that knows the
        /// real catch point or hands overrides them.
        /// </summary>
        public virtual Vector3 CatchPosition { get { return Avatar.Position; } }

        public virtual Vector3 LeftHandPosition { get { return Avatar.Position; } }

        public virtual Vector3 RightHandPosition { get { return Avatar.Position; } }

        /// <summary>
        /// The setter ignores the value, so writes have no effect unless a subclass overrides the
        /// property.
        /// </summary>
        public virtual Boolean CanMarkTheFoul { get { return false; } set { } }

        /// <summary>
        /// Returns the Count member instead of a real animator state.
        /// </summary>
        public virtual EAnimatorState AnimatorState { get { return EAnimatorState.Count; } }

        #endregion

        public AAvatarComponentBase(Avatar avatar)
            : base(avatar)
        {}

        /// <summary>
        /// Unregister comes before base.ShutDown, so the pause manager drops its reference before
        /// the base shuts the component down. Without that order, a later pause could reach a
        /// component that is already shut down.
        /// </summary>
        public override void ShutDown()
        {
            Unregister();

            base.ShutDown();
        }

	    /// <summary>
	    /// Register runs after base.Initialize, so the component is fully initialised before it can
	    /// receive pause calls. Register is virtual, so overriding it changes what Initialize does.
	    /// </summary>
	    public override void Initialize()
		{
			base.Initialize();

            Register(PauseManager.ELayer.Game);
		}

		#region IAvatarComponent Callbacks

		public virtual void OnAnimatorMove()
        {}

        public virtual void OnRenderObject()
        {}

        public virtual void OnAnimatorIK(int layerIndex)
        {}

        public virtual void OnControllerStateEnter(int stateIdentifier)
        {}

        public virtual void OnControllerStateExit(int stateIdentifier)
        {}

        /// <summary>
        /// With the default, a controller state is never left because this component asked for it.
        /// </summary>
        public virtual Boolean ControllerShouldExitState(int stateIdentifier)
        {
            return (false);
        }

        public virtual void OnControllerStateUpdate(int stateIdentifier)
        {}

        public virtual void OnControllerStateFixedUpdate(int stateIdentifier)
        {}

        public virtual void OnControllerStateLateUpdate(int stateIdentifier)
        {}

        #endregion

        public virtual void Reset()
        { }

        /// <summary>
        /// Cancels all actions.
        /// </summary>
        public virtual void CancelAllActions()
        {}


        /// <summary>
        /// Resets the goal.
        /// </summary>
        public virtual void ResetGoal()
        { }

        /// <summary>
        /// Can the avatar received the idle order ?
        /// </summary>
        /// <returns>True / false.</returns>
        public virtual Boolean IsReadyToIdle()
        {
            // Without an override, the component refuses idle and move orders.
            return (false);
        }

        /// <summary>
        /// Idle this instance.
        /// </summary>
        public virtual void Idle()
		{
		}

        /// <summary>
        /// Can the avatar received the move order ?
        /// </summary>
        /// <returns>True / false.</returns>
        public virtual Boolean IsReadyToMove()
        {
            return (false);
        }

        /// <summary>
        /// Is the player turning back ? 
        /// </summary>
        /// <returns></returns>
        public virtual Boolean IsTurningBack()
        {
            return false;
        }

        /// <summary>
        /// Is the avatar in the field ?
        /// </summary>
        /// <returns>True / false.</returns>
        public virtual Boolean IsInField()
        {
            // The default reports the avatar as outside the field.
            return (false);
        }

		/// <summary>
		/// Move in the specified direction.
		/// </summary>
		/// <param name="direction">Direction.</param>
		public virtual void Move(Vector3 direction, EMoveType moveType)
		{}

		/// <summary>
		/// Orient in the specified direction.
		/// </summary>
		/// <param name="direction">Direction.</param>
		public virtual void Orient(Vector3 direction)
        {
        }

        /// <summary>
        /// Orient in the specified direction.
        /// </summary>
        /// <param name="direction">Direction.</param>
        /// <param name="rotationSpeed">Speed of rotation.</param>
        public virtual void Orient(Vector3 direction, float rotationSpeed)
        {
        }

        /// <summary>
        /// Compute this instance.
        /// </summary>
        public virtual float ComputeSpeed()
        {
            // The default speed is 0, so a component that does not override this leaves the avatar
            // at 0.
            return (0.0f);
        }

        /// <summary>
        /// Set the HasBall state of the controller.
        /// </summary>
        /// <param name="hasBall">If set to <c>true</c> has ball.</param>
        public virtual void SetHasBall(Boolean hasBall)
        {}

        /// <summary>
        /// Catch the ball by the avatar.
        /// </summary>
        /// <param name="inTransform">The transform of the ball. Can be modified by target to change the ball parent</param>
        /// <param name="animationTime">Applies a malus on the catch speed (only for goal keepers) </param>
        public virtual void CatchBallInto(ref Transform inTransform, ref float animationTime, ref bool canRotate)
        {}

        /// <summary>
        /// Does the avatar have the ball?.
        /// </summary>
        /// <returns>True / false.</returns>
        public virtual Boolean HasTheBall()
        {
            return (false);
        }

        /// <summary>
        /// Is the avatar able to catch the ball ?
        /// </summary>
        /// <returns></returns>
        public virtual Boolean IsAbleToCatchBall()
        {
            // This default is permissive, unlike most queries here, which default to false: the
            // component accepts a catch unless an override says otherwise.
            return (true);
        }

        /// <summary>
        /// Drop the ball by the avatar.
        /// </summary>
        public virtual void DropBall(IBall ball)
        {}

        /// <summary>
        /// Is the ball controlled by an animation?.
        /// </summary>
        /// <returns>True / false.</returns>
        public virtual Boolean IsBallControlled()
        {
            return (false);
        }

        /// <summary>
        /// Is Avatar controlling the ball?.
        /// </summary>
        /// <returns>True / false.</returns>
        public virtual Boolean IsControllingBall()
        {
            return (false);
        }

        /// <summary>
        /// Controls the ball.
        /// </summary>
        /// <param name="ballPosition">Ball position.</param>
        /// <param name="ballFinalPosition">Ball final position.</param>
        /// <param name="arrivalTime">Arrival time.</param>
        /// <param name="fromPass">If set to <c>true</c> from pass.</param>
        /// <param name="nextAction">Next action.</param>
        public virtual void ControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, Boolean fromPass, EAction nextAction)
        {}

        /// <summary>
        /// Is the avatar ready to prepare a shoot ?
        /// </summary>
        /// <returns>True / false.</returns>
        public virtual Boolean IsReadyToPrepareShoot()
        {
            return (false);
        }

        /// <summary>
        /// Prepare the shoot.
        /// </summary>
        /// <param name="angleBetweenDirAndGoalCenter">Angle between dir and goal center.</param>
        /// <param name="gaugePercent">The percentage of the gauge to test.</param>
        public virtual void PrepareShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
        {}

        /// <summary>
        /// Compute the area in which you can shoot
        /// </summary>
        /// <param name="leftPos">The left position (should be computed)</param>
        /// <param name="rightPos">The right position (should be computed)</param>
        /// <param name="topPos">The top position (should be computed)</param>
        /// <param name="accuracy">The accuracy of the shoot (should be computed)</param>
        /// <returns>The distance at which the shoot will have a normal behaviour (should be computed)</returns>
        public virtual float ComputeShootCone(out Vector3 leftPos, out Vector3 rightPos, out Vector3 topPos, out float accuracy)
        {
            // C# requires every out value to be assigned. The defaults are zero positions, an
            // accuracy of 1 and a distance of 0.
            leftPos = Vector3.zero;
            rightPos = Vector3.zero;
            topPos = Vector3.zero;
            accuracy = 1.0f;
            return (0.0f);
        }

		/// <summary>
		/// Shoot in last prepared direction.
		/// </summary>
		public virtual void Shoot()
		{}

		/// <summary>
		/// If the shoot direction is allowed by the implementation, the direction can be modified
		/// </summary>
		/// <returns>Is this shoot direction alloewd by the implementation ? </returns>
        /// <param name="shooter">Avatar who shoots.</param>
        /// <param name="shootType">Type of shoot.</param>
        /// <param name="time">Time of the action.</param>
        /// <param name="direction">direction that can be modified.</param>
        public virtual Boolean AskedForShoot(IAvatar shooter, EShootType shootType, ref float time, ref Vector3 direction)
        {
            // Returning false refuses the shoot and leaves time and direction unchanged.
            return (false);
        }

		/// <summary>
		/// Called when the avatar shooted
		/// </summary>
        /// <param name="shootDirection">Direction that can be modified.</param>
        /// <param name="gaugePercent">The percentage of the gauge tested.</param>
        /// <param name="time">Time of the action.</param>
        /// <param name="shootType">Type of shoot.</param>
        public virtual void Shooted(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType)
        {}

        /// <summary>
        /// Is the avatar ready to prepare a pass?
        /// </summary>
        /// <returns>True / false.</returns>
        public virtual Boolean IsReadyToPreparePass()
        {
            return (false);
        }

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
        /// <param name="passSender">Avatar qui fait la passe.</param>
        /// <param name="gaugePercent">gauge percent of the power.</param>
        /// <param name="time">time of pass.</param>
        /// <param name="position">position of the avatar.</param>
        /// <param name="ballPosition">position of the ball.</param>
        /// <param name="passType">Type of pass.</param>
        public virtual void AskedForPass(IAvatar passSender, float gaugePercent, ref float time, ref Vector3 position, ref Vector3 ballPosition, ref EPassType passType)
        {}

		/// <summary>
		/// Called when the avatar passed the ball to the target
		/// </summary>
        /// <param name="passDestination">Avatar destination to modif pass to.</param>
        /// <param name="ballDestination">Ball destination to modif pass to.</param>
        /// <param name="receiverPosition">Position of the receiver.</param>
        /// <param name="time">time of pass.</param>
        /// <param name="gaugePercent">gauge percent of the power.</param>
        /// <param name="passType">Type of pass.</param>
        public virtual void Passed(ref IAvatar passDestination, ref Vector3 ballDestination, ref Vector3 receiverPosition, ref float time, ref float gaugePercent, ref EPassType passType)
        {}

        /// <summary>
        /// Called when the control fails because the ball was too fast.
        /// </summary>
        public virtual void MissControlPass()
        {}

        /// <summary>
        /// Is the avatar ready to tackle?
        /// </summary>
        /// <returns>True / false.</returns>
        public virtual Boolean IsReadyToTackle()
        {
            // Tackle, dribble, fall, foul, keeper and special-skill queries all default to false,
            // so nothing starts unless a component claims it.
            return false;
        }

        /// <summary>
        /// Is avatar tackling?
        /// </summary>
        /// <returns>True / false.</returns>
        public virtual Boolean IsTackling()
        {
            return (false);
        }

        /// <summary>
        /// Is the tackle dangerous? (and resulting in a kick)
        /// </summary>
        /// <returns>True / false.</returns>
        public virtual Boolean IsTackleDangerous()
        {
            return (false);
        }

        /// <summary>
        /// Gets the tackle position.
        /// </summary>
        /// <returns>The tackle position.</returns>
        public virtual Vector3 GetTacklePositionOffest()
        {
            return Vector3.zero;
        }

        /// <summary>
        /// Tackle the specified direction.
        /// </summary>
        /// <param name="direction">Direction de la tackle.</param>
        public virtual void Tackle(Vector3 direction)
        {
        }

        /// <summary>
        /// Is the avatar ready to dribble?
        /// </summary>
        /// <returns>True / false.</returns>
        public virtual Boolean IsReadyToDribble()
        {
            return false;
        }

        /// <summary>
        /// Dribble into the specified direction.
        /// </summary>
        /// <param name="direction">Direction.</param>
        public virtual void Dribble(Vector3 direction)
        {
        }

        /// <summary>
        /// Is the avatar dribbling?.
        /// </summary>
        /// <returns>True / false.</returns>
        public virtual Boolean IsDribbling()
        {
            return (false);
        }

        /// <summary>
        /// Call for an event parry when another avatar is dribbling
        /// </summary>
        /// <param name="observableObject">Observable object.</param>
        public virtual Boolean IsDribbleEvent(AvatarFinishedActionObservable observableObject)
        {
            return (false);
        }

        /// <summary>
        /// Determines whether the dribbler is invincible.
        /// </summary>
        /// <returns><c>true</c> if the dribbler is invincible; otherwise, <c>false</c>.</returns>
        public virtual Boolean IsDribbleInvincible()
        {
            return false;
        }

        /// <summary>
        /// Gets some info about the dribber.
        /// </summary>
        public virtual ETeam GetDribble()
        {
            // This reads Avatar.Team without a null check, so it must only be called once the
            // avatar has a team.
            return Avatar.Team.TeamEnum;
        }

        /// <summary>
        /// Called to fall when a contact is made between two players
        /// </summary>
        public virtual void FallOnContact(Vector3 direction)
        { }

        /// <summary>
        /// Is the avatar falling?.
        /// </summary>
        /// <returns>True / false.</returns>
        public virtual Boolean IsFalling()
        {
            return (false);
        }

        /// <summary>
        /// Is the avatar projectable (when he is stunned)?.
        /// </summary>
        /// <returns>True / false.</returns>
        public virtual Boolean IsProjectable()
        {
            return (false);
        }

        /// <summary>
        /// Called to make the ball get out of the foul circle and get the players to make the foul.
        /// </summary>
        public virtual void MarkTheFoul()
        {}

        /// <summary>
        /// Is the avatar marking the foul at the moment.
        /// </summary>
        /// <returns>True / false.</returns>
        public virtual Boolean IsMarkingTheFoul()
        {
            return (false);
        }

        /// <summary>
        /// Is the avatar a goal keepers.
        /// </summary>
        /// <returns>True / false.</returns>
        public virtual Boolean IsGoalKeeper()
        {
            return (false);
        }

        /// <summary>
        /// Is the avatar diving.
        /// </summary>
        /// <returns>True / false.</returns>
        public virtual Boolean IsDiving()
        {
            return (false);
        }

        /// <summary>
        /// Is the avatar blocking.
        /// </summary>
        /// <returns>True / False.</returns>
        public virtual Boolean IsBlocking()
        {
            return (false);
        }

        /// <summary>
        /// Does the avatar have ball in his hands ?
        /// </summary>
        /// <returns></returns>
        public virtual Boolean HasBallInHands()
        {
            return (false);
        }

        /// <summary>
        /// Does the avatar have a special skill ?
        /// </summary>
        public virtual Boolean HasSpecialSkill(EAction skill)
        {
            return (false);
        }

        /// <summary>
        /// Returns the team for which the special skill is available.
        /// </summary>
        public virtual ETeam SpecialSkillAvailable()
        {
            // Returns ETeam.Count rather than a real team.
            return(ETeam.Count);
        }

        /// <summary>
        /// Sets that the special skill is active
        /// </summary>
        /// <param name="active">True if the special skill will be used</param>
        public virtual void SetSpecialSkillActive(Boolean active)
        {}

        /// <summary>
        /// Can the special skill be prepared?
        /// </summary>
        /// <param name="skill">Skill which will be prepared.</param>
        /// <returns>True / false.</returns>
        public virtual Boolean IsReadyToPrepareSpecialSkill(EAction skill)
        {
            return (false);
        }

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
        /// Preparations the special skill on dribble.
        /// </summary>
        /// <param name="direction">Direction.</param>
        public virtual void PrepareSpecialSkillDribble(Vector3 direction)
        {}

        /// <summary>
        /// Preparations the special skill on tackle.
        /// </summary>
        /// <param name="direction">Direction.</param>
        public virtual void PrepareSpecialSkillTackle(Vector3 direction)
        {}

        /// <summary>
        /// Preparations the special skill action.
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
        /// Use Special skill called when the shoot is done.
        /// </summary>
        /// <param name="shootDirection">Shoot direction.</param>
        /// <param name="gaugePercent">The percentage of the gauge tested.</param>
        /// <param name="time">Time of the action.</param>
        /// <param name="shootType">Type of shoot.</param>
        public virtual void SpecialSkillShootDone(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType)
        {}

        /// <summary>
        /// Use Special skill called when the pass is done.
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
        /// Use Special skill called when the dribble is done.
        /// </summary>
        public virtual void SpecialSkillDribbleDone()
        {}

        /// <summary>
        /// Use Special skill called when the tackle is done.
        /// </summary>
        public virtual void SpecialSkillTackleDone()
        {}

        /// <summary>
        /// Use Special skill called when the specail skill is ended.
        /// </summary>
        public virtual void SpecialSkillActionDone()
        {}

        /// <summary>
        /// Is the avatar doing a special skill?
        /// </summary>
        /// <returns>True / false.</returns>
        public virtual Boolean IsInSpecialSkill()
        {
            return (false);
        }

        /// <summary>
        /// Vanishs the avatar.
        /// </summary>
        public virtual void Vanish()
        {}

        /// <summary>
        /// Stuns the avatar.
        /// </summary>
        public virtual void Stun()
        {}

        /// <summary>
        /// Curtsys the avatar.
        /// </summary>
        public virtual void Curtsy()
        {}

        /// <summary>
        /// Plays the animation.
        /// </summary>
        /// <param name="animState">Animation state .</param>
        public virtual void PlayAnimation(EAnimatorState animState)
        {}

        /// <summary>
        /// Determines whether this instance is playing animation the specified animationClipName and indexLayer.
        /// </summary>
        /// <returns>True / false.</returns>
        /// <param name="animationClipName">Animation clip name.</param>
        /// <param name="indexLayer">Index layer.</param>
        public virtual Boolean IsPlayingAnimation(String animationClipName, int indexLayer)
        {
            return (false);
        }

		public virtual void SetAnimatorState(EAnimatorState state)
		{}

		/// <summary>
		/// A component that is not decorated returns itself. Decorators override this to hand back
		/// the component they wrap.
		/// </summary>
		public virtual IAvatarComponent RemoveDecorator()
		{
			return(this);
		}

        /// <summary>
        /// Debug the specified debug capacity into active/desactive state.
        /// </summary>
        /// <param name="debug">Capacity.</param>
        /// <param name="active">If set to <c>true</c> active.</param>
        public virtual void DebugAvatar(EAvatarCapacity debug, Boolean active)
        {}

        /// <summary>
        /// Can the avatar orient itself?
        /// </summary>
        public virtual Boolean CanOrient()
        {
            // Like IsAbleToCatchBall, this defaults to allowing the action.
            return (true);
        }

        /// <summary>
        /// Selects the player.
        /// </summary>
        /// <param name="select">If set to <c>true</c> select.</param>
        public virtual void SelectPlayer(Boolean select)
        { }

		/// <summary>
		/// Sets the color of the avatar selected controller.
		/// </summary>
		/// <param name="controllerColor">Controller color.</param>
		public virtual void SetControllerColor(Color controllerColor)
		{}

		/// <summary>
		/// Does some work when two avatars collide.
		/// </summary>
		/// <param name="otherAvatar">Other avatar.</param>
		public virtual void CollisionWithAvatar(Avatar otherAvatar)
		{}

        /// <summary>
        /// Called to pause the game.
        /// </summary>
        public virtual System.Object[] Pause(System.Object layer)
        {
            // The default saves no state, so there is nothing to restore on Resume.
            return null;
        }

        /// <summary>
        /// Called to resume the game.
        /// </summary>
        public virtual void Resume(System.Object[] param, System.Object layer)
        {}


        /// <summary>
        /// Called to register the avatar pause listener
        /// </summary>
        public virtual void Register(System.Object layer)
        {
            // Objects registered here are the ones the pause manager calls Pause and Resume on for
            // that layer.
            PauseManager.Instance.RegisterObject(this, layer);
        }

        /// <summary>
        /// Called to unregister the avatar pause listener
        /// </summary>
        public virtual void Unregister()
        {
            PauseManager.Instance.UnregisterObject(this);
        }

        #region Builder classes

        /// <summary>
        /// A component type provides a Builder so that a fresh instance can be created for each
        /// avatar.
        /// </summary>
        public abstract class Builder
        {
            public abstract AAvatarComponentBase<SubclassType> Build(Avatar avatar);
        }

        #endregion
    }
}
