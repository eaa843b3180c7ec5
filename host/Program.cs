// The start: does the Unity player's part and no more. It makes the first scene's objects: the Main
// component (the scene's defaults are Main's own: Zennetro connection, no demo) and what of the scene
// the code looks up by name: the two cameras that Main registers, the orthographic one of the menus
// with its screen anchors (named after Gui.GuiManager.Anchors) and the perspective one of the fields
// with its image effects and the CameraHelper through which the match's camera follows play, and
// CoreSystems with its DebugComponent_Game (no debug switch set).
// The scene itself is engine data and is not written here. Then it runs the player loop for the
// number of frames given on the command line (300 by default). An exception thrown by a script ends
// the run with it, so a start that throws fails.
using UnityEngine;

public static class Program
{
	static void Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
		PlayerLoop.ThrowExceptions = true;
		LoadFirstScene();
		PlayerLoop.RunFrames(frames);
		Gui.GuiFSM gui = JalbeVio.Singleton<Gui.GuiManager>.Instance.GetGuiFSM;
		Debug.Log("Host: ran " + Time.frameCount + " frames; the view is " + gui.ViewFSM.CurrentState.GetType().Name
			+ ", the page " + (gui.GetCurrentState() == null ? "none" : gui.GetCurrentState().Name));
	}

	public static global::Main LoadFirstScene()
	{
		Camera gui = new GameObject("Camera2D").AddComponent<Camera>();
		gui.isOrthoGraphic = true;
		Transform anchors = new GameObject(Gui.GuiManager.Anchors.CameraAnchors.ToString(), typeof(CameraAnchors)).transform;
		anchors.parent = gui.transform;
		foreach (Gui.GuiManager.Anchors anchor in System.Enum.GetValues(typeof(Gui.GuiManager.Anchors)))
			if (anchor != Gui.GuiManager.Anchors.CameraAnchors) new GameObject(anchor.ToString()).transform.parent = anchors;
		Camera field = new GameObject("Camera3D").AddComponent<Camera>();
		field.tag = "MainCamera";
		field.gameObject.AddComponent<Bloom>();
		field.gameObject.AddComponent<DepthOfField34>();
		field.gameObject.AddComponent<CameraHelper>();
		new GameObject("CoreSystems").AddComponent<DebugComponent_Game>();
		return new GameObject("Main").AddComponent<global::Main>();
	}
}
