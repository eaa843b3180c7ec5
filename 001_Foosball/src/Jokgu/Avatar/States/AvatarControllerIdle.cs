/*
 * Idle state of the avatar controller, registered under the Idle id. It adds no per-tick behavior
 * and only holds an IdleDirection, which starts as world forward (0,0,1) until something assigns
 * it.
 */
using UnityEngine;

using JalbeVio;
using Sports.Ball;
using Jokgu.Avatar;

namespace Jokgu.Avatar.States
{
    public class AvatarControllerIdle : Sports.Actor.AActorControllerBase<AvatarController, Avatar>.ActorControllerState
    {
        private Vector3 m_IdleDirection = Vector3.forward;

        public AvatarControllerIdle() : base((int)AvatarController.EStatesId.Idle)
        {
            
        }

        protected override void StateEnter()
        {
            base.StateEnter();
        }

        public Vector3 IdleDirection
        {
            get { return m_IdleDirection; }
            set { m_IdleDirection = value; }
        }
    }
}
