using static MelvoNia.Constants.Game;
using MelvoNia.HumanPlayer;
using Futvolley.Avatar;

namespace Futvolley.Team
{
    /// <summary>
    /// A team of AvatarControllers, holding its side, vest, opponent team and human players.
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
        #endregion
    }
}
