/*
 * Internal state in which the avatar takes no action: each frame update only calls the
 * controller's UpdateIdle.
 */
namespace Futvolley.Avatar.States
{
	internal class AvatarControllerNoAction : Sports.Actor.AActorControllerBase<AvatarController, Avatar>.ActorControllerState
	{
		public AvatarControllerNoAction() : base((int)AvatarController.EStatesId.NoAction)
		{ }
		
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
