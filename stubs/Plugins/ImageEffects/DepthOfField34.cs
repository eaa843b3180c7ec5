// Stand-in for the DepthOfField34 image effect: holds the settings the game gives it; nothing is rendered.
using UnityEngine;

public class DepthOfField34 : MonoBehaviour
{
	public float focalPoint = 1f;
	public float smoothness = 0.5f;
	public float focalSize = 0f;
}
