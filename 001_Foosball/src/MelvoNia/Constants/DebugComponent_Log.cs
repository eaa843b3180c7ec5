/// <summary>
/// Debug switches of the Logger, read once at start-up.
/// </summary>
public static class DebugComponent_Log
{
	public static bool ErrorLogEnabled = true;
	public static bool WarningLogEnabled = true;
}
