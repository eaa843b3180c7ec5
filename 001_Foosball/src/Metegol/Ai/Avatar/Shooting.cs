/*
 * Ball-holder state that shoots at the goal. Enter turns on avoidance of the enemy team and makes
 * the brain turn in place. PrepareAction turns toward the goal and proceeds once it is ahead, or
 * at once for an instant shot. MakeAction, FallBack and Exit all shoot if the avatar still has the
 * ball, storing the returned cone angle for the gizmos. A finished shot or a dropped ball returns
 * to default.
 */
namespace Metegol.Ai.Avatar
{
    using UnityEngine;
    using Sports.Observation;
    using Metegol.Observation;

    internal class Shooting : ActionState, IFinishableState
    {

        #region Public methods
        /// <summary>
        /// An instant shooting state skips waiting for the goal to be ahead.
        /// </summary>
        public Shooting(bool instant)
        {
            m_IsInstant = instant;
        }

        public override void Enter()
        {
            base.Enter();

            Brain.Avoidance = true;
            Brain.AvoidMask = Metegol.Steering.RadarME.EFilterMask.EnnemyTeam;

            Brain.JustTurnYourself();
        }

        public override void Update()
        {
            if (!IsBallHolder())
            {
                Brain.DefaultState();
            }

            base.Update();
        }

        public override void Exit()
        {
            // Leaving before the action ran still fires a shot if the avatar holds the ball, so
            // the state does not end with the ball kept.
            if (!m_ActionDone)
            {
                if (IsBallHolder())
                {
                    m_Cone = Brain.PrepareShoot();
                    Brain.Shoot();
                }
            }
        }

        public override void OnDrawGizmos()
        {
            Vector3 deporte = Vector3.up * 0.1f;
            Vector3 goalDir = Goal.Position - Position;
            Vector3 farRadius = Vector3.Cross(Vector3.up, goalDir.NormalizedSafe());
            // The cone goes to Mathf.Tan, so it is in radians; a cone of 0.1 at distance 20 gives
            // about 2.0 on each side.
            float halfWidth = Mathf.Tan(m_Cone) * goalDir.magnitude;
            Gizmos.color = Color.red;
            Gizmos.DrawLine(deporte + Position, deporte + Position + goalDir + farRadius * halfWidth);
            Gizmos.DrawLine(deporte + Position, deporte + Position + goalDir - farRadius * halfWidth);
            // The sphere radius grows from zero to the full goal distance as m_ActionTimer
            // approaches m_LastTimeToWait.
            Gizmos.DrawWireSphere(deporte + Position, goalDir.magnitude * m_ActionTimer / m_LastTimeToWait);
        }
        #endregion

        #region Private methods

        public override bool PrepareAction()
        {
            LookAt(Goal.Position);

            if (AvatarVehicle.isAhead(Goal.Position) || m_IsInstant)
            {
                return true;
            }

            return false;
        }

        public override bool MakeAction()
        {
            if (IsBallHolder())
            {
                m_Cone = Brain.PrepareShoot();
                Brain.Shoot();
            }

            return true;
        }

        public override void FallBack()
        {
            if (IsBallHolder())
            {
                m_Cone = Brain.PrepareShoot();
                Brain.Shoot();
            }

            // The base fallback runs after the shot attempt, whether or not the ball was still
            // held.
            base.FallBack();
        }

        public void OnActionFinished(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            if (evt.m_Action == AvatarActionEvent.EValue.Shoot || evt.m_Action == AvatarActionEvent.EValue.DropBall)
            {
                Brain.DefaultState();
            }
        }

        #endregion

        #region Private data
        private float m_Cone;
        private bool m_IsInstant = false;
        #endregion
    }
}
