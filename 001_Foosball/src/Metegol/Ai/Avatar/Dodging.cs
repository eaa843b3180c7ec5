/*
 * Evasive state for the ball holder facing a threat vehicle. Enter turns on containment, rolls
 * once whether to feint, and computes a sideways dodge direction relative to the line toward the
 * home position. Each Update recomputes that direction and moves along it. The state returns to
 * default when the ball is lost, when avatar and threat face opposite ways, when the goal distance
 * check trips, or once movement succeeds with no feint pending. Exit sets the brain's Replacment
 * flag, and the gizmos draw the home line and the dodge vector.
 */
namespace Metegol.Ai.Avatar
{
    using System;
    using UnityEngine;
    using JalbeVio.Steering;

    internal class Dodging : TimedAvatarState
    {
        #region public methods

        public Dodging(Vehicle threat) 
        {
            m_Threat = threat;
        }

        public override void Enter()
        {
            base.Enter();

            Brain.Containment = true;
            
            // Rolled once per Enter: a random value below FeintProbability makes the avatar first
            // move toward the threat's side before dodging away.
            m_DodgeWithFeint = UnityEngine.Random.value < Brain.GetConstant("FeintProbability");
            ComputeDodgeDirection();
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
        }

        public override void OnDrawGizmos()
        {
            Vector3 deporte = Vector3.up * 0.1f;

            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(deporte + Position, deporte + Brain.HomePosition);

            if (m_DodgeWithFeint)
            {
                // Red marks the feint phase still running; green means the real dodge direction is
                // shown.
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

            Gizmos.DrawLine(deporte + Position, deporte + Position + m_DodgeDir);
        }
        #endregion

        #region private methods

        private bool MakeAction()
        {
            // Recomputed every frame, because both the avatar and the threat move and the feint
            // timer advances here.
            ComputeDodgeDirection();

            // chercher angle entre forward et threat forward
            if (Vector3.Dot(AvatarControlled.Forward, m_Threat.TransformCpmt.forward) < 0.0f)
                return true;

            // Condition goal overflow
            if (Position.Z() - Goal.Position.Z() < Brain.GetConstant("OverflowStopDist"))
            {
                return true;
            }

            // Condition Dodge ok
            if (GoToward(m_DodgeDir) && !m_DodgeWithFeint)
            {
                return true;
            }

            return false;
        }

        private void ComputeDodgeDirection()
        {
            Vector3 randomDirOnGoal = (Brain.HomePosition - Position).NormalizedSafe();
            Vector3 up = Vector3.up;
            Vector3 threatForward = m_Threat.TransformCpmt.forward;
            // OrthoNormalize normalizes the home direction, bends up to be perpendicular to it,
            // then makes threatForward a unit vector perpendicular to both while keeping its side.
            // For example, home direction (0,0,-1) and threat forward (0.6,0,0.8) become (1,0,0),
            // so the plain dodge is (-1,0,0).
            Vector3.OrthoNormalize(ref randomDirOnGoal, ref up, ref threatForward);
            if (m_DodgeWithFeint)
            {
                // The timer advances only while feinting. When it passes FeintDuration the
                // direction flips to the real dodge and the flag clears, so the feint happens once
                // per entry.
                m_FeintTimer += Time.deltaTime;
                if (m_FeintTimer < Brain.GetConstant("FeintDuration"))
                {
                    m_DodgeDir = threatForward;
                }
                else
                {
                    m_DodgeDir = -threatForward;
                    m_DodgeWithFeint = false;
                }
            }
            else
            {
                m_DodgeDir = -threatForward;
            }
        }

        #endregion

        #region private data

        private Vector3 m_DodgeDir = Vector3.zero;
        private Vehicle m_Threat;
        private bool m_DodgeWithFeint;
        private float m_FeintTimer = 0.0f;

        #endregion
    }
}
