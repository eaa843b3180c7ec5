/*
 * Process-wide key/value store kept in a Hashtable and reached through a singleton created on
 * first access. Entries are added or overwritten by key and read back through a ref parameter
 * along with a found flag. Shutdown empties the table. RestoreFromMemento returns whichever table
 * a memento captured.
 */
using Hashtable = System.Collections.Hashtable;
using UnityEngine;
using JalbeVio;

namespace Sports.View
{
	public class ExchangeTable : TalreVia
	{
#region Fields
		private Hashtable m_ElementsTable;
#endregion
//-------------------------------------------------------------------
//External
//-------------------------------------------------------------------
#region Singleton
		private static ExchangeTable s_Instance = null;
		public static ExchangeTable Instance()
		{
			if (s_Instance == null)
			{
				s_Instance = new ExchangeTable();
			}
			return s_Instance;
		}

		private ExchangeTable()
		{
			m_ElementsTable = new Hashtable();
		}
#endregion

		public override void Shutdown()
		{
			m_ElementsTable.Clear();
		}
//-------------------------------------------------------------------
		public void AddElement(object key, object value)
		{
			// On an existing key this overwrites instead of letting Hashtable.Add throw.
			// SetElement adds a missing key, so the two calls act the same.
			if(m_ElementsTable.ContainsKey(key))
			{
				SetElement(key,value);
                return;
			}

			m_ElementsTable.Add(key,value);
		}

		public void RemoveElement(object key)
		{
			if(m_ElementsTable.ContainsKey(key))
			{
				m_ElementsTable.Remove(key);
			}
		}
//-------------------------------------------------------------------
		public void SetElement(object key, object value)
		{
            if(!m_ElementsTable.ContainsKey(key))
            { AddElement(key,value); return; }

            m_ElementsTable[key] = value;
		}

		/// <summary>
		/// A missing key returns false and leaves value untouched. A stored null returns true with
		/// null.
		/// </summary>
		public bool GetElement(object key, ref object value)
		{
			if(m_ElementsTable.ContainsKey(key))
			{
				value = m_ElementsTable[key];
				return true;
			}

			return false;
		}

		public ExchangeTable RestoreFromMemento(ExchangeTableMemento tableMemento)
		{
			ExchangeTable tmp = null;
			// Returns the memento's table, not this instance, which serves only as the target of
			// the call.
			tableMemento.RestoreTable(ref tmp);
			return tmp;
		}

//-------------------------------------------------------------------
#region Accessors
		public Hashtable Elements
		{ get { return m_ElementsTable; } }
#endregion
//-------------------------------------------------------------------
	}
}
