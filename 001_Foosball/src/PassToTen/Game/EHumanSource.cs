namespace PassToTen.Game
{
    /// <summary>
    /// Keyboard code of a human player as the select-players page stores it in the exchange table
    /// (PlayersController): 0 for a pad, then one value per keyboard layout.
    /// </summary>
    public enum EHumanSource
    {
        Keyboard1 = 1,
        Keyboard2 = 2,
        Keyboard1Only = 3,
    }
}
