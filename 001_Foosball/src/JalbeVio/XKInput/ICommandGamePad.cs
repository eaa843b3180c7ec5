
namespace JalbeVio.XKInput
{
	/// <summary>
	/// A command read from one of the game pads.
	/// </summary>
	public interface ICommandGamePad
	{
		EPadIndex				Pad			{ get; set; }
	}
}
