/*
 * Base for typed actors that pass engine and controller-state callbacks on to an optional
 * behaviour component and send camera zoom events. Start looks up the NotifierManager singleton
 * that the zoom methods later use. Update hands the frame time to InternalBehaviourComponent. Each
 * actor or controller-state callback goes to InternalBehaviourComponentTyped when one is set and
 * otherwise does nothing, except the exit check, which asserts. The IActorBase properties expose
 * the actor's transform, game object, name and interface type.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MelvoNia.Constants.Event;

//this class was refactored to move all common attributes from
//the different kinds actors to this new class AActorBase, IActorBase
//are mix-ins implemented by actor controllers so that when a method is
//run it will try to dispatch to the respective actor controller if the
//actor base deos not implement the method

namespace Sports.Actor
{

    /// <summary>
    /// RealType must be the concrete actor deriving from this class and implementing RealInterface,
    /// so the typed base can treat it as both.
    /// </summary>
    public abstract class AActorTyped
        <RealType, RealInterface, ComponentInterface> :
        //the actor has a component interface
        JalbeVio.DecoratableBehaviour.IxteFenTyped<RealType, RealInterface, ComponentInterface>,
        //and an actor interface
        IActorBase

        //RealType must be able to evaluate to RealInterface
        where RealType : AActorTyped<RealType, RealInterface, ComponentInterface>, RealInterface

        //RealInterface must be able to evaluate to IActorBase
        where RealInterface : IActorBase

        //ComponentInterface must be able to evaluate to IActorComponent
        where ComponentInterface : IActorComponent
    {
        /// <summary>
        /// The notifier manager.
        /// </summary>
        JalbeVio.NotifierManager m_NotifierManager;

        /// <summary>
        /// The s_ interface type.
        /// </summary>
        private static readonly System.Type s_InterfaceType = typeof(RealInterface);

        protected override void Start()
        {
            base.Start();

            // The field is passed by ref so the singleton lookup can fill it; the zoom methods
            // need it, so they must not be called before Start.
            JalbeVio.Singleton<JalbeVio.NotifierManager>.GetInstance(ref m_NotifierManager);
        }

        protected override void Update()
        {
            if (InternalBehaviourComponent != null)
            {
                // The component receives Time.deltaTime, the seconds elapsed since the previous
                // frame.
                InternalBehaviourComponent.OnUpdate(Time.deltaTime);
            }
        }

        // IActorComponent
        virtual public void ActorUpdate()
        {
            // Reuses the per-state hook with identifier -1 rather than a real state index.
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
            if (InternalBehaviourComponentTyped != null)
            {
                InternalBehaviourComponentTyped.OnAnimatorMove();
            }
        }

        virtual public void OnRenderObject()
        {
            if (InternalBehaviourComponentTyped != null)
            {
                InternalBehaviourComponentTyped.OnRenderObject();
            }
        }

        virtual public void OnAnimatorIK(int layerIndex)
        {
            if (InternalBehaviourComponentTyped != null)
            {
                InternalBehaviourComponentTyped.OnAnimatorIK(layerIndex);
            }
        }

        virtual public void OnControllerStateUpdate(int stateIdentifier)
        {
            if (InternalBehaviourComponentTyped != null)
            {
                InternalBehaviourComponentTyped.OnControllerStateUpdate(stateIdentifier);
            }
        }

        virtual public void OnControllerStateFixedUpdate(int stateIdentifier)
        {
            if (InternalBehaviourComponentTyped != null)
            {
                InternalBehaviourComponentTyped.OnControllerStateFixedUpdate(stateIdentifier);
            }
        }

        virtual public void OnControllerStateLateUpdate(int stateIdentifier)
        {
            if (InternalBehaviourComponentTyped != null)
            {
                InternalBehaviourComponentTyped.OnControllerStateLateUpdate(stateIdentifier);
            }
        }

        virtual public void OnControllerStateEnter(int stateIdentifier)
        {
            if (InternalBehaviourComponentTyped != null)
            {
                InternalBehaviourComponentTyped.OnControllerStateEnter(stateIdentifier);
            }
        }

        virtual public void OnControllerStateExit(int stateIdentifier)
        {
            if (InternalBehaviourComponentTyped != null)
            {
                InternalBehaviourComponentTyped.OnControllerStateExit(stateIdentifier);
            }
        }

        virtual public bool ControllerShouldExitState(int stateIdentifier)
        {
            if (InternalBehaviourComponentTyped != null)
            {
                return InternalBehaviourComponentTyped.ControllerShouldExitState(stateIdentifier);
            }
            // Without a component, the assertion reports the actor's name and the state is never
            // asked to leave.
            JalbeVio.Scene.CheckAssertion(false, "Actor has not component. ("+name+")");
            return false;
        }

        /// <summary>
        /// The default offset is Vector3.up * 0.6, that is (0, 0.6, 0), applied relative to the
        /// actor's transform.
        /// </summary>
        public void SendZoomAtEvent(EZoomAction action, float time, float distance) { SendZoomAtEvent(action, time, distance, Vector3.up * 0.6f); }

        public void SendZoomAtEvent(EZoomAction action, float time, float distance, Vector3 targetOffset)
        {
            // A zoom with zero or negative duration sends nothing.
            if (time > 0f)
            {
                // Receivers read the arguments by position: action, Transform, offset, time,
                // distance.
                List<object> args = new List<object>();
                args.Add(action);
                args.Add(Transform);
                args.Add(targetOffset);
                args.Add(time);
                args.Add(distance);
                m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Camera_ZoomAt, args.ToArray());
            }
        }

        public void SendZoomCancelEvent(EZoomAction action)
        {
            List<object> args = new List<object>();
            args.Add(action);
            // The cancel event is sent even when no zoom was started, carrying only the action.
            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Camera_ZoomCancel, args.ToArray());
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
                return base.transform;
            }
        }

        public GameObject GameObject
        {
            get
            {
                return base.gameObject;
            }
        }

        /// <summary>
        /// The new modifier hides the inherited Name; this returns the Unity object's name.
        /// </summary>
        public new string Name
        {
            get
            {
                return base.name;
            }
        }

        /// <summary>
        /// Holds one value per constructed generic type, since static fields of a generic class
        /// belong to each closed type.
        /// </summary>
        public Type InterfaceType
        {
            get
            {
                return s_InterfaceType;
            }
        }

        protected class AnimationPropertiesReader
        {
            public AnimationPropertiesReader()
            {
            }
        }
    }

}//namespace Sports.Actor
