/*
 * Keeps a defender between the opposing ball holder and its own goal. On entry, and again each
 * time a randomized refresh clock runs out, it predicts where the ball will be and stores that as
 * the interception point. It then keeps the point level with or ahead of the ball along x every
 * frame. Each Update steers toward a spot two units past that point and tackles when the ball has
 * passed the avatar or the holder is stunned or vanished. It leaves for the default state once its
 * own team owns the ball or nobody holds it. The avatar is the team's Blocker from Enter until
 * Exit.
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
    public class Blocking : TimedAvatarState
    {
        /// <summary>
        /// Hysteresis flag. It is set once the avatar is within about 15 degrees of the
        /// ball-to-goal line and cleared only past about 30 degrees, so facing the holder does not
        /// flicker on and off at one threshold.
        /// </summary>
        private bool m_Ahead;
        
        /// <summary>
        /// Ground-level interception point: y is 0, z is clamped to the field, and x is never on
        /// the opponent team's side of the ball.
        /// </summary>
        private Vector3 m_InterceptionPosition = Vector3.zero;
        private float m_BlockingPredictionTime;
        private float m_BlockingPredictionRefreshClock;
        
        /// <summary>
        /// Counts down in seconds; when it goes negative, Update recomputes the interception point,
        /// which also restarts this timer.
        /// </summary>
        private float m_BlockingTimer;
        
        public Blocking()
        {
            m_BlockingPredictionTime = 0.25f;
        }
        
        public override void Enter()
        {
            base.Enter();
            
            // This runs before the constants below are read, so the first prediction uses the
            // previous prediction time and refresh clock. On a first entry the clock is 0, so the
            // timer becomes 0 and the very next Update refreshes with the loaded constants.
            ComputeInterceptionPosition();

            Brain.AiTeam.Blocker = Brain;

            //Soft Self Avoid
            Brain.Avoidance = true;
            Brain.AvoidMask = EFilterMask.Team;

            m_BlockingPredictionRefreshClock = Brain.GetConstant("BlockingPredictionRefreshClock");
            m_BlockingPredictionTime = Brain.GetConstant("BlockingPredictionTime");
        }

        public override void Update()
        {
            // Checked before anything else because the rest of Update and MakeAction dereference
            // BallHolder.
            if (TeamHasBall() || BallHolder == null)
            {
                Brain.DefaultState();
                return;
            }
            
            base.Update();

            m_BlockingTimer -= Time.deltaTime;
            if (m_BlockingTimer < 0.0f)
            {
                ComputeInterceptionPosition();
            }
            
            // MakeAction reports true when a tackle started or GoToPosition succeeded.
            // ChooseHowToDefendOnBallHolder may then pick another action; if it declines, the
            // interception point is recomputed at once instead of waiting for the timer.
            if (MakeAction())
            {
                if (ChooseHowToDefendOnBallHolder())
                {
                }
                else
                {
                    ComputeInterceptionPosition();
                }
            }
        }

        public override void Exit()
        {
            base.Exit();
            Brain.AiTeam.Blocker = null;
            
            // MakeAction may have turned look steering on; it is switched off here so it does not
            // carry into the next state.
            AvatarVehicle.LookEnabled = false;
        }
        
        public override void FallBack()
        {
            if (!ChooseHowToDefendOnBallHolder())
            {
                Brain.DefaultState();
            }
        }
        
        private bool MakeAction()
        {
            // Re-applies only the x clamp each frame, so the point moves along with the ball
            // between full refreshes.
            UpdateInterceptionPosition();

            // The angle between the goal-to-penalty-spot axis and the goal-to-ball direction is
            // scaled by 90 degrees. A ball on the axis gives 0, so the target lies toward the
            // goal; 45 degrees gives 0.5; 90 degrees or more gives 1, so the target follows the
            // ball's predicted motion. The blended direction is applied two units beyond the
            // interception point.
            float angleFactor = Mathf.Clamp01(Vector3.Angle(Goal.PenaltySpot.position - Goal.Position, Ball.Position - Goal.Position) / 90);
            Vector3 oppositeDir = (Goal.Position - Ball.Position).NormalizedSafe();
            Vector3 followDir = (Ball.Vehicle.PredictFuturePosition(m_BlockingPredictionTime) - Ball.Position).NormalizedSafe();
			Vector3 targetPos = m_InterceptionPosition + Vector3.Lerp(oppositeDir, followDir, angleFactor) * 2.0f;

            // This is the cosine between the ball-to-goal direction and the ball-to-avatar
            // direction, so it equals 1 when the avatar stands exactly between the ball and the
            // goal.
            float dot = Vector3.Dot(oppositeDir, (Position - Ball.Position).NormalizedSafe());
            if (m_Ahead)
            {                
                if (dot < 0.866f) // Cos(30deg)
                {
                    m_Ahead = false;
                }
                AvatarVehicle.LookDir = BallHolder.Position - Position;
                AvatarVehicle.LookEnabled = true;
            }
            else
            {
                if (dot > 0.966f) // Cos(15deg)
                {
                    m_Ahead = true;
                }
                AvatarVehicle.LookEnabled = false;
            }

            TrySprint();
            
            // A tackle is only considered when the ball is more than 0.5 units beyond the avatar
            // in +x, or the holder is stunned or vanished.
            if ((Ball.Position.x > Position.x + 0.5f) || (BallHolder.IsStunned()) || (BallHolder.IsVanished()))
            {
                if ((CanTackle(DataTable.AiBallHolder)))
                {
                    Brain.Tackling(DataTable.AiBallHolder);
                    return true;
                }
            }
            
            if (GoToPosition(targetPos))
            {
                return true;
            }
            
            return false;
        }
        
        public override void OnDrawGizmos()
        {
            if ((BallHolder == null))
            {
                return;
            }
            
            // Debug drawing: the green sphere marks the interception point and the blue sphere
            // marks the spot the avatar steers to.
            float angleFactor = Mathf.Clamp01(Vector3.Angle(Goal.PenaltySpot.position - Goal.Position, Ball.Position - Goal.Position) / 90);
            Vector3 oppositeDir = (Goal.Position - Ball.Position).NormalizedSafe();
            Vector3 followDir = (Ball.Vehicle.PredictFuturePosition(0.25f) - Ball.Position).NormalizedSafe();
			Vector3 targetPos = m_InterceptionPosition + Vector3.Lerp(oppositeDir, followDir, angleFactor) * 2.0f;
                
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(m_InterceptionPosition, 0.5f);
            
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(targetPos, 0.5f);
        }
        
        private void ComputeInterceptionPosition()
        {
            // Randomizes the refresh by ±25%. For example, a clock of 1.0 gives a delay between
            // 0.75 and 1.25 seconds.
            m_BlockingTimer = UnityEngine.Random.Range(m_BlockingPredictionRefreshClock * 0.75f, m_BlockingPredictionRefreshClock * 1.25f);

            m_InterceptionPosition = Ball.Vehicle.PredictFuturePosition(m_BlockingPredictionTime);
            
            if (OpponentTeam.IsLeftSide)
            {
                m_InterceptionPosition.x = Mathf.Max(m_InterceptionPosition.x, Ball.Position.x);
            }
            else
            {
                m_InterceptionPosition.x = Mathf.Min(m_InterceptionPosition.x, Ball.Position.x);
            }
            
            // Flattens the point to the ground. Field bounds are 2D, so their y components limit
            // the world z.
            m_InterceptionPosition.y = 0.0f;
            m_InterceptionPosition.z = Mathf.Clamp(m_InterceptionPosition.z, Field.BottomLeftBound.y, Field.TopRightBound.y);
        }
        
        private void UpdateInterceptionPosition()
        {
            if (OpponentTeam.IsLeftSide)
            {
                m_InterceptionPosition.x = Mathf.Max(m_InterceptionPosition.x, Ball.Position.x);
            }
            else
            {
                m_InterceptionPosition.x = Mathf.Min(m_InterceptionPosition.x, Ball.Position.x);
            }
        }
    }
}
