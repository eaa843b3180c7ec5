/*
 * Judges whether a shot scores and reports the outcome to every team. At the End of a Shoot action
 * it stores the shooter, arms m_CheckGoal and sends a Shoot result with Value None. The next Goal
 * notification compares its first argument with the shooter's team identifier. An OutOfField
 * notification or the end of a CatchBall reports failure. Whichever comes first disarms the check,
 * so later events are ignored until the next shot. Delegates registered in the constructor are
 * removed in Shutdown.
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
	public class ShootSuccessRule : Ruler, IObjectObserver<AvatarActionEvent>
	{
		#region Private Classes Variables
		protected NotifierManager m_NotifierManager;
		private IAvatar m_Shooter;
		private bool m_CheckGoal;

		private ActionResultObservable m_ActionResult;
		#endregion Private Classes Variables

		#region Public Methods
		public ShootSuccessRule(DataTable dataTable) : base(dataTable)
		{
			m_ActionResult = new ActionResultObservable();

			foreach (IAvatar avatar in m_DataTable.Avatars)
			{
				avatar.AddAvatarActionObserver(this);
			}

			foreach(ITeam team in m_DataTable.Teams)
			{
				this.AddActionResultObserver(team);
			}

			m_NotifierManager = Singleton<NotifierManager>.Instance;

			m_NotifierManager.RegisterDelegate(CheckGoal, MelvoNia.Constants.Event.EEvent.Goal);
			m_NotifierManager.RegisterDelegate(ShootFail, MelvoNia.Constants.Event.EEvent.OutOfField);
		}

		public override void Shutdown()
		{
			m_NotifierManager.UnregisterDelegate(CheckGoal, MelvoNia.Constants.Event.EEvent.Goal);
			m_NotifierManager.UnregisterDelegate(ShootFail, MelvoNia.Constants.Event.EEvent.OutOfField);

			// The base shutdown runs after both delegates are unregistered.
			base.Shutdown();
		}

		public override void UpdateRule()
		{

		}

		public override void ApplyRule()
		{

		}
		#endregion Public Methods

		#region Private Classes Methods
		private void RegisterShoot(IAvatar shooter)
		{
			m_Shooter = shooter;
			m_CheckGoal = true;
		}

		private void ShootFail(object[] args)
		{
			if (m_CheckGoal)
			{
				SendResult(false);
				// Disarmed so that a later Goal cannot report this shot again.
				m_CheckGoal = false;
			}
		}

		private void CheckGoal(object[] args)
		{
			if (m_CheckGoal)
			{
				// Expects a boxed int team identifier first. Example: shooter team 1 and args[0] 1
				// gives Success; any other value gives Fail.
				int team = (int)args[0];

				SendResult(m_Shooter.Team.TeamIdentifier == team);
				m_CheckGoal = false;
			}
		}

		private void SendResult(bool success)
		{
			m_ActionResult.Event.Action = MelvoNia.Constants.Game.EAction.Shoot;

			if (success)
			{
				m_ActionResult.Event.Value = ActionResultEvent.EValue.Success;
			}
			else
			{
				m_ActionResult.Event.Value = ActionResultEvent.EValue.Fail;
			}

			m_ActionResult.Event.Avatar = m_Shooter;
			
			m_ActionResult.NotifyObserversOnEvent();
		}

		private void SignalShoot()
		{
			m_ActionResult.Event.Action = MelvoNia.Constants.Game.EAction.Shoot;

			// None marks a shot that has been taken but not yet judged.
			m_ActionResult.Event.Value = ActionResultEvent.EValue.None;
			
			m_ActionResult.Event.Avatar = m_Shooter;

			m_ActionResult.NotifyObserversOnEvent();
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
			// Only End times matter for both actions.
			if (evt.m_Time != AvatarActionEvent.ETime.End)
			{
				return;
			}

			switch (evt.m_Action)
			{
				case AvatarActionEvent.EValue.Shoot:
					
					RegisterShoot(evt.m_AvatarCaller);

					SignalShoot();

					break;
				case AvatarActionEvent.EValue.CatchBall:
					// A catch ends the shot as a failure; ShootFail does not read its arguments.
					ShootFail(null);
					break;
			}
		}

		#endregion IObjectObserver methods
	}
}
