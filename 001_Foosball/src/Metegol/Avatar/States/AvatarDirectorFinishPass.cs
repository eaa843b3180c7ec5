/*
 * Closing step after a pass. It only logs entering and leaving and makes no controller call. When
 * asked for a transition it returns Idle, and its exit rules are left to the base state.
 */
using UnityEngine;
using JalbeVio;
using Sports.Actor;

namespace Metegol.Avatar.States
{
	internal class AvatarDirectorFinishPass : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
	{
		public AvatarDirectorFinishPass() : base((int)AvatarDirector.EStatesId.FinishPass) { }

		

		protected override void				StateEnter () 
		{
			base.StateEnter();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in FINISH_PASS");
		}
		protected override void				StateExit ()
		{
			base.StateExit();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from FINISH_PASS");
		}
		
		protected override int				OnRequestTransition()
		{
			return (int)AvatarDirector.EStatesId.Idle;
		}
	}
}
