/*
 * Holding state after a special skill: it only logs entry and exit and requests Idle when it is
 * asked for its next state.
 */
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace PassToTen.Avatar.States
{
    class AvatarDirectorFinishSpecialSkill : Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        public AvatarDirectorFinishSpecialSkill()
			: base((int) AvatarDirector.EStatesId.FinishSpecialSkill)
        {}

        protected override void StateEnter()
        {
            base.StateEnter();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in FINISH_SPECIAL_SKILL");
        }

        protected override void StateExit()
        {
            base.StateExit();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from FINISH_SPECIAL_SKILL");
        }

        /// <summary>
        /// This state makes no controller calls, so the step to Idle is its only effect.
        /// </summary>
        protected override int OnRequestTransition()
        {
            return (int) AvatarDirector.EStatesId.Idle;
        }
    }
}
