/*
 * Movement state: each frame update passes the current MoveDirection and MoveBackward flag to the
 * controller's UpdateMove, and entry and exit are logged with the state machine's name.
 */
namespace Futvolley.Avatar.States
{
    using UnityEngine;

    public class AvatarControllerMove : Sports.Actor.AActorControllerBase<AvatarController, Avatar>.ActorControllerState
    {
        public Vector3 MoveDirection
        {
            get { return m_MoveDirection; }
            set { m_MoveDirection = value; }
        }
        private Vector3 m_MoveDirection = Vector3.zero;

        public bool MoveBackward
        {
            get { return m_MoveBackward; }
            set { m_MoveBackward = value; }
        }
        private bool m_MoveBackward = false;

        public AvatarControllerMove() : base((int)AvatarController.EStatesId.Move)
        {
            m_MoveDirection = Vector3.zero;
            m_MoveBackward = false;
        }

        protected override void StateEnter()
        {
            base.StateEnter();

            JalbeVio.Logger.Log("FutvolleyAvatar", "Info: " + m_ContextFSM.Name + " enters in MOVE");
        }

        protected override void StateExit()
        {
            base.StateExit();

            JalbeVio.Logger.Log("FutvolleyAvatar", "Info: " + m_ContextFSM.Name + " exits from MOVE");
        }

        protected override void 	StateUpdate()
        {
            base.StateUpdate();

            m_ContextFSM.ActorControllerTyped.UpdateMove(m_MoveDirection, m_MoveBackward);
        }

        /// <summary>
        /// The state leaves once the direction's length drops below 0.3. For example, (0.2, 0,
        /// 0.1), about 0.22 long, ends it, so setting a small direction is how movement stops.
        /// </summary>
        protected override bool 	ShouldExitState()
        {
            return m_MoveDirection.magnitude < 0.3f;
        }

        /// <summary>
        /// Always returns 0, whatever the state's fields hold.
        /// </summary>
        protected override int 	OnRequestTransition()
        {
            return 0;
        }
    }
}
