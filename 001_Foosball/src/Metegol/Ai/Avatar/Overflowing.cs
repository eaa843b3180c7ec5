/*
 * Ball-holder state that runs around a threat vehicle toward the goal. Enter turns on containment
 * and rolls whether to feint and whether to pass on the team's own side. Each Update recomputes a
 * target offset from the threat and moves to it. The state returns to default when the ball is
 * lost, the avatar gets more than a unit past the threat in z, the goal distance check trips, or
 * the offset point is reached while facing the goal. Exit sets Replacment and resets the Overflow
 * clock.
 */
namespace Metegol.Ai.Avatar
{
    using UnityEngine;
    using JalbeVio.Steering;

    internal class Overflowing : TimedAvatarState
    {
        public Overflowing(Vehicle threat)
        {
            m_Threat = threat;
        }

        public override void Enter()
        {
            base.Enter();

            Brain.Containment = true;

            // Both options are rolled independently once per entry, using FeintProbability and
            // OverflowInTeamSide as the chances.
            m_OverflowWithFeint = UnityEngine.Random.value < Brain.GetConstant("FeintProbability");

            m_OverflowInTeamSide = UnityEngine.Random.value < Brain.GetConstant("OverflowInTeamSide");

            ComputeOverflowPosition();
        }

        public override void Update()
        {
            if (!IsBallHolder())
            {
                Brain.DefaultState();
                return;
            }

            base.Update();

            if (MakeAction())
            {
                Brain.DefaultState();
                return;
            }
        }

        public override void Exit()
        {
            base.Exit();

            Brain.Replacment = true;
            // Resetting the Overflow clock on every exit restarts its timing from this point,
            // however the state ended.
            Brain.ResetClock(AiAvatar.EClockName.Overflow);
        }

        public override void OnDrawGizmos()
        {
            Vector3 deporte = Vector3.up * 0.1f;

            // The home line is green for a team-side overflow and yellow for a threat-relative
            // one.
            if (m_OverflowInTeamSide)
            {
                Gizmos.color = Color.green;
            }
            else
            {
                Gizmos.color = Color.yellow;
            }

            Gizmos.DrawLine(deporte + Position, deporte + Brain.HomePosition);

            if (m_OverflowWithFeint)
            {
                if (m_FeintTimer < Brain.GetConstant("FeintDuration"))
                {
                    Gizmos.color = Color.red;
                }
                else
                {
                    Gizmos.color = Color.green;
                }
            }
            else
            {
                Gizmos.color = Color.green;
            }

            Gizmos.DrawLine(deporte + Position, deporte + Position + m_OverflowOffset);
        }

        #region Private methods

        private bool MakeAction()
        {
            ComputeOverflowPosition();

            // Condition threat overflow
            if (Position.Z() - m_Threat.Position.Z() < -1.0f)
            {
                return true;
            }

            // Condition goal overflow
            if (Position.Z() - Goal.Position.Z() < Brain.GetConstant("OverflowStopDist"))
            {
                return true;
            }

            // Condition overflow ok
            if (GoToPosition(m_Threat.Position + m_OverflowOffset) && LookAt(Goal.Position))
            {
                return true;
            }

            return false;
        }

        private void ComputeOverflowPosition()
        {
            // calcul de l'axe forward de l'avatar sur terrain
            Vector3 targetDirection = (Brain.HomePosition - Position).NormalizedSafe();

            // projection de la threat position en fontion de la direction
            Vector3 threatProjectedPosition = (m_Threat.Position - Position);
            // Removing the part of the threat vector along the home direction leaves only its
            // sideways part. For example, home direction (0,0,1) and threat at relative (2,0,3)
            // give (2,0,0), so the offset becomes (-2,0,0), the side away from the threat.
            threatProjectedPosition = threatProjectedPosition - Vector3.Dot(targetDirection, threatProjectedPosition) * targetDirection;

            m_OverflowOffset = -threatProjectedPosition;

            // A team-side overflow replaces the sideways offset with a unit step along +z on the
            // left side or -z on the right side.
            if (m_OverflowInTeamSide)
            {
                if (Brain.AiTeam.CurrentSide == MelvoNia.Constants.Game.ESide.Left)
                {
                    m_OverflowOffset = new Vector3(0.0f, 0.0f, 1.0f);
                }
                else if (Brain.AiTeam.CurrentSide == MelvoNia.Constants.Game.ESide.Right)
                {
                    m_OverflowOffset = new Vector3(0.0f, 0.0f, -1.0f);
                }
            }

            if (m_OverflowWithFeint)
            {
                m_FeintTimer += Time.deltaTime;
                if (m_FeintTimer < Brain.GetConstant("FeintDuration"))
                {
                    // During the feint the offset is mirrored, so the avatar first heads to the
                    // opposite side; once the timer passes FeintDuration the flip simply stops.
                    m_OverflowOffset = -m_OverflowOffset;
                }
            }

            // Only the direction survives; the length is reset to OverflowDist, so (-2,0,0) with
            // OverflowDist 1.5 becomes (-1.5,0,0).
            m_OverflowOffset = Brain.GetConstant("OverflowDist") * m_OverflowOffset.NormalizedSafe();

            // When unmarked, each axis is clamped so the threat position plus the offset stays
            // inside the field, where the field's 2D y is world z. For example, threat z 8.5,
            // offset z 1.5 and a top bound of 9 give offset z 0.5.
            if (!Brain.IsMarked())
            {
                if ((m_Threat.Position + m_OverflowOffset).Z() < Field.BottomLeftBound.y)
                {
                    m_OverflowOffset.z = Field.BottomLeftBound.y - m_Threat.Position.z;
                }
                if ((m_Threat.Position + m_OverflowOffset).Z() > Field.TopRightBound.y)
                {
                    m_OverflowOffset.z = Field.TopRightBound.y - m_Threat.Position.z;
                }
                if ((m_Threat.Position + m_OverflowOffset).X() < Field.BottomLeftBound.x)
                {
                    m_OverflowOffset.x = Field.BottomLeftBound.x - m_Threat.Position.x;
                }
                if ((m_Threat.Position + m_OverflowOffset).X() > Field.TopRightBound.x)
                {
                    m_OverflowOffset.x = Field.TopRightBound.x - m_Threat.Position.x;
                }
            }


        }


        #endregion

        #region Private data

        private bool m_OverflowWithFeint;
        private bool m_OverflowInTeamSide;
        private float m_FeintTimer = 0.0f;
        private Vector3 m_OverflowOffset = Vector3.zero;
        private JalbeVio.Steering.Vehicle m_Threat;
        #endregion

    }
}
