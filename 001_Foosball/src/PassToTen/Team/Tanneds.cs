/*
 * Sets up the Tanneds team, whose spirit is Offensive. While DribbleActive is on, each avatar's
 * behaviour is wrapped in the Tanneds dribble decorator built by a singleton builder.
 */
using PassToTen.Avatar;
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace PassToTen.Team
{
    public class Tanneds : Team
    {
        #region Methods

        public override void InflateAvatarBehaviour(IAvatar avatar)
        {
            if (DebugComponent_PassToTen.DribbleActive)
            {
                avatar.DecorateBehaviour<AvatarDecoratorTannedsDribble, AvatarDecoratorTannedsDribble.Builder>(Singleton<AvatarDecoratorTannedsDribble.Builder>.Instance);
            }

            // Registering the Tanneds special skill is controlled by a separate flag and does not
            // depend on the dribble check.
            if (DebugComponent_PassToTen.SpecialSkills)
            {
                avatar.RegisterSpecialSkill(ETeam.Tanneds);
            }
        }

        public override void InitTeamSpirit()
        {
            m_TeamSpirit = ESpirit.Offensive;
        }

        #endregion
    }
}
