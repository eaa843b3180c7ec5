/*
 * Serve state: entry notifies the controller. Each frame update checks that the avatar holds the
 * ball and the controller allows release; if so, it plays the impact sound, gives the ball its
 * service target, direction, team, avatar id and colour, then releases it. The state ends when the
 * controller reports the service over.
 */
namespace Futvolley.Avatar.States
{
    using UnityEngine;
	using JalbeVio.Physics;

    public class AvatarControllerService : Sports.Actor.AActorControllerBase<AvatarController, Avatar>.ActorControllerState
    {
        public Vector3 ServiceDirection
        {
            get { return m_ServiceDirection; }
            set { m_ServiceDirection = value; }
        }
        private Vector3 m_ServiceDirection = Vector3.zero;

        public Vector3 ServiceTarget
        {
            get { return m_ServiceTarget; }
            set { m_ServiceTarget = value; }
        }
        private Vector3 m_ServiceTarget = Vector3.zero;
		
		public AvatarControllerService() : base((int)AvatarController.EStatesId.Service){}

        protected override void StateEnter()
        {
            base.StateEnter();
            
			m_ContextFSM.ActorControllerTyped.EnterInService();
        }

        protected override void 	StateUpdate()
        {
            base.StateUpdate();

			// Both checks run on every frame update, so the serve fires on the first update where
			// both hold; ReleaseBall is called only after the ball has received its service data.
			if(m_ContextFSM.ActorControllerTyped.HasTheBall() && m_ContextFSM.ActorControllerTyped.ServiceCanReleaseBall())
			{
				m_ContextFSM.ActorControllerTyped.PlaySound("ImpactBall", true, 1, m_ContextFSM.ActorControllerTyped.Ball.transform);

				m_ContextFSM.ActorControllerTyped.Ball.Service(m_ServiceTarget,
															      m_ServiceDirection,
															      m_ContextFSM.ActorControllerTyped.Team.TeamIdentifier,
                                                                      m_ContextFSM.ActorControllerTyped.AvatarID,
                                                                      m_ContextFSM.ActorControllerTyped.GGIColor);
			
				m_ContextFSM.ActorControllerTyped.ReleaseBall();
			}
        }

        protected override bool 	ShouldExitState()
        {
            return m_ContextFSM.ActorControllerTyped.IsServiceOver();
        }

        protected override void 	StateExit()
        {
            base.StateExit();
        }
    }
}
