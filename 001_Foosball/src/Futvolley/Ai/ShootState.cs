using UnityEngine;
using JalbeVio;
using Futvolley.Team;
using MelvoNia.Constants.Event;

namespace Futvolley.Ai
{
	/// <summary>
	/// Shoot state. Controls all stages of a shoot: destination determination, reserved position selection, runing and shooting.
	/// </summary>
	public class ShootState : BaseState
	{
		// min and max charge time values
		private const float c_MinTime = 0.7f;
		/// <summary>
		/// Charge time is drawn from this range on each Enter, so after the wait is accepted the
		/// shot fires 0.7 to 1.2 seconds later.
		/// </summary>
		private const float c_MaxTime = 1.2f;
		
		// Director-controlled attributes
		private bool m_WaitThenShoot = false;
		private float m_Timer;
		private float m_TimeTillShoot;
		private Vector3 m_RunTo = Vector3.zero;
		private float m_InitialDist;
		private bool m_Run = true;
		private Vector3 m_Target = Vector3.zero;
		
		public ShootState(AiAvatar ai, DataTable dt) : base(ai, dt)
		{
		}
		
		public override void Enter()
		{
			base.Enter();
			
			// determine the target possition
			m_RunTo = m_Ai.ComputeBestPos();
			m_InitialDist = (m_RunTo - m_Avatar.Position).magnitude;
			
			// determine how much time the ball charge will take
			m_TimeTillShoot = UnityEngine.Random.Range(c_MinTime, c_MaxTime);
			
			// see when it is safe to declare wait time to the systems that want to know
			m_Ai.DetermineWaitTime();
			
			// obtain AI's targets (where to shoot the ball)
			m_Target = m_Ai.GetShootTarget();
		}
		
		public override void Update()
		{
			base.Update();
			
			Vector3 dir = m_RunTo - m_Avatar.Position;
			
			// run to the setted target possition
			if (m_Run == true)
			{
				// stop when the destination posssition is reached
				if (dir.magnitude < 0.3f)
				{
					m_Avatar.Move(Vector3.zero, false);
					
					// stop running
					m_Run = false;
				}
				// has not reached the destination position yet, so continue
				else
				{
					m_Avatar.Move(dir.NormalizedSafe(), false);
				}
			}
			
			// wait time has started
			if (m_WaitThenShoot == false)
			{
				bool signalUpdate = false;
				
				// zone shoot reserved target
				// reached the possition so declaring wait time for the rest of the systems to know
				if (dir.magnitude < 0.3f)
				{
					signalUpdate = true;
				}
				// zone shoot no target or safe path
				// arriving to the position to see if the wait can be declared because the ball can be sent
				else if (m_InitialDist > 2f)
				{
					signalUpdate = true;
				}
				
				// if needed, let systems know the time declared
				if (signalUpdate == true)
				{
					m_WaitThenShoot = m_Ai.SignalShoot();
					
					// if NOT safe to declare, continue to run a little bit more
					m_Run = !m_WaitThenShoot;
				}
			}
			// wait before shooting is running
			else
			{
				m_Timer += Time.deltaTime;
				
				m_Avatar.TargetSystem.Position = m_Target;
				
				// send the target possition for the coach to know where to shoot
				Singleton<NotifierManager>.Instance.SendEvent(EEvent.ShootZoneDetermined, new object[] { m_Target, m_Avatar.Team.TeamIdentifier });
				
				// time completed so shoot
				if (m_Timer >= m_TimeTillShoot)
				{
					// The ball must be sent before the state switch, which can Exit this state.
					m_Avatar.EndShoot();
					
					// after the ball has been sent then switch to the next state
					m_Ai.SetState(AiAvatar.EState.ReplaceDef);
				}
			}
		}
		
		public override void Exit()
		{
			base.Exit();
		}
	}
}
