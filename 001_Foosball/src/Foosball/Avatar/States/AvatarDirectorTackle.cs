using UnityEngine;

using Sports.Actor;

/// <summary>
/// Avatar Director State : tackle state
/// </summary>
namespace Foosball.Avatar.States
{
    /// <summary>
    /// Tackle state. TackleDirection must be set before entering; it is read once on entry.
    /// </summary>
    internal class AvatarDirectorTackle : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        private Vector3         m_TackleDirection = Vector3.zero;           // Tackle forward dir

        /// <summary>
        /// Constructor
        /// </summary>
        public AvatarDirectorTackle() : base((int) AvatarDirector.EStatesId.Tackle)
        {
            m_TackleDirection = Vector3.zero;
        }

        /// <summary>
        /// Initialize State
        /// </summary>
        protected override void StateEnter()
        {
            base.StateEnter();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in TACKLE");

            // Asks whether Tackle may follow itself, which falls through to the base check. When
            // it may, the controller enter call, the tackle count and the exit call are all
            // skipped, keeping them paired.
            m_OldAction = CanExitStateTo(this);
            if (!m_OldAction)
            {
                m_ContextFSM.ActorControllerTyped.EnterInTackle(m_TackleDirection);
                m_ContextFSM.ActorControllerTyped.Stats.Tackle();
            }
        }

        /// <summary>
        /// Leaves the state
        /// </summary>
        protected override void StateExit()
        {
            base.StateExit();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from TACKLE");

            if (!m_OldAction)
            {
                m_ContextFSM.ActorControllerTyped.ExitFromTackle();
            }
        }

        /// <summary>
        /// Check whether a transition is allowed from this state
        /// </summary>
        /// <param name="state">the state's name we want to go on</param>
        /// <returns>True if transition is allowed else False</returns>
        public override bool CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            bool bState = true;

            // From TACKLE it can always go to FallOnContact
            if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
                return true;
            // From IDLE or MOVE it only transit TACKLE if state is not set manually
            if ((state.StateIdentifier == (int)AvatarDirector.EStatesId.Idle) ||
                (state.StateIdentifier == (int)AvatarDirector.EStatesId.Move))
            {
                // With a next state queued, falling back to Idle or Move is refused even if the
                // base would allow it.
                bState &= (m_ContextFSM.NextState == null);
            }

            // FallOnContact has already returned above and never reaches this base check.
            bState &= base.CanExitStateTo(state);
            return bState;
        }

        //============================================
        // Accessors
        //============================================
        public Vector3 TackleDirection { get { return m_TackleDirection; } set { m_TackleDirection = value; } }
    }
}
