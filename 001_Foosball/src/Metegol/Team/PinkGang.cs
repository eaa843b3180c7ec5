/*
 * Gives each avatar of this team the PinkGang dribble decorator, built by a shared singleton
 * builder, and registers the PinkGang special skill.
 */
using UnityEngine;
using JalbeVio;
using Metegol.Avatar;
using static MelvoNia.Constants.Game;


namespace Metegol.Team
{
    public class PinkGang : Team
    {
        public override void InflateAvatarBehaviour(IAvatar avatar)
        {
            avatar.DecorateBehaviour<AvatarDecoratorPinkGangDribble, AvatarDecoratorPinkGangDribble.Builder>(Singleton<AvatarDecoratorPinkGangDribble.Builder>.Instance);
            avatar.RegisterSpecialSkill(ETeam.PinkGang);
        }

        public override void InitTeamSpirit()
        {
            // The team spirit is initialised to Dribble.
            m_TeamSpirit = ESpirit.Dribble;
        }
    }
}
