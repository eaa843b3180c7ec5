/// <summary>
/// Debug switch of the Metegol mode.
/// </summary>
public static class DebugComponent_Metegol
{
	/// <summary>
	/// Fouls are whistled. Off, the foul rules and their events are not registered.
	/// </summary>
	public static bool FoulActive = true;
}
