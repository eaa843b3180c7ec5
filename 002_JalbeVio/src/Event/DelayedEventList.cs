using System.Collections.Generic;

namespace JalbeVio.Event
{
    /// <summary>
    /// Namespace for an experimental Actor/Events framework.
    /// I tried to implement a relatively simple event system.
    /// It didn't work out as well as expected because I couldn't find a good way to hold
    /// all events types in the same collection and without any dynamic casting or boxing/unboxing.
    /// The system as it is works but it's a major overhead lost to virtual function calls .
    /// I Choose to keep it to a central and singleton form for each types of event and to use
    /// template functions that box/unbox as the last option.
    /// </summary>
    public class DelayedEventList : TalreVia
    {
        /// <summary>
        /// Prevents infinite looping over the events buffer list.
        /// </summary>
        public static int c_Security_MaxLoopCount = 1000;

        // Events variables
        protected float m_Clock;
        /// <summary>
        /// Keyed by due time, so Keys[0] is always the earliest event. The list is created on first
        /// add, so every reader checks for null.
        /// </summary>
        private SortedList<float, DelayedEvent> m_TimedEvents;

        // -------- Constructors

        public DelayedEventList()
        {
        }

        public DelayedEventList(float initialclock)
        {
            m_Clock = initialclock;
        }

        /// <summary>
        /// Only moves the clock; events that fall due run on the next UpdateEvents.
        /// </summary>
        public void UpdateTime(float TimeDelta)
        {
            m_Clock += TimeDelta;
        }

        /// <summary>
        /// Runs every event due at or before the clock, earliest first. Each call invokes at most
        /// c_Security_MaxLoopCount events (1000 by default), and the rest wait for the next call.
        /// </summary>
        public void UpdateEvents()
        {
            // if timed events list exists
            if (m_TimedEvents != null) {
                if (m_TimedEvents.Count > 0) {
                    int i = c_Security_MaxLoopCount;
                    while (m_TimedEvents.Count > 0 && m_TimedEvents.Keys[0] <= m_Clock) {
                        // prevent infinite loop
                        i--;
                        if (i < 0) return;

                        // execute the event
                        if (m_TimedEvents.Values[0].Invoke()) {
                            m_TimedEvents.RemoveAt(0);
                        } else {
                            // A failed event is read before removal so it can be rescheduled
                            // relative to the current clock, and a negative retry drops it. A
                            // retry of 0 makes it due again within the same pass.
                            DelayedEvent evt = m_TimedEvents.Values[0];
                            float retry = evt.NextAttemptWithin();
                            m_TimedEvents.RemoveAt(0);
                            if (retry >= 0) {
                                AddTimedEventIn(retry, evt);
                            }
                        }
                    }
                }
            }
        }

        public void AddTimedEventAt(float Time, DelayedEvent Event)
        {
            if (m_TimedEvents == null)
                m_TimedEvents = new SortedList<float, DelayedEvent>();

            // SortedList.Add throws on a duplicate key, so a time already taken is altered first.
            // If no free key turns up within the loop limit, the event is dropped without
            // SetHolder.
            int i = c_Security_MaxLoopCount;
            while (m_TimedEvents.ContainsKey(Time)) {
                i--;
                if (i < 0) return;
                Time = System.MathF.BitIncrement(Time);
            }

            Event.SetHolder(this);
            m_TimedEvents.Add(Time, Event);
        }

        /// <summary>
        /// Delay is measured from this list's own clock, not from Unity time.
        /// </summary>
        public void AddTimedEventIn(float Delay, DelayedEvent Event)
        {
            float Time = m_Clock + Delay;
            AddTimedEventAt(Time, Event);
        }

        /// <summary>
        /// Only the first entry holding this event is removed.
        /// </summary>
        public void RemoveEvent(DelayedEvent Event)
        {
            if (m_TimedEvents != null) {
                if (m_TimedEvents.ContainsValue(Event)) {
                    m_TimedEvents.RemoveAt(m_TimedEvents.IndexOfValue(Event));
                }
            }
        }

        public bool HasEvents()
        {
            if (m_TimedEvents == null || m_TimedEvents.Count == 0) {
                return false;
            }
            return true;
        }

        public bool HasEvent(DelayedEvent Event)
        {
            if (m_TimedEvents == null || m_TimedEvents.Count == 0 || !m_TimedEvents.ContainsValue(Event)) {
                return false;
            }
            return true;
        }

        public void Clear()
        {
            if (m_TimedEvents != null) {
                m_TimedEvents.Clear();
            }
        }

        public void ResetClock()
        {
            m_Clock = 0;
        }

        public void SetClock(float newClock)
        {
            SetClock(newClock, true);
        }

        /// <summary>
        /// With doesSkipEvents, events that are now due are discarded without being invoked. The
        /// one-argument overloads skip by default.
        /// </summary>
        public void SetClock(float newClock, bool doesSkipEvents)
        {
            m_Clock = newClock;

            if (m_TimedEvents != null) {
                if (doesSkipEvents) {
                    while (m_TimedEvents.Count > 0 && m_TimedEvents.Keys[0] <= m_Clock) {
                        m_TimedEvents.RemoveAt(0);
                    }
                }
            }
        }

        public void ModifyClock(float timeDelta)
        {
            ModifyClock(timeDelta, true);
        }

        public void ModifyClock(float timeDelta, bool doesSkipEvents)
        {
            m_Clock += timeDelta;

            if (m_TimedEvents != null) {
                if (doesSkipEvents) {
                    while (m_TimedEvents.Count > 0 && m_TimedEvents.Keys[0] <= m_Clock) {
                        m_TimedEvents.RemoveAt(0);
                    }
                }
            }
        }

        public float GetClock()
        {
            return m_Clock;
        }
    }
}
