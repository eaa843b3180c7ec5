/*
 * Defines the stun state: entering calls EnterInStun on the controller, and exiting only logs. The
 * only way out is Vanish, which is both the sole accepted target and, once queued, a reason to
 * want to leave alongside the base condition.
 */
using JalbeVio;

namespace PassToTen.Avatar.States {


	/* ***************************************************** */
	/* Behaviour : Stun State                           */
	/* ***************************************************** */
	internal class AvatarDirectorStun : Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState 
	{
		/// <summary>
		/// Only stored and exposed through CanExitToIdle. Unlike Vanish, entry does not clear it,
		/// so a value set earlier survives re-entry.
		/// </summary>
		private bool m_CanExitToIdle = false;

		/* ************************************************* */
		/* Constructor / destructor                          */
		/* ************************************************* */

		public AvatarDirectorStun() : base((int)AvatarDirector.EStatesId.Stun)
		{
		}


		/* ************************************************* */
		/* typed methods                                     */
		/* ************************************************* */

		protected override void StateEnter()
		{
			base.StateEnter();
			Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in STUN");
			m_ContextFSM.ActorControllerTyped.EnterInStun();
		}

		protected override void StateUpdate()
		{
			base.StateUpdate();
		}

		protected override void StateExit()
		{
			base.StateExit();
			Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from STUN");
		}

		protected override bool ShouldExitState()
		{
			// A queued Vanish makes the state want to leave even when the base condition does not.
			return base.ShouldExitState()
				   || (m_ContextFSM.ActorControllerTyped.IsNextState(AvatarDirector.EStatesId.Vanish));
		}

		/// <summary>
		/// Every target other than Vanish is refused, FallOnContact included.
		/// </summary>
		public override bool CanExitStateTo(Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
		{
			// Exit state : Vanish.
			if (state.StateIdentifier == (int)AvatarDirector.EStatesId.Vanish)
			{
				return (true);
			}

			return (false);
		}


		/* ************************************************* */
		/* properties                                        */
		/* ************************************************* */

		public bool CanExitToIdle
		{
			get
			{
				return m_CanExitToIdle;
			}

			set
			{
				m_CanExitToIdle = value;
			}
		}
	}
}
