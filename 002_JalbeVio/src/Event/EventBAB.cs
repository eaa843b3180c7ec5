/*
 * Wraps a delegate taking an A and a B whose result is judged as a B. An optional predicate on B
 * decides whether OnResult receives true, and stored arguments serve the parameterless call.
 */
using UnityEngine;

namespace JalbeVio.Event
{
	public class EventBAB<A, B> : Event
	{
		private DelegateSecondBAB<A, B> m_Event = null;
		private A m_Param0 = default(A);
		private B m_Param1 = default(B);
		private System.Predicate<B> m_OptionnalCondition = null;

		public EventBAB(DelegateSecondBAB<A, B> Event, A Param0, B Param1) : base(Event)
		{
			m_Event = Event;
			m_Param0 = Param0;
			m_Param1 = Param1;
		}

		public EventBAB(DelegateSecondBAB<A, B> Event, A Param0, B Param1, System.Predicate<B> OptionnalCondition) : base(Event)
		{
			m_Event = Event;
			m_Param0 = Param0;
			m_Param1 = Param1;
			m_OptionnalCondition = OptionnalCondition;
		}

		/*
		 * Methods
		 */
		public bool Invoke(A param0, B param1)
		{
			if (m_Event != null)
			{
				m_Result = m_Event(param0, param1);

				// The result is cast to B for the predicate. True needs a predicate, a non-null
				// result and acceptance; a call without a predicate reports false.
				if (m_OptionnalCondition != null && m_Result != null && m_OptionnalCondition((B)m_Result))
				{
					return OnResult(true);
				}
				else
				{
					return OnResult(false);
				}
			}
			else
			{
				// With no delegate the call reports true.
				return OnResult(true);
			}
		}

		public override bool Invoke()
		{
			return Invoke(m_Param0, m_Param1);
		}

		public override bool Invoke(params object[] parameters)
		{
			// The stored pair is replaced only when the first two arguments are an A and a B.
			// Otherwise the old pair is reused, and new values persist for later calls.
			if (parameters.Length >= 2 && parameters[0] is A && parameters[1] is B)
			{
				m_Param0 = (A)parameters[0];
				m_Param1 = (B)parameters[1];
			}
			return Invoke();
		}
	}
}
