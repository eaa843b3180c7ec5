using JalbeVio;

using static MelvoNia.Constants.Game;

/// <summary>
/// The game component of the CoreSystems object. The menus write the chosen mode into its
/// m_GameMode; GameMode reads it back, Foosball while no such component is awake.
/// </summary>
public class DebugComponent_Game : DebugComponent<DebugComponent_Game>
{
	public EGameMode m_GameMode = EGameMode.Foosball;

	/// <summary>
	/// The field played when none was chosen.
	/// </summary>
	public static ETeam Field = ETeam.DefaultTeam;
	public static bool ForceCutscene = false;
	public static bool NoCutsceneInStoryMode = false;
	/// <summary>
	/// Preset of human players, applied only by the debug path of the player selection.
	/// </summary>
	public static Gui.GuiSelectPlayers.EPlayerConfigCases PlayersConfiguration = Gui.GuiSelectPlayers.EPlayerConfigCases.NoPlayer;

	public static EGameMode GameMode
	{
		get { return ( s_Instance != null ) ? s_Instance.m_GameMode : EGameMode.Foosball; }
	}
}
