
namespace JalbeVio.XKInput
{
	/// <summary>
	/// A command read from a button of a PlayStation pad.
	/// </summary>
	public interface ICommandPlayStation
	{
		EPlayStationButton		ButtonName	{ get; set; }
	}
}
