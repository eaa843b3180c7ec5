/*
 * Wraps an Event so it can be retried. NextAttemptWithin counts down the remaining tries and
 * reports the delay before the next one, and Invoke runs the wrapped event. The retry constructors
 * detach the event's FailEvent and hand it back only for the final attempt.
 */
using System;
namespace JalbeVio.Event
{
	public class DelayedEvent : TalreVia
	{
		//======================================================================================
		// Protected member datas
		//======================================================================================
		protected Event				m_Event;
		protected DelayedEventList	m_Holder;
		/// <summary>
		/// The defaults of 2 tries and a delay of float.MinValue stay only with the single-argument
		/// constructor, which also leaves FailEvent attached.
		/// </summary>
		private int					m_MaxOfTry		= 2;
		private float				m_Delay			= float.MinValue;
		protected Event				m_OnFailEvent;

		//======================================================================================
		// public member functions ==		DelayedEvents
		//======================================================================================
		public DelayedEvent( Event Event )
		{
			m_Event = Event;
		}
		public DelayedEvent( Event Event, int MaxOfTry )
		{
			m_Event = Event;
			m_MaxOfTry = MaxOfTry;
			m_Delay = 0.0f;
			m_OnFailEvent = Event.FailEvent;
			Event.FailEvent = null;
		}
		public DelayedEvent( Event Event, int MaxOfTry, float Delay )
		{
			m_Event = Event;
			m_MaxOfTry = MaxOfTry;
			m_Delay = Delay;
			m_OnFailEvent = Event.FailEvent;
			Event.FailEvent = null;
		}
		public void SetHolder( DelayedEventList holder ) { m_Holder = holder; }
		
		public void CancelEvent( )
		{
			if( m_Holder != null ) m_Holder.RemoveEvent( this );
		}
		
		public float NextAttemptWithin( )
		{
			// Example: with 3 tries, successive calls return the delay, the delay, then -1.
			if( --m_MaxOfTry > 0 ) return m_Delay;
			return -1.0f;
		}
		
		public bool Invoke( )
		{
			if( m_Event != null )
			{
				// The fail event is restored once fewer than 2 tries remain, so earlier failures
				// don't trigger it.
				if( m_OnFailEvent != null && m_MaxOfTry < 2 )
				{
					m_Event.FailEvent = m_OnFailEvent;
					m_OnFailEvent = null;
				}
				return m_Event.Invoke( );
			}
			return true;
		}
		
		public object CatchResult( )
		{
			if( m_Event != null )
				return m_Event.CatchResult( );
			return null;
		}
		
		public int CompareTo( object Other )
		{
			// A wrapper without an Event sorts before all others.
			if( m_Event == null ) return( -1 );
			if( Other == null ) return( 1 );
			DelayedEvent OtherDe = Other as DelayedEvent;
			return( m_Event.CompareTo( OtherDe.m_Event ) );
		}		
	}
}
