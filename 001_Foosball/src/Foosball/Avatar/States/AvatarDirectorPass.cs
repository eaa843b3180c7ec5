using UnityEngine;

using Sports.Actor;

/// <summary>
/// Avatar Director State : pass state
/// </summary>
namespace Foosball.Avatar.States
{
    /// <summary>
    /// Pass state, entered from PreparePass. One pass is counted per entry.
    /// </summary>
    internal class AvatarDirectorPass : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AvatarDirectorPass() : base((int) AvatarDirector.EStatesId.Pass)
        {
            
        }

        /// <summary>
        /// Initialize State
        /// </summary>
        protected override void StateEnter()
        {
            base.StateEnter();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in PASS");
            m_ContextFSM.ActorControllerTyped.EnterInPass();
            m_ContextFSM.ActorControllerTyped.Stats.Pass();
        }

        /// <summary>
        /// Leaves the state
        /// </summary>
        protected override void StateExit()
        {
            base.StateExit();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from PASS");
            m_ContextFSM.ActorControllerTyped.ExitFromPass();
        }

        protected override int OnRequestTransition()
        {
            // Always proceeds to FinishPass rather than straight to Idle.
            return (int)AvatarDirector.EStatesId.FinishPass;
        }

        /// <summary>
        /// Check whether a transition is allowed from this state
        /// </summary>
        /// <param name="state">the state's name we want to go on</param>
        /// <returns>True if transition is allowed else False</returns>
        public override bool CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            // A contact can interrupt the pass at any time, bypassing the base check.
            if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
                return true;
            // Every target other than FallOnContact and FinishPass is refused, so a pass cannot be
            // cut short by Idle, Move or a new action.
            if (state.StateIdentifier != (int)AvatarDirector.EStatesId.FinishPass)
                return false;

            return base.CanExitStateTo(state);
        }
    }
}
