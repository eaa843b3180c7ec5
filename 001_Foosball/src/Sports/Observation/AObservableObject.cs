using System;
using System.Collections.Generic;
using JalbeVio;

namespace Sports.Observation
{
	/*
	 * Adds the behaviour of Observation to a derived class. The class is considered an observed object(like a video game character)
	 * and observer (usually a camera) may observe it. The ObservableObject who wants to notify
	 * register methods to a generic AObservationEventType. As soon as an observer is notified, it is charged to call those methods.
	 * 
	 * */
	public abstract class AObservableObject<EventType> where EventType : AObservationEventType<EventType>
	{
		public delegate void ObservableEventDelegate(AObservableObject<EventType> observableObject, EventType evt);
		
		// ---
		
		private EventType m_Event;
		private List<ObservableEventDelegate> m_EventDelegates;
		private HashSet<IObjectObserver<EventType>> m_Observers;

		// ---
		
		protected AObservableObject()
		{
			m_EventDelegates = new List<ObservableEventDelegate>();
			m_Observers = new HashSet<IObjectObserver<EventType>>();
			// The event object is the shared singleton, so every observable of this EventType
			// notifies through the same instance; Caller tells them apart.
			Singleton<EventType>.GetInstance(ref m_Event);
		}
		
		// ---

		public void AddObserver(IObjectObserver<EventType> observer)
		{
			// Existing observers hear of the newcomer before it joins, so it is not told about
			// itself.
			foreach (IObjectObserver<EventType> otherObserver in m_Observers)
			{
				otherObserver.NotifyObserverAdded(observer, this);
			}
			
			m_Observers.Add(observer);
			
			// Must follow the Add, because RegisterToEvent ignores observers not in the set.
			observer.NotifyEventRegisterNeeded(this);
		}

		public void RemoveObserver(IObjectObserver<EventType> observer)
		{
			if (m_Observers.Contains(observer) == true)
			{
				// Must precede the Remove for the same reason: UnregisterFromEvent ignores
				// observers not in the set.
				observer.NotifyEventUnregisterNeeded(this);
			
				m_Observers.Remove(observer);
				
				foreach (IObjectObserver<EventType> otherObserver in m_Observers)
				{
					if (observer != otherObserver)
					{
						otherObserver.NotifyObserverRemoved(observer, this);
					}
				}
			}
		}
		
		// ---
		
		public void RegisterToEvent(IObjectObserver<EventType> IObjectObserver, ObservableEventDelegate eventDelegate)
		{
			if (m_Observers.Contains(IObjectObserver) == true)
			{
				// Each delegate is stored once whichever observer registered it, so one observer
				// unregistering it removes it for all.
				if (m_EventDelegates.Contains(eventDelegate) == false)
				{
					m_EventDelegates.Add(eventDelegate);
				}
			}
		}

		public void UnregisterFromEvent(IObjectObserver<EventType> IObjectObserver, ObservableEventDelegate eventDelegate)
		{
			if (m_Observers.Contains(IObjectObserver) == true)
			{
				if (m_EventDelegates.Contains(eventDelegate) == true)
				{
					m_EventDelegates.Remove(eventDelegate);
				}
			}
		}
		
		// ---
		
		public virtual void NotifyObserversOnEvent()
		{
			m_Event.SetObservableCaller(this);
			
			// Delegates run in registration order and must not register or unregister during this
			// loop, since changing a List while enumerating it throws.
			foreach (ObservableEventDelegate eventDelegate in m_EventDelegates)
			{
				eventDelegate(this, m_Event);
			}
			
			m_Event.SetObservableCaller(null);
		}
		
		// ---

		public EventType Event
		{
			get 
			{ 
				return m_Event;
			}
		}
	}
}
