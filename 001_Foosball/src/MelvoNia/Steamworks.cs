/// <summary>
/// The game's Steam layer. Main switches it on in the Steam connection mode; the views and the
/// lock table then wait for, or skip, what needs Steam. Steam is never initialized here: nothing
/// starts it, so IsInitialized stays false and no Steam reward or achievement is handed out.
/// </summary>
public static class Steamworks
{
	private static bool s_IsEnabled = false;
	private static bool s_IsInitialized = false;

	/// <summary>
	/// True when the game runs in the Steam connection mode.
	/// </summary>
	public static bool IsEnabled
	{
		get { return s_IsEnabled; }
		set { s_IsEnabled = value; }
	}

	/// <summary>
	/// True once Steam has started.
	/// </summary>
	public static bool IsInitialized
	{
		get { return s_IsInitialized; }
	}
}
