/*
 * Keeps DataTable.BallHolder in step with avatar actions. The constructor adds the rule as an
 * action observer of every avatar in the data table. When an observable asks for registration,
 * ProceedControllerChange is subscribed, and it acts only on events in their End phase. A finished
 * catch makes the event's m_AvatarParam the holder, and a finished drop clears the holder.
 */
using JalbeVio;
using PassToTen.Ball;
using PassToTen.Avatar;
using PassToTen.Team;
using PassToTen.Observation;
using Sports.Actor;
using Sports.Observation;
using static MelvoNia.Constants.Game;

namespace PassToTen.Rules
{
	public class BallHolderRule : Ruler, IObjectObserver<AvatarActionEvent>
	{
		public BallHolderRule(DataTable dataTable):base(dataTable)
		{
			foreach(IAvatar avatar in m_DataTable.Avatars)
	        {
	            avatar.AddAvatarActionObserver(this);
	        }
		}

		public override void UpdateRule()
		{
		}

		public override void ApplyRule( )
		{
		}
		
		#region Action Resolvers
		private void ProceedCatchBall(IAvatar catcher)
		{
			m_DataTable.BallHolder = catcher;
		}
//end ProceedCatchBall()
		
		private void ProceedDropBall(IAvatar dropper)
		{
			// Clears the holder only if the dropper still holds the ball, so a late drop from an
			// avatar that already lost it does not erase a newer catch.
			if(m_DataTable.BallHolder == dropper)
			{
				m_DataTable.BallHolder = null;
			}
		}
//end ProceedDropBall()
		#endregion Action Resolvers
		
#region IObjectObserver implementation
		
		public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{
		}
//end NotifyObserverAdded()
		
		public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{
		}
//end NotifyObserverRemoved()
		
		public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.RegisterToEvent(this, ProceedControllerChange);
		}
//end NotifyEventRegisterNeeded()
		
		public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.UnregisterFromEvent(this, ProceedControllerChange);
		}
//end NotifyEventUnregisterNeeded()
		
		private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
		{
			// Start, InProgress and Event phases are ignored, so only completed catches and drops
			// change the holder.
			if(evt.m_Time != AvatarActionEvent.ETime.End)
			{
				return;
			}
			switch(evt.m_Action)
			{
				case AvatarActionEvent.EValue.CatchBall:
					ProceedCatchBall(evt.m_AvatarParam);
					break;
				case AvatarActionEvent.EValue.DropBall:
					ProceedDropBall(evt.m_AvatarParam);
					break;
			}// end switch
		}
//end ProceedControllerChange()
		
		#endregion IObjectObserver implementation
	}
}
