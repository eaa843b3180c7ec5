// Stand-in for the Steam library's interface: Steam is never initialized here, so no achievement is
// found, set or cleared and no stats are stored (every call answers false).
public static class SteamInterface
{
	public static readonly SteamStats Stats = new SteamStats();
}

public class SteamStats
{
	public bool GetAchievement(string name, out bool achieved)
	{
		achieved = false;
		return false;
	}

	public bool SetAchievement(string name) { return false; }

	public bool ClearAchievement(string name) { return false; }

	public bool StoreStats() { return false; }
}
