/*
 * Tests LockTableManager after Main's start-up steps: the locks on a new profile, story rewards
 * read from an UnlockTable XML, the demo's limits, and the F3, F6 and F9 cheat. Unlocks are asked
 * for, processed, saved, and checked again after Quit and a fresh start, which shows what
 * persists. IsLocked discards the demo flag that the manager reports.
 */
using System.Collections.Generic;
using Gui;
using JalbeVio;
using MelvoNia;
using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;

public class BaseLockTableTests : BaseScene
{
	/// <summary>
	/// The lockables that are checked team by team.
	/// </summary>
	static readonly ELockable[] s_TeamLockables = { ELockable.Team, ELockable.Field, ELockable.SuperSkill, ELockable.Dribble, ELockable.Spirit };

	static bool IsLocked(LockTableManager locks, ELockable lockable, object element)
	{
		bool demoLock;
		return locks.IsLocked(lockable, element, out demoLock);
	}

	[Fact]
	public void NothingButTheFirstTeamAndGameModeIsUnlockedByDefault()
	{
		// The debug fake-unlock switch and the manager's own flag must both be off, or every check
		// below would read as unlocked.
		Assert.False(DebugComponent_GUI.FakeUnlock);
		LockTableManager locks = StartMainSave();
		Assert.False(locks.FakeUnlock);
		Assert.False(locks.IsDemoVersion);

		Assert.False(IsLocked(locks, ELockable.GameMode, EGameMode.Foosball));
		foreach (EGameMode mode in new[] { EGameMode.Futvolley, EGameMode.Jokgu, EGameMode.PassToTen, EGameMode.MetegolEntra })
		{
			Assert.True(IsLocked(locks, ELockable.GameMode, mode));
		}
		foreach (ELockable lockable in s_TeamLockables)
		{
			Assert.False(IsLocked(locks, lockable, ETeam.Stripped));
			// Teams from RollingPlayers to Granates inclusive are locked on a new profile, and
			// none by the demo.
			for (ETeam team = ETeam.RollingPlayers; team <= ETeam.Granates; ++team)
			{
				bool demoLock;
				Assert.True(locks.IsLocked(lockable, team, out demoLock), lockable + " " + team);
				Assert.False(demoLock);
			}
		}
	}

	[Fact]
	public void AStoryWinUnlocksItsRewardsOnceAndTheSaveKeepsThem()
	{
		// Empties the Skill and Dribble columns of every row.
		string none = " Skill=\"\" Dribble=\"\"";
		// The win-match row rewards team RollingPlayers and spirit Stripped; the first achievement
		// row rewards field RollingPlayers and game mode Jokgu.
		WriteResource("Config/Foosball/UnlockTable.xml", "<UnlockTable>"
			+ "<Row Name=\"StrippedAchievementWinMatch\" Team=\"RollingPlayers\" Field=\"\"" + none + " Spirit=\"Stripped\" GameMode=\"\"/>"
			+ "<Row Name=\"StrippedAchievement1\" Team=\"\" Field=\"RollingPlayers\"" + none + " Spirit=\"\" GameMode=\"Jokgu\"/>"
			+ "<Row Name=\"StrippedAchievement2\" Team=\"\" Field=\"\"" + none + " Spirit=\"\" GameMode=\"\"/>"
			+ "</UnlockTable>");
		UnlockTable rewards = new UnlockTable("Config/Foosball/UnlockTable");
		LockTableManager locks = StartMainSave();

		// StoryModeView.WonMatch asks for the rewards of the team just played.
		locks.AskForUnlock(ELockable.Team, rewards.GetUnlockTeam(ETeam.Stripped));
		locks.AskForUnlock(ELockable.Field, rewards.GetUnlockField(ETeam.Stripped));
		locks.AskForUnlock(ELockable.Spirit, rewards.GetUnlockSpirit(ETeam.Stripped));
		locks.AskForUnlock(ELockable.GameMode, rewards.GetUnlockGameMode(ETeam.Stripped));
		List<ELockable> popups = new List<ELockable>();
		// Spirit's reward is Stripped, which is unlocked from the start, and it brings no popup;
		// Team, Field and GameMode each bring one.
		locks.ProcessUnlockRequests(false, popups.Add);
		locks.SaveLockTable();
		Assert.Equal(new[] { ELockable.Team, ELockable.Field, ELockable.GameMode }, popups);
		// Processing again adds no popup, because the requests were used up by the first pass.
		locks.ProcessUnlockRequests(true, popups.Add);
		Assert.Equal(3, popups.Count);

		locks.AskForUnlock(ELockable.Team, ETeam.Tanneds);
		locks.CancelUnlockReqests();
		locks.ProcessUnlockRequests(true, popups.Add);
		Assert.Equal(3, popups.Count);
		Quit();

		locks = StartMainSave();
		Assert.False(IsLocked(locks, ELockable.Team, ETeam.RollingPlayers));
		Assert.False(IsLocked(locks, ELockable.Field, ETeam.RollingPlayers));
		Assert.False(IsLocked(locks, ELockable.GameMode, EGameMode.Jokgu));
		// The RollingPlayers spirit was never a reward, so it stays locked.
		Assert.True(IsLocked(locks, ELockable.Spirit, ETeam.RollingPlayers));
		Assert.True(IsLocked(locks, ELockable.Team, ETeam.Tanneds));
		Assert.True(IsLocked(locks, ELockable.GameMode, EGameMode.Futvolley));
	}

	[Fact]
	public void TheDemoKeepsItsLimitsWhateverIsUnlocked()
	{
		LockTableManager locks = StartMainSave();
		// Demo mode is set after start-up, so the unlocks below are applied with the demo already
		// on.
		locks.IsDemoVersion = true;
		locks.AskForUnlock(ELockable.Team, ETeam.Tanneds);
		locks.AskForUnlock(ELockable.GameMode, EGameMode.Jokgu);
		locks.ProcessUnlockRequests(true, null);
		locks.UnlockThemAll();

		bool demoLock;
		// Even after UnlockThemAll, the demo keeps Tanneds and Jokgu locked, with demoLock true.
		// Stripped stays free and not demo-locked.
		Assert.True(locks.IsTeamLocked(ETeam.Tanneds, out demoLock));
		Assert.True(demoLock);
		Assert.True(locks.IsGameModeLocked(EGameMode.Jokgu, out demoLock));
		Assert.True(demoLock);
		Assert.False(locks.IsTeamLocked(ETeam.Stripped, out demoLock));
		Assert.False(demoLock);

		locks.IsDemoVersion = false;
		// With the demo off, the earlier unlocks show through.
		Assert.False(locks.IsTeamLocked(ETeam.Tanneds, out demoLock));
		Assert.False(locks.IsGameModeLocked(EGameMode.Jokgu, out demoLock));
	}

	[Fact]
	public void HoldingF3F6AndF9UnlocksEveryTeamButNotTheGameModesForGood()
	{
		MelvoNia.Main main = StartMain("InitializeAssetManager", "InitializeLockTableManager", "InitializeSaveManager",
			"InitializeInputManager", "InitializeGuiManager", "InitializeSoundManager");
		LockTableManager locks = Singleton<LockTableManager>.Instance;
		// F3 and F9 without F6 leave Tanneds locked after a frame and a cheat check.
		Input.SetKey(KeyCode.F3, true);
		Input.SetKey(KeyCode.F9, true);
		PlayerLoop.RunFrame();
		Call(main, "UpdateCheatCodes");
		Assert.True(IsLocked(locks, ELockable.Team, ETeam.Tanneds));
		// With all three keys held, the cheat runs. After the restart every team is unlocked for
		// the five lockables, while Futvolley stays locked.
		Input.SetKey(KeyCode.F6, true);
		PlayerLoop.RunFrame();
		Call(main, "UpdateCheatCodes");
		Quit();

		locks = StartMainSave();
		foreach (ELockable lockable in s_TeamLockables)
		{
			// From DefaultTeam up to, but not including, Count.
			for (ETeam team = ETeam.DefaultTeam; team < ETeam.Count; ++team)
			{
				Assert.False(IsLocked(locks, lockable, team), lockable + " " + team);
			}
		}
		Assert.True(IsLocked(locks, ELockable.GameMode, EGameMode.Futvolley));
	}
}
