/*
 * State machine that updates, drops all states, reverts, and checks the type of the current or
 * last state by name.
 */
using UnityEngine;

namespace JalbeVio.FSM
{
    public interface IFiniteStateMachine
    {
        void Update();        
        void DropAll();                
        void RevertToLastState();
        bool IsCurrentStateOfType(string typeName);
        bool IsLastStateOfType(string typeName);
    }
}
