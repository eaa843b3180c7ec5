
namespace JalbeVio.XKInput
{
	/// <summary>
	/// A command read from keyboard axes of the input settings.
	/// </summary>
	public interface ICommandKeyAxis
	{
		EKeyAxis[]				AxisName	{ get; set; }
	}
}
