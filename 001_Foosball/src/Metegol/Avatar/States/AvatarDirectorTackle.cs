/*
 * Director state for a tackle. Entering passes TackleDirection to the controller and counts a
 * tackle in the stats, and leaving calls ExitFromTackle. A flag set on entry decides whether both
 * controller steps run, keeping them paired. Leaving for Idle or Move is held back while another
 * state is queued.
 */
using UnityEngine;
using JalbeVio;
using Sports.Actor;

namespace Metegol.Avatar.States
{
	internal class AvatarDirectorTackle : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
	{
		private Vector3 m_TackleDirection = Vector3.zero;

		
		
		public Vector3 TackleDirection
		{ get { return m_TackleDirection; } set { m_TackleDirection = value; } }



		public AvatarDirectorTackle() : base((int)AvatarDirector.EStatesId.Tackle)
		{
			m_TackleDirection = Vector3.zero; 
		}



		protected override void				StateEnter () 
		{
			base.StateEnter();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in TACKLE");
			// With this state as the target, none of the checks below match, so the flag takes the
			// base answer. When it is true, neither the controller tackle nor the stat is
			// recorded.
			m_OldAction = CanExitStateTo(this);
			if (!m_OldAction)
			{
				m_ContextFSM.ActorControllerTyped.EnterInTackle(m_TackleDirection);
				m_ContextFSM.ActorControllerTyped.Stats.Tackle();
			}
		}
		protected override void				StateExit ()
		{
			base.StateExit();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from TACKLE");
			if (!m_OldAction)
			{
				m_ContextFSM.ActorControllerTyped.ExitFromTackle();
			}
		}

		public override bool				CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
		{
			bool l_CanExit = true;
			//Si nos caen siempre lo podemos dejar
			if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
			{
				return true;
			}
			if (state.StateIdentifier == (int)AvatarDirector.EStatesId.Idle || state.StateIdentifier == (int)AvatarDirector.EStatesId.Move)
			{
				l_CanExit &= (m_ContextFSM.NextState == null);
			}
			l_CanExit &= base.CanExitStateTo(state);
			
			return l_CanExit;
		}
	}
}
