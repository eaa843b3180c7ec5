/*
 * Judges tackles and reports each outcome, with the tackler and the target, to every team. A
 * Tackle Start records the tackler, takes the current BallHolder as target and arms the check. The
 * first deciding event then sends Success or Fail and disarms it. That event is either the end of
 * a CatchBall, where success requires that the catcher is the tackler, or a non-Start Tackle time
 * from the tackler, where HasTheBall decides.
 */
using Foosball.Avatar;
using Foosball.Observation;
using Foosball.Team;
using Sports.Observation;
using System;
using UnityEngine;
using JalbeVio;

namespace Foosball.Rules
{
	public class TackleSuccessRule : Ruler, IObjectObserver<AvatarActionEvent>
	{
		#region Private Classes Variables
		private IAvatar m_Tackler;
		private IAvatar m_Target;

		private bool m_CheckTackle;

		private ActionResultObservable m_ActionResult;
		#endregion Private Classes Variables

		#region Public Methods
		public TackleSuccessRule(DataTable dataTable) : base(dataTable)
		{
			m_ActionResult = new ActionResultObservable();

			foreach (IAvatar avatar in m_DataTable.Avatars)
			{
				avatar.AddAvatarActionObserver(this);
			}

			foreach (ITeam team in m_DataTable.Teams)
			{
				this.AddActionResultObserver(team);
			}
		}

		public override void UpdateRule()
		{

		}

		public override void ApplyRule()
		{

		}
		#endregion Public Methods

		#region Private Classes Methods

		private void RegisterTackle(IAvatar shooter)
		{
			// Overwrites any pending tackle, so a new Start replaces the previous tackler.
			m_Tackler = shooter;
			// The target is fixed at Start; later changes of ball holder do not update it.
			m_Target = m_DataTable.BallHolder;
			m_CheckTackle = true;
		}

		private void CheckCatcher(IAvatar catcher)
		{
			if (!m_CheckTackle)
			{
				return;
			}

			// Any catcher other than the tackler makes the tackle a failure.
			if (catcher != m_Tackler)
			{
				SendResult(false);
			}
			else
			{
				SendResult(true);
			}

			m_CheckTackle = false;
		}

		private void SendResult(bool success)
		{
			m_ActionResult.Event.Action = MelvoNia.Constants.Game.EAction.Tackle;
			if(success)
			{
				m_ActionResult.Event.Value = ActionResultEvent.EValue.Success;
			}
			else
			{
				m_ActionResult.Event.Value = ActionResultEvent.EValue.Fail;
			}
			
			m_ActionResult.Event.Avatar = m_Tackler;
			m_ActionResult.Event.Target = m_Target;

			m_ActionResult.NotifyObserversOnEvent();
		}

		private void CheckEnd(IAvatar avatar)
		{
			// While the check is armed, non-Start tackle times from other avatars are ignored.
			if (m_CheckTackle && m_Tackler == avatar)
			{
				if(m_Tackler.HasTheBall())
				{
					SendResult(true);
				}
				else
				{
					SendResult(false);
				}
				
				m_CheckTackle = false;
			}
		}

		public void AddActionResultObserver(IObjectObserver<ActionResultEvent> actionResultObserver)
		{
			m_ActionResult.AddObserver(actionResultObserver);
		}

		#endregion Private Classes Methods

		#region IObjectObserver methods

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
			switch (evt.m_Action)
			{
				case AvatarActionEvent.EValue.Tackle:
					switch (evt.m_Time)
					{
						case AvatarActionEvent.ETime.Start:
							RegisterTackle(evt.m_AvatarCaller);
							break;
						// Every time other than Start, including Event, reaches CheckEnd, so the
						// tackler's first such event settles the result.
						default:
							CheckEnd(evt.m_AvatarCaller);
							break;
					}

					break;
				case AvatarActionEvent.EValue.CatchBall:
					if (evt.m_Time == AvatarActionEvent.ETime.End)
					{
						// The catcher comes from m_AvatarParam, not from the caller.
						CheckCatcher(evt.m_AvatarParam);
					}

					break;
			}
		}

		#endregion IObjectObserver methods

	}
}
