/*
 * Gives each avatar of this team the Tanneds dribble decorator, built by a shared singleton
 * builder, and registers the Tanneds special skill.
 */
using UnityEngine;
using JalbeVio;
using Metegol.Avatar;
using static MelvoNia.Constants.Game;

namespace Metegol.Team
{
    public class Tanneds : Team
    {
        public override void InflateAvatarBehaviour(IAvatar avatar)
        {
            avatar.DecorateBehaviour<AvatarDecoratorTannedsDribble, AvatarDecoratorTannedsDribble.Builder>(Singleton<AvatarDecoratorTannedsDribble.Builder>.Instance);
            avatar.RegisterSpecialSkill(ETeam.Tanneds);
        }

        public override void InitTeamSpirit()
        {
            // The team spirit is initialised to Offensive.
            m_TeamSpirit = ESpirit.Offensive;
        }
    }
}
