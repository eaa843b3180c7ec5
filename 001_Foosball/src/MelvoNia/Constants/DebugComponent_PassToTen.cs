/// <summary>
/// Switches of the PassToTen mode. Centers, dribbles and special skills are played.
/// </summary>
public static class DebugComponent_PassToTen
{
	public static bool CenterActive = true;
	public static bool ControllerDebugModeAvailable = false;
	public static bool DribbleActive = true;
	public static bool SpecialSkills = true;
}
