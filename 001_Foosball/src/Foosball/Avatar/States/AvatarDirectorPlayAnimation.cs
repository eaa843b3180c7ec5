/*
 * Director state that plays one chosen animation: a caller sets AnimationState before entry,
 * entering hands it to the controller, and a requested transition names Idle as its target.
 */
using UnityEngine;

using Sports.Actor;

/// <summary>
/// Avatar Director State : Play Animation state
/// </summary>
namespace Foosball.Avatar.States
{
    internal class AvatarDirectorPlayAnimation : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        /// <summary>
        /// Starts at EAnimatorState.Count, so if AnimationState is never set before entry, Count is
        /// the value EnterInPlayAnimation receives.
        /// </summary>
        private EAnimatorState m_AnimationState = EAnimatorState.Count;

        /// <summary>
        /// Constructor
        /// </summary>
        public AvatarDirectorPlayAnimation()
            : base((int) AvatarDirector.EStatesId.PlayAnimation)
        {
        }

        /// <summary>
        /// Initialize State
        /// </summary>
        protected override void StateEnter()
        {
            base.StateEnter();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in PLAY_ANIMATION");

            // The animation is read only here, at entry, so changing AnimationState while the
            // state runs does not reach the controller through this class.
            m_ContextFSM.ActorControllerTyped.EnterInPlayAnimation(m_AnimationState);
        }

        /// <summary>
        /// Leaves the state
        /// </summary>
        protected override void StateExit()
        {
            base.StateExit();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from PLAY_ANIMATION");
        }

        /// <summary>
        /// With no CanExitStateTo override, the base class decides which transitions out of this
        /// state are allowed.
        /// </summary>
        protected override int OnRequestTransition()
        {
            return (int)AvatarDirector.EStatesId.Idle;
        }

        //============================================
        // Accessors
        //============================================
        public EAnimatorState AnimationState
        {
            get { return m_AnimationState; }
            set { m_AnimationState = value; }
        }
    }
}
