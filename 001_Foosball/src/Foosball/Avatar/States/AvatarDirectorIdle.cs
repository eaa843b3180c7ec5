using UnityEngine;

using Sports.Actor;

/// <summary>
/// Avatar Director State : idle state
/// </summary>
namespace Foosball.Avatar.States
{
    /// <summary>
    /// Idle state. It accepts any target without consulting the base, and hands any queued state on
    /// to the controller on every update.
    /// </summary>
    internal class AvatarDirectorIdle : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AvatarDirectorIdle() : base((int) AvatarDirector.EStatesId.Idle)
        {
            
        }

        /// <summary>
        /// Initialize State
        /// </summary>
        protected override void StateEnter()
        {
            base.StateEnter();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in IDLE");
            m_ContextFSM.ActorControllerTyped.EnterInIdle();
        }

        /// <summary>
        /// Updates the state (Parent class is also favoured)
        /// </summary>
        protected override void StateUpdate()
        {
            base.StateUpdate();

            // Idle time is counted before the queued-state check, so the frame that leaves Idle is
            // still counted as idle.
            m_ContextFSM.ActorControllerTyped.Stats.UpdateIdle();

            // Have a new state to go on?
            if (m_ContextFSM.NextState != null)
            {
                // Called on each update for as long as NextState stays set.
                m_ContextFSM.ActorControllerTyped.GoToNextState(m_ContextFSM.NextState.StateIdentifier);
            }
        }

        /// <summary>
        /// Leaves the state (Parent Class is also favoured)
        /// </summary>
        protected override void StateExit()
        {
            base.StateExit();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from IDLE");
        }

        /// <summary>
        /// Check whether a transition is allowed from this state
        /// </summary>
        /// <param name="state">the state's name we want to go on</param>
        /// <returns>True if transition is allowed else False</returns>
        public override bool CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            // From IDLE you can reach any states
            return true;
        }
    }
}
