/// <summary>
/// Debug switch of the Foosball mode.
/// </summary>
public static class DebugComponent_Foosball
{
	public static bool ControllerDebugModeAvailable = false;
}
