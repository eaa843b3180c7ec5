/*
 * Observable object that broadcasts CatchBallEvent instances to its registered observers.
 */
using PassToTen.Avatar;
using Sports.Observation;

namespace PassToTen.Observation
{
	public class CatchBallObservable : AObservableObject<CatchBallEvent>
	{
	}
//end class CatchBallObservable
}
