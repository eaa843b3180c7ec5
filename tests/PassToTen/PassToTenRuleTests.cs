using System;
using System.Collections.Generic;
using PassToTen.Rules;
using Xunit;
using static MelvoNia.Constants.Game;
using EEvent = MelvoNia.Constants.Event.EEvent;

/// <summary>
/// The rules the factory registers with the RulesManager: the pass count (PassToTenRule), the end
/// of the round (GameRule) and the catches (CatchBallRule, BallHolderRule), run as the Game view
/// runs them.
/// </summary>
public class PassToTenRuleTests : PassToTenMatchScene
{
	[Fact]
	public void AnInterceptionEndsTheStreakAndTheBestStreakIsKept()
	{
		Catch(0, 0, 1, 2, 0, 1, 2, 0);
		// Rules running again while the same avatar holds the ball count no pass.
		UpdateRules();
		Assert.Equal(6, m_DataTable.PassCount);

		Catch(1, 0);
		Assert.Equal(0, m_DataTable.PassCount);
		Catch(1, 1, 2, 0, 1);
		Catch(0, 2, 0);

		Assert.Equal(1, m_DataTable.PassCount);
		Assert.Equal(new[] { 6, 4 }, m_DataTable.TeamsScore);
		Assert.Equal(new[] { 7, 4 }, m_DataTable.TeamsPassCounts);
		Assert.Equal(7, m_DataTable.StatsTable.Team0RoundStats.Passes);
		Assert.Equal(4, m_DataTable.StatsTable.Team1RoundStats.Passes);
	}

	[Fact]
	public void AfterTheTenthPassTheHolderStartsANewStreak()
	{
		Catch(0, 0, 1, 2, 0, 1, 2, 0, 1, 2, 0, 1);
		Assert.Equal(0, m_DataTable.PassCount);

		UpdateRules();
		Assert.Equal(0, m_DataTable.PassCount);
		// Play goes on: InGame lifts the restriction to the end-of-game events once play restarts.
		m_Notifier.ClearAuthorizedList();
		Catch(0, 2);
		Assert.Equal(1, m_DataTable.PassCount);
		Assert.Equal(new[] { 10, 0 }, m_DataTable.TeamsScore);
	}

	[Fact]
	public void ADisabledOrInhibitedRuleCountsNoPassAndUnknownNamesAreIgnored()
	{
		Catch(0, 0);
		m_Rules.DisableRule("PassToTenRule");
		Catch(0, 1, 2);
		Assert.Equal(0, m_DataTable.PassCount);

		// Enabled again, it sees the holder has changed since it last looked: one pass.
		m_Rules.EnableRule("PassToTenRule");
		UpdateRules();
		Assert.Equal(1, m_DataTable.PassCount);

		m_Rules.InhibitRule("PassToTenRule");
		Catch(0, 0);
		Assert.Equal(1, m_DataTable.PassCount);
		m_Rules.DisinhibitRule("PassToTenRule");
		Catch(0, 1);
		Assert.Equal(2, m_DataTable.PassCount);

		m_Rules.DisableRule("NoSuchRule");
		m_Rules.InhibitRule("NoSuchRule");
	}

	[Fact]
	public void ARuleNameTakenTwiceThrowsAndRemovedOrClearedRulesStopListening()
	{
		List<object[]> ends = Listen(EEvent.StartEndGame);

		Assert.Throws<ArgumentException>(() => m_Rules.AddRule("PassToTenRule", new PassToTenRule(m_DataTable)));
		m_Rules.RemoveRule("GameRule");
		m_Rules.RemoveRule("NoSuchRule");
		m_Notifier.SendEvent(EEvent.Goal_Validated, 1);
		Assert.Empty(ends);

		// InGame's exit: the catch rule no longer hands the ball over.
		m_Rules.ClearRules();
		Assert.Empty(m_Rules.RulesList());
		m_Notifier.SendEvent(EBallEvent.TeleportTo, UnityEngine.Vector3.zero, Avatar(0, 0));
		Assert.Null(m_DataTable.BallHolder);
	}

	[Fact]
	public void TheMusicIntensifiesOnceAtSeventyPercentOfTheRound()
	{
		List<object[]> music = Listen(EEvent.Music_Intensify);

		m_DataTable.ElapsedTime = 62.9f;
		UpdateRules();
		Assert.Empty(music);
		m_DataTable.ElapsedTime = 63f;
		UpdateRules();
		m_DataTable.ElapsedTime = 80f;
		UpdateRules();
		Assert.Single(music);
	}

	[Fact]
	public void WhenTimeIsUpTheRoundEndsOnlyOnceSomethingBreaksTheTie()
	{
		List<object[]> ends = Listen(EEvent.StartEndGame);

		// Nobody has held the ball, no pass: play goes on past the 90 s of the round.
		m_DataTable.ElapsedTime = 91f;
		UpdateRules();
		Assert.Empty(ends);

		// InGame keeps the rule off while play is stopped.
		m_Rules.DisableRule("GameRule");
		Catch(1, 2);
		Assert.Empty(ends);
		m_Rules.EnableRule("GameRule");
		UpdateRules();

		Assert.Same(m_DataTable, Assert.Single(ends)[0]);
		// From now on only the end of the game gets through.
		Assert.False(m_Notifier.SendEvent(EEvent.KickOff, 0));
		Assert.True(m_Notifier.SendEvent(EEvent.EndGame));
	}

	[Fact]
	public void TheWinnerIsTheBestStreakThenTheMostPassesThenTheSideOfTheLastHolder()
	{
		Catch(0, 0, 1);
		Catch(1, 0, 1, 2);
		Assert.Equal(1, m_DataTable.WhoHasWon());

		Catch(0, 0, 1, 2);
		Catch(1, 0);
		Assert.Equal(new[] { 2, 2 }, m_DataTable.TeamsScore);
		Assert.Equal(0, m_DataTable.WhoHasWon());

		Catch(1, 1);
		Assert.Equal(new[] { 2, 2 }, m_DataTable.TeamsScore);
		Assert.Equal(new[] { 3, 3 }, m_DataTable.TeamsPassCounts);
		Assert.Equal(1, m_DataTable.WhoHasWon());
		// The ball taken off its holder (InGame clears it on a stop): the last holder still decides.
		m_Notifier.SendEvent(EBallEvent.DropFromEvent, m_DataTable.BallHolder);
		Assert.Null(m_DataTable.BallHolder);
		Assert.Equal(1, m_DataTable.WhoHasWon());
	}

	[Fact]
	public void ATackleOrAStunRightAfterTheBallWasHandedOverActsOnItsOwnAvatar()
	{
		// The teleport that handed the ball over is still remembered for 0.3 s.
		Catch(0, 0);
		m_Notifier.SendEvent(EBallEvent.CatchFromTackle, Avatar(1, 0));
		Assert.Same(Avatar(1, 0), m_DataTable.BallHolder);
		Assert.True(Avatar(1, 0).HasTheBall());
		Assert.False(Avatar(0, 0).HasTheBall());

		m_Notifier.SendEvent(EBallEvent.DropFromStun, Avatar(1, 0));
		Assert.Null(m_DataTable.BallHolder);
		Assert.False(Avatar(1, 0).HasTheBall());
	}
}
