/*
 * Judges each shot and reports the outcome to the teams. When an avatar's Shoot action ends, the
 * shooter is recorded, a check is armed and a result with Value None is published at once. The
 * first Goal notification, OutOfField notification or completed CatchBall then settles the shot. A
 * goal for the shooter's team is a success and anything else a fail. The check is then disarmed,
 * so later events are ignored until the next shot. Shutdown removes the two notifier delegates
 * registered in the constructor.
 */
using MelvoNia.Constants;
using UnityEngine;
using Metegol.Avatar;
using Metegol.Observation;
using Sports.Observation;

namespace Metegol.Rules
{
	using Game = MelvoNia.Constants.Game;
	public class ShootSuccessRule : Ruler, IObjectObserver<AvatarActionEvent>
	{
		protected JalbeVio.NotifierManager	m_NotifierManager;
		
		private IAvatar				m_Shooter;
		
		/// <summary>
		/// True between a shot's end and its outcome; it guards every result so only one is sent
		/// per shot.
		/// </summary>
		private bool				m_CheckGoal;
		
		private ActionResultObservable	m_ActionResult;
		
		////////////////////////////////////
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public ShootSuccessRule(DataTable dataTable) : base(dataTable)
        {
			m_ActionResult = new ActionResultObservable();
			
			foreach( IAvatar avatar in m_DataTable.Avatars )
        	{
        		avatar.AddAvatarActionObserver(this);
			}
			
			foreach( Metegol.Team.ITeam team in m_DataTable.Teams )
			{
				AddActionResultObserver(team);
			}	
	
			m_NotifierManager = JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance;
			
			// Goal and OutOfField come from the notifier manager, not from avatar events.
			m_NotifierManager.RegisterDelegate( CheckGoal, MelvoNia.Constants.Event.EEvent.Goal);
			m_NotifierManager.RegisterDelegate( ShootFail, MelvoNia.Constants.Event.EEvent.OutOfField);
		}

		////////////////////////////////////
		
		public override void Shutdown()
		{
			m_NotifierManager.UnregisterDelegate( CheckGoal, MelvoNia.Constants.Event.EEvent.Goal );
			m_NotifierManager.UnregisterDelegate( ShootFail, MelvoNia.Constants.Event.EEvent.OutOfField );
			
			base.Shutdown();
		}

        /// <summary>
		/// Update the rule before the game reacts.
		/// </summary>
        public override void UpdateRule()
		{
		}
		
		/// <summary>
		/// Apply the rule to the game.
		/// </summary>
        public override void ApplyRule()
        {
        }
		
		////////////////////////////////////
		
		private void RegisterShoot(IAvatar shooter)
		{
			// A shot that ends while another is still pending replaces it, and the earlier shot
			// gets no Success or Fail.
			m_Shooter = shooter;
			
			m_CheckGoal = true;
		}	
		
		private void ShootFail( params object[] args)
		{
			if( m_CheckGoal )
			{
				SendResult(false);
				
				m_CheckGoal = false;
			}
		}	
		
		private void CheckGoal(params object[] args)
		{
			if( m_CheckGoal )
			{
				// Expects args[0] to hold a boxed int team identifier. Example: with the shooter's
				// team at 1, a goal notified with 1 gives success, and a goal with any other value
				// gives fail.
				if( (int)args[0] == m_Shooter.Team.TeamIdentifier )
				{	
					SendResult(true);
				}
				else
				{
					SendResult(false);	
				}
				
				m_CheckGoal = false;
			}
		}
		
		private void SendResult(bool success)
		{	
			// The one event object is refilled before each notification, so its fields describe
			// only the latest result.
			m_ActionResult.Event.Action = Game.EAction.Shoot;
			
			if( success )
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
			m_ActionResult.Event.Action = Game.EAction.Shoot;
			
			// None marks the shot as taken with its outcome still open.
			m_ActionResult.Event.Value = ActionResultEvent.EValue.None;
			
			
			m_ActionResult.Event.Avatar = m_Shooter;
			m_ActionResult.NotifyObserversOnEvent();	
		}
		
		/// <summary>
		/// Add an observer that will receive the event when the action result is available.
		/// </summary>
		/// <param name="actionResultObserver">The observer that will observe the observable</param>
		public void AddActionResultObserver( IObjectObserver<ActionResultEvent> actionResultObserver )
		{
			m_ActionResult.AddObserver(actionResultObserver);
		}	
		
		#region Avatar's Actions Observing
		public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{
		}
		
		public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{
		}
		
		public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.RegisterToEvent(this, this.ProceedControllerChange);			
		}
		
		public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.UnregisterFromEvent(this, this.ProceedControllerChange);				
		}
		
		
		// IObserver's MessageLayout's
		private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
		{
			// Only End moments count: a shot is registered once its action finishes, and a catch
			// only once it completes.
			if( evt.m_Time != AvatarActionEvent.ETime.End )
				return;
			
			switch(evt.m_Action) 
			{
			case AvatarActionEvent.EValue.Shoot:
                RegisterShoot(evt.m_AvatarCaller);
				
				// Signal shoot
				SignalShoot();
				break;
				
			case AvatarActionEvent.EValue.CatchBall:
				// Ball caught, shoot failed
				ShootFail(null);
                break;
			}			
		}
		#endregion
	}
}
