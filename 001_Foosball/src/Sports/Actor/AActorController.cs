using UnityEngine;
using System;

namespace Sports.Actor
{
    //RealType is not used directly but some functions need it to downcast
    //m_ThisReferenceInterface to m_ThisReferenceTyped
    public abstract partial class AActorControllerBase<RealType, ActorType> : JalbeVio.TalreVia, IActorBase
    {
        // important because we want to declare AActorControllerTyped and not its
        // implementations per actor type
        protected ActorControllerFSM m_InternalFSM;

        protected ActorType m_Actor;

        protected ActorControllerState[] m_InternalStates;

        //this is the "this" member but with the CRTP type
        private RealType m_ThisReferenceTyped;

        /// <summary>
        /// Decides how to enter the given state. NextState is not cleared before this call.
        /// </summary>
        abstract public void CheckNextState(ActorControllerState state);

        /// <summary>
        /// statesCount sizes m_InternalStates. Slots start null, and subclasses fill each one at
        /// the index equal to its state identifier.
        /// </summary>
        public AActorControllerBase(ActorType actor, int statesCount)
        {
            UnityEngineExtensions.IsValid(actor, "ActorController - Actor cannot be null");
            m_Actor = actor;

            // The FSM reads m_ThisReferenceTyped only through its property later, so creating it
            // before that field is assigned is harmless.
            m_InternalFSM = new ActorControllerFSM(this);
            m_InternalStates = new ActorControllerState[statesCount];
            // Throws InvalidCastException unless this object is a RealType. The constraint alone
            // does not guarantee that.
            m_ThisReferenceTyped = (RealType)this;
        }

        protected static readonly System.Type s_InterfaceType = typeof(RealType);

        public virtual void ActorUpdate()
        {
            // One FSM tick. The current state calls back into the OnControllerState methods below,
            // which forward to the actor.
            m_InternalFSM.Update();
        }

        public virtual void ActorFixedUpdate()
        {
            m_InternalFSM.FixedUpdate();
        }

        public virtual void ActorLateUpdate()
        {
            m_InternalFSM.LateUpdate();
        }

        public virtual void OnControllerStateEnter(int stateIdentifier)
        {
            Actor.OnControllerStateEnter(stateIdentifier);
        }

        public virtual void OnControllerStateExit(int stateIdentifier)
        {
            Actor.OnControllerStateExit(stateIdentifier);
        }

        public virtual void OnControllerStateUpdate(int stateIdentifier)
        {
            Actor.OnControllerStateUpdate(stateIdentifier);
        }

        public virtual void OnControllerStateFixedUpdate(int stateIdentifier)
        {
            Actor.OnControllerStateFixedUpdate(stateIdentifier);
        }

        public virtual void OnControllerStateLateUpdate(int stateIdentifier)
        {
            Actor.OnControllerStateLateUpdate(stateIdentifier);
        }

        public virtual bool ControllerShouldExitState(int stateIdentifier)
        {
            return Actor.ControllerShouldExitState(stateIdentifier);
        }

        //  If method is called a negative integer, it will use from lastState
        public void RequestNextState(int identifier)
        {
            //  If negative identifier, it will be a transition to the lastState of 
            //  the controller, otherwise it will used as an index of the states.
            if (identifier > -1)
            {
                // Identifier must be in 0..statesCount-1, or the lookup throws
                // IndexOutOfRangeException.
                m_InternalFSM.NextState = m_InternalStates[identifier];
            }
            else
            {
                m_InternalFSM.NextState = (ActorControllerState)m_InternalFSM.LastState;
            }
        }

        //this simply invokes checking the next state by calling CheckNextState
        public void GoToNextState()
        {
            // The pending state stays set after this call.
            CheckNextState(m_InternalFSM.NextState);
        }

        protected ActorType Actor
        {
            get
            {
                return m_Actor;
            }
        }
			
		public string CurrentStateName {
			get
			{
				// Throws NullReferenceException before any state has been entered.
				return m_InternalFSM.CurrentState.TypeNameClean;
			}		
		}

        /// <summary>
        /// Where the controlled actor is, and the names of its object : a controller stands for
        /// its actor.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return Actor.Position;
            }
        }

        public Vector3 Forward
        {
            get
            {
                return Actor.Forward;
            }
        }

        public Transform Transform
        {
            get
            {
                return Actor.Transform;
            }
        }

        public GameObject GameObject
        {
            get
            {
                return Actor.GameObject;
            }
        }

        public string Name
        {
            get
            {
                return Actor.Name;
            }
        }

        /// <summary>
        /// Reports RealType here. The typed controller reports ActorInterface instead.
        /// </summary>
        public Type InterfaceType
        {
            get
            {
                return s_InterfaceType;
            }
        }

        //one of the replaced functions for AInterface implicit casting
        public static implicit operator RealType(AActorControllerBase<RealType, ActorType> actorController)
        {
            return (RealType) actorController;
        }
    }//class ActorController

    public abstract partial class AActorControllerTyped<RealType, ActorType, ActorInterface, ActorComponentInterface> : JalbeVio.TalreVia, IActorBase
    {
        // important because we want to declare AActorControllerTyped and not its
        // implementations per actor type
        protected ActorControllerFSM m_InternalFSM;

        protected ActorType m_Actor;

        protected ActorControllerState[] m_InternalStates;

        private ActorInterface m_ThisReferenceInterface = default(ActorInterface);

        //this is the "this" member but with the CRTP type
        private RealType m_ThisReferenceTyped;

        abstract public void CheckNextState(ActorControllerState state);

        public AActorControllerTyped(ActorType actor, int statesCount)
        {
            // A null actor is only logged. States then skip their callbacks, except updates run
            // through m_UpdateWithoutCheck, which reach Actor and throw.
            if (actor == null)
            {
                JalbeVio.Logger.Log("Error", "ActorController - Actor cannot be null");
            }
            m_Actor = actor;

            m_InternalFSM = new ActorControllerFSM(this);
            m_InternalStates = new ActorControllerState[statesCount];
            m_ThisReferenceInterface = this;
            // Throws InvalidCastException unless this object is a RealType.
            m_ThisReferenceTyped = (RealType)this;
        }

        protected static readonly System.Type s_InterfaceType = typeof(ActorInterface);

        public virtual void ActorUpdate()
        {
            m_InternalFSM.Update();
        }

        public virtual void ActorFixedUpdate()
        {
            m_InternalFSM.FixedUpdate();
        }

        public virtual void ActorLateUpdate()
        {
            m_InternalFSM.LateUpdate();
        }

        public virtual void OnControllerStateEnter(int stateIdentifier)
        {
            Actor.OnControllerStateEnter(stateIdentifier);
        }

        public virtual void OnControllerStateExit(int stateIdentifier)
        {
            Actor.OnControllerStateExit(stateIdentifier);
        }

        public virtual void OnControllerStateUpdate(int stateIdentifier)
        {
            Actor.OnControllerStateUpdate(stateIdentifier);
        }

        public virtual void OnControllerStateFixedUpdate(int stateIdentifier)
        {
            Actor.OnControllerStateFixedUpdate(stateIdentifier);
        }

        public virtual void OnControllerStateLateUpdate(int stateIdentifier)
        {
            Actor.OnControllerStateLateUpdate(stateIdentifier);
        }

        public virtual bool ControllerShouldExitState(int stateIdentifier)
        {
            return Actor.ControllerShouldExitState(stateIdentifier);
        }

        //  If method is called a negative integer, it will use from nextState and if nextState is null it will use the first state
        public void GoToNextState(int identifier)
        {
            ActorControllerState state = null;
            if (identifier > -1)
            {
                state = m_InternalStates[identifier];
            }
            else if (m_InternalFSM.NextState != null)
            {
                state = m_InternalFSM.NextState;
                // Cleared so the same pending state is not taken twice.
                m_InternalFSM.NextState = null;
            }
            else
            {
                state = m_InternalStates[0];
            }

            CheckNextState(state);
        }

        protected ActorType Actor
        {
            get
            {
                return m_Actor;
            }
        }

        public string CurrentStateName
        {
            get
            {
                // Throws NullReferenceException before any state has been entered.
                return m_InternalFSM.CurrentState.TypeNameClean;
            }
        }

        /// <summary>
        /// Where the controlled actor is, and the names of its object : a controller stands for
        /// its actor.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return Actor.Position;
            }
        }

        public Vector3 Forward
        {
            get
            {
                return Actor.Forward;
            }
        }

        public Transform Transform
        {
            get
            {
                return Actor.Transform;
            }
        }

        public GameObject GameObject
        {
            get
            {
                return Actor.GameObject;
            }
        }

        public string Name
        {
            get
            {
                return Actor.Name;
            }
        }

        public System.Type InterfaceType
        {
            get
            {
                return s_InterfaceType;
            }
        }

        //replaced functions for AInterface implicit casting
        public static implicit operator ActorInterface(AActorControllerTyped<RealType, ActorType, ActorInterface, ActorComponentInterface> actorController)
        {
            // Goes through object because C# has no direct conversion from this class to a type
            // parameter.
            return (ActorInterface)(object)actorController;
        }

        //one of the replaced functions for AInterface implicit casting
        public static implicit operator RealType(AActorControllerTyped<RealType, ActorType, ActorInterface, ActorComponentInterface> actorController)
        {
            return (RealType)actorController;
        }
    }//class ActorController
}//namespace Sports.Actor
