/*
 * Drives an AI team that holds the ball. On entry it sets the phase to Attack, forces a formation,
 * pins the carrier's home to a spot near the goal and clears the block, mark and press roles. Each
 * update refreshes the formation, runs the shared team pass, re-pins the carrier and re-evaluates
 * strategy when the "Strategy" clock fires.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using JalbeVio.FSM;
using Metegol.Field;
using Metegol.Avatar;
using Metegol.Ball;

namespace Metegol.Ai.Team
{
    class Attack : TimedTeamState
    {
        protected Vector3 m_CenterOfAttack = Vector3.zero;

        public Attack()
        {
            
        }

        public override void Enter()
        {
            AiTeam.CurrentPhase = EGamePhase.Attack;

            base.Enter();

            m_CenterOfAttack = Goal.Position;
            // Keeps the target 2 units inside the side bounds; with bounds at x -10 and 10, a goal
            // at x 12 gives x 8.
            m_CenterOfAttack.x = Mathf.Clamp(m_CenterOfAttack.x, Field.BottomLeftBound.x + 2 , Field.TopRightBound.x - 2);

            UpdateFormation(true);
            RefreshBallHolderTarget();

            SetCurrentBlocker(null);
            SetCurrentMarker(null, null);
            SetCurrentPresser(null);
        }

        public override void Update()
        {
            UpdateFormation(false);

            base.Update();

            // Runs after UpdateFormation and base.Update so the center of attack replaces the
            // carrier home spot that the formation code set.
            RefreshBallHolderTarget();

            if (AiTeam.GetClock("Strategy"))
            {
                AiTeam.ResetClock("Strategy");
                AiTeam.EvaluateStrategy();
            }
        }

        private void RefreshBallHolderTarget()
        {
            if (Team.HasTheBall() && AiBallHolder != null)
            {
                AiBallHolder.HomePosition = m_CenterOfAttack;
                AiBallHolder.SetInstantHomePosition();
            }
        }
    }
}
