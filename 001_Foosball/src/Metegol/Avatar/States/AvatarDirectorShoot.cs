/*
 * Director state for the shot itself. Entering starts the shot in the controller and counts it in
 * the stats. Leaving calls ExitFromShoot, and the requested transition is FinishShoot.
 */
using UnityEngine;
using JalbeVio;
using Sports.Actor;

namespace Metegol.Avatar.States
{
	internal class AvatarDirectorShoot : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
	{
		public AvatarDirectorShoot() : base((int)AvatarDirector.EStatesId.Shoot) { }

		

		protected override void				StateEnter () 
		{
			base.StateEnter();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in SHOOT");
			m_ContextFSM.ActorControllerTyped.EnterInShoot();
			m_ContextFSM.ActorControllerTyped.Stats.Shoot();
		}
		protected override void				StateExit ()
		{
			base.StateExit();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from SHOOT");
			m_ContextFSM.ActorControllerTyped.ExitFromShoot();
		}
		protected override int				OnRequestTransition()
		{
			return (int)AvatarDirector.EStatesId.FinishShoot;
		}
		
		
		
		public override bool				CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state) 
		{
			//Si nos caen siempre lo podemos dejar
			if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
			{
				return true;
			}
			// Apart from a fall, only FinishShoot may follow, and even that is subject to the base
			// rules. Every other target is refused, so the shot cannot be cut short.
			if(state.StateIdentifier == (int)AvatarDirector.EStatesId.FinishShoot)
			{
				return base.CanExitStateTo(state);
			}
			
			return false;
		}
	}
}
