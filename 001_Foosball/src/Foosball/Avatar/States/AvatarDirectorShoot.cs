using UnityEngine;

using Sports.Actor;

/// <summary>
/// Avatar Director State : shoot state
/// </summary>
namespace Foosball.Avatar.States
{
    /// <summary>
    /// Shoot state, entered from PrepareShoot. One shot is counted per entry.
    /// </summary>
    internal class AvatarDirectorShoot : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AvatarDirectorShoot() : base((int) AvatarDirector.EStatesId.Shoot)
        {
        }

        /// <summary>
        /// Initialize State
        /// </summary>
        protected override void StateEnter()
        {
            base.StateEnter();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in SHOOT");
            m_ContextFSM.ActorControllerTyped.EnterInShoot();
            m_ContextFSM.ActorControllerTyped.Stats.Shoot();
        }

        /// <summary>
        /// Leaves the state
        /// </summary>
        protected override void StateExit()
        {
            base.StateExit();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from SHOOT");
            m_ContextFSM.ActorControllerTyped.ExitFromShoot();
        }

        /// <summary>
        /// Transite to the FINISH_SHOOT state
        /// </summary>
        /// <returns>FINISH_SHOOT state's identifier</returns>
        protected override int OnRequestTransition()
        {
            // Always proceeds to FinishShoot rather than straight to Idle.
            return (int)AvatarDirector.EStatesId.FinishShoot;
        }

        /// <summary>
        /// Check whether a transition is allowed from this state
        /// </summary>
        /// <param name="state">the state's name we want to go on</param>
        /// <returns>True if transition is allowed else False</returns>
        public override bool CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            // A contact can interrupt the shot, bypassing the base check.
            if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
                return true;
            // Every target other than FallOnContact and FinishShoot is refused, so the shot cannot
            // be cut short by Idle, Move or another action.
            if (state.StateIdentifier != (int)AvatarDirector.EStatesId.FinishShoot)
                return false;

            return base.CanExitStateTo(state);
        }
    }
}
