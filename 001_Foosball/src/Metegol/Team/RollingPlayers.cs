/*
 * Gives each avatar of this team the RollingPlayers dribble decorator, built by a shared singleton
 * builder, and registers the RollingPlayers special skill.
 */
using UnityEngine;
using JalbeVio;
using Metegol.Avatar;
using static MelvoNia.Constants.Game;

namespace Metegol.Team
{
    public class RollingPlayers : Team
    {
        public override void InflateAvatarBehaviour(IAvatar avatar)
        {
            avatar.DecorateBehaviour<AvatarDecoratorRollingPlayersDribble, AvatarDecoratorRollingPlayersDribble.Builder>(Singleton<AvatarDecoratorRollingPlayersDribble.Builder>.Instance);
            avatar.RegisterSpecialSkill(ETeam.RollingPlayers);
        }

        public override void InitTeamSpirit()
        {
            // The team spirit is initialised to FairPlay.
            m_TeamSpirit = ESpirit.FairPlay;
        }
    }
}
