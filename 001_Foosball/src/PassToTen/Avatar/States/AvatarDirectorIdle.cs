/*
 * Rest state: entry calls the controller's EnterInIdle. Each update records idle stats and
 * forwards any pending next state to the controller, and the state accepts every exit target.
 */
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace PassToTen.Avatar.States
{
    class AvatarDirectorIdle : Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        public AvatarDirectorIdle()
			: base((int) AvatarDirector.EStatesId.Idle)
        {}

        protected override void StateEnter()
        {
            base.StateEnter();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in IDLE");
			m_ContextFSM.ActorControllerTyped.EnterInIdle();
        }

        protected override void StateUpdate()
        {
            base.StateUpdate();

            // Stats
            m_ContextFSM.ActorControllerTyped.Stats.UpdateIdle();

            // Idle is where a queued request gets dispatched; Dribble holds Move and Idle back
            // while such a request is pending.
            if (m_ContextFSM.NextState != null)
            {
                m_ContextFSM.ActorControllerTyped.GoToNextState(m_ContextFSM.NextState.StateIdentifier);
            }
        }

        protected override void StateExit()
        {
            base.StateExit();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from IDLE");
        }

        /// <summary>
        /// Always true, so leaving Idle never depends on the target or the base rule.
        /// </summary>
        public override bool CanExitStateTo(Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            return true;
        }
    }
}
