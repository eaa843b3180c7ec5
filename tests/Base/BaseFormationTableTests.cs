/*
 * Tests the formation table in three ways: reading gravity points and formations from
 * Config/Formations.xml, saving a gravity point through the formation editor, and choosing or
 * blending formations for a game situation. Each test makes its own input. It either writes the
 * XML resource before FormationTable.CreateFormationTable reads it, or adds Formation objects to
 * an empty table. Gravity points are fractions of the field from 0 to 1, and asking for the other
 * side (the bool false) gives a point mirrored in both axes. The editor test reaches private
 * members of FormationEditor by reflection, so renaming them breaks it.
 */
using System.Reflection;
using MelvoNia.Formation;
using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;

public class BaseFormationTableTests : BaseScene
{
	/// <summary>
	/// Compares each coordinate to four decimal places, because the values pass through parsing and
	/// float arithmetic.
	/// </summary>
	static void AssertNear(Vector2 expected, Vector2 actual)
	{
		Assert.Equal(expected.x, actual.x, 4);
		Assert.Equal(expected.y, actual.y, 4);
	}

	[Fact]
	public void TheFormationFileFillsTheTable()
	{
		// Only Pt2X1 is listed for each phase. The KickOff formation leaves GravityPoint and Team
		// empty, and the Defender has no IsBallHolderAtStart attribute.
		WriteResource("Config/Formations.xml", "<Formations><GravityPoints>"
			+ "<Attack><Point Name=\"Pt2X1\" X=\"0.4\" Y=\"0.5\"/></Attack><Defense><Point Name=\"Pt2X1\" X=\"0.6\" Y=\"0.5\"/></Defense>"
			+ "</GravityPoints><GameMode Type=\"Foosball\">"
			+ "<Formation GamePhase=\"Attack\" GravityPoint=\"Pt2X1\" Team=\"Stripped\">"
			+ "<Player Post=\"Defender\" PosX=\"0.3\" PosY=\"0.5\"/><Player Post=\"Striker\" PosX=\"0.5\" PosY=\"0.25\" IsBallHolderAtStart=\"True\"/></Formation>"
			+ "<Formation GamePhase=\"KickOff\" GravityPoint=\"\" Team=\"\"><Player Post=\"MidField\" PosX=\"0.5\" PosY=\"0.5\"/></Formation>"
			+ "</GameMode></Formations>");
		FormationTable table = FormationTable.CreateFormationTable();

		AssertNear(new Vector2(0.4f, 0.5f), table.GetGravityPoint(EGamePhase.Attack, EGravityPoint.Pt2X1, true));
		// The false side mirrors the Attack point: 1 - 0.4 = 0.6, and 1 - 0.5 keeps y at 0.5.
		AssertNear(new Vector2(0.6f, 0.5f), table.GetGravityPoint(EGamePhase.Attack, EGravityPoint.Pt2X1, false));
		AssertNear(new Vector2(0.6f, 0.5f), table.GetGravityPoint(EGamePhase.Defense, EGravityPoint.Pt2X1, true));
		// The file does not set Pt1X1, yet mirrored it still reads (0.83, 0.8), the mirror of
		// (0.17, 0.2).
		AssertNear(new Vector2(0.83f, 0.8f), table.GetGravityPoint(EGamePhase.Attack, EGravityPoint.Pt1X1, false));

		Formation attack = table.FindFormation(EGameMode.Foosball, EGamePhase.Attack, ETeam.Stripped, EGravityPoint.Pt2X1);
		Assert.Equal(new[] { EPost.Defender, EPost.Striker }, attack.Players.ConvertAll(p => p.Post).ToArray());
		AssertNear(new Vector2(0.5f, 0.25f), attack.Players[1].RelativePosition);
		// The Defender, which lacks the attribute, reads as false.
		Assert.Equal(new[] { false, true }, attack.Players.ConvertAll(p => p.IsBallHolderAtStart).ToArray());
		// Empty GravityPoint and Team attributes are looked up as Count.
		Assert.NotNull(table.FindFormation(EGameMode.Foosball, EGamePhase.KickOff, ETeam.Count, EGravityPoint.Count));
		// FindFormation needs an exact match. No Tanneds attack is listed, so it gives null rather
		// than some other formation.
		Assert.Null(table.FindFormation(EGameMode.Foosball, EGamePhase.Attack, ETeam.Tanneds, EGravityPoint.Pt2X1));
	}

	[Fact]
	public void AGravityPointSavedInTheEditorReadsBackFromTheFormationFile()
	{
		// Both phase groups are empty, so the (0.6, 0.6) read back below can only come from what
		// the editor saves.
		WriteResource("Config/Formations.xml", "<Formations><GravityPoints><Attack/><Defense/></GravityPoints></Formations>");
		new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
		GameObject editor = new GameObject("FormationEditor");
		new GameObject("Selector").transform.parent = editor.transform;
		Transform corners = new GameObject("FieldCorners").transform;
		corners.parent = editor.transform;
		new GameObject("BottomLeft").transform.parent = corners;
		// The corners span 10 by 6 world units, from (-5, -3) to (5, 3).
		corners.Find("BottomLeft").position = new Vector3(-5f, -3f, 0f);
		new GameObject("TopRight").transform.parent = corners;
		corners.Find("TopRight").position = new Vector3(5f, 3f, 0f);
		FormationEditor formationEditor = editor.AddComponent<FormationEditor>();
		PlayerLoop.RunFrame();

		// The gravity points mode (it edits Defense), Pt2X1 dragged from the field's centre to (0.6, 0.6) of it, then Save.
		PropertyInfo mode = typeof(FormationEditor).GetProperty("EditorMode", BindingFlags.Instance | BindingFlags.NonPublic);
		// EditorMode is not public, so it is set by reflection, and renaming it breaks this test.
		mode.SetValue(formationEditor, System.Enum.ToObject(mode.PropertyType, 0));
		// Relative to the corners this is (1 + 5) / 10 = 0.6 and (0.6 + 3) / 6 = 0.6, and z plays
		// no part. The object is found by name, so the frame run above must already have made it.
		GameObject.Find("Pt2X1").transform.position = new Vector3(1f, 0.6f, 1f);
		typeof(FormationEditor).GetMethod("SaveGravityPoints", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(formationEditor, null);

		// A new table reads the file again, so this checks what was saved and not the editor's own
		// state.
		AssertNear(new Vector2(0.6f, 0.6f), FormationTable.CreateFormationTable().GetGravityPoint(EGamePhase.Defense, EGravityPoint.Pt2X1, true));
	}

	[Fact]
	public void TheFormationSharingMostWithTheSituationIsChosen()
	{
		FormationTable table = new FormationTable();
		Formation any = new Formation(EGamePhase.Default, EGravityPoint.Count, ETeam.Count);
		Formation attack = new Formation(EGamePhase.Attack, EGravityPoint.Count, ETeam.Count);
		Formation strippedAttack = new Formation(EGamePhase.Attack, EGravityPoint.Count, ETeam.Stripped);
		Formation tannedsDefense = new Formation(EGamePhase.Defense, EGravityPoint.Count, ETeam.Tanneds);
		// All four formations have Count as their gravity point, and any has Default as its phase.
		foreach (Formation f in new[] { any, attack, strippedAttack, tannedsDefense }) table.AddFormation(EGameMode.Foosball, f);

		Assert.Same(strippedAttack, table.FindMatchingFormation(EGameMode.Foosball, EGamePhase.Attack, ETeam.Stripped));
		// tannedsDefense shares only the team and its phase differs, so the Attack formation with
		// no team wins.
		Assert.Same(attack, table.FindMatchingFormation(EGameMode.Foosball, EGamePhase.Attack, ETeam.Tanneds));
		// No formation is for KickOff, so the Default-phase one is taken rather than
		// tannedsDefense.
		Assert.Same(any, table.FindMatchingFormation(EGameMode.Foosball, EGamePhase.KickOff, ETeam.Tanneds));
		Assert.Same(tannedsDefense, table.FindMatchingFormation(EGameMode.Foosball, EGamePhase.Defense, ETeam.Tanneds));
		// A mode with no formations gives null.
		Assert.Null(table.FindMatchingFormation(EGameMode.Jokgu, EGamePhase.Attack, ETeam.Stripped));
	}

	[Fact]
	public void APointBetweenGravityPointsBlendsTheirFormations()
	{
		FormationTable table = new FormationTable();
		// Each gravity point from BottomLeftCorner up to Count gets one Attack formation, placed
		// from the table's default points.
		for (EGravityPoint point = EGravityPoint.BottomLeftCorner; point < EGravityPoint.Count; ++point)
		{
			// Each player stands right of its gravity point, the one of Pt2X1 further than the others.
			Formation formation = new Formation(EGamePhase.Attack, point, ETeam.Count);
			Vector2 offset = new Vector2(point == EGravityPoint.Pt2X1 ? 0.2f : 0.1f, 0f);
			formation.AddPlayerPosition(point == EGravityPoint.Pt2X1 ? EPost.Striker : EPost.Defender, table.GetGravityPoint(EGamePhase.Attack, point, true) + offset);
			table.AddFormation(EGameMode.Foosball, formation);
		}
		// This formation has the Default phase, no gravity point and no team, and the Defense
		// query at the end falls back to it.
		Formation kickOff = new Formation(EGamePhase.Default, EGravityPoint.Count, ETeam.Count);
		kickOff.AddPlayerPosition(EPost.MidField, new Vector2(0.5f, 0.5f));
		table.AddFormation(EGameMode.Foosball, kickOff);

		// At Pt2X1's own spot (0.5, 0.5), its player stands 0.2 to the right, so x = 0.7.
		Formation.SPlayer atPoint = table.FindMatchingFormation(EGameMode.Foosball, EGamePhase.Attack, ETeam.Stripped, new Vector2(0.5f, 0.5f), true).Players[0];
		Assert.Equal(0.7f, atPoint.RelativePosition.x, 4);
		Assert.Equal(EPost.Striker, atPoint.Post);
		// Near a gravity point, its formation gives the posts.
		Assert.Equal(EPost.Striker, table.FindMatchingFormation(EGameMode.Foosball, EGamePhase.Attack, ETeam.Stripped, new Vector2(0.55f, 0.5f), true).Players[0].Post);
		// Half way from Pt1X1 (0.17, 0.2) to Pt2X1 (0.5, 0.5): half of each one's offset.
		Formation.SPlayer between = table.FindMatchingFormation(EGameMode.Foosball, EGamePhase.Attack, ETeam.Stripped, new Vector2(0.335f, 0.35f), true).Players[0];
		// The two players, at (0.27, 0.2) and (0.7, 0.5), average to (0.485, 0.35).
		Assert.Equal(0.485f, between.RelativePosition.x, 4);
		Assert.Equal(0.35f, between.RelativePosition.y, 4);
		// The right side finds Pt1X1 mirrored, at (0.83, 0.8), and takes its formation as stored.
		Formation.SPlayer mirrored = table.FindMatchingFormation(EGameMode.Foosball, EGamePhase.Attack, ETeam.Stripped, new Vector2(0.83f, 0.8f), false).Players[0];
		// The stored Pt1X1 player (0.17 + 0.1 = 0.27) comes back without mirroring.
		AssertNear(new Vector2(0.27f, 0.2f), mirrored.RelativePosition);
		Assert.Equal(EPost.Defender, mirrored.Post);

		// A phase with no formation of its own at the gravity points takes the one for any phase.
		Formation.SPlayer defense = table.FindMatchingFormation(EGameMode.Foosball, EGamePhase.Defense, ETeam.Stripped, new Vector2(0.3f, 0.4f), true).Players[0];
		AssertNear(new Vector2(0.5f, 0.5f), defense.RelativePosition);
	}
}
