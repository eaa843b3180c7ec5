/*
 * Sets up the IceCubes team, whose spirit is Fortress. Avatars receive the EasternIceCubes dribble
 * decorator, built by a singleton builder, only when DebugComponent_PassToTen.DribbleActive is
 * true.
 */
using PassToTen.Avatar;
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace PassToTen.Team
{
    public class IceCubes : Team
    {
        #region Methods

        public override void InflateAvatarBehaviour(IAvatar avatar)
        {
            if (DebugComponent_PassToTen.DribbleActive)
            {
                avatar.DecorateBehaviour<AvatarDecoratorEasternIceCubesDribble, AvatarDecoratorEasternIceCubesDribble.Builder>(Singleton<AvatarDecoratorEasternIceCubesDribble.Builder>.Instance);
            }

            // Registration uses ETeam.EasternIceCubes and does not depend on the dribble check
            // above.
            if (DebugComponent_PassToTen.SpecialSkills)
            {
                avatar.RegisterSpecialSkill(ETeam.EasternIceCubes);
            }
        }

        public override void InitTeamSpirit()
        {
            m_TeamSpirit = ESpirit.Fortress;
        }

        #endregion
    }
}
