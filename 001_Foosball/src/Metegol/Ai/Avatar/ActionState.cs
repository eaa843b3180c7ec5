using UnityEngine;
using System;
using Metegol;
using Metegol.Avatar;
using JalbeVio.Event;
using JalbeVio.Steering;

namespace Metegol.Ai.Avatar
{
	/// <summary>
	/// Do a blocking action.
	/// Calculate a time to Wait before an action.
	/// </summary>
	internal class ActionState : TimedAvatarState
	{
		/// <summary>
		/// during this time, do blocking action.
		/// </summary>
		protected float m_ActionTimer;
		/// <summary>
		/// action is launched ? follow actionDone ;)
		/// </summary>
		protected bool  m_ActionStarted;
		/// <summary>
		/// Once the action is started launch MakeAction() until this bool is true.
		/// </summary>
		protected bool  m_ActionDone;
		
		/// <summary>
		/// Between Action.
		/// </summary>
		protected float m_LastTimeToWait = float.MaxValue;
		
		public ActionState() : base()
		{}
		
		/// <summary>
		/// The timer, the started flag and the done flag are reset here.
		/// </summary>
		public override void Enter()
		{
			base.Enter();
			
			m_ActionTimer   = 0;
			m_ActionStarted = false;
			m_ActionDone    = false;
		}
		
		public override void Update()
		{
			base.Update();
			
			// Once the action reports done, steering is switched off on every frame until the
			// state changes or times out.
			if(!m_ActionDone)
			{
				m_ActionDone = TryMakeAction();
			}
			else
			{
				Brain.SteersOff();	
			}
		}
		
		/// <summary>
		/// The colour runs from blue to red as m_ActionTimer approaches the wait computed when the
		/// action was prepared.
		/// </summary>
		public override Color GetStateColor()
		{
			if(!m_ActionStarted)
				return(base.GetStateColor());
			else return(Color.Lerp(Color.blue, Color.red, m_ActionTimer/m_LastTimeToWait) );
		}
		
		public virtual bool PrepareAction()
		{
			return(true);
		}
		
		public virtual bool MakeAction()
		{
			return(false);
		}
		
		/// <summary>
		/// Until the action starts, time accumulates on every frame, and MakeAction fires only once
		/// the timer passes the wait. The wait is recomputed on each frame that PrepareAction
		/// succeeds. With ActionWaitTime 0.5, a perfect player waits 0.5 - 0.5*0.5 = 0.25 and a
		/// lost one waits 0.75.
		/// </summary>
		protected bool TryMakeAction()
		{
			if(!m_ActionStarted)
			{
				m_ActionTimer += Time.deltaTime;
				
				if(PrepareAction())
				{
					// calculate a waitTime between two actions.
					m_LastTimeToWait = Brain.GetConstant("ActionWaitTime");
					
					// wait less if perfect stat.
					if(AvatarControlled.Stats.GetEfficienty() == AvatarStats.EEfficienty.Perfect)
						m_LastTimeToWait -= m_LastTimeToWait * Brain.GetConstant("ActionWaitTime");
					// wait wait more if low stat.
					else if(AvatarControlled.Stats.GetEfficienty() == AvatarStats.EEfficienty.Useless)
						m_LastTimeToWait += m_LastTimeToWait * Brain.GetConstant("ActionWaitTime");
					
					if(m_ActionTimer > m_LastTimeToWait)
					{
						m_ActionStarted = true;
						m_ActionDone    = MakeAction();
					}
				}
			}
			else
			{
				m_ActionDone = MakeAction();
			}
			
			return(m_ActionDone);
		}
		
	}
}
