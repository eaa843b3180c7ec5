using static MelvoNia.Constants.Game;
using MelvoNia.HumanPlayer;
using Futvolley.Avatar;

namespace Futvolley.Team
{
    /// <summary>
    /// A team of AvatarControllers, holding its side, home flag, opponent team and human players.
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
        #endregion
    }
}
