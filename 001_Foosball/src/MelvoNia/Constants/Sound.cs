namespace MelvoNia.Constants.Sound
{
	/// <summary>
	/// Names of the sounds that the field events play, as SoundManager.Play finds their clips.
	/// </summary>
	public static class EventSoundsKeys
	{
		public const string UnibrowniesBFMPass = "Unibrownies_BFMPass";
	}
}
