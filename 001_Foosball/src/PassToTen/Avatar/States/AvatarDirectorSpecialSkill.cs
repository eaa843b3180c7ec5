/*
 * Defines the special-skill state of the avatar director's state machine, where entering, updating
 * and exiting each forward to the matching controller call, and every update passes the stored
 * Direction. The state asks to leave when the base says so or when PrepareShoot or PreparePass is
 * queued. When it ends on its own it requests FinishSpecialSkill, yet it accepts only
 * FallOnContact outright and FinishSpecialSkill through the base check.
 */
using JalbeVio;

namespace PassToTen.Avatar.States {


	/* ***************************************************** */
	/* Behaviour : SpecialSkill State                      */
	/* ***************************************************** */
	internal class AvatarDirectorSpecialSkill : Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState 
	{
		/// <summary>
		/// Set from outside through Direction. It stays at zero until then and keeps its last value
		/// across entries, because StateEnter does not reset it.
		/// </summary>
		private UnityEngine.Vector3 m_Direction = UnityEngine.Vector3.zero;


		/* ************************************************* */
		/* Constructor / destructor                          */
		/* ************************************************* */

		public AvatarDirectorSpecialSkill() : base((int)AvatarDirector.EStatesId.SpecialSkill)
		{
		}


		/* ************************************************* */
		/* typed methods                                     */
		/* ************************************************* */

		protected override void StateEnter() 
		{
			base.StateEnter();
			Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in SPECIAL_SKILL");
			m_ContextFSM.ActorControllerTyped.EnterInSpecialSkill();
		}
	
		protected override void StateExit()
		{
			base.StateExit();
			Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from SPECIAL_SKILL");
			m_ContextFSM.ActorControllerTyped.ExitFromSpecialSkill();
		}

		protected override void StateUpdate()
		{
			base.StateUpdate();
			// Direction is read on every update, so a change made while the state is active takes
			// effect on the next update.
			m_ContextFSM.ActorControllerTyped.UpdateSpecialSkill(Direction);
		}

		protected override bool ShouldExitState()
		{
			// Besides the base condition, a queued PrepareShoot or PreparePass also makes the
			// state want to leave.
			return base.ShouldExitState()
				|| m_ContextFSM.ActorControllerTyped.IsNextState(AvatarDirector.EStatesId.PrepareShoot)
				|| m_ContextFSM.ActorControllerTyped.IsNextState(AvatarDirector.EStatesId.PreparePass);
		}

		/// <summary>
		/// When the skill ends by itself it always asks for FinishSpecialSkill.
		/// </summary>
		protected override int OnRequestTransition()
		{
			return (int)AvatarDirector.EStatesId.FinishSpecialSkill;
		}

		/// <summary>
		/// Only FallOnContact leaves unconditionally; FinishSpecialSkill still needs the base check, and every other
		/// target, PrepareShoot and PreparePass included, is refused here.
		/// </summary>
		public override bool CanExitStateTo(Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
		{
			// Exit state : FallOnContact.
			if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
			{
				return true;
			}

			if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FinishSpecialSkill)
			{
				return base.CanExitStateTo(state);
			}

			return (false);
		}

	
		/* ************************************************* */
		/* properties                                        */
		/* ************************************************* */

		public UnityEngine.Vector3 Direction
		{
			get
			{
				return (m_Direction);
			}
			set
			{
				m_Direction = value;
			}
		}
	}
}
