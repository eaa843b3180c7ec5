/*
 * Shadows a given avatar. Every 0.5 seconds it chooses a mark point, and each frame it steers
 * there, with avoidance of all players on. During a team phase the point is 1.5 units from the
 * marked avatar toward the ball. Otherwise it is blended between that ball-side point and a
 * goal-side point, depending on how far the marked avatar stands from the goal's penalty axis. The
 * avatar is the team's Marker from Enter until Exit.
 */
using UnityEngine;
using JalbeVio;
using Xk = JalbeVio;
using Foosball.Avatar;
using static Foosball.Steering.RadarFB;
using MelvoNia.Constants;

namespace Foosball.Ai.Avatar
{
    internal class MarkPlayer : TimedAvatarState
    {
        private AiAvatar m_MarkedPlayer;
        private Vector3 m_MarkPosition = Vector3.zero;
        /// <summary>
        /// Counts up; once it passes m_MarkPositionRefreshTime it goes back to 0 and the mark point
        /// is recomputed.
        /// </summary>
        private float m_MarkPositionTimer;
        private float m_MarkPositionRefreshTime = 0.5f;
        
        public MarkPlayer(AiAvatar markedPlayer)
        {
            m_MarkedPlayer = markedPlayer;
        }
        
        public override void Enter()
        {
            base.Enter();

            //Soft Self Avoid
            Brain.Avoidance = true;
            Brain.AvoidMask = EFilterMask.AllPlayer;
            Brain.AiTeam.Marker = Brain;

            // Starting at its own position, the avatar holds still until the first refresh after
            // 0.5 seconds.
            m_MarkPosition = Position;
        }

        public override void Update()
        {
            base.Update();
            
            if (Team.HasTheBall())
            {
                Brain.DefaultState();
            }

            m_MarkPositionTimer += Time.deltaTime;
            if (m_MarkPositionTimer > m_MarkPositionRefreshTime)
            {
                m_MarkPositionTimer = 0.0f;

                Vector3 MarkingPosition = m_MarkedPlayer.Position + (Ball.Position - m_MarkedPlayer.Position).NormalizedSafe() * 1.5f;
                // Halfway between the goal and where the marked avatar is predicted to be 0.25
                // seconds ahead.
                Vector3 FinalPosition = (Goal.Position + m_MarkedPlayer.AvatarControlled.Vehicle.PredictFuturePosition(0.25f)) / 2.0f;

                if (Brain.AiTeam.IsInPhase())
                {
                    m_MarkPosition = MarkingPosition;
                }
                else
                {
                    // A marked avatar on the goal-to-penalty-spot axis gives 0, so the mark is the
                    // goal-side point. At 45 degrees it lies halfway between the two, and at 90
                    // degrees or more it is the ball-side point.
                    float angleFactor = Mathf.Clamp01(Vector3.Angle(Goal.PenaltySpot.position - Goal.Position, m_MarkedPlayer.Position - Goal.Position) / 90);
                    m_MarkPosition = Vector3.Lerp(FinalPosition, MarkingPosition, angleFactor);
                }
            }

            GoToPosition(m_MarkPosition);
        }
        
        /// <summary>
        /// Debug drawing: red is ball-side, yellow is goal-side, the blended colour is the blend,
        /// and green is the current mark point.
        /// </summary>
        public override void OnDrawGizmos()
        {
            float angleFactor = Mathf.Clamp01(Vector3.Angle(Goal.PenaltySpot.position - Goal.Position, m_MarkedPlayer.Position - Goal.Position) / 90);
    
            Vector3 MarkingPosition = m_MarkedPlayer.Position + (Ball.Position - m_MarkedPlayer.Position).NormalizedSafe();            
            Vector3 FinalPosition = (Goal.Position + m_MarkedPlayer.AvatarControlled.Vehicle.PredictFuturePosition(0.25f)) / 2.0f;
            Vector3 OptimalPosition = Vector3.Lerp(FinalPosition, MarkingPosition, angleFactor);
            
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(MarkingPosition, 0.25f);
            
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(FinalPosition, 0.25f);

            Gizmos.color = Color.Lerp(Color.red, Color.yellow, angleFactor);            
            Gizmos.DrawWireSphere(OptimalPosition, 0.25f);
                
            Gizmos.color = Color.green;            
            Gizmos.DrawWireSphere(m_MarkPosition, 0.25f);
            
            Gizmos.color = Color.white;   
        }
        
        public override void Exit()
        {
            base.Exit();
            Brain.AiTeam.Marker = null;
        }
        
        /// <summary>
        /// A new marked avatar takes effect at the next 0.5-second refresh.
        /// </summary>
        public AiAvatar MarkedPlayer { get { return m_MarkedPlayer; } set { m_MarkedPlayer = value; } }
    }
}
