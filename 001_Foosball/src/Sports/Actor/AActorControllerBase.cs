/*
 * Runs the state machine of AActorControllerBase: ActorControllerFSM holds the owning controller
 * and a pending next state, and ActorControllerState subclasses are the states it steps. Each
 * sealed state callback first runs the FSM base. Then, while the controller has an actor, it
 * forwards the state's identifier to the controller's OnControllerState methods, which pass it on
 * to the actor. Last, it calls the matching overridable State hook. When the exit check in Update
 * says to leave, the state asks for a transition by identifier and the controller resolves it
 * through RequestNextState and CheckNextState. Enter must run before any other callback, since
 * that is where a state picks up its FSM.
 */
using UnityEngine;
using JalbeVio.FSM;
using JalbeVio;
using MelvoNia.Constants.Event;

namespace Sports.Actor
{
    public abstract partial class AActorControllerBase
        <RealType, ActorType>

        //ActorType must me the realtype parameter RealType
        where RealType : AActorControllerBase<RealType, ActorType>
        //ActorType must one of the two implementations of actors
        where ActorType : AActorBase<ActorType>, IActorBase
    {
        //  Actor controller class
        public sealed class ActorControllerFSM : FiniteStateBehaviour
        {
            /// <summary>
            /// Owning controller, read through ActorControllerTyped to reach its typed self
            /// reference.
            /// </summary>
            private AActorControllerBase<RealType, ActorType> m_ActorController;
            private ActorControllerState m_NextState;

            public ActorControllerFSM(AActorControllerBase<RealType, ActorType> actorController)
            {
                m_ActorController = actorController;
            }

            /// <summary>
            /// Narrows the base ChangeState to controller states; no guard is added.
            /// </summary>
            public void ChangeState(ActorControllerState state)
            {
                base.ChangeState(state);
            }

            /// <summary>
            /// Set by RequestNextState and read by GoToNextState and OnRequestTransition; nothing
            /// in this class clears it.
            /// </summary>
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
            /// The controller's constructor stores itself cast to RealType, so this returns the
            /// same object typed as the concrete controller.
            /// </summary>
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
        }//class ActorControllerFSM

        public abstract class ActorControllerState : FSBState
        {
            protected ActorControllerFSM m_ContextFSM;

            /// <summary>
            /// When true, the update hooks run every frame before the exit check, so a state that
            /// is about to leave still gets its final update.
            /// </summary>
            protected bool m_UpdateWithoutCheck = false;

            /// <summary>
            /// Index into the controller's state array; -1 until the constructor sets it.
            /// </summary>
            protected int m_Identifier = -1;

            public ActorControllerState(int identifier)
            {
                m_Identifier = identifier;
            }

            public sealed override void Enter()
            {
                base.Enter();

                // Cached here so FixedUpdate, Update, LateUpdate and Exit can reach the
                // controller; they assume Enter has already run.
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

                if (m_UpdateWithoutCheck)
                {
                    m_ContextFSM.ActorControllerTyped.OnControllerStateUpdate(m_Identifier);

                    StateUpdate();
                }

                // Exit branch: with no pending state, OnRequestTransition gives -1,
                // RequestNextState then queues the FSM's LastState, and GoToNextState passes it to
                // CheckNextState; with a pending state of identifier 2, element 2 of the state
                // array is queued instead.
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
                    m_ContextFSM.ActorControllerTyped.RequestNextState(OnRequestTransition());
                    m_ContextFSM.ActorControllerTyped.GoToNextState();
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

            /// <summary>
            /// Sealed, so subclasses cannot replace deletion handling.
            /// </summary>
            public sealed override void OnDelete()
            {
                base.OnDelete();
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
            /// By default this asks the controller, which asks its actor, using this state's
            /// identifier.
            /// </summary>
            virtual protected bool ShouldExitState()
            {
                return m_ContextFSM.ActorControllerTyped.ControllerShouldExitState(m_Identifier);
            }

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
