/*
 * Generic counterpart of the state base, with the same empty Enter, Update, Exit and OnDelete
 * hooks and a stored owning machine. Type names are taken from the runtime type and cached. It
 * implements both the plain and the generic state interfaces, so a machine typed either way can
 * hold it.
 */
using System;
using UnityEngine;
namespace JalbeVio.GenericFSM
{
[Serializable]
    public class FSMState<T> : TalreVia, IFSMState, IFSMState<T>
    {
        #region Private/Protected Variables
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
                    m_TypeName = this.GetType().ToString();
                }
                return m_TypeName;
            }
        }
        public string               TypeNameClean 
        {   
            get
            {
                if(string.IsNullOrEmpty(m_TypeNameClean))
                {
                    // Computed once through UnityEngineExtensions.ClassNameClean; if the result is
                    // empty, the next read computes it again.
                    m_TypeNameClean = UnityEngineExtensions.ClassNameClean(this.GetType().ToString());
                }
                return m_TypeNameClean;
            }
        }
        public virtual IFiniteStateMachine FSM {    get {   return m_FSM;   }  set   {   m_FSM = value;  }   }
        #endregion
    }
}
