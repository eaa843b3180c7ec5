/*
 * Avatar movement state. Other code writes MoveDirection and MoveBackward, and each update hands
 * them to the controller's UpdateMove. Once the direction is near zero, the state asks to leave
 * and names NoAction as the next state. Entry and exit are logged on the JokguAvatar channel with
 * the FSM name.
 */
using UnityEngine;
using System.Linq;

using JalbeVio;
using Sports.Ball;

using Jokgu.Avatar;

namespace Jokgu.Avatar.States
{
    public class AvatarControllerMove : Sports.Actor.AActorControllerBase<AvatarController, Avatar>.ActorControllerState
    {
        private bool m_MoveBackward;
        private Vector3 m_MoveDirection = Vector3.zero;

        public AvatarControllerMove() : base((int)AvatarController.EStatesId.Move)
        {
            m_MoveDirection = Vector3.zero;
            m_MoveBackward = false;
        }

        protected override void StateEnter()
        {
            base.StateEnter();

            Logger.Log("JokguAvatar", "Info: " + m_ContextFSM.Name + " enters in MOVE");
        }

        protected override void StateExit()
        {
            base.StateExit();
            // Clearing the direction on exit stops a later entry from reusing stale input;
            // MoveBackward keeps its last value.
            m_MoveDirection = Vector3.zero;

            Logger.Log("JokguAvatar", "Info: " + m_ContextFSM.Name + " exits from MOVE");
        }
		
		protected override void StateUpdate()
		{
			base.StateUpdate();
			
			m_ContextFSM.ActorControllerTyped.UpdateMove(m_MoveDirection, m_MoveBackward);
		}

        protected override bool ShouldExitState()
        {
            // The test is on length: (0.05,0,0.05) has a length of about 0.071, so the state
            // exits.
            return m_MoveDirection.magnitude < 0.1f;
        }

        protected override int OnRequestTransition()
        {
            return (int)AvatarController.EStatesId.NoAction;
        }

        public Vector3 MoveDirection
        {
            get { return m_MoveDirection; }
            set { m_MoveDirection = value; }
        }

        public bool MoveBackward
        {
            get { return m_MoveBackward; }
            set { m_MoveBackward = value; }
        }
    }
}
