/// <summary>
/// Debug switches of the actors (avatars, ball, goalkeepers).
/// </summary>
public static class DebugComponent_Actor
{
	public static bool AvatarShowHasTheBall = false;
	public static bool DebugAvatar = false;
	public static bool DebugBall = false;
	public static bool DebugGoalKeeper = false;
	public static bool DebugTackle = false;
	public static bool DisplayAvatarDebug = false;
	public static bool LogCatchAndDrop = false;
}
