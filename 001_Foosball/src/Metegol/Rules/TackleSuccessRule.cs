/*
 * Decides whether a tackle won the ball and reports the result to the teams. A Tackle Start
 * records the tackler, takes the current BallHolder as target and arms a check. The next non-Start
 * Tackle moment from the same tackler, or the end of any CatchBall action, settles it. The tackler
 * holding the ball, or being the catcher, is a success, and any other case a fail. Each result
 * carries tackler and target, and the check is disarmed after the first one.
 */
using MelvoNia.Constants;
using UnityEngine;
using Metegol.Avatar;
using Metegol.Observation;
using Sports;
using Sports.Observation;

namespace Metegol.Rules
{
	using Game = MelvoNia.Constants.Game;
	public class TackleSuccessRule : Ruler, IObjectObserver<AvatarActionEvent>
	{	
		private IAvatar				m_Tackler;
		private IAvatar				m_Target;
		
		/// <summary>
		/// Armed at tackle Start and cleared after the first result, so each tackle yields at most
		/// one Success or Fail.
		/// </summary>
		private bool				m_CheckTackle;
		
		private ActionResultObservable	m_ActionResult;
		
		////////////////////////////////////
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public TackleSuccessRule(DataTable dataTable) : base(dataTable)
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
		}

		////////////////////////////////////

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
		
		private void RegisterTackle(IAvatar shooter)
		{
			m_Tackler	= shooter;
			// The target is taken at Start, so later changes of ball holder do not change whom the
			// result names; a new Start overwrites a pending tackle.
			m_Target	= m_DataTable.BallHolder;
			
			m_CheckTackle = true;
		}	
				
		/// <summary>
		/// Any completed catch settles the pending tackle. It is a success only when the catcher is
		/// the tackler, so a catch by any other avatar counts as a fail.
		/// </summary>
		private void CheckCatcher( IAvatar catcher )
		{
			if( !m_CheckTackle )
                return;
			
         	if( catcher != m_Tackler )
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
			m_ActionResult.Event.Action = Game.EAction.Tackle;
			
			if( success )
			{
				m_ActionResult.Event.Value = ActionResultEvent.EValue.Success;
			}
			else
			{
				m_ActionResult.Event.Value = ActionResultEvent.EValue.Fail;
			}
			
			
			m_ActionResult.Event.Avatar	= m_Tackler;
			m_ActionResult.Event.Target	= m_Target;
			m_ActionResult.NotifyObserversOnEvent();	
		}
		
		private void CheckEnd(IAvatar avatar)
		{
			// Tackle events from other avatars are ignored. Example: tackler A finishing with the
			// ball gives success, and A finishing without it gives fail.
			if( m_CheckTackle && m_Tackler == avatar )
			{
				if( m_Tackler.HasTheBall() )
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
		private void ProceedControllerChange( AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt )
		{
			switch(evt.m_Action) 
			{
			case AvatarActionEvent.EValue.Tackle:
                // Any non-Start moment of the tackle goes to CheckEnd, which settles on the
                // tackler's ball possession.
                if( evt.m_Time == AvatarActionEvent.ETime.Start )
				{
					RegisterTackle(evt.m_AvatarCaller);
				}
				else
				{
					CheckEnd(evt.m_AvatarCaller);
				}
			    break;
				
			case AvatarActionEvent.EValue.CatchBall:
				if( evt.m_Time == AvatarActionEvent.ETime.End )
				{
					// For a catch, the catching avatar is carried in m_AvatarParam, not
					// m_AvatarCaller.
					CheckCatcher(evt.m_AvatarParam);
				}
				break;
			}			
		}
		#endregion
	}
}
