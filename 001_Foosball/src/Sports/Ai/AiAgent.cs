/*
 * Base for an AI finite state machine bound to one avatar, holding a data table, an enabled flag
 * and a set of named countdown clocks. Update runs the state machine first and then advances every
 * clock by the frame time. Code reads a clock with GetClock and restarts it with ResetClock after
 * acting. The enabled flag changes only through Sleep and WakeUp, which the Enable setter calls
 * only when the value actually changes.
 */
using System.Collections.Generic;
using Sports.Avatar;
using UnityEngine;
using JalbeVio;
using JalbeVio.FSM;

namespace Sports.Ai
{
    /* AiAgent is a generic interface for all ai. It was create with two main requierement in mind :
    * 1/ The interface is generic to sport games : it allow several ai system to be plugged to the game.
    * 2/ It is oriented to avatar handling : the ai will focus on one single avatar of potentially several classes.
    * 
    */
    public class AiAgent<AvatarInterface> : FiniteStateMachine where AvatarInterface : IAvatar
    {
        /// <summary>
        /// Countdown timer: Update subtracts Time.deltaTime, the clock is ready once the timer
        /// reaches zero or below, and Refresh restarts it at Cycle.
        /// </summary>
        public class IAClock
        {
            /// <summary>
            /// Setting Cycle does not touch the running timer; the new length applies from the next
            /// Refresh.
            /// </summary>
            public float Cycle
            {
                get { return m_Cycle; }
                set { m_Cycle = value; }
            }
            public float Timer
            {
                get { return m_Timer; }
            }
            public bool IsReady
            {
                get { return m_Timer <= 0; }
            }

            private float m_Timer;
            private float m_Cycle;

            public IAClock(float cycle)
            {
                // The timer starts full, so a new clock is not ready until one whole cycle has
                // passed. For example, a cycle of 0.5 with 0.2 s frames gives 0.3, 0.1, then -0.1,
                // so the clock is ready after the third Update.
                m_Timer = cycle;
                m_Cycle = cycle;
            }

            public void Refresh()
            {
                m_Timer = m_Cycle;
            }

            public void Update()
            {
                // The timer keeps going below zero until Refresh, so the clock stays ready until
                // it is restarted.
                m_Timer -= Time.deltaTime;
            }
        };

        public AiAgent(AvatarInterface avatar, ADataTable dataTable)
        {
            m_Enabled = true;
            m_AvatarControlled = default(AvatarInterface);

            // The AiManager instance is written into m_AiManager through the ref argument before
            // the avatar and table are stored.
            Singleton<AiManager>.GetInstance(ref m_AiManager);
            m_AvatarControlled = avatar;
            m_DataTable = dataTable;
        }

        public AiManager AiManager { get { return m_AiManager; } }

        public AvatarInterface AvatarControlled { get { return m_AvatarControlled; } }

        public virtual ADataTable DataTable { get { return m_DataTable; } }

        public virtual bool Enable
        {
            get { return m_Enabled; }

            // Setting the current value does nothing. Overrides of Sleep or WakeUp must call the
            // base versions, or m_Enabled never changes.
            set
            {
                if (m_Enabled != value)
                {
                    if (value)
                        WakeUp();
                    else
                        Sleep();
                }
            }
        }

        /// <summary>
        /// The dictionary is created on first use, so agents without clocks never allocate it;
        /// Update checks the field directly to skip that case.
        /// </summary>
        private Dictionary<string, IAClock> Clocks
        {
            get
            {
                if (m_Clocks == null)
                {
                    m_Clocks = new Dictionary<string, IAClock>();
                }
                return m_Clocks;
            }
        }

        protected Dictionary<string, IAClock> m_Clocks;
        protected AiManager m_AiManager;
        protected ADataTable m_DataTable;
        protected bool m_Enabled;
        protected AvatarInterface m_AvatarControlled;

        public override void Shutdown()
        {
            base.Shutdown();
        }

        public virtual void Sleep()
        {
            m_Enabled = false;
        }

        public virtual void WakeUp()
        {
            m_Enabled = true;
        }

        public override void Update()
        {
            base.Update();
            if (m_Clocks != null && m_Clocks.Count > 0)
            {
                foreach (KeyValuePair<string, IAClock> clock in m_Clocks)
                {
                    clock.Value.Update();
                }
            }
        }


        public virtual void OnDrawGizmos() { }
        public virtual void OnGUI() { }
        /// <summary>
        /// A missing key is logged and reported as ready, so a misnamed clock lets the gated action
        /// run every time.
        /// </summary>
        public bool GetClock(string key)
        {
            if (Clocks.ContainsKey(key))
            {
                return Clocks[key].IsReady;
            }
            else
            {
                Logger.Log("Error", "Missing Clock : " + key);
                return true;
            }
        }

        /// <summary>
        /// An unknown key is ignored without logging.
        /// </summary>
        public void ResetClock(string key)
        {
            if (Clocks.ContainsKey(key))
            {
                Clocks[key].Refresh();
            }
        }

        /// <summary>
        /// Adding an existing key sets its new cycle and restarts it; a new key starts full through
        /// the IAClock constructor.
        /// </summary>
        protected void AddClock(string key, float cycle)
        {
            if (Clocks.ContainsKey(key))
            {
                Clocks[key].Cycle = cycle;
                Clocks[key].Refresh();
            }
            else
                Clocks.Add(key, new IAClock(cycle));
        }
    }
}
