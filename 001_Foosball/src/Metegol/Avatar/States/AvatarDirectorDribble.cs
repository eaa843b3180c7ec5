/*
 * Director state for dribbling. Entering passes Direction to EnterInDribble, each update passes it
 * to UpdateDribble, and leaving calls ExitFromDribble. A flag taken on entry skips all three
 * controller calls together, so they stay paired.
 */
using UnityEngine;
using JalbeVio;
using Sports.Actor;

namespace Metegol.Avatar.States
{
	internal class AvatarDirectorDribble : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
	{
		private Vector3 m_Direction = Vector3.zero;



		public Vector3 Direction
		{ get { return m_Direction; } set { m_Direction = value; } }



		public AvatarDirectorDribble() : base((int)AvatarDirector.EStatesId.Dribble) { }



		protected override void				StateEnter () 
		{
			base.StateEnter();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in DRIBBLE");
			// With this state as the target, none of the checks in CanExitStateTo match, so the
			// flag holds the base answer. When it is true, the controller never starts a dribble.
			m_OldAction = CanExitStateTo(this);
			if (!m_OldAction)
			{
				m_ContextFSM.ActorControllerTyped.EnterInDribble(Direction);
			}
		}
		protected override void				StateExit ()
		{
			base.StateExit();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from DRIBBLE");
			//Chapuza para que no se llame el exit en las nuevas skills
			if (!m_OldAction)
			{
				m_ContextFSM.ActorControllerTyped.ExitFromDribble();
			}
		}
		protected override void				StateUpdate ()
		{
			base.StateUpdate();
			//Chapuza para que no se llame el update en las nuevas skills
			if (!m_OldAction)
			{
				m_ContextFSM.ActorControllerTyped.UpdateDribble(Direction);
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
				// Example: with Shoot already queued as NextState, a request for Idle returns
				// false, so the queued Shoot is not dropped.
				l_CanExit &= (m_ContextFSM.NextState == null);
			}
			l_CanExit &= base.CanExitStateTo(state);

			return l_CanExit;
		}
	}
}
