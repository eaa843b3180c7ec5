/*
 * Holds a reference to one ExchangeTable and hands that same reference back through RestoreTable.
 * No entries are copied.
 */
using UnityEngine;
using JalbeVio;

namespace Sports.View
{
    public class ExchangeTableMemento : TalreVia
    {
        private ExchangeTable m_ExchangeTable;

        public ExchangeTableMemento(ExchangeTable table)
        {
            m_ExchangeTable = table;
        }

        public void RestoreTable(ref ExchangeTable tableReference)
        {
            tableReference = m_ExchangeTable;
        }
    }
}
