/*
 * Sets up the Ultimates team, whose spirit is Ultimate. Its avatars get no dribble decorator and
 * no special skill, whatever the debug flags are set to.
 */
using PassToTen.Avatar;
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace PassToTen.Team
{
    public class Ultimates : Team
    {
        #region Methods

        public override void InflateAvatarBehaviour(IAvatar avatar)
        {
            // Pas besoin de mandat particulier
        }

        public override void InitTeamSpirit()
        {
            m_TeamSpirit = ESpirit.Ultimate;
        }

        #endregion
    }
}
