using System;
using System.Collections.Generic;
using JalbeVio;
using JalbeVio.XKInput;
using Sports.View;
using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;
using EEvent = MelvoNia.Constants.Event.EEvent;

/// <summary>
/// Job 10, a PassToTen match as the program plays it: from the main menu behind the account gate,
/// the selection the menu pages write, the team composer, then the Game view, which loads the match
/// through the PassToTen factory and ticks its rules and state; the test only presses the keys the
/// input bindings name, sets the arrows' axes and runs frames.
/// </summary>
public class PassToTenJobTests : GuiScene
{
	readonly List<GameObject> m_Prefabs = new List<GameObject>();

	// The HUD's screen (the clock, each team's name, best series and rounds, the possession bars
	// with their glows, the pass count), the panel the match's events are shown on, and the end of
	// the round's page (each team's score and rounds).
	static void HudArt()
	{
		GameObject hud = ScreenArt("GuiStates/GuiInGameHUD_PassToTen");
		Child(Child(hud, "Score"), "Time", typeof(MeshRenderer), typeof(tk2dTextMesh));
		foreach (string team in new[] { "1", "2" })
		{
			Child(Child(hud, "Team" + team), "Score", typeof(MeshRenderer), typeof(tk2dTextMesh));
			Child(hud, "TeamName" + team, typeof(MeshRenderer), typeof(tk2dTextMesh));
			Child(hud, "Rounds" + team);
		}
		foreach (string bar in new[] { "Left", "Right", "LeftGlow", "RightGlow" }) Child(hud, bar, typeof(MeshRenderer), typeof(tk2dSprite));
		Child(hud, "PassText", typeof(MeshRenderer), typeof(tk2dTextMesh));
		Child(ScreenArt("InGame/EventPanel"), "EventText", typeof(MeshRenderer), typeof(tk2dTextMesh));
		GameObject end = ScreenArt("GuiStates/GuiEndOfRound");
		foreach (string team in new[] { "1", "2" })
		{
			Child(end, "Score" + team, typeof(MeshRenderer), typeof(tk2dTextMesh));
			GameObject rounds = Child(end, "Rounds" + team);
			foreach (string chevron in new[] { "1", "2", "3" }) Child(rounds, chevron, typeof(MeshRenderer), typeof(tk2dSprite));
		}
	}

	static string Text(string page, string name)
	{
		return Finder.FindGameObject(Fsm.GetState(page).ScreenPrefab, name).GetComponent<tk2dTextMesh>().text;
	}

	/// <summary>
	/// Runs frames until the condition holds, at most max; before each frame the player's hands
	/// act on what the screen shows.
	/// </summary>
	static void Until(Func<bool> condition, int max, Action hands)
	{
		for (int frame = 0; frame < max && !condition(); ++frame)
		{
			hands();
			PlayerLoop.RunFrame();
		}
		Assert.True(condition(), "not reached in " + max + " frames");
	}

	static KeyCode Key(string command)
	{
		return ((CommandKey)Singleton<InputManager>.Instance.GetCommand(command)).KeyCode;
	}

	[Fact]
	public void TheKeyboardPlayerKicksOffPassesAreCountedAndTheRoundEndsWhenTimeIsUp()
	{
		Start();
		ToMainMenu();
		PassToTenMatchScene.BuildArt(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, m_Prefabs);
		HudArt();
		// The players' page puts the first keyboard on the first team, the teams' page writes the
		// rest of the selection and opens the team composer.
		ExchangeTable table = ExchangeTable.Instance();
		Sports.View.View.GetExchangeTable = table;
		PassToTenMatchScene.Select(table, ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 1);
		Singleton<Gui.GuiManager>.Instance.Controller(EController.Keyboard1).ControllerSide = -1;
		List<object[]> restarted = new List<object[]>();
		Singleton<NotifierManager>.Instance.RegisterDelegate(args => restarted.Add(args), EEvent.Action_Restarted);
		Fsm.ChangeMasterView(new MelvoNia.View.TeamComposer(false));
		PlayerLoop.RunFrames(60);
		Assert.IsType<MelvoNia.View.Game>(View);
		Assert.Equal("GuiLoading", Current);

		// The loading page waits for the menus' A.
		Input.SetKey(Key("ButtonStartSelectK1"), true);
		PlayerLoop.RunFrame();
		Input.SetKey(Key("ButtonStartSelectK1"), false);
		PlayerLoop.RunFrames(300);
		PassToTen.DataTable match = (PassToTen.DataTable)((MelvoNia.View.Game)View).DataTable;
		PassToTen.Avatar.IAvatar mine = ((PassToTen.HumanPlayer.HumanPlayer)match.Players[0]).Controllable;
		Assert.True(Fsm.GetState("GuiInGameHUD_PassToTen").IsActive);
		Assert.Equal("01:30", Text("GuiInGameHUD_PassToTen", "Time"));
		Assert.Empty(restarted);

		// The arrows lead the player's avatar to the ball on the kick-off spot: it takes the ball
		// and play starts.
		Until(() => match.BallHolder != null, 600, () =>
		{
			Vector3 way = (match.Ball.Position - mine.Position).NoY().NormalizedSafe();
			Input.SetAxis("ArrowsHorizontal", way.x);
			Input.SetAxis("ArrowsVertical", way.z);
		});
		Input.SetAxis("ArrowsHorizontal", 0);
		Input.SetAxis("ArrowsVertical", 0);
		PlayerLoop.RunFrame();
		Assert.Same(mine, match.BallHolder);
		Assert.Single(restarted);

		// A passes to a teammate; the HUD counts the pass and the clock runs.
		Until(() => Text("GuiInGameHUD_PassToTen", "PassText") != "0", 600, () => Input.SetKey(Key("ButtonAK1"), match.BallHolder == mine && Time.frameCount % 2 == 0));
		Input.SetKey(Key("ButtonAK1"), false);
		Assert.True(match.ElapsedTime > 0f);

		// The AI plays on until time is up; the round's page shows the best series.
		Until(() => Current == "GuiEndOfRound", 9000, () => { });
		Assert.Equal("00:00", Text("GuiInGameHUD_PassToTen", "Time"));
		Assert.Equal(new[] { match.TeamsScore[0].ToString(), match.TeamsScore[1].ToString() }, new[] { Text("GuiEndOfRound", "Score1"), Text("GuiEndOfRound", "Score2") });
		Assert.True(match.TeamsScore[0] + match.TeamsScore[1] > 0);
	}

	public override void Dispose()
	{
		ExchangeTable.Instance().Shutdown();
		foreach (GameObject prefab in m_Prefabs) UnityEngine.Object.DestroyImmediate(prefab);
		base.Dispose();
	}
}
