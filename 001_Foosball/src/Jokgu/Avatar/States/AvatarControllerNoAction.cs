/*
 * Fallback state named by Move once its input fades. Every update only calls the controller's
 * UpdateIdle.
 */
using UnityEngine;

using JalbeVio;

using Jokgu.Avatar;

namespace Jokgu.Avatar.States
{
    class AvatarControllerNoAction : Sports.Actor.AActorControllerBase<AvatarController, Avatar>.ActorControllerState
    {
        public AvatarControllerNoAction() : base((int)AvatarController.EStatesId.NoAction)
        {

        }

        protected override void StateEnter()
        {
            base.StateEnter();
        }
		
		protected override void StateUpdate()
		{
			base.StateUpdate();
			
			m_ContextFSM.ActorControllerTyped.UpdateIdle();
		}
    }
}
