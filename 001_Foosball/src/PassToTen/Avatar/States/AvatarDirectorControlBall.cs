/*
 * Ball-control state of the avatar director's state machine. Whoever requests this state sets the
 * ball position, final position, arrival time, pass origin and next action through the properties
 * beforehand. The state hands these values to the controller on entry and again on every update.
 * It counts the time spent in the state, and its exit check mixes ball ownership, goalkeeper
 * status, a missed control and a four-second escape.
 */
using static MelvoNia.Constants.Game;
using UnityEngine;
using JalbeVio;

namespace PassToTen.Avatar.States
{
    class AvatarDirectorControlBall : Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        private Vector3 m_BallPosition = Vector3.zero;
        private Vector3 m_BallFinalPosition = Vector3.zero;
        private float m_ArrivalTime = 0;
        private EAction m_NextAction = EAction.None;
        /// <summary>
        /// Set from outside through ControlMissed, and cleared again on both entry and exit.
        /// </summary>
        private bool m_ControlMissed = false;
        private bool m_FromPass = false;

        /// <summary>
        /// Counts scaled seconds spent in this state; CanExitStateTo reads it for the four-second
        /// escape.
        /// </summary>
        private float m_StateTimer = 0f;

		public AvatarDirectorControlBall()
			: base((int)AvatarDirector.EStatesId.ControlBall)
        {}

        protected override void StateEnter()
        {
            base.StateEnter();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in CONTROL BALL");

            m_ContextFSM.ActorControllerTyped.EnterInControlBall(BallPosition, BallFinalPosition, ArrivalTime, FromPass, NextAction);

            // Cleared after the controller's enter call, so a miss flagged before or during that
            // call does not carry into this visit.
            m_ControlMissed = false;
        }

        protected override void StateUpdate()
        {
            base.StateUpdate();

            m_ContextFSM.ActorControllerTyped.UpdateControlBall(BallPosition, BallFinalPosition, ArrivalTime, FromPass, NextAction);

            // Time.deltaTime is scaled by Time.timeScale, so slow motion also slows this timer.
            m_StateTimer += Time.deltaTime;
        }

        protected override void StateExit()
        {
            base.StateExit();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from CONTROL BALL");

            m_ContextFSM.ActorControllerTyped.ExitFromControlBall();

            m_ControlMissed = false;
            // Reset on exit so each visit starts its four-second count from zero.
            m_StateTimer = 0f;
        }

        /// <summary>
        /// The order of the &amp;= and |= steps matters. Idle is refused unless this avatar has the
        /// ball. Opponent possession or being a goalkeeper lifts that refusal, but the base check
        /// is ANDed after them. A missed control is ORed last and overrides everything. Example:
        /// target Idle, no one has the ball, not a goalkeeper, no miss gives false.
        /// </summary>
        public override bool CanExitStateTo(Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            bool lCanExit = true;
            lCanExit &= (state.StateIdentifier != (int)AvatarDirector.EStatesId.Idle || m_ContextFSM.ActorControllerTyped.HasTheBall());
            lCanExit |= (m_ContextFSM.ActorControllerTyped.Team.OpponentTeam.HasTheBall());
            lCanExit |= (m_ContextFSM.ActorControllerTyped.IsGoalKeeper());
            lCanExit &= base.CanExitStateTo(state);
            lCanExit |= ControlMissed;

            // Checked after the combination, so once more than 4 seconds have passed any target is
            // accepted, and the warning is logged on every call.
            if (m_StateTimer > 4f)
            {
                Logger.LogWithContext("Warning", "The goalkeeper's been unlocked", m_ContextFSM.ActorControllerTyped.GameObject);
                return true;
            }

            return lCanExit;
        }

        public Vector3 BallPosition
        {
            set { m_BallPosition = value; }
            get { return (m_BallPosition); }
        }

        public Vector3 BallFinalPosition
        {
            set { m_BallFinalPosition = value; }
            get { return (m_BallFinalPosition); }
        }

        public float ArrivalTime
        {
            set { m_ArrivalTime = value; }
            get { return (m_ArrivalTime); }
        }

        public EAction NextAction
        {
            set { m_NextAction = value; }
            get { return (m_NextAction); }
        }

        public bool ControlMissed
        {
            set { m_ControlMissed = value; }
            get { return (m_ControlMissed); }
        }

        public bool FromPass
        {
            set { m_FromPass = value; }
            get { return (m_FromPass); }
        }
	}
}
