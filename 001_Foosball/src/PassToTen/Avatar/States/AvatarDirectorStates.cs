/*
 * Holds two director states. Tackle starts the controller's tackle with the stored direction and
 * counts it in the stats, unless the state could already exit to itself. In that case both the
 * start and the matching ExitFromTackle are skipped. Vanish calls EnterInVanish on entry, clears
 * its CanExitToIdle flag and refuses every exit.
 */
using JalbeVio;

namespace PassToTen.Avatar.States {


	/* ***************************************************** */
	/* Behaviour : Tackle State                              */
	/* ***************************************************** */
	internal class AvatarDirectorTackle : Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState 
	{
		/// <summary>
		/// Reset to zero in the constructor and read in StateEnter, so TackleDirection must be set
		/// before the state is entered for it to take effect.
		/// </summary>
		private UnityEngine.Vector3 m_TackleDirection = UnityEngine.Vector3.zero;

		/* ************************************************* */
		/* Constructor / destructor                          */
		/* ************************************************* */

		public AvatarDirectorTackle() : base((int)AvatarDirector.EStatesId.Tackle)
		{
			m_TackleDirection = UnityEngine.Vector3.zero;
		}


		/* ************************************************* */
		/* typed methods                                     */
		/* ************************************************* */

		protected override void StateEnter() 
		{
			base.StateEnter();
			Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in TACKLE");

			// Do not restart the tackle if it may already exit to itself.
			m_OldAction = CanExitStateTo(this);
			if (m_OldAction == false)
			{
				m_ContextFSM.ActorControllerTyped.EnterInTackle(m_TackleDirection);
				m_ContextFSM.ActorControllerTyped.Stats.Tackle();
			}
		}

		protected override void StateExit()
		{
			base.StateExit();
			Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from TACKLE");

			if (m_OldAction == false)
			{
				m_ContextFSM.ActorControllerTyped.ExitFromTackle();
			}
		}

		/// <summary>
		/// FallOnContact always passes. Idle and Move also require that no next state is queued, and every
		/// target, those two included, must then pass the base check.
		/// </summary>
		public override bool CanExitStateTo(Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
		{
			bool canExit = true;

			// Exit state : FallOnContact.
			if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
			{
				return (true);
			}

			// On general exit : try to verify that no player want to change.
			if (state.StateIdentifier == (int)AvatarDirector.EStatesId.Idle
				|| state.StateIdentifier == (int)AvatarDirector.EStatesId.Move)
			{
				// Uses &= so an Idle or Move exit needs both an empty next-state slot and the base
				// approval below. For example, a queued next state makes this false, and the base
				// result cannot turn it back to true.
				canExit &= (m_ContextFSM.NextState == null);
			}

			// Else default.
			canExit &= base.CanExitStateTo(state);

			return (canExit);
		}

		/// <summary>
		/// Written by callers before the transition; the value is used only when StateEnter starts
		/// a new tackle.
		/// </summary>
		public UnityEngine.Vector3 TackleDirection
		{
			get
			{
				return (m_TackleDirection);
			}

			set
			{
				m_TackleDirection = value;
			}
		}
	}


	/* ***************************************************** */
	/* Behaviour : Vanish State                              */
	/* ***************************************************** */
	internal class AvatarDirectorVanish : Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState 
	{
		/// <summary>
		/// Cleared on every entry and otherwise changed only through the CanExitToIdle property.
		/// </summary>
		private bool m_CanExitToIdle = false;

		/* ************************************************* */
		/* Constructor / destructor                          */
		/* ************************************************* */

		public AvatarDirectorVanish() : base((int)AvatarDirector.EStatesId.Vanish)
		{
		}


		/* ************************************************* */
		/* typed methods                                     */
		/* ************************************************* */

		protected override void StateEnter()
		{
			base.StateEnter();
			m_CanExitToIdle = false;
			Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in VANISH");
			m_ContextFSM.ActorControllerTyped.EnterInVanish();
		}

		protected override void StateUpdate()
		{
			base.StateUpdate();
		}

		protected override void StateExit()
		{
			base.StateExit();
			Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from VANISH");
		}

		/// <summary>
		/// Refuses every target, FallOnContact included, unlike Tackle, which always lets
		/// FallOnContact through.
		/// </summary>
		public override bool CanExitStateTo(Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
		{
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
