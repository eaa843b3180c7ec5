namespace Jokgu
{
	/// <summary>
	/// Unity quality levels by their number (UnityEngine.QualitySettings.GetQualityLevel()): LOW is
	/// level 0, the fastest one, used by old devices.
	/// </summary>
	public enum EQualityLevel
	{
		LOW = 0,
	}
}
