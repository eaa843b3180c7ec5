using JalbeVio;
using JalbeVio.XKInput;
using Metegol.Avatar;
using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;

/// <summary>
/// A Metegol match as the program joins it: the selection the menu pages write, the team composer,
/// the Game view with its loading page and its A, then the match state that the view's own update
/// ticks, played on the first keyboard's keys and arrows as the input bindings name them.
/// </summary>
public class MetegolJobTests : MetegolMatchScene
{
	public MetegolJobTests()
	{
		ScreensArt();
		ToMainMenu();
		SelectMatch(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 1);
	}

	/// <summary>
	/// The loading page's prompt and texts, the match HUD (scores, clock, energy bars, skills, rounds
	/// and time-out), and the goal and event panels.
	/// </summary>
	static void ScreensArt()
	{
		GameObject loading = ScreenArt("GuiStates/GuiLoading");
		foreach (string name in new[] { "Button1_Keyboard", "Button2_Keyboard", "Button1_OnePlayer", "Button2_TwoPlayers", "Button_ControlsDetailInfo", "Button_PathToControlsDetailsInfos" })
			Child(loading, name, typeof(MeshRenderer), typeof(tk2dTextMesh));
		Child(Child(loading, "Button_A"), "Glow", typeof(MeshRenderer), typeof(tk2dSprite));
		Child(Child(loading, "Button_Loading", typeof(MeshRenderer), typeof(tk2dTextMesh)), "Glow", typeof(MeshRenderer), typeof(tk2dSprite));
		GameObject hud = ScreenArt("GuiStates/GuiInGameHUD");
		foreach (string name in new[] { "Score1", "Score2", "TeamName1", "TeamName2", "SpecialSkill1", "SpecialSkill2" })
			Child(hud, name, typeof(MeshRenderer), typeof(tk2dTextMesh));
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

	static object TurnBack(IAvatar avatar)
	{
		var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance;
		object av = avatar;
		if (!(av is Metegol.Avatar.Avatar))
			foreach (var f in av.GetType().GetFields(flags)) if (f.GetValue(av) is Metegol.Avatar.Avatar) { av = f.GetValue(av); break; }
		if (!(av is Metegol.Avatar.Avatar)) return "dir";
		object c = typeof(Metegol.Avatar.Avatar).GetProperty("AvatarComponent", flags).GetValue(av);
		for (int i = 0; i < 20 && c != null; ++i)
		{
			if (c is Metegol.Avatar.AvatarComponentStandard) return typeof(Metegol.Avatar.AvatarComponentStandard).GetField("m_TurnBack", flags).GetValue(c);
			var p = c.GetType().GetProperty("InternalComponent", flags);
			if (p == null) return "?" + c.GetType().Name;
			c = p.GetValue(c);
		}
		return "none";
	}

	[Fact]
	public void TheMatchStartsOnTheLoadingPagesAAndPlaysOnFromTheKeepersGoalKickUnderTheArrows()
	{
		UnityEngine.Random.seed = int.Parse(System.Environment.GetEnvironmentVariable("METEGOL_SEED") ?? "1");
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

		// In open play the human's player runs where the arrows point: right, then up the pitch.
		foreach (Vector3 direction in new[] { Vector3.right, Vector3.forward })
		{
			Assert.True(RunUntil(() => !Match.Teams[0].AiBrain.IsInPhase(), 1500));
			Assert.True(Run(direction, 40) > 2, "not run along " + direction);
		}
		Assert.True(Match.ElapsedTime > clock);

		// SCRATCH: chase and shoot
		for (int frame = 0; frame < 3000 && Match.TeamsScore[0] == 0 && Match.TeamsScore[1] == 0; ++frame)
		{
			IAvatar human = Controlled();
			Vector3 ball = Match.Ball.Position;
			bool has = human != null && human.HasTheBall();
			Vector3 target = has ? new Vector3(0, 0, 10) : ball;
			if (human != null) Arrows(target - human.Position);
			bool shoot = has && human.Position.z > 3;
			Input.SetKey(Key("ButtonBK1"), shoot && frame % 80 < 60);
			if (frame % 30 == 0) System.Console.WriteLine("F" + frame + " t=" + Match.ElapsedTime.ToString("0.0") + " human=" + (human == null ? "-" : human.GameObject.name + " " + human.Position + " " + StateOf(human.AiBrain)) + " ball=" + ball + " holder=" + (Match.BallHolder == null ? "-" : Match.BallHolder.GameObject.name) + " team0=" + StateOf(Match.Teams[0].AiBrain) + " score=" + Match.TeamsScore[0] + ":" + Match.TeamsScore[1]);
			if (frame % 90 == 0)
				foreach (IAvatar a in Match.Avatars)
				{
					var ai = a.AiBrain as Metegol.Ai.AiAvatar; if (ai == null) { System.Console.WriteLine("   keeper " + a.Position + " " + StateOf(a.AiBrain)); continue; }
					System.Console.WriteLine("   " + a.GameObject.name + " team=" + (a.Team == null ? "-" : a.Team.TeamEnum.ToString()) + " ctl=" + a.IsControlled + " " + a.Position + " " + StateOf(a.AiBrain) + " seek=" + ai.SeekSteer.Active + " flee=" + ai.FleeSteer.Active + " arrival=" + ai.ArrivalSteer.Active + " aienable=" + ai.Enable);
				}
			Vector3 before = human == null ? Vector3.zero : human.Position;
			PlayerLoop.RunFrame();
			if (human != null && !has && Vector3.Dot((human.Position - before).NoY(), (target - before).NoY()) < -0.001f)
			{
				object hp = Match.Players[0];
				var ctrls = (System.Array)hp.GetType().BaseType.GetField("m_Controllers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(hp);
				int active = (int)hp.GetType().BaseType.GetField("m_CurrentControllerActive", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(hp);
				object c = ctrls.GetValue(active);
				object auth = c.GetType().GetField("m_AuthorizedAction", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.FlattenHierarchy).GetValue(c);
				object last = typeof(Metegol.HumanPlayer.BaseController).GetField("m_LastAxis", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(c);
				System.Console.WriteLine("  AWAY f" + frame + " " + human.GameObject.name + " pos=" + human.Position + " ctl=" + c.GetType().Name + " auth=" + auth + " last=" + last + " phase=" + human.Team.AiBrain.IsInPhase() + " dBall=" + (human.Position - ball).magnitude.ToString("0.0") + " out=" + human.AiBrain.Field.IsOutOfField(human.Position) + " state=" + StateOf(human.AiBrain) + " ai=" + human.AiBrain.Enable + " turnBack=" + TurnBack(human) + " ctlrs=" + ((MelvoNia.HumanPlayer.HumanPlayer<IAvatar, Metegol.Team.ITeam>)hp).Controllable.GameObject.name);
			}
		}
		System.Console.WriteLine("SCORE " + Match.TeamsScore[0] + ":" + Match.TeamsScore[1] + " hud " + HudScore(0) + ":" + HudScore(1) + " t=" + Match.ElapsedTime);
		PlayerLoop.FrameTime = 1f / 20f;
		var watch = System.Diagnostics.Stopwatch.StartNew();
		bool ended = RunUntil(() => Current == "GuiEndOfRound", 2500);
		System.Console.WriteLine("END " + ended + " " + Current + " t=" + Match.ElapsedTime + " score=" + Match.TeamsScore[0] + ":" + Match.TeamsScore[1] + " ms=" + watch.ElapsedMilliseconds + " frames=" + Time.frameCount);
		PlayerLoop.FrameTime = 1f / 60f;
	}
}
