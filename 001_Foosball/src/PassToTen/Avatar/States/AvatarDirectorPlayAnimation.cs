/*
 * Plays one animation: the AnimationState set beforehand is passed to the controller on entry, and
 * Idle is requested when the state is asked for a transition.
 */
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace PassToTen.Avatar.States
{
    class AvatarDirectorPlayAnimation : Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        /// <summary>
        /// Starts at EAnimatorState.Count and is not reset on exit, so an entry without a fresh
        /// value replays the last one set.
        /// </summary>
        private EAnimatorState m_AnimationState = EAnimatorState.Count;

		public AvatarDirectorPlayAnimation()
			: base((int) AvatarDirector.EStatesId.PlayAnimation)
        {}

        protected override void StateEnter()
        {
            base.StateEnter();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in PLAY_ANIMATION");
			m_ContextFSM.ActorControllerTyped.EnterInPlayAnimation(m_AnimationState);
        }

        protected override void StateExit()
        {
            base.StateExit();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from PLAY_ANIMATION");
        }

        protected override int OnRequestTransition()
        {
            return (int)AvatarDirector.EStatesId.Idle;
        }

        public EAnimatorState AnimationState
        {
            set { m_AnimationState = value; }
            get { return (m_AnimationState); }
        }
	}
}
