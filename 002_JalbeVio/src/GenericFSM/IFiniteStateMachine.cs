/*
 * Machine contracts. The plain one mirrors the non-generic FSM interface. The typed one, over
 * FSMState<T>, adds changing state with an option to clear the state stack, finding the first or
 * all states with a given type name, and reading the current and last states.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalbeVio.GenericFSM
{
    public interface IFiniteStateMachine
    {
        void Update();
        void DropAll();
        void RevertToLastState();
        bool IsCurrentStateOfType( string typeName );
        bool IsLastStateOfType( string typeName );
    }

    public interface IFiniteStateMachine<T>
    {
        void Update();
        void ChangeState( FSMState<T> newState, bool doesClearStack );
        void ChangeState( FSMState<T> newState );
        void DropAll();
        void RevertToLastState();
        FSMState<T> FindFirstStateOfType( string typeName );
        List<FSMState<T>> StatesOfType( string typeName );
        bool IsCurrentStateOfType( string typeName );
        bool IsLastStateOfType( string typeName );
        
        FSMState<T> CurrentState { get; set; }
        FSMState<T> LastState { get; }
    }
}
