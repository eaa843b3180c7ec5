/*
 * Declares one callback that receives the observable raising an AvatarActionEvent together with
 * the event itself.
 */
using Sports.Observation;
using PassToTen.Observation;

namespace PassToTen.Ai.Avatar
{
    public interface IFinishableState
    {
        void OnActionFinished(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt);
    }
}
