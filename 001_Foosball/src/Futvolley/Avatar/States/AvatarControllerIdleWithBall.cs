/*
 * Avatar state for standing with the ball: every frame update hands the stored Target to the
 * controller's UpdateWithBall, so a Target changed while the state runs is used on the next
 * update.
 */
namespace Futvolley.Avatar.States
{
    using UnityEngine;

    public class AvatarControllerIdleWithBall  :	Sports.Actor.AActorControllerBase<AvatarController, Avatar>.ActorControllerState
    {
        public Vector3 Target
        {
            get { return m_Target; }
            set { m_Target = value; }
        }
        private Vector3 m_Target = Vector3.zero;

        public AvatarControllerIdleWithBall() : base((int)AvatarController.EStatesId.IdleWithBall)
        { }
        
        protected override void StateEnter()
        {
            base.StateEnter();
        }

        protected override void StateUpdate()
        {
            base.StateUpdate();
			
			m_ContextFSM.ActorControllerTyped.UpdateWithBall(m_Target);
        }
    }
}
