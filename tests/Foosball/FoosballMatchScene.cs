using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using JalbeVio;
using MelvoNia.Config;
using MelvoNia.Constants.ExchangeTable;
using Sports.View;
using UnityEngine;
using static MelvoNia.Constants.Game;

/// <summary>
/// A Foosball match built the way the game builds it: the program's Main makes its managers, the
/// menus' selection goes into the exchange table, the Foosball GameFactory builds field, ball,
/// teams, avatars and rules from it, then the AI and the human players as the match state does.
/// The art the prefabs would bring (field zones and goal posts, bodies and bones, the skills'
/// effects) is built here on the stand-in's blank prefabs. Team 0 is at home, on the left, with
/// the one human player when there is one.
/// </summary>
public abstract class FoosballMatchScene : StandInScene
{
	protected Foosball.DataTable m_DataTable;
	protected readonly List<Sports.HumanPlayer.IHumanPlayer<Foosball.Avatar.IAvatar>> m_HumanPlayers = new List<Sports.HumanPlayer.IHumanPlayer<Foosball.Avatar.IAvatar>>();

	readonly string m_PreviousRoot = Resources.RootPath;
	readonly List<GameObject> m_Prefabs = new List<GameObject>();
	readonly List<GameObject> m_Effects = new List<GameObject>();

	protected FoosballMatchScene()
	{
		ForgetSingletons();
		Resources.RootPath = GameResources();
		// The first scene's camera, which Main registers.
		new GameObject("Main Camera").AddComponent<Camera>();
		// Main builds its managers and loads its data as its Start does, before it opens the menus'
		// views, which a match does not need.
		global::Main main = new GameObject("Main").AddComponent<global::Main>();
		main.enabled = false;
		foreach (string step in new[] { "InitializeLogger", "InitializeManagers", "InitializeLocalization" })
			typeof(MelvoNia.Main).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, null);
	}

	protected void BuildMatch(ETeam team0, ETeam team1, ETeam field, int humanPlayers, int handicap = 0)
	{
		BuildArt(team0, team1, field, m_Prefabs, m_Effects);
		ExchangeTable table = ExchangeTable.Instance();
		Select(table, team0, team1, field, humanPlayers, handicap);
		View.GetExchangeTable = table;

		Foosball.Game.GameFactory factory = Singleton<Foosball.Game.GameFactory>.Instance;
		m_DataTable = (Foosball.DataTable)factory.PrepareDataTableFromExchangeTable(table);
		if (factory.ConfigureGame(null) == null) throw new InvalidOperationException("ConfigureGame failed");
		// As the match state does on entering: the AI, then the human players.
		factory.ConfigureAi(Singleton<Sports.Ai.AiManager>.Instance);
		factory.ConfigurePlayers<Foosball.Avatar.IAvatar>(m_HumanPlayers);
		// The match holds its own copies of the bodies; their prefabs go. The effects' stay: the
		// rules clone them during the match.
		foreach (GameObject prefab in m_Prefabs) UnityEngine.Object.DestroyImmediate(prefab);
		m_Prefabs.Clear();
		// The first frame starts what was built.
		PlayerLoop.RunFrame();
	}

	/// <summary>
	/// The prefabs of the match's field, ball and teams, and the skills' effects, given their
	/// contents; the first are added to prefabs, the effects to effects.
	/// </summary>
	public static void BuildArt(ETeam team0, ETeam team1, ETeam field, List<GameObject> prefabs, List<GameObject> effects)
	{
		BuildFieldPrefab(field, prefabs);
		BuildBallPrefab(field, prefabs);
		BuildAvatarPrefabs(team0, prefabs);
		BuildAvatarPrefabs(team1, prefabs);
		BuildEffectPrefabs(effects);
	}

	/// <summary>
	/// The selection as the menu pages write it: the players' page (human players, sides,
	/// controllers: the first on the first keyboard), then the teams' page (field, the round's
	/// minutes and one round, handicap, teams, no story).
	/// </summary>
	public static void Select(ExchangeTable table, ETeam team0, ETeam team1, ETeam field, int humanPlayers, int handicap, int minutes = 3)
	{
		table.AddElement(EMenu_Key.GameMode, EGameMode.Foosball);
		table.AddElement(ESelection_Key.HumanPlayersCount, humanPlayers);
		table.AddElement(ESelection_Key.PlayersSide, new int[] { 0 });
		table.AddElement(ESelection_Key.PlayersController, new int[] { 1 });
		table.AddElement(ESelection_Key.PlayersControllerIdx, new int[] { (int)EController.Keyboard1 });
		table.AddElement(ESelection_Key.TeamPlayerCount, new int[] { humanPlayers, 0 });
		table.AddElement(ESelection_Key.ValuesToReach, new int[] { minutes, 1 });
		table.AddElement(ESelection_Key.Handicap, handicap);
		table.AddElement(ESelection_Key.Field, field);
		table.AddElement(ESelection_Key.Team0, team0);
		table.AddElement(ESelection_Key.Team1, team1);
		table.AddElement(ESelection_Key.TeamsFromPanYQueso, false);
		table.AddElement(ESelection_Key.TeamAtHome, 0);
		table.AddElement(ESelection_Key.IsStoryMode, false);
		table.AddElement(ESelection_Key.DifficultyValue, 0.5f);
	}

	protected static NotifierManager Notifier { get { return Singleton<NotifierManager>.Instance; } }

	/// <summary>
	/// Each time the event is sent, its arguments are added to the list.
	/// </summary>
	protected static List<object[]> Listen(object evt)
	{
		List<object[]> heard = new List<object[]>();
		Notifier.RegisterDelegate(args => heard.Add(args), evt);
		return heard;
	}

	protected static T Rule<T>(string name) where T : Sports.ARuler
	{
		return (T)Singleton<Foosball.Rules.RulesManager>.Instance.RulesListWithName()[name];
	}

	/// <summary>
	/// One frame of the match: the player loop, then every rule ticked as the match ticks its
	/// rulers.
	/// </summary>
	protected static void Frame()
	{
		PlayerLoop.RunFrame();
		foreach (Sports.ARuler rule in Singleton<Foosball.Rules.RulesManager>.Instance.RulesList()) rule.Update();
	}

	protected static void Frames(int count)
	{
		for (int i = 0; i < count; ++i) Frame();
	}

	// The game's own Resources folder (configs, localization), found from this file's place in the tree.
	static string GameResources([System.Runtime.CompilerServices.CallerFilePath] string file = "")
	{
		return System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(file), "..", "..", "001_Foosball", "Resources"));
	}

	static GameObject Prefab(string path, List<GameObject> prefabs)
	{
		GameObject prefab = (GameObject)Resources.Load(path);
		if (!prefabs.Contains(prefab)) prefabs.Add(prefab);
		return prefab;
	}

	static GameObject Child(GameObject parent, string name, Vector3 position)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.position = position;
		return go;
	}

	/// <summary>
	/// A 40 x 20 pitch centred on the origin on a ground, its bounds' corners, the 6 m spots, the
	/// ball's spot, a goal on each short side (posts 3 m either side of the centre line, the
	/// trigger box behind the line two levels under the side's node, whose name gives the side), one
	/// out zone a side of EOut (named for it) and the in-field zone over the pitch.
	/// </summary>
	static void BuildFieldPrefab(ETeam field, List<GameObject> prefabs)
	{
		GameObject prefab = Prefab("Prefabs/Gameplay/Field/Foosball/" + field, prefabs);
		prefab.AddComponent<Foosball.Field.Field>().FieldEnum = field;
		GameObject bounds = Child(prefab, "Bounds", Vector3.zero);
		Child(bounds, "BottomLeft", new Vector3(-20, 0, -10));
		Child(bounds, "TopRight", new Vector3(20, 0, 10));
		Child(prefab, "Left6m", new Vector3(-14, 0, 0));
		Child(prefab, "Right6m", new Vector3(14, 0, 0));
		Child(prefab, "RespawnBall", Vector3.zero);
		BoxCollider ground = Child(prefab, "Ground", Vector3.zero).AddComponent<BoxCollider>();
		ground.center = new Vector3(0, -0.5f, 0);
		ground.size = new Vector3(60, 1, 40);
		foreach (string side in new[] { "Left", "Right" })
		{
			float x = side == "Left" ? -20 : 20;
			GameObject goal = Child(prefab, side + "Goal", new Vector3(x, 0, 0));
			Child(goal, side + "GoalLeft", new Vector3(x, 0, side == "Left" ? -3 : 3));
			Child(goal, side + "GoalRight", new Vector3(x, 0, side == "Left" ? 3 : -3));
			Child(goal, side + "GoalTop", new Vector3(x, 2, 0));
			GameObject trigger = Child(Child(goal, "Mouth", new Vector3(x, 0, 0)), "Trigger", new Vector3(x, 0, 0));
			trigger.AddComponent<Foosball.Field.GoalFB>();
			Zone(trigger, new Vector3(side == "Left" ? -1 : 1, 1, 0), new Vector3(2, 2, 6));
		}
		foreach (EOut side in Enum.GetValues(typeof(EOut)))
			if (side != EOut.Count) Child(prefab, "Out" + side, Vector3.zero).AddComponent<Foosball.Field.OutFieldFB>();
		GameObject inField = Child(prefab, "InField", Vector3.zero);
		inField.AddComponent<Foosball.Field.InFieldFB>();
		Zone(inField, new Vector3(0, 1, 0), new Vector3(40, 2, 20));
	}

	// A trigger box of that size around that point of the zone.
	static void Zone(GameObject zone, Vector3 center, Vector3 size)
	{
		BoxCollider box = zone.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.center = center;
		box.size = size;
	}

	// The field's ball: its body, its sphere, the steering vehicle it carries and, on the ball's
	// layer, the sphere that the goals and the field's zones see.
	static void BuildBallPrefab(ETeam field, List<GameObject> prefabs)
	{
		EBall ball = ((ConfigFieldBallTable)Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.FieldBallTable)).GetBallFromField(field);
		GameObject prefab = Prefab("Prefabs/Gameplay/Ball/Foosball/" + ball, prefabs);
		prefab.AddComponent<Rigidbody>();
		prefab.AddComponent<SphereCollider>().radius = 0.2f;
		prefab.AddComponent<Foosball.Ball.BallVehicle>();
		GameObject seen = Child(prefab, "BallTrigger", Vector3.zero);
		seen.layer = (int)ELayerMask.Ball;
		seen.AddComponent<SphereCollider>().radius = 0.2f;
	}

	/// <summary>
	/// Each avatar prefab of the team's line-up: the body kept on the grass (as
	/// Avatar.MaintainPlayerOnGround keeps it) and soon stopped when knocked, its capsule clear of
	/// the ball it holds, the steering vehicle (7 m/s at most), the animator with its controller,
	/// the bones the avatar holds the ball, turns and blinks by, and the dribbles' and special
	/// skills' effects.
	/// </summary>
	static void BuildAvatarPrefabs(ETeam team, List<GameObject> prefabs)
	{
		ConfigAvatars avatars = (ConfigAvatars)Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Avatars);
		foreach (EAvatar avatar in ((ConfigTeams)Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Teams)).GetComposition(team)[0])
		{
			GameObject prefab = Prefab("Prefabs/Gameplay/Avatar/Foosball/" + team + "/" + avatars.GetStats(team, avatar).Prefab, prefabs);
			if (prefab.GetComponent<Rigidbody>() != null) continue;
			Rigidbody weight = prefab.AddComponent<Rigidbody>();
			weight.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;
			weight.drag = 10;
			CapsuleCollider body = prefab.AddComponent<CapsuleCollider>();
			body.center = new Vector3(0, 1, 0);
			body.radius = 0.3f;
			prefab.AddComponent<Foosball.Steering.AvatarVehicle>().MaxSpeed = 7;
			prefab.AddComponent<Animator>().runtimeAnimatorController = BodyController();
			prefab.AddComponent<JalbeVio.Anim.Mecanimator>();
			Child(prefab, "Man_Body", Vector3.zero).AddComponent<SkinnedMeshRenderer>();
			GameObject biped = Child(prefab, "BipedMan", Vector3.zero);
			GameObject spine = Child(biped, "BipedMan Spine1", new Vector3(0, 1, 0));
			Child(biped, "R Foot", new Vector3(0.2f, 0, 0.1f));
			Child(spine, "BipedMan L Finger21", new Vector3(-0.5f, 1, 0));
			Child(spine, "BipedMan R Finger21", new Vector3(0.5f, 1, 0));
			Child(spine, "BipedMan Blink Top", new Vector3(0, 1.7f, 0.1f));
			Child(spine, "BipedMan Blink Bottom", new Vector3(0, 1.6f, 0.1f));
			Child(prefab, "Ball_Node_Rotate", new Vector3(0, 0.2f, 0.7f));
			GameObject dribbles = Child(prefab, "Dribbles", Vector3.zero);
			for (EDribbleObject effect = 0; effect < EDribbleObject.Count; ++effect) Child(dribbles, effect.ToString(), Vector3.zero).SetActive(false);
			GameObject skills = Child(prefab, "SpecialSkills", Vector3.zero);
			for (ESpecialSkillObject effect = 0; effect < ESpecialSkillObject.Count; ++effect) Child(skills, effect.ToString(), Vector3.zero).SetActive(false);
		}
	}

	/// <summary>
	/// The bodies' animator controller: a state for each value of the avatar's animatorState,
	/// tagged as the avatar reads them. The run's root goes 7 m/s at full runningSpeed; the pass,
	/// control and shot clips raise the curves the avatar waits for (passed, ballControlled,
	/// shooted), the control's when the ball it was started for arrives (0.4 s in).
	/// </summary>
	static RuntimeAnimatorController BodyController()
	{
		return BodyControllers.FromStates(
			new[] { "Idle", "Idle", "1" }, new[] { "Run", "Run", "0.8" }, new[] { "Pass", "PassIdle", "0.6", "passed@0.3" },
			new[] { "ControlBall", "ControlBall", "0.8", "ballControlled@0.5" }, new[] { "Shoot", "Shoot", "0.8", "shooted@0.3" },
			new[] { "Tackle", "Tackle", "0.8" }, new[] { "FallOnContact", "FallOnContact", "1" }, new[] { "Dribble", "Dribble", "0.8" },
			new[] { "SpecialSkill", "SpecialSkill", "1" });
	}

	// The skills' effects: the blizzard's particles and its plane with its scrolling texture, the perfume
	// cloud's trigger.
	static void BuildEffectPrefabs(List<GameObject> effects)
	{
		GameObject plane = (GameObject)Resources.Load("Prefabs/Gameplay/Field/Foosball/FieldEvent/EasternIceCubes_Blizzard_SSFXPlane");
		plane.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Particles/Additive"));
		plane.AddComponent<JalbeVio.Graphics.ModifyOffsetUV>();
		GameObject perfume = (GameObject)Resources.Load("Prefabs/Gameplay/Obstacle/PinkGangParfum");
		SphereCollider cloud = perfume.AddComponent<SphereCollider>();
		cloud.isTrigger = true;
		cloud.radius = 0.5f;
		GameObject blizzard = (GameObject)Resources.Load("Prefabs/Gameplay/Field/Foosball/FieldEvent/EasternIceCubes_Blizzard_SSFX");
		foreach (string emitter in new[] { "SpecialSkill01", "SpecialSkill02" }) Child(blizzard, emitter, Vector3.zero).AddComponent<ParticleSystem>();
		effects.Add(plane);
		effects.Add(perfume);
		effects.Add(blizzard);
	}

	/// <summary>
	/// Drops every singleton, those of the singleton tables and the scene's persistent ones (Main,
	/// ...), whose static record outlives the scene the tests throw away, so that each match builds
	/// its own whatever ran before it.
	/// </summary>
	static void ForgetSingletons()
	{
		Hashtable instances = (Hashtable)typeof(SingletonConstructor).GetField("s_InstanceTable", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		foreach (Type t in new ArrayList(instances.Keys)) SingletonConstructor.KillInstanceTable(t);
		foreach (Assembly a in new[] { typeof(MelvoNia.Main).Assembly, typeof(NotifierManager).Assembly })
			foreach (Type type in a.GetTypes())
				for (Type b = type.BaseType; b != null && !b.ContainsGenericParameters; b = b.BaseType)
					if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(MonoBehaviourPersistantSingleton<>))
					{
						b.GetProperty("IsInstanciated").SetValue(null, false);
						b.GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
						b.GetField("s_GameObjectCreated", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
					}
		Finder.ClearRoots();
	}

	public override void Dispose()
	{
		ExchangeTable.Instance().Shutdown();
		foreach (GameObject prefab in m_Effects) UnityEngine.Object.DestroyImmediate(prefab);
		base.Dispose();
		ForgetSingletons();
		Resources.RootPath = m_PreviousRoot;
	}
}
