/*
 * Maps event names to lists of Event listeners and calls them in the order they were added when a
 * name is raised. The dictionary is created on the first AddListener and dropped by Clear.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using UnityEngine;

namespace JalbeVio.Event
{
	// Simplified EventManager
	public class EventManagerBase<T> : ManagerBase<T> where T : Singleton<T>
	{
		public void AddListener(string eventName, Event eventToCall)
		{
			if (m_Notifications == null)
			{
				m_Notifications = new Dictionary<string, List<Event>>();
			}
			
			if (!m_Notifications.ContainsKey( eventName ))
			{
				m_Notifications.Add( eventName, new List<Event>() );
			}
			
			// The listener is handed the list it is stored in. Adding the same Event twice stores
			// it twice, so it runs twice per CallEvent.
			eventToCall.SetHolder( m_Notifications[eventName] );
			m_Notifications[eventName].Add( eventToCall );
		}

		public bool RemoveListener(Event eventToRemove)
		{
			return ((eventToRemove != null) ? eventToRemove.CancelEvent() : false);
		}

		public void ClearListenerOf(string eventName)
		{
			if (m_Notifications != null)
			{
				m_Notifications.Remove( eventName );
			}
		}

		public override void Clear()
		{
			base.Clear();
			// After this, AddListener and CallEvent treat the manager as empty until the next
			// listener recreates the dictionary.
			m_Notifications = null;
		}

		public void CallEvent(string eventName)
		{
			if (m_Notifications != null && m_Notifications.ContainsKey( eventName ))
			{
				List<Event> holder = m_Notifications[eventName];

				// Count is read on every pass, so listeners added during a call also run in that
				// call.
				for (int i = 0; i < holder.Count; ++i)
					holder[i].Invoke();
			}
		}

		public void CallEvent(string eventName, params object[] parameters)
		{
			if (m_Notifications != null && m_Notifications.ContainsKey( eventName ))
			{
				List<Event> holder = m_Notifications[eventName];

				for (int i = 0; i < holder.Count; ++i)
					holder[i].Invoke( parameters );
			}
		}

		private Dictionary<string, List<Event>> m_Notifications;
	}

	public sealed class EventManager : EventManagerBase<EventManager>
	{ }
} // Namespace: Event
