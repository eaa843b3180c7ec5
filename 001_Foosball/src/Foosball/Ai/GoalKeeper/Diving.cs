/*
 * Goalkeeper state that dives toward a point to meet the ball in a given time. The constructor
 * counts a dive attempt, and Enter starts ControlBall toward the diving point. Each Update, unless
 * ReflexPass takes over, counts the time down; during a front block it turns and slides the keeper
 * so its catch position meets the ball or the diving point. A ControlBall event ends the dive with
 * a success stat, and Exit counts the dive's end.
 */
using UnityEngine;
using Foosball.Ai.Avatar;

namespace Foosball.Ai.GoalKeeper
{
    class Diving : GoalState, IFinishableState
    {
        Vector3 m_DivingPoint = Vector3.zero;

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        float m_InTime;

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public Diving(Vector3 divingPoint, float time)
        {
            m_DivingPoint = divingPoint;
            m_InTime = time;

            // Sent at construction, so the attempt is counted when the object is made, before
            // Enter.
            JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_KeepDiveTry);
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        /// <summary>
        /// OnEnter state()
        /// </summary>
        public override void Enter()
        {
            base.Enter();

            AvatarControlled.ControlBall(Ball.Position, m_DivingPoint, m_InTime, false);
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        /// <summary>
        /// update state()
        /// </summary>
        public override void Update()
        {
            if (ReflexPass())
                return;

            // Only shown by OnGUI; nothing in this state acts when it reaches zero.
            m_InTime -= Time.deltaTime;

            Vector3 target = m_DivingPoint;

            // Whichever of the ball and the diving point is nearer the keeper becomes the target.
            if ((Ball.Position - Position).sqrMagnitude < (m_DivingPoint - Position).sqrMagnitude)
                target = Ball.Position;

            // Adding Position minus CatchPosition to a point shifts it by the catch-to-body gap.
            // Moving the body there puts the catch position on the target, and the look point adds
            // one Forward.
            Vector3 ballRelativePos = this.Position + AvatarControlled.Forward - AvatarControlled.CatchPosition;
            Vector3 relativePos = this.Position - AvatarControlled.CatchPosition;

            //While there is Front blocking happening we must look that way
            if (!AvatarControlled.IsDiving() && AvatarControlled.IsBallControlled())
            {
                // Both points are flattened with NoY, and the slide is capped at 7 units per
                // second.
                AvatarControlled.Transform.LookAt((Ball.Position + ballRelativePos).NoY());
                AvatarControlled.Transform.MoveTowards((target + relativePos).NoY(), 7.0f * Time.deltaTime);
            }

            base.Update();
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------        
        public override void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            JalbeVio.GizmosTools.DrawArrow(AvatarControlled.CatchPosition, Ball.Position);

            Gizmos.color = Color.green;
            JalbeVio.GizmosTools.DrawArrow(AvatarControlled.CatchPosition, m_DivingPoint);
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------        
        public override void OnGUI()
        {
            Gizmos.color = Color.red;
            GUILayout.Label(m_InTime.ToString());            
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        /// <summary>
        /// OnExit state()
        /// </summary>
        public override void Exit()
        {
            base.Exit();

            JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_KeepDiveEnd);
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        /// <summary>
        /// OnActionFinished()
        /// </summary>
        /// <param name="owner">action observable</param>
        /// <param name="evt">action event</param>
        public void OnActionFinished(Sports.Observation.AObservableObject<Observation.AvatarActionEvent> owner, Observation.AvatarActionEvent evt)
        {
            // There is no caller check, so any ControlBall event reaching this handler ends the
            // dive and records a success for this team's side.
            if (evt.m_Action == Observation.AvatarActionEvent.EValue.ControlBall)
            {
                Brain.DefaultState();

                JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_KeepDiveSuccess, Team.IsLeftSide);
            }
        }
    }
}
