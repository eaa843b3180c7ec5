/*
 * Director state for being knocked down. Entering passes Direction to the controller's fall
 * handling and counts a fall in the avatar's stats. Leaving calls ExitFromFallOnContact, and the
 * requested transition sends the avatar back to Idle.
 */
using UnityEngine;
using JalbeVio;
using Sports.Actor;

namespace Metegol.Avatar.States
{
	internal class AvatarDirectorFallOnContact : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
	{
		private Vector3 m_Direction = Vector3.zero;



		public Vector3 Direction
		{ get { return m_Direction; } set { m_Direction = value; } }

		

		public AvatarDirectorFallOnContact() : base((int)AvatarDirector.EStatesId.FallOnContact) { }



		protected override void				StateEnter () 
		{
			base.StateEnter();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in FALL_ON_CONTACT");
			m_ContextFSM.ActorControllerTyped.EnterInFallOnContact(Direction);
			m_ContextFSM.ActorControllerTyped.Stats.Fall();
		}
		protected override void				StateExit ()
		{
			base.StateExit();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from FALL_ON_CONTACT");
			m_ContextFSM.ActorControllerTyped.ExitFromFallOnContact();
		}

		protected override int				OnRequestTransition()
		{
			return (int)AvatarDirector.EStatesId.Idle;
		}
		
		
		
		public override bool				CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state) 
		{
			// Refusing FallOnContact while already falling keeps a second hit from restarting the
			// fall and counting it twice in the stats.
			if(state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact) 
			{
				return false;
			}	
			return base.CanExitStateTo(state);
		}
	}
}
