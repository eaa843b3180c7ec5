/*
 * Director state that plays one animator state chosen by the caller. Entering hands AnimationState
 * to the controller's EnterInPlayAnimation. Leaving makes no controller call, and the requested
 * transition is Idle.
 */
using UnityEngine;
using JalbeVio;
using Sports.Actor;

namespace Metegol.Avatar.States
{
	internal class AvatarDirectorPlayAnimation : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
	{
		/// <summary>
		/// Starts at Count, so unless AnimationState is set before entering, Count is what the
		/// controller receives.
		/// </summary>
		private EAnimatorState				m_AnimationState = EAnimatorState.Count;



		public EAnimatorState				AnimationState
		{ get { return m_AnimationState; } set { m_AnimationState = value; } }



		public AvatarDirectorPlayAnimation() : base((int)AvatarDirector.EStatesId.PlayAnimation) { }



		protected override void				StateEnter () 
		{
			base.StateEnter();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in PLAY_ANIMATION");
			m_ContextFSM.ActorControllerTyped.EnterInPlayAnimation(m_AnimationState);
		}
		protected override void				StateExit ()
		{
			base.StateExit();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from PLAY_ANIMATION");
		}
		
		protected override int				OnRequestTransition()
		{
			return (int)AvatarDirector.EStatesId.Idle;
		}
	}
}
