/*
 * Goalkeeper state that moves the keeper to a diving point and calls Brain.Diving once
 * GoToPosition reports the point reached. When m_IsAction is false, each MakeAction asks
 * Brain.MustDiveOnBall to refresh the point and dive velocity, and returns to the default state if
 * someone holds the ball or no dive is needed. When it is true the keeper only repositions.
 * OnActionUpdated re-aims the point from shoot and pass events through the brain's anticipation
 * methods.
 */
using Metegol.Avatar;
using Metegol.Observation;
using Sports.Observation;
using UnityEngine;
using JalbeVio;

namespace Metegol.Ai.GoalKeeper
{
    internal class PlaceForDive : GoalActionState, IRefreshableState
    {
        /// <summary>
        /// When true, MakeAction moves the keeper but never dives. The flag is set by the
        /// constructor, the IsAction setter or a PrepareShoot event.
        /// </summary>
        bool m_IsAction;
        Vector3 m_DivingPoint = Vector3.zero;
        /// <summary>
        /// Squared range, since the gizmo takes its square root; Enter replaces the default with
        /// the SqrGoalKeeperDiveDist constant.
        /// </summary>
        float m_DivingRange = 1.5f;

        public PlaceForDive(Vector3 divingPoint, bool isAction)
        {
            m_DivingPoint = divingPoint;
            m_IsAction = isAction;
        }

        public override void Enter()
        {
            base.Enter();
            Brain.Containment = false;
            AvatarControlled.Vehicle.LookEnabled = true;
            m_DivingRange = Brain.GetConstant("SqrGoalKeeperDiveDist");

            // Same 0.4 cap behind the goal's z as KeepGoal; points later rewritten by reference
            // are not capped again here.
            m_DivingPoint.z = Mathf.Min(m_DivingPoint.z, Goal.Position.z - 0.4f);
        }

        public override void OnDrawGizmos()
        {
            Vector3 oZoffset = Vector3.up * 0.2f;
            Gizmos.color = Color.green;
            GizmosTools.DrawArrow(Position + oZoffset, m_DivingPoint + oZoffset);
            Gizmos.color = Color.red;
            GizmosTools.DrawArrow(this.Ball.Position + oZoffset, m_DivingPoint + oZoffset);

            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(m_DivingPoint + oZoffset, Mathf.Sqrt(m_DivingRange));
        }

        public override bool MakeAction()
        {
            if (ReflexPass())
            {
                return false; 
            }

            // The gaze runs from the diving point toward the ball, not from the keeper's current
            // position.
            AvatarControlled.Vehicle.LookDir = (Ball.Position - m_DivingPoint).NormalizedSafe();
            AvatarControlled.Vehicle.LookEnabled = true;
            // Stays 0 unless MustDiveOnBall writes it by reference.
            float fVelocity = 0f;
            if (!m_IsAction)
            {
                if (BallHolder != null)
                {
                    Brain.DefaultState();
                    return false;
                }
                if (!Brain.MustDiveOnBall(ref m_DivingPoint, ref fVelocity))
                {
                    Brain.DefaultState();
                    return false;
                }
            }

            // The height is stripped before steering; a dive starts only in non-action mode once
            // the point is reached within m_DivingRange.
            if (GoToPosition(m_DivingPoint.NoY(), m_DivingRange) && !m_IsAction)
            {
                Brain.Diving(m_DivingPoint, fVelocity);
                return true;
            }
            return false;
        }

        public override void Exit()
        {
            base.Exit();
            AvatarControlled.Vehicle.LookEnabled = false;
        }

        public bool IsAction
        {
            set { m_IsAction = value; }
        }

        public void OnActionUpdated(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            // Only PrepareShoot switches to action mode, while PreparePass leaves the flag as it
            // is. Either event returns to the default state when anticipation fails or the event's
            // time is End.
            if (evt.m_Action == AvatarActionEvent.EValue.PrepareShoot)
            {
                m_IsAction = true;
                if (!Brain.AnticipateShoot(evt, ref m_DivingPoint) || evt.m_Time == AvatarActionEvent.ETime.End)
                {
                    Brain.DefaultState();
                }
            }
            else if (evt.m_Action == AvatarActionEvent.EValue.PreparePass)
            {
                if (!Brain.AnticipatePass(evt, ref m_DivingPoint) || evt.m_Time == AvatarActionEvent.ETime.End)
                {
                    Brain.DefaultState();
                }
            }
        }
    }
}
