
namespace JalbeVio.XKInput
{
	/// <summary>
	/// A command read from axes of a game pad.
	/// </summary>
	public interface ICommandJoyPadAxis
	{
		EJoyPadAxis[]			AxisName	{ get; set; }
	}
}
