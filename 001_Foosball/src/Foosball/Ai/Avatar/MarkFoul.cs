/*
 * Waits a random time between MarkFoulMinWaitTime and MarkFoulMaxWaitTime, then asks the brain to
 * mark the foul. Once the avatar reports that it is marking, it sends Foul_Marked with the
 * constructor's arguments through the notifier singleton and returns to the default state.
 */
using System;
using UnityEngine;
using JalbeVio;
using Xk = JalbeVio;
using Foosball.Avatar;
using Foosball.Ai.Team;
using MelvoNia.Constants;
using Constants = MelvoNia.Constants;

namespace Foosball.Ai.Avatar
{
	public class MarkFoul : TimedAvatarState
	{
	    private Xk.NotifierManager  m_NotifierManager;
        private float               m_WaitTime;
        private object[]            m_Args;

		public MarkFoul(object[] args)
		{
		    m_Args = args;
            // The notifier singleton is looked up once, when the state is built.
            m_NotifierManager = Xk.Singleton<Xk.NotifierManager>.Instance;
		}
		
		public override void Enter()
		{
		    base.Enter();
		    m_WaitTime = UnityEngine.Random.Range(Brain.GetConstant("MarkFoulMinWaitTime"), Brain.GetConstant("MarkFoulMaxWaitTime"));
		}
		
		public override void Update()
		{
		    base.Update();
            m_WaitTime -= Time.deltaTime;
            
		    if (m_WaitTime < 0.0f)
		    {
		        // Repeats on every frame after the wait runs out, until the avatar reports that it
		        // is marking.
		        Brain.MarkFoul();
		    }
		    
		    if (AvatarControlled.IsMarkingTheFoul())
		    {
		        m_NotifierManager.SendEvent(Constants.Event.EEvent.Foul_Marked, m_Args);
                Brain.DefaultState();
		    }
		}	
	}
	
}
