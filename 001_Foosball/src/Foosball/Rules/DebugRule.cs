/*
 * Runs two corrective checks on every rule update. For each team, the avatar at index 0 is made to
 * pass at once to no target when it holds the ball while controlled or human. Separately, time
 * spent with the ball out of the field is counted. After more than 10 seconds with no holder, the
 * ball is set to ground height and clamped inside the field.
 */
using Foosball.Ai;
using Foosball.HumanPlayer;
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;
using UnityEngine;
using JalbeVio;
using Foosball.Avatar;
using Foosball.Team;
using Foosball.Field;
using Foosball.Ball;
using Sports.Observation;
using Foosball.Observation;

namespace Foosball.Rules
{
    public class DebugRule : Ruler {



        /// <summary>
        /// Consecutive seconds the ball has tested as out of field; reset when it tests inside or
        /// is moved back.
        /// </summary>
        float m_OutsideBallTime;

        public DebugRule(DataTable dataTable) : base(dataTable) {
        }

        public override void UpdateRule() {
            FixControlledGoalKeeperBug(0);
            FixControlledGoalKeeperBug(1);
            FixOutsideBall();

        }

        public override void ApplyRule() {
        }

        // We have to fix a bug with this strategy : where a human gk has the ball and we try to pass it to the other gk to make a center.
        private void FixControlledGoalKeeperBug(int teamId) {
            IAvatar gk = m_DataTable.Teams[teamId].Avatars[0];
            if(IsGoalKeeperHuman(gk)) {
                gk.PreparePass(null, 0.1f, false);
                gk.Pass();
            }
        }

        private bool IsGoalKeeperHuman(IAvatar gk) {
            if(gk.HasTheBall()) {
                return gk.IsControlled || gk.IsHuman();
            }

            return false;
        }

        private void FixOutsideBall() {
            // The position is scaled by 0.95 before the test, pulling it toward the world origin.
            if(m_DataTable.Field.IsOutOfField(m_DataTable.Ball.Position * 0.95f)) {
                m_OutsideBallTime += Time.deltaTime;
            } else {
                m_OutsideBallTime = 0f;
            }
            if(m_DataTable.BallHolder == null && m_OutsideBallTime > 10f) {
                Vector3 newPos = m_DataTable.Ball.Position;
                newPos.y = m_DataTable.Ball.Radius;
                m_DataTable.Ball.Transform.position = m_DataTable.Field.ClampPositionInField(newPos);
                m_OutsideBallTime = 0f;
            }
        }
    }
}
