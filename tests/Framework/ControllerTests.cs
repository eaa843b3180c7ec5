using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using JalbeVio;
using JalbeVio.CameraBehaviour;
using JalbeVio.Pause;
using JalbeVio.Performance;
using UnityEngine;
using Xunit;

public class PauseAndCoroutineTests : ManagerScene
{
	/// <summary>
	/// Writes each call to a shared log. Pause returns a one-element state that the manager hands
	/// back to Resume, which is why the log reads "resumed with game state".
	/// </summary>
	class Pausable : IPausable
	{
		readonly string m_Name;
		readonly List<string> m_Log;
		public Pausable(string name, List<string> log) { m_Name = name; m_Log = log; }
		public void Register(object layer) { }
		public void Unregister() { }
		public object[] Pause(object layer) { m_Log.Add(m_Name + " paused " + layer); return new object[] { m_Name + " state" }; }
		public void Resume(object[] param, object layer) { m_Log.Add(m_Name + " resumed with " + param[0]); }
	}

	[Fact]
	public void ALayerPausesItsObjectsOnceOnlyItsControllerResumesItAndClearKeepsPersistentOnes()
	{
		PauseManager pause = Singleton<PauseManager>.Instance;
		List<string> log = new List<string>();
		Pausable game = new Pausable("game", log), gui = new Pausable("gui", log), kept = new Pausable("kept", log);
		pause.RegisterObject(game, PauseManager.ELayer.Game);
		// The log below holds a single pause for game despite this second registration and the
		// second Pause call.
		pause.RegisterObject(game, PauseManager.ELayer.Game);
		pause.RegisterObject(gui, PauseManager.ELayer.GUI);
		// kept is registered with the persistent flag under a string layer, which appears in its
		// log line as "Cinematic".
		pause.RegisterObject(kept, "Cinematic", true);

		pause.Pause(PauseManager.ELayer.Game, 5);
		pause.Pause(PauseManager.ELayer.Game, 6);
		Assert.True(pause.IsPaused(game));
		Assert.False(pause.IsPaused(gui));
		// The controller that first paused the layer, 5, stays active; the later 6 does not take
		// over.
		Assert.Equal(5, pause.GetActiveController());
		// A resume from any controller other than 5 leaves the layer paused; only 5's resume
		// releases it and adds the resume line to the log.
		pause.Resume(PauseManager.ELayer.Game, 7);
		Assert.True(pause.IsLayerPaused(PauseManager.ELayer.Game));
		pause.Resume(PauseManager.ELayer.Game, 5);

		// After Clear only the persistent registration survives, so PauseAll pauses kept alone and
		// game is no longer registered.
		pause.Clear();
		pause.PauseAll();
		Assert.Equal(new[] { "game paused Game", "game resumed with game state", "kept paused Cinematic" }, log);
		Assert.False(pause.IsRegistered(game, null));
		Assert.Equal(1, pause.CountRegistration(kept, null));
	}

	/// <summary>
	/// Endless coroutine that calls tick and then waits one frame, so the tick count equals the
	/// number of steps run.
	/// </summary>
	static IEnumerator Ticks(Action tick)
	{
		while (true)
		{
			tick();
			yield return null;
		}
	}

	[Fact]
	public void CoroutinesRunUnderAReferenceThatStopsOrRestartsThemAll()
	{
		CoroutineManager coroutines = Singleton<CoroutineManager>.Instance;
		int ticks = 0, others = 0;
		// Each coroutine runs its first step as it starts and one more per frame, so after two
		// frames each has ticked three times: the two tickers give 6 and the other gives 3.
		coroutines.StartCoroutine(Ticks(() => ticks++), "ticker");
		coroutines.StartCoroutine(Ticks(() => ticks++), "ticker");
		coroutines.StartCoroutine(Ticks(() => others++), "other");
		PlayerLoop.RunFrames(2);
		Assert.Equal(6, ticks);
		Assert.Equal(3, others);

		// Stopping a reference ends every coroutine under it and returns true; an unknown
		// reference returns false.
		Assert.True(coroutines.StopCoroutine("ticker"));
		Assert.False(coroutines.StopCoroutine("nobody"));
		// The true flag restarts the reference. The old "other" coroutine stops before its next
		// tick, so others stays at 3, while the new one adds 10 three times, taking ticks from 6
		// to 36.
		coroutines.StartCoroutine(Ticks(() => ticks += 10), "other", true);
		PlayerLoop.RunFrames(2);
		Assert.Equal(36, ticks);
		Assert.Equal(3, others);
		Assert.Equal(2, coroutines.GameObject.GetComponents<IxteFen>().Length);
	}

	class Sail : IWindable
	{
		public readonly List<float> m_Forces = new List<float>();
		public readonly List<Vector3> m_Directions = new List<Vector3>();
		public void UpdateWind(float force) { m_Forces.Add(force); }
		public void ComputeValueVector(Vector3 direction) { m_Directions.Add(direction); }
	}

	[Fact]
	public void TheWindRampsItsForceToEveryRegisteredObjectAndSendsNewDirections()
	{
		// A fixed seed makes the wind's random choices repeat from run to run.
		UnityEngine.Random.seed = 3;
		WindManager wind = Singleton<WindManager>.Instance;
		wind.m_Patterns = new[] { WindManager.EPatternName.WindRise };
		Sail sail = new Sail();
		wind.Register(sail);
		Drive(wind);
		Assert.Equal(1, sail.m_Directions[0].magnitude, 4);

		// One force is sent per frame, so 720 frames give 720 values, and over the last 60 of them
		// the ramped force stays between 7.5 and 9.
		PlayerLoop.RunFrames(720);
		Assert.Equal(720, sail.m_Forces.Count);
		for (int i = 660; i < 720; ++i) Assert.InRange(sail.m_Forces[i], 7.5f, 9f);

		wind.m_Patterns = new[] { WindManager.EPatternName.ChangeWindDirection };
		PlayerLoop.RunFrames(150);
		Assert.True(sail.m_Directions.Count > 10);
		Assert.Equal(1, sail.m_Directions[sail.m_Directions.Count - 1].magnitude, 4);
		wind.UnRegister(sail);
		// After UnRegister the next frame sends no force, so the count stays at 720 + 150 = 870.
		PlayerLoop.RunFrame();
		Assert.Equal(870, sail.m_Forces.Count);
	}
}

public class CameraControllerTests : ManagerScene
{
	/// <summary>
	/// Captured before the constructor points Resources.RootPath at the test folder, so Dispose can
	/// put it back.
	/// </summary>
	readonly string m_PreviousRoot = Resources.RootPath;

	/// <summary>
	/// Writes a Config.xml with CameraSmoothCoef 0.5 under the persistent data path, makes that
	/// folder the resource root and constructs Config so it reads this file. The smoothing
	/// assertion below depends on the 0.5.
	/// </summary>
	public CameraControllerTests()
	{
		string root = Path.Combine(Application.persistentDataPath, "Resources");
		Directory.CreateDirectory(Path.Combine(root, "Config"));
		File.WriteAllText(Path.Combine(root, "Config", "Config.xml"), "<Config><Property Name=\"CameraSmoothCoef\" Value=\"0.5\"/></Config>");
		Resources.RootPath = root;
		new Config();
	}

	public override void Dispose()
	{
		Resources.RootPath = m_PreviousRoot;
		// The next user of Config reads its own file again.
		typeof(Config).GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		// PlayerPrefs outlive the test, so the F1 preset keys are deleted here.
		PlayerPrefs.DeleteKey("F1Pos");
		PlayerPrefs.DeleteKey("F1Rot");
		base.Dispose();
	}

	static Camera Cam(string name)
	{
		return new GameObject(name).AddComponent<Camera>();
	}

	[Fact]
	public void TheFirstCameraIsCurrentAMaskChangeWaitsForItsRevertAndMovesScaleWithFrameTime()
	{
		CameraManager cameras = Singleton<CameraManager>.Instance;
		Camera main = Cam("Main"), side = Cam("Side");
		cameras.RegisterCamera3D("main", main);
		cameras.RegisterCamera3D("side", side);
		// Reusing the name "main" does not replace the first camera, which stays current.
		cameras.RegisterCamera3D("main", side);
		Assert.Same(main, cameras.Camera3D);
		Assert.Same(main, cameras.GetCamera3D("main"));
		Assert.Same(cameras.GameObject.transform, side.transform.parent);

		cameras.ChangeCullingMask3D(1);
		// A second mask change made before a revert is ignored, so main keeps mask 1; the revert
		// then restores -1, every layer.
		cameras.ChangeCullingMask3D(2);
		Assert.Equal(1, main.cullingMask);
		cameras.RevertCullingMask3D();
		Assert.Equal(-1, main.cullingMask);
		Assert.False(cameras.ShouldRevertCullingMask3D());

		Assert.True(cameras.IsOnScreen3D(new Vector3(0, 0, 5)));
		Assert.False(cameras.IsOnScreen3D(new Vector3(100, 0, 5)));
		// Runs one frame so the smoothing step has a frame time. The move is target × coefficient
		// × deltaTime / 0.016, here 10 × 0.5 × (1/60) / 0.016 ≈ 5.21 along z.
		PlayerLoop.RunFrame();
		cameras.SetSmoothedPosition3D(new Vector3(0, 0, 10));
		Assert.Equal(10 * 0.5f * (1f / 60f) / 0.016f, main.transform.localPosition.z, 3);

		cameras.UnregisterCamera3D("main");
		// With no current camera, IsOnScreen3D answers true even for the point that was off screen
		// before.
		Assert.Null(cameras.Camera3D);
		Assert.True(cameras.IsOnScreen3D(new Vector3(100, 0, 5)));
	}

	[Fact]
	public void ASmoothedEulerTurnTakesTheShortWayAcrossZero()
	{
		CameraManager cameras = Singleton<CameraManager>.Instance;
		Camera main = Cam("Main");
		cameras.RegisterCamera3D("main", main);
		// Going from 350° to 10°, the short path crosses 0. After this step the angle sits at 0,
		// halfway along that 20° path, not swinging back through 180.
		cameras.SetImmediateOrientation3D(new Vector3(0, 350, 0));

		PlayerLoop.RunFrame();
		cameras.SetSmoothedOrientation3D(new Vector3(0, 10, 0), 0.48f);
		Assert.Equal(0, Mathf.DeltaAngle(0, main.transform.localEulerAngles.y), 2);
	}

	[Fact]
	public void AScreenshotRendersIntoATextureOfTheAskedSizeAndGivesCamerasTheirTargetBack()
	{
		ScreenshotManager shots = Singleton<ScreenshotManager>.Instance;
		Camera cam = Cam("Cam");
		RenderTexture own = new RenderTexture(8, 8, 24);
		cam.targetTexture = own;
		Assert.Null(shots.GetPNG());

		// The texture matches the asked 4 × 2, the camera gets its own RenderTexture back, and the
		// PNG data starts with the standard PNG signature.
		shots.TakeScreenshot(4, 2);
		Texture2D first = shots.Texture;
		Assert.Equal(new[] { 4, 2 }, new[] { first.width, first.height });
		Assert.Same(own, cam.targetTexture);
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new ArraySegment<byte>(shots.GetPNG(), 0, 4));
		// The same size reuses the existing texture; a new size allocates a new one.
		shots.TakeScreenshot(4, 2);
		Assert.Same(first, shots.Texture);
		shots.TakeScreenshot(8, 8);
		Assert.NotSame(first, shots.Texture);

		shots.ClearTextures();
		Assert.Null(shots.GetPNG());
	}

	[Fact]
	public void AFlyCameraMovesWithTheArrowsLocksOnRightClickAndJumpsToItsPresets()
	{
		FlyCamera fly = new GameObject("Fly").AddComponent<FlyCamera>();
		PlayerLoop.RunFrame();
		// The up arrow moves the camera 25 units along z in a second. With shift also held, the
		// next second adds only 12.5, which gives 37.5.
		Hold(true, KeyCode.UpArrow);
		PlayerLoop.RunFrames(60);
		Hold(true, KeyCode.LeftShift);
		PlayerLoop.RunFrames(60);
		Assert.Equal(25 + 12.5f, fly.transform.position.z, 2);

		Hold(false, KeyCode.UpArrow, KeyCode.LeftShift);
		// Ctrl+F1 held for one frame stores the current spot, z = 37.5, as the F1 preset. Another
		// second of up arrow then reaches 62.5.
		Hold(true, KeyCode.LeftControl, KeyCode.F1);
		PlayerLoop.RunFrame();
		Hold(false, KeyCode.LeftControl, KeyCode.F1);
		Hold(true, KeyCode.UpArrow);
		PlayerLoop.RunFrames(60);
		Assert.Equal(62.5f, fly.transform.position.z, 2);

		// While F1 is held, the camera is back at the stored 37.5 even though the arrow is still
		// held.
		Hold(true, KeyCode.LeftShift, KeyCode.F1);
		PlayerLoop.RunFrames(30);
		Assert.Equal(37.5f, fly.transform.position.z, 2);
		// With the right mouse button also held, the camera leaves the preset and moves on past
		// 40.
		Input.SetMouseButton(1, true);
		PlayerLoop.RunFrames(30);
		Assert.True(fly.transform.position.z > 40);
	}

	static void Hold(bool held, params KeyCode[] keys)
	{
		foreach (KeyCode key in keys) Input.SetKey(key, held);
	}
}

public class UpdateControllerTests : StandInScene
{
	/// <summary>
	/// Calls check the given number of times, running a frame before each call when frames is set,
	/// and spells the answers as T or F. So "TFFT" means the first and fourth calls passed.
	/// </summary>
	static string Pattern(Func<bool> check, int calls, bool frames = false)
	{
		string pattern = "";
		for (int i = 0; i < calls; ++i)
		{
			if (frames) PlayerLoop.RunFrame();
			pattern += check() ? "T" : "F";
		}
		return pattern;
	}

	[Fact]
	public void ThrottlesLetOneCallThroughEachIntervalAndAChangedSettingForcesOne()
	{
		// An interval of 3 passes the first call and then every third.
		UpdateController everyThird = new UpdateController(UpdateController.EControllerMode.FrameInterval, 3);
		Assert.Equal("TFFTFFT", Pattern(everyThird.CanUpdate, 7));
		// With frames of 1/60 s, 20 updates a second means one per 3 frames, giving the same
		// pattern as above.
		UpdateController twentyPerSecond = new UpdateController(UpdateController.EControllerMode.Framerate, 20);
		Assert.Equal("TFFTFFT", Pattern(twentyPerSecond.CanUpdate, 7, true));
		// Changing the rate lets the next call through. After that, 10 a second needs 6 frames,
		// more than the 5 calls left.
		twentyPerSecond.Parameter = 10;
		Assert.Equal("TFFFFF", Pattern(twentyPerSecond.CanUpdate, 6, true));

		// A count of 3 passes on every third call, not on the first. With UseControl off, every
		// call passes.
		CountedUpdate counted = new CountedUpdate(3);
		Assert.Equal("FFTFFT", Pattern(counted.CanUpdate, 6));
		counted.UseControl = false;
		Assert.Equal("TTT", Pattern(counted.CanUpdate, 3));

		// 0.5 s passes after 30 frames. 18 frames later it is still shut, and 13 more (31 since
		// the last pass) open it again.
		TimedUpdate timed = new TimedUpdate(0.5f);
		Assert.False(timed.CanUpdate());
		PlayerLoop.RunFrames(30);
		Assert.True(timed.CanUpdate());
		PlayerLoop.RunFrames(18);
		Assert.False(timed.CanUpdate());
		PlayerLoop.RunFrames(13);
		Assert.True(timed.CanUpdate());
	}
}
