using System.Collections.Generic;
using JalbeVio;
using Sports.View;
using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;
using EEvent = MelvoNia.Constants.Event.EEvent;

/// <summary>
/// A Foosball match as the program plays it: from the main menu behind the account gate, the
/// selection the menu pages write, the team composer, then the Game view, which loads the match
/// through the Foosball factory and ticks its rules and state. The test only presses the keys the
/// input bindings name (Return for the loading page's A, Keypad1 to pass, Keypad0 to shoot), sets
/// the arrows' axis and runs frames.
/// </summary>
public class FoosballJobTests : GuiScene
{
	readonly List<GameObject> m_Prefabs = new List<GameObject>();
	readonly List<GameObject> m_Effects = new List<GameObject>();

	static Foosball.DataTable Table { get { return ((MelvoNia.View.Game)View).DataTable as Foosball.DataTable; } }

	static Foosball.Avatar.IAvatar Human { get { return Table.Players[0].Controllable; } }

	[Fact]
	public void TheHumansKickOffStartsTheClockAShotInTheGoalScoresOnTheHudAndTheRoundEndsOnItsPage()
	{
		UnityEngine.Random.seed = 3;
		Start();
		ToMainMenu();
		HudArt();
		FoosballMatchScene.BuildArt(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, m_Prefabs, m_Effects);
		// As the players' page does for the first keyboard on the home side, then the teams' page.
		Singleton<Gui.GuiManager>.Instance.Controller(EController.Keyboard1).ControllerSide = -1;
		FoosballMatchScene.Select(Sports.View.View.GetExchangeTable, ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 1, 0, 1);
		var restarted = new List<float>();
		Singleton<NotifierManager>.Instance.RegisterDelegate(args => restarted.Add(Table.ElapsedTime), EEvent.Action_Restarted);
		Fsm.ChangeMasterView(new MelvoNia.View.TeamComposer(false));

		Until(() => Fsm.GetState("GuiLoading") is Gui.GuiLoading loading && loading.IsLoaded);
		Tap(KeyCode.Return);
		// The home team kicks off: the human's avatar takes the ball and waits for its pass.
		Until(() => View is MelvoNia.View.Game && Table != null && Table.BallHolder != null && Table.BallHolder == Human);
		PlayerLoop.RunFrames(30);
		Assert.Empty(restarted);
		Assert.Equal(0f, Table.ElapsedTime);
		Foosball.Avatar.IAvatar kicker = Human;
		Tap(KeyCode.Keypad1);
		Until(() => restarted.Count > 0 && Human != kicker && Human.HasTheBall() && !Human.AiBrain.Enable);
		PlayerLoop.RunFrames(10);
		Assert.Single(restarted);
		Assert.True(Table.ElapsedTime > 0);

		// The receiver runs at the opponents' goal and shoots from in front of it.
		Input.SetAxis("ArrowsHorizontal", 1);
		Until(() => Human.Position.x > 12);
		Input.SetAxis("ArrowsHorizontal", 0);
		Assert.Equal("0", Hud("Score1"));
		Input.SetKey(KeyCode.Keypad0, true);
		PlayerLoop.RunFrames(10);
		Input.SetKey(KeyCode.Keypad0, false);
		Until(() => Table.TeamsScore[0] > 0);
		Assert.Equal(new[] { 1, 0 }, Table.TeamsScore);
		Assert.Equal("1", Hud("Score1"));

		// The opponents kick off and the clock runs again.
		float atGoal = Table.ElapsedTime;
		Until(() => restarted.Count == 2, 600);
		PlayerLoop.RunFrames(30);
		Assert.True(Table.ElapsedTime > atGoal);

		// The round's minute of play runs out (the host here at 20 frames a second, the stoppages'
		// placements on top) and its page opens, the round counted to the side that scored more; the
		// human passes at each of its team's kick-offs.
		PlayerLoop.FrameTime = 1f / 20f;
		PlayUntil(() => Current == "GuiEndOfRound", 2500);
		Assert.True(Table.ElapsedTime >= 60 && Table.IsGameOver());
		Assert.Equal(1, Table.Teams[Table.TeamsScore[0] > Table.TeamsScore[1] ? 0 : 1].AchievedRounds);
	}

	static string Hud(string name)
	{
		return Finder.FindGameObject(Singleton<Gui.GuiManager>.Instance.GuiGoRoot, name).GetComponent<tk2dTextMesh>().text;
	}

	// Runs frames until done, at most that many.
	internal static void Until(System.Func<bool> done, int frames = 400)
	{
		for (int i = 0; i < frames && !done(); ++i) PlayerLoop.RunFrame();
		Assert.True(done());
	}

	// Runs frames until done, at most that many; whenever the human's avatar holds the ball at its
	// team's kick-off, once the kick-off is on, the player taps the pass key, once a kick-off.
	static void PlayUntil(System.Func<bool> done, int frames)
	{
		Foosball.Ai.AiTeam team = Table.Teams[0].AiBrain;
		bool passed = false;
		for (int i = 0; i < frames && !done(); ++i)
		{
			if (team.CurrentPhase != EGamePhase.KickOff)
				passed = false;
			else if (!passed && team.IsInPhase() && Human.HasTheBall())
			{
				Tap(KeyCode.Keypad1);
				passed = true;
			}
			PlayerLoop.RunFrame();
		}
		Assert.True(done());
	}

	static void Tap(KeyCode key)
	{
		Input.SetKey(key, true);
		PlayerLoop.RunFrames(2);
		Input.SetKey(key, false);
		PlayerLoop.RunFrames(2);
	}

	/// <summary>
	/// The match's screens: the HUD (the clock and its background, each team's name, score, special
	/// skill's text with its button and the button's glow, gauge with its lightning, glow and sparks,
	/// rounds and foul prompt, the human player's arrow), the goal's overlay (both scores, the dash,
	/// the background), the golden goal's animation, the events' panel and the end of the round's
	/// page (each team's rounds).
	/// </summary>
	public static void HudArt()
	{
		System.Type[] text = { typeof(MeshRenderer), typeof(tk2dTextMesh) };
		System.Type[] sprite = { typeof(MeshRenderer), typeof(tk2dSprite) };
		GameObject hud = ScreenArt("GuiStates/GuiInGameHUD");
		Child(Child(hud, "Time", text), "Background", sprite);
		for (int team = 1; team <= 2; ++team)
		{
			Child(hud, "TeamName" + team, text);
			Child(hud, "Score" + team, text);
			GameObject skill = Child(hud, "SpecialSkill" + team, text);
			Child(skill, "SpecialSkillButton", sprite);
			Child(skill, "SpecialSkillButtonGlow", sprite);
			Child(hud, "CurrentEnergy" + team, sprite);
			Child(hud, "LightningProgress" + team, sprite);
			Child(hud, "GlowProgress" + team, sprite);
			Child(hud, "EnergyBar_Sparke_" + team);
			Child(hud, "Rounds" + team);
			Child(Child(hud, "Team" + team), "CanMarkFoul");
		}
		Child(Child(hud, "Arrow_" + EController.Keyboard1, sprite), "Sprite", sprite);
		GameObject goal = ScreenArt("InGame/NewGoal");
		foreach (string name in new[] { "LeftScore", "RightScore", "-" }) Child(goal, name, text);
		Child(goal, "Background", sprite);
		ScreenArt("InGame/Goldball").AddComponent<Animation>();
		Child(ScreenArt("InGame/EventPanel"), "EventText", text);
		GameObject end = ScreenArt("GuiStates/GuiEndOfRound");
		for (int team = 1; team <= 2; ++team)
		{
			GameObject rounds = Child(end, "Rounds" + team);
			for (int round = 1; round <= 3; ++round) Child(rounds, round.ToString(), sprite);
		}
	}

	public override void Dispose()
	{
		PlayerLoop.FrameTime = 1f / 60f;
		ExchangeTable.Instance().Shutdown();
		foreach (GameObject prefab in m_Prefabs) Object.DestroyImmediate(prefab);
		foreach (GameObject prefab in m_Effects) Object.DestroyImmediate(prefab);
		base.Dispose();
	}
}
