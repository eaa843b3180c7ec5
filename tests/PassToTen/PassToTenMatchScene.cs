using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using JalbeVio;
using JalbeVio.Anim;
using MelvoNia.Config;
using MelvoNia.Constants.ExchangeTable;
using PassToTen.Avatar;
using Sports;
using Sports.View;
using UnityEngine;
using static MelvoNia.Constants.Game;

/// <summary>
/// A PassToTen match built the way the game builds it: the program's Main makes its managers, the
/// menus' selection goes into the exchange table, the PassToTen GameFactory builds field, ball,
/// teams, avatars and rules from it and configures the AI as InGame has it do. The art the prefabs
/// would bring (field rim and zone, respawn point, avatar bodies, ball body) is built here on the
/// stand-in's blank prefabs. Two AI teams of three: Stripped on the left, Granates on the right.
/// </summary>
public abstract class PassToTenMatchScene : StandInScene
{
	protected readonly PassToTen.Game.GameFactory m_Factory;
	protected readonly PassToTen.DataTable m_DataTable;
	protected readonly PassToTen.Rules.RulesManager m_Rules;
	protected readonly NotifierManager m_Notifier;

	readonly string m_PreviousRoot = Resources.RootPath;
	readonly List<GameObject> m_Prefabs = new List<GameObject>();

	protected PassToTenMatchScene()
	{
		ForgetSingletons();
		Resources.RootPath = GameResources();
		// The first scene's two cameras that Main registers, as the host makes them.
		new GameObject("Camera2D").AddComponent<Camera>().isOrthoGraphic = true;
		new GameObject("Camera3D").AddComponent<Camera>().tag = "MainCamera";
		// Main builds its managers and loads the language as its Start does, before it opens the
		// menus' views, which a match does not need.
		global::Main main = new GameObject("Main").AddComponent<global::Main>();
		main.enabled = false;
		foreach (string step in new[] { "InitializeManagers", "InitializeLocalization" })
			typeof(MelvoNia.Main).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, null);
		m_Notifier = Singleton<NotifierManager>.Instance;

		BuildArt(ETeam.Stripped, ETeam.Granates, ETeam.Stripped, m_Prefabs);

		ExchangeTable table = ExchangeTable.Instance();
		Select(table, ETeam.Stripped, ETeam.Granates, ETeam.Stripped, 0);
		View.GetExchangeTable = table;

		m_Factory = Singleton<PassToTen.Game.GameFactory>.Instance;
		m_DataTable = (PassToTen.DataTable)m_Factory.PrepareDataTableFromExchangeTable(table);
		if (m_Factory.ConfigureGame(null) == null) throw new InvalidOperationException("ConfigureGame failed");
		m_Factory.ConfigureAi(Singleton<Sports.Ai.AiManager>.Instance);
		m_Rules = Singleton<PassToTen.Rules.RulesManager>.Instance;
		// The match holds its own copies: the art is let go, so that no prefab plays in the scene.
		foreach (GameObject prefab in m_Prefabs) UnityEngine.Object.DestroyImmediate(prefab);
	}

	protected IAvatar Avatar(int team, int index)
	{
		return m_DataTable.Teams[team].Avatars[index];
	}

	/// <summary>
	/// The avatar's AI team gives it the ball (the ball is teleported to it and it catches it), then
	/// the rules run once, as the Game view runs them each frame.
	/// </summary>
	protected void Catch(IAvatar avatar)
	{
		avatar.Team.AiBrain.GiveBallToAvatar(avatar.AiBrain);
		UpdateRules();
	}

	protected void Catch(int team, params int[] indices)
	{
		foreach (int i in indices) Catch(Avatar(team, i));
	}

	protected void UpdateRules()
	{
		foreach (ARuler rule in m_Rules.RulesList()) rule.Update();
	}

	/// <summary>
	/// Each time the event is sent, its arguments are added to the list.
	/// </summary>
	protected List<object[]> Listen(object eventRef)
	{
		List<object[]> sent = new List<object[]>();
		m_Notifier.RegisterDelegate(args => sent.Add(args), eventRef);
		return sent;
	}

	protected static string StateOf(PassToTen.Ai.AiTeam team)
	{
		return team.CurrentState.TypeNameClean + " " + team.CurrentPhase;
	}

	// The game's own Resources folder (configs, localization), found from this file's place in the tree.
	static string GameResources([System.Runtime.CompilerServices.CallerFilePath] string file = "")
	{
		return System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(file), "..", "..", "001_Foosball", "Resources"));
	}

	/// <summary>
	/// The prefabs of the match's field, ball and teams given their contents, each added to prefabs.
	/// </summary>
	public static void BuildArt(ETeam team0, ETeam team1, ETeam field, List<GameObject> prefabs)
	{
		BuildFieldPrefab(field, prefabs);
		BuildBallPrefab(field, prefabs);
		BuildAvatarPrefabs(team0, prefabs);
		BuildAvatarPrefabs(team1, prefabs);
		// The blizzard of the EasternIceCubes special skill: its two emitters, and the plane it is
		// drawn on before the camera.
		GameObject blizzard = Prefab("Prefabs/Gameplay/Field/Foosball/FieldEvent/EasternIceCubes_Blizzard_SSFX", prefabs);
		foreach (string emitter in new[] { "SpecialSkill01", "SpecialSkill02" }) Child(blizzard, emitter, Vector3.zero).AddComponent<ParticleSystem>();
		Prefab("Prefabs/Gameplay/Field/Foosball/FieldEvent/EasternIceCubes_Blizzard_SSFXPlane", prefabs).AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
	}

	/// <summary>
	/// The selection as the menu pages write it: the players' page (human players on the first
	/// team, the first on the first keyboard), then the teams' page (field, ten passes and one
	/// round, teams, no story).
	/// </summary>
	public static void Select(ExchangeTable table, ETeam team0, ETeam team1, ETeam field, int humanPlayers)
	{
		table.AddElement(EMenu_Key.GameMode, EGameMode.PassToTen);
		table.AddElement(ESelection_Key.HumanPlayersCount, humanPlayers);
		table.AddElement(ESelection_Key.TeamPlayerCount, new int[] { humanPlayers, 0 });
		table.AddElement(ESelection_Key.PlayersSide, new int[] { 0 });
		table.AddElement(ESelection_Key.PlayersController, new int[] { 1 });
		table.AddElement(ESelection_Key.PlayersControllerIdx, new int[] { (int)EController.Keyboard1 });
		table.AddElement(ESelection_Key.ValuesToReach, new int[] { 10, 1 });
		table.AddElement(ESelection_Key.Handicap, 0);
		table.AddElement(ESelection_Key.Field, field);
		table.AddElement(ESelection_Key.Team0, team0);
		table.AddElement(ESelection_Key.Team1, team1);
		table.AddElement(ESelection_Key.TeamsFromPanYQueso, false);
		table.AddElement(ESelection_Key.TeamAtHome, 0);
		table.AddElement(ESelection_Key.IsStoryMode, false);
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

	// The round field: its rim (CircleTop, 10 m from the centre), its in-field zone up to the rim, the ball's
	// respawn point and the ground.
	static void BuildFieldPrefab(ETeam field, List<GameObject> prefabs)
	{
		GameObject prefab = Prefab("Prefabs/Gameplay/Field/PassToTen/" + field, prefabs);
		prefab.AddComponent<PassToTen.Field.Field>().FieldEnum = field;
		Child(Child(prefab, "Bounds", Vector3.zero), "CircleTop", new Vector3(0, 0, 10));
		// The in-field zone, a trigger up to the rim: the ball leaving it is out of the field.
		GameObject inField = Child(prefab, "InField", Vector3.zero);
		inField.AddComponent<PassToTen.Field.InFieldPTT>();
		SphereCollider zone = inField.AddComponent<SphereCollider>();
		zone.isTrigger = true;
		zone.radius = 10;
		Child(prefab, "RespawnBallPTT", new Vector3(0, 0.2f, 0));
		// The ground the ball rests and rolls on.
		BoxCollider ground = Child(prefab, "Ground", Vector3.zero).AddComponent<BoxCollider>();
		ground.center = new Vector3(0, -0.5f, 0);
		ground.size = new Vector3(60, 1, 60);
	}

	// The field's ball: its body and the steering vehicle it carries.
	static void BuildBallPrefab(ETeam field, List<GameObject> prefabs)
	{
		EBall ball = ((ConfigFieldBallTable)Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.FieldBallTable)).GetBallFromField(field);
		GameObject prefab = Prefab("Prefabs/Gameplay/Ball/PassToTen/" + ball, prefabs);
		prefab.AddComponent<SphereCollider>().radius = 0.2f;
		prefab.AddComponent<Rigidbody>();
		prefab.AddComponent<PassToTen.Ball.BallVehicle>();
	}

	// Each avatar prefab of the team: the body kept on the ground (Avatar.MaintainPlayerOnGround
	// switches between its constraints), its bones and the pelvis' repulser, the steering vehicle,
	// the animator with its controller, the dribbles' and special skills' effects and the ball's
	// reach.
	static void BuildAvatarPrefabs(ETeam team, List<GameObject> prefabs)
	{
		ConfigTeams teams = (ConfigTeams)Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Teams);
		ConfigAvatars avatars = (ConfigAvatars)Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Avatars);
		RuntimeAnimatorController controller = BodyController();
		foreach (EAvatar avatar in teams.GetComposition(team)[0])
		{
			GameObject prefab = Prefab("Prefabs/Gameplay/Avatar/PassToTen/" + team + "/" + avatars.GetStats(team, avatar).Prefab, prefabs);
			if (prefab.GetComponent<Mecanimator>() != null) continue;
			prefab.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;
			prefab.AddComponent<Animator>().runtimeAnimatorController = controller;
			prefab.AddComponent<Mecanimator>();
			prefab.AddComponent<PassToTen.Steering.AvatarVehicle>().MaxSpeed = 7;
			GameObject body = Child(prefab, "Man_Body", Vector3.zero);
			body.AddComponent<SkinnedMeshRenderer>();
			CapsuleCollider capsule = body.AddComponent<CapsuleCollider>();
			capsule.center = new Vector3(0, 1, 0);
			capsule.height = 1.8f;
			capsule.radius = 0.3f;
			GameObject biped = Child(prefab, "BipedMan", Vector3.zero);
			// The pelvis' repulser, which pushes the bodies apart and tells the IntentionalFoolers'
			// special skill whom it runs into.
			GameObject pelvis = Child(biped, "BipedMan Pelvis", new Vector3(0, 0.9f, 0));
			pelvis.AddComponent<PassToTen.Avatar.Helpers.AvatarRepulser>().Parent = prefab.transform;
			pelvis.layer = (int)MelvoNia.Constants.Layer.ELayer.Repulser;
			SphereCollider repulsed = pelvis.AddComponent<SphereCollider>();
			repulsed.isTrigger = true;
			repulsed.radius = 0.4f;
			Child(biped, "R Foot", Vector3.zero);
			Child(biped, "BipedMan L Foot", new Vector3(-0.2f, 0, 0.1f));
			Child(biped, "BipedMan R Foot", new Vector3(0.2f, 0, 0.1f));
			Child(biped, "BipedMan Spine", new Vector3(0, 0.9f, 0));
			Child(biped, "BipedMan Spine1", new Vector3(0, 1f, 0));
			Child(biped, "BipedMan R Hand", new Vector3(0.3f, 1f, 0.2f));
			Child(biped, "BipedMan Blink Top", new Vector3(0, 1.7f, 0.1f));
			Child(biped, "BipedMan Blink Bottom", new Vector3(0, 1.6f, 0.1f));
			Child(biped, "BipedMan L Finger21", new Vector3(-0.3f, 1f, 0.2f));
			Child(biped, "BipedMan R Finger21", new Vector3(0.3f, 1f, 0.2f));
			Child(Child(prefab, "Ball_Node_Translate", new Vector3(0, 0.2f, 0.5f)), "Ball_Node_Rotate", new Vector3(0, 0.2f, 0.5f));
			Child(prefab, "HumanController", Vector3.zero).AddComponent<MelvoNia.HumanControllerFader>();
			// The effects of the dribbles and the special skills, each off until played.
			GameObject dribbles = Child(prefab, "Dribbles", Vector3.zero);
			GameObject skills = Child(prefab, "SpecialSkills", Vector3.zero);
			Effects(dribbles, typeof(EDribbleObject));
			Effects(skills, typeof(ESpecialSkillObject));
			BodyControllers.TeamEffects<PassToTen.Avatar.Tools.EasternIcecubesIce>(dribbles, skills);
			// The reach in which the ball is seen to come to the feet.
			GameObject reach = Child(prefab, "BallTrigger", new Vector3(0, 0.2f, 0.3f));
			reach.layer = (int)MelvoNia.Constants.Layer.ELayer.BallTrigger;
			SphereCollider sphere = reach.AddComponent<SphereCollider>();
			sphere.isTrigger = true;
			sphere.radius = 0.6f;
		}
	}

	// A child named after each member of the enum, its particles off.
	static void Effects(GameObject root, Type names)
	{
		foreach (object name in Enum.GetValues(names))
			if (name.ToString() != "Count")
			{
				GameObject effect = Child(root, name.ToString(), Vector3.zero);
				effect.AddComponent<ParticleSystem>();
				effect.SetActive(false);
			}
	}

	/// <summary>
	/// The body's controller: a state for each value of the animatorState parameter (EAnimatorState),
	/// with the tag the avatar reads; running moves the root forward by runningSpeed, and the pass,
	/// control and shot clips raise their parameters (passed and centered, ballControlled, shooted)
	/// from 40% of the clip on. There is no turn-back clip: idle and run carry no tag, from which
	/// alone a turn-back starts. The special skill starts with its own clip, then plays on to the
	/// skill's, which raises the shot's and the pass's curves, and ends, when the body is sent back
	/// to idle, with the end's clip.
	/// </summary>
	static RuntimeAnimatorController BodyController()
	{
		return BodyControllers.Linked(BodyControllers.FromStates(
			new[] { "Idle", "", "1" }, new[] { "Run", "", "0.8" }, new[] { "Pass", "PassIdle", "0.6", "passed", "centered" },
			new[] { "ControlBall", "ControlBall", "0.5", "ballControlled" }, new[] { "Shoot", "Shoot", "0.8", "shooted" },
			new[] { "Tackle", "Tackle", "0.8" }, new[] { "FallOnContact", "FallOnContact", "1" }, new[] { "Dribble", "Dribble", "0.8" },
			new[] { "StartSpecialSkill", "StartSpecialSkill", "0.5" }, new[] { "SpecialSkill", "SpecialSkill", "1", "shooted", "passed" },
			new[] { "EndSpecialSkill", "EndSpecialSkill", "0.5" }),
			"StartSpecialSkill>SpecialSkill", "SpecialSkill>EndSpecialSkill@0", "EndSpecialSkill>Idle");
	}

	/// <summary>
	/// Drops every singleton, those of the singleton tables and the scene's own (Main, the fader,
	/// ...), so that the match builds its own whatever ran before it.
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
		base.Dispose();
		ForgetSingletons();
		Resources.RootPath = m_PreviousRoot;
	}
}
