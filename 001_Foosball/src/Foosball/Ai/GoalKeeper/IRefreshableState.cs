using Sports.Observation;
using Foosball.Observation;

namespace Foosball.Ai.GoalKeeper
{
    /// <summary>
    /// A goalkeeper AI state that updates its target from the avatar action events that the
    /// keeper's brain did not consume itself.
    /// </summary>
    public interface IRefreshableState
    {
        /// <summary>
        /// Receives the observable that raised the event as well as the event.
        /// </summary>
        void OnActionUpdated(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt);
    }
}
