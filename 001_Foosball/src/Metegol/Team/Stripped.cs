/*
 * Gives each avatar of this team the Stripped dribble decorator, built by a shared singleton
 * builder, and registers the Stripped special skill.
 */
using UnityEngine;
using JalbeVio;
using Metegol.Avatar;
using static MelvoNia.Constants.Game;


namespace Metegol.Team
{
    public class Stripped : Team
    {
        public override void InflateAvatarBehaviour(IAvatar avatar)
        {
            avatar.DecorateBehaviour<AvatarDecoratorStrippedDribble, AvatarDecoratorStrippedDribble.Builder>(Singleton<AvatarDecoratorStrippedDribble.Builder>.Instance);
            avatar.RegisterSpecialSkill(ETeam.Stripped);
        }

        public override void InitTeamSpirit()
        {
            // The team spirit is initialised to Balanced.
            m_TeamSpirit = ESpirit.Balanced;
        }
    }
}
