using static MelvoNia.Constants.Game;

namespace PassToTen.Game
{
    /// <summary>
    /// What drives a player of the match. AI is the update priority of the avatars' AI agents (the
    /// teams' AI runs one level above it, so the AI manager is configured with two levels);
    /// Defensive and Offensive are the human player's controller slots, the same as
    /// EPlayerController (slot 0 is the menu controller).
    /// </summary>
    public enum ESelectPlayer
    {
        AI = 0,
        Defensive = EPlayerController.Defensive,
        Offensive = EPlayerController.Offensive,
    }
}
