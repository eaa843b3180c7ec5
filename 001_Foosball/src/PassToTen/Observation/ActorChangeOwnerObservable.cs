/*
 * Observable object that broadcasts ActorChangeOwnerEvent instances to its registered observers.
 */
using PassToTen.Team;
using Sports.Observation;

namespace PassToTen.Observation
{
	public class ActorChangeOwnerObservable : AObservableObject<ActorChangeOwnerEvent>
	{
	}
//end class ActorChangeOwnerObservable
}
