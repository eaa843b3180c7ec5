using JalbeVio;
using JalbeVio.XKInput;
using Metegol.Avatar;
using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;

/// <summary>
/// A Metegol match as the program joins it: the selection the menu pages write, the team composer,
/// the Game view with its loading page and its A, then the match state that the view's own update
/// ticks up to the end of the round, played on the first keyboard's keys and arrows as the input
/// bindings name them (the stand-in's Random seeded, so that the match plays the same each run).
/// </summary>
public class MetegolJobTests : MetegolMatchScene
{
	public MetegolJobTests()
	{
		UnityEngine.Random.seed = 3;
		ScreensArt();
		ToMainMenu();
		SelectMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 1);
	}

	/// <summary>
	/// The loading page's prompt and texts, the match HUD (scores, clock, energy bars with their
	/// lightning, skills with their buttons, rounds and time-out), and the goal and event panels.
	/// </summary>
	static void ScreensArt()
	{
		GameObject loading = ScreenArt("GuiStates/GuiLoading");
		foreach (string name in new[] { "Button1_Keyboard", "Button2_Keyboard", "Button1_OnePlayer", "Button2_TwoPlayers", "Button_ControlsDetailInfo", "Button_PathToControlsDetailsInfos" })
			Child(loading, name, typeof(MeshRenderer), typeof(tk2dTextMesh));
		Child(Child(loading, "Button_A"), "Glow", typeof(MeshRenderer), typeof(tk2dSprite));
		Child(Child(loading, "Button_Loading", typeof(MeshRenderer), typeof(tk2dTextMesh)), "Glow", typeof(MeshRenderer), typeof(tk2dSprite));
		GameObject hud = ScreenArt("GuiStates/GuiInGameHUD");
		foreach (string name in new[] { "Score1", "Score2", "TeamName1", "TeamName2" }) Child(hud, name, typeof(MeshRenderer), typeof(tk2dTextMesh));
		foreach (string name in new[] { "SpecialSkill1", "SpecialSkill2" })
		{
			GameObject skill = Child(hud, name, typeof(MeshRenderer), typeof(tk2dTextMesh));
			foreach (string button in new[] { "SpecialSkillButton", "SpecialSkillButtonGlow" }) Child(skill, button, typeof(MeshRenderer), typeof(tk2dSprite));
		}
		foreach (string name in new[] { "LightningProgress1", "LightningProgress2" }) Child(hud, name, typeof(MeshRenderer), typeof(tk2dSprite));
		foreach (string name in new[] { "CurrentEnergy1", "CurrentEnergy2" }) Child(hud, name, typeof(MeshRenderer), typeof(tk2dSprite));
		foreach (string name in new[] { "EnergyBar_Sparke_1", "EnergyBar_Sparke_2" }) Child(hud, name);
		foreach (string name in new[] { "Rounds1", "Rounds2" })
		{
			GameObject rounds = Child(hud, name);
			for (int round = 1; round <= 3; ++round) Child(rounds, round.ToString(), typeof(MeshRenderer), typeof(tk2dSprite));
		}
		Child(Child(hud, "Time", typeof(MeshRenderer), typeof(tk2dTextMesh)), "Background", typeof(MeshRenderer), typeof(tk2dSprite));
		Child(Child(hud, "TimeOut"), "TimeOutText", typeof(MeshRenderer), typeof(tk2dTextMesh));
		GameObject goal = ScreenArt("InGame/NewGoal");
		foreach (string name in new[] { "LeftScore", "RightScore", "-" }) Child(goal, name, typeof(MeshRenderer), typeof(tk2dTextMesh));
		Child(goal, "Background", typeof(MeshRenderer), typeof(tk2dSprite));
		Child(ScreenArt("InGame/EventPanel"), "EventText", typeof(MeshRenderer), typeof(tk2dTextMesh));
		GameObject end = ScreenArt("GuiStates/GuiEndOfRound");
		foreach (string name in new[] { "Score1", "Score2" }) Child(end, name, typeof(MeshRenderer), typeof(tk2dTextMesh));
		foreach (string name in new[] { "Rounds1", "Rounds2" })
		{
			GameObject rounds = Child(end, name);
			for (int round = 1; round <= 3; ++round) Child(rounds, round.ToString(), typeof(MeshRenderer), typeof(tk2dSprite));
		}
	}

	/// <summary>
	/// The key a command of the input bindings names.
	/// </summary>
	static KeyCode Key(string command)
	{
		return ((CommandKey)Singleton<InputManager>.Instance.GetCommand(command)).KeyCode;
	}

	static MelvoNia.View.Game Game { get { return View as MelvoNia.View.Game; } }

	static Metegol.DataTable Match { get { return (Metegol.DataTable)Game.DataTable; } }

	static bool Shows(string page)
	{
		return Fsm.GetState(page) != null && Fsm.GetState(page).IsActive;
	}

	static string HudScore(int team)
	{
		return Finder.FindGameObject(Singleton<Gui.GuiManager>.Instance.GuiGoRoot, "Score" + (team + 1)).GetComponent<tk2dTextMesh>().text;
	}

	/// <summary>
	/// The first team's player the human plays now.
	/// </summary>
	static IAvatar Controlled()
	{
		foreach (IAvatar avatar in Match.Teams[0].Avatars)
			if (avatar.IsControlled) return avatar;
		return null;
	}

	/// <summary>
	/// The arrows that send the human's player along a direction on the pitch, seen from the camera
	/// behind the first team's half.
	/// </summary>
	static void Arrows(Vector3 direction)
	{
		direction = direction.NoY().NormalizedSafe();
		Input.SetAxis("ArrowsHorizontal", direction.x);
		Input.SetAxis("ArrowsVertical", direction.z);
	}

	/// <summary>
	/// Holds the arrows along a direction for some frames; how far along it the human's player (the
	/// one he plays at each frame) went.
	/// </summary>
	static float Run(Vector3 direction, int frames)
	{
		float run = 0;
		Arrows(direction);
		for (int frame = 0; frame < frames; ++frame)
		{
			IAvatar player = Controlled();
			Vector3 from = player.Position;
			PlayerLoop.RunFrame();
			run += Vector3.Dot(player.Position - from, direction);
		}
		Arrows(Vector3.zero);
		return run;
	}

	/// <summary>
	/// Plays the human's side for some frames, or until his team scores: his player runs at the free
	/// ball (and waits while the keeper holds it), carries it up to the goal and shoots from in front
	/// of it (B held until the gauge fires).
	/// </summary>
	static void Attack(int frames)
	{
		for (int frame = 0; frame < frames && Match.TeamsScore[0] == 0; ++frame)
		{
			IAvatar player = Controlled();
			bool holds = player != null && player.HasTheBall();
			if (player == null || Match.BallHolder == Match.GoalKeeper) Arrows(Vector3.zero);
			else Arrows((holds ? Match.Goal.Position : Match.Ball.Position) - player.Position);
			Input.SetKey(Key("ButtonBK1"), holds && player.Position.z > 3);
			PlayerLoop.RunFrame();
		}
		Arrows(Vector3.zero);
		Input.SetKey(Key("ButtonBK1"), false);
	}

	[Fact]
	public void TheMatchStartsOnTheLoadingPagesAPlaysOnFromTheKeepersGoalKickUnderTheArrowsAndAGoalShowsOnTheHud()
	{
		Fsm.ChangeMasterView(new MelvoNia.View.TeamComposer(false));
		Assert.True(RunUntil(() => Current == "GuiLoading" && ((Gui.GuiLoading)Fsm.GetState("GuiLoading")).IsLoaded, 120));
		Assert.IsType<Metegol.Game.GameFactory>(Game.GameFactory);
		Frames(30);
		Assert.Equal("GuiLoading", Current);

		Input.SetKey(Key("ButtonStartSelectK1"), true);
		Frames(2);
		Input.SetKey(Key("ButtonStartSelectK1"), false);
		Assert.True(RunUntil(() => Shows("GuiInGameHUD"), 120));
		Assert.Equal(new[] { "0", "0" }, new[] { HudScore(0), HudScore(1) });

		// The keeper kicks the ball off from his goal; once a player has it, the clock runs.
		Assert.True(RunUntil(() => Match.ElapsedTime > 1, 1500), "the clock did not start");
		float clock = Match.ElapsedTime;

		// In open play the human's player runs where the arrows point: right, back left (turning
		// round), then up the pitch; a stoppage on the way (the ball out) gives him another go.
		foreach (Vector3 direction in new[] { Vector3.right, Vector3.left, Vector3.forward })
		{
			bool ran = false;
			for (int go = 0; go < 3 && !ran; ++go)
			{
				Assert.True(RunUntil(() => !Match.Teams[0].AiBrain.IsInPhase(), 1500));
				ran = Run(direction, 60) > 2;
			}
			Assert.True(ran, "not run along " + direction);
		}
		Assert.True(Match.ElapsedTime > clock);

		// The human's player, turning back on the arrows, takes the ball and scores through the
		// goal's trigger: the HUD shows it.
		Attack(900);
		Assert.Equal(new[] { 1, 0 }, Match.TeamsScore);
		Frames(2);
		Assert.Equal(new[] { "1", "0" }, new[] { HudScore(0), HudScore(1) });

		// The round's 90 s of play run out (the host here at 10 frames a second) and its page opens.
		PlayerLoop.FrameTime = 0.1f;
		Assert.True(RunUntil(() => Shows("GuiEndOfRound"), 6000), "the round did not end");
		Assert.True(Match.ElapsedTime >= 90);
	}

	public override void Dispose()
	{
		PlayerLoop.FrameTime = 1f / 60f;
		base.Dispose();
	}
}
