namespace JalbeVio.Sound
{
	/// <summary>
	/// AudioSource priorities for SoundManager.Play: 0 is never cut, 128 is the engine's default.
	/// </summary>
	public enum ESoundPriority
	{
		FIRSTCLASS = 0,
		NORMAL = 128
	}
}
