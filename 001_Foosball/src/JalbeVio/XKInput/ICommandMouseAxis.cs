
namespace JalbeVio.XKInput
{
	/// <summary>
	/// A command read from mouse axes of the input settings.
	/// </summary>
	public interface ICommandMouseAxis
	{
		EMouseAxis[]			AxisName	{ get; set; }
	}
}
