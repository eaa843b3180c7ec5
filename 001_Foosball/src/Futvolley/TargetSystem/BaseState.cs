#region Using Directives

using UnityEngine;
using Sports.Actor;
using JalbeVio.FSM;
using Futvolley.Avatar;

#endregion Using Directives

namespace Futvolley.TargetSystem
{
    /// <summary>
    /// Base class for all other state. Gives a pointer to the TargetSystem and pointers to these interfaces.
    /// </summary>
    public abstract class BaseState : FSMState
    {
        #region Protected Attributes
        /// <summary>
        /// Shared by all target states: the owning target system and the match data table.
        /// </summary>
        protected TargetSystem m_TargetSystem;
        protected DataTable m_DataTable;
        #endregion // Protected Attributes

        #region Protected Constructors and Destructors
        /// <summary>
        /// Subclasses read the field and avatar through these references, so neither should be
        /// null.
        /// </summary>
        protected BaseState(TargetSystem ts, DataTable dt)
        {
            m_TargetSystem = ts;
            m_DataTable = dt;
        }
        #endregion // Protected Constructors and Destructors
        #region Public Methods

        /// <summary>
        /// faible for this current state approach, but gameplay dependency
        /// </summary>
        public virtual void StreamAxis(Vector3 axis)
        {
        }

        #endregion // Public Methods

    }
}
