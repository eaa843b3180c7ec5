/*
 * Movement state: each update passes MoveDirection and MoveType to the controller, records move
 * stats and then forwards any pending next state. The state asks to leave once the direction
 * becomes zero, requests Idle at that point, and accepts every exit target.
 */
using static MelvoNia.Constants.Game;
using UnityEngine;
using JalbeVio;

namespace PassToTen.Avatar.States
{
    class AvatarDirectorMove : Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        /// <summary>
        /// Not reset on exit, so a later visit starts with the last direction set until a caller
        /// replaces it.
        /// </summary>
        private Vector3 m_MoveDirection = Vector3.zero;
        private EMoveType m_MoveType = EMoveType.Normal;

		public AvatarDirectorMove()
			: base((int) AvatarDirector.EStatesId.Move)
        {
            m_MoveDirection = Vector3.zero;
            m_MoveType = EMoveType.Normal;

            m_UpdateWithoutCheck = true;
        }

        protected override void StateEnter()
        {
            base.StateEnter();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in MOVE");
        }

        protected override void StateExit()
        {
            base.StateExit();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from MOVE");
        }

        protected override void StateUpdate()
        {
            base.StateUpdate();

            // Update Move
            m_ContextFSM.ActorControllerTyped.UpdateMove(MoveDirection, MoveType);

            // Stats
            m_ContextFSM.ActorControllerTyped.Stats.UpdateMove();

            // Update Input after finished the moving (Auto Pass when receives the ball to move)
		    if (m_ContextFSM.NextState != null)
		    {
			    // Runs after the movement update, so a queued action such as an automatic pass
			    // goes out in the same update.
			    m_ContextFSM.ActorControllerTyped.GoToNextState(m_ContextFSM.NextState.StateIdentifier);
		    }
        }

        protected override bool ShouldExitState()
        {
            // Unity's Vector3 equality allows a tiny tolerance, so a direction of almost zero also
            // counts. Example: (0,0,0) ends the move, and OnRequestTransition then asks for Idle.
            return (MoveDirection == Vector3.zero);
        }

        protected override int OnRequestTransition()
        {
            return (int) AvatarDirector.EStatesId.Idle;
        }

        public override bool CanExitStateTo(Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            return true;
        }

        public Vector3 MoveDirection
        {
            set { m_MoveDirection = value; }
            get { return (m_MoveDirection); }
        }

        public EMoveType MoveType
        {
            set { m_MoveType = value; }
            get { return (m_MoveType); }
        }
    }
}
