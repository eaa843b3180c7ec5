/*
 * Base for the states of a TargetSystem state machine. It gives subclasses the owning target
 * system and the data table, and a StreamAxis that does nothing unless a state overrides it to
 * react to stick input.
 */
namespace Jokgu.TargetSystem
{
    using Jokgu.Game;

    using MelvoNia;

    using UnityEngine;
    using JalbeVio;

    public abstract class BaseState : JalbeVio.FSM.FSMState
    {

        //---------------------------
        //---------------------------
        //---------------------------
        protected BaseState(TargetSystem ts, DataTable dt)
        {
            m_TargetSystem = ts;
            m_DataTable = dt;
        }
       
        //---------------------------
        //---------------------------
        //---------------------------
        public virtual void StreamAxis(Vector3 axis)
        {

        }
        
        //---------------------------
        //---------------------------
        //---------------------------
        protected TargetSystem m_TargetSystem;
        protected DataTable m_DataTable;
    }
}
