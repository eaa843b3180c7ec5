using System;
using JalbeVio;
using JalbeVio.Pause;
using UnityEngine;
using Xunit;

/// <summary>
/// Scene scripts the player runs: the scenery's pistons, valves and smoke pipe started in a loop
/// by its starter, the arrows' conveyor and the screen fader.
/// </summary>
public class GuiSceneScriptTests : GuiScene
{
	readonly float m_FrameTime = PlayerLoop.FrameTime;

	public override void Dispose()
	{
		PlayerLoop.FrameTime = m_FrameTime;
		base.Dispose();
	}

	static T Part<T>(Transform parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.AddComponent<ParticleSystem>();
		return go.AddComponent<T>();
	}

	static void RunUntil(float time)
	{
		while (Time.time < time) PlayerLoop.RunFrame();
	}

	[Fact]
	public void TheStarterPuffsThePistonsValvesAndPipeOnTheirTimesAndLoops()
	{
		PlayerLoop.FrameTime = 0.05f;
		UnityEngine.Random.seed = 7;
		float idle = UnityEngine.Random.Range(20f, 40f);
		UnityEngine.Random.seed = 7;

		// The scene's object, its parts wired to the starter before it wakes.
		GameObject scenery = new GameObject("Scenery");
		scenery.SetActive(false);
		scenery.AddComponent<Animation>();
		StarterScript starter = scenery.AddComponent<StarterScript>();
		starter.piston1 = Part<PistonScript>(scenery.transform, "Piston1");
		starter.piston2 = Part<PistonScript2>(scenery.transform, "Piston2");
		starter.piston3 = Part<PistonScript3>(scenery.transform, "Piston3");
		starter.vanne1 = Part<VanneRegulationScript>(scenery.transform, "Vanne1");
		starter.vanne2 = Part<VanneRegulationScript>(scenery.transform, "Vanne2");
		starter.vanne3 = Part<VanneRegulationScript>(scenery.transform, "Vanne3");
		starter.vanne4 = Part<VanneRegulationScript>(scenery.transform, "Vanne4");
		starter.p = Part<SmokePipeScript>(scenery.transform, "SmokePipe");
		scenery.SetActive(true);
		PlayerLoop.RunFrame();
		float t0 = Time.time;
		Func<Component, bool> puffing = c => c.GetComponent<ParticleSystem>().isPlaying;

		// Piston 1: first stroke's puff 54.21 % into a 2.76 s stroke after 6.13 s, for a second;
		// the second stroke is 5 % shorter. Pistons 2 and 3 start 6.6 and 7.06 s in.
		RunUntil(t0 + 7.5f);
		Assert.False(puffing(starter.piston1));
		RunUntil(t0 + 7.75f);
		Assert.True(puffing(starter.piston1));
		Assert.False(puffing(starter.piston2));
		RunUntil(t0 + 8.25f);
		Assert.True(puffing(starter.piston2));
		RunUntil(t0 + 8.75f);
		Assert.False(puffing(starter.piston1));
		Assert.True(puffing(starter.piston3));
		RunUntil(t0 + 10.5f);
		Assert.True(puffing(starter.piston1));

		// The valves puff 30 s in for 3 s; the pipe smokes 35 s in for as long as the idle lasts.
		RunUntil(t0 + 29.8f);
		Assert.False(puffing(starter.vanne4));
		RunUntil(t0 + 30.2f);
		Assert.True(puffing(starter.vanne1) && puffing(starter.vanne4));
		RunUntil(t0 + 33.2f);
		Assert.False(puffing(starter.vanne1));
		RunUntil(t0 + 35.2f);
		Assert.True(puffing(starter.p));
		// Each of piston 1's puffs ends with its stroke, so the sixteen strokes fit in the run.
		RunUntil(t0 + 38.4f);
		Assert.False(puffing(starter.piston1));
		// The run lasts 38.5 s, then it idles: the pistons do not start again at once.
		RunUntil(t0 + 38.5f + 7.75f);
		Assert.False(puffing(starter.piston1));
		RunUntil(t0 + 35f + idle - 0.2f);
		Assert.True(puffing(starter.p));
		RunUntil(t0 + 35f + idle + 0.2f);
		Assert.False(puffing(starter.p));

		// After the idle time, the scenery runs again.
		RunUntil(t0 + 38.5f + idle + 7.5f);
		Assert.False(puffing(starter.piston1));
		RunUntil(t0 + 38.5f + idle + 7.75f);
		Assert.True(puffing(starter.piston1));
	}

	[Fact]
	public void TheConveyorsLitLeftArrowsStepAlongTheRowEvenlySpacedAndWrapAtItsEnd()
	{
		PlayerLoop.FrameTime = 0.05f;

		// Six left arrows, three of them lit, and one right arrow: a row joins by the name's sixth
		// character.
		GameObject conveyor = new GameObject("Conveyor");
		conveyor.SetActive(false);
		GameObject[] left = new GameObject[6];
		for (int i = 0; i < left.Length; ++i)
		{
			left[i] = new GameObject("ArrowL" + i);
			left[i].transform.parent = conveyor.transform;
		}
		new GameObject("ArrowR0").transform.parent = conveyor.transform;
		conveyor.AddComponent<ArrowConveyor>();
		conveyor.SetActive(true);
		Func<int[]> lit = () => Array.FindAll(new[] { 0, 1, 2, 3, 4, 5 }, i => left[i].activeSelf);

		// A step every half second moves each lit arrow one on; the last one wraps to the first.
		PlayerLoop.RunFrames(15);
		Assert.Equal(new[] { 1, 3, 5 }, lit());
		PlayerLoop.RunFrames(11);
		Assert.Equal(new[] { 0, 2, 4 }, lit());
	}

	[Fact]
	public void TheFaderCoversTheScreenCallsBackOnceUncoversAndHoldsWhileTheGameIsPaused()
	{
		Child(ScreenArt("Others/ScreenFader"), "ColouredSprite", typeof(tk2dSprite));
		Start();
		ScreenFader fader = MonoBehaviourPersistantSingleton<ScreenFader>.Instance;
		tk2dSprite sprite = fader.GetComponentInChildren<tk2dSprite>();
		int called = 0;

		// One fixed step a frame, the first on the call: 0.6 s is 30 steps each way.
		fader.StartFade(ScreenFader.EFade.FadeBoth, () => called++);
		Assert.True(ScreenFader.IsFading);
		PlayerLoop.RunFrames(14);
		Assert.Equal(0.5f, sprite.color.a, 2);
		PlayerLoop.RunFrames(17);
		Assert.Equal(1, called);
		Assert.Equal(1f, sprite.color.a);
		PlayerLoop.RunFrames(40);
		Assert.Equal(0f, sprite.color.a);
		Assert.False(ScreenFader.IsFading);
		Assert.False(fader.gameObject.activeSelf);
		Assert.Equal(1, called);

		// A paused game holds a fade where it is, unless the fade is forced.
		PauseManager pause = Singleton<PauseManager>.Instance;
		pause.Pause(PauseManager.ELayer.Game);
		fader.StartFade(ScreenFader.EFade.FadeIn, 0.6f);
		PlayerLoop.RunFrames(20);
		Assert.InRange(sprite.color.a, 0f, 0.04f);
		fader.StartFade(ScreenFader.EFade.FadeIn, 0.6f, true);
		PlayerLoop.RunFrames(40);
		Assert.Equal(1f, sprite.color.a);
		Assert.True(ScreenFader.IsFading);
	}
}
