namespace Gui
{
	/// <summary>
	/// Names under which GUI states are registered in the GuiFSM (GuiFSM.GetState(string)).
	/// </summary>
	public enum EGuiName
	{
		FooterLegendSelectPlayers,
	}
}
