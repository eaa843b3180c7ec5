using Sports.Observation;
using Metegol.Observation;

namespace Metegol.Ai.GoalKeeper
{
    /// <summary>
    /// A goalkeeper state that follows an action still in progress: AiGoalKeeper.OnAction passes
    /// it the avatar action events that it did not consume itself.
    /// </summary>
    public interface IRefreshableState
    {
        /// <summary>
        /// Receives the observable that raised the event as well as the event.
        /// </summary>
        void OnActionUpdated(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt);
    }
}
