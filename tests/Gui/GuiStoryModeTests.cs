using System.Collections.Generic;
using Gui;
using JalbeVio;
using MelvoNia;
using MelvoNia.Cinema;
using MelvoNia.Constants.Event;
using MelvoNia.View;
using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;

/// <summary>
/// The story mode: a profile's campaign of eight matches, the unlocks a won match brings, the
/// cutscene before a story match and the end of the story.
/// </summary>
public class GuiStoryModeTests : GuiScene
{
	public GuiStoryModeTests()
	{
		StoryModeArt();
		Start();
		ToMainMenu();
	}

	static SaveManager Saves { get { return Singleton<SaveManager>.Instance; } }

	[Fact]
	public void ANewProfileStartsTheCampaignAndAWonMatchUnlocksItsRewardsAndMovesOnOnce()
	{
		CreateProfile("Tester");
		Assert.IsType<StoryModeView>(View);
		Assert.Equal("tester", Saves.CurrentSaveFileReference);
		Assert.Equal(0, Saves.GetValue("StoryMatchIndex"));

		// Back from a won match against the first opponent, with its special skill achieved.
		Fsm.ChangeMasterView(new StoryModeView());
		((StoryModeView)View).HasWon(1, new[] { true, false });
		PlayerLoop.RunFrames(3 * 60);
		Assert.Equal("GuiAchievementPopup", Current);
		Press("LaunchBackState");
		PlayerLoop.RunFrames(5);

		Assert.Equal(1, Saves.GetValue("StoryMatchIndex"));
		Assert.Equal(1, Saves.GetValue("MatchScore0"));
		Assert.True(((StoryModeView)View).IsOnNextMatch());
		LockTableManager locks = Singleton<LockTableManager>.Instance;
		bool demo;
		foreach (string save in new[] { "tester", "SolleriaGlobalParameters" })
		{
			Saves.SetCurrentSave(save);
			locks.LoadLockTable();
			Assert.False(locks.IsTeamLocked(ETeam.RollingPlayers, out demo));
			Assert.False(locks.IsGameModeLocked(EGameMode.MetegolEntra, out demo));
			Assert.False(locks.IsSpecialSkillLocked(ETeam.RollingPlayers, out demo));
			Assert.True(locks.IsDribbleLocked(ETeam.RollingPlayers, out demo));
			Assert.True(locks.IsTeamLocked(ETeam.EasternIceCubes, out demo));
		}
		Assert.Equal("tester", Saves.GetValue("Player0"));
	}

	[Fact]
	public void TheEndOfTheStoryRaisesTheProfilesDifficultyUpToTheHardest()
	{
		CreateProfile("Tester");
		Assert.Equal(1, Saves.GetValue("Difficulty"));
		for (int i = 0; i < 2; ++i)
		{
			Fsm.ActivateState(new GuiEndOfStoryMode());
			PlayerLoop.RunFrames(2);
			Assert.Equal("GuiEndOfStoryMode", Current);
			Assert.Equal(2, Saves.GetValue("Difficulty"));
			Press("LaunchBackState");
		}
	}

	[Fact]
	public void ACutscenePlaysItsFieldsDialogsOnceThenSendsTheEventItWasHanded()
	{
		NotifierManager notifier = Singleton<NotifierManager>.Instance;
		List<float> starts = new List<float>();
		notifier.RegisterDelegate(p => starts.Add(Time.time), EEvent.StartGame);

		// As the game factory puts it on a story field, and as the match start asks for it.
		CutsceneLoader loader = new GameObject("Cutscene_Loader").AddComponent<CutsceneLoader>();
		loader.RegisterEvents(null);
		loader.FieldEnum = ETeam.Stripped;
		float start = Time.time;
		notifier.SendEvent(EEvent.Cutscene, ECutscene.Opening, true, EEvent.StartGame);
		notifier.SendEvent(EEvent.Cutscene, ECutscene.Opening, true, EEvent.StartGame);
		PlayerLoop.RunFrames(10 * 60);

		// Two sentences of three seconds each.
		float at = Assert.Single(starts);
		Assert.InRange(at - start, 6f, 6.1f);

		// A field with no cutscene starts the game at once.
		loader = new GameObject("Cutscene_Loader").AddComponent<CutsceneLoader>();
		loader.RegisterEvents(null);
		loader.FieldEnum = ETeam.DefaultTeam;
		notifier.SendEvent(EEvent.Cutscene, ECutscene.Opening, true, EEvent.StartGame);
		PlayerLoop.RunFrame();
		Assert.Equal(2, starts.Count);
	}
}
