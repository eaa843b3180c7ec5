/*
 * Makes the avatar mark a foul after a random delay between the MarkFoulMinWaitTime and
 * MarkFoulMaxWaitTime constants. Once the delay has run out, Brain.MarkFoul is called on each
 * update. When the avatar reports it is marking the foul, a Foul_Marked event is sent with the
 * constructor's arguments and the state returns to default.
 */
using System;

using UnityEngine;

using JalbeVio;


using MelvoNia.Constants.Event;


namespace Metegol.Ai.Avatar
{
	public class MarkFoul : TimedAvatarState
	{
		private NotifierManager m_NotifierManager;
		private float m_WaitTime;
		private object[] m_Args;

		public MarkFoul(object[] args)
		{
			m_Args = args;

			m_NotifierManager = NotifierManager.Instance;
		}

		public override void Enter()
		{
			base.Enter();

			m_WaitTime = UnityEngine.Random.Range(Brain.GetConstant("MarkFoulMinWaitTime"), 
												  Brain.GetConstant("MarkFoulMaxWaitTime"));
		}

		public override void Update()
		{
			base.Update();

			m_WaitTime -= Time.deltaTime;

			if(m_WaitTime < 0.0f)
			{
				Brain.MarkFoul();
			}

			if(AvatarControlled.IsMarkingTheFoul())
			{
				m_NotifierManager.SendEvent(EEvent.Foul_Marked, m_Args);
				Brain.DefaultState();
			}
		}

	}
}
