/*
 * Builds a match with no human players, then drives both teams' AI brains and the keeper's brain
 * through its phases by sending notifier events and stepping frames. Each test checks the brains'
 * state names and phases, as read by StateOf, and the events they send, as recorded by Listen.
 * KickOff must run first in any test that needs the teams lined up.
 */
using System.Collections.Generic;
using JalbeVio;
using Metegol.Avatar;
using Metegol.Team;
using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;
using EEvent = MelvoNia.Constants.Event.EEvent;

/// <summary>
/// The teams' brains through the phases of a match: the kick-off line-up, the goal-kick phase,
/// open play, a goal and the end.
/// </summary>
public class MetegolAiTeamTests : MetegolMatchScene
{
	readonly NotifierManager m_Notifier;
	readonly ITeam m_Left, m_Right;

	public MetegolAiTeamTests()
	{
		// No human players, so every avatar is AI-driven; m_Left is Teams[0] and m_Right is
		// Teams[1].
		BuildMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 0);
		m_Notifier = Singleton<NotifierManager>.Instance;
		m_Left = m_DataTable.Teams[0];
		m_Right = m_DataTable.Teams[1];
	}

	/// <summary>
	/// What InGame does to open the match: the ball to the keeper, then the kick-off for the
	/// first team.
	/// </summary>
	void KickOff()
	{
		// With CatchBall off, no player in reach claims the ball while the teams line up; the
		// restart test turns it back on after placement.
		m_Rules.DisableRule("CatchBall");
		m_Notifier.ForceSendEvent(EBallEvent.TeleportTo, m_DataTable.Goal.Position, m_DataTable.GoalKeeper);
		m_DataTable.Ball.GameObject.SetActive(true);
		// The argument 0 gives the kick-off to Teams[0], so the left brain enters KickOff and the
		// right brain KickOffVersus.
		m_Notifier.SendEvent(EEvent.KickOff, 0);
	}

	[Fact]
	public void AtKickOffEachTeamLinesUpOnItsOwnSideAndReportsWhenPlaced()
	{
		List<object[]> placed = Listen(EEvent.KickOff_PlacementDone);
		KickOff();
		Assert.Equal("MatchToFormation", StateOf(m_Left.AiBrain));
		Assert.Equal(EGamePhase.KickOff, m_Left.AiBrain.CurrentPhase);
		Assert.Equal(EGamePhase.KickOffVersus, m_Right.AiBrain.CurrentPhase);
		// Each home spot lies 7 from the origin, on the team's own side of x = 0.
		foreach (IAvatar avatar in m_Left.Avatars) Assert.True(avatar.AiBrain.HomePosition.x < 0 && Mathf.Approximately(avatar.AiBrain.HomePosition.magnitude, 7));
		foreach (IAvatar avatar in m_Right.Avatars) Assert.True(avatar.AiBrain.HomePosition.x > 0 && Mathf.Approximately(avatar.AiBrain.HomePosition.magnitude, 7));

		// Four times faster: the players walk to their places and each reports when it stands there.
		Time.timeScale = 4;
		// One KickOff_PlacementDone per team, so a count of 2 means both teams are placed; at most
		// 100 frames.
		Assert.True(RunUntil(() => placed.Count == 2, 100));
		Assert.Equal("Waiting", StateOf(m_Left.AiBrain));
		Assert.Equal("Waiting", StateOf(m_Right.AiBrain));
		// The keeper is skipped: KickOff put him at the goal with the ball.
		foreach (IAvatar avatar in m_DataTable.Avatars)
			if (avatar != m_DataTable.GoalKeeper) Assert.True(avatar.AiBrain.HomePosition == avatar.Position, avatar.Position + " for " + avatar.AiBrain.HomePosition);
	}

	[Fact]
	public void TheRestartOpensTheGoalKickPhaseThatEndsWhenTheKeepersBallReachesAPlayer()
	{
		List<object[]> placed = Listen(EEvent.KickOff_PlacementDone), restarted = Listen(EEvent.Action_Restarted);
		KickOff();
		Time.timeScale = 4;
		Assert.True(RunUntil(() => placed.Count == 2, 100));
		// timeScale is global, so it is set back before the frames that follow.
		Time.timeScale = 1;

		m_Notifier.SendEvent(EEvent.KickOff_Restart, null);
		m_Rules.EnableRule("CatchBall");
		Frames(2);
		Assert.Equal("GoalKickPhase", StateOf(m_Left.AiBrain));
		Assert.Equal("GoalKickPhase", StateOf(m_Right.AiBrain));
		Assert.Equal("DispatchBall", StateOf(m_DataTable.AiGoalKeeper));
		// Action_Restarted waits until the keeper's ball reaches a player.
		Assert.Empty(restarted);

		IAvatar receiver = m_Right.Avatars[0];
		// Teleporting the ball to a right-team avatar stands for the keeper's pass arriving, which
		// ends the goal-kick phase.
		m_Notifier.SendEvent(EBallEvent.TeleportTo, receiver.Position, receiver);
		Frames(2);
		Assert.Equal("Attack", StateOf(m_Right.AiBrain));
		Assert.Equal("Defend", StateOf(m_Left.AiBrain));
		Assert.Single(restarted);
	}

	[Fact]
	public void InOpenPlayEachTeamSendsItsNearestPlayerForTheLooseBallAndAttacksOnceItHasIt()
	{
		m_Left.AiBrain.Defend();
		m_Right.AiBrain.Defend();
		m_DataTable.Ball.Transform.position = new Vector3(-8, 0.2f, 1);
		m_DataTable.Ball.GameObject.SetActive(true);
		// With catching off, neither chaser can take the ball; possession comes only from the
		// teleport below.
		m_Rules.DisableRule("CatchBall");
		Frames(2);
		Assert.Equal("CatchBall", StateOf(m_Left.Avatars[0].AiBrain));
		Assert.Equal("CatchBall", StateOf(m_Right.Avatars[0].AiBrain));
		Assert.NotEqual("CatchBall", StateOf(m_Left.Avatars[1].AiBrain));
		Assert.NotEqual("CatchBall", StateOf(m_Right.Avatars[1].AiBrain));

		m_Notifier.SendEvent(EBallEvent.TeleportTo, m_Left.Avatars[0].Position, m_Left.Avatars[0]);
		Frames(2);
		Assert.Equal("Attack", StateOf(m_Left.AiBrain));
		Assert.Equal("Defend", StateOf(m_Right.AiBrain));
	}

	[Fact]
	public void AGoalSendsTheScorersToReceiveTheKickOffUnlessItIsTheGoldenGoal()
	{
		// With GoldGoal set, a validated goal leaves both brains Waiting instead of lining up
		// again.
		m_DataTable.GoldGoal = true;
		m_Notifier.SendEvent(EEvent.Goal_Validated, 1);
		Assert.Equal("Waiting", StateOf(m_Left.AiBrain));
		Assert.Equal("Waiting", StateOf(m_Right.AiBrain));

		m_DataTable.GoldGoal = false;
		// The argument 1 names Teams[1]: the right brain goes to KickOffVersus and the left brain
		// kicks off.
		m_Notifier.SendEvent(EEvent.Goal_Validated, 1);
		Assert.Equal("MatchToFormation", StateOf(m_Right.AiBrain));
		Assert.Equal(EGamePhase.KickOffVersus, m_Right.AiBrain.CurrentPhase);
		Assert.Equal(EGamePhase.KickOff, m_Left.AiBrain.CurrentPhase);
	}

	[Fact]
	public void AtTheEndBothTeamsStopAndOnlyATeamInTheLeadEndsTheGameOnce()
	{
		List<object[]> ends = Listen(EEvent.EndGame);
		// The same array must come back as the EndGame arguments, which Assert.Same checks.
		object[] args = { m_DataTable, false };
		m_Notifier.ForceSendEvent(EEvent.StartEndGame, args);
		Assert.Equal("EndGame", StateOf(m_Left.AiBrain));
		Assert.Equal("EndGame", StateOf(m_Right.AiBrain));
		Frames(3);
		// At 0–0 no team leads, so EndGame is not sent.
		Assert.Empty(ends);

		m_DataTable.TeamsScore[1] = 1;
		Frames(3);
		Assert.Same(args, Assert.Single(ends));
	}
}
