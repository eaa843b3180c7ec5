
namespace JalbeVio.XKInput
{
	/// <summary>
	/// A command read from a button of a game pad.
	/// </summary>
	public interface ICommandJoyPadButton
	{
		EJoyPadButton			ButtonName	{ get; set; }
	}
}
