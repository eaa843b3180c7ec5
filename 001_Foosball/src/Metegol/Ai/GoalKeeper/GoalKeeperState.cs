using static MelvoNia.Constants.Game;
using Sports.Observation;
using UnityEngine;
using JalbeVio;

namespace Metegol.Ai.GoalKeeper
{
    /// <summary>
    /// Goal keeper "blocked" mode. 
    /// If ball in goal line he's supposed to be the closest player, if not, defensive position move to have 90 angle with the ball
    /// Quick steering and speed to solve collisions
    /// </summary>
    class Blocking : TimedGoalState
    {
        const float c_TimeOut = 0;
        public Blocking()
            : base(c_TimeOut)
        { }

        /// <summary>
        /// Default behavior : Defensive position
        /// </summary>
        public override void Enter()
        {
            // Default
            base.Enter();
        }

        /// <summary>
        /// Locked behavior : go to ball and take it
        /// </summary>
        public override void Update()
        {
            ///////////// Check ball trajectory
            if (ReflexPass())
            {
                // When a reflex pass fires, the base update is skipped for that frame.
                return;
            }

            // Default
            base.Update();
        }

        /// <summary>
        /// Blocked behavior
        /// </summary>
        override public void Exit()
        {
            // Default
            base.Exit();
        }
    }

    class Diving : GoalState, Metegol.Ai.Avatar.IFinishableState
    {
        //////// VARIABLES
        float m_InTime = 0;
        Vector3 m_DivingPoint = Vector3.zero;
        

        public Diving(Vector3 divingPoint, float time)
        {
            m_DivingPoint = divingPoint;
            m_InTime = time;
            
            // Sent on construction rather than in Enter, so each new instance counts as one dive
            // attempt.
            Singleton<NotifierManager>.Instance.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_KeepDiveTry);
        }

        public override void Enter()
        {
            base.Enter();
            AvatarControlled.ControlBall(Ball.Position, m_DivingPoint, m_InTime, false);
        }

        public override void Update()
        {
            // On reflex frames the countdown is not advanced.
            if (ReflexPass()) return;
            
            m_InTime -= Time.deltaTime;

            Vector3 findPoint = m_DivingPoint;

            // The ball is closer than the current diving point
            if ((Ball.Position - Position).sqrMagnitude < (m_DivingPoint - Position).sqrMagnitude)
            {
                // The keeper heads for whichever is nearer: the ball or the dive point.
                findPoint = Ball.Position;
            }

            // Offsets from the catch point to the avatar, so the catch point, not the body, lands
            // on the target.
            Vector3 forwardOffset = (Position + AvatarControlled.Forward) - AvatarControlled.CatchPosition;
            Vector3 offset = Position - AvatarControlled.CatchPosition;

            // We stopped diving mode, go back to the ball
            if (!AvatarControlled.IsDiving() && AvatarControlled.IsBallControlled())
            {
                // Once the dive is over and the ball is controlled, the keeper faces the ball and
                // slides flat toward it at 7 units per second.
                AvatarControlled.Transform.LookAt((Ball.Position + forwardOffset).NoY(), Vector3.up);
                AvatarControlled.Transform.MoveTowards((findPoint + offset).NoY(), 7f * Time.deltaTime);               
            }


            base.Update();
        }



        /// <summary>
        /// Draw Gizmos
        /// </summary>
        public override void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            GizmosTools.DrawArrow(AvatarControlled.CatchPosition, Ball.Position);

            Gizmos.color = Color.green;
            GizmosTools.DrawArrow(AvatarControlled.CatchPosition, m_DivingPoint);
        }

        /// <summary>
        /// Draw OnGUI
        /// </summary>
        public override void OnGUI()
        {
            Gizmos.color = Color.red;
            GUILayout.Label(m_InTime.ToString());
        }

        /// <summary>
        /// Back to default
        /// </summary>
        public override void Exit()
        {
            // Default
            base.Exit();

            // The dive-end stat is sent on every exit. A success stat is sent only when the ball
            // is controlled.
            Singleton<NotifierManager>.Instance.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_KeepDiveEnd);
        }

        #region IFinishableState implementation
        /// <summary>
        /// Default quit state
        /// </summary>
        /// <param name="owner">Ball owner></param>
        /// <param name="evt">Event</param>
        public void OnActionFinished(AObservableObject<Observation.AvatarActionEvent> owner, Observation.AvatarActionEvent evt)
        {
            if (evt.m_Action == Observation.AvatarActionEvent.EValue.ControlBall)
            {
                Brain.DefaultState();
                Singleton<NotifierManager>.Instance.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_KeepDiveSuccess, false);
            }
        }
        #endregion
    }
}
