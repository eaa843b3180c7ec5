using UnityEngine;

using Sports.Actor;

/// <summary>
/// Avatar Director State : dribble state
/// </summary>
namespace Foosball.Avatar.States
{
    /// <summary>
    /// Dribble state. Direction must be set before entering; it is read on entry and again on every
    /// update.
    /// </summary>
    internal class AvatarDirectorDribble : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        private Vector3 m_Direction = Vector3.zero;

        /// <summary>
        /// Constructor
        /// </summary>
        public AvatarDirectorDribble() : base((int) AvatarDirector.EStatesId.Dribble)
        {
        }

        /// <summary>
        /// Initialize State
        /// </summary>
        protected override void StateEnter()
        {
            base.StateEnter();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in DRIBBLE");

            // Asks whether Dribble may follow itself, which falls through to the base check. When
            // it may, the controller's enter, update and exit calls are all skipped, so they stay
            // paired for one entry.
            m_OldAction = CanExitStateTo(this);
            if (!m_OldAction)
            {
                m_ContextFSM.ActorControllerTyped.EnterInDribble(Direction);
            }
        }

        /// <summary>
        /// Leaves the state
        /// </summary>
        protected override void StateExit()
        {
            base.StateExit();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from DRIBBLE");

            if (!m_OldAction)
            {
                m_ContextFSM.ActorControllerTyped.ExitFromDribble();
            }
        }

        /// <summary>
        /// Updates the state
        /// </summary>
        protected override void StateUpdate()
        {
            base.StateUpdate();

            if (!m_OldAction)
            {
                m_ContextFSM.ActorControllerTyped.UpdateDribble(Direction);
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

            // From DRIBBLE it can always go to FallOnContact
            if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
                return true;
            // From IDLE or MOVE it only transit DRIBBLE if state is not set manually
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
        public Vector3 Direction { get { return m_Direction; } set { m_Direction = value; } }
    }
}
