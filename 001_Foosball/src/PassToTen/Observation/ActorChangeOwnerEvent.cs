/*
 * Event reporting that an actor was added to or removed from a controller, carrying the actor, its
 * new parent and the direction of the change. It can only be built through CreateInstance, since
 * the constructor is private.
 */
using PassToTen.Team;
using PassToTen.Avatar;
using Sports.Actor;
using Sports.Observation;

namespace PassToTen.Observation
{
	public class ActorChangeOwnerEvent : AObservationEventType<ActorChangeOwnerEvent>
	{
		public IActorBase			TargetActor;
		public IActorBase           NewParentDirector;
		/// <summary>
		/// Defaults to AddedToController, the first enum member, until it is set.
		/// </summary>
		public EValue         	    Value;
		
		public enum EValue
		{
			AddedToController,
			RemovedFromController
		}
		//end  EValue
		
		//Prevents instance here
		private ActorChangeOwnerEvent()
		{
			
		}
		//end ActorChangeOwnerEvent()
		
		public static JalbeVio.TalreVia CreateInstance()
		{
			// An instance already registered for this type is reused; if no constructor is
			// registered, a warning is logged and this method registers itself before a new event
			// is created.
			if(JalbeVio.SingletonConstructor.ContainsInstance( typeof(ActorChangeOwnerEvent) ) )
			{
				return JalbeVio.SingletonConstructor.GetInstanceTable( typeof(ActorChangeOwnerEvent) );
			}
			
			if(JalbeVio.SingletonConstructor.ContainsConstructor(typeof(ActorChangeOwnerEvent)) == false)
			{
				JalbeVio.Logger.Log("Warning","ActorChangeOwnerEvent.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				JalbeVio.SingletonConstructor.PushCreatorTable( typeof(ActorChangeOwnerEvent), new JalbeVio.SingletonConstructor.Construct(ActorChangeOwnerEvent.CreateInstance));
			}
			
			return new ActorChangeOwnerEvent();
		}
//end CreateInstance()
}
}
