using UnityEngine;
using System;

namespace Sports.Actor
{
    public class ActorAnimationProperties
    {
        public ActorAnimationProperties()
        {
        }
    }

    public class MoveAnimationProperties : ActorAnimationProperties
    {
        public MoveAnimationProperties(int keysCount)
        {
        }

        public void AddPositionKey(float normalizedTime, Vector2 position)
        {
        }
    }

	//the class AActorBase and IActorBase has a lot of common
	//functionality and should derive AActorBase from IActorBase
	//however, the interface IActorBase derives from IActorComponent
	//and IActorComponent intersect with AActorBase thus we must
	//solve this intersection problem
	//so we decided to make IActorBase as the non virtual interface of all
	//actors and AActorBase as the virtual interface used to declare
	//all real actors
	
    public abstract class AActorBase<RealType> : JalbeVio.IxteFen, IActorBase
    {
        /// <summary>
        /// Static per closed generic type, so each RealType keeps its own value.
        /// </summary>
        private static readonly System.Type s_InterfaceType = typeof(RealType);

        protected override void Start()
        {
            base.Start();

			// Uses UnityEngine.Object's bool conversion, so destroyed components count as absent.
			JalbeVio.Scene.CheckAssertion(animator || animation, "Actor must have an animator or an animation component.");
        }

        virtual public void ActorUpdate()
        {
            // -1 marks a call made outside any controller state.
            OnControllerStateUpdate(-1);
        }

        virtual public void ActorFixedUpdate()
        {
            OnControllerStateFixedUpdate(-1);
        }

        virtual public void ActorLateUpdate()
        {
            OnControllerStateLateUpdate(-1);
        }

        virtual public void OnAnimatorMove()
        {
        }

        virtual public void OnAnimatorIK(int layerIndex)
        {
        }

        virtual public void OnControllerStateUpdate(int stateIdentifier)
        {
        }

        virtual public void OnControllerStateFixedUpdate(int stateIdentifier)
        {
        }

        virtual public void OnControllerStateLateUpdate(int stateIdentifier)
        {
        }
			
        virtual public void OnControllerStateEnter(int stateIdentifier)
        {
        }

        virtual public void OnControllerStateExit(int stateIdentifier)
        {
        }

        /// <summary>
        /// The default never asks the controller to leave its current state.
        /// </summary>
        virtual public bool ControllerShouldExitState(int stateIdentifier)
        {
            return false;
        }
        
        public Vector3 Position
        {
            get
            {
                return transform.position;
            }
        }

        public Vector3 Forward
        {
            get
            {
                return transform.forward;
            }
        }

        public Transform Transform
        {
            get
            {
                return transform;
            }
        }

        public GameObject GameObject
        {
            get
            {
                return gameObject;
            }
        }

        /// <summary>
        /// Hides the inherited member and returns the GameObject name.
        /// </summary>
        public new string Name
        {
            get
            {
                return base.name;
            }
        }

        /// <summary>
        /// Reports the RealType argument, not the runtime type from GetType().
        /// </summary>
        public Type InterfaceType
        {
            get
            {
                return s_InterfaceType;
            }
        }
    }

}//namespace Sports.Actor
