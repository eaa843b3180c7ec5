/*
 * Director state while a special skill runs. Entering and leaving call the controller's
 * EnterInSpecialSkill and ExitFromSpecialSkill. Each update passes Direction to
 * UpdateSpecialSkill, and the requested transition is FinishSpecialSkill.
 */
using UnityEngine;
using JalbeVio;
using Sports.Actor;

namespace Metegol.Avatar.States
{
	internal class AvatarDirectorSpecialSkill : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
	{
		/// <summary>
		/// Direction is read on every update, so changing it while the skill runs steers the skill
		/// as it goes.
		/// </summary>
		private Vector3 m_Direction = Vector3.zero;
		
		
		
		public Vector3 Direction
		{ get { return m_Direction; } set { m_Direction = value; } }



		public AvatarDirectorSpecialSkill() : base((int)AvatarDirector.EStatesId.SpecialSkill) { }

		

		protected override void				StateEnter () 
		{
			base.StateEnter();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in SPECIAL_SKILL");
			m_ContextFSM.ActorControllerTyped.EnterInSpecialSkill();
		}
		protected override void				StateExit ()
		{
			base.StateExit();
			JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from SPECIAL_SKILL");
			m_ContextFSM.ActorControllerTyped.ExitFromSpecialSkill();
		}
		protected override void				StateUpdate()
		{
			base.StateUpdate();
			m_ContextFSM.ActorControllerTyped.UpdateSpecialSkill(Direction);
		}
		protected override bool				ShouldExitState()
		{
			// A queued PrepareShoot or PreparePass also ends the skill. The requested transition
			// is still FinishSpecialSkill, since CanExitStateTo refuses those two states directly.
			return base.ShouldExitState()
				|| m_ContextFSM.ActorControllerTyped.IsNextState(AvatarDirector.EStatesId.PrepareShoot)
					|| m_ContextFSM.ActorControllerTyped.IsNextState(AvatarDirector.EStatesId.PreparePass);
		}
		protected override int				OnRequestTransition()
		{
			return (int)AvatarDirector.EStatesId.FinishSpecialSkill;
		}
		
		
		
		public override bool				CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state) 
		{
			//Si nos caen siempre lo podemos dejar
			if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
			{
				return true;
			}
			// Only a fall or FinishSpecialSkill may follow, and FinishSpecialSkill is still
			// checked by the base rules.
			if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FinishSpecialSkill)
			{
				return base.CanExitStateTo(state);
			}
			
			return false;
		}
	}
}
