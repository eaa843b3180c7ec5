/*
 * Wraps an avatar component in a chain of decorators; each decorator passes the avatar calls it
 * receives to the component it wraps and may add its own work before or after. The abstract base
 * forwards each member to InternalComponent when one is set and otherwise returns a fixed fallback
 * value, so a subclass overrides only what it changes and calls base to keep the chain going.
 * RemoveDecorator is the one member that hands back the wrapped component instead of forwarding.
 * Builders derive from a singleton base and create a decorator around a given component. The debug
 * decorator places coloured marker cubes for the avatar's facing, the default decorator adds
 * nothing, and the head-look decorator moves two eyelid nodes on each controller state update.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.DecoratableBehaviour;
using PassToTen.Observation;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Debug;
using Sports.Actor;

namespace PassToTen.Avatar
{
#region ABSTRACT_CLASS
	////-////////////////////////////////////////////////////////////////
	///-		class AAvatarDecoratorBase
	///		
	///	\brief
	///         Abstract class that forces decorators implement a method
	///         for each avatar method.
	///-////////////////////////////////////////////////////////////////
	public abstract class AAvatarDecoratorBase<SubclassType> : IxteFenTypedDecoratorBase<Avatar, IAvatarPrivate, SubclassType, IAvatarComponent>, IAvatarComponent
        where SubclassType : IxteFenTypedDecoratorBase<Avatar, IAvatarPrivate, SubclassType, IAvatarComponent>, IAvatarComponent
	{
		#region TECHNICAL_CLASS_IMPLEMENTATION
		////-////////////////////////////////////////////////////////////
		///-		class Builder< BuilderSubClass > : JalbeVio.Singleton< BuilderSubClass > where BuilderSubClass : AAvatarDecoratorBase< SubclassType>.Builder< BuilderSubClass >
		///
		///	\brief
		///		Basic class all decorator builders must herit from for this
		///     particular avatar decorator.
		///-////////////////////////////////////////////////////////////////
		public abstract class Builder<BuilderSubClass> : JalbeVio.Singleton<BuilderSubClass>
			where BuilderSubClass : AAvatarDecoratorBase<SubclassType>.Builder<BuilderSubClass>
		{
			#region CLIENT_INTERFACE

			/// brief
			///		Build a decorator instance based on a component instance.
			public abstract AAvatarDecoratorBase<SubclassType> Build(IAvatarComponent component);

			#endregion
		}
		#endregion // End TECHNICAL_CLASS_IMPLEMENTATION

		#region CONSTRUCTOR

		////-////////////////////////////////////////////////////////////
		///-		 AAvatarDecoratorBase( IxteFenTypedComponentInterface< Avatar, IAvatarPrivate, IAvatarComponent > internalComponent )
		///
		///-////////////////////////////////////////////////////////////////
		public AAvatarDecoratorBase(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent)
			: base( internalComponent )
		{ }

		#endregion // End CONSTRUCTOR

		#region CLIENT_INTERFACE

		/// <summary>
		/// Each void member in this region follows one pattern: forward to the wrapped component
		/// when there is one, otherwise do nothing. An override that skips its base call stops the
		/// event from reaching the components further in.
		/// </summary>
		public virtual void OnAnimatorMove()
		{
			if (InternalComponent != null)
			{
				InternalComponent.OnAnimatorMove();
			}
		}
		public virtual void OnRenderObject()
		{
			if (InternalComponent != null)
			{
				InternalComponent.OnRenderObject();
			}
		}
		/// <summary>
		/// The layer index goes to the wrapped component unchanged; this layer adds no layer
		/// handling.
		/// </summary>
		public virtual void OnAnimatorIK(int layerIndex)
		{
			if (InternalComponent != null)
			{
				InternalComponent.OnAnimatorIK(layerIndex);
			}
		}
		public virtual void OnControllerStateEnter(int stateIdentifier)
		{
			if (InternalComponent != null)
			{
				InternalComponent.OnControllerStateEnter(stateIdentifier);
			}
		}
		public virtual void OnControllerStateExit(int stateIdentifier)
		{
			if (InternalComponent != null)
			{
				InternalComponent.OnControllerStateExit(stateIdentifier);
			}
		}
		public virtual bool ControllerShouldExitState(int stateIdentifier)
		{
			// The result starts false and ORs in the wrapped component's answer. With nothing
			// wrapped the state is never asked to exit; with a wrapped component its answer is
			// returned as is.
			bool returnedValue = false;
			if (InternalComponent != null)
			{
				returnedValue |= InternalComponent.ControllerShouldExitState(stateIdentifier);
			}
			return returnedValue;
		}
		public virtual void OnControllerStateUpdate(int stateIdentifier)
		{
			if (InternalComponent != null)
			{
				InternalComponent.OnControllerStateUpdate(stateIdentifier);
			}
		}
		public virtual void OnControllerStateFixedUpdate(int stateIdentifier)
		{
			if (InternalComponent != null)
			{
				InternalComponent.OnControllerStateFixedUpdate(stateIdentifier);
			}
		}
		public virtual void OnControllerStateLateUpdate(int stateIdentifier)
		{
			if (InternalComponent != null)
			{
				InternalComponent.OnControllerStateLateUpdate(stateIdentifier);
			}
		}
        public virtual void Reset()
        {
            if (InternalComponent != null)
            {
                InternalComponent.Reset();
            }
        }
        public virtual void CancelAllActions()
        {
			if (InternalComponent != null)
			{
				InternalComponent.CancelAllActions();
			}
        }
        /// <summary>
        /// This property is not virtual, so a decorator cannot substitute its own avatar; it always
        /// reports the avatar its wrapped component returns. It is null when nothing is wrapped,
        /// and the debug constructor and the head-look Initialize read it without a check, so both
        /// need a wrapped component.
        /// </summary>
        public Avatar Avatar
        {
            get
            {
                if (InternalComponent != null)
                {
                    return InternalComponent.Avatar;
                }
                return null;
            }
        }
		/// <summary>
		/// Readiness and state queries like this one fall back to false when nothing is wrapped, so
		/// a bare decorator reports an avatar that cannot act. IsAbleToCatchBall and CanOrient are
		/// the exceptions and fall back to true.
		/// </summary>
		public virtual bool IsReadyToIdle()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.IsReadyToIdle();
			}
			return false;
		}
		public virtual void Idle()
		{
			if (InternalComponent != null)
			{
				InternalComponent.Idle();
			}
		}
		public virtual bool IsReadyToMove()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.IsReadyToMove();
			}
			return false;
		}
		public virtual bool IsTurningBack()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.IsTurningBack();
			}
			return false;
		}
		public virtual bool IsInField()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.IsInField();
			}
			return false;
		}
		public virtual void Move(Vector3 direction, EMoveType moveType)
		{
			if (InternalComponent != null)
			{
				InternalComponent.Move(direction, moveType);
			}
		}
		public virtual void Orient(Vector3 direction)
		{
			if (InternalComponent != null)
			{
				InternalComponent.Orient(direction);
			}
		}
		public virtual void Orient(Vector3 direction, float rotationSpeed)
		{
			if (InternalComponent != null)
			{
				InternalComponent.Orient(direction, rotationSpeed);
			}
		}
		/// <summary>
		/// With nothing wrapped the speed is 0, so callers that scale movement by this value get no
		/// movement.
		/// </summary>
		public virtual float ComputeSpeed()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.ComputeSpeed();
			}
			return 0.0f;
		}
		public virtual void SetHasBall(bool hasBall)
		{
			if (InternalComponent != null)
			{
				InternalComponent.SetHasBall(hasBall);
			}
		}
        /// <summary>
        /// The ref arguments go straight to the wrapped component, which may overwrite the caller's
        /// transform, animation time and rotation flag. With nothing wrapped, the caller's values
        /// come back unchanged.
        /// </summary>
        public virtual void CatchBallInto(ref Transform inTransform, ref float animationTime, ref bool canRotate)
        {
            if (InternalComponent != null)
            {
                InternalComponent.CatchBallInto(ref inTransform, ref animationTime, ref canRotate);
            }
        }
		public virtual bool HasTheBall()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.HasTheBall();
			}
			return false;
		}
		/// <summary>
		/// Unlike most queries here, the fallback is true: a decorator with nothing wrapped reports
		/// that the ball can be caught.
		/// </summary>
		public virtual bool IsAbleToCatchBall()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.IsAbleToCatchBall();
			}
			return true;
		}
		public virtual void DropBall(PassToTen.Ball.IBall ball)
		{
			if (InternalComponent != null)
			{
				InternalComponent.DropBall(ball);
			}
		}
		public virtual bool IsBallControlled()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.IsBallControlled();
			}
			return false;
		}
		public virtual bool IsControllingBall()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.IsControllingBall();
			}
			return false;
		}
		/// <summary>
		/// All five arguments, including the follow-up action, go to the wrapped component
		/// unchanged.
		/// </summary>
		public virtual void ControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, EAction nextAction)
		{
			if (InternalComponent != null)
			{
				InternalComponent.ControlBall(ballPosition, ballFinalPosition, arrivalTime, fromPass, nextAction);
			}
		}
		public virtual bool IsReadyToPreparePass()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.IsReadyToPreparePass();
			}
			return false;
		}
        /// <summary>
        /// Because passDestination is passed by ref, the wrapped component may replace the receiver
        /// the caller chose.
        /// </summary>
        public virtual void PreparePass(ref IAvatar passDestination, float gaugePercent, EPassType passType)
		{
			if (InternalComponent != null)
			{
				InternalComponent.PreparePass(ref passDestination, gaugePercent, passType);
			}
		}
		public virtual void Pass()
		{
			if (InternalComponent != null)
			{
				InternalComponent.Pass();
			}
		}
        /// <summary>
        /// The four ref values are outputs filled in by the wrapped component; with nothing wrapped
        /// they keep whatever the caller put in them.
        /// </summary>
        public virtual void AskedForPass(IAvatar passSender, float gaugePercent, ref float time, ref Vector3 position, ref Vector3 ballPosition, ref EPassType passType)
		{
			if (InternalComponent != null)
			{
				InternalComponent.AskedForPass(passSender, gaugePercent, ref time, ref position, ref ballPosition, ref passType);
			}
		}
		/// <summary>
		/// Unlike its neighbours this method is not virtual, so no subclass can intercept it. A
		/// call always goes straight to the wrapped component, and all six ref values may be
		/// rewritten there.
		/// </summary>
		public void Passed(ref IAvatar passDestination, ref Vector3 ballDestination, ref Vector3 receiverPosition, ref float time, ref float gaugePercent, ref EPassType passType)
		{
			if (InternalComponent != null)
			{
				InternalComponent.Passed(ref passDestination, ref ballDestination, ref receiverPosition, ref time, ref gaugePercent, ref passType);
			}
		}
		public virtual void MissControlPass()
		{
			if (InternalComponent != null)
			{
				InternalComponent.MissControlPass();
			}
		}
		public virtual bool IsReadyToTackle()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.IsReadyToTackle();
			}
			return false;
		}
		public virtual bool IsTackling()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.IsTackling();
			}
			return false;
		}
        public virtual bool IsTackleDangerous()
        {
            if (InternalComponent != null)
            {
                return InternalComponent.IsTackleDangerous();
            }
            return false;
        }
        /// <summary>
        /// Falls back to Vector3.zero, meaning no offset, when nothing is wrapped.
        /// </summary>
        public virtual Vector3 GetTacklePositionOffest()
        {
            if (InternalComponent != null)
            {
                return InternalComponent.GetTacklePositionOffest();
            }
            return Vector3.zero;
        }
		public virtual void Tackle(Vector3 direction)
		{
			if (InternalComponent != null)
			{
				InternalComponent.Tackle(direction);
			}
		}
		public virtual bool IsReadyToDribble()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.IsReadyToDribble();
			}
			return false;
		}
		public virtual void Dribble(Vector3 direction)
		{
			if (InternalComponent != null)
			{
				InternalComponent.Dribble(direction);
			}
		}
		public virtual bool IsDribbling()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.IsDribbling();
			}
			return false;
		}
		public virtual bool IsDribbleEvent(AvatarFinishedActionObservable observableObject)
		{
			if (InternalComponent != null)
			{
				return InternalComponent.IsDribbleEvent(observableObject);
			}
			return false;
		}
        public virtual bool IsDribbleInvincible()
        {
            if (InternalComponent != null)
            {
                return InternalComponent.IsDribbleInvincible();
            }
            return false;
        }
		/// <summary>
		/// With nothing wrapped this returns ETeam.Count, the same fallback that
		/// SpecialSkillAvailable uses.
		/// </summary>
		public virtual ETeam GetDribble()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.GetDribble();
			}
			return ETeam.Count;
		}
		public virtual void FallOnContact(Vector3 direction)
		{
			if (InternalComponent != null)
			{
				InternalComponent.FallOnContact(direction);
			}
		}
		public virtual bool IsFalling()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.IsFalling();
			}
			return false;
		}
		public virtual bool IsProjectable()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.IsProjectable();
			}
			return false;
		}
		public virtual void MarkTheFoul()
		{
			if (InternalComponent != null)
			{
				InternalComponent.MarkTheFoul();
			}
		}
        /// <summary>
        /// Both accessors forward. With nothing wrapped the getter reports false and the setter
        /// drops the value, so a later read still gives false.
        /// </summary>
        public virtual bool CanMarkTheFoul
        {
            get
            {
                if (InternalComponent != null)
                {
                    return InternalComponent.CanMarkTheFoul;
                }
                return false;
            }
            set
            {
                if (InternalComponent != null)
                {
                    InternalComponent.CanMarkTheFoul = value;
                }
            }
        }
		public virtual bool IsMarkingTheFoul()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.IsMarkingTheFoul();
			}
			return false;
		}
		public virtual bool IsGoalKeeper()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.IsGoalKeeper();
			}
			return false;
		}
		public virtual bool IsDiving()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.IsDiving();
			}
			return false;
		}
		public virtual bool IsBlocking()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.IsBlocking();
			}
			return false;
		}
		public virtual bool HasBallInHands()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.HasBallInHands();
			}
			return false;
		}
        /// <summary>
        /// The requested skill goes to the wrapped component unchanged; a bare decorator reports no
        /// skill.
        /// </summary>
        public virtual bool HasSpecialSkill(EAction skill)
		{
			if (InternalComponent != null)
			{
                return InternalComponent.HasSpecialSkill(skill);
			}
			return false;
		}
        public virtual ETeam SpecialSkillAvailable()
        {
            if (InternalComponent != null)
            {
                return InternalComponent.SpecialSkillAvailable();
            }
            return ETeam.Count;
        }
        public virtual void SetSpecialSkillActive(bool active)
        {
            if (InternalComponent != null)
            {
                InternalComponent.SetSpecialSkillActive(active);
            }
        }
        public virtual bool IsReadyToPrepareSpecialSkill(EAction skill)
		{
			if (InternalComponent != null)
			{
                return InternalComponent.IsReadyToPrepareSpecialSkill(skill);
			}
			return false;
		}
		public virtual void PrepareSpecialSkillShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
        {
			if (InternalComponent != null)
			{
				InternalComponent.PrepareSpecialSkillShoot(angleBetweenDirAndGoalCenter, gaugePercent);
			}
		}
		public virtual void PrepareSpecialSkillPass(IAvatar passDestination, float gaugePercent, bool center)
		{
			if (InternalComponent != null)
			{
				InternalComponent.PrepareSpecialSkillPass(passDestination, gaugePercent, center);
			}
		}
		public virtual void PrepareSpecialSkillDribble(Vector3 direction)
		{
			if (InternalComponent != null)
			{
				InternalComponent.PrepareSpecialSkillDribble(direction);
			}
		}
		public virtual void PrepareSpecialSkillTackle(Vector3 direction)
		{
			if (InternalComponent != null)
			{
				InternalComponent.PrepareSpecialSkillTackle(direction);
			}
		}
		public virtual void PrepareSpecialSkillAction()
		{
			if (InternalComponent != null)
			{
				InternalComponent.PrepareSpecialSkillAction();
			}
		}
		public virtual void SpecialSkill(Vector3 direction)
		{
			if (InternalComponent != null)
			{
				InternalComponent.SpecialSkill(direction);
			}
		}
		/// <summary>
		/// The four ref values are the shot result, written by the wrapped component; with nothing
		/// wrapped they return as the caller passed them.
		/// </summary>
		public virtual void SpecialSkillShootDone(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType)
		{
			if (InternalComponent != null)
			{
				InternalComponent.SpecialSkillShootDone(ref shootDirection, ref gaugePercent, ref time, ref shootType);
			}
		}
		/// <summary>
		/// The pass result comes back through the six refs, and this includes a possibly different
		/// destination avatar.
		/// </summary>
		public virtual void SpecialSkillPassDone(ref IAvatar passDestination, ref Vector3 passDirection, ref float time, ref float gaugePercent, ref float minSpeed, ref bool center)
		{
			if (InternalComponent != null)
			{
				InternalComponent.SpecialSkillPassDone(ref passDestination, ref passDirection, ref time, ref gaugePercent, ref minSpeed, ref center);
			}
		}
		public virtual void SpecialSkillDribbleDone()
		{
			if (InternalComponent != null)
			{
				InternalComponent.SpecialSkillDribbleDone();
			}
		}
        public virtual void SpecialSkillTackleDone()
        {
			if (InternalComponent != null)
			{
				InternalComponent.SpecialSkillTackleDone();
			}
        }
		public virtual void SpecialSkillActionDone()
		{
			if (InternalComponent != null)
			{
				InternalComponent.SpecialSkillActionDone();
			}
		}
        public virtual bool IsInSpecialSkill()
        {
            if (InternalComponent != null)
            {
                return InternalComponent.IsInSpecialSkill();
            }
            return false;
        }
		public virtual void Vanish()
		{
			if (InternalComponent != null)
			{
				InternalComponent.Vanish();
			}
		}
        public virtual void Stun()
        {
			if (InternalComponent != null)
			{
				InternalComponent.Stun();
			}
        }
		public virtual void Curtsy()
		{
			if (InternalComponent != null)
			{
				InternalComponent.Curtsy();
			}
		}
		public virtual void PlayAnimation(EAnimatorState animState)
		{
			if (InternalComponent != null)
			{
				InternalComponent.PlayAnimation(animState);
			}
		}
		/// <summary>
		/// The clip name and layer index are passed through without checks; a bare decorator
		/// reports that nothing is playing.
		/// </summary>
		public virtual bool IsPlayingAnimation(string animationClipName, int indexLayer)
		{
			if (InternalComponent != null)
			{
				return InternalComponent.IsPlayingAnimation(animationClipName, indexLayer);
			}
			return false;
		}
		public virtual void SetAnimatorState(EAnimatorState state)
		{
			if (InternalComponent != null)
			{
				InternalComponent.SetAnimatorState(state);
			}
		}
		/// <summary>
		/// Peels one layer off the chain. It returns the wrapped component so the caller can drop
		/// this decorator, or this decorator itself when nothing is wrapped, so the result is never
		/// null.
		/// </summary>
		public virtual IAvatarComponent RemoveDecorator()
		{
			if (InternalComponent != null)
			{
				return InternalComponent;
			}
			return this;
		}
		/// <summary>
		/// The debug decorator overrides this to show its markers; other layers simply pass the
		/// toggle inward.
		/// </summary>
		public virtual void DebugAvatar(EAvatarCapacity debug, bool active)
		{
			if (InternalComponent != null)
			{
				InternalComponent.DebugAvatar(debug, active);
			}
		}
		/// <summary>
		/// Falls back to true, like IsAbleToCatchBall, so a bare decorator allows orientation.
		/// </summary>
		public virtual bool CanOrient()
		{
			if (InternalComponent != null)
			{
				return InternalComponent.CanOrient();
			}
			return true;
		}

        public virtual void SelectPlayer(bool select)
        {
			if (InternalComponent != null)
			{
				InternalComponent.SelectPlayer(select);
			}
        }

        public virtual void SetControllerColor(Color controllerColor)
        {
            if (InternalComponent != null)
            {
                InternalComponent.SetControllerColor(controllerColor);
            }
        }

        public virtual void CollisionWithAvatar(PassToTen.Avatar.Avatar otherAvatar)
        {
            if (InternalComponent != null)
            {
                InternalComponent.CollisionWithAvatar(otherAvatar);
            }
        }

		/// <summary>
		/// Position queries fall back to Vector3.zero, which is the world origin, when nothing is
		/// wrapped.
		/// </summary>
		public virtual Vector3 CatchPosition
		{
			get
			{
				if (InternalComponent != null)
				{
					return InternalComponent.CatchPosition;
				}
				return Vector3.zero;
			}
		}
		public virtual Vector3 LeftHandPosition
		{
			get
			{
				if (InternalComponent != null)
				{
					return InternalComponent.LeftHandPosition;
				}
				return Vector3.zero;
			}
		}
		public virtual Vector3 RightHandPosition
		{
			get
			{
				if (InternalComponent != null)
				{
					return InternalComponent.RightHandPosition;
				}
				return Vector3.zero;
			}
		}
		/// <summary>
		/// EAnimatorState.Count is returned when nothing is wrapped; the head-look decorator's
		/// switch on this value then matches none of its cases.
		/// </summary>
		public virtual EAnimatorState AnimatorState
		{
			get
			{
				if (InternalComponent != null)
				{
					return InternalComponent.AnimatorState;
				}
				return EAnimatorState.Count;
			}
		}
		#endregion // End CLIENT_INTERFACE
	}
#endregion // End ABSTRACT_CLASS

#region DERIVED_CLASSES
#region DEBUG_CLASS

    ////-////////////////////////////////////////////////////////////
    ///-		class AvatarDecoratorDebug : AAvatarDecoratorBase< AvatarDecoratorDebug >
    ///
    ///	\brief
    ///         Decorator for debugging purpose.
    ///-////////////////////////////////////////////////////////////////
    public class AvatarDecoratorDebug : AAvatarDecoratorBase<AvatarDecoratorDebug>
    {
        #region TECHNICAL_CLASS_IMPLEMENTATION
        ////-////////////////////////////////////////////////////////////
        ///-		class Builder : AAvatarDecoratorBase< AvatarDecoratorDebug >.Builder< AvatarDecoratorDebug.Builder >
        ///
        ///	\brief
        ///		Builder of the AvatarDecoratorDebug component 
        ///-////////////////////////////////////////////////////////////////
        public class Builder : AAvatarDecoratorBase<AvatarDecoratorDebug>.Builder<AvatarDecoratorDebug.Builder>
        {
            #region CONSTRUCTOR

            /// brief
            ///		Default constructor, not meant to be used directly
            private Builder()
                : base()
            {
            }
            #endregion // End CONSTRUCTOR

            /// brief
            ///		Build a decorator instance based on a component instance.
            public override AAvatarDecoratorBase<AvatarDecoratorDebug> Build(IAvatarComponent component)
            { return new AvatarDecoratorDebug(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>); }
        }
        #endregion // End TECHNICAL_CLASS_IMPLEMENTATION

        #region MEMBERS
		/// <summary>
		/// Index 0 records whether move debugging is on. Move and DebugRun read it so that they
		/// update and toggle the markers only for that state.
		/// </summary>
		private bool[] m_DebugStates;
		/// <summary>
		/// Green cube placed one unit along the avatar's current forward direction.
		/// </summary>
		private GameObject m_CurrentOrient;
        /// <summary>
        /// Red cube placed along the direction most recently requested through Move.
        /// </summary>
        private GameObject m_TargetOrient;
		/// <summary>
		/// Cyan cube attached under the avatar's ball node.
		/// </summary>
		private GameObject m_DebugBallDummy;
        #endregion // End MEMBERS

        #region CONSTRUCTOR

        ////-////////////////////////////////////////////////////////////
        ///-		 AvatarDecoratorDebug( IxteFenTypedComponentInterface< Avatar, IAvatarPrivate, IAvatarComponent > internalComponent )
        ///
        ///-////////////////////////////////////////////////////////////////
        public AvatarDecoratorDebug(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent)
            : base(internalComponent)
        {
			// All flags start off, so the orient cubes stay hidden until DebugAvatar turns move
			// debugging on.
			m_DebugStates = new bool[3];
			for (int i = 0; i < 3; ++i)
			{
				m_DebugStates[i] = false;
			}
			// An empty parent at the avatar's local origin with unit scale, which makes the orient
			// cubes children of the avatar. Reading Avatar here requires a wrapped component,
			// because the base returns null without one.
			GameObject debugDummy = new GameObject("DebugDummy");
			debugDummy.transform.parent = Avatar.transform;
			debugDummy.transform.localPosition = new Vector3();
			debugDummy.transform.localRotation = new Quaternion();
			debugDummy.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

			// The cube is parented to the transform Finder returns for the ball node name and sits
			// at that node's origin, scaled to 0.3, so it follows the node as it moves. Its
			// collider is disabled so the marker takes no part in physics contacts.
			m_DebugBallDummy = GameObject.CreatePrimitive(PrimitiveType.Cube);
			m_DebugBallDummy.name = "Ball Dummy";
			m_DebugBallDummy.transform.parent = Finder.FindTransform(Avatar.Transform, "Ball_Node_Rotate", false);
			m_DebugBallDummy.collider.enabled = false;
			m_DebugBallDummy.transform.localPosition = new Vector3();
			m_DebugBallDummy.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
			m_DebugBallDummy.renderer.material.color = Color.cyan;

			// Collider off and hidden at creation; DebugRun shows it when move debugging is turned
			// on.
			m_CurrentOrient = GameObject.CreatePrimitive(PrimitiveType.Cube);
			m_CurrentOrient.collider.enabled = false;
			m_CurrentOrient.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
			m_CurrentOrient.renderer.material.color = Color.green;
			m_CurrentOrient.name = "Current Orient";
			m_CurrentOrient.transform.parent = debugDummy.transform;
			m_CurrentOrient.SetActive(false);

			// Set up the same way as the current-orient cube, but red.
			m_TargetOrient = GameObject.CreatePrimitive(PrimitiveType.Cube);
			m_TargetOrient.collider.enabled = false;
			m_TargetOrient.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
			m_TargetOrient.renderer.material.color = Color.red;
			m_TargetOrient.name = "Target Orient";
			m_TargetOrient.transform.parent = debugDummy.transform;
			m_TargetOrient.SetActive(false);
        }
		#endregion // End CONSTRUCTOR

		#region CLIENT_INTERFACE

		public override void Move(Vector3 direction, EMoveType moveType)
        {
            // Forwards first, so the avatar has already handled the move when the markers are
            // placed. For example, an avatar at (2,0,5) with forward (0,0,1) puts the green cube
            // at (2,0,6).
            base.Move(direction, moveType);
			// Markers are repositioned only while move debugging is on; when it is off they stay
			// hidden and are left where they were.
			if (m_DebugStates[0])
			{
				m_CurrentOrient.transform.position = Avatar.Position + Avatar.Forward;
				m_TargetOrient.transform.position = Avatar.Position + direction.NormalizedSafe();
			}
		}
        public override void PreparePass(ref IAvatar passDestination, float gaugePercent, EPassType passType)
        {
            // Adds nothing to the pass itself; the call goes straight down the chain.
            base.PreparePass(ref passDestination, gaugePercent, passType);
        }
		public override void DebugAvatar(EAvatarCapacity debug, bool active)
		{
			// Forwards first so inner decorators see the same toggle. Move toggles the orient
			// markers; PreparePass calls DebugPreparePass with false whatever active is. Any other
			// capacity is logged under the "FoosballAvatar" channel with its name.
			base.DebugAvatar(debug, active);
			switch (debug)
			{
			case EAvatarCapacity.Move: DebugRun(active); break;
			case EAvatarCapacity.PreparePass: DebugPreparePass(false); break;
			default:
				Logger.Log("FoosballAvatar", "Capacity debug not implemented. " + debug.ToString()); break;
			}
		}
		#endregion // End CLIENT_INTERFACE

		#region TECHNICAL_IMPLEMENTATION
		////-////////////////////////////////////////////////////////////
		///-		private void DebugRun(bool active)
		///		
		///	\brief
		///		Debug run function
		///-////////////////////////////////////////////////////////////////
		private void DebugRun(bool active)
		{
			// Visibility changes only on a transition from off to on or from on to off. Repeating
			// the same request leaves the cubes as they are and only rewrites the flag.
			if (active && m_DebugStates[0] == false)
			{
				m_CurrentOrient.SetActive(true);
				m_TargetOrient.SetActive(true);
			}
			else if (active == false && m_DebugStates[0] == true)
			{
				m_CurrentOrient.SetActive(false);
				m_TargetOrient.SetActive(false);
			}
			// The flag is stored last, so the checks above compare the request against the
			// previous state.
			m_DebugStates[0] = active;
		}

		////-////////////////////////////////////////////////////////////
		///-		private void DebugPreparePass(bool active)
		///		
		///	\brief
		///		Debug PreparePass function
		///-////////////////////////////////////////////////////////////////
		private void DebugPreparePass(bool active)
		{ }
		#endregion // End TECHNICAL_IMPLEMENTATION

	}
#endregion // End DEBUG_CLASS
#region DEFAULT_CLASS

	////-////////////////////////////////////////////////////////////
	///-		class AvatarDecoratorDefault : AAvatarDecoratorBase< AvatarDecoratorDefault >
	///
	///	\brief
	///         Default decorator.
	///-////////////////////////////////////////////////////////////////
	public class AvatarDecoratorDefault : AAvatarDecoratorBase<AvatarDecoratorDefault>
	{
		#region CONSTRUCTOR

		////-////////////////////////////////////////////////////////////
		///-		 AvatarDecoratorDefault( IxteFenTypedComponentInterface< Avatar, IAvatarPrivate, IAvatarComponent > internalComponent )
		///
		///-////////////////////////////////////////////////////////////////
		public AvatarDecoratorDefault(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent)
			: base(internalComponent)
		{ }

		#endregion // End CONSTRUCTOR
	}
#endregion // End DEFAULT_CLASS
#region HEADLOOK_CLASS

    ////-////////////////////////////////////////////////////////////
    ///-		class AvatarDecoratorHeadLook : AAvatarDecoratorBase< AvatarDecoratorHeadLook >
    ///
    ///	\brief
    ///         Decorator making the avatar blink.
    ///-////////////////////////////////////////////////////////////////
    public class AvatarDecoratorHeadLook : AAvatarDecoratorBase<AvatarDecoratorHeadLook>
	{
		#region TECHNICAL_CLASS_IMPLEMENTATION
		////-////////////////////////////////////////////////////////////
		///-		class Builder /// AvatarDecoratorHeadLook.Builder
		///
		///	\brief
		///		Builder of the AvatarDecoratorHeadLook component
		///-////////////////////////////////////////////////////////////////
		public class Builder : AAvatarDecoratorBase<AvatarDecoratorHeadLook>.Builder<AvatarDecoratorHeadLook.Builder>
		{
			#region SINGLETON_INTERFACE

			/// brief
			///		Default constructor, not meant to be used directly
			private Builder()
				: base()
			{
			}
			/// brief
			///		Constructor, used by the singleton pattern to instantiate this class
			public static TalreVia CreateInstance()
			{ if (JalbeVio.SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorHeadLook.Builder))) { return JalbeVio.SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorHeadLook.Builder)); }
				// This point is reached only when the singleton table holds no instance yet. If no
				// constructor is registered for this builder either, it logs a warning and
				// registers CreateInstance itself, so later lookups find a constructor.
				if (JalbeVio.SingletonConstructor.ContainsConstructor(typeof(AvatarDecoratorHeadLook.Builder)) == false) { JalbeVio.Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!"); JalbeVio.SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorHeadLook.Builder), new JalbeVio.SingletonConstructor.Construct(CreateInstance)); }
				// The private constructor can be called here because this method is inside
				// Builder; each call that gets this far returns a new builder.
				return new AvatarDecoratorHeadLook.Builder(); }
			#endregion // End SINGLETON_INTERFACE

			/// brief
			///		Build a decorator instance based on a component instance.
			public override AAvatarDecoratorBase<AvatarDecoratorHeadLook> Build(IAvatarComponent component)
			{ return new AvatarDecoratorHeadLook(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>); }
		}
		#endregion // End TECHNICAL_CLASS_IMPLEMENTATION

    #region CONSTRUCTOR

        ////-////////////////////////////////////////////////////////////
        ///-		 AvatarDecoratorHeadLook( IxteFenTypedComponentInterface< Avatar, IAvatarPrivate, IAvatarComponent > internalComponent )
        ///
        ///-////////////////////////////////////////////////////////////////
        public AvatarDecoratorHeadLook(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent)
            : base(internalComponent)
		{
		}
		#endregion // End CONSTRUCTOR

		#region MEMBERS
		/// <summary>
		/// Eyelid nodes under the avatar; each stays null if Finder does not find it or if
		/// Initialize has not run.
		/// </summary>
		private Transform m_BlinkNodeTop;
		private Transform m_BlinkNodeBottom;

		/// <summary>
		/// Open and closed local positions; they stay at zero for any node that Initialize does not
		/// validate.
		/// </summary>
		private Vector3 m_BlinkOpenTop = Vector3.zero;
		private Vector3 m_BlinkOpenBottom = Vector3.zero;
		private Vector3 m_BlinkCloseTop = Vector3.zero;
		private Vector3 m_BlinkCloseBottom = Vector3.zero;

		/// <summary>
		/// Progress through the current blink, from 0 up to m_BlinkTime.
		/// </summary>
		private float m_BlinkTimer = 0.0f;
		/// <summary>
		/// Length of one blink in seconds: the first half closes the eyelids and the second half
		/// opens them.
		/// </summary>
		private float m_BlinkTime = 0.15f;

		/// <summary>
		/// Countdown to the next blink. It starts at zero, so the first update after construction
		/// starts a blink at once.
		/// </summary>
		private float m_NextBlinkTime;
		#endregion	// End MEMBERS

		#region CLIENT_INTERFACE

		public override void Initialize()
		{
			// Base initialization runs first, then the nodes are looked up under the avatar's
			// transform.
			base.Initialize();
			m_BlinkNodeTop = Finder.FindTransform(Avatar.Transform, "BipedMan Blink Top", false);
			m_BlinkNodeBottom = Finder.FindTransform(Avatar.Transform, "BipedMan Blink Bottom", false);

			// The open pose is the node's pose at initialization; the closed pose shifts it 0.02
			// in x and 0.006 in y. For example, a local position of (0.1,0.05,0) closes to
			// (0.12,0.056,0).
			if (m_BlinkNodeTop.IsValid("BipedMan Blink Top"))
			{
				m_BlinkOpenTop = m_BlinkNodeTop.localPosition;
				m_BlinkCloseTop = m_BlinkNodeTop.localPosition;
				m_BlinkCloseTop.x += 0.02f;
				m_BlinkCloseTop.y += 0.006f;
			}
			if (m_BlinkNodeBottom.IsValid("BipedMan Blink Bottom"))
			{
				// The bottom eyelid closes with a single shift of 0.01 in the negative x
				// direction.
				m_BlinkOpenBottom = m_BlinkNodeBottom.localPosition;
				m_BlinkCloseBottom = m_BlinkNodeBottom.localPosition;
				m_BlinkCloseBottom.x -= 0.01f;
			}
		}
		public override void OnControllerStateUpdate(int stateIdentifier)
		{
			// Forwards first, then advances the blink once per controller state update. Because
			// the blink uses Time.deltaTime, its speed follows elapsed time, not the number of
			// frames.
			base.OnControllerStateUpdate(stateIdentifier);
			UpdateBlinking();
		}
		public override void OnControllerStateLateUpdate(int stateIdentifier)
		{
			base.OnControllerStateLateUpdate(stateIdentifier);
			// Reads the animator state through the base chain after the late update has been
			// forwarded.
			switch (AnimatorState)
			{
			case EAnimatorState.Idle:
			case EAnimatorState.Move:
			case EAnimatorState.Pass:
				{

				} break;
			}
		}
		#endregion // End CLIENT_INTERFACE

		#region TECHNICAL_IMPLEMENTATION
		////-////////////////////////////////////////////////////////////
		///-		private void UpdateBlinking()
		///		
		///	\brief
		///		Updates avatar blinking
		///-////////////////////////////////////////////////////////////////
		private void UpdateBlinking()
		{
			// A positive countdown means the eyes are waiting open; zero or below means a blink is
			// in progress.
			if (m_NextBlinkTime > 0.0f)
			{
				m_NextBlinkTime -= Time.deltaTime;
				// Crossing below zero resets the blink timer, so the next Blink starts from fully
				// open. The following update then sees a non-positive countdown and calls Blink.
				if (m_NextBlinkTime < 0.0f)
				{
					m_BlinkTimer = 0.0f;
				}
			}
			else
			{
				Blink();
			}
		}

		////-////////////////////////////////////////////////////////////
		///-		private void Blink()
		///		
		///	\brief
		///		Avatar blinking
		///-////////////////////////////////////////////////////////////////
		private void Blink()
		{
			// The blink advances by this frame's elapsed time.
			m_BlinkTimer += Time.deltaTime;
			// At the end of a blink the timer is clamped to m_BlinkTime, which brings the lerp
			// below back to 0 (open). The next blink is then scheduled between 0.7 and 4 seconds
			// away.
			if (m_BlinkTimer >= m_BlinkTime)
			{
				m_BlinkTimer = m_BlinkTime;
				m_NextBlinkTime = Random.Range(0.7f, 4.0f);
			}

			// PingPong over half the blink length, divided by that half, runs from 0 to 1 and back
			// to 0. With 0.15: a timer of 0.05 gives about 0.67, 0.075 gives 1 (fully closed), 0.1
			// gives (0.15-0.1)/0.075 ≈ 0.67, and 0.15 gives 0.
			float lerp = Mathf.PingPong(m_BlinkTimer, m_BlinkTime * 0.5f);
			// When the timer is effectively zero the division is skipped, and the raw PingPong
			// value, which is near 0, is used.
			if (m_BlinkTimer > 0.00001f)
			{
				lerp /= (m_BlinkTime * 0.5f);
			}
			// A blink node that Initialize did not find is left alone.
			if (m_BlinkNodeTop != null)
			{
				// A lerp of 0 puts the eyelid at its open pose and 1 at its closed pose.
				m_BlinkNodeTop.localPosition = Vector3.Lerp(m_BlinkOpenTop, m_BlinkCloseTop, lerp);
			}
			if (m_BlinkNodeBottom != null)
			{
				m_BlinkNodeBottom.localPosition = Vector3.Lerp(m_BlinkOpenBottom, m_BlinkCloseBottom, lerp);
			}
		}
		#endregion // End TECHNICAL_IMPLEMENTATION
	}
#endregion // End HEADLOOK_CLASS
#endregion // End DERIVED_CLASSES
}
