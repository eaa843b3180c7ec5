/*
 * Observable object that broadcasts ActionResultEvent instances to its registered observers.
 */
using PassToTen.Avatar;
using PassToTen.Team;
using Sports.Observation;

namespace PassToTen.Observation
{
	public class ActionResultObservable : AObservableObject<ActionResultEvent>
	{
	}
//end class ActionResultObservable
}
