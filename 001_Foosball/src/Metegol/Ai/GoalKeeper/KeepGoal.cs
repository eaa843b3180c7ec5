/*
 * Goalkeeper state for while the keeper is not holding the ball. Each Update first tries a reflex
 * pass, then a tackle on the ball holder, then a catch. Failing those, it computes a guard spot
 * between the ball and the goal, passes it to the brain as home position and aims the gaze at the
 * ball. The spot is recomputed every frame, but it only becomes the movement target at intervals
 * set by the brain constant KeepGoalUpdatetime. OnDrawGizmos draws the same angle geometry for
 * debugging.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Steering;

namespace Metegol.Ai.GoalKeeper
{
    public class KeepGoal : GoalState
    {
        /// <summary>
        /// m_TargetPosition holds the latest computed spot; m_CurrentTargetPosition is the
        /// throttled copy that movement and look actually use.
        /// </summary>
        private Vector3 m_TargetPosition = new Vector3();
        private Vector3 m_CurrentTargetPosition = new Vector3();
        private float m_Timer = 0f;

        public KeepGoal()
            : base()
        {
        }

        public override void Enter()
        {
            base.Enter();
            Brain.Containment = true;
            AvatarVehicle.LookEnabled = true;
            Brain.ResetClock(AiAvatar.EClockName.InterceptBall);
        }

        public override void Update()
        {
            // The reflex pass is checked before base.Update, and a true result skips the rest of
            // the frame.
            if (ReflexPass())
            {
                return;
            }

            base.Update();

            // A keeper that holds the ball does nothing in this state; the priority order is
            // tackle, then catch, then positioning.
            if (!IsBallHolder())
            {
                if (CanInterceptPlayer())
                {
                    Brain.Tackling(AiBallHolder);
                    return;
                }
                if (DoesInterceptBall())
                {
                    Brain.CatchBall();
                    return;
                }

                ComputePosition();
                MoveToPosition();
                UpdateLookDirection();
            }
        }

        public override void Exit()
        {
            base.Exit();
            AvatarVehicle.LookEnabled = false;
        }

        public override void OnDrawGizmos()
        {
            Vector3 oZoffset = Vector3.up * 0.2f;

            Gizmos.color = Color.magenta;
            Gizmos.DrawWireSphere(m_CurrentTargetPosition, 0.3f);

            if (AvatarVehicle.LookEnabled)
            {
                Gizmos.color = Color.green;
            }
            else
            {
                Gizmos.color = Color.red;
            }
            GizmosTools.DrawArrow(Position + oZoffset, Position + oZoffset + AvatarVehicle.LookDir);

            Vector3 vBallPosition = this.Ball.Position;
            if (BallHolder != null)
            {
                vBallPosition = BallHolder.Position;
            }
            if (vBallPosition.z == 0f)
            {
                vBallPosition.z = Mathf.Epsilon;
            }
            // Same 1.3 half-width as in ComputePosition; the red sphere at the end shows it around
            // the target.
            float fDistanceFromKeeper = 1.3f;
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(vBallPosition + oZoffset, Goal.Position + oZoffset);
            // With x > 0 the yellow line goes to RightPost and the orange line to LeftPost, which
            // is the post ComputePosition uses for the angle. The pairing is mirrored for other x.
            if (vBallPosition.x > 0)
            {
                Gizmos.DrawLine(vBallPosition + oZoffset, Goal.RightPost + oZoffset);
                Gizmos.color = Color.Lerp(Color.yellow, Color.red, 0.5f);
                Gizmos.DrawLine(vBallPosition + oZoffset, Goal.LeftPost + oZoffset);
            }
            else
            {
                Gizmos.DrawLine(vBallPosition + oZoffset, Goal.LeftPost + oZoffset);
                Gizmos.color = Color.Lerp(Color.yellow, Color.red, 0.5f);
                Gizmos.DrawLine(vBallPosition + oZoffset, Goal.RightPost + oZoffset);
            }

            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(m_TargetPosition, fDistanceFromKeeper);
        }

        private void ComputePosition()
        {
            Vector3 vBallPosition = this.Ball.Position;
            if (BallHolder != null)
            {
                vBallPosition = BallHolder.Position;
            }
            // The field bounds are 2D and their y maps to world z; this keeps the ball's z 0.5
            // inside the field.
            vBallPosition.z = Mathf.Clamp(vBallPosition.z, this.Field.BottomLeftBound.y + 0.5f, this.Field.TopRightBound.y - 0.5f);
            // Mathf.Epsilon is positive, so a ball at exactly x = 0 is treated as being on the
            // positive side in the test below.
            if (vBallPosition.x == 0f)
            {
                vBallPosition.x = Mathf.Epsilon;
            }

            // Points from the ball to the goal centre; vRightToBall and vLeftToBall likewise point
            // from the ball to a post.
            Vector3 vBothToBall = Goal.Position - vBallPosition;
            Vector3 vRightToBall = Vector3.one;
            Vector3 vLeftToBall = Vector3.one;
            float fAngle = 0f;
            float fDistanceFromKeeper = 1.3f;
            // For positive x, vRightToBall is paired with LeftPost and vLeftToBall with RightPost;
            // for other x the pairing is swapped.
            if (vBallPosition.x > 0)
            {
                vRightToBall = Goal.LeftPost - vBallPosition;
                vLeftToBall = Goal.RightPost - vBallPosition;
            }
            else
            {
                vRightToBall = Goal.RightPost - vBallPosition;
                vLeftToBall = Goal.LeftPost - vBallPosition;
            }
            fAngle = Vector3.Angle(vRightToBall.NormalizedSafe(), vBothToBall.NormalizedSafe());
            // This is the distance from the ball along the centre line at which the post ray lies
            // 1.3 units off that line. For example, 15° gives 1.3 / 0.268 ≈ 4.85. At 0° the value
            // is infinite and the clamp below reduces it to the upper bound.
            float fDistance = fDistanceFromKeeper / Mathf.Tan(fAngle * Mathf.Deg2Rad);
            Metegol.Avatar.IAvatar oNearestFrontalOpponent = null;
            // Starting from the keeper's own value means only an avatar with a greater z than the
            // keeper can be picked, and the one with the greatest z wins. Avatars more than 6
            // units from the goal centre are skipped, and teams are not checked.
            float fDistanceFromKeeperInLineWithGoal = Goal.Position.z - Position.z; ;
            for (int i = 0; i < this.DataTable.Avatars.Length; ++i)
            {
                if (this.DataTable.Avatars[i] == this.AvatarControlled)
                {
                    continue;
                }
                if ((this.DataTable.Avatars[i].Position - Goal.Position).sqrMagnitude > 36f)
                {
                    continue;
                }
                float fDist = Goal.Position.z - this.DataTable.Avatars[i].Position.z;
                if (fDist < fDistanceFromKeeperInLineWithGoal)
                {
                    fDistanceFromKeeperInLineWithGoal = fDist;
                    oNearestFrontalOpponent = this.DataTable.Avatars[i];
                }
            }
            Vector3 vProjectedFixerPosition = Vector3.zero;
            if (oNearestFrontalOpponent != null && oNearestFrontalOpponent != BallHolder)
            {
                // Length of that avatar's offset from the ball projected on the ball-to-goal
                // direction; taking the magnitude later drops the sign.
                vProjectedFixerPosition = Vector3.Dot(oNearestFrontalOpponent.Position - vBallPosition, vBothToBall.NormalizedSafe()) * vBothToBall.NormalizedSafe();
            }

            // The keeper sits on the ball-to-goal line. Its distance from the ball is fDistance
            // clamped between min(projection, vLeftToBall length) and the vRightToBall length. For
            // example, fDistance 4.85 with bounds 2 and 7 stays 4.85.
            m_TargetPosition = vBallPosition + vBothToBall.NormalizedSafe() * Mathf.Clamp(fDistance, Mathf.Max(0f, Mathf.Min(vProjectedFixerPosition.magnitude, vLeftToBall.magnitude)), vRightToBall.magnitude);
            // z is capped 0.4 below the goal's z, and the offset from the goal centre is then
            // limited to 4 units.
            m_TargetPosition.z = Mathf.Min(m_TargetPosition.z, Goal.Position.z - 0.4f);
            m_TargetPosition = Goal.Position + Vector3.ClampMagnitude(m_TargetPosition - Goal.Position, 4f);
        }

        private void MoveToPosition()
        {
            // The movement target only takes the newest spot when the timer fires; home position
            // is still reassigned every frame.
            if (DoesUpdateScreen())
            {
                m_CurrentTargetPosition = m_TargetPosition;
            }
            Brain.HomePosition = m_CurrentTargetPosition;
            Brain.SetInstantHomePosition();
            Brain.Replacment = true;
        }

        private void UpdateLookDirection()
        {
            AvatarVehicle.LookEnabled = true;
            // The gaze is dropped while the keeper is about 4.47 units or more from its target (20
            // squared).
            if ((m_CurrentTargetPosition - Position).sqrMagnitude >= 20f)
            {
                AvatarVehicle.LookEnabled = false;
            }

            Vector3 vBallPosition = this.Ball.Position;
            // The ball's z is capped just below the keeper's z; the direction is then measured
            // from the target spot, not from the keeper.
            vBallPosition.z = Mathf.Min(this.Ball.Position.z, Position.z - Mathf.Epsilon);
            AvatarVehicle.LookDir = vBallPosition - m_CurrentTargetPosition;
        }

        protected bool DoesUpdateScreen()
        {
            m_Timer += Time.deltaTime;
            if (m_Timer > Brain.GetConstant("KeepGoalUpdatetime"))
            {
                // Resetting to 0 drops any overshoot, so each interval is at least the constant
                // and usually a frame longer.
                m_Timer = 0f;
                return true;
            }
            return false;
        }
    }
}
