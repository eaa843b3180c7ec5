/*
 * Singleton base for observation events that records which observable object is raising it; the
 * caller is set before delegates run and cleared afterwards.
 */
using JalbeVio;

namespace Sports.Observation
{
	public abstract class AObservationEventType<EventType> : Singleton<EventType> where EventType : AObservationEventType<EventType>
	{
		protected AObservableObject<EventType> m_Caller;
		
		// ---
		
		protected AObservationEventType()
		{
		}
		
		// ---
		
		public virtual void SetObservableCaller(AObservableObject<EventType> caller)
		{
			m_Caller = caller;
		}
		
		// ---
		
		public AObservableObject<EventType> Caller
		{
			get
			{
				return m_Caller;
			}
		}
	}
}
