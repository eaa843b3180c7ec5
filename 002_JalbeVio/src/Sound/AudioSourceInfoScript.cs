using UnityEngine;

namespace JalbeVio.Sound
{
	/// <summary>
	/// Marks the objects that AudioElement makes to carry its AudioSource, so they can be told apart
	/// in the scene. It holds nothing.
	/// </summary>
	public class AudioSourceInfoScript : MonoBehaviour
	{
	}
}
