
namespace JalbeVio.XKInput
{
	/// <summary>
	/// A command read from one or more axes; it sends one float per axis.
	/// </summary>
	public interface ICommandAxis
	{
		EAxisMode				Mode			{ get; set; }
		int						Count			{ get; set; }
		float[]					IgnoredValue	{ get; set; }
		float[]					IgnoredRadius	{ get; set; }
		float[]					LastAxis		{ get; set; }
	}
}
