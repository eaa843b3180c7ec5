/*
 * Preparation state: entry and exit notify the controller. On each fixed step the avatar moves
 * along MoveDirection, never backward, and then the controller's preparation update runs. The
 * state ends when the controller says so.
 */
namespace Futvolley.Avatar.States
{
	using UnityEngine;

	public class AvatarControllerPrepareAction : Sports.Actor.AActorControllerBase<AvatarController, Avatar>.ActorControllerState
	{
		public Vector3 MoveDirection
		{
			get { return m_MoveDirection; }
			set { m_MoveDirection = value; }
		}
		private Vector3 m_MoveDirection = Vector3.zero;
		
		public AvatarControllerPrepareAction() : base((int)AvatarController.EStatesId.PrepareAction)
		{
			m_MoveDirection = Vector3.zero;
		}

		protected override void StateEnter()
		{
			base.StateEnter();
			m_ContextFSM.ActorControllerTyped.EnterInPrepareAction();
		}

		protected override void StateFixedUpdate()
		{
			base.StateUpdate();

			// While the controller forbids movement the stored direction is overwritten with zero,
			// so it stays zero until a caller sets it again.
			if(!m_ContextFSM.ActorControllerTyped.CanMove)
			{
				m_MoveDirection = Vector3.zero;
			}
			
			m_ContextFSM.ActorControllerTyped.UpdateMove(m_MoveDirection, false);
			m_ContextFSM.ActorControllerTyped.UpdatePrepareAction();
		}
		
		protected override bool ShouldExitState()
		{
            return m_ContextFSM.ActorControllerTyped.ShouldExitPrepareAction();
		}
		
		protected override void StateExit()
		{
			m_ContextFSM.ActorControllerTyped.ExitPrepareAction();

			base.StateExit();
		}
	}
}
