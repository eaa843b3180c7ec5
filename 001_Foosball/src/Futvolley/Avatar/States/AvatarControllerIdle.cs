/*
 * Idle avatar state with no behaviour beyond the base state; it only stores an IdleDirection,
 * which defaults to forward and which this class never reads.
 */
namespace Futvolley.Avatar.States
{
    using UnityEngine;

    public class AvatarControllerIdle : Sports.Actor.AActorControllerBase<AvatarController, Avatar>.ActorControllerState
    {
        private Vector3 m_IdleDirection = Vector3.forward;
        public Vector3 IdleDirection
        {
            get { return m_IdleDirection; }
            set { m_IdleDirection = value; }
        }

        public AvatarControllerIdle() : base((int)AvatarController.EStatesId.Idle)
        { }
        
        protected override void StateEnter()
        {
            base.StateEnter();
        }
    
    }
}
