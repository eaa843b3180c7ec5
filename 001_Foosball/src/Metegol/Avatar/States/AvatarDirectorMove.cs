/*
 * Director state for running around. Each update passes MoveDirection and MoveType to the
 * controller's UpdateMove, adds to the move stats, and jumps to any queued NextState. The state
 * ends on its own once the direction is zero and then asks for Idle; it never blocks a transition.
 */
using UnityEngine;
using JalbeVio;
using Sports.Actor;
using MelvoNia.Constants;

namespace Metegol.Avatar.States
{
	using Game = MelvoNia.Constants.Game;
	internal class AvatarDirectorMove : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
	{
		private Game.EMoveType				m_MoveType;
		private Vector3						m_MoveDirection = Vector3.zero;

		
		
		public Vector3						MoveDirection
		{ get { return m_MoveDirection; } set { m_MoveDirection = value; } }
		public Game.EMoveType				MoveType
		{ get { return m_MoveType; } set { m_MoveType = value; } }
		
		
		
		public AvatarDirectorMove() : base((int)AvatarDirector.EStatesId.Move)
		{
			m_MoveDirection = Vector3.zero;
			// A fresh state stands still with the normal move type until the caller sets both
			// properties.
			m_MoveType = Game.EMoveType.Normal;

			m_UpdateWithoutCheck = true; 
		}



		protected override void				StateEnter () 
		{
			base.StateEnter();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in MOVE");
		}
		protected override void				StateExit ()
		{
			base.StateExit();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from MOVE");
		}
		protected override void				StateUpdate ()
		{
			base.StateUpdate();
			m_ContextFSM.ActorControllerTyped.UpdateMove(MoveDirection, MoveType);
			m_ContextFSM.ActorControllerTyped.Stats.UpdateMove();
			if(m_ContextFSM.NextState != null) 
			{
				m_ContextFSM.ActorControllerTyped.GoToNextState(m_ContextFSM.NextState.StateIdentifier);
			}
		}		
		protected override bool				ShouldExitState()
		{
			// Unity's Vector3 equality tolerates tiny differences. A direction of (0,0,0), or one
			// within about 1e-5 of it, ends the move, while (1,0,0) keeps it running.
			return MoveDirection == Vector3.zero;
		}
		protected override int				OnRequestTransition()
		{
			return (int)AvatarDirector.EStatesId.Idle;
		}
		
		
		
		public override bool				CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state) 
		{
			return true;
		}
	}
}
