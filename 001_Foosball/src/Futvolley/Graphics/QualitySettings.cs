namespace Futvolley.Graphics
{
	/// <summary>
	/// The quality settings the Futvolley objects adapt to; the level itself is Unity's
	/// (UnityEngine.QualitySettings.GetQualityLevel()).
	/// </summary>
	public static class QualitySettings
	{
		/// <summary>
		/// Unity quality levels by their number: Minimum is level 0, the fastest one.
		/// </summary>
		public enum EQualityLevel
		{
			Minimum = 0,
		}
	}
}
