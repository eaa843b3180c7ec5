using UnityEngine;
using Xunit;

public class JokguRuleTests : JokguCourt
{
	[Fact]
	public void AServeLeftUnreturnedOnTheFarCourtIsAnAceForTheServer()
	{
		m_Ball.Service(new Vector3(4f, 0f, 1f), new Vector3(1f, 0f, 0.125f).normalized, 0, 0, Color.white);

		// The serve bounces once on the right court, which is fair, then lands beyond it.
		for (int i = 0; i < 120; ++i) PlayerLoop.RunFrame();

		Assert.Equal(new[] { 1, 0 }, m_Rule.Score);
		Assert.Equal(1, m_DataTable.StatsTable.Team0RoundStats.PointScored);
		Assert.Equal(1, m_DataTable.StatsTable.Team0RoundStats.Aces);
		Assert.False(m_Ball.InPlay);
	}

	[Fact]
	public void EachLandingScoresForTheTeamThatDidNotFault()
	{
		// Out without touching the court, last touched by team 1: team 0 scores, team 1 fouled.
		Lands(true, false, false, 1, 1, 1, 1);
		Assert.Equal(new[] { 1, 0 }, m_Rule.Score);
		// The ball is dead until it is reset for the next serve.
		Lands(true, true, true, 1, 1, 0, 0);
		Assert.Equal(new[] { 1, 0 }, m_Rule.Score);

		// Team 0's shot bounces once on the right court: play goes on.
		m_Ball.Reset();
		Lands(false, true, true, 1, 1, 0, 0);
		Assert.Equal(new[] { 1, 0 }, m_Rule.Score);
		// A shot that comes down on the shooter's own side: team 1 scores, team 0 fouled.
		Lands(true, true, true, 1, 1, 0, 0);
		Assert.Equal(new[] { 1, 1 }, m_Rule.Score);

		// Team 1 lets the ball bounce a fourth time on its court: team 0 scores, team 1 fouled.
		m_Ball.Reset();
		Lands(false, true, true, 4, 1, 1, 0);
		Assert.Equal(new[] { 2, 1 }, m_Rule.Score);

		Assert.Equal(1, m_DataTable.StatsTable.Team0RoundStats.BallOut);
		Assert.Equal(2, m_DataTable.StatsTable.Team1RoundStats.BallOut);
		Assert.Equal(0, m_DataTable.StatsTable.Team0RoundStats.PointScored + m_DataTable.StatsTable.Team1RoundStats.PointScored);
	}

	[Fact]
	public void ASetIsWonWithFivePointsAndATwoPointLead()
	{
		// Team 1 wins the even points and team 0 the odd ones (the other side sent the ball out):
		// 4-4, then 4-5 plays on.
		for (int point = 0; point < 9; ++point)
		{
			m_Ball.Reset();
			Lands(point % 2 == 0, false, false, 1, 1, point % 2, point % 2);
		}
		Assert.Equal(new[] { 4, 5 }, m_Rule.Score);
		Assert.Empty(m_EndGames);

		m_Ball.Reset();
		Lands(true, false, false, 1, 1, 0, 0);
		Assert.Equal(new[] { 4, 6 }, m_Rule.Score);
		Assert.Single(m_EndGames);
		Assert.Equal(new[] { 4, 6 }, (int[])m_EndGames[0][0]);
		Assert.Equal(new[] { 0, 1 }, (int[])m_EndGames[0][1]);
	}

	[Fact]
	public void APointAfterAShotIsNoAce()
	{
		m_Ball.Service(new Vector3(4f, 0f, 1f), new Vector3(1f, 0f, 0.125f).normalized, 0, 0, Color.white);
		m_Ball.Shoot(new Vector3(-4f, 0f, 0f), new Vector3(-6f, 4f, 0f), 1, 3, Vector3.zero, Color.white);

		// Team 1's shot bounces twice in a row on the left court.
		Lands(true, true, true, 2, 2, 1, 1);

		Assert.Equal(new[] { 0, 1 }, m_Rule.Score);
		Assert.Equal(1, m_DataTable.StatsTable.Team1RoundStats.PointScored);
		Assert.Equal(0, m_DataTable.StatsTable.Team1RoundStats.Aces);
	}

	[Fact]
	public void AfterAShotTheOtherTeamGetsTwoPassesOnItsOwnSide()
	{
		m_Ball.Service(new Vector3(4f, 0f, 1f), new Vector3(1f, 0f, 0.125f).normalized, 0, 0, Color.white);
		m_Ball.Position = new Vector3(3f, 1f, 0f);
		Vector3 up = new Vector3(-0.3f, 1f, 0f).normalized, drop = new Vector3(0f, 2f, 0f);

		// A pass that would fall over the net only drops the ball.
		m_Ball.Pass(new Vector3(-3f, 0f, 0f), up, 1, 3, drop, Color.white, false);
		Assert.Equal(0, m_Ball.TeamTouch);
		Assert.Equal(new Vector3(0f, 1f, 0f), m_Ball.Velocity);

		m_Ball.Pass(new Vector3(2f, 0f, 0f), up, 1, 3, drop, Color.white, false);
		m_Ball.Pass(new Vector3(2f, 0f, 0f), up, 1, 4, drop, Color.white, false);
		Assert.Equal(2, m_Ball.TeamTouch);
		Assert.True(m_Ball.Velocity.y > 1f);

		// The third pass fails; a shot back over the net starts the count again.
		m_Ball.Pass(new Vector3(2f, 0f, 0f), up, 1, 5, drop, Color.white, false);
		Assert.Equal(2, m_Ball.TeamTouch);
		Assert.Equal(new Vector3(0f, 1f, 0f), m_Ball.Velocity);
		m_Ball.Shoot(new Vector3(-4f, 0f, 0f), new Vector3(-6f, 4f, 0f), 1, 5, drop, Color.white);
		Assert.Equal(0, m_Ball.TeamTouch);
	}
}
