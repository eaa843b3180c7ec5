/*
 * Abstract base for data tables built from an exchange table; subclasses fill one through
 * PrepareDataTable and empty it through Clear.
 */
using UnityEngine;

namespace Sports
{
	public abstract class ADataTable
	{
		
		public abstract bool PrepareDataTable(Sports.View.ExchangeTable exchangeTable);
		public abstract void Clear();
		
		
		// ---

		protected Sports.View.ExchangeTable m_ExchangeTableReference;
		
		protected ADataTable()
		{
			m_ExchangeTableReference = null;
		}
		
		protected ADataTable(Sports.View.ExchangeTable exchangeTable)
		{
			if (exchangeTable != null)
			{
				// The subclass override runs here, before the subclass constructor body.
				PrepareDataTable(exchangeTable);
			}
		}
		
		// ---

		public Sports.View.ExchangeTable ExchangeTableReference
		{
			get
			{
				return m_ExchangeTableReference;
			}
		}
	}
}
