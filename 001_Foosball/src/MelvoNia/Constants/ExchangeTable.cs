namespace MelvoNia.Constants.ExchangeTable
{
	/// <summary>
	/// The menu pages a view can come back to.
	/// </summary>
	public enum EGuiPagesId
	{
		SplashScreen = 0,
		MainPage,
		SelectGame,
		StoryMode,
		PanYQueso,
	}

	/// <summary>
	/// Keys of the choices the menus hand over to the game through the exchange table.
	/// </summary>
	/// <remarks>
	/// Keys read as "first key + team index" come in pairs: the key of the second team directly
	/// follows the key of the first one.
	/// </remarks>
	public enum ESelection_Key
	{
		// Players
		HumanPlayersCount = 0,
		PlayersSide,
		PlayersController,
		PlayersControllerIdx,
		TeamPlayerCount,
		FirstPlayer,
		SecondPlayer,

		// Teams
		Team0,
		Team1,
		TeamRed,
		TeamBlue,
		PanYTeam1,
		PanYTeam2,
		TeamAtHome,
		NoneTeam0,
		NoneTeam1,
		UsingCustomTeam0,
		UsingCustomTeam1,
		UsingPanYQuesoTeam0,
		UsingPanYQuesoTeam1,
		TeamsFromPanYQueso,
		Team0Keys,
		Team1Keys,
		Team1Composition,
		Team2Composition,
		UltimateComposition1,
		UltimateComposition2,
		Team1Stats,
		Team2Stats,
		AvatarTypes,

		// Match
		Field,
		DifficultyEnum,
		DifficultyValue,
		Handicap,
		ValuesToReach,
		IsStoryMode,
	}

	/// <summary>
	/// Keys of the menu state kept in the exchange table.
	/// </summary>
	public enum EMenu_Key
	{
		GameMode = 0,
	}
}
