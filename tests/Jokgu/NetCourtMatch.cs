using System;
using System.Collections.Generic;
using Gui;
using JalbeVio;
using JalbeVio.XKInput;
using MelvoNia.Constants.ExchangeTable;
using Sports.View;
using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;

/// <summary>
/// A Jokgu or Futvolley match as the program plays it: behind the account gate, the main menu's
/// button of the mode, the selection its player and team pages write (keyboard 1 alone on team 0,
/// the mode's own court), the team composer, then the Game view, which loads the match through the
/// mode's factory, waits on the loading page for A and ticks the match state and its rules. The
/// test presses the keys the input bindings name and runs frames. The prefabs the match loads get
/// the named children and components the code reads; the court is 12 m long, its net at x = 0.
/// </summary>
public abstract class NetCourtMatch : GuiScene
{
	readonly List<GameObject> m_Art = new List<GameObject>();

	/// <summary>
	/// The placeholder prefab at this path, as the asset manager instantiates it, dropped after the
	/// test.
	/// </summary>
	protected GameObject Prefab(string path)
	{
		return Keep((GameObject)Resources.Load(path));
	}

	GameObject Keep(GameObject prefab)
	{
		if (!m_Art.Contains(prefab)) m_Art.Add(prefab);
		return prefab;
	}

	/// <summary>
	/// The key the input bindings give this command.
	/// </summary>
	protected static KeyCode Key(string command)
	{
		return ((CommandKey)Singleton<InputManager>.Instance.GetCommand(command)).KeyCode;
	}

	/// <summary>
	/// The match's screens: the mode's HUD (each team's name, score, set chevrons and action
	/// prompts), its event panel and the end of round; the ball's effects, shadow and trajectory.
	/// </summary>
	void MatchScreens(string hud)
	{
		GameObject screen = Keep(ScreenArt("GuiStates/" + hud)), endOfRound = Keep(ScreenArt("GuiStates/GuiEndOfRound"));
		for (int team = 1; team <= 2; ++team)
		{
			foreach (GameObject page in new[] { screen, endOfRound })
			{
				Child(page, "Score" + team, typeof(MeshRenderer), typeof(tk2dTextMesh));
				Child(page, "TeamName" + team, typeof(MeshRenderer), typeof(tk2dTextMesh));
				GameObject rounds = Child(page, "Rounds" + team);
				for (int chevron = 1; chevron <= 3; ++chevron) Child(rounds, chevron.ToString(), typeof(MeshRenderer), typeof(tk2dSprite));
			}
			GameObject actions = Child(screen, "Team" + team);
			foreach (string action in new[] { "Action1Text", "Action2Text" })
			{
				GameObject text = Child(actions, action, typeof(MeshRenderer), typeof(tk2dTextMesh));
				Child(text, "TextGlow", typeof(MeshRenderer), typeof(tk2dTextMesh));
				Child(text, "ActionButton", typeof(MeshRenderer), typeof(tk2dSprite));
				Child(text, "ActionButtonGlow", typeof(MeshRenderer), typeof(tk2dSprite));
			}
		}
		Child(Prefab("Prefabs/Screen/InGame/EventPanel"), "EventText", typeof(MeshRenderer), typeof(tk2dTextMesh));
		foreach (string path in new[] { "Prefabs/Gameplay/Fx/Particle_Smoke", "Prefabs/Gameplay/Fx/Particle_Hit" }) Prefab(path).AddComponent<ParticleSystem>();
		foreach (string path in NetCourt.s_BallArt) Prefab(path);
		NetCourt.BallArt();
	}

	/// <summary>
	/// The match from the mode's button to its first serve: the Game view, its HUD up.
	/// </summary>
	protected MelvoNia.View.Game Launch(string launcher, string hud, ETeam field, ETeam team0, ETeam team1)
	{
		Start();
		ToMainMenu();
		MatchScreens(hud);
		Press(launcher);

		// The player page: keyboard 1 stepped to the left team.
		ExchangeTable table = Sports.View.View.GetExchangeTable;
		table.AddElement(ESelection_Key.HumanPlayersCount, 1);
		table.AddElement(ESelection_Key.TeamPlayerCount, new int[] { 1, 0 });
		table.AddElement(ESelection_Key.PlayersSide, new int[] { 0 });
		table.AddElement(ESelection_Key.PlayersController, new int[] { 1 });
		table.AddElement(ESelection_Key.PlayersControllerIdx, new int[] { (int)EController.Keyboard1 });
		Singleton<GuiManager>.Instance.Controller(EController.Keyboard1).ControllerSide = -1;
		// The team page: the court the mode unlocks, the options' defaults, the two teams.
		table.AddElement(ESelection_Key.Field, field);
		table.AddElement(ESelection_Key.Handicap, 0);
		table.AddElement(ESelection_Key.ValuesToReach, new int[] { 3, 1 });
		table.AddElement(ESelection_Key.DifficultyEnum, EDifficulty.Medium);
		table.AddElement(ESelection_Key.Team0, team0);
		table.AddElement(ESelection_Key.Team1, team1);
		table.AddElement(ESelection_Key.TeamsFromPanYQueso, false);
		table.AddElement(ESelection_Key.TeamAtHome, 0);
		table.AddElement(ESelection_Key.IsStoryMode, false);
		Select(table);
		Fsm.ViewFSM.SaveExchangeTable(table);
		Sports.View.View.GetExchangeTable = table;
		Fsm.ChangeMasterView(new MelvoNia.View.TeamComposer(false));

		// The loading page shows its A once the match is built.
		for (int frame = 0; frame < 300 && !(Fsm.GetState("GuiLoading") is GuiLoading loading && loading.IsLoaded); ++frame) PlayerLoop.RunFrame();
		KeyCode a = Key("ButtonStartSelectK1");
		Input.SetKey(a, true);
		PlayerLoop.RunFrames(2);
		Input.SetKey(a, false);
		for (int frame = 0; frame < 300 && Current != hud; ++frame) PlayerLoop.RunFrame();
		return (MelvoNia.View.Game)View;
	}

	/// <summary>
	/// What the team page writes for this mode alone.
	/// </summary>
	protected virtual void Select(ExchangeTable table)
	{
	}

	/// <summary>
	/// Frames of play until the condition holds, at most the given count: whenever the human's
	/// avatar holds the ball, keyboard 1's B is held a third of a second to serve, then released.
	/// </summary>
	void Play(Func<bool> humanHoldsBall, Func<bool> until, int frames)
	{
		KeyCode b = Key("ButtonBK1");
		for (int frame = 0, held = 0; frame < frames && !until(); ++frame)
		{
			if (held == 0 && humanHoldsBall()) held = 1;
			else if (held > 0 && ++held > 20) held = 0;
			Input.SetKey(b, held > 0);
			PlayerLoop.RunFrame();
		}
	}

	/// <summary>
	/// The human, on the left, serves with B: the ball flies over the net into the right court.
	/// Unreturned, the point shows on the HUD; the scorer serves again, and at 5-0 the set is won
	/// and the end of round shows it.
	/// </summary>
	protected void ServeAcesToTheEndOfTheSet(string hud, Func<bool> humanHoldsBall, Func<Vector3> ballPosition, Func<Vector3> ballVelocity)
	{
		Assert.True(humanHoldsBall());
		Assert.Equal(new[] { "0", "0" }, new[] { Text(hud, "Score1"), Text(hud, "Score2") });

		Play(humanHoldsBall, () => ballPosition().x > 0f, 120);
		Assert.False(humanHoldsBall());
		Assert.True(ballPosition().y > 1f && ballVelocity().x > 0f);

		Play(humanHoldsBall, () => Text(hud, "Score1") == "1", 240);
		Assert.Equal(new[] { "1", "0" }, new[] { Text(hud, "Score1"), Text(hud, "Score2") });

		Play(humanHoldsBall, () => Current == "GuiEndOfRound", 2400);
		Assert.Equal("GuiEndOfRound", Current);
		Assert.Equal(new[] { "5", "0" }, new[] { Text("GuiEndOfRound", "Score1"), Text("GuiEndOfRound", "Score2") });
	}

	/// <summary>
	/// The text of the named child of a page: a HUD's or the end of round's "Score1", ...
	/// </summary>
	protected static string Text(string page, string name)
	{
		return Finder.FindGameObject(Fsm.GetState(page).ScreenPrefab, name).GetComponent<tk2dTextMesh>().text;
	}

	public override void Dispose()
	{
		ExchangeTable.Instance().Shutdown();
		foreach (GameObject prefab in m_Art) UnityEngine.Object.DestroyImmediate(prefab);
		base.Dispose();
	}
}
