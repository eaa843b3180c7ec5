/*
 * State machine that forwards OnGUI and OnDrawGizmos to its current state, cast to View. It can
 * also save one ExchangeTable reference in a memento and restore it once.
 */
using UnityEngine;
using JalbeVio.FSM;

namespace Sports.View
{
    public class ViewFSM : FiniteStateBehaviour
    {
        public ViewFSM()
        {}

        public virtual void OnGUI()
        {
            if(CurrentState!=null)
            { ((Sports.View.View)CurrentState).OnGUI(); }
        }

        public virtual void OnDrawGizmos()
        {
            // Gizmos are forwarded only during play.
            if(!Application.isPlaying)
            { return; }

            if(CurrentState!=null)
            { ((Sports.View.View)CurrentState).OnDrawGizmos(); }
        }

        private ExchangeTableMemento m_ExchangeTableMemento;
        public void SaveExchangeTable(ExchangeTable exchangeTable)
        {
            m_ExchangeTableMemento = new ExchangeTableMemento(exchangeTable);
        }

        public void RestoreExchangeTable(ref ExchangeTable exchangeTable)
        {
            if(m_ExchangeTableMemento != null)
            {
                // The passed table must be non-null, since the call is made on it, but the result
                // is the saved table. The memento is cleared afterwards, so a second restore
                // leaves the reference unchanged.
                exchangeTable = exchangeTable.RestoreFromMemento(m_ExchangeTableMemento);
            }

            m_ExchangeTableMemento = null;
        }
    }
}
