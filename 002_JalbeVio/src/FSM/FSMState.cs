/*
 * Base state for the finite state machine. Subclasses override the empty Enter, Update, Exit and
 * OnDelete hooks, and the machine that owns a state is kept through the FSM property. Type names
 * are read from the runtime type on first access and cached, so a subclass reports its own name
 * rather than FSMState.
 */
using System;
using UnityEngine;
namespace JalbeVio.FSM
{
[Serializable]
    public class FSMState : TalreVia, IFSMState 
    {
        #region Private/Protected Variables
        /// <summary>
        /// Protected so a subclass can preset its name; while it is empty, TypeName fills it from
        /// the runtime type on first read.
        /// </summary>
        protected       string                      m_TypeName = "";
                private string                      m_TypeNameClean = "";
        private         IFiniteStateMachine         m_FSM;
        #endregion

        #region Public Functions
        public virtual void Enter() {}
        public override void Update() {}
        public virtual void Exit() {}
        public virtual void OnDelete() {}
        #endregion

        #region Public Properties
        public string               TypeName 
        {   
            get
            {
                if(string.IsNullOrEmpty(m_TypeName))
                {
                    // GetType().ToString() yields the namespace-qualified name of the actual
                    // subclass, not of this base class.
                    m_TypeName = this.GetType().ToString();
                }
                return m_TypeName;
            }
        }
        /// <summary>
        /// Keeps only the last dot-separated segment, so "JalbeVio.FSM.IdleState" becomes
        /// "IdleState". Nested types joined with '+' keep their outer name.
        /// </summary>
        public string               TypeNameClean 
        {   
            get
            {
                if(string.IsNullOrEmpty(m_TypeNameClean))
                {
                    m_TypeNameClean = this.GetType().ToString();

                    if(m_TypeNameClean.Contains(".") == true)
                    {
                        string[] clean = m_TypeNameClean.Split('.');
                        m_TypeNameClean = clean[clean.Length-1];
                    }
                }
                return m_TypeNameClean;
            }
        }
        /// <summary>
        /// Virtual so a subclass can react when a machine assigns itself; the base only stores the
        /// reference.
        /// </summary>
        public virtual IFiniteStateMachine FSM {    get {   return m_FSM;   }  set   {   m_FSM = value;  }   }
        #endregion
    }
}
