using System.Collections.Generic;
using Xunit;
using static MelvoNia.Constants.Game;
using EEvent = MelvoNia.Constants.Event.EEvent;

/// <summary>
/// Job 10, a PassToTen match: the factory's field, ball, teams, rules and AI, played through the
/// ball's catches.
/// </summary>
public class PassToTenMatchTests : PassToTenMatchScene
{
	[Fact]
	public void TenPassesInARowByOneTeamWinTheMatch()
	{
		List<object[]> goals = Listen(EEvent.Goal_Validated), ends = Listen(EEvent.StartEndGame);

		Catch(0, 0, 1, 2, 0, 1, 2, 0, 1, 2, 0);
		Assert.Equal(9, m_DataTable.PassCount);
		Assert.Empty(ends);
		Catch(0, 1);

		Assert.Equal(0, (int)Assert.Single(goals)[0]);
		Assert.Same(m_DataTable, Assert.Single(ends)[0]);
		Assert.Equal(new[] { 10, 0 }, m_DataTable.TeamsScore);
		Assert.True(m_DataTable.IsGameOver());
		Assert.Equal(0, m_DataTable.WhoHasWon());
		// The scorers line up for the other team's kick-off.
		Assert.Equal("MatchToFormation KickOffVersus", StateOf(m_DataTable.Teams[0].AiBrain));
		Assert.Equal("MatchToFormation KickOff", StateOf(m_DataTable.Teams[1].AiBrain));
	}
}
