using static MelvoNia.Constants.Game;
using MelvoNia.HumanPlayer;
using Jokgu.Avatar;

namespace Jokgu.Team
{
    /// <summary>
    /// Team of AvatarControllers for the foot-volleyball game: side, opponent, vest, identifier
    /// and human players.
    /// </summary>
    public interface ITeam : Sports.Team.ITeam<AvatarController>
    {
        #region Setter/Getter
        ETeam TeamEnum { get; }
        EVest VestEnum { get; }
        int TeamIdentifier { get; }
        ITeam OpponentTeam { get; set; }
        HumanPlayer<AvatarController, ITeam>[] HumanPlayer { get; }
        bool IsLeftSide { get; }
        /// <summary>
        /// True while one of the team's avatars has the ball.
        /// </summary>
        bool HasTheBall { get; }
        #endregion
    }
}
