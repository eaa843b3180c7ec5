/*
 * Abstract state for a view state machine. It logs enter, exit and delete on the "ViewFSM" channel
 * and offers empty OnGUI and OnDrawGizmos hooks that ViewFSM forwards to. When a machine is
 * assigned, it keeps a typed ViewFSM reference to it. Every view shares one static ExchangeTable
 * slot.
 */
using JalbeVio;
using JalbeVio.FSM;

namespace Sports.View
{
    public abstract class View : FSBState
    {
        #region Members
        protected              ViewFSM       m_ViewFSM;
        #endregion

        #region Accessors
        protected static ExchangeTable s_ExchangeTable = null;
        public    static ExchangeTable GetExchangeTable { get { return s_ExchangeTable; } set { s_ExchangeTable = value; } }
        #endregion

        public override void  Enter()
        {
            base.Enter();

            Logger.Log("ViewFSM", "Enter: "+TypeName);
        }

        public override void  Exit()
        {
            base.Exit();

            Logger.Log("ViewFSM", "Exit: "+TypeName);
        }

        public override void  OnDelete()
        {
            base.OnDelete();
            
            Logger.Log("ViewFSM", "OnDelete: "+TypeName);
        }

        public virtual void OnGUI()
        {
        }

        public virtual void OnDrawGizmos()
        {
        }

        public override   IFiniteStateMachine  FSM
        {
            get { return base.FSM; }
            set 
            { 
                base.FSM = value; 
                // Becomes null when the assigned machine is not a ViewFSM, while base.FSM still
                // holds it.
                m_ViewFSM = value as ViewFSM; 
            } 
        }

        public              ViewFSM       ViewFSM      { get { return m_ViewFSM; } }
    }
}
