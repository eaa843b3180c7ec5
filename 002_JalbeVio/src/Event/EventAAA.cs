/*
 * Wraps a delegate that takes two arguments of type A and stores default arguments for the
 * parameterless call. It reports the outcome through OnResult, using an optional predicate applied
 * to the delegate's result cast to A.
 */
using UnityEngine;

namespace JalbeVio.Event
{
	public class EventAAA<A> : Event
	{
		private DelegateAAA<A> m_Event = null;
		private A m_Param0 = default(A);
		private A m_Param1 = default(A);
		private System.Predicate<A> m_OptionnalCondition = null ;
		
		public EventAAA(DelegateAAA<A> Event, A Param0, A Param1) : base(Event)
		{
			m_Event = Event;
			m_Param0 = Param0;
			m_Param1 = Param1;
		}

		public EventAAA(DelegateAAA<A> Event, A Param0, A Param1, System.Predicate<A> OptionnalCondition) : base(Event)
		{
			m_Event = Event;
			m_Param0 = Param0;
			m_Param1 = Param1;
			m_OptionnalCondition = OptionnalCondition;
		}

		/*
		 * Methods
		 */
		public bool Invoke(A param0, A param1)
		{
			if (m_Event != null)
			{
				m_Result = m_Event(param0, param1);

				// Success needs all three: a predicate, a non-null result, and the predicate
				// accepting that result. With no predicate set, every delegate call reports false.
				if (m_OptionnalCondition != null && m_Result != null && m_OptionnalCondition((A)m_Result))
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
				// With no delegate there is nothing to test, so the call reports true.
				return OnResult(true);
			}
		}

		public override bool Invoke()
		{
			return Invoke(m_Param0, m_Param1);
		}

		public override bool Invoke(params object[] parameters)
		{
			// Given arguments replace the stored ones only when there are at least two and both
			// are A. Otherwise the earlier values are reused, and accepted values stay for later
			// parameterless calls.
			if (parameters.Length >= 2 && parameters[0] is A && parameters[1] is A)
			{
				m_Param0 = (A)parameters[0];
				m_Param1 = (A)parameters[1];
			}
			return Invoke();
		}
	}
}
