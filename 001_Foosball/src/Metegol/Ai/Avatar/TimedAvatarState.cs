using UnityEngine;
using JalbeVio.Event;
using JalbeVio.Steering;
using Metegol;
using Metegol.Ai;
using static MelvoNia.Constants.Game;
using JalbeVio;
using MelvoNia.Config;

namespace Metegol.Ai.Avatar
{
	/// <summary>
	/// Timed avatar state.
	/// Falls back to the default state once timed out.
	/// </summary>
	public class TimedAvatarState : AvatarState
	{
		/// <summary>
		/// time in the state, increment until time out.
		/// </summary>
		private float m_Time;
		
		/// <summary>
		/// time out. try to load config file.
		/// </summary>
		protected float m_TimeOut = 1; // default.
		
		public TimedAvatarState() : base()
		{
			// The timeout key is the clean type name plus "TimeOut", so each state type reads its
			// own value and replaces the default of 1.
			MelvoNia.Config.ConfigAi config = Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Ai) as ConfigAi;
			// load time out from config file.
			m_TimeOut = config.TryGetvalue(TypeNameClean+"TimeOut");
		}
		
		public TimedAvatarState(float additionnalTime) : this()
		{
			// Added on top of the configured timeout, which is read first by this().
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
			
			// FallBack is called on every frame once the time runs out, until the state is left.
			if(m_Time < 0)
			{
				FallBack();
			}
		}

		
		public virtual void FallBack()
		{
			Brain.DefaultState();
		}
		
		public override Color GetStateColor()
		{
			// Green at entry, red as the timeout is reached.
			return(Color.Lerp(Color.green, Color.red, (m_TimeOut-m_Time)/m_TimeOut));
		}
		
		public void ResetTimeOut()
		{
			m_Time = m_TimeOut;
		}
	}
}
