/*
 * Gives each avatar of this team the Unibrownies dribble decorator, built by a shared singleton
 * builder, and registers the Unibrownies special skill.
 */
using UnityEngine;
using JalbeVio;
using Metegol.Avatar;
using static MelvoNia.Constants.Game;

namespace Metegol.Team
{
    public class Unibrownies : Team
    {
        public override void InflateAvatarBehaviour(IAvatar avatar)
        {
            avatar.DecorateBehaviour<AvatarDecoratorUnibrowniesDribble, AvatarDecoratorUnibrowniesDribble.Builder>(Singleton<AvatarDecoratorUnibrowniesDribble.Builder>.Instance);
            avatar.RegisterSpecialSkill(ETeam.Unibrownies);
        }

        public override void InitTeamSpirit()
        {
            // The team spirit is initialised to Collective.
            m_TeamSpirit = ESpirit.Collective;
        }
    }
}
