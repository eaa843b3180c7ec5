using UnityEngine;

using static MelvoNia.Constants.Game;
using Sports.Actor;

/// <summary>
/// Avatar Director State : moving state
/// </summary>
namespace Foosball.Avatar.States
{
    /// <summary>
    /// Move state. MoveDirection is applied every update; a zero direction ends the state and
    /// returns to Idle. Unity's Vector3 equality is approximate, so a near-zero direction also ends
    /// it, and the base exit condition is not consulted.
    /// </summary>
    internal class AvatarDirectorMove : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        private EMoveType               m_MoveType;
        private Vector3                 m_MoveDirection = Vector3.zero;

        /// <summary>
        /// Constructor
        /// </summary>
        public AvatarDirectorMove() : base((int) AvatarDirector.EStatesId.Move)
        {
            // Init State
            m_MoveDirection     = Vector3.zero;
            // Defaults to Normal and is never reset on exit, so a type set earlier carries into
            // the next move.
            m_MoveType          = EMoveType.Normal;
            // Base-class flag, set once per instance rather than on each entry.
            m_UpdateWithoutCheck = true;
        }

        /// <summary>
        /// Initialize State
        /// </summary>
        protected override void StateEnter()
        {
            base.StateEnter();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in MOVE");
        }

        /// <summary>
        /// Leaves the state
        /// </summary>
        protected override void StateExit()
        {
            base.StateExit();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from MOVE");
        }

        /// <summary>
        /// Updates the state
        /// </summary>
        protected override void StateUpdate()
        {
            base.StateUpdate();

            // Choose move type
            m_ContextFSM.ActorControllerTyped.UpdateMove(MoveDirection, m_MoveType);
            // Movement is applied and counted before the queued-state check, so the frame that
            // leaves Move still moves.
            m_ContextFSM.ActorControllerTyped.Stats.UpdateMove();

            // Have a new state to go on?
            if (m_ContextFSM.NextState != null)
            {
                m_ContextFSM.ActorControllerTyped.GoToNextState(m_ContextFSM.NextState.StateIdentifier);
            }
        }

        /// <summary>
        /// Will the state leave
        /// </summary>
        /// <returns></returns>
        protected override bool ShouldExitState()
        {
            // Nothing to do if not moving
            return MoveDirection == Vector3.zero;
        }
     
        /// <summary>
        /// When leaving the move state we go back to the idle state
        /// </summary>
        protected override int OnRequestTransition()
        {
            // Go back to idle state
            return (int)AvatarDirector.EStatesId.Idle;
        }

        /// <summary>
        /// Check whether a transition is allowed from this state
        /// </summary>
        /// <param name="state">the state's name we want to go on</param>
        /// <returns>True if transition is allowed else False</returns>
        public override bool CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            // From MOVE you can reach any states
            return true;
        }

        //============================================
        // Accessors
        //============================================
        public Vector3 MoveDirection { get { return m_MoveDirection; } set { m_MoveDirection = value; } }
        public EMoveType MoveType { get { return m_MoveType; } set { m_MoveType = value; } }
    }
}
