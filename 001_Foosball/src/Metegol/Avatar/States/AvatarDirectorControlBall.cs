/*
 * Director state for receiving and controlling the ball. Values set through its public properties
 * (ball position, final position, arrival time, whether the ball came from a pass, and the next
 * action) are handed to the controller on entry and on every update. It times how long it has been
 * active and clears ControlMissed on both entry and exit. CanExitStateTo holds the avatar here
 * unless a ball condition allows the move, and ControlMissed or a 4-second timeout can override
 * it.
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

	internal class AvatarDirectorControlBall : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
	{
		// Data & Attributes - - - - - - - - - - - - - - - - - - - - - - -

		private Vector3 m_BallPosition = Vector3.zero;
		private Vector3 m_BallFinalPosition = Vector3.zero;
		private float m_ArrivalTime = 0.0f;
		private bool m_ControlMissed = false;

		private EAction m_NextAction = EAction.None;

		private bool m_FromPass = false;

		private float m_StateTimer = 0.0f;

		// Public Methods and Accessors - - - - - - - - - - - - - - - - - -

		public AvatarDirectorControlBall()
			: base( (int)AvatarDirector.EStatesId.ControlBall )
		{
			
		}

		protected override void StateEnter()
		{
			base.StateEnter();

			Logger.Log( "FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in CONTROL BALL" );

			m_ContextFSM.ActorControllerTyped.EnterInControlBall( BallPosition, BallFinalPosition, ArrivalTime,
				FromPass, NextAction );

			m_ControlMissed = false;
			
			// Reset on each entry, so the 4-second limit in CanExitStateTo counts from this entry.
			m_StateTimer = 0.0f;
		}

		protected override void StateUpdate()
		{
			base.StateUpdate();

			m_ContextFSM.ActorControllerTyped.UpdateControlBall( BallPosition, BallFinalPosition, ArrivalTime,
				FromPass, NextAction );

			// Accumulates frame time for the timeout check in CanExitStateTo.
			m_StateTimer += Time.deltaTime;
		}

		protected override void StateExit()
		{
			base.StateExit();

			Logger.Log( "FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from CONTROL BALL" );
			
			m_ContextFSM.ActorControllerTyped.ExitFromControlBall();
			
			m_ControlMissed = false;
		}

		public override bool CanExitStateTo( AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state )
		{
			bool value = true;

			// Always true, so each comparison below is simply a test for true.
			bool existentButNotMyTeam = true;
			// Either these conditions...
			value &= ( state.StateIdentifier != (int)AvatarDirector.EStatesId.Familiarize )
				|| m_ContextFSM.ActorControllerTyped.HasTheBall() == existentButNotMyTeam;
			// A move to Familiarize is first kept only when the avatar has the ball; the opponent
			// team holding the ball (when the avatar has a team) or the avatar being goalkeeper
			// then allows it anyway. For example, Familiarize without the ball, with no opponent
			// possession and no keeper role, gives false.
			value |= ( m_ContextFSM.ActorControllerTyped.Team != null )
				&& m_ContextFSM.ActorControllerTyped.Team.OpponentTeam.HasTheBall() == existentButNotMyTeam;
			value |= m_ContextFSM.ActorControllerTyped.IsGoalKeeper() == existentButNotMyTeam;

			// The base check is applied to the combined result; ControlMissed afterwards allows
			// any target, even one the base blocks.
			value &= base.CanExitStateTo( state );
			// ... or this condition, which takes precedence over blocked transitions.
			value |= ControlMissed;

			// After more than 4 seconds in the state every target is allowed, whatever was
			// computed above, and the warning is logged on each such call.
			if( m_StateTimer > 4.0f )
			{
				Logger.LogWithContext( "Warning", "The goalkeeper's been unlocked", m_ContextFSM.ActorControllerTyped.GameObject );
				return true;
			}

			return value;
		}

		public Vector3 BallPosition
		{
			get
			{
				return m_BallPosition;
			}
			set
			{
				m_BallPosition = value;
			}
		}
		
		public Vector3 BallFinalPosition
		{
			get
			{
				return m_BallFinalPosition;
			}
			set
			{
				m_BallFinalPosition = value;
			}
		}

		public float ArrivalTime
		{
			get
			{
				return m_ArrivalTime;
			}
			set
			{
				m_ArrivalTime = value;
			}
		}

		public EAction NextAction
		{
			get
			{
				return m_NextAction;
			}
			set
			{
				m_NextAction = value;
			}
		}

		public bool ControlMissed
		{
			get
			{
				return m_ControlMissed;
			}
			set
			{
				m_ControlMissed = value;
			}
		}

		public bool FromPass
		{
			get
			{
				return m_FromPass;
			}
			set
			{
				m_FromPass = value;
			}
		}

		// Protected and Private Methods and Accessors - - - - - - - - - - - -

		// --- Unity inspector

		// --- Animator

	} // class AvatarDirectorControlBall

} // namespace Metegol.Avatar.States
