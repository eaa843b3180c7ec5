/*
 * Team state with a countdown: the timeout is read from the AI config under the state's type name
 * plus "TimeOut", optionally extended by extra time. Enter restarts the countdown, and Update
 * calls TimeOut once it drops below zero.
 */
using UnityEngine;
using JalbeVio;
using MelvoNia.Config;
using static MelvoNia.Constants.Game;

namespace Foosball.Ai.Team
{
	class TimedTeamState : TeamState
	{
		protected float m_Time;
		protected float m_TimeOut = 1f;

		public TimedTeamState()
			: base()
		{
			ConfigAi config = Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Ai) as ConfigAi;
			m_TimeOut = config.TryGetvalue(TypeNameClean + "TimeOut");
		}
		public TimedTeamState(float additionnalTime) : this()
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
			// The countdown is not reset, so TimeOut runs every frame until the state is left.
			if (m_Time < 0f) { TimeOut(); }
		}

		virtual protected void TimeOut() { }
	}
}
