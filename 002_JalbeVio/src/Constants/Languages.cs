namespace JalbeVio.Constants
{
	/// <summary>
	/// The language names that Localization.GetLanguage returns and LoadLanguage takes beside the
	/// SystemLanguage names: the Spanish variants have files of their own.
	/// </summary>
	public static class Languages
	{
		public const string Argentinian = "Argentinian";
		public const string NeutroSpanish = "NeutroSpanish";
		public const string Portuguese = "Portuguese";
		public const string Spanish = "Spanish";
		public const string Italian = "Italian";
	}
}
