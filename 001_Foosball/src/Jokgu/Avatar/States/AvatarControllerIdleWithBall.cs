/*
 * Avatar state for standing while holding the ball. Every update passes the stored Target to the
 * controller's UpdateWithBall, so whoever assigns Target steers the held-ball behavior.
 */
using UnityEngine;

using JalbeVio;
using Sports.Ball;

using Jokgu.Avatar;

namespace Jokgu.Avatar.States
{
    public class AvatarControllerIdleWithBall : Sports.Actor.AActorControllerBase<AvatarController, Avatar>.ActorControllerState
    {
        /// <summary>
        /// This stays at (0,0,0) until Target is assigned, and the controller receives that value
        /// in the meantime.
        /// </summary>
        private Vector3 m_Target = Vector3.zero;

        public AvatarControllerIdleWithBall() : base((int)AvatarController.EStatesId.IdleWithBall)
        {
            
        }

        protected override void StateEnter()
        {
            base.StateEnter();
        }
		
		protected override void StateUpdate()
		{
			base.StateUpdate();
			
			m_ContextFSM.ActorControllerTyped.UpdateWithBall(m_Target);
		}

        public Vector3 Target
        {
            get { return m_Target; }
            set { m_Target = value; }
        }
    }
}
