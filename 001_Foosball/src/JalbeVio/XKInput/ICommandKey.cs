using UnityEngine;

namespace JalbeVio.XKInput
{
	/// <summary>
	/// A command read from a keyboard key.
	/// </summary>
	public interface ICommandKey
	{
		KeyCode					KeyCode		{ get; set; }
	}
}
