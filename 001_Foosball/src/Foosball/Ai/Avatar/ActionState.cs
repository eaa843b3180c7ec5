/*
 * Runs a delayed action inside a timed avatar state. Until the action starts, each frame adds to a
 * timer, and once PrepareAction agrees and the timer passes a wait scaled by the avatar's
 * efficiency, MakeAction is called every frame until it reports done. After that, steering is
 * switched off every frame. The inherited countdown keeps running the whole time.
 */
using UnityEngine;
using Foosball.Avatar;
using JalbeVio.FSM;
using Foosball.Steering;
using JalbeVio.Steering;


namespace Foosball.Ai.Avatar
{

	class ActionState : TimedAvatarState
	{

		protected float m_ActionTimer;
		protected bool m_ActionStarted	= false;
		protected bool m_ActionDone;

		protected float m_LastTimeToWait	= float.MaxValue;


		public ActionState()
		{
		}

		public override void Enter()
		{
			base.Enter();
			m_ActionTimer = 0.0f;
			m_ActionStarted = false;
			m_ActionDone = false;
		}

		public override void Update()
		{
			base.Update();
			if (!m_ActionDone)
				m_ActionDone = TryMakeAction();
			else
				Brain.SteersOff();
		}


		public override Color GetStateColor()
		{
			if (!m_ActionStarted)
			{
				return base.GetStateColor();
			}

			// The timer stops growing once the action starts, and by then it already exceeds the
			// wait, so Lerp clamps and the colour stays fully red after the start.
			return Color.Lerp(Color.blue, Color.red, m_ActionTimer / m_LastTimeToWait);
		}			
		


		public virtual bool PrepareAction()
		{
			return true;
		}

		public virtual bool MakeAction()
		{
			return false;
		}
		
		
		protected bool TryMakeAction()
		{
			if (!m_ActionStarted)
			{
				m_ActionTimer += Time.deltaTime;
				if (PrepareAction())
				{  
					// The wait is recomputed on every prepared frame. With a constant of 0.5,
					// Perfect gives 0.5 - 0.25 = 0.25 and Useless gives 0.75.
					m_LastTimeToWait = Brain.GetConstant("ActionWaitTime");				

					if (AvatarControlled.Stats.GetEfficienty() == AvatarStats.EEfficienty.Perfect)
					{
						m_LastTimeToWait -= m_LastTimeToWait * Brain.GetConstant("ActionWaitTime");
					}
					else if (AvatarControlled.Stats.GetEfficienty() == AvatarStats.EEfficienty.Useless)
					{
						m_LastTimeToWait += m_LastTimeToWait * Brain.GetConstant("ActionWaitTime"); 
					}					

					if (m_ActionTimer > m_LastTimeToWait)
					{
						m_ActionStarted = true;
						m_ActionDone = MakeAction();
					}
				}
			}
			else
				m_ActionDone = MakeAction();
			return m_ActionDone;
		}
		
	} // class
} // namespace
