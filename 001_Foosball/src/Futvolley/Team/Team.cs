/*
 * Holds one Futvolley team's identity and layout data on top of the generic ATeam base. That data
 * is its numeric id, a link to the opposing team, the human players controlling it, its side,
 * whether it is at home, and team and vest enums. Registering an avatar also points the avatar
 * back at this team.
 */
using Futvolley.Avatar;
using Futvolley.Team;
using static MelvoNia.Constants.Game;
using MelvoNia.HumanPlayer;
using Sports.Team;
using JalbeVio;
namespace Futvolley.Team
{
    public class Team : ATeam<Team, ITeam, ITeamComponent, AvatarController>, ITeam
    {
        private int m_TeamId;
        private ITeam m_OpponentTeam;
        private HumanPlayer<AvatarController, ITeam>[] m_HumanPlayer;
        private bool m_IsLeftSide;

        #region Team's Layer (head & vest/back GameObject reference)
        
        /// <summary>
        /// Starts at ETeam.Count, as the vest enum starts at EVest.Count, until a caller assigns a
        /// real value.
        /// </summary>
        private ETeam m_TeamEnum = ETeam.Count;

        public ETeam TeamEnum
        {
            get { return m_TeamEnum; }
            set { m_TeamEnum = value; }
        }

        private EVest m_VestEnum = EVest.Count;

        public EVest VestEnum
        {
            get { return m_VestEnum; }
            set { m_VestEnum = value; }
        }
        #endregion

        #region Team identification

        public int TeamIdentifier
        {
            get { return m_TeamId; }
            set { m_TeamId = value; }
        }

        public ITeam OpponentTeam
        {
            get { return m_OpponentTeam; }
            set { m_OpponentTeam = value; }
        }

        #endregion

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

        private bool m_IsAtHome = true;

        public bool IsLeftSide
        {
            get { return m_IsLeftSide; }
            set { m_IsLeftSide = value; }
        }

        public bool IsAtHome
        {
            get { return m_IsAtHome; }
            set { m_IsAtHome = value; }
        }

        /// <summary>
        /// Avatars failing the IsValid check are skipped entirely. For valid ones, the base
        /// registration runs before the back-reference is set.
        /// </summary>
        public override void RegisterAvatarToTeam(AvatarController avatar)
        {
            if (avatar.IsValid("RegisterAvatarToTeam.Avatar"))
            {
                base.RegisterAvatarToTeam(avatar);
                avatar.Team = this;
            }
        }
    }
}
