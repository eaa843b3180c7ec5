using UnityEngine;

using JalbeVio.Sound;

namespace JalbeVio
{
	/// <summary>
	/// Plays the sounds an object owns (an avatar's voices and impacts), attached to a transform;
	/// curve event detectors play their sound effects through it.
	/// </summary>
	public interface ISounds
	{
		AudioElement PlaySound( object sound, bool random, float pitch, Transform parent );
	}
}
