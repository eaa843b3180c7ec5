/*
 * Tests for Formation. The first test builds ready-made formations with CreateFormation and checks
 * where each player stands around a gravity point for a given mode and phase. The second test
 * builds a formation by hand and maps its fractional positions onto a field rectangle, mirroring
 * them for the right side. It then turns an editor's field drop back into a fraction.
 * AssertPlayers compares a formation against a flat list of (post, x, y) triples.
 */
using System.Collections.Generic;
using MelvoNia.Formation;
using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;

public class BaseFormationTests : BaseScene
{
	/// <summary>
	/// postXY holds triples, so 12 arguments mean 4 players. Each triple's x and y are compared to
	/// 4 decimal places, which absorbs float error from the offsets.
	/// </summary>
	static void AssertPlayers(Formation formation, params object[] postXY)
	{
		List<Formation.SPlayer> players = formation.Players;
		Assert.Equal(postXY.Length / 3, players.Count);
		for (int i = 0; i < players.Count; i++)
		{
			Assert.Equal((EPost)postXY[3 * i], players[i].Post);
			Assert.Equal((float)postXY[3 * i + 1], players[i].RelativePosition.x, 4);
			Assert.Equal((float)postXY[3 * i + 2], players[i].RelativePosition.y, 4);
		}
	}

	[Fact]
	public void ANewFormationPlacesItsPlayersAroundItsPointForItsPhase()
	{
		Formation kickOff = Formation.CreateFormation(EGameMode.Foosball, EGamePhase.Default, EGravityPoint.Pt2X1, ETeam.Stripped, new Vector2(0.5f, 0.5f));
		AssertPlayers(kickOff, EPost.Defender, 0.4f, 0.5f, EPost.MidField, 0.5f, 0.6f, EPost.Striker, 0.6f, 0.5f, EPost.MidField, 0.5f, 0.5f);
		Assert.Equal(new[] { false, false, false, true }, kickOff.Players.ConvertAll(p => p.IsBallHolderAtStart).ToArray());

		// The point is kept 0.1 inside the field, so the players around it stay on the field.
		Formation corner = Formation.CreateFormation(EGameMode.Foosball, EGamePhase.LeftCornerAttack, EGravityPoint.Count, ETeam.Count, new Vector2(0.95f, 0.02f));
		// With the point held at (0.9, 0.1), the striker lands 0.1 further on x at (1, 0.1), and
		// two midfielders sit 0.1 either side on y at (0.9, 0.2) and (0.9, 0).
		AssertPlayers(corner, EPost.MidField, 1f, 1f, EPost.MidField, 0.9f, 0.2f, EPost.Striker, 1f, 0.1f, EPost.MidField, 0.9f, 0f);
		Assert.DoesNotContain(corner.Players, p => p.IsBallHolderAtStart);

		// The player count depends on the mode: Futvolley's attack builds two players and Jokgu's
		// builds none.
		Assert.Equal(2, Formation.CreateFormation(EGameMode.Futvolley, EGamePhase.Attack, EGravityPoint.Count, ETeam.Count, Vector2.zero).Players.Count);
		Assert.Empty(Formation.CreateFormation(EGameMode.Jokgu, EGamePhase.Attack, EGravityPoint.Count, ETeam.Count, Vector2.zero).Players);
	}

	[Fact]
	public void APositionIsMirroredForTheRightSideAndAnEditedOneReadBackAsAFractionOfTheField()
	{
		// The field is 100 by 60 with its lower corner at (-50, -30), so its centre is the origin.
		Vector2 corner = new Vector2(-50f, -30f), size = new Vector2(100f, 60f);
		Formation formation = new Formation(EGamePhase.Attack, EGravityPoint.Pt1X1, ETeam.Stripped);
		formation.AddPlayerPosition(EPost.Defender, new Vector2(0.25f, 0.5f));
		formation.AddPlayerPosition(EPost.Striker, new Vector2(0.5f, 0.5f), true);
		formation.TransformPosition(corner, size);
		// Relative (0.25, 0.5) gives x = -50 + 0.25 * 100 = -25 and z = -30 + 0.5 * 60 = 0, with
		// the height 2 in y. Passing false mirrors x to -50 + 0.75 * 100 = 25.
		Assert.Equal(new Vector3(-25f, 2f, 0f), formation.Players[0].GetFieldPosition(true, 2f));
		Assert.Equal(new Vector3(25f, 2f, 0f), formation.Players[0].GetFieldPosition(false, 2f));

		// The editor drops a player at a field position.
		formation.SetPlayerPosition(0, new Vector2(-40f, 18f), corner, size);
		// (-40, 18) becomes ((-40 + 50) / 100, (18 + 30) / 60) = (0.1, 0.8). (0, -27) lands at x
		// 0.5, which the test shows reads as Right.
		formation.SetPlayerPosition(1, new Vector2(0f, -27f), corner, size);
		Assert.Equal(new Vector2(0.1f, 0.8f), formation.Players[0].RelativePosition);
		Assert.Equal(ESide.Left, formation.Players[0].Side);
		Assert.Equal(ESide.Right, formation.Players[1].Side);
		// Only the given index holds the ball afterwards, even though player 1 was added with
		// true.
		formation.SetBallHolderAtStart(0);
		Assert.True(formation.Players[0].IsBallHolderAtStart);
		Assert.False(formation.Players[1].IsBallHolderAtStart);
	}
}
