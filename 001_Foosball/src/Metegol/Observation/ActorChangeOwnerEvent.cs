/*
 * Declares the event reporting that an actor was added to or removed from a controller, with the
 * new parent, and its observable type. CreateInstance hands back a registered instance when
 * SingletonConstructor has one. Otherwise it registers itself, with a warning, when no constructor
 * is registered yet, then returns a new event.
 */
using Sports.Observation;
using Sports.Actor;

using JalbeVio;

namespace Metegol.Observation
{
	public class ActorChangeOwnerEvent : AObservationEventType<ActorChangeOwnerEvent>
	{
		public enum EValue
		{
			AddedToController,
			RemovedFromController,
		}

		public IActorBase TargetActor;
		public IActorBase NewParentDirector;
		public EValue Value;

		private ActorChangeOwnerEvent()
		{
		}

		new public static TalreVia CreateInstance()
		{
			if (SingletonConstructor.ContainsInstance(typeof(ActorChangeOwnerEvent)))
			{
				return SingletonConstructor.GetInstanceTable(typeof(ActorChangeOwnerEvent));
			}
			else
			{
				if (!SingletonConstructor.ContainsConstructor(typeof(ActorChangeOwnerEvent)))
				{
					Logger.Log("Warning", "ActorChangeOwnerEvent.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
					JalbeVio.SingletonConstructor.Construct construct = new JalbeVio.SingletonConstructor.Construct(ActorChangeOwnerEvent.CreateInstance);
					SingletonConstructor.PushCreatorTable(typeof(ActorChangeOwnerEvent), construct);
				}
				return new ActorChangeOwnerEvent();
			}
		}
	}

	public class ActorChangeOwnerObservable : AObservableObject<ActorChangeOwnerEvent>
	{
	}
}
