// Stand-in for the Bloom image effect: holds the settings the game gives it; nothing is rendered.
using UnityEngine;

public class Bloom : MonoBehaviour
{
	public float bloomIntensity = 0.5f;
	public float bloomThreshhold = 0.5f;
	public float sepBlurSpread = 2.5f;
	public int bloomBlurIterations = 2;
}
