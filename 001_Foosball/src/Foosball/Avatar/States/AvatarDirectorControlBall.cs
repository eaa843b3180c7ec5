/*
 * Controller state for taking control of an incoming ball. The ball position, final position,
 * arrival time, pass origin and next action are set through its properties and forwarded to the
 * avatar controller on enter and on every update. CanExitStateTo blocks a move to Defend unless
 * the avatar holds the ball or another condition releases it, and it lets any transition through
 * after four seconds in the state.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;

namespace Foosball.Avatar.States
{
	internal class AvatarDirectorControlBall : Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
	{
		#region PRIVATE ATTRIBUTES
		
		private Vector3  m_BallPosition = Vector3.zero;
		private Vector3  m_BallFinalPosition = Vector3.zero;
        private float    m_ArrivalTime;
        private EAction  m_NextAction = EAction.None;
        private bool     m_ControlMissed = false;
        private bool     m_FromPass;

        /// <summary>
        /// Seconds since entry, summed from Time.deltaTime, so it follows the game's time scale.
        /// </summary>
        private float    m_StateTimer = 0.0f;

        #endregion
        
        #region CONSTRUCTOR
        public AvatarDirectorControlBall() : base((int)AvatarDirector.EStatesId.ControlBall) {}

		#endregion

        #region PROTECTED FUNCTIONS ( FSM Callback )

        protected override void StateEnter()
		{
            base.StateEnter();
            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in CONTROL BALL");
			m_ContextFSM.ActorControllerTyped.EnterInControlBall(BallPosition, BallFinalPosition, ArrivalTime, FromPass, NextAction);
            // ControlMissed is reset on both enter and exit, so a miss counts only during the
            // current stay.
            m_ControlMissed = false;
            m_StateTimer    = 0.0f;
		}
		
		protected override void StateUpdate()
		{
            base.StateUpdate();
			m_ContextFSM.ActorControllerTyped.UpdateControlBall(BallPosition, BallFinalPosition, ArrivalTime, FromPass, NextAction);
            m_StateTimer += Time.deltaTime;
        }
		
		protected override void StateExit()
		{
            base.StateExit();
            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from CONTROL BALL");
			m_ContextFSM.ActorControllerTyped.ExitFromControlBall();
            m_ControlMissed = false;
        }

        public override bool CanExitStateTo(Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            bool result = true;

            // A move to Defend needs the ball; any other target passes this check.
            result &= (state.StateIdentifier != (int)AvatarDirector.EStatesId.Defend)
                                  || m_ContextFSM.ActorControllerTyped.HasTheBall();

            // Opponents holding the ball, or this avatar being a goalkeeper, allows any target,
            // subject to the base check that follows.
            result |= m_ContextFSM.ActorControllerTyped.Team.OpponentTeam.HasTheBall();
            result |= m_ContextFSM.ActorControllerTyped.IsGoalKeeper();

            // ANDing the base result here means the ORs above can't override a base refusal; only
            // a missed control can.
            result &= base.CanExitStateTo(state);
            // For a Defend target with no ball, no opponent possession and no goalkeeper, the
            // result is false, stays false after the base check and is released only by
            // ControlMissed.
            result |= ControlMissed;


            // After more than 4 seconds in the state, any transition is allowed, whatever the
            // checks above gave.
            if(m_StateTimer > 4.0f)
            {
                JalbeVio.Logger.LogWithContext("Warning", "The goalkeeper's been unlocked", m_ContextFSM.ActorControllerTyped.GameObject);
                return true;
            }

            return result;
        }

        #endregion
        
        #region PROPERTIES
        
        public Vector3 BallPosition
		{
			get { return m_BallPosition; }
			set { m_BallPosition = value; }
		}

		public Vector3 BallFinalPosition
		{
			get { return m_BallFinalPosition; }
			set { m_BallFinalPosition = value; }
		}

		public float ArrivalTime
		{
			get { return m_ArrivalTime; }
			set { m_ArrivalTime = value; }
		}

        public EAction NextAction
        {
            get { return m_NextAction; }
            set { m_NextAction = value; }
        }

        public bool ControlMissed
        {
            get { return m_ControlMissed; }
            set { m_ControlMissed = value; }
        }

        public bool FromPass
        {
            get { return m_FromPass; }
            set { m_FromPass = value; }
        }

        #endregion
    }
}
