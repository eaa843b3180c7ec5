/*
 * Resting state of the director. Entering calls the controller's EnterInIdle. Each update feeds
 * idle time into the stats and, if a state has been queued as NextState, asks the controller to go
 * there.
 */
using JalbeVio;
using Sports.Actor;

namespace Metegol.Avatar.States
{
	internal class AvatarDirectorIdle : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
	{
		public AvatarDirectorIdle() : base((int)AvatarDirector.EStatesId.Idle) { }



		protected override void				StateEnter () 
		{
			base.StateEnter();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in IDLE");
			m_ContextFSM.ActorControllerTyped.EnterInIdle();
		}
		protected override void				StateUpdate()
		{
			base.StateUpdate();
			m_ContextFSM.ActorControllerTyped.Stats.UpdateIdle();
			if(m_ContextFSM.NextState != null) 
			{
				m_ContextFSM.ActorControllerTyped.GoToNextState(m_ContextFSM.NextState.StateIdentifier);
			}
		}
		protected override void				StateExit ()
		{
			base.StateExit();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from IDLE");
		}
		
		public override bool				CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state) 
		{
			// Idle never blocks a change, so any queued or requested state may follow it.
			return true;
		}
	}
}
