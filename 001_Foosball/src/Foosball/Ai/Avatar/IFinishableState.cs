using Sports.Observation;
using Foosball.Observation;

namespace Foosball.Ai.Avatar
{
    /// <summary>
    /// An AI state that waits for the end of the avatar action it started (shoot, pass, tackle,
    /// dribble, ...). The brain hands it every finished-action event while it is current.
    /// </summary>
    public interface IFinishableState
    {
        /// <summary>
        /// Receives the observable that raised the event as well as the event.
        /// </summary>
        void OnActionFinished(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt);
    }
}
