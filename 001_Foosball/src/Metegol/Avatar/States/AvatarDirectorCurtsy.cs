/*
 * Director state for the curtsy. On entry it asks the controller to start the curtsy, and it logs
 * both entry and exit. It asks to end when the base says so or when Vanish is the controller's
 * next state, while CanExitStateTo accepts Idle as the only target.
 */
using UnityEngine;

using Sports.Actor;
using MelvoNia.Constants;
using static MelvoNia.Constants.Game;
using JalbeVio;

//-----------------------------------------------------------------------------

namespace Metegol.Avatar.States
{
	//-------------------------------------------------------------------------

	internal class AvatarDirectorCurtsy : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
	{
		// Data & Attributes - - - - - - - - - - - - - - - - - - - - - - -

		private bool m_CanExitToIdle;

		// Public Methods and Accessors - - - - - - - - - - - - - - - - - -
		
		public AvatarDirectorCurtsy()
			: base( (int)AvatarDirector.EStatesId.Curtsy )
		{
			
		}

		protected override void StateEnter()
		{
			base.StateEnter();

			Logger.Log( "FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in CURTSY" );
			
			m_ContextFSM.ActorControllerTyped.EnterInCurtsy();
		}

		protected override void StateUpdate()
		{
			base.StateUpdate();
		}

		protected override void StateExit()
		{
			base.StateExit();

			Logger.Log( "FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from CURTSY" );
		}
		
		protected override bool ShouldExitState()
		{
			bool exit = base.ShouldExitState();

			// ORed with the base, so a pending Vanish asks to end the state even when the base
			// would keep it.
			exit |= m_ContextFSM.ActorControllerTyped.IsNextState( AvatarDirector.EStatesId.Vanish );

			return exit;
		}

		public override bool CanExitStateTo( AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state )
		{
			// Every target other than Idle is refused.
			if( state.StateIdentifier == (int)AvatarDirector.EStatesId.Idle )
			{
				return true;
			}

			return false;
		}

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

		// Protected and Private Methods and Accessors - - - - - - - - - - - -

		// --- Unity inspector

		// --- Animator

	} // class AvatarDirectorCurtsy

} // namespace Metegol.Avatar.States
