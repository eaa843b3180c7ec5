/*
 * Keeps m_DataTable.BallHolder in step with avatar actions. The constructor adds this rule as an
 * observer on every avatar. When an observable calls NotifyEventRegisterNeeded,
 * ProceedControllerChange is hooked up, and each finished catch or drop then updates the holder.
 * UpdateRule and ApplyRule do nothing, so the holder changes only through these callbacks.
 */
using Sports.Observation;
using Foosball.Observation;
using Foosball.Avatar;


namespace Foosball.Rules
{
	public class BallHolderRule : Ruler, IObjectObserver<AvatarActionEvent>
	{
		public BallHolderRule (DataTable dataTable)
			:	base(dataTable)
		{
			foreach (IAvatar avatar in m_DataTable.Avatars)
			{
				avatar.AddAvatarActionObserver(this);
			}
		}

		public override void UpdateRule ()
		{
		}

		public override void ApplyRule ()
		{
		}

		private void ProceedCatchBall (IAvatar catcher)
		{
			m_DataTable.BallHolder = catcher;
		}

		private void ProceedDropBall (IAvatar dropper)
		{
			// A drop clears the holder only if the dropper still holds the ball. For example, if A
			// catches and then B catches, A's later drop leaves B as holder.
			if (m_DataTable.BallHolder == dropper)
			{
				m_DataTable.BallHolder = null;
			}
		}

		public void NotifyObserverAdded (IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{
		}
		
		public void NotifyObserverRemoved (IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{
		}

		public void NotifyEventRegisterNeeded (AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.RegisterToEvent(this, new AObservableObject<AvatarActionEvent>.ObservableEventDelegate(ProceedControllerChange));
		}
		
		public void NotifyEventUnregisterNeeded (AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.UnregisterFromEvent(this, new AObservableObject<AvatarActionEvent>.ObservableEventDelegate(ProceedControllerChange));
		}

		private void ProceedControllerChange (AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
		{
			// Only the End phase of an action counts, so a catch still in progress does not change
			// the holder.
			if (evt.m_Time != AvatarActionEvent.ETime.End)
			{
				return;
			}

			switch (evt.m_Action)
			{
				case AvatarActionEvent.EValue.CatchBall:
				{
					ProceedCatchBall(evt.m_AvatarParam);
				} break;

				case AvatarActionEvent.EValue.DropBall:
				{
					ProceedDropBall(evt.m_AvatarParam);
				} break;

				default:
				{
				} break;
			}
		}
	}
}
