/*
 * Avatar state for winding up an action. Entry and exit notify the controller. Each physics tick
 * applies the stored MoveDirection through UpdateMove and then advances the wind-up with
 * UpdatePrepareAction. The controller alone decides when to leave, through
 * ShouldExitPrepareAction.
 */
using UnityEngine;

using JalbeVio;

using Jokgu.Avatar;

namespace Jokgu.Avatar.States
{
    public class AvatarControllerPrepareAction : Sports.Actor.AActorControllerBase<AvatarController, Avatar>.ActorControllerState
    {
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
			
            // Avatar immobilized
            if(!m_ContextFSM.ActorControllerTyped.CanMove)
            {
                // While the controller reports it cannot move, the stored direction is discarded.
                // Movement does not resume until MoveDirection is assigned again.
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
            // Zeroing the direction here keeps a later entry from starting with old input.
            m_MoveDirection = Vector3.zero;

            base.StateExit();
        }

        public Vector3 MoveDirection
        {
            get { return m_MoveDirection; }
            set { m_MoveDirection = value; }
        }
    }
}
