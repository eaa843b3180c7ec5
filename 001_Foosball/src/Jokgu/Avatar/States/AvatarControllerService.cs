/*
 * Avatar serve state. On entry, the controller prepares the serve. Each update checks whether the
 * avatar holds the ball and is allowed to release it. When both are true, it plays the impact
 * sound and launches the ball with the stored ServiceTarget and ServiceDirection plus the team id,
 * avatar id and color. It then releases the ball from the avatar. The controller decides when the
 * serve is over.
 */
using UnityEngine;

using JalbeVio;
using Sports.Ball;

using Jokgu.Avatar;

namespace Jokgu.Avatar.States
{
    public class AvatarControllerService : Sports.Actor.AActorControllerBase<AvatarController, Avatar>.ActorControllerState
    {
        private Vector3 m_ServiceDirection = Vector3.zero;
        private Vector3 m_ServiceTarget = Vector3.zero;
        
        public AvatarControllerService() : base((int)AvatarController.EStatesId.Service)
        {
            
        }
		
        protected override void StateEnter()
        {
            base.StateEnter();
                
			m_ContextFSM.ActorControllerTyped.EnterInService();
        }
		
		protected override void StateUpdate()
		{
			base.StateUpdate();
			
            if(m_ContextFSM.ActorControllerTyped.HasTheBall() && m_ContextFSM.ActorControllerTyped.ServiceCanReleaseBall())
            {
                m_ContextFSM.ActorControllerTyped.PlaySound("ImpactBall", true, 1f, m_ContextFSM.ActorControllerTyped.Ball.transform);
                // Target and direction should be assigned before release is allowed; if they are
                // left unset, both are (0,0,0).
                m_ContextFSM.ActorControllerTyped.Ball.Service(m_ServiceTarget, m_ServiceDirection, m_ContextFSM.ActorControllerTyped.Team.TeamIdentifier, m_ContextFSM.ActorControllerTyped.AvatarID, m_ContextFSM.ActorControllerTyped.GGIColor);				
                m_ContextFSM.ActorControllerTyped.ReleaseBall();
            }
		}

        protected override bool ShouldExitState()
        {
            return m_ContextFSM.ActorControllerTyped.IsServiceOver(); 
        }

        protected override void StateExit()
        {
            base.StateExit();
        }

        public Vector3 ServiceDirection
        {
            get { return m_ServiceDirection; }
            set { m_ServiceDirection = value; }
        }

        public Vector3 ServiceTarget
        {
            get { return m_ServiceTarget; }
            set { m_ServiceTarget = value; }
        }
    }
}
