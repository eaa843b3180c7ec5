using MelvoNia.Constants.ExchangeTable;
using Sports.View;
using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;

/// <summary>
/// A Futvolley match as the program plays it, from the main menu's Futvolley button (see
/// NetCourtMatch), on the sand court the mode unlocks.
/// </summary>
public class FutvolleyMatchTests : NetCourtMatch
{
	const string Hud = "GuiInGameHUD_FootVolley";
	static readonly string[] s_States = { "Idle", "IdleWithBall", "WalkWithBall", "Run", null, "Service", "Counter", null, "TurnOnPlace" };
	static readonly string[] s_PassShootTypes = { "HeadHigh", "HeadLow", "FootHigh", "FootLow", "FootSlide", "Bicycle" };

	/// <summary>
	/// The court's prefab: its bounds, two start spots and a service spot a side, the net (1 m
	/// high) under its over-net marker, the sand court and the ground beyond its ends; the field's
	/// ball; the avatars' target; the bodies of each role both teams may field.
	/// </summary>
	void CourtArt(ETeam field, ETeam team0, ETeam team1)
	{
		GameObject court = Prefab("Prefabs/Gameplay/Field/Futvolley/" + field);
		court.AddComponent<Futvolley.Field.Field>();
		GameObject bounds = NetCourt.Piece(court, "BoundsFV", Vector3.zero);
		NetCourt.Piece(bounds, "BottomLeftFV", new Vector3(-6f, 0f, -4f));
		NetCourt.Piece(bounds, "TopRightFV", new Vector3(6f, 0f, 4f));
		GameObject starts = NetCourt.Piece(court, "StartPositionsFV", Vector3.zero);
		foreach (string side in new[] { "Left", "Right" })
		{
			float x = side == "Left" ? -1f : 1f;
			NetCourt.Piece(starts, side + "BotStartPosFV", new Vector3(3f * x, 0f, -2f));
			NetCourt.Piece(starts, side + "TopStartPosFV", new Vector3(3f * x, 0f, 2f));
			NetCourt.Piece(starts, side + "ServiceStartPosFV", new Vector3(4f * x, 0f, 0f));
		}
		GameObject net = NetCourt.Piece(court, "FutvolleyNet", Vector3.zero);
		NetCourt.Piece(net, "FutvolleyOverNet", new Vector3(0f, 1f, 0f));
		BoxCollider mesh = NetCourt.Piece(net, "NetMesh", new Vector3(0f, 0.5f, 0f), typeof(BoxCollider)).GetComponent<BoxCollider>();
		mesh.gameObject.layer = 10;
		mesh.size = new Vector3(0.05f, 1f, 20f);
		NetCourt.Floor(court, 8, -6f, 6f);
		NetCourt.Floor(court, 27, -30f, -6f);
		NetCourt.Floor(court, 27, 6f, 30f);

		NetCourt.Ball(Prefab("Prefabs/Gameplay/Ball/Futvolley/" + field + "Ball"));
		NetCourt.Target(Prefab("Prefabs/Gameplay/Target/Target"));
		// The captain is Lechuga for the Stripped, the goalkeeper the full back for the Granates.
		foreach (ETeam team in new[] { team0, team1 })
			foreach (string avatar in new[] { team == ETeam.Stripped ? "Lechuga" : "Captain", team == ETeam.Granates ? "FullBack" : "GoalKeeper", "Man" })
				NetCourt.Body(Prefab("Prefabs/Gameplay/Avatar/Futvolley/" + team + "/" + avatar), s_States, s_PassShootTypes);
	}

	/// <summary>
	/// The team page draws two different roles a team out of captain, goalkeeper and man.
	/// </summary>
	protected override void Select(ExchangeTable table)
	{
		table.AddElement(ESelection_Key.AvatarTypes, new[] { EAvatar.Captain, EAvatar.Man, EAvatar.GoalKeeper, EAvatar.Captain });
	}

	[Fact]
	public void TheHumansServeCrossesTheNetItsPointsShowOnTheHudAndFiveAcesWinTheSet()
	{
		CourtArt(ETeam.Tanneds, ETeam.Stripped, ETeam.Granates);
		Futvolley.DataTable match = (Futvolley.DataTable)Launch("LaunchFutvolley", Hud, ETeam.Tanneds, ETeam.Stripped, ETeam.Granates).DataTable;
		Futvolley.Avatar.AvatarController server = match.Teams[0].Avatars[0];
		ServeAcesToTheEndOfTheSet(Hud, server.HasTheBall, () => match.Ball.Position, () => match.Ball.Velocity);
	}
}
