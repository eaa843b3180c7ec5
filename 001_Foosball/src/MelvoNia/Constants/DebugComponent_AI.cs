using static MelvoNia.Constants.Game;

/// <summary>
/// Debug switches of the artificial intelligence. The Ai plays by default; the display switches
/// draw its internal state and are off.
/// </summary>
public static class DebugComponent_AI
{
	/// <summary>
	/// Field players are driven by the Ai. Off, only the goalkeepers can still be, through
	/// AiEnabledGoalkeeper.
	/// </summary>
	public static bool AiEnabled = true;
	public static bool AiEnabledGoalkeeper = false;
	public static bool BallHolderLogEnabled = false;

	/// <summary>
	/// Difficulty used when the menus chose none: the config key "Difficulty_" plus this name.
	/// Count takes OverrideDifficultyTeam instead.
	/// </summary>
	public static EDifficulty Difficulty = EDifficulty.Medium;
	public static float OverrideDifficultyTeam = 0f;

	public static bool DisplayAiDebug = false;
	public static bool DisplayAiInterface = false;
	public static bool DisplayAiPost = false;
	public static bool DisplayAiSteering = false;
	public static bool DisplayAiTeam = false;
	/// <summary>
	/// Index of the avatar whose state machine is drawn; 0 draws none.
	/// </summary>
	public static int DisplayAvatarFSM = 0;
	public static bool DisplayAvatarInformations = false;
	public static bool DisplayAvatarStateGizmos = false;
	public static bool DisplayAvatarStats = false;
	public static bool DisplayBritetix = false;
	public static bool DisplayFabsther = false;
	public static bool DisplayGoal = false;
	public static bool DisplayHomePosition = false;
	/// <summary>
	/// Avatars jump to their home position instead of running there.
	/// </summary>
	public static bool InstantReplacement = false;
}
