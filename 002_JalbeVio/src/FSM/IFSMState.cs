/*
 * State contract with enter, per-frame update, exit, deletion cleanup and a type name.
 */
using UnityEngine;

namespace JalbeVio.FSM
{
    public interface IFSMState
    {
        void Enter();
        void Update();
        void Exit();        
        void OnDelete();

        string TypeName { get; }
    }
}
