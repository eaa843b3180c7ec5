using UnityEngine;
using Xunit;

public class FutvolleyRuleTests : FutvolleyCourt
{
	[Fact]
	public void AServeThatFallsOnTheFarCourtIsAnAceForTheServer()
	{
		m_Ball.Service(new Vector3(4f, 0f, 1f), new Vector3(1f, 0.5f, 0.125f).normalized, 0, 0, Color.white);

		// The ball bounces on after it lands; the rally is over at the first contact.
		for (int i = 0; i < 120; ++i) PlayerLoop.RunFrame();

		Assert.Equal(new[] { 1, 0 }, m_Rule.Score);
		Assert.Equal(1, m_DataTable.StatsTable.Team0RoundStats.PointScored);
		Assert.Equal(1, m_DataTable.StatsTable.Team0RoundStats.Aces);
		Assert.True(m_Ball.HitTheGround);
	}

	[Fact]
	public void ABallThatLandsAndThenBouncesIntoTheOutOfFieldVolumeScoresOnce()
	{
		// Beyond the far end of the court the ground is also an out-of-field volume.
		BoxCollider outside = NetCourt.Piece(null, "OutOfField", new Vector3(18f, 1f, 0f), typeof(BoxCollider)).GetComponent<BoxCollider>();
		outside.gameObject.layer = 27;
		outside.isTrigger = true;
		outside.size = new Vector3(24f, 2f, 20f);

		m_Ball.Service(new Vector3(5.5f, 0f, 0f), new Vector3(1f, 0.5f, 0f).normalized, 0, 0, Color.white);
		for (int i = 0; i < 120; ++i) PlayerLoop.RunFrame();

		Assert.True(m_Ball.Position.x > 6f);
		Assert.Equal(new[] { 1, 0 }, m_Rule.Score);
	}

	[Fact]
	public void TheTeamThatSendsTheBallOutOrDownOnItsOwnCourtConcedes()
	{
		// Team 1 shoots long, past the left end of the court.
		m_Ball.Position = new Vector3(4f, 1f, 0f);
		m_Ball.Shoot(new Vector3(-6.7f, 0f, 0f), new Vector3(-9f, 5f, 0f), 1, 2, Vector3.zero, Color.white);
		for (int i = 0; i < 120; ++i) PlayerLoop.RunFrame();
		Assert.Equal(new[] { 1, 0 }, m_Rule.Score);

		// Team 0 touches the ball last and it comes down on the left court.
		ResetBall();
		m_Ball.LastTouchingTeam = 0;
		LandsOnCourt(true);
		Assert.Equal(new[] { 1, 1 }, m_Rule.Score);

		// Both are fouls, not points won.
		Assert.Equal(1, m_DataTable.StatsTable.Team0RoundStats.BallOut);
		Assert.Equal(1, m_DataTable.StatsTable.Team1RoundStats.BallOut);
		Assert.Equal(0, m_DataTable.StatsTable.Team0RoundStats.PointScored + m_DataTable.StatsTable.Team1RoundStats.PointScored);
	}

	[Fact]
	public void ASetIsWonWithFivePointsAndATwoPointLeadAndTheSetsCarryOver()
	{
		// The teams share the points up to 4-4, then team 0 leads 5-4 and plays on.
		for (int point = 0; point < 9; ++point)
		{
			ResetBall();
			m_Ball.LastTouchingTeam = point % 2;
			LandsOnCourt(point % 2 == 1);
		}
		Assert.Equal(new[] { 5, 4 }, m_Rule.Score);
		Assert.Empty(m_EndGames);

		ResetBall();
		m_Ball.LastTouchingTeam = 0;
		LandsOnCourt(false);
		Assert.Single(m_EndGames);
		Assert.Equal(new[] { 6, 4 }, (int[])m_EndGames[0][0]);
		Assert.Equal(new[] { 1, 0 }, (int[])m_EndGames[0][1]);

		// The set screen clears the points only.
		m_Rule.ResetScore();
		Assert.Equal(new[] { 0, 0 }, m_Rule.Score);
		Assert.Equal(new[] { 1, 0 }, m_Rule.Sets);
	}

	[Fact]
	public void ATeamGetsTwoPassesAndNoTouchOnceTheBallIsDown()
	{
		m_Ball.Service(new Vector3(4f, 0f, 1f), new Vector3(1f, 0.5f, 0.125f).normalized, 0, 0, Color.white);
		m_Ball.Position = new Vector3(3f, 1f, 0f);
		Vector3 up = new Vector3(-0.3f, 1f, 0f).normalized, drop = new Vector3(0f, 2f, 0f);

		m_Ball.Pass(new Vector3(2f, 0f, 0f), up, 1, 2, drop, Color.white);
		m_Ball.Pass(new Vector3(2f, 0f, 0f), up, 1, 3, drop, Color.white);
		Assert.Equal(2, m_Ball.TeamTouch);
		Assert.Equal(1, m_Ball.LastTouchingTeam);
		Assert.True(m_Ball.Velocity.y > 1f);

		// The third pass only drops the ball; a shot over the net starts the count again.
		m_Ball.Pass(new Vector3(2f, 0f, 0f), up, 1, 2, drop, Color.white);
		Assert.Equal(2, m_Ball.TeamTouch);
		Assert.Equal(new Vector3(0f, 1f, 0f), m_Ball.Velocity);
		m_Ball.Shoot(new Vector3(-4f, 0f, 0f), new Vector3(-6f, 4f, 0f), 1, 3, drop, Color.white);
		Assert.Equal(0, m_Ball.TeamTouch);

		// Once the ball has come down, a shot only drops it.
		m_Ball.HitTheGround = true;
		m_Ball.Shoot(new Vector3(4f, 0f, 0f), new Vector3(6f, 4f, 0f), 0, 0, drop, Color.white);
		Assert.Equal(new Vector3(0f, 1f, 0f), m_Ball.Velocity);
		Assert.Equal(1, m_Ball.LastTouchingTeam);
	}
}
