/*
 * Decides whether a pass succeeded and publishes the outcome. The End phase of a Pass action
 * starts a countdown, of the event's float parameter, toward the target avatar; when it expires
 * the pass succeeds only if that avatar holds the ball, while a catch by any other avatar fails it
 * early. Each result goes to the teams through an ActionResultObservable and out as a Stats_Pass
 * event through the NotifierManager.
 */
using JalbeVio.Graphics;
using Metegol.Avatar;
using Metegol.Observation;
using Metegol.Team;
using MelvoNia.Constants;
using Sports.Observation;
using UnityEngine;
using JalbeVio.FSM;
using Metegol.Ball;
using JalbeVio;
using Metegol.Field;
using Sports.Camera;

namespace Metegol.Rules
{
	public class PassSuccessRule : Ruler, IObjectObserver< AvatarActionEvent > 
	{
		public PassSuccessRule (DataTable dataTable) : base (dataTable)
		{
			// Must exist before the team loop, since AddActionResultObserver adds to it.
			m_ActionResult = new ActionResultObservable ();
			
			foreach (IAvatar avatar in m_DataTable.Avatars)
			{
                avatar.AddAvatarActionObserver(this);
            }

			foreach (ITeam team in m_DataTable.Teams)
			{
				AddActionResultObserver(team);
			}
			
			m_NotifierManager = Singleton<NotifierManager>.Instance;
		}

		// Checks if the pass it's done to person with ball to switch the control
		// or it's done to the wrong person
		public override void UpdateRule()
		{
			if (m_CheckPass)
			{
				// Counts down once per frame; a 1.2 s window at 60 fps reports after about 72
				// updates.
				m_InTime -= Time.deltaTime;
				if (m_InTime<=0)
				{
					// Without a receiver the check ends with no result sent.
					if (m_Receiver!=null)
					{
						if (m_Receiver.HasTheBall())
						{
							SendResult(true);
						}
						else
						{
							SendResult(false);
						}
					}
					m_CheckPass = false;
				}
			}
		}

		public override void ApplyRule()
		{
			
		}

		private void RegisterPass(IAvatar passer, IAvatar receiver, float inTime)
		{
			m_Passer = passer;
			// Passing to oneself fails at once and starts no countdown.
			if (passer == receiver) // Self Pass
			{
				SendResult(false);
				return;
			}
			// A new pass overwrites any pending check, so the earlier pass then gets no result.
			m_Receiver = receiver;
			m_InTime = inTime;
			m_CheckPass = true;
		}
		
		
		private void CheckCatcher(IAvatar catcher)
		{
			// Catches with no pass pending are ignored.
			if (!m_CheckPass)
			{
				return;
			}
			// A catch by another avatar ends the check; otherwise the timer reports the result.
			if (catcher != m_Receiver)
			{
				SendResult(false);
				m_CheckPass = false;
			}
		}
		
		private void SendResult(bool success)
		{
			// The observable's one Event object is overwritten for every result before observers
			// are notified.
			m_ActionResult.Event.Action= MelvoNia.Constants.Game.EAction.Pass;
			m_ActionResult.Event.Value = success?ActionResultEvent.EValue.Success:ActionResultEvent.EValue.Fail;
			m_ActionResult.Event.Avatar= m_Passer;
			m_ActionResult.NotifyObserversOnEvent();
			
			if(m_Passer != null)
			{
				// Stats payload is the success flag plus the passer's team identifier, or the flag
				// plus false when the passer has no team.
				object[] eventParams = m_Passer.Team != null ? new object[] { success, m_Passer.Team.TeamIdentifier } : new object[] { success , false };
				
				m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_Pass, eventParams );
			}
		}
		
		public void AddActionResultObserver(IObjectObserver<ActionResultEvent> actionResultObserver)
        {
            m_ActionResult.AddObserver(actionResultObserver);
        }

        public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {
        }

        public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {
        }

        public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            observableObject.RegisterToEvent(this, ProceedControllerChange);
        }

        public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, ProceedControllerChange);
        }
		
		private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
		{
			// Only End-phase events count, for passes and catches alike.
			if (evt.m_Time != AvatarActionEvent.ETime.End)
			{
				return;
			}
			switch(evt.m_Action)
			{
			case AvatarActionEvent.EValue.Pass:
				{
					// m_AvatarParam is the intended receiver and m_FloatParam1 the time allowed
					// before the ball must be with them.
					RegisterPass(evt.m_AvatarCaller,evt.m_AvatarParam,evt.m_FloatParam1);
					break;
				}
			case AvatarActionEvent.EValue.CatchBall:
				{
					// For catches the catching avatar arrives in m_AvatarParam, not
					// m_AvatarCaller.
					CheckCatcher(evt.m_AvatarParam);
					break;
				}

			default:
				break;
			}	
		}
		
		private IAvatar m_Passer;
		private IAvatar m_Receiver;
		private float   m_InTime;
		private bool    m_CheckPass;
		private ActionResultObservable m_ActionResult;
		private NotifierManager m_NotifierManager;
	}
}
