/*
 * State contracts for the generic machine. The typed variant also carries a settable reference to
 * the state machine that owns it.
 */
using UnityEngine;

namespace JalbeVio.GenericFSM
{
    public interface IFSMState
    {
        void Enter();
        void Update();
        void Exit();
        void OnDelete();

        string TypeName { get; }
    }

    public interface IFSMState<T>
    {
        void Enter();
        void Update();
        void Exit();
        void OnDelete();
        
        string TypeName { get; }

        IFiniteStateMachine FSM { get; set; }
    }
}
