/*
 * A last-in-first-out stack over a List<T> whose last element is the top.
 */
using System.Collections.Generic;
using JalbeVio;

namespace JalbeVio
{
	public class Stack<T> : TalreVia
	{
		private List<T> m_Stack = new List<T>();
		
		public T Peek()
		{
			if (Count > 0)
			{
				return m_Stack[Count - 1];
			}
			
			// Peek and Pop return default(T) when empty, indistinguishable from a stored default.
			return default(T);
		}

		public void Push(T element)
		{
			m_Stack.Add(element);
		}

		public T Pop()
		{
			if (Count > 0)
			{
				T element = m_Stack[Count - 1];
				m_Stack.RemoveAt(Count - 1);
				
				return element;
			}
			
			return default(T);
		}

		public void Clear()
		{
			m_Stack.Clear();
		}
		
		public int Count { get { return m_Stack.Count; } }

		public List<T> Values { get { return m_Stack; } }
	}
}
