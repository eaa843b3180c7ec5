/*
 * Wraps a delegate taking an A and a B whose result is checked as a third type C. An optional
 * predicate on C chooses what OnResult receives, and stored arguments back the parameterless call.
 */
using UnityEngine;

namespace JalbeVio.Event
{
	public class EventCAB<A, B, C> : Event
	{
		private DelegateCAB<A, B, C> m_Event = null;
		private A m_Param0 = default(A);
		private B m_Param1 = default(B);
		private System.Predicate<C> m_OptionnalCondition = null;

		public EventCAB(DelegateCAB<A, B, C> Event, A Param0, B Param1) : base(Event)
		{
			m_Event = Event;
			m_Param0 = Param0;
			m_Param1 = Param1;
		}

		public EventCAB(DelegateCAB<A, B, C> Event, A Param0, B Param1, System.Predicate<C> OptionnalCondition) : base(Event)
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

				// Casting the result to C feeds the predicate. True needs a predicate, a non-null
				// result and acceptance; with no predicate the call reports false.
				if (m_OptionnalCondition != null && m_Result != null && m_OptionnalCondition((C)m_Result))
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
				// No delegate means the call reports true.
				return OnResult(true);
			}
		}

		public override bool Invoke()
		{
			return Invoke(m_Param0, m_Param1);
		}

		public override bool Invoke(params object[] parameters)
		{
			// Only a leading A followed by a B replaces the stored pair. Any other input reuses
			// the earlier arguments, and accepted values remain for later calls.
			if (parameters.Length >= 2 && parameters[0] is A && parameters[1] is B)
			{
				m_Param0 = (A)parameters[0];
				m_Param1 = (B)parameters[1];
			}
			return Invoke();
		}
	}
}
