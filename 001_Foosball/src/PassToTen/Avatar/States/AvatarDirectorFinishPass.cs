/*
 * Holding state after a pass: it only logs entry and exit and requests Idle when it is asked for
 * its next state.
 */
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace PassToTen.Avatar.States
{
    class AvatarDirectorFinishPass : Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        public AvatarDirectorFinishPass()
			: base((int) AvatarDirector.EStatesId.FinishPass)
        {}

        protected override void StateEnter()
        {
            base.StateEnter();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in FINISH_PASS");
        }

        protected override void StateExit()
        {
            base.StateExit();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from FINISH_PASS");
        }

        /// <summary>
        /// This completes the chain Pass, then FinishPass, then Idle.
        /// </summary>
        protected override int OnRequestTransition()
        {
            return (int) AvatarDirector.EStatesId.Idle;
        }
    }
}
