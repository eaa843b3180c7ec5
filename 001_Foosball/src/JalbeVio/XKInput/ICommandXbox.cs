
namespace JalbeVio.XKInput
{
	/// <summary>
	/// A command read from a button of an Xbox pad.
	/// </summary>
	public interface ICommandXbox
	{
		EXboxButton				ButtonName	{ get; set; }
	}
}
