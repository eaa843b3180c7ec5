using static MelvoNia.Constants.Game;
using MelvoNia.HumanPlayer;
using Jokgu.Avatar;

namespace Jokgu.Team
{
    /// <summary>
    /// Team of AvatarControllers for the foot-volleyball game: side, home flag, opponent, vest,
    /// identifier and human players.
    /// </summary>
    public interface ITeam : Sports.Team.ITeam<AvatarController>
    {
        #region Setter/Getter
        ETeam TeamEnum { get; set; }
        EVest VestEnum { get; set; }
        int TeamIdentifier { get; set; }
        ITeam OpponentTeam { get; set; }
        HumanPlayer<AvatarController, ITeam>[] HumanPlayer { get; set; }
        bool IsLeftSide { get; set; }
        bool IsAtHome { get; set; }
        /// <summary>
        /// True while one of the team's avatars has the ball.
        /// </summary>
        bool HasTheBall { get; }
        #endregion
    }
}
