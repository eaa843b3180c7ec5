/*
 * Gives each avatar of this team the eastern IceCubes dribble decorator, built by a shared
 * singleton builder, and registers the EasternIceCubes special skill.
 */
using UnityEngine;
using JalbeVio;
using Metegol.Avatar;
using static MelvoNia.Constants.Game;


namespace Metegol.Team
{
    public class IceCubes : Team
    {
        public override void InflateAvatarBehaviour(IAvatar avatar)
        {
            avatar.DecorateBehaviour<AvatarDecoratorEasternIceCubesDribble, AvatarDecoratorEasternIceCubesDribble.Builder>(Singleton<AvatarDecoratorEasternIceCubesDribble.Builder>.Instance);
            avatar.RegisterSpecialSkill(ETeam.EasternIceCubes);
        }

        public override void InitTeamSpirit()
        {
            // The team spirit is initialised to Fortress.
            m_TeamSpirit = ESpirit.Fortress;
        }
    }
}
