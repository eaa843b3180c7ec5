/*
 * A timed avatar state in which the ball holder sidesteps the threat vehicle passed to the
 * constructor. Each Update recomputes a dodge direction that is sideways to the avatar's direction
 * home, and steers along it. The dodge may start with a feint the other way for FeintDuration
 * seconds. The state returns to default when the ball is lost, when the avatar's and the threat's
 * headings point opposite ways, when the avatar is within OverflowStopDist of the opponent goal
 * along x, or when it arrives with no feint pending. Exit turns replacement on, and the gizmos
 * show the home line and the dodge direction, coloured by feint phase.
 */
using System;
using UnityEngine;
using JalbeVio;
using JalbeVio.Steering;
using Gizmos = UnityEngine.Gizmos;

namespace Foosball.Ai.Avatar
{
    class Dodging : TimedAvatarState
    {
        Vehicle m_Threat;
        bool m_DodgeWithFeint = false;
        Vector3 m_DodgeDir = Vector3.zero;
        float m_FeintTimer = 0;

        public Dodging(Vehicle threat)
        {
            m_Threat = threat;
        }

        #region State
        public override void Enter()
        {
            base.Enter();
            Brain.Containment = true;
            // The feint is decided once per entry, with probability FeintProbability.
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
            // Set on every exit, whichever condition ended the dodge.
            Brain.Replacment = true;
        }

        public override void OnDrawGizmos()
        {
            Vector3 off = Vector3.up * 0.1f;
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(off + this.Position, off + this.Brain.HomePosition);
            if (m_DodgeWithFeint)
            {
                // Red while the feint is still running; green once it has flipped or when no feint
                // was chosen.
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

            Gizmos.DrawLine(off + this.Position, off + this.Position + m_DodgeDir);
        }
        #endregion

        #region Utilities       
        /**
         * Perform behavior
         * @return True if the vehicle is done and returned to default state
         */
        bool MakeAction()
        {
            ComputeDodgeDirection();
            // Get out of the way 
            if (Vector3.Dot(AvatarControlled.Forward, this.m_Threat.TransformCpmt.forward) < 0)
            {
                return true;
            }

            // The subtraction order depends on the side, so in both branches the value is the
            // remaining x distance toward the opponent goal. Example: OverflowStopDist 2, goal at
            // x = 10 and avatar at 8.5 give 1.5, which ends the dodge.
            if (Team.IsLeftSide)
            {
                if ((this.OpponentGoal.Position - this.Position).x < Brain.GetConstant("OverflowStopDist"))
                {
                    return true;
                }
            }
            else
            {
                if ((this.Position - this.OpponentGoal.Position).x < Brain.GetConstant("OverflowStopDist"))
                {
                    return true;
                }
            }
            bool arrived = GoToward(m_DodgeDir);
            // While a feint is pending, arriving does not finish the dodge; the direction flips
            // once FeintDuration passes and steering goes on.
            if (arrived && !m_DodgeWithFeint)
            {
                // Finish
                return true;
            }
            return false;
        }

        void ComputeDodgeDirection()
        {
            Vector3 avatarToHome = (Brain.HomePosition - this.Position).NormalizedSafe();
            Vector3 up = Vector3.up;
            Vector3 threatDir = this.m_Threat.TransformCpmt.forward;
            // OrthoNormalize normalizes the home direction, makes up perpendicular to it, then
            // makes threatDir perpendicular to both. The result is the sideways axis of the home
            // direction, with its sign taken from the threat's heading.
            Vector3.OrthoNormalize(ref avatarToHome, ref up, ref threatDir);
            if (m_DodgeWithFeint)
            {
                // The feint timer advances only in this method, which runs at Enter and on each
                // MakeAction. With FeintDuration 0.5, the first half second steers along threatDir
                // and then switches to -threatDir.
                m_FeintTimer += Time.deltaTime;
                if (m_FeintTimer < Brain.GetConstant("FeintDuration"))
                {
                    m_DodgeDir = threatDir;
                }
                else
                {
                    m_DodgeDir = -threatDir;
                    m_DodgeWithFeint = false;
                }
            }
            else
            {
                m_DodgeDir = -threatDir;
            }
        }
        #endregion
    }
}
