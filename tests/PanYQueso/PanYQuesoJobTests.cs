using System.Collections.Generic;
using Gui;
using JalbeVio;
using JalbeVio.XKInput;
using MelvoNia;
using Sports.View;
using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;
using ESelection_Key = MelvoNia.Constants.ExchangeTable.ESelection_Key;

/// <summary>
/// A PanYQueso round as the program joins it: from the main menu, the mode's button, the
/// selection as the players and teams pages write it, the team composer, then the Game view
/// (LoadGame, InitGame, the PanYQueso GameFactory), the loading page's A and the round's state,
/// which the view's own update ticks. The test only presses the keys the bindings name.
/// </summary>
public class PanYQuesoJobTests : GuiScene
{
	readonly float m_PreviousFrameTime = PlayerLoop.FrameTime;
	List<GameObject> m_Prefabs;

	static KeyCode Key(string command)
	{
		return ((CommandKey)Singleton<InputManager>.Instance.GetCommand(command)).KeyCode;
	}

	/// <summary>
	/// A key pressed for a frame and released the next: the menus and the round act on the release.
	/// </summary>
	static void Tap(KeyCode key)
	{
		Input.SetKey(key, true);
		PlayerLoop.RunFrame();
		Input.SetKey(key, false);
		PlayerLoop.RunFrame();
	}

	/// <summary>
	/// The round's HUD, given what it holds: each side's energy bar, event panel and places'
	/// selector, and the A over the called avatar.
	/// </summary>
	static GameObject HudArt()
	{
		GameObject hud = ScreenArt("GuiStates/GuiInGameHUD_PanYQueso");
		Child(Child(hud, "LeftHUD"), "EnergyBar_Left", typeof(MeshRenderer), typeof(tk2dSprite));
		Child(Child(hud, "RightHUD"), "EnergyBar_Right", typeof(MeshRenderer), typeof(tk2dSprite));
		Child(hud, "AvatarIcon_A", typeof(MeshRenderer), typeof(tk2dSprite));
		foreach (string side in new[] { "Left", "Right" })
		{
			Child(Child(hud, "EventPanel" + side), "EventText", typeof(MeshRenderer), typeof(tk2dTextMesh));
			GameObject selector = Child(hud, "Selector" + side, typeof(MeshRenderer), typeof(tk2dSprite));
			for (int i = 0; i < 5; ++i) Child(selector, "selector" + i, typeof(MeshRenderer), typeof(tk2dSprite));
			Child(selector, "Cursor", typeof(MeshRenderer), typeof(tk2dSprite));
			Child(selector, "Border", typeof(MeshRenderer), typeof(tk2dSprite));
		}
		return hud;
	}

	[Fact]
	public void ARoundFromTheMenusIsPlayedInTheGameViewTillItsTeamsGoToTheFoosballMatch()
	{
		// The player runs at 30 frames a second: a round lasts about a minute of play.
		PlayerLoop.FrameTime = 1f / 30f;
		Start();
		ToMainMenu();
		// A new save holds one team: the game's own key combination unlocks them all.
		foreach (KeyCode key in new[] { KeyCode.F3, KeyCode.F6, KeyCode.F9 }) Input.SetKey(key, true);
		PlayerLoop.RunFrame();
		foreach (KeyCode key in new[] { KeyCode.F3, KeyCode.F6, KeyCode.F9 }) Input.SetKey(key, false);
		ETeam field = (ETeam)Singleton<SaveManager>.Instance.GetValue("LastFieldSelected");
		m_Prefabs = PanYQuesoPitch.BuildPrefabs(field);
		m_Prefabs.Add(HudArt());

		Press("LaunchPanYQueso");
		Assert.Equal("GuiSelectPlayers", Current);

		// The players page: keyboard 1 on the left; the teams page: Stripped against Granates.
		ExchangeTable table = Sports.View.View.GetExchangeTable;
		Singleton<GuiManager>.Instance.Controller(EController.Keyboard1).ControllerSide = -1;
		table.AddElement(ESelection_Key.HumanPlayersCount, 1);
		table.AddElement(ESelection_Key.TeamPlayerCount, new int[] { 1, 0 });
		table.AddElement(ESelection_Key.PlayersSide, new int[] { 0 });
		table.AddElement(ESelection_Key.PlayersController, new int[] { 1 });
		table.AddElement(ESelection_Key.PlayersControllerIdx, new int[] { (int)EController.Keyboard1 });
		table.AddElement(ESelection_Key.Field, field);
		table.AddElement(ESelection_Key.Handicap, 0);
		table.AddElement(ESelection_Key.ValuesToReach, new int[] { 3, 3 });
		table.AddElement(ESelection_Key.DifficultyEnum, EDifficulty.Medium);
		table.AddElement(ESelection_Key.Team0, ETeam.Stripped);
		table.AddElement(ESelection_Key.Team1, ETeam.Granates);
		table.AddElement(ESelection_Key.TeamsFromPanYQueso, false);
		table.AddElement(ESelection_Key.TeamAtHome, 0);
		table.AddElement(ESelection_Key.IsStoryMode, false);
		Fsm.ViewFSM.SaveExchangeTable(table);
		Sports.View.View.GetExchangeTable = table;
		Fsm.ChangeMasterView(new MelvoNia.View.TeamComposer(false));

		// The loading page waits for the menu's A once the round is built.
		PlayerLoop.RunFrames(60);
		MelvoNia.View.Game game = Assert.IsType<MelvoNia.View.Game>(View);
		Assert.Equal("GuiLoading", Current);
		PanYQueso.DataTable round = Assert.IsType<PanYQueso.DataTable>(game.DataTable);
		Assert.Null(round.GameFSM);
		Tap(Key("ButtonStartSelectK1"));
		PlayerLoop.RunFrames(60);
		PanYQueso.Game.InGame inGame = Assert.IsType<PanYQueso.Game.InGame>(round.GameFSM.CurrentState);
		Assert.True(Fsm.GetState("GuiInGameHUD_PanYQueso").IsActive);

		// The teams' captains face each other at the centre, the left one the human's; the other
		// twenty avatars wait to be picked.
		PanYQueso.Avatar.Avatar left = round.GetAvatarFromTeam(0, 0), right = round.GetAvatarFromTeam(1, 0);
		Assert.Equal(new[] { ETeam.Stripped, ETeam.Granates }, new[] { left.Team, right.Team });
		Assert.InRange(left.transform.position.x, -1.75f, -0.75f);
		Assert.InRange(right.transform.position.x, 0.75f, 1.75f);
		Assert.True(Vector3.Distance(Vector3.right, left.transform.forward) < 1e-4f && Vector3.Distance(Vector3.left, right.transform.forward) < 1e-4f);
		Assert.Equal(20, round.AvatarsToSelect().Length);
		Assert.Same(left, inGame.CurrentPlayer.AvatarControllable);
		Assert.InRange(inGame.CurrentDistanceBetweenFeet, 1.5f - 0.3f, 3.5f);

		// The human's A: his captain, standing on his left foot, steps with the right one as far as
		// the gauge stood, and the gauge holds.
		KeyCode a = Key("ButtonAK1");
		Tap(a);
		Assert.True(left.LockGauge && left.HasMoved);
		float gauge = left.GaugeProgress;
		PlayerLoop.RunFrames(10);
		Assert.Equal(gauge, left.GaugeProgress);
		Assert.Equal(PanYQueso.Avatar.Avatar.EAnimatorState.IdleRight, left.AnimatorState);

		// The human plays his turns as he sees them: A to step, to place his captain, to call an
		// avatar; with his team's places shown, the arrows and A to place the one he called. The
		// captains step in turn till their feet meet, then pick the waiting avatars in turn.
		PanYQueso.HumanPlayer.HumanPlayer human = round.Players[0];
		float[] moves = { -1, -1, 1, 1, 1, 1 };
		for (int frame = 0; frame < 4000 && View == game; ++frame)
		{
			Input.SetKey(a, frame % 20 == 0 && (inGame.CurrentSide == 0 || inGame.IsSelectingCaptainPos || human.IsSelectorActive));
			Input.SetAxis("ArrowsHorizontal", frame % 20 == 10 && human.IsSelectorActive ? moves[frame / 20 % moves.Length] : 0f);
			PlayerLoop.RunFrame();
		}

		// Both teams full, the round hands them to the Foosball match through the team composer.
		Assert.IsType<MelvoNia.View.TeamComposer>(View);
		Assert.Equal(EGameMode.Foosball, DebugComponent_Game.GameMode);
		object value = null;
		Assert.True(table.GetElement(ESelection_Key.TeamsFromPanYQueso, ref value) && (bool)value);
		HashSet<string> picked = new HashSet<string>();
		for (int side = 0; side < 2; ++side)
		{
			Assert.True(table.GetElement(ESelection_Key.Team0Keys + side, ref value));
			string[] keys = ((string)value).TrimEnd(';').Split(';');
			Assert.Equal(5, keys.Length);
			Assert.Contains((side == 0 ? "Stripped" : "Granates") + ":Generic1", keys);
			picked.UnionWith(keys);
		}
		Assert.Equal(10, picked.Count);
	}

	/// <summary>
	/// The round loads the unlocked teams only: after the first story reward (the Rolling Players),
	/// a round of Stripped against them has their captains and their waiting avatars, and none of a
	/// locked team.
	/// </summary>
	[Fact]
	public void TheRoundLoadsTheUnlockedTeamsWithTheChosenOnesCaptains()
	{
		Start();
		LockTableManager locks = Singleton<LockTableManager>.Instance;
		locks.AskForUnlock(ELockable.Team, ETeam.RollingPlayers);
		locks.ProcessUnlockRequests(true, null);
		m_Prefabs = PanYQuesoPitch.BuildPrefabs(ETeam.Stripped);
		ExchangeTable table = ExchangeTable.Instance();
		table.AddElement(ESelection_Key.HumanPlayersCount, 0);
		table.AddElement(ESelection_Key.Field, ETeam.Stripped);
		table.AddElement(ESelection_Key.Team0, ETeam.Stripped);
		table.AddElement(ESelection_Key.Team1, ETeam.RollingPlayers);

		PanYQueso.Game.GameFactory factory = Singleton<PanYQueso.Game.GameFactory>.Instance;
		PanYQueso.DataTable round = (PanYQueso.DataTable)factory.PrepareDataTableFromExchangeTable(table);
		Assert.NotNull(factory.ConfigureGame(null));

		Assert.Equal(ETeam.Stripped, round.GetAvatarFromTeam(0, 0)?.Team);
		Assert.Equal(ETeam.RollingPlayers, round.GetAvatarFromTeam(1, 0)?.Team);
		Assert.Equal(new[] { ETeam.Stripped, ETeam.Stripped, ETeam.Stripped, ETeam.Stripped, ETeam.RollingPlayers },
			System.Array.ConvertAll(round.AvatarsToSelect(), avatar => avatar.Team));
	}

	public override void Dispose()
	{
		ExchangeTable.Instance().Shutdown();
		PlayerLoop.FrameTime = m_PreviousFrameTime;
		if (m_Prefabs != null) foreach (GameObject prefab in m_Prefabs) Object.DestroyImmediate(prefab);
		base.Dispose();
	}
}
