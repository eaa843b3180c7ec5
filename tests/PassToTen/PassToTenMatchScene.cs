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

		BuildFieldPrefab(ETeam.Stripped);
		BuildBallPrefab(ETeam.Stripped);
		BuildAvatarPrefabs(ETeam.Stripped);
		BuildAvatarPrefabs(ETeam.Granates);
		// The blizzard of the EasternIceCubes special skill is drawn on a plane before the camera.
		Prefab("Prefabs/Gameplay/Field/Foosball/FieldEvent/EasternIceCubes_Blizzard_SSFXPlane").AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));

		ExchangeTable table = ExchangeTable.Instance();
		table.AddElement(EMenu_Key.GameMode, EGameMode.PassToTen);
		table.AddElement(ESelection_Key.HumanPlayersCount, 0);
		table.AddElement(ESelection_Key.TeamPlayerCount, new int[] { 0, 0 });
		table.AddElement(ESelection_Key.ValuesToReach, new int[] { 10, 1 });
		table.AddElement(ESelection_Key.Field, ETeam.Stripped);
		table.AddElement(ESelection_Key.Team0, ETeam.Stripped);
		table.AddElement(ESelection_Key.Team1, ETeam.Granates);
		table.AddElement(ESelection_Key.TeamAtHome, 0);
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

	GameObject Prefab(string path)
	{
		GameObject prefab = (GameObject)Resources.Load(path);
		if (!m_Prefabs.Contains(prefab)) m_Prefabs.Add(prefab);
		return prefab;
	}

	static GameObject Child(GameObject parent, string name, Vector3 position)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.position = position;
		return go;
	}

	// The round field: its rim (CircleTop, 10 m from the centre), its in-field zone and the ball's respawn point.
	void BuildFieldPrefab(ETeam field)
	{
		GameObject prefab = Prefab("Prefabs/Gameplay/Field/PassToTen/" + field);
		prefab.AddComponent<PassToTen.Field.Field>().FieldEnum = field;
		Child(Child(prefab, "Bounds", Vector3.zero), "CircleTop", new Vector3(0, 0, 10));
		Child(prefab, "InField", Vector3.zero).AddComponent<PassToTen.Field.InFieldPTT>();
		Child(prefab, "RespawnBallPTT", new Vector3(0, 0.2f, 0));
	}

	// The field's ball: its body and the steering vehicle it carries.
	void BuildBallPrefab(ETeam field)
	{
		EBall ball = ((ConfigFieldBallTable)Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.FieldBallTable)).GetBallFromField(field);
		GameObject prefab = Prefab("Prefabs/Gameplay/Ball/PassToTen/" + ball);
		prefab.AddComponent<SphereCollider>().radius = 0.2f;
		prefab.AddComponent<Rigidbody>();
		prefab.AddComponent<PassToTen.Ball.BallVehicle>();
	}

	// Each avatar prefab of the team: the body and its bones, the steering vehicle and the animator.
	void BuildAvatarPrefabs(ETeam team)
	{
		ConfigTeams teams = (ConfigTeams)Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Teams);
		ConfigAvatars avatars = (ConfigAvatars)Singleton<ConfigManager>.Instance.GetConfigFile(EConfigFile.Avatars);
		foreach (EAvatar avatar in teams.GetComposition(team)[0])
		{
			GameObject prefab = Prefab("Prefabs/Gameplay/Avatar/PassToTen/" + team + "/" + avatars.GetStats(team, avatar).Prefab);
			if (prefab.GetComponent<Mecanimator>() != null) continue;
			prefab.AddComponent<Rigidbody>();
			prefab.AddComponent<Animator>();
			prefab.AddComponent<Mecanimator>();
			prefab.AddComponent<PassToTen.Steering.AvatarVehicle>();
			GameObject body = Child(prefab, "Man_Body", Vector3.zero);
			body.AddComponent<SkinnedMeshRenderer>();
			body.AddComponent<CapsuleCollider>();
			GameObject biped = Child(prefab, "BipedMan", Vector3.zero);
			Child(biped, "R Foot", Vector3.zero);
			Child(biped, "BipedMan Spine1", new Vector3(0, 1f, 0));
			Child(biped, "BipedMan Blink Top", new Vector3(0, 1.7f, 0.1f));
			Child(biped, "BipedMan Blink Bottom", new Vector3(0, 1.6f, 0.1f));
			Child(biped, "BipedMan L Finger21", new Vector3(-0.3f, 1f, 0.2f));
			Child(biped, "BipedMan R Finger21", new Vector3(0.3f, 1f, 0.2f));
			Child(Child(prefab, "Ball_Node_Translate", new Vector3(0, 0.2f, 0.5f)), "Ball_Node_Rotate", new Vector3(0, 0.2f, 0.5f));
			Child(prefab, "HumanController", Vector3.zero).AddComponent<MelvoNia.HumanControllerFader>();
		}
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
