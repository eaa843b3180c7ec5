/*
 * Sets up the Granates team, whose spirit is Defensive. Each avatar gets the Granates dribble
 * decorator from a shared singleton builder when the dribble debug flag is on.
 */
using PassToTen.Avatar;
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace PassToTen.Team
{
    public class Granates : Team
    {
        #region Methods

        public override void InflateAvatarBehaviour(IAvatar avatar)
        {
            if (DebugComponent_PassToTen.DribbleActive)
            {
                avatar.DecorateBehaviour<AvatarDecoratorGranatesDribble, AvatarDecoratorGranatesDribble.Builder>(Singleton<AvatarDecoratorGranatesDribble.Builder>.Instance);
            }

            // The special skill is gated independently of the dribble flag, so both, either or
            // neither may apply.
            if (DebugComponent_PassToTen.SpecialSkills)
            {
                avatar.RegisterSpecialSkill(ETeam.Granates);
            }
        }

        public override void InitTeamSpirit()
        {
            m_TeamSpirit = ESpirit.Defensive;
        }

        #endregion
    }
}
