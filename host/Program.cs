// The start: does the Unity player's part and no more. It makes the first scene's object with the Main
// component (the scene's defaults are Main's own: Zennetro connection, no demo) and runs the player
// loop for the number of frames given on the command line (300 by default).
using UnityEngine;

static class Program
{
	static void Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
		GameObject scene = new GameObject("Main");
		scene.AddComponent<global::Main>();
		PlayerLoop.RunFrames(frames);
		Debug.Log("Host: ran " + Time.frameCount + " frames");
	}
}
