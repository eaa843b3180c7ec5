/*
 * Tests SoundManager playback by stepping the player loop. The fixture adds an "Sfx" group, maps
 * "Kick" to a resource path and drives the manager. The tests then assert on the state of audio
 * elements after frames for playing, layer pausing and fades.
 */
using JalbeVio;
using JalbeVio.Pause;
using JalbeVio.Sound;
using UnityEngine;
using Xunit;

public class SoundTests : ManagerScene
{
	readonly SoundManager m_Sound;

	public SoundTests()
	{
		m_Sound = Singleton<SoundManager>.Instance;
		m_Sound.AddGroup("Sfx");
		m_Sound.AddClipPath("Kick", "FrameworkTestsSounds/Kick");
		Drive(m_Sound);
	}

	[Fact]
	public void AClipPlaysInItsGroupAndIsDroppedWhenItEndsOrStops()
	{
		AudioGroup group = m_Sound.GetAudioGroup("Sfx");
		group.Volume = 0.5f;
		// The looped element takes the group's 0.5 volume when played; the later change to 0.8
		// reaches its source after the next frame.
		AudioElement looped = m_Sound.Play("Kick", "Sfx", null, loop: true);
		AudioElement once = m_Sound.Play("Kick", null, null);
		AudioSource onceSource = once.Source;

		Assert.Equal("Kick", looped.Clip.name);
		Assert.Same(group.PlayingRoot, looped.GameObject.transform.parent);
		Assert.Equal(0.5f, looped.Volume);
		Assert.Null(m_Sound.Play("Missing", null, null));
		group.Volume = 0.8f;

		PlayerLoop.RunFrame();
		Assert.True(looped.IsPlaying);
		Assert.Equal(0.8f, looped.SourceVolume);
		// The one-shot has ended by the next frame, its object is destroyed and its source no
		// longer maps to an element.
		Assert.False(once.GameObject);
		Assert.Null(m_Sound.GetExistingAudioElement(onceSource));

		m_Sound.Stop(looped);
		Assert.False(looped.GameObject);
		Assert.Null(m_Sound.GetExistingAudioElement(looped.Source));
	}

	[Fact]
	public void PausingALayerPausesOnlyItsPlayingSoundsAndResumeRestartsThem()
	{
		PauseManager pause = Singleton<PauseManager>.Instance;
		AudioGroup group = m_Sound.GetAudioGroup("Sfx");
		AudioElement game = m_Sound.Play("Kick", "Sfx", PauseManager.ELayer.Game, loop: true);
		AudioElement gui = m_Sound.Play("Kick", "Sfx", PauseManager.ELayer.GUI, loop: true);
		// A new element is loaded but not played, and it stays under LoadedRoot through the pause
		// and the resume.
		AudioElement waiting = m_Sound.GetNewAudioElement("Kick", "Sfx", PauseManager.ELayer.Game);

		pause.Pause(PauseManager.ELayer.Game);
		PlayerLoop.RunFrame();
		Assert.False(game.IsPlaying);
		Assert.Same(group.PausedRoot, game.GameObject.transform.parent);
		Assert.True(gui.IsPlaying);

		// Resume restarts Game-layer sounds at once, with no frame run, and moves them back under
		// PlayingRoot.
		pause.Resume(PauseManager.ELayer.Game, (int)PauseManager.EPauseController.AnyController);
		Assert.True(game.IsPlaying);
		Assert.Same(group.PlayingRoot, game.GameObject.transform.parent);
		Assert.False(waiting.IsPlaying);
		Assert.Same(group.LoadedRoot, waiting.GameObject.transform.parent);
	}

	[Fact]
	public void FadesFollowThePlayPositionOrTheirOwnTimerAndAFadeOutStops()
	{
		AudioElement music = m_Sound.Play("Kick", null, null, fadeIn: 2, loop: true);
		AudioElement jingle = m_Sound.Play("Kick", null, null, loop: true);
		m_Sound.FadeIn(jingle, 1);

		// At 1/60 s a frame, 30 frames are 0.5 s: music is at 0.5 / 2 = 0.25 and jingle at 0.5 / 1
		// = 0.5; 31 more frames pass jingle's second, so its fade ends at 1.
		PlayerLoop.RunFrames(30);
		Assert.Equal(0.25f, music.SourceVolume, 2);
		Assert.Equal(0.5f, jingle.SourceVolume, 2);
		PlayerLoop.RunFrames(31);
		Assert.Equal(1, jingle.SourceVolume);
		Assert.False(jingle.Fading);

		m_Sound.FadeOut(jingle, 0.5f);
		// Fifteen frames, 0.25 s, halve the volume; once past 0.5 s the fade-out stops the element
		// and destroys its object.
		PlayerLoop.RunFrames(15);
		Assert.Equal(0.5f, jingle.SourceVolume, 2);
		PlayerLoop.RunFrames(16);
		Assert.False(jingle.IsPlaying);
		Assert.False(jingle.GameObject);
		Assert.True(music.IsPlaying);
	}
}
