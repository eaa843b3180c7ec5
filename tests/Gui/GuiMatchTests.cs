using System.Collections.Generic;
using Gui;
using JalbeVio;
using JalbeVio.XKInput;
using MelvoNia.View;
using Sports.Game;
using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;
using ESelection_Key = MelvoNia.Constants.ExchangeTable.ESelection_Key;
using ExchangeTable = Sports.View.ExchangeTable;

/// <summary>
/// From the start, behind the account gate, to a match, as a player with the first pad goes: START
/// on the main menu, the stick and A through the main menu, the mini-games' page, the players' and
/// the teams' pages, then the Game view, which builds the mode's match through its factory. The
/// pages' art (their buttons wired to the launchers the prefabs hold) is given here.
/// </summary>
public class GuiMatchTests : GuiScene
{
	readonly List<GameObject> m_Prefabs = new List<GameObject>();
	readonly List<GameObject> m_Effects = new List<GameObject>();
	readonly List<Object> m_Art = new List<Object>();

	public GuiMatchTests()
	{
		MainMenuArt();
		SelectGameArt();
		SelectPlayersArt();
		SelectTeamArt(ETeam.Stripped, ETeam.Ultimate);
		StoryModeArt();
		Start();
		ToMainMenu();
	}

	[Fact]
	public void FastPlayGoesThroughThePlayersAndTeamsPagesToTheFoosballMatchTheGameViewBuilds()
	{
		FoosballMatchScene.BuildArt(ETeam.Stripped, ETeam.Stripped, ETeam.Stripped, m_Prefabs, m_Effects);
		FoosballJobTests.HudArt();

		// The menu waits for START; a locked mini-game's button only tells so.
		PressPad("ButtonStart1");
		Stick(1, -1f);
		PressPad("ButtonA1");
		Assert.IsType<SelectGameView>(View);
		PressPad("ButtonA1");
		Assert.Equal("GuiInformationPopup", Current);
		PressPad("ButtonB1");
		PressPad("ButtonB1");
		Assert.IsType<MainMenu>(View);

		// Fast play: the pad that opened the players' page has joined on the left.
		PressPad("ButtonA1");
		GuiSelectPlayers players = Assert.IsType<GuiSelectPlayers>(Fsm.GetCurrentState());
		Assert.True(players.IsAdded(EController.GamePad1));
		Assert.True(players.IsControllerValidPosition((int)EController.GamePad1));
		PickTeamsAndField(true);
		Assert.IsType<Game>(View);
		Assert.Equal("GuiLoading", Current);

		Game game = (Game)View;
		GuiLoading loading = (GuiLoading)Fsm.GetCurrentState();
		RunUntil(() => loading.IsLoaded);
		Assert.IsType<Foosball.Game.GameFactory>(game.GameFactory);
		Foosball.DataTable match = (Foosball.DataTable)game.DataTable;
		Assert.Equal(ETeam.Stripped, match.Field.FieldEnum);
		Assert.All(match.Teams, team => Assert.Equal(ETeam.Stripped, team.TeamEnum));
		Assert.Single(match.Players);
		// The loading page's A opens the match and its HUD.
		PressPad("ButtonA1");
		RunUntil(() => game.m_FoosballingameHUD != null);
		Assert.True(game.m_FoosballingameHUD.IsIn);
		Assert.Same(game.m_FoosballingameHUD, Fsm.GetState("GuiInGameHUD"));
		Assert.False(loading.IsIn);
		Assert.Equal(EController.GamePad1, match.Players[0].Controller);
	}

	/// <summary>
	/// Each mini-game, unlocked by the story match that unlocks it (Pan y queso never is locked),
	/// reaches the Game view with its own mode in the table that view reads its factory from.
	/// </summary>
	[Theory]
	[InlineData(EGameMode.Futvolley, 6, typeof(Futvolley.Game.GameFactory))]
	[InlineData(EGameMode.Jokgu, 2, typeof(Jokgu.Game.GameFactory))]
	[InlineData(EGameMode.PassToTen, 3, typeof(PassToTen.Game.GameFactory))]
	[InlineData(EGameMode.MetegolEntra, 1, typeof(Metegol.Game.GameFactory))]
	[InlineData(EGameMode.PanYQueso, 0, typeof(PanYQueso.Game.GameFactory))]
	public void EachMiniGamesButtonLeadsToItsOwnFactory(EGameMode mode, int storyWins, System.Type factory)
	{
		if (storyWins > 0)
		{
			CreateProfile("Tester");
			for (int i = 0; i < storyWins; ++i)
			{
				Fsm.ChangeMasterView(new StoryModeView());
				((StoryModeView)View).HasWon(1, new[] { false, false });
				PlayerLoop.RunFrames(3 * 60);
				Press("LaunchBackState");
			}
			ToMainMenu();
		}

		PressPad("ButtonStart1");
		Stick(1, -1f);
		PressPad("ButtonA1");
		while (Fsm.CurrentButton.name != "Button_" + mode) Stick(1, -1f);
		PressPad("ButtonA1");
		Assert.Equal("GuiSelectPlayers", Current);
		Assert.Equal(mode, DebugComponent_Game.GameMode);
		PickTeamsAndField(mode == EGameMode.PanYQueso);

		Assert.IsType<Game>(View);
		Assert.IsType(factory, Singleton<GameFactorySet>.Instance.FindFactoryForGame(Sports.View.View.GetExchangeTable));
	}

	/// <summary>
	/// The one player confirms on the left, takes Stripped for both sides and, when the field the
	/// page offers is locked, closes the pop-up and takes the first field; then the team composer.
	/// </summary>
	void PickTeamsAndField(bool pickField)
	{
		PressPad("ButtonA1");
		Assert.Equal("GuiSelectTeam", Current);
		PressPad("ButtonA1");
		Stick(0, -1f);
		PressPad("ButtonA1");
		if (pickField)
		{
			RunUntil(() => Current == "GuiInformationPopup");
			PressPad("ButtonB1");
			Stick(0, -1f);
			PressPad("ButtonA1");
		}
		RunUntil(() => View is TeamComposer);
		ExchangeTable table = Sports.View.View.GetExchangeTable;
		object team0 = null, team1 = null;
		table.GetElement(ESelection_Key.Team0, ref team0);
		table.GetElement(ESelection_Key.Team1, ref team1);
		Assert.Equal(ETeam.Stripped, team0);
		Assert.Equal(ETeam.Stripped, team1);
		PlayerLoop.RunFrame();
	}

	static void RunUntil(System.Func<bool> condition)
	{
		for (int i = 0; i < 600 && !condition(); ++i) PlayerLoop.RunFrame();
		Assert.True(condition());
	}

	#region The pad
	/// <summary>
	/// The first pad's button bound to this command: pressed a moment after the last, then let go,
	/// and the moment the press takes to act.
	/// </summary>
	static void PressPad(string command)
	{
		CommandXbox button = (CommandXbox)Singleton<InputManager>.Instance.GetCommand(command);
		KeyCode key = (KeyCode)((int)button.Pad + (int)button.ButtonName);
		PlayerLoop.RunFrames(30);
		Input.SetKey(key, true);
		PlayerLoop.RunFrame();
		Input.SetKey(key, false);
		PlayerLoop.RunFrames(20);
	}

	/// <summary>
	/// The first pad's stick pushed on one of its axes (0 across, 1 along), then let go.
	/// </summary>
	static void Stick(int axis, float value)
	{
		CommandJoyPadAxis stick = (CommandJoyPadAxis)Singleton<InputManager>.Instance.GetCommand("RunAxisPad1");
		string name = stick.Pad + "_" + stick.AxisName[axis];
		PlayerLoop.RunFrames(30);
		Input.SetAxis(name, value);
		PlayerLoop.RunFrames(2);
		Input.SetAxis(name, 0f);
		PlayerLoop.RunFrames(2);
	}
	#endregion

	#region Art
	/// <summary>
	/// A screen's prefab, which goes with the test.
	/// </summary>
	GameObject Art(string path)
	{
		GameObject prefab = ScreenArt(path);
		m_Art.Add(prefab);
		return prefab;
	}

	static GameObject Button(GameObject buttons, string name, GameObject launcher, float x, float y)
	{
		GameObject button = Child(buttons, name, typeof(MeshRenderer), typeof(tk2dSprite), typeof(MenuButton));
		button.transform.localPosition = new Vector3(x, y, 0);
		button.GetComponent<MenuButton>().targetObject = launcher;
		return button;
	}

	/// <summary>
	/// The main menu: its background movie, the fast play and mini-games' buttons.
	/// </summary>
	void MainMenuArt()
	{
		GameObject view = Art("MasterViews/MainMenu");
		Child(view, "BackGroundMovie", typeof(MeshRenderer), typeof(AudioSource), typeof(MoviePlayer));
		GameObject launcher = Child(view, "Launcher", typeof(LaunchScreenTransition));
		GameObject buttons = Child(view, "Buttons");
		Button(buttons, "Button_FastPlay", launcher, 0, 2).GetComponent<MenuButton>().messageName = "LaunchFastPlay";
		Button(buttons, "Button_SelectGame", launcher, 0, 0).GetComponent<MenuButton>().messageName = "LaunchSelectGameView";
		// What the menu's movie turns to once it has been entered before.
		m_Art.Add(Resources.Load<Material>("Graphics/Movies/IntroMainMenu"));
	}

	/// <summary>
	/// The mini-games' page: the preview area and a button a mode, top to bottom, with its lock.
	/// </summary>
	void SelectGameArt()
	{
		GameObject view = Art("MasterViews/SelectGame");
		GameObject area = Child(view, "MiniGameArea");
		Child(area, "MiniGamePreview", typeof(MeshRenderer), typeof(tk2dSprite));
		Child(area, "MiniGameIcon", typeof(MeshRenderer), typeof(tk2dSprite));
		Child(area, "MiniGameText", typeof(MeshRenderer), typeof(tk2dTextMesh));
		GameObject launcher = Child(view, "Launcher", typeof(LaunchScreenTransition));
		GameObject buttons = Child(view, "Buttons");
		EGameMode[] modes = { EGameMode.Futvolley, EGameMode.Jokgu, EGameMode.PassToTen, EGameMode.MetegolEntra, EGameMode.PanYQueso };
		for (int i = 0; i < modes.Length; ++i)
			Child(Button(buttons, "Button_" + modes[i], launcher, 0, 4 - 2 * i), "LockSprite", typeof(MeshRenderer), typeof(tk2dSprite));
	}

	/// <summary>
	/// The players' page: its four rows where a controller joins.
	/// </summary>
	void SelectPlayersArt()
	{
		GameObject page = Art("GuiStates/GuiSelectPlayers");
		for (int i = 1; i <= 4; ++i) Child(page, "PressStart" + i).transform.localPosition = new Vector3(0, 5 - 2 * i, 0);
	}

	/// <summary>
	/// The teams' page: a button a team, both players' icons and team names, each side's stats and
	/// posing (with the posing sprites), and the fields' scrolling list with its arrows.
	/// </summary>
	void SelectTeamArt(params ETeam[] teams)
	{
		GameObject page = Art("GuiStates/GuiSelectTeam");
		GameObject launcher = Child(page, "Launcher", typeof(LaunchSetGameParameters));
		GameObject buttons = Child(page, "Buttons");
		for (int i = 0; i < teams.Length; ++i) Button(buttons, "Button_Team" + teams[i], launcher, 2 * i, 2);
		foreach (string text in new[] { "PlayerOneIcon", "PlayerTwoIcon", "Team1Name", "Team2Name" }) Child(page, text, typeof(MeshRenderer), typeof(tk2dTextMesh));
		tk2dSpriteCollectionData posings = new tk2dSpriteCollectionData();
		List<tk2dSpriteDefinition> definitions = new List<tk2dSpriteDefinition> { new tk2dSpriteDefinition { name = "Posing_TeamRandom" } };
		foreach (ETeam team in teams) definitions.Add(new tk2dSpriteDefinition { name = "Posing_Team" + team });
		posings.spriteDefinitions = definitions.ToArray();
		foreach (string side in new[] { "Left", "Right" })
		{
			GameObject panel = Child(page, side + "TeamPanel");
			foreach (string stat in new[] { "Cleanliness", "Defense", "Attack", "MoveEasiness" })
				Child(Child(panel, stat, typeof(MeshRenderer), typeof(tk2dSprite)), "Arrow", typeof(MeshRenderer), typeof(tk2dSprite));
			GameObject posing = Child(page, side + "TeamPosing", typeof(MeshRenderer), typeof(tk2dSprite));
			posing.GetComponent<tk2dSprite>().Collection = posings;
			Child(posing, "LockTeam", typeof(MeshRenderer), typeof(tk2dSprite));
		}
		GameObject fields = Child(page, "Button_ScrollingFields", typeof(MeshRenderer), typeof(ScrollingListScript));
		ScrollingListScript list = fields.GetComponent<ScrollingListScript>();
		list.m_LeftArrow = Button(fields, "LeftArrow", fields, -2, 0);
		list.m_LeftArrow.GetComponent<MenuButton>().messageName = "ChangeToPreviousItemAsFieldUnlock";
		list.m_RightArrow = Button(fields, "RightArrow", fields, 2, 0);
		list.m_RightArrow.GetComponent<MenuButton>().messageName = "ChangeToNextItemAsFieldUnlock";
		GameObject items = Child(fields, "ItemsToScroll");
		for (ETeam field = ETeam.Stripped; field < ETeam.Count; ++field)
			Child(items, (field - ETeam.Stripped) + "_Field_" + field, typeof(MeshRenderer), typeof(tk2dTextMesh));
		list.m_ItemsCount = ETeam.Count - ETeam.Stripped;
	}
	#endregion

	public override void Dispose()
	{
		ExchangeTable.Instance().Shutdown();
		foreach (GameObject prefab in m_Prefabs) Object.DestroyImmediate(prefab);
		foreach (GameObject prefab in m_Effects) Object.DestroyImmediate(prefab);
		foreach (Object art in m_Art) Object.DestroyImmediate(art);
		base.Dispose();
	}
}
