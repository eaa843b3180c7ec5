using System.Collections.Generic;
using PassToTen.Ai;
using UnityEngine;
using Xunit;
using EEvent = MelvoNia.Constants.Event.EEvent;

/// <summary>
/// The AI teams' phases, driven by the match's events as the rules and InGame send them, and
/// ticked by the AiManager as Main ticks it.
/// </summary>
public class PassToTenAiTeamTests : PassToTenMatchScene
{
	AiTeam Left { get { return m_DataTable.Teams[0].AiBrain; } }
	AiTeam Right { get { return m_DataTable.Teams[1].AiBrain; } }

	static void Near(Vector3 expected, Vector3 actual)
	{
		Assert.True((expected - actual).magnitude < 0.01f, "expected " + expected + ", was " + actual);
	}

	[Fact]
	public void AKickOffLinesEachTeamUpOnItsOwnSideOfTheCircle()
	{
		m_Notifier.SendEvent(EEvent.KickOff, 0);

		Assert.Equal("MatchToFormation KickOff", StateOf(Left));
		Assert.Equal("MatchToFormation KickOffVersus", StateOf(Right));
		// Just outside the 10 m rim: the middle avatar on the axis, the others 45 degrees aside.
		Near(new Vector3(-7.42f, 0f, -7.42f), Left.AvatarsAi[0].HomePosition);
		Near(new Vector3(-10.5f, 0f, 0f), Left.AvatarsAi[1].HomePosition);
		Near(new Vector3(10.5f, 0f, 0f), Right.AvatarsAi[1].HomePosition);
		Near(new Vector3(7.42f, 0f, 7.42f), Right.AvatarsAi[2].HomePosition);

		// A new kick-off replaces the line-up under way.
		m_Notifier.SendEvent(EEvent.KickOff, 1);
		Assert.Equal("MatchToFormation KickOffVersus", StateOf(Left));
		Assert.Equal("MatchToFormation KickOff", StateOf(Right));
	}

	[Fact]
	public void AnOutGivesTheThrowInToTheOtherTeam()
	{
		// The avatars stand where the factory spread them: the left team at x = -15, the right
		// one at x = 15, at z = -6, 0 and 6. The right team touched the ball last.
		m_Notifier.SendEvent(EEvent.OutOfField_Validated, new Vector3(9f, 0f, 0f), 1);

		Assert.Equal("MatchToFormation Attack", StateOf(Left));
		Assert.Equal("MatchToFormation Defense", StateOf(Right));
		Assert.Equal(1, m_DataTable.StatsTable.Team1RoundStats.OutOfField);
		// The nearest attacker takes the ball just outside the rim; defenders within 5 m of it are
		// pushed back to 5 m, the others keep their place.
		Near(new Vector3(10.5f, 0f, 0f), Left.AvatarsAi[1].HomePosition);
		Near(new Vector3(15.5f, 0f, 0f), Right.AvatarsAi[1].HomePosition);
		Near(new Vector3(15f, 0f, 6f), Right.AvatarsAi[2].HomePosition);

		// A team switched off ignores the restart.
		Right.Enable = false;
		m_Notifier.SendEvent(EEvent.Action_Restart);
		Assert.Equal("TouchPhase Attack", StateOf(Left));
		Assert.True(Left.IsInPhase());
		Assert.Equal("MatchToFormation Defense", StateOf(Right));
	}

	[Fact]
	public void TheKickOffPhaseEndsOnlyOnceSomeoneHoldsTheBall()
	{
		List<object[]> restarted = Listen(EEvent.Action_Restarted);
		Sports.Ai.AiManager ai = JalbeVio.Singleton<Sports.Ai.AiManager>.Instance;
		m_Notifier.SendEvent(EEvent.KickOff, 0);
		m_Notifier.SendEvent(EEvent.KickOff_Restart);
		ai.Update();
		ai.Update();
		Assert.Equal("KickOffPhase KickOff", StateOf(Left));
		Assert.Equal("KickOffPhase KickOffVersus", StateOf(Right));

		// The team that did not kick off wins the ball.
		Catch(Avatar(1, 0));
		ai.Update();

		Assert.Equal("ShareBall Attack", StateOf(Right));
		Assert.Equal("Interception Defense", StateOf(Left));
		// Only the kicking team announces that play has restarted.
		Assert.Single(restarted);
	}
}
