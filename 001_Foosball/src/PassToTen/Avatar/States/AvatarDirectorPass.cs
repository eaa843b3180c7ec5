/*
 * Pass state: entry calls the controller's EnterInPass and then records a pass in the stats, and
 * exit calls ExitFromPass. When asked, it requests FinishPass. Only a fall or FinishPass may
 * follow it.
 */
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace PassToTen.Avatar.States
{
    class AvatarDirectorPass : Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
		public AvatarDirectorPass()
			: base((int)AvatarDirector.EStatesId.Pass)
        {}

        protected override void StateEnter()
        {
            base.StateEnter();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in PASS");

            // (Special Skill) Call the stats
            m_ContextFSM.ActorControllerTyped.EnterInPass();
            m_ContextFSM.ActorControllerTyped.Stats.Pass();
        }

        protected override void StateExit()
        {
            base.StateExit();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from PASS");

            m_ContextFSM.ActorControllerTyped.ExitFromPass();
        }

        protected override int OnRequestTransition()
        {
            return (int)AvatarDirector.EStatesId.FinishPass;
        }

        public override bool CanExitStateTo(Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            // A fall is accepted at once, without consulting the base rule.
            if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
            {
                return true;
            }

            // Every target other than FallOnContact and FinishPass is refused, and FinishPass
            // still needs base approval.
            if (state.StateIdentifier != (int)AvatarDirector.EStatesId.FinishPass)
            {
                return false;
            }

            return base.CanExitStateTo(state);
        }
    }
}
