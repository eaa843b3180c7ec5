/*
 * Director state for a stunned avatar. Entering calls the controller's EnterInStun; otherwise the
 * state only logs. It lets the director leave only for Vanish, and reports that it should exit
 * when the base check says so or when Vanish is queued next.
 */
using UnityEngine;
using JalbeVio;
using Sports.Actor;

namespace Metegol.Avatar.States
{
	internal class AvatarDirectorStun : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
	{
		private bool				m_CanExitToIdle;



		public bool CanExitToIdle
		{ get { return m_CanExitToIdle; } set { m_CanExitToIdle = value; } }



		public AvatarDirectorStun() : base((int)AvatarDirector.EStatesId.Stun) { }



		protected override void				StateEnter() 
		{
			base.StateEnter();

			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in STUN");
			m_ContextFSM.ActorControllerTyped.EnterInStun();
		}
		
		protected override void				StateUpdate()
		{
			base.StateUpdate();
		}
		
		protected override void				StateExit()
		{
			base.StateExit();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from STUN");
		}
		
		protected override bool				ShouldExitState()
		{
			return base.ShouldExitState()
				|| m_ContextFSM.ActorControllerTyped.IsNextState(AvatarDirector.EStatesId.Vanish);
		}
		
		public override bool				CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state) 
		{
			// Every other target, Idle and FallOnContact included, is refused, so a stun ends only
			// by vanishing.
			if(state.StateIdentifier == (int)AvatarDirector.EStatesId.Vanish) 
			{
				return true;	
			}
			return false;
		}
	}
}
