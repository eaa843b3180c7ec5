/*
 * Enters a goal kick phase by clearing the block, mark and press roles and sending every avatar
 * out of the goal zone, then asks for a new strategy once the goalkeeper no longer holds the ball.
 */
using static MelvoNia.Constants.Game;

namespace Metegol.Ai.Team
{
    class GoalKick : TeamState
    {
        public GoalKick()
        {

        }

        public override void Enter()
        {
            AiTeam.CurrentPhase = EGamePhase.GoalKickVersus;

            base.Enter();

            SetCurrentBlocker(null);
            SetCurrentMarker(null, null);
            SetCurrentPresser(null);

            foreach (AiAvatar aiAvatar in AvatarsAi)
            {
                aiAvatar.LeaveGoalZone();
            }
        }

        public override void Update()
        {
            // Overrides base.Update, so no ball catching or situation evaluation runs in this
            // state.
            if (BallHolder == null || !BallHolder.IsGoalKeeper())
            {
                AiTeam.EvaluateStrategy();
            }
        }
    }
}
