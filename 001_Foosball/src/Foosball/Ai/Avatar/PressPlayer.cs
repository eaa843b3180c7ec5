/*
 * Chases the opposing ball holder as the team's Presser, with team avoidance on. After any reflex
 * pass, each frame it leaves when there is no holder or its own team has the ball, and it resets
 * the team's TeamTackleClock. It then aims at the holder's position plus a lead offset that is
 * refreshed at random intervals. When GoToPosition within StartTacklingDist reports true and a
 * tackle is allowed, it starts tackling.
 */
using System;
using UnityEngine;
using JalbeVio;
using Xk = JalbeVio;
using Foosball.Avatar;
using static Foosball.Steering.RadarFB;
using MelvoNia.Constants;

namespace Foosball.Ai.Avatar
{
    internal class PressPlayer : TimedAvatarState
    {
        /// <summary>
        /// This is an offset from the holder, velocity × PressingPredictionTime, not an absolute
        /// position.
        /// </summary>
        private Vector3 m_Prediction = Vector3.zero;
        /// <summary>
        /// Counts down; at 0 or below the prediction is refreshed. It starts at 0 and is not reset
        /// on Enter.
        /// </summary>
        private float m_PredictionClock;

        public PressPlayer()
        {
        }

        public override void Enter()
        {
            base.Enter();

            Brain.AiTeam.Presser = Brain;

            //Soft Self Avoid
            Brain.Avoidance = true;
            Brain.AvoidMask = EFilterMask.Team;
        }

        public override void Update()
        {
            if (ReflexPass())
            {
                return;
            }

            base.Update();

            if ((BallHolder == null) || (Team.HasTheBall()))
            {
                Brain.DefaultState();
                return;
            }

            Brain.AiTeam.ResetClock("TeamTackleClock");

            TryRefreshPrediction();
            TrySprint();

            if (GoToPosition(GetTarget(), Brain.GetConstant("StartTacklingDist")))
            {
                if (CanTackle(AiBallHolder))
                {
                    Brain.Tackling(AiBallHolder);
                }
            }
        }

        public override void Exit()
        {
            base.Exit();
            Brain.AiTeam.Presser = null;
        }

        public override void OnDrawGizmos()
        {
            if ((BallHolder == null))
            {
                return;
            }

            Vector3 vec = 0.2f * Vector3.up;

            Gizmos.color = Color.green;
            Gizmos.DrawLine(vec + Position, vec + GetTarget());

            Gizmos.color = Color.Lerp(Color.yellow, Color.red, 0.5f);
            Gizmos.DrawLine(vec + BallHolder.Position, vec + BallHolder.Position + m_Prediction);
        }

        private Vector3 GetTarget()
        {
            // An offset under 0.1 units (squared 0.01) is ignored, and the holder's own position
            // is used.
            if (isTargetStatic())
            {
                return BallHolder.Position;
            }

            return BallHolder.Position + m_Prediction;
        }

        private void TryRefreshPrediction()
        {
            if (m_PredictionClock <= 0.0f)
            {
                // Example: a constant of 0.5 gives the next refresh after 0.5 to 1.0 seconds.
                m_PredictionClock =
                    UnityEngine.Random.Range(Brain.GetConstant("PressingPredictionRefreshClock"),
                        Brain.GetConstant("PressingPredictionRefreshClock") * 2.0f);
                // Example: velocity 4 units per second and a prediction time of 0.5 give a lead of
                // 2 units.
                m_Prediction = BallHolder.Vehicle.Velocity;
                m_Prediction *= Brain.GetConstant("PressingPredictionTime");
            }
            else
            {
                m_PredictionClock -= Time.deltaTime;
            }
        }

        private bool isTargetStatic()
        {
            return (m_Prediction.sqrMagnitude < 0.01f);
        }
    }
}
