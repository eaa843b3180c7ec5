/*
 * Gives each avatar of this team the Granates dribble decorator, built by a shared singleton
 * builder, and registers the Granates special skill.
 */
using UnityEngine;
using JalbeVio;
using Metegol.Avatar;
using static MelvoNia.Constants.Game;

namespace Metegol.Team
{
    public class Granates : Team
    {
        public override void InflateAvatarBehaviour(IAvatar avatar)
        {
            avatar.DecorateBehaviour<AvatarDecoratorGranatesDribble, AvatarDecoratorGranatesDribble.Builder>(Singleton<AvatarDecoratorGranatesDribble.Builder>.Instance);
            avatar.RegisterSpecialSkill(ETeam.Granates);
        }

        public override void InitTeamSpirit()
        {
            // The team spirit is initialised to Defensive.
            m_TeamSpirit = ESpirit.Defensive;
        }
    }
}
