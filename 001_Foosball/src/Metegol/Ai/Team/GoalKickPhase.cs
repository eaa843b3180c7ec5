/*
 * Fills the phase hooks for a goal kick: the attacking side waits until it finds its goal avatar
 * and resets it, and when the phase ends either side switches the team to attack or defend and
 * returns every avatar to its default state.
 */
using JalbeVio.Event;

namespace Metegol.Ai.Team
{
    class GoalKickPhase : PhaseTeamState
    {
        public GoalKickPhase(bool offensive)
            : base(offensive)
        {

        }

        protected override bool EnterInAttackPhase()
        {
            foreach (AiAvatar aiAvatar in AvatarsAi)
            {
                if (aiAvatar.IsGoal)
                {
                    aiAvatar.DefaultState();
                    return true;
                }
            }

            // False makes the base class retry on its next update.
            return false;
        }

        protected override void ExitAttackPhase()
        {
            AiTeam.Attack();

            foreach (AiAvatar aiAvatar in AvatarsAi)
            {
                aiAvatar.DefaultState();
            }
        }

        protected override void ExitDefendPhase()
        {
            AiTeam.Defend();

            foreach (AiAvatar aiAvatar in AvatarsAi)
            {
                aiAvatar.DefaultState();
            }
        }
    }
}
