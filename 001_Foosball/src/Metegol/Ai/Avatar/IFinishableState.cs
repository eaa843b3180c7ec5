using Sports.Observation;
using Metegol.Observation;

namespace Metegol.Ai.Avatar
{
    /// <summary>
    /// An AI state that waits for its avatar's action to end: AiAvatar and AiGoalKeeper forward
    /// the avatar's finished-action events to the current state when it is one.
    /// </summary>
    public interface IFinishableState
    {
        /// <summary>
        /// Receives the observable that raised the event as well as the event.
        /// </summary>
        void OnActionFinished(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt);
    }
}
