using UnityEngine;

using Sports.Actor;

/// <summary>
/// Avatar Director State : fall on contact state with an avatar.
/// </summary>
namespace Foosball.Avatar.States
{
    /// <summary>
    /// Fall after contact with another figure. Direction is read once on entry, so it must be set
    /// first; later changes do not affect a fall already under way.
    /// </summary>
    internal class AvatarDirectorFallOnContact : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        private Vector3         m_Direction = Vector3.zero;

        /// <summary>
        /// Constructor
        /// </summary>
        public AvatarDirectorFallOnContact() : base((int) AvatarDirector.EStatesId.FallOnContact)
        {
        }

        /// <summary>
        /// Initialize State
        /// </summary>
        protected override void StateEnter()
        {
            base.StateEnter();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in FALL_ON_CONTACT");
            m_ContextFSM.ActorControllerTyped.EnterInFallOnContact(Direction);
            // One fall is counted per entry.
            m_ContextFSM.ActorControllerTyped.Stats.Fall();
        }

        /// <summary>
        /// Leaves the state
        /// </summary>
        protected override void StateExit()
        {
            base.StateExit();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from FALL_ON_CONTACT");
            m_ContextFSM.ActorControllerTyped.ExitFromFallOnContact();
        }

        protected override int OnRequestTransition()
        {
            // Recovering from a fall always leads to Idle.
            return (int)AvatarDirector.EStatesId.Idle;
        }

    /// <summary>
    /// Check whether a transition is allowed from this state
    /// </summary>
    /// <param name="state">the state's name we want to go on</param>
    /// <returns>True if transition is allowed else False</returns>
    public override bool CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            // A second contact cannot restart a fall in progress, which would replay the entry and
            // count a second fall.
            if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
                return false;

            return base.CanExitStateTo(state);
        }

        //============================================
        // Accessors
        //============================================
        public Vector3 Direction { get { return m_Direction; } set { m_Direction = value; } }
    }
}
