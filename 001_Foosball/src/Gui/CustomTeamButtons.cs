namespace Gui
{
	using MelvoNia;

	/// <summary>
	/// Represents the button in the custom team about the spirit, custom dribble and special.
	/// </summary>
	public class CustomTeamButtons : ButtonLauncher
	{
		/// <summary>
		/// Activates the custom dribble and special.
		/// </summary>
		private void ActivateCustomDribbleAndSpecial()
		{
			// Controller timers are reset before the state changes, so the press does not carry
			// over into the new state.
			this.OnButton();
			s_GuiFsm.ActivateState(new GuiTeamCustomDribbleAndSpecial());
		}

		/// <summary>
		/// Activates the custom spirit.
		/// </summary>
		private void ActivateCustomSpirit()
		{
			this.OnButton();
			s_GuiFsm.ActivateState(new GuiTeamCustomSpirit());
		}
	}
}
