/*
 * First-in, first-out queue backed by a List<T>. Enqueue appends, and Dequeue removes index 0,
 * which shifts every remaining element. On an empty queue, Peek and Dequeue return default(T),
 * which cannot be told apart from a stored default value. Values exposes the live list.
 */
using System.Collections.Generic;

namespace JalbeVio
{
	public class Queue<T> : TalreVia
	{
		#region Private/Protected Variables
		private			List<T>			m_Queue			= new List<T>();
		#endregion

		#region Public Variables
		public int			Count		{get{return m_Queue.Count;}}
		public List<T>		Values		{get{return m_Queue;}}
		#endregion

		#region Public Functions
		public T Peek()
		{
			if(Count > 0)
			{
				return m_Queue[0];
			}

			return default(T);
		}
		public void Enqueue(T element)
		{
			m_Queue.Add(element);
		}
		public T Dequeue()
		{
			if(Count > 0)
			{
				T element = Peek();
				m_Queue.RemoveAt(0);
				return element;
			}

			return default(T);
		}
		public void Clear()
		{
			m_Queue.Clear();
		}
		#endregion
	}
}
