/// <summary>
/// Debug switches of the menus.
/// </summary>
public static class DebugComponent_GUI
{
	public static bool DebugGUI = false;
	/// <summary>
	/// Handed to LockTableManager.FakeUnlock at start-up. It stays false: the lock table keeps
	/// its locks.
	/// </summary>
	public static bool FakeUnlock = false;
	/// <summary>
	/// Set, the mini-games are locked and their unlock is hidden in the story mode.
	/// </summary>
	public static bool NoMiniGamesBuildFeature = false;
	/// <summary>
	/// Seconds the splash screen waits before it accepts Start.
	/// </summary>
	public static float SplashScreenTime = 2f;
}
