/*
 * Runs the state machine of AActorControllerTyped, adding guarded state changes to the pattern of
 * the untyped controller. ActorControllerFSM.ChangeState lets a change through only when the
 * current state agrees through CanExitStateTo and the optional condition delegate returns true. A
 * refused change can instead be queued as the next state when the caller's delegate accepts it.
 * ActorControllerState callbacks forward the state identifier to the controller and then to
 * overridable State hooks. On an exit signal in Update, the state hands an index to GoToNextState,
 * which falls back to the queued state or to state 0. The FSM exposes the controller both as the
 * actor interface and as the concrete type.
 */
using UnityEngine;
using JalbeVio.FSM;
using JalbeVio;
using MelvoNia.Constants.Event;

namespace Sports.Actor
{
    public abstract partial class AActorControllerTyped
        <RealType, ActorType, ActorInterface, ActorComponentInterface>

        //ActorType must me the realtype parameter RealType
        where RealType : AActorControllerTyped<RealType, ActorType, ActorInterface, ActorComponentInterface>, ActorInterface
        //ActorType must one of the two implementations of actors
        where ActorType : AActorTyped<ActorType, ActorInterface, ActorComponentInterface>, ActorInterface
        //ActorInterface must me an IActorBase typed
        where ActorInterface : IActorBase
        //ActorComponentInterface must be an IActorComponent typed
        where ActorComponentInterface : IActorComponent
    {
        //  Actor controller class
        public sealed class ActorControllerFSM : FiniteStateBehaviour
        {
            private AActorControllerTyped<RealType, ActorType, ActorInterface, ActorComponentInterface> m_ActorController;
            private ActorControllerState m_NextState;

            public ActorControllerFSM(AActorControllerTyped<RealType, ActorType, ActorInterface, ActorComponentInterface> actorController)
            {
                m_ActorController = actorController;
                m_DepthOfStack = 1;
            }

            /// <summary>
            /// With no current state only conditionFunc decides, and a null conditionFunc counts as
            /// true; if the current state refuses, b stays false whatever conditionFunc returns.
            /// </summary>
            public void ChangeState(ActorControllerState state, ChangeStateConditionDelegate conditionFunc, SetNextStateConditionDelegate toNextConditionFunc)
            {
                bool b = true;
                if (CurrentState != null)
                {
                    // The cast uses as, so every current state must be an ActorControllerState or
                    // this line throws.
                    b &= (CurrentState as ActorControllerState).CanExitStateTo(state);
                }
                if (conditionFunc != null)
                {
                    b &= conditionFunc();
                }
                // On refusal the target is queued in m_NextState only if toNextConditionFunc
                // accepts it; that delegate is called only in this case and must be non-null
                // whenever refusal is possible.
                if (b)
                {
                    base.ChangeState(state);
                    // A queued state that has just been entered is dropped from the queue so it is
                    // not entered a second time.
                    if (NextState == state)
                    {
                        NextState = null;
                    }
                }
                else if (toNextConditionFunc(state))
                {
                    m_NextState = state;
                }
            }

            /// <summary>
            /// Same rules as the overload above, except that conditionParam is handed to the
            /// condition delegate.
            /// </summary>
            public void ChangeState(ActorControllerState state, ChangeStateConditionDelegateWithParam conditionFunc, object conditionParam, SetNextStateConditionDelegate toNextConditionFunc)
            {
                bool b = true;
                if (CurrentState != null)
                {
                    b &= (CurrentState as ActorControllerState).CanExitStateTo(state);
                }
                if (conditionFunc != null)
                {
                    b &= conditionFunc(conditionParam);
                }
                if (b)
                {
                    base.ChangeState(state);
                    if (NextState == state)
                    {
                        NextState = null;
                    }
                }
                else if (toNextConditionFunc(state))
                {
                    m_NextState = state;
                }
            }

            public ActorControllerState NextState
            {
                get
                {
                    return m_NextState;
                }
                set
                {
                    m_NextState = value;
                }
            }

            /// <summary>
            /// The constructor stores the controller as ActorInterface, so callers can reach it
            /// through the actor interface.
            /// </summary>
            public ActorInterface ActorController
            {
                get
                {
                    return m_ActorController.m_ThisReferenceInterface;
                }
            }

            public RealType ActorControllerTyped
            {
                get
                {
                    return m_ActorController.m_ThisReferenceTyped;
                }
            }

            public string Name
            {
                get
                {
                    return ActorControllerTyped.Name;
                }
            }

            /// <summary>
            /// Guards for ChangeState: a plain condition, one taking a caller object, and one
            /// deciding whether a refused target should be queued.
            /// </summary>
            public delegate bool ChangeStateConditionDelegate();
            public delegate bool ChangeStateConditionDelegateWithParam(object param);
            public delegate bool SetNextStateConditionDelegate(ActorControllerState toState);
        }//class ActorControllerFSM

        public abstract class ActorControllerState : FSBState
        {
            /// <summary>
            /// Cached on Enter; the other callbacks assume Enter has already run.
            /// </summary>
            protected ActorControllerFSM m_ContextFSM;

            protected bool m_UpdateWithoutCheck = false;

            protected bool m_OldAction = false;

            protected int m_Identifier = -1;

            public ActorControllerState(int identifier)
            {
                m_Identifier = identifier;
            }

            public sealed override void Enter()
            {
                base.Enter();

                m_ContextFSM = FSM as ActorControllerFSM;

                if (m_ContextFSM.ActorControllerTyped.Actor != null)
                {
                    m_ContextFSM.ActorControllerTyped.OnControllerStateEnter(m_Identifier);

                    StateEnter();
                }
            }

            public sealed override void FixedUpdate()
            {
                base.FixedUpdate();

                if (m_ContextFSM.ActorControllerTyped.Actor != null && !ShouldExitState())
                {
                    m_ContextFSM.ActorControllerTyped.OnControllerStateFixedUpdate(m_Identifier);

                    StateFixedUpdate();
                }
            }

            public sealed override void Update()
            {
                base.Update();

                // When set, the update hooks run every frame before the exit check, so a leaving
                // state still gets its final update.
                if (m_UpdateWithoutCheck)
                {
                    m_ContextFSM.ActorControllerTyped.OnControllerStateUpdate(m_Identifier);

                    StateUpdate();
                }

                if (m_ContextFSM.ActorControllerTyped.Actor != null && !ShouldExitState())
                {
                    if (!m_UpdateWithoutCheck)
                    {
                        m_ContextFSM.ActorControllerTyped.OnControllerStateUpdate(m_Identifier);

                        StateUpdate();
                    }
                }
                else if (m_ContextFSM.ActorControllerTyped.Actor != null)
                {
                    // Example: a queued state with identifier 2 gives index 2, and element 2 of
                    // the state array goes to CheckNextState; the queue stays set until a
                    // ChangeState enters that state. With nothing queued, the index is -1 and
                    // GoToNextState falls back to state 0.
                    m_ContextFSM.ActorControllerTyped.GoToNextState(OnRequestTransition());
                }
            }

            public sealed override void LateUpdate()
            {
                base.LateUpdate();

                if (m_ContextFSM.ActorControllerTyped.Actor != null && !ShouldExitState())
                {
                    m_ContextFSM.ActorControllerTyped.OnControllerStateLateUpdate(m_Identifier);

                    StateLateUpdate();
                }
            }

            public sealed override void Exit()
            {
                base.Exit();

                if (m_ContextFSM.ActorControllerTyped.Actor != null)
                {
                    m_ContextFSM.ActorControllerTyped.OnControllerStateExit(m_Identifier);

                    StateExit();
                }
            }

            public sealed override void OnDelete()
            {
                base.OnDelete();
            }

            /// <summary>
            /// By default this ignores the target and allows leaving whenever ShouldExitState says
            /// so; override it to allow or refuse specific targets.
            /// </summary>
            virtual public bool CanExitStateTo(ActorControllerState state)
            {
                return ShouldExitState();
            }

            virtual protected void StateEnter()
            {
            }

            virtual protected void StateExit()
            {
            }

            virtual protected void StateUpdate()
            {
            }

            virtual protected void StateFixedUpdate()
            {
            }

            virtual protected void StateLateUpdate()
            {
            }

            /// <summary>
            /// Asks the controller, which asks its actor, with this state's identifier.
            /// </summary>
            virtual protected bool ShouldExitState()
            {
                return m_ContextFSM.ActorControllerTyped.ControllerShouldExitState(m_Identifier);
            }

            /// <summary>
            /// GoToNextState uses the returned value as a direct index into the state array, so a
            /// queued state's identifier must equal its position there.
            /// </summary>
            virtual protected int OnRequestTransition()
            {
                if (m_ContextFSM.NextState == null)
                {
                    return -1;
                }
                else
                {
                    return m_ContextFSM.NextState.StateIdentifier;
                }
            }

            public int StateIdentifier
            {
                get
                {
                    return m_Identifier;
                }
            }
        }//class ActorControlerState
    }//abstract class AActorControllerBase
}//namespace Sports.Actor
