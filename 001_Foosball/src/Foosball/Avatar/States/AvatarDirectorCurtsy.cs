using UnityEngine;

using Sports.Actor;

/// <summary>
/// Avatar Director State : Performs a Curtsy
/// </summary>
namespace Foosball.Avatar.States
{
    /// <summary>
    /// Curtsy state. Once entered, the only ways out are Vanish and, once CanExitToIdle is set,
    /// Idle; every other request is refused without consulting the base class.
    /// </summary>
    internal class AvatarDirectorCurtsy : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        private bool            m_CanExitToIdle;

        /// <summary>
        /// Constructor
        /// </summary>
        public AvatarDirectorCurtsy() : base((int) AvatarDirector.EStatesId.Curtsy)
        {
        }

        /// <summary>
        /// Initialize State
        /// </summary>
        protected override void StateEnter()
        {
            base.StateEnter();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in CURTSY");
            m_ContextFSM.ActorControllerTyped.EnterInCurtsy();
        }

        /// <summary>
        /// Updates the state
        /// </summary>
        protected override void StateUpdate()
        {
            base.StateUpdate();
        }

        /// <summary>
        /// Leaves the state (Parent Class is also favoured)
        /// </summary>
        protected override void StateExit()
        {
            base.StateExit();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from CURTSY");
        }

        /// <summary>
        /// Will the state leave
        /// </summary>
        /// <returns></returns>
        protected override bool ShouldExitState()
        {
            // Besides the base exit condition, a queued Vanish also ends the curtsy, so the bow
            // can be cut short when the figure is to disappear.
            return base.ShouldExitState() || m_ContextFSM.ActorControllerTyped.IsNextState(AvatarDirector.EStatesId.Vanish);
        }

        /// <summary>
        /// Check whether a transition is allowed from this state
        /// </summary>
        /// <param name="state">the state's name we want to go on</param>
        /// <returns>True if transition is allowed else False</returns>
        public override bool CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            // From CURTSY it can go to Vanish
            if (state.StateIdentifier == (int)AvatarDirector.EStatesId.Vanish)
                return true;

            // or to Idle, once CanExitToIdle allows it
            if (m_CanExitToIdle && state.StateIdentifier == (int)AvatarDirector.EStatesId.Idle)
                return true;

            // Every other target is refused, so a curtsy never returns to play by itself.
            return false;
        }

        //============================================
        // Accessors
        //============================================
        public bool CanExitToIdle
        {
            get { return m_CanExitToIdle; }
            set { m_CanExitToIdle = value; }
        }
    }
}
