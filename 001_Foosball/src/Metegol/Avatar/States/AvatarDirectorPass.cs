/*
 * Director state for the pass itself. Entering starts the pass in the controller and counts it in
 * the stats. Leaving calls ExitFromPass, and the requested transition is FinishPass.
 */
using UnityEngine;
using JalbeVio;
using Sports.Actor;

namespace Metegol.Avatar.States
{
	internal class AvatarDirectorPass : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
	{
		public AvatarDirectorPass() : base((int)AvatarDirector.EStatesId.Pass) { }

		

		protected override void				StateEnter () 
		{
			base.StateEnter();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in PASS");
			m_ContextFSM.ActorControllerTyped.EnterInPass();
			m_ContextFSM.ActorControllerTyped.Stats.Pass();
		}
		protected override void				StateExit ()
		{
			base.StateExit();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from PASS");
			m_ContextFSM.ActorControllerTyped.ExitFromPass();
		}
		
		protected override int				OnRequestTransition()
		{
			return (int)AvatarDirector.EStatesId.FinishPass;
		}
		
		
		
		public override bool				CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state) 
		{
			//Si nos caen siempre lo podemos dejar
			if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
			{
				return true;
			}
			// Apart from a fall, FinishPass is the only way out, and the base rules still get the
			// final say on it. Every other target is refused, so the pass cannot be cut short.
			if(state.StateIdentifier == (int)AvatarDirector.EStatesId.FinishPass)
			{
				return base.CanExitStateTo(state);
			}
			return false;
		}
	}
}
