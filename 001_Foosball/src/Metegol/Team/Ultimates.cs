using UnityEngine;
using JalbeVio;
using Metegol.Avatar;
using static MelvoNia.Constants.Game;

namespace Metegol.Team
{
    public class Ultimates : Team
    {
        /// <summary>
        /// No decorator is applied here, and no special skill is registered for Ultimates.
        /// </summary>
        public override void InflateAvatarBehaviour(IAvatar avatar)
        {
            // Nothing to do, the Ultimates use default dribble mechanics
        }

        public override void InitTeamSpirit()
        {
            m_TeamSpirit = ESpirit.Ultimate;
        }
    }
}
