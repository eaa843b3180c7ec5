/*
 * Closing step after a shot. It does no controller work besides logging entry and exit. Its
 * requested transition is Idle, and every exit decision is left to the base state.
 */
using UnityEngine;
using JalbeVio;
using Sports.Actor;

namespace Metegol.Avatar.States
{
	internal class AvatarDirectorFinishShoot : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
	{
		public AvatarDirectorFinishShoot() : base((int)AvatarDirector.EStatesId.FinishShoot) { }

		

		protected override void				StateEnter () 
		{
			base.StateEnter();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in FINISH_SHOOT");
		}
		protected override void				StateExit ()
		{
			base.StateExit();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from FINISH_SHOOT");
		}
		
		protected override int				OnRequestTransition()
		{
			return (int)AvatarDirector.EStatesId.Idle;
		}
	}
}
