namespace MelvoNia.Constants.Gui
{
	/// <summary>
	/// Parts of the names of the menu buttons. A button object is named by its prefix, as given
	/// by AsString(), followed by its name: "Button_Loading".
	/// </summary>
	public enum EButtons
	{
		Button = 0,
		Button_Loading,
		Loading,
		Attack,
		Defense,
	}

	/// <summary>
	/// Prefixes that start the names of the screen objects.
	/// </summary>
	public enum EScreenSeparator
	{
		Button = 0,
	}

	/// <summary>
	/// Fixed texts of the menus: NA marks a text that is not available.
	/// </summary>
	public enum EGUIResources
	{
		NA = 0,
		Warning,
		InvalidButton1,
	}

	public static class GuiExtensions
	{
		/// <summary>
		/// The name as a prefix: EButtons.Button gives "Button_".
		/// </summary>
		public static string AsString(this EButtons button)
		{
			return button.ToString() + "_";
		}

		/// <summary>
		/// The name as a prefix: EScreenSeparator.Button gives "Button_".
		/// </summary>
		public static string AsString(this EScreenSeparator separator)
		{
			return separator.ToString() + "_";
		}
	}
}
