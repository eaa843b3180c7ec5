/*
 * Runs the team AI for a goal kick. Attack entry puts the first goalkeeper found into its default
 * state and succeeds, and it fails when the team has none. Both exits push or retreat the team and
 * reset every avatar.
 */
using MelvoNia.Config;
using static MelvoNia.Constants.Game;
using MelvoNia.Formation;
using System;
using System.Collections.Generic;
using System.Linq;
using JalbeVio;

namespace Foosball.Ai.Team
{
    internal class GoalKickPhase : PhaseTeamState
    {


        public GoalKickPhase(bool offensive)
            : base(offensive)
        { }

        protected override bool EnterInAttackPhase()
        {
            foreach (var entry in AvatarsAi)
            {
                if (entry.IsGoal)
                {
                    entry.DefaultState();
                    // Returns at once, so only the first goalkeeper is reset.
                    return true;
                }
            }
            return false;
        }

        protected override void ExitAttackPhase()
        {
            AiTeam.Push();
            foreach (var entry in AvatarsAi)
                entry.DefaultState();
        }

        protected override void ExitDefendPhase()
        {
            AiTeam.Retreat();
            foreach (var entry in AvatarsAi)
                entry.DefaultState();
        }
    }
}
