/*
 * Observable object that broadcasts AvatarActionEvent instances to its registered observers.
 */
using PassToTen.Avatar;
using PassToTen.Team;
using Sports.Observation;

namespace PassToTen.Observation
{
	public class AvatarFinishedActionObservable : AObservableObject<AvatarActionEvent>
	{
	}
//end class AvatarFinishedActionObservable
}
