
namespace JalbeVio.XKInput
{
	/// <summary>
	/// A command read from a mouse button.
	/// </summary>
	public interface ICommandMouseButton
	{
		EMouseButton			ButtonId	{ get; set; }
	}
}
