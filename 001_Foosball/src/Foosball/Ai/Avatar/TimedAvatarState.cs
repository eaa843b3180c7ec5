/*
 * Adds a timeout to AvatarState. The limit is read from the AI config under the state's clean type
 * name plus TimeOut, with any extra time added. Enter restarts the countdown, and Update calls
 * FallBack once it runs out.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using MelvoNia.Config;

namespace Foosball.Ai.Avatar
{
	public class TimedAvatarState : AvatarState
	{
		protected float m_TimeOut = 1.0f;
		private float m_Time;
		
		public TimedAvatarState()
		{
			ConfigAi config = (ConfigAi)JalbeVio.Singleton<JalbeVio.ConfigManager>.Instance.GetConfigFile(EConfigFile.Ai);
			m_TimeOut = config.TryGetvalue(TypeNameClean + "TimeOut");
		}
		
		public TimedAvatarState(float additionnalTime) : this()
		{
			m_TimeOut += additionnalTime;
		}		

		public override void Enter ()
		{
			base.Enter ();
			m_Time = m_TimeOut;
		}

		public override void Update ()
		{
			base.Update ();			
			m_Time -= Time.deltaTime;			
			// FallBack runs on every frame the countdown stays negative until the state is left.
			if (m_Time < 0.0f)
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
			return Color.Lerp(Color.green, Color.red, 1.0f - m_Time / m_TimeOut);
		}		
		
		public void ResetTimeOut()
		{
			m_Time = m_TimeOut;
		}
	}
}
