/*
 * Wraps a one-argument delegate taking a B, with a stored default argument. The delegate's result,
 * cast to A, is judged by an optional predicate to decide what OnResult receives.
 */
using UnityEngine;

namespace JalbeVio.Event
{
	public class EventAB<A, B> : Event
	{
		private DelegateAB<A, B> m_Event = null;
		private B m_Param = default(B);
		private System.Predicate<A> m_OptionnalCondition = null;
		
		public EventAB(DelegateAB<A, B> Event, B Param) : base(Event)
		{
			m_Event = Event;
			m_Param = Param;
		}

		public EventAB(DelegateAB<A, B> Event, B Param, System.Predicate<A> OptionnalCondition) : base(Event)
		{
			m_Event = Event;
			m_Param = Param;
			m_OptionnalCondition = OptionnalCondition;
		}

		/*
		 * Methods
		 */
		public bool Invoke(B param)
		{
			if (m_Event != null)
			{
				m_Result = m_Event(param);

				// Reports true only if a predicate exists, the result is non-null and the
				// predicate accepts it. With no predicate the call reports false.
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
				// A missing delegate counts as success.
				return OnResult(true);
			}
		}

		public override bool Invoke()
		{
			return Invoke(m_Param);
		}

		public override bool Invoke(params object[] parameters)
		{
			// A first argument of type B becomes the new stored default. Anything else leaves the
			// previous one in place.
			if (parameters.Length >= 1 && parameters[0] is B)
			{
				m_Param = (B)parameters[0];
			}
			return Invoke();
		}
	}
}
