/// <summary>
/// Debug switch of the cameras.
/// </summary>
public static class DebugComponent_Camera
{
	public static bool DisplayCameraDebug = false;
}
