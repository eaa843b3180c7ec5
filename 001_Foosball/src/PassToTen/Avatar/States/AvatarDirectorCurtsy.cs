/*
 * Celebration state: entry calls the controller's EnterInCurtsy and exit only logs. Besides the
 * base exit rule, the state also asks to leave as soon as the controller's next state is Vanish.
 */
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace PassToTen.Avatar.States
{
    /// <summary>
    /// Celebration state. Once it is entered, only Vanish, or Idle once CanExitToIdle is set, can
    /// follow.
    /// </summary>
    class AvatarDirectorCurtsy : Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        /// <summary>
        /// Only changed through the setter and never cleared on enter or exit here, so once set it
        /// stays set for later visits to this state object.
        /// </summary>
        private bool m_CanExitToIdle = false;

		public AvatarDirectorCurtsy()
			: base((int) AvatarDirector.EStatesId.Curtsy)
        {}

        protected override void StateEnter()
        {
            base.StateEnter();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in CURTSY");
			m_ContextFSM.ActorControllerTyped.EnterInCurtsy();
        }

        protected override void StateUpdate()
        {
            // Adds nothing beyond the base update.
            base.StateUpdate();
        }

        protected override void StateExit()
        {
            base.StateExit();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from CURTSY");
        }

        protected override bool ShouldExitState()
        {
            // ORed with the base answer, so a pending Vanish makes the state leave even when the
            // base would keep it.
            return base.ShouldExitState() || (m_ContextFSM.ActorControllerTyped.IsNextState(AvatarDirector.EStatesId.Vanish));
        }

        /// <summary>
        /// Vanish, and Idle once CanExitToIdle is set; every other target is refused.
        /// </summary>
        public override bool CanExitStateTo(Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            if (state.StateIdentifier == (int)AvatarDirector.EStatesId.Vanish)
            {
                return true;
            }

            if (m_CanExitToIdle && state.StateIdentifier == (int)AvatarDirector.EStatesId.Idle)
            {
                return true;
            }

            return false;
        }

        public bool CanExitToIdle
        {
            set { m_CanExitToIdle = value; }
            get { return (m_CanExitToIdle); }
        }
	}
}
