using System;
using System.Collections;
using System.Reflection;
using JalbeVio;
using MelvoNia.Constants.ExchangeTable;
using Sports.View;
using UnityEngine;
using static MelvoNia.Constants.Game;

/// <summary>
/// A Metegol match built the way the game builds it: the host's first scene, whose Main makes its
/// managers, the menus' selection written into the exchange table, and the Metegol GameFactory
/// building field, ball, teams, avatars, goalkeeper and rules from it, then their AI and players.
/// The art the prefabs would bring (the field's bounds, goal posts, zones and ball spot, the bodies'
/// bones, dribble effects and action spheres, the ball's body, the special skills' effects) is built
/// here on the stand-in's blank prefabs.
/// </summary>
public abstract class MetegolMatchScene : GuiScene
{
	protected Metegol.Game.GameFactory m_Factory;
	protected Metegol.DataTable m_DataTable;
	protected Metegol.Rules.RulesManager m_Rules;

	/// <summary>
	/// The special skills' effect planes: art drawn with a material, its texture scrolled. The
	/// blizzard's emitters are given beside them.
	/// </summary>
	static readonly string[] s_MeshArt = { "Prefabs/Gameplay/Field/Foosball/FieldEvent/EasternIceCubes_Blizzard_SSFXPlane" };

	readonly System.Collections.Generic.List<GameObject> m_Prefabs = new System.Collections.Generic.List<GameObject>();

	const int c_HeldBallLayer = 18;

	protected MetegolMatchScene()
	{
		ForgetSingletons();
		Child(ScreenArt("Others/ScreenFader"), "ColouredSprite", typeof(tk2dSprite));
		// The golden ball the HUD shows and plays when a drawn round goes on to a golden goal.
		if (ScreenArt("InGame/Goldball").GetComponent<Animation>() == null) ScreenArt("InGame/Goldball").AddComponent<Animation>();
		// The project's layer collision matrix: the ball a player holds (layer 18) passes through
		// the players' bodies.
		Physics.IgnoreLayerCollision(c_HeldBallLayer, (int)MelvoNia.Constants.Layer.ELayer.eMiddleAvatar);
		Start();
	}

	/// <summary>
	/// The prefabs' contents for the two teams on the field, and the selection as the menu pages
	/// write it (GuiSelectPlayers, then GuiSelectTeam), for the Metegol mode.
	/// </summary>
	protected void SelectMatch(ETeam team0, ETeam team1, ETeam field, int humanPlayers, int handicap = 0)
	{
		BuildFieldPrefab(field);
		BuildBallPrefab(field);
		foreach (string path in s_MeshArt)
		{
			GameObject prefab = Prefab(path);
			if (prefab.GetComponent<MeshRenderer>() == null) prefab.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
			if (prefab.GetComponent<JalbeVio.Graphics.ModifyOffsetUV>() == null) prefab.AddComponent<JalbeVio.Graphics.ModifyOffsetUV>();
		}
		GameObject blizzard = Prefab("Prefabs/Gameplay/Field/Foosball/FieldEvent/EasternIceCubes_Blizzard_SSFX");
		foreach (string emitter in new[] { "SpecialSkill01", "SpecialSkill02" })
			if (blizzard.transform.FindChild(emitter) == null) Child(blizzard, emitter, Vector3.zero).AddComponent<ParticleSystem>();
		MelvoNia.Config.ConfigTeams teams = (MelvoNia.Config.ConfigTeams)ConfigManager.Instance.GetConfigFile(EConfigFile.Teams);
		foreach (ETeam team in new[] { team0, team1 })
			for (int id = 1; id <= 2; ++id) BuildAvatarPrefab(team, teams.GetComposition(team)[0][id]);
		ETeam keeperTeam = ETeam.Stripped;
		while (keeperTeam == team0 || keeperTeam == team1) ++keeperTeam;
		BuildAvatarPrefab(keeperTeam, EAvatar.GoalKeeper);
		// The player on the first keyboard joins the left team.
		Gui.GuiManager gui = Singleton<Gui.GuiManager>.Instance;
		gui.Controller(EController.Keyboard1).ControllerSide = humanPlayers > 0 ? -1 : 0;
		gui.SaveHumanPlayerCount(new int[] { humanPlayers, 0 });
		ExchangeTable table = ExchangeTable.Instance();
		table.AddElement(EMenu_Key.GameMode, EGameMode.MetegolEntra);
		table.AddElement(ESelection_Key.HumanPlayersCount, humanPlayers);
		table.AddElement(ESelection_Key.PlayersSide, new int[] { 0 });
		table.AddElement(ESelection_Key.PlayersController, new int[] { 1 });
		table.AddElement(ESelection_Key.PlayersControllerIdx, new int[] { (int)EController.Keyboard1 });
		table.AddElement(ESelection_Key.TeamPlayerCount, new int[] { humanPlayers, 0 });
		table.AddElement(ESelection_Key.ValuesToReach, new int[] { 3, 1 });
		table.AddElement(ESelection_Key.Handicap, handicap);
		table.AddElement(ESelection_Key.Field, field);
		table.AddElement(ESelection_Key.Team0, team0);
		table.AddElement(ESelection_Key.Team1, team1);
		table.AddElement(ESelection_Key.TeamsFromPanYQueso, false);
		table.AddElement(ESelection_Key.TeamAtHome, 0);
		table.AddElement(ESelection_Key.IsStoryMode, false);
		table.AddElement(ESelection_Key.DifficultyValue, 0.5f);
		Sports.View.View.GetExchangeTable = table;
	}

	protected void BuildMatch(ETeam team0, ETeam team1, ETeam field, int humanPlayers, int handicap = 0)
	{
		SelectMatch(team0, team1, field, humanPlayers, handicap);
		ExchangeTable table = ExchangeTable.Instance();
		m_Factory = Singleton<Metegol.Game.GameFactory>.Instance;
		m_DataTable = (Metegol.DataTable)m_Factory.PrepareDataTableFromExchangeTable(table);
		if (m_Factory.ConfigureGame(null) == null) throw new InvalidOperationException("ConfigureGame failed");

		// What InGame's Enter then asks of the factory: the AI on the AI manager, the players.
		m_Factory.ConfigureAi(Singleton<Sports.Ai.AiManager>.Instance);
		m_Factory.ConfigurePlayers(new System.Collections.Generic.List<Sports.HumanPlayer.IHumanPlayer<Metegol.Avatar.IAvatar>>());
		m_Rules = Singleton<Metegol.Rules.RulesManager>.Instance;
		new GameObject("Match").AddComponent<MetegolMatchDriver>().m_DataTable = m_DataTable;
	}

	/// <summary>
	/// Logs every time one of the given events is sent, with its arguments.
	/// </summary>
	protected System.Collections.Generic.List<object[]> Listen(object eventRef)
	{
		System.Collections.Generic.List<object[]> sent = new System.Collections.Generic.List<object[]>();
		Singleton<NotifierManager>.Instance.RegisterDelegate(args => sent.Add(args), eventRef);
		return sent;
	}

	/// <summary>
	/// Runs frames until the condition holds, at most the given count; true if it came to hold.
	/// </summary>
	protected static bool RunUntil(Func<bool> condition, int maxFrames)
	{
		for (int i = 0; i < maxFrames && !condition(); ++i) PlayerLoop.RunFrame();
		return condition();
	}

	/// <summary>
	/// The name of the state a brain (team or avatar AI) is in, or null.
	/// </summary>
	protected static string StateOf(JalbeVio.FSM.FiniteStateMachine brain)
	{
		return brain.CurrentState == null ? null : brain.CurrentState.GetType().Name;
	}

	protected static void Frames(int count)
	{
		for (int i = 0; i < count; ++i) PlayerLoop.RunFrame();
	}

	static GameObject Child(GameObject parent, string name, Vector3 position)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.position = position;
		return go;
	}

	/// <summary>
	/// Where each out zone of EOut lies beyond the lines, then its size: a third of the left, top,
	/// right and bottom sides each, the top's middle behind the goal.
	/// </summary>
	static readonly Vector3[] s_OutZones =
	{
		new Vector3(-17, 1, -7), new Vector3(-17, 1, 0), new Vector3(-17, 1, 7), new Vector3(-9, 1, 12), new Vector3(0, 1, 13),
		new Vector3(9, 1, 12), new Vector3(17, 1, 7), new Vector3(17, 1, 0), new Vector3(17, 1, -7), new Vector3(-10, 1, -12),
		new Vector3(0, 1, -12), new Vector3(10, 1, -12),
		new Vector3(4, 2, 10), new Vector3(4, 2, 4), new Vector3(4, 2, 10), new Vector3(12, 2, 4), new Vector3(6, 2, 2),
		new Vector3(12, 2, 4), new Vector3(4, 2, 10), new Vector3(4, 2, 4), new Vector3(4, 2, 10), new Vector3(10, 2, 4),
		new Vector3(10, 2, 4), new Vector3(10, 2, 4),
	};

	static GameObject Zone(GameObject zone, Vector3 size)
	{
		BoxCollider box = zone.AddComponent<BoxCollider>();
		box.size = size;
		box.isTrigger = true;
		return zone;
	}

	/// <summary>
	/// A 30 x 20 pitch on the ground, centred on the origin, with its one goal on the far line
	/// (z = 10), mouth facing -z, its trigger behind the line, the in-field zone short of it, the out
	/// zones beyond the lines, the 6m spot in front of the goal and the ball's spot at the centre.
	/// </summary>
	void BuildFieldPrefab(ETeam field)
	{
		GameObject prefab = Prefab("Prefabs/Gameplay/Field/MetegolEntra/" + field);
		prefab.AddComponent<Metegol.Field.Field>().FieldEnum = field;
		GameObject bounds = Child(prefab, "MEBounds", Vector3.zero);
		Child(bounds, "MEBottomLeft", new Vector3(-15, 0, -10));
		Child(bounds, "METopRight", new Vector3(15, 0, 10));
		Child(prefab, "6m", new Vector3(0, 0, 4));
		BoxCollider ground = Child(prefab, "Ground", new Vector3(0, -0.5f, 0)).AddComponent<BoxCollider>();
		ground.size = new Vector3(40, 1, 30);
		Child(prefab, "MERespawnBall", Vector3.zero);
		GameObject goal = Child(prefab, "Goal", new Vector3(0, 0, 10));
		Child(goal, "GoalLeft", new Vector3(-3, 0, 10));
		Child(goal, "GoalRight", new Vector3(3, 0, 10));
		Child(goal, "GoalTop", new Vector3(0, 2, 10));
		Zone(Child(Child(goal, "Mouth", new Vector3(0, 0, 10)), "Trigger", new Vector3(0, 1, 11)), new Vector3(6, 2, 1)).AddComponent<Metegol.Field.GoalME>();
		for (EOut side = 0; side < EOut.Count; ++side)
			Zone(Child(prefab, "Out" + side, s_OutZones[(int)side]), s_OutZones[(int)side + (int)EOut.Count]).AddComponent<Metegol.Field.OutFieldME>();
		Zone(Child(prefab, "InField", new Vector3(0, 1, -0.5f)), new Vector3(30, 2, 19)).AddComponent<Metegol.Field.InFieldME>();
	}

	GameObject Prefab(string path)
	{
		GameObject prefab = (GameObject)Resources.Load(path);
		if (!m_Prefabs.Contains(prefab)) m_Prefabs.Add(prefab);
		return prefab;
	}

	/// <summary>
	/// The ball the field plays with: a rigid sphere of radius 0.2 on the free ball's layer, with its
	/// steering vehicle.
	/// </summary>
	void BuildBallPrefab(ETeam field)
	{
		EBall ball = ((MelvoNia.Config.ConfigFieldBallTable)ConfigManager.Instance.GetConfigFile(EConfigFile.FieldBallTable)).GetBallFromField(field);
		GameObject prefab = Prefab("Prefabs/Gameplay/Ball/MetegolEntra/" + ball);
		if (prefab.GetComponent<Rigidbody>() != null) return;
		prefab.layer = 17;
		prefab.AddComponent<Rigidbody>();
		prefab.AddComponent<SphereCollider>().radius = 0.2f;
		prefab.AddComponent<Metegol.Ball.BallVehicle>();
	}

	/// <summary>
	/// The body an avatar of a team is made from: a rigid body with its vehicle (7 m/s at most) and
	/// animator, the body mesh, the right foot, spines, hands, eyelids and ball node in the biped, the
	/// dribbles' and special skills' effects, the controlled player's marker, and the action sphere
	/// the ball's trigger sees.
	/// </summary>
	void BuildAvatarPrefab(ETeam team, EAvatar avatar)
	{
		MelvoNia.Config.ConfigAvatars avatars = (MelvoNia.Config.ConfigAvatars)ConfigManager.Instance.GetConfigFile(EConfigFile.Avatars);
		GameObject prefab = Prefab("Prefabs/Gameplay/Avatar/MetegolEntra/" + team + "/" + avatars.GetStats(team, avatar).Prefab);
		if (prefab.GetComponent<Rigidbody>() != null) return;
		prefab.layer = (int)MelvoNia.Constants.Layer.ELayer.eMiddleAvatar;
		prefab.AddComponent<Rigidbody>();
		CapsuleCollider body = prefab.AddComponent<CapsuleCollider>();
		body.center = new Vector3(0, 1, 0);
		body.radius = 0.3f;
		body.height = 2;
		prefab.AddComponent<Animator>().runtimeAnimatorController = BodyController();
		prefab.AddComponent<JalbeVio.Anim.Mecanimator>();
		prefab.AddComponent<Metegol.Steering.AvatarVehicle>().MaxSpeed = 7;
		Child(prefab, "Man_Body", Vector3.zero).AddComponent<MeshRenderer>();
		GameObject biped = Child(prefab, "BipedMan", Vector3.zero);
		Child(biped, "R Foot", new Vector3(0.1f, 0, 0.1f));
		Child(biped, "BipedMan L Foot", new Vector3(-0.1f, 0, 0.1f));
		Child(biped, "BipedMan R Foot", new Vector3(0.1f, 0, 0.1f));
		Child(biped, "BipedMan R Hand", new Vector3(0.4f, 1, 0.1f));
		Child(biped, "BipedMan Spine1", new Vector3(0, 1.1f, 0));
		Child(biped, "BipedMan L Finger21", new Vector3(-0.4f, 1, 0.1f));
		Child(biped, "BipedMan R Finger21", new Vector3(0.4f, 1, 0.1f));
		Child(Child(biped, "Ball_Node_Translate", new Vector3(0, 0.2f, 0.6f)), "Ball_Node_Rotate", new Vector3(0, 0.2f, 0.6f));
		Child(biped, "BipedMan Blink Top", new Vector3(0, 1.7f, 0.1f));
		Child(biped, "BipedMan Blink Bottom", new Vector3(0, 1.68f, 0.1f));
		Child(biped, "BipedMan Spine", new Vector3(0, 1, 0));
		GameObject dribbles = Child(prefab, "Dribbles", Vector3.zero);
		for (EDribbleObject effect = 0; effect < EDribbleObject.Count; ++effect) Child(dribbles, effect.ToString(), Vector3.zero).SetActive(false);
		GameObject skills = Child(prefab, "SpecialSkills", Vector3.zero);
		for (ESpecialSkillObject effect = 0; effect < ESpecialSkillObject.Count; ++effect)
		{
			GameObject skill = Child(skills, effect.ToString(), Vector3.zero);
			skill.AddComponent<ParticleSystem>();
			skill.SetActive(false);
		}
		BodyControllers.TeamEffects<Metegol.Avatar.Tools.EasternIcecubesIce>(dribbles, skills);
		Child(prefab, "HumanController", Vector3.zero).AddComponent<MelvoNia.HumanControllerFader>();
		GameObject sphere = Child(prefab, "ActionSphere", Vector3.zero);
		sphere.layer = (int)MelvoNia.Constants.Layer.ELayer.eActionSphere;
		SphereCollider trigger = sphere.AddComponent<SphereCollider>();
		trigger.isTrigger = true;
		trigger.radius = 0.8f;
	}

	/// <summary>
	/// The bodies' animator controller: one state for each value of the avatar's animatorState, tagged
	/// as the avatar reads them; the run's root goes 7 m/s at full runningSpeed, and the pass (and clear),
	/// shot and control clips raise the curves the avatar waits for (passed and centered, shooted,
	/// ballControlled). The shot's wind-up raises slowMotion before shooted, so that the clip waits at a
	/// tenth of its speed while the shot is aimed and charged. The special skills' value plays a start,
	/// the skill (raising shooted and passed for the shot and pass skills) and, once animatorState goes
	/// back to idle, an end. The tackle's root goes 5 m/s while its clip plays. The turn back turns
	/// the body round, played from any state while its bool is up; once it is down the run goes on.
	/// </summary>
	static RuntimeAnimatorController BodyController()
	{
		RuntimeAnimatorController controller = BodyControllers.FromStates(
			new[] { "Idle", "Idle", "1" }, new[] { "Run", "Run", "0.8" }, new[] { "Pass", "PassIdle", "0.6", "passed", "centered" },
			new[] { "ControlBall", "ControlBall", "0.5", "ballControlled" }, new[] { "Shoot", "Shoot", "0.8", "shooted" },
			new[] { "Tackle", "Tackle", "0.8" }, new[] { "FallBack", "FallOnContact", "1" }, new[] { "Dribble", "Dribble", "0.8" },
			new[] { "StartSpecialSkill", "StartSpecialSkill", "0.5" }, new[] { "SpecialSkill", "SpecialSkill", "1", "shooted", "passed" },
			new[] { "EndSpecialSkill", "EndSpecialSkill", "0.5" });
		RuntimeAnimatorController.State shoot = controller.states[(int)Metegol.Avatar.EAnimatorState.Shoot];
		shoot.curves.Add(new RuntimeAnimatorController.Curve { parameter = "slowMotion", start = 0.1f, end = 0.3f });
		controller.states[(int)Metegol.Avatar.EAnimatorState.Tackle].rootSpeed = 5;
		RuntimeAnimatorController.State turnBack = new RuntimeAnimatorController.State { name = "TurnBack", tag = "TurnBack", length = 0.5f, conditionParameter = "turnBack", conditionValue = 1, rootTurn = 180 };
		controller.states.Add(turnBack);
		BodyControllers.Linked(controller, "StartSpecialSkill>SpecialSkill", "SpecialSkill>EndSpecialSkill@0", "EndSpecialSkill>Idle");
		controller.transitions.RemoveAll(transition => transition.from == turnBack);
		controller.transitions.Add(new RuntimeAnimatorController.Transition { from = turnBack, to = controller.states[(int)Metegol.Avatar.EAnimatorState.Move], parameter = "turnBack", value = 0 });
		return controller;
	}

	public override void Dispose()
	{
		foreach (GameObject prefab in m_Prefabs) UnityEngine.Object.DestroyImmediate(prefab);
		Physics.IgnoreLayerCollision(c_HeldBallLayer, (int)MelvoNia.Constants.Layer.ELayer.eMiddleAvatar, false);
		ExchangeTable.Instance().Shutdown();
		base.Dispose();
		ForgetSingletons();
	}

	/// <summary>
	/// Drops every singleton, those of the singleton tables and the scene's own (Main, the fader,
	/// ...), and the camera states' updater, so that each match builds its own.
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
		CameraHelper.CameraUpdater = null;
	}
}

/// <summary>
/// What the Game view and its InGame state do each frame once the match is loaded: the rules, then
/// the players and the actors (ball and avatars) on the update, fixed update and late update.
/// </summary>
public class MetegolMatchDriver : MonoBehaviour
{
	public Metegol.DataTable m_DataTable;

	void FixedUpdate()
	{
		m_DataTable.Ball.ActorFixedUpdate();
		foreach (Metegol.Avatar.IAvatar avatar in m_DataTable.Avatars) avatar.ActorFixedUpdate();
	}

	void Update()
	{
		foreach (Sports.ARuler rule in Singleton<Metegol.Rules.RulesManager>.Instance.RulesList()) rule.Update();
		if (m_DataTable.Players != null)
			foreach (MelvoNia.HumanPlayer.HumanPlayer<Metegol.Avatar.IAvatar, Metegol.Team.ITeam> player in m_DataTable.Players)
				if (player != null) player.Update();
		m_DataTable.Ball.ActorUpdate();
		foreach (Metegol.Avatar.IAvatar avatar in m_DataTable.Avatars) avatar.ActorUpdate();
	}

	void LateUpdate()
	{
		m_DataTable.Ball.ActorLateUpdate();
		foreach (Metegol.Avatar.IAvatar avatar in m_DataTable.Avatars) avatar.ActorLateUpdate();
	}
}
