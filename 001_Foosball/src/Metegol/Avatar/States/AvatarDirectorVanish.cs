/*
 * Final director state. Entering clears CanExitToIdle and calls the controller's EnterInVanish.
 * CanExitStateTo refuses every target, so once vanished the avatar cannot be moved to another
 * state through this check.
 */
using UnityEngine;
using JalbeVio;
using Sports.Actor;

namespace Metegol.Avatar.States
{
	internal class AvatarDirectorVanish : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
	{
		private bool				m_CanExitToIdle;



		public bool CanExitToIdle
		{ get { return m_CanExitToIdle; } set { m_CanExitToIdle = value; } }



		public AvatarDirectorVanish() : base((int)AvatarDirector.EStatesId.Vanish) { }

		

		protected override void				StateEnter() 
		{
			base.StateEnter();
			// Cleared on each entry so that a value from a previous vanish does not carry over.
			m_CanExitToIdle = false;

			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in VANISH");
			m_ContextFSM.ActorControllerTyped.EnterInVanish();
		}

		protected override void				StateUpdate()
		{
			base.StateUpdate();
		}

		protected override void				StateExit()
		{
			base.StateExit();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from VANISH");
		}
		
		public override bool				CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state) 
		{
			return false;
		}
	}
}
