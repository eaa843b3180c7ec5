
namespace JalbeVio.XKInput
{
	/// <summary>
	/// A command read from a button, a key or a pad button.
	/// </summary>
	public interface ICommandButtonInput
	{
		EButtonMode				Mode		{ get; set; }
	}
}
