
namespace JalbeVio.XKInput
{
	/// <summary>
	/// A command read from a button of the input settings, by its name.
	/// </summary>
	public interface ICommandButton
	{
		string					ButtonName	{ get; set; }
	}
}
