/*
 * Closing step entered after SpecialSkill. It only logs entry and exit, makes no controller call,
 * and requests Idle as its next state. Every exit decision is left to the base state.
 */
using UnityEngine;
using JalbeVio;
using Sports.Actor;

namespace Metegol.Avatar.States
{
	internal class AvatarDirectorFinishSpecialSkill : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
	{
		public AvatarDirectorFinishSpecialSkill() : base((int)AvatarDirector.EStatesId.FinishSpecialSkill) { }

		

		protected override void				StateEnter () 
		{
			base.StateEnter();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in FINISH_SPECIAL_SKILL");
		}
		protected override void				StateExit ()
		{
			base.StateExit();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from FINISH_SPECIAL_SKILL");
		}
		
		protected override int				OnRequestTransition()
		{
			return (int)AvatarDirector.EStatesId.Idle;
		}
	}
}
