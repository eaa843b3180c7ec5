// Stand-in for the Unity engine: the screen (size, resolutions, full screen, cursor) and the device facts.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	// The window the player draws in; the host may set its size. No display is opened.
	public static class Screen
	{
		static Resolution[] s_Resolutions;

		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static bool fullScreen { get; set; }
		public static bool showCursor { get; set; } = true;
		public static bool lockCursor { get; set; }

		public static Resolution currentResolution
		{
			get { return new Resolution { width = width, height = height }; }
		}

		// The modes the display offers: the current one unless the host gives others.
		public static Resolution[] resolutions
		{
			get { return s_Resolutions != null ? (Resolution[])s_Resolutions.Clone() : new Resolution[] { currentResolution }; }
			set { s_Resolutions = value; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public static class SystemInfo
	{
		public static DeviceType deviceType { get; set; } = DeviceType.Desktop;
		public static string graphicsDeviceVendor { get; set; } = "";
	}
}
