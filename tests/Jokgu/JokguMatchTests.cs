using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;

/// <summary>
/// A Jokgu match as the program plays it, from the main menu's Jokgu button (see NetCourtMatch),
/// on the court the mode unlocks.
/// </summary>
public class JokguMatchTests : NetCourtMatch
{
	const string Hud = "GuiInGameHUD_Jokgu";
	static readonly string[] s_States = { "Idle", "IdleWithBall", "WalkWithBall", "Run", null, "Service", null, null, "TurnOnPlace" };
	static readonly string[] s_PassShootTypes = { "HeadLow", "FootLow", "FootSlide", "VolleyShoot", "SexyVolleyShoot", "HeadCrouch" };

	/// <summary>
	/// The court's prefab: its bounds and free zones, three start spots and a service spot a side,
	/// the net (1 m high) under its over-net marker, the court's floor and the bounds' ground; the
	/// field's ball; the bodies of both teams' avatars.
	/// </summary>
	void CourtArt(ETeam field, ETeam team0, ETeam team1)
	{
		GameObject court = Prefab("Prefabs/Gameplay/Field/Jokgu/" + field);
		court.AddComponent<Jokgu.Field.Field>();
		GameObject bounds = NetCourt.Piece(court, "BoundsJG", Vector3.zero);
		NetCourt.Piece(bounds, "BottomLeftJG", new Vector3(-6f, 0f, -4f));
		NetCourt.Piece(bounds, "TopRightJG", new Vector3(6f, 0f, 4f));
		NetCourt.Piece(bounds, "BottomLeftFreeZoneJG", new Vector3(-10f, 0f, -7f));
		NetCourt.Piece(bounds, "TopRightFreeZoneJG", new Vector3(10f, 0f, 7f));
		NetCourt.Piece(bounds, "ServiceLeftJG", new Vector3(-8f, 0f, 0f));
		NetCourt.Piece(bounds, "ServiceRightJG", new Vector3(8f, 0f, 0f));
		GameObject starts = NetCourt.Piece(court, "StartPositionsJG", Vector3.zero);
		foreach (string side in new[] { "Left", "Right" })
		{
			float x = side == "Left" ? -1f : 1f;
			NetCourt.Piece(starts, side + "MiddleStartPosJG", new Vector3(7f * x, 0f, 0f));
			NetCourt.Piece(starts, side + "BotStartPosJG", new Vector3(3f * x, 0f, -2f));
			NetCourt.Piece(starts, side + "TopStartPosJG", new Vector3(3f * x, 0f, 2f));
		}
		GameObject net = NetCourt.Piece(court, "JokguNet", Vector3.zero);
		NetCourt.Piece(net, "JokguOverNet", new Vector3(0f, 1f, 0f));
		BoxCollider mesh = NetCourt.Piece(net, "NetMesh", new Vector3(0f, 0.5f, 0f), typeof(BoxCollider)).GetComponent<BoxCollider>();
		mesh.gameObject.layer = (int)Jokgu.ELayer.Net;
		mesh.size = new Vector3(0.05f, 1f, 20f);
		NetCourt.Floor(court, (int)Jokgu.ELayer.Court, -6f, 6f);
		NetCourt.Floor(court, (int)Jokgu.ELayer.Bounds, -30f, -6f);
		NetCourt.Floor(court, (int)Jokgu.ELayer.Bounds, 6f, 30f);

		NetCourt.Ball(Prefab("Prefabs/Gameplay/Ball/Jokgu/" + field + "Ball"));
		NetCourt.Target(Prefab("Prefabs/Gameplay/Target/TargetPlacement"));
		// Slot 0 is the captain (Lechuga for the Stripped), slot 1 the goalkeeper (the full back for
		// the Granates), slot 2 a man.
		foreach (ETeam team in new[] { team0, team1 })
			foreach (string avatar in new[] { team == ETeam.Stripped ? "Lechuga" : "Captain", team == ETeam.Granates ? "FullBack" : "GoalKeeper", "Man" })
				NetCourt.Body(Prefab("Prefabs/Gameplay/Avatar/Jokgu/" + team + "/" + avatar), s_States, s_PassShootTypes);
	}

	[Fact]
	public void TheHumansServeCrossesTheNetItsPointsShowOnTheHudAndFiveAcesWinTheSet()
	{
		CourtArt(ETeam.EasternIceCubes, ETeam.Stripped, ETeam.Granates);
		Jokgu.DataTable match = (Jokgu.DataTable)Launch("LaunchJokgu", Hud, ETeam.EasternIceCubes, ETeam.Stripped, ETeam.Granates).DataTable;
		Jokgu.Avatar.AvatarController server = match.Teams[0].Avatars[0];
		ServeAcesToTheEndOfTheSet(Hud, server.HasTheBall, () => match.Ball.Position, () => match.Ball.Velocity);
	}
}
