using System;
using System.Collections;
using System.Collections.Generic;

namespace JalbeVio.Event
{
	/// <summary>
	/// Structure de base du container de delegate. Identifi de façon unique une mthode en fonction de sa source (target) et de son appel (method).
	/// </summary>
	public class Event : TalreVia, IComparable
    {
		/// <summary>
		/// Rfrence au holder contenant cet objet. En ajoutant une rfrence, on peut utiliser des dlgus sans se soucier de devoir nettoyer les containers de sauvegarde ( List<Event> evts; evts.Add(new Event(Method)); evts.RemoveAll( e => e.CancelEvent()); ).
		/// </summary>
		protected ICollection<Event> m_Holder;
        /// <summary>
        /// Décrit l'évènement à invoquer si le test passe avec succes.
        /// </summary>
        protected Event m_OnSuccessEvent;
        /// <summary>
        /// Décrit l'évènement à invoquer si la fonction est un échec.
        /// </summary>
        protected Event m_OnFailEvent;
        /// <summary>
        /// Unique hash avec la source du delegate pour identifier de façon unique la mthode.
        /// </summary>
        private int m_HashTarget;
        /// <summary>
        /// Unique hash avec la mthode pour identifier de façon unique la mthode.
        /// </summary>
        private int m_HashMethod;
        /// <summary>
        /// Résultat de l'appel de la fonction enregistré.
        /// </summary>
        protected object m_Result;

		/// <summary>
		/// Construit une mthode unique, de part son appellant (Target) et sa source.
		/// </summary>
		internal Event( Delegate Delegate )
		{
			// Identity rests on two hashes rather than the delegate itself, so colliding hashes
			// compare as the same method. Delegate must not be null.
			m_HashTarget	= Delegate.Target != null ? Delegate.Target.GetHashCode() : 0;
			m_HashMethod	= Delegate.Method.GetHashCode();
		}

        /// <summary>
        /// Fonction interne gérant la vérification après appel de la fonction enregistré.
        /// </summary>
        protected bool OnResult(bool Result)
        {
            // Chained events run at once and their own results are ignored. Chains are followed
            // recursively, so a cycle of success or fail events never ends.
            if (Result)
            {
                //le résultat est satisfaisant
                if (m_OnSuccessEvent != null)
                {
                    //on vérifie s'il y a un autre event à déclencher en cas de success
                    m_OnSuccessEvent.Invoke();
                }
            }
            else
            {
                //le résultat n'est pas satisfaisant
                if (m_OnFailEvent != null)
                {
                    //on vérifie s'il y a un autre event à déclencher en cas de fail
                    m_OnFailEvent.Invoke();
                }
            }
            //on renvoie le résultat d'ex.
            return Result;
        }

		/// <summary>
		/// Mthode interne pour la classe API de gestion. Dfinit le holder du delegate.
		/// </summary>
		public void SetHolder( ICollection<Event> holder )
		{
			m_Holder = holder;
		}

        /// <summary>
        /// Annule l'appel du vénement, s'il a un holder prévu
        /// </summary>
        public bool CancelEvent()
        {
            // Returns true whenever a holder is set, even if this event was not in it. The holder
            // is kept, so a second call removes again.
            if (m_Holder != null)
            {
                m_Holder.Remove(this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rajoute un autre évènement appellé en cas de succès de l'évènement
        /// </summary>
        public Event SetSuccessEvent(Event OnSuccessEvent)
        {
            // Setters return this for chaining: new EventVV(a).SetSuccessEvent(b).SetFailEvent(c).
            m_OnSuccessEvent = OnSuccessEvent;
            return this;
        }

        /// <summary>
        /// Rajoute un autre évènement appellé en cas d'échec de l'évènement
        /// </summary>
        public Event SetFailEvent(Event OnFailEvent)
        {
            m_OnFailEvent = OnFailEvent;
            return this;
        }

		/// <summary>
		/// Mthode virtuelle d'excution de la mthode souhayte.
		/// </summary>
		public virtual bool Invoke()
		{
			// Returns false without OnResult, so a plain Event never fires its chained events.
			return false;
		}

		/// <summary>
		/// Mthode virtuelle d'execution surchargable de la mthode souhaite. N'autorise pas le changement des paramtres de base.
		/// </summary>
		public virtual bool Invoke( params object[] parameters )
		{
			return false;
		}

		/// <summary>
		/// Rcupre le rsultat de l'excution de la mthode si elle retourne une valeur.
		/// </summary>
		public object CatchResult()
		{
			return m_Result;
		}

		/// <summary>
		/// Mthode de tri et de comparaison dcrivant si un delegate est identique ou non à un autre.
		/// </summary>
		public virtual int CompareTo(object Other)
		{
			// Null sorts before this. Other is expected to be an Event.
			if ( Other == null )
				return 1;

			Event otherEvent = Other as Event;

			// Method hash decides first; the target hash only breaks ties.
			int result = m_HashMethod.CompareTo( otherEvent.m_HashMethod );
				
			if(result != 0)
			return result;

			// A zero target hash sorts before any nonzero one: equal methods with targets 0 and 5
			// give -1.
			if(m_HashTarget == 0)
			{
				if( otherEvent.m_HashTarget == 0 )
					return 0;

				return -1;
			}

			if( otherEvent.m_HashTarget == 0 )
			{
				return 1;
			}
			return m_HashTarget.CompareTo( otherEvent.m_HashTarget );
		}

        public Event FailEvent
        {
            get { return m_OnFailEvent; }
            set { m_OnFailEvent = value; }
        }

        public Event SuccessEvent
        {
            get { return m_OnSuccessEvent; }
            set { m_OnSuccessEvent = value; }
        }
    }

	/*
	 * Void - Void
	 */

	public class EventVV : Event
	{
		private DelegateVV m_Event;

		public EventVV( DelegateVV Event ) : base( Event )
		{
			m_Event = Event;
		}

		public override bool Invoke()
		{
			if ( m_Event != null )
			{
				m_Event();
            }
            // Always reports success, even with a null delegate, since a void call has nothing to
            // test.
            return OnResult(true);
        }

		/// <summary>
		/// Arguments are ignored.
		/// </summary>
		public override bool Invoke( params object[] parameters )
		{
			return Invoke();
		}
	}

	/*
	 * A - Void
	 */

	public class EventVA<A> : Event
	{
		private DelegateVA<A> m_Event;
		private A m_Param;

		public EventVA( DelegateVA<A> Event, A Param ) : base( Event )
		{
			m_Event = Event;
			m_Param = Param;
		}

		/// <summary>
		/// Uses param for this call only; the stored parameter is unchanged.
		/// </summary>
		public bool Invoke( A param )
		{
			if ( m_Event != null )
			{
				m_Event( param );
			}
            return OnResult(true);
		}

		public override bool Invoke()
		{
			return Invoke( m_Param );
		}

		public override bool Invoke( params object[] parameters )
		{
			// A matching first argument replaces the stored parameter for later Invoke() calls
			// too. A missing, mismatched or null argument keeps the old one, since null is never
			// "is A".
			if ( parameters.Length >= 1 && parameters[0] is A )
				m_Param = (A)parameters[0];
			return Invoke();
		}
	}

	/*
	 * A,A - Void
	 */

	public class EventVAA<A> : Event
	{
		private DelegateVAA<A> m_Event;
		private A m_Param0;
		private A m_Param1;

		public EventVAA( DelegateVAA<A> Event, A Param0, A Param1) : base( Event )
		{
			m_Event = Event;
			m_Param0 = Param0;
			m_Param1 = Param1;
		}

		public bool Invoke( A param0, A param1 )
		{
			if ( m_Event != null )
			{
				m_Event( param0, param1 );
			}
            return OnResult(true);
		}

		public override bool Invoke()
		{
			return Invoke( m_Param0, m_Param1 );
		}

		public override bool Invoke( params object[] parameters )
		{
			// Both arguments must match or neither is stored.
			if ( parameters.Length >= 2 && parameters[0] is A && parameters[1] is A)
			{
				m_Param0 = (A)parameters[0];
				m_Param1 = (A)parameters[1];
			} 
			return Invoke();
		}
	}

	/*
	 * A,B - Void
	 */

	public class EventVAB<A,B> : Event
	{
		private DelegateVAB<A,B> m_Event;
		private A m_Param0;
		private B m_Param1;

		public EventVAB( DelegateVAB<A,B> Event, A Param0, B Param1) : base( Event )
		{
			m_Event = Event;
			m_Param0 = Param0;
			m_Param1 = Param1;
		}

		public bool Invoke( A param0, B param1 )
		{
			if ( m_Event != null )
			{
				m_Event( param0, param1 );
			}
            return OnResult(true);
		}

		public override bool Invoke()
		{
			return Invoke( m_Param0, m_Param1 );
		}

		public override bool Invoke( params object[] parameters )
		{
			if ( parameters.Length >= 2 && parameters[0] is A && parameters[1] is B)
			{
				m_Param0 = (A)parameters[0];
				m_Param1 = (B)parameters[1];
			} 
			return Invoke();
		}
	}

	/*
	 * Void - A
	 */

	public class EventAV<A> : Event
	{
		private DelegateAV<A> m_Event;
		private Predicate<A> m_OptionnalCondition;

		public EventAV( DelegateAV<A> Event ) : base( Event ) 
        {
			m_Event = Event;
		}

        public EventAV(DelegateAV<A> Event, Predicate<A> OptionnalCondition)
            : base(Event)
        {
            m_Event = Event;
            m_OptionnalCondition = OptionnalCondition;
        }

		public override bool Invoke()
		{
			if ( m_Event != null )
			{
				// Result is kept for CatchResult. Success needs a condition, a non-null result and
				// the condition holding. Without a condition the call reports failure.
				m_Result = m_Event();
                if (m_OptionnalCondition != null && m_Result != null && m_OptionnalCondition((A)m_Result))
                    return OnResult(true);
                return OnResult(false);
            }
            // A null delegate reports success without producing a result.
            return OnResult(true);
        }

		public override bool Invoke( params object[] parameters )
		{
			return Invoke();
		}
	}

	/*
	 * A - A
	 */

	public class EventAA<A> : Event
	{
		private DelegateAA<A> m_Event;
		private A m_Param;
        private Predicate<A> m_OptionnalCondition;

		public EventAA( DelegateAA<A> Event, A Param ) : base( Event )
		{
			m_Event = Event;
			m_Param = Param;
		}

        public EventAA(DelegateAA<A> Event, A Param, Predicate<A> OptionnalCondition)
            : base(Event)
        {
            m_Event = Event;
            m_Param = Param;
            m_OptionnalCondition = OptionnalCondition;
        }

		public bool Invoke( A param )
		{
			if ( m_Event != null )
			{
				// Result is kept for CatchResult. Success needs a condition, a non-null result and
				// the condition holding; otherwise the call reports failure.
				m_Result = m_Event( param );
                if (m_OptionnalCondition != null && m_Result != null && m_OptionnalCondition((A)m_Result))
                    return OnResult(true);
                return OnResult(false);
            }
            return OnResult(true);
		}

		public override bool Invoke()
		{
			return Invoke( m_Param );
		}

		public override bool Invoke( params object[] parameters )
		{
			// A matching first argument replaces the stored parameter for later Invoke() calls
			// too.
			if ( parameters.Length >= 1 && parameters[0] is A )
				m_Param = (A)parameters[0];
			return Invoke();
		}
	}
}
