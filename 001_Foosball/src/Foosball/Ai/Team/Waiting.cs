/*
 * Holds the team idle, since entering and updating this state do nothing and each avatar keeps its
 * current state.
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
    internal class Waiting : TeamState
    {

        public Waiting()
        {

        }

        public override void Enter()
        {

        }

        public override void Update()
        {

        }
    }
}
