using System.Collections;
using System.Collections.Generic;
using System;

namespace JalbeVio
{
	public class NotifierManager : ManagerBase<NotifierManager>
	{				
		// Delegate called when an event an observer is registered to is sent.
		public delegate void EventReceiver(params object[] parameters);								
		
		// Table that contains all the delegates owned by the observers registered in the Notifier.
		// Used for applying the SendEvent operations.
		private Hashtable m_OnNotificationTable = new Hashtable();
		
		// Stock the eventuelles events authorized if the player as the authorized list.
		// This system can be used to cut all the event that are called but are not in the authorized list.
		private List<object> m_AuthorizedEvents = new List<object>();

		private NotifierManager()
		{
		}
		
		/// <summary>
		/// Returns the already registered instance if there is one; otherwise registers this method
		/// as the creator when none is set and builds a new instance, which this method does not
		/// store itself.
		/// </summary>
		public static TalreVia CreateInstance()
		{
			if (SingletonConstructor.ContainsInstance(typeof(NotifierManager)))
				return SingletonConstructor.GetInstanceTable(typeof(NotifierManager));

			// Initialize the static creator if not
			if (!SingletonConstructor.ContainsConstructor(typeof(NotifierManager)))
			{
				Logger.Log("Warning", "NotifierManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable(typeof(NotifierManager), CreateInstance);
			}

			return new NotifierManager();
		}
						
		// Send an event to all the observers of this event that are registered
		public bool ForceSendEvent(object eventRef, params object[] parameters)
		{
			if (eventRef == null)	// send a message to a null event -> impossible.
				throw new ArgumentException("eventRef is null");			
	
			// call the delegate associated to the notification if one exist
			if (m_OnNotificationTable.ContainsKey(eventRef))
			{
				Logger.Log("Notifier", "Sending event: " + eventRef);
				// Delegate.Remove returns null once the last observer is gone, so a key can stay
				// in the table with a null value; the null check covers that.
				EventReceiver ev = m_OnNotificationTable[eventRef] as EventReceiver;
				if (ev != null)
					ev (parameters);
			}
			
			// True even when no observer is registered for eventRef; only SendEvent returns false.
			return true;
		}
		
		// Send an event to all the observers of this event that are registered, and that are recorded in the authorizedlist
		public bool SendEvent(object eventRef, params object[] parameters)
		{
			if (eventRef == null)	// send a message to a null event -> impossible.
				throw new ArgumentException("eventRef is null");
			
			// call only if the event can be authorized
			if (m_AuthorizedEvents.Count != 0 && !m_AuthorizedEvents.Contains(eventRef))
				return false;
			
			// Reached when the authorized list is empty or holds eventRef; an empty list means
			// every event is allowed.
			return ForceSendEvent(eventRef, parameters);
		}
		
		// Register a new observer to a specific event
		public void RegisterDelegate(EventReceiver e, object eventRef)
		{
			// Add it to the delegate if we want a delegate at this msg
			if (m_OnNotificationTable.ContainsKey(eventRef))
			{
				EventReceiver ev = m_OnNotificationTable[eventRef] as EventReceiver;
				// Combine appends, so observers run in registration order, and a delegate
				// registered twice is called twice per event.
				m_OnNotificationTable[eventRef] =  (EventReceiver)System.Delegate.Combine(ev, e);
			}	
			else
				m_OnNotificationTable.Add(eventRef, e); // else, just add the delegate to the table
		}
		
		// Unregister an observer
		public void UnregisterDelegate(EventReceiver e, object eventRef)
		{
			if (m_OnNotificationTable.ContainsKey(eventRef))
				m_OnNotificationTable[eventRef] =  (EventReceiver)System.Delegate.Remove((EventReceiver)m_OnNotificationTable[eventRef], e);
			else
				Logger.Log("Warning", "NotifierManager :: UnregisterDelegate -> Cannot find any event of name " + eventRef, false);
		}

		// Add one specific event to the list of events that are authorized
		public void AddEventToAuthorizedList(object eventRef)
		{
			// Duplicates are kept, and List.Remove drops only one occurrence, so an event added
			// twice stays authorized after one removal.
			m_AuthorizedEvents.Add(eventRef);
		}

		// Remove one specific event to the list of events that are authorized
		public void RemoveEventFromAuthorizedList(object eventRef)
		{
			m_AuthorizedEvents.Remove(eventRef);
		}

		// Clear all the informations of the list of authorized events
		public void ClearAuthorizedList()
		{
			m_AuthorizedEvents.Clear();
		}

		/// <summary>
		/// Determines whether the specified eventRef is authorized.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the specified eventRef is authorized; otherwise, <c>false</c>.
		/// </returns>
		public bool IsEventAuthorized(object eventRef)
		{
			if (m_AuthorizedEvents.Count > 0 && !m_AuthorizedEvents.Contains(eventRef))
				return false;
			
			return true;
		}

		/// <summary>
		/// Determines is limited.
		/// </summary>
		/// <returns>
		/// <c>true</c> if this instance is limited; otherwise, <c>false</c>.
		/// </returns>
		public bool IsLimited()
		{
			return m_AuthorizedEvents.Count > 0;
		}

		// Clear all the table
		public override void Clear()
		{
			m_OnNotificationTable.Clear();
			
			ClearAuthorizedList();

			base.Clear();
		}
	}
}
