using UnityEngine;

using Sports.Actor;

/// <summary>
/// Avatar Director State : Vanish state
/// </summary>
namespace Foosball.Avatar.States
{
    /// <summary>
    /// Vanish state. CanExitStateTo refuses every target, so among the states shown it is final
    /// once entered; Curtsy and Stun both lead only here.
    /// </summary>
    internal class AvatarDirectorVanish : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        private bool            m_CanExitToIdle;

        /// <summary>
        /// Constructor
        /// </summary>
        public AvatarDirectorVanish() : base((int)AvatarDirector.EStatesId.Vanish)
        {
        }

        /// <summary>
        /// Initialize State
        /// </summary>
        protected override void StateEnter()
        {
            base.StateEnter();

            // Cleared on every entry, so a value set before entering never carries in; only a
            // value set while vanishing remains.
            m_CanExitToIdle = false;

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in VANISH");

            m_ContextFSM.ActorControllerTyped.EnterInVanish();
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

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from VANISH");
        }

        /// <summary>
        /// Check whether a transition is allowed from this state
        /// </summary>
        /// <param name="state">the state's name we want to go on</param>
        /// <returns>True if transition is allowed else False</returns>
        public override bool CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            // No target passes, including FallOnContact and Idle.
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
