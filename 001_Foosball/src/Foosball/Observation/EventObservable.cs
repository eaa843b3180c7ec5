/*
 * Two concrete observables specialise the generic AObservableObject, one for AvatarActionEvent and
 * one for CatchBallEvent, adding no members.
 */
using Sports.Observation;


namespace Foosball.Observation
{
    public class AvatarFinishedActionObservable : AObservableObject<AvatarActionEvent>
    {
        public AvatarFinishedActionObservable ()
        {
        }
    }

    public class CatchBallObservable : AObservableObject<CatchBallEvent>
    {
        public CatchBallObservable ()
        {
        }
    }
}
