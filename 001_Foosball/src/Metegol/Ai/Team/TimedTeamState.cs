/*
 * Adds a countdown to a team state: the constructor reads a per-class timeout from the AI config
 * under the class name plus "TimeOut", optionally extended; Enter restarts the countdown, and
 * Update runs the base pass before decrementing it.
 */
using Metegol.Avatar;
using static MelvoNia.Constants.Game;
using JalbeVio;
using UnityEngine;
using MelvoNia.Config;

namespace Metegol.Ai.Team
{
    class TimedTeamState : TeamState
    {
        protected float m_Time;
        protected float m_TimeOut = 1;

        public TimedTeamState()
        {
            ConfigAi config = Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Ai) as ConfigAi;
            m_TimeOut = config.TryGetvalue(TypeNameClean + "TimeOut");
        }

        public TimedTeamState(float additionnalTime)
            : this()
        {
            m_TimeOut += additionnalTime;
        }

        public override void Enter()
        {
            base.Enter();
            m_Time = m_TimeOut;
        }

        public override void Update()
        {
            base.Update();
            m_Time -= Time.deltaTime;
            // m_Time is not reset here, so TimeOut is called again on every update once it goes
            // negative.
            if (m_Time < 0)
            {
                TimeOut();
            }
        }

        protected virtual void TimeOut()
        {

        }
    }
}
