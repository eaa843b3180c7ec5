/*
 * Team built on the generic ATeam base. It links every registered avatar back to itself and stores
 * the team's identity, vest, opponent, human players and side flags. HasTheBall asks each avatar
 * in turn whether it holds the ball.
 */
namespace Jokgu.Team
{
    using Sports.Team;
    using Jokgu.Avatar;
    using MelvoNia.HumanPlayer;

    public class Team : ATeam<Team, ITeam, ITeamComponent, AvatarController>, ITeam
    {
        public override void RegisterAvatarToTeam(AvatarController avatar)
        {
            // Registration happens only when the avatar passes the validity check, and the
            // back-link is set after the base class has added it, so a rejected avatar keeps its
            // old Team.
            if (avatar.IsValid("RegisterAvatarToTeam.Avatar"))
            {
                base.RegisterAvatarToTeam(avatar);
                avatar.Team = this;
            }
        }

        #region Public properties

        public MelvoNia.Constants.Game.ETeam TeamEnum
        {
            get
            {
                return m_TeamEnum;
            }
            set
            {
                m_TeamEnum = value;
            }
        }

        public MelvoNia.Constants.Game.EVest VestEnum
        {
            get
            {
                return m_VestEnum;
            }
            set
            {
                m_VestEnum = value;
            }
        }

        public int TeamIdentifier
        {
            get
            {
                return m_TeamId;
            }
            set
            {
                m_TeamId = value;
            }
        }

        public ITeam OpponentTeam
        {
            get
            {
                return m_OpponentTeam;
            }
            set
            {
                m_OpponentTeam = value;
            }
        }

        public HumanPlayer<AvatarController, ITeam>[] HumanPlayer
        {
            get
            {
                return m_HumanPlayer;
            }
            set
            {
                m_HumanPlayer = value;
            }
        }

        public bool IsLeftSide
        {
            get
            {
                return m_IsLeftSide;
            }
            set
            {
                m_IsLeftSide = value;
            }
        }

        public bool IsAtHome
        {
            get
            {
                return m_IsAtHome;
            }
            set
            {
                m_IsAtHome = value;
            }
        }

        public bool HasTheBall
        {
            get
            {
                // Linear scan that stops at the first holder; an empty Avatars array yields false.
                for (int i = 0; i < Avatars.Length; ++i)
                {
                    if (Avatars[i].HasTheBall())
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        #endregion
        #region Private data
        private int m_TeamId;
        private ITeam m_OpponentTeam;
        private HumanPlayer<AvatarController, ITeam>[] m_HumanPlayer;
        private bool m_IsLeftSide;
        /// <summary>
        /// Count, one past the last real enum value, serves as the "not yet assigned" value for
        /// team and vest until a setter runs.
        /// </summary>
        private MelvoNia.Constants.Game.ETeam m_TeamEnum = MelvoNia.Constants.Game.ETeam.Count;
        private MelvoNia.Constants.Game.EVest m_VestEnum = MelvoNia.Constants.Game.EVest.Count;
        /// <summary>
        /// A new team starts out flagged as at home.
        /// </summary>
        private bool m_IsAtHome = true;
        #endregion
    }
}
