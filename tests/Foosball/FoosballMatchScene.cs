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
	/// out zone a side of EOut (named for it, its trigger beyond the line), the in-field zone over
	/// the pitch and the objects of the field's event.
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
			if (side != EOut.Count) OutZone(Child(prefab, "Out" + side, Vector3.zero), side);
		GameObject inField = Child(prefab, "InField", Vector3.zero);
		inField.AddComponent<Foosball.Field.InFieldFB>();
		Zone(inField, new Vector3(0, 1, 0), new Vector3(40, 2, 20));
		BuildFieldObjects(field, prefab);
	}

	/// <summary>
	/// What the field's event finds on the field: the RollingPlayers' rain hoses, the
	/// EasternIceCubes' big spikes' drop points a side of the centre line, the Unibrownies' billiard
	/// balls beside the pitch and their water, the PinkGang's poison flowers (their clip, their
	/// bubbles' and sprays' particles, the trigger in front of them), the Ultimate's hose.
	/// </summary>
	static void BuildFieldObjects(ETeam field, GameObject prefab)
	{
		switch (field)
		{
			case ETeam.RollingPlayers:
				GameObject rain = Child(prefab, "FX_Rain", new Vector3(0, 10, 0));
				foreach (string hose in new[] { "FX_HoseTR_01", "FX_HoseTR_02" }) Child(rain, hose, new Vector3(0, 10, 0)).AddComponent<ParticleSystem>();
				break;
			case ETeam.EasternIceCubes:
				GameObject dummy = Child(prefab, "IceShardDummy", Vector3.zero);
				foreach (float x in new[] { -10f, 10f })
				{
					GameObject side = Child(dummy, x < 0 ? "Left" : "Right", new Vector3(x, 0, 0));
					Child(side, "Drop1", new Vector3(x, 0, -5));
					Child(side, "Drop2", new Vector3(x * 0.6f, 0, 5));
				}
				break;
			case ETeam.Unibrownies:
				GameObject balls = Child(prefab, "Balls", Vector3.zero);
				for (int i = 0; i < 3; ++i)
				{
					GameObject ball = Child(balls, "BillardBall" + i, new Vector3(-6 + 6 * i, 0.3f, 13));
					ball.AddComponent<Rigidbody>();
					ball.AddComponent<SphereCollider>().radius = 0.3f;
				}
				Child(prefab, "Water", new Vector3(0, 0, 15)).AddComponent<Animation>().clip = Clip("Water");
				break;
			case ETeam.PinkGang:
				GameObject flowers = Child(prefab, "PoisonFlowers", Vector3.zero);
				foreach (float x in new[] { -10f, 10f })
				{
					Vector3 at = new Vector3(x, 0, -11);
					GameObject flower = Child(flowers, "Flower" + (x < 0 ? "Left" : "Right"), at);
					flower.transform.rotation = Quaternion.Euler(0, -90, 0);
					flower.AddComponent<Animation>().clip = Clip("Take 001");
					flower.AddComponent<Foosball.Field.FieldEvent.PoisonFlowerScript>();
					Child(flower, "Buble", at).AddComponent<ParticleSystem>();
					Child(flower, "PoisonFlower", at).AddComponent<ParticleSystem>();
					GameObject main = Child(flower, "PoisonFlowerMain", at);
					Child(main, "Buble", at).AddComponent<ParticleSystem>();
					Child(main, "PoisonFlower", at).AddComponent<ParticleSystem>();
					// The poison's trigger, along the flower's right, into the pitch.
					GameObject area = Child(flower, "PoisonArea", at);
					area.AddComponent<Foosball.Field.FieldEvent.PoisonAreaScript>();
					Zone(area, new Vector3(3, 1, 0), new Vector3(6, 2, 3));
				}
				break;
			case ETeam.Ultimate:
				Child(prefab, "HosepipeCut", new Vector3(0, 13, 0)).AddComponent<Animation>();
				break;
		}
	}

	// A legacy animation clip of that name (empty: the stand-in's clips have no length).
	static AnimationClip Clip(string name)
	{
		AnimationClip clip = new AnimationClip();
		clip.name = name;
		return clip;
	}

	// A mesh renderer with a material of its own, as the events tint and fade it.
	static GameObject Painted(GameObject go)
	{
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Transparent/Diffuse"));
		return go;
	}

	/// <summary>
	/// The out zone of that side: a trigger box over the ground from half a metre beyond the line (a
	/// ball wholly over it), the goal lines cut in three (the middle behind the goal's trigger), the
	/// side lines in three to the corners.
	/// </summary>
	static void OutZone(GameObject zone, EOut side)
	{
		zone.AddComponent<Foosball.Field.OutFieldFB>();
		string name = side.ToString();
		if (name.EndsWith("Left") || name.EndsWith("Right"))
		{
			float x = name.EndsWith("Left") ? -1 : 1;
			if (name.StartsWith("Middle")) Zone(zone, new Vector3(26 * x, 1, 0), new Vector3(8, 2, 6));
			else Zone(zone, new Vector3(25.5f * x, 1, name.StartsWith("Top") ? 6.5f : -6.5f), new Vector3(10, 2, 7));
		}
		else
		{
			float x = name.StartsWith("Left") ? -20 : name.StartsWith("Right") ? 20 : 0;
			Zone(zone, new Vector3(x, 1, name.EndsWith("Top") ? 15.5f : -15.5f), new Vector3(20, 2, 10));
		}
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
	/// Avatar.MaintainPlayerOnGround keeps it) and soon stopped when knocked, its capsule a trigger
	/// (the PinkGang's perfume reads the avatar on the collider it meets), the steering vehicle
	/// (7 m/s at most), the animator with its controller, the body's mesh with the solid capsule,
	/// clear of the ball it holds, on FleshAttack (one of the two that the field events'
	/// scripts test on a collider under the avatar, which they walk up from; the avatar turns it off
	/// while it passes), the bones the avatar holds the ball, turns and blinks by and the skills'
	/// effects follow, the feet's catch zone (a trigger on FoulLine, which the ball's trigger makes a
	/// candidate of for the catch rule), the pelvis' repulser (a trigger on the Repulser layer, which
	/// the IntentionalFoolers' skill listens to), and the dribbles' and special skills' effects.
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
			body.isTrigger = true;
			body.center = new Vector3(0, 1, 0);
			body.radius = 0.3f;
			prefab.AddComponent<Foosball.Steering.AvatarVehicle>().MaxSpeed = 7;
			prefab.AddComponent<Animator>().runtimeAnimatorController = BodyController();
			prefab.AddComponent<JalbeVio.Anim.Mecanimator>();
			GameObject man = Child(prefab, "Man_Body", Vector3.zero);
			man.AddComponent<SkinnedMeshRenderer>();
			man.layer = (int)MelvoNia.Constants.Layer.ELayer.FleshAttack;
			CapsuleCollider hit = man.AddComponent<CapsuleCollider>();
			hit.center = body.center;
			hit.radius = body.radius;
			GameObject biped = Child(prefab, "BipedMan", Vector3.zero);
			GameObject pelvis = Child(biped, "BipedMan Pelvis", new Vector3(0, 0.9f, 0));
			pelvis.AddComponent<Foosball.Avatar.Helpers.AvatarRepulser>().Parent = prefab.transform;
			pelvis.layer = (int)MelvoNia.Constants.Layer.ELayer.Repulser;
			SphereCollider repulsed = pelvis.AddComponent<SphereCollider>();
			repulsed.isTrigger = true;
			repulsed.radius = 0.4f;
			Child(biped, "BipedMan Spine", new Vector3(0, 1, 0));
			GameObject spine = Child(biped, "BipedMan Spine1", new Vector3(0, 1, 0));
			Child(biped, "BipedMan L Foot", new Vector3(-0.2f, 0, 0.1f));
			Child(biped, "BipedMan R Foot", new Vector3(0.2f, 0, 0.1f));
			Child(spine, "BipedMan L Finger21", new Vector3(-0.5f, 1, 0));
			Child(spine, "BipedMan R Hand", new Vector3(0.5f, 1, 0));
			Child(spine, "BipedMan R Finger21", new Vector3(0.5f, 1, 0));
			Child(spine, "BipedMan Blink Top", new Vector3(0, 1.7f, 0.1f));
			Child(spine, "BipedMan Blink Bottom", new Vector3(0, 1.6f, 0.1f));
			Child(prefab, "Ball_Node_Translate", new Vector3(0, 0.2f, 0.7f));
			Child(prefab, "Ball_Node_Rotate", new Vector3(0, 0.2f, 0.7f));
			GameObject feet = Child(prefab, "CatchZone", Vector3.zero);
			feet.layer = (int)MelvoNia.Constants.Layer.ELayer.FoulLine;
			SphereCollider zone = feet.AddComponent<SphereCollider>();
			zone.isTrigger = true;
			zone.radius = 0.5f;
			GameObject dribbles = Child(prefab, "Dribbles", Vector3.zero);
			for (EDribbleObject effect = 0; effect < EDribbleObject.Count; ++effect) Child(dribbles, effect.ToString(), Vector3.zero).SetActive(false);
			GameObject skills = Child(prefab, "SpecialSkills", Vector3.zero);
			for (ESpecialSkillObject effect = 0; effect < ESpecialSkillObject.Count; ++effect) Child(skills, effect.ToString(), Vector3.zero).SetActive(false);
			BodyControllers.TeamEffects<Foosball.Avatar.Tools.EasternIcecubesIce>(dribbles, skills);
			// The Unibrownies' end sparks, whose particles' time the skill resets.
			skills.transform.Find(ESpecialSkillObject.FoosballUnibrowniesSSFXEnd.ToString()).gameObject.AddComponent<ParticleSystem>();
		}
	}

	/// <summary>
	/// The bodies' animator controller: a state for each value of the avatar's animatorState,
	/// tagged as the avatar reads them. The run's root goes 7 m/s at full runningSpeed; the pass,
	/// control and shot clips raise the curves the avatar waits for (passed, ballControlled,
	/// shooted), the control's when the ball it was started for arrives (0.4 s in). The special
	/// skill starts with its own clip, then plays on to the skill's, which raises the shot's and the
	/// pass's curves (the skills that shoot or pass wait for them), and ends, when the body is sent
	/// back to idle, with the end's clip. The fall's clip is named as the avatar waits for one of
	/// the falls' clips (FallBack) to end it. The tackle's root goes 5 m/s while its clip plays, so
	/// a tackle launched short of the ball reaches it; the shot's clip loops, so a shot asked for
	/// after a one-touch reception's shot clip has ended raises shooted again.
	/// </summary>
	static RuntimeAnimatorController BodyController()
	{
		RuntimeAnimatorController controller = BodyControllers.FromStates(
			new[] { "Idle", "Idle", "1" }, new[] { "Run", "Run", "0.8" }, new[] { "Pass", "PassIdle", "0.6", "passed@0.3" },
			new[] { "ControlBall", "ControlBall", "0.8", "ballControlled@0.5" }, new[] { "Shoot", "Shoot", "0.8", "shooted@0.3" },
			new[] { "Tackle", "Tackle", "0.8" }, new[] { "FallBack", "FallOnContact", "1" }, new[] { "Dribble", "Dribble", "0.8" },
			new[] { "StartSpecialSkill", "StartSpecialSkill", "0.5" }, new[] { "SpecialSkill", "SpecialSkill", "1", "shooted", "passed" },
			new[] { "EndSpecialSkill", "EndSpecialSkill", "0.5" });
		controller.states[(int)Foosball.Avatar.EAnimatorState.Tackle].rootSpeed = 5;
		controller.states[(int)Foosball.Avatar.EAnimatorState.Shoot].loop = true;
		return BodyControllers.Linked(controller, "StartSpecialSkill>SpecialSkill", "SpecialSkill>EndSpecialSkill@0", "EndSpecialSkill>Idle");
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
		BuildFieldEventPrefabs(effects);
	}

	/// <summary>
	/// The field events' prefabs: the RollingPlayers' can, the EasternIceCubes' big spike (the spike
	/// held up until it falls, its shadow, gel and crack) and small spike (its body, particles and
	/// crack), the Tanneds' tornado (its trigger and sand), the IntentionalFoolers' target system
	/// (centre, ring, texts and pipe) and the Ultimate's waterfall (its water with the trigger, the
	/// splash and the two distortions).
	/// </summary>
	static void BuildFieldEventPrefabs(List<GameObject> effects)
	{
		const string events = "Prefabs/Gameplay/Field/Foosball/FieldEvent/";
		GameObject can = (GameObject)Resources.Load(events + "RollingPlayers_Can");
		can.AddComponent<Rigidbody>();
		can.AddComponent<SphereCollider>().radius = 0.15f;
		can.AddComponent<Foosball.Field.FieldEvent.CanCollisionScript>();
		GameObject bigSpike = (GameObject)Resources.Load(events + "EasternIceCubes_IceSpike");
		Rigidbody held = Child(bigSpike, "IceSpike_Opaque", Vector3.zero).AddComponent<Rigidbody>();
		held.isKinematic = true;
		held.useGravity = false;
		held.gameObject.AddComponent<CapsuleCollider>().radius = 0.5f;
		foreach (string layer in new[] { "IceSpike_Shadow", "IceSpike_IceGel", "IceSpike_IceCrack" }) Painted(Child(bigSpike, layer, Vector3.zero));
		GameObject smallSpike = Painted((GameObject)Resources.Load(events + "EasternIceCubes_MiniIceSpike"));
		smallSpike.AddComponent<Rigidbody>();
		smallSpike.AddComponent<SphereCollider>().radius = 0.2f;
		smallSpike.AddComponent<Foosball.Field.FieldEvent.SmallIceShardCollisionScript>();
		Child(smallSpike, "EasternIceCubes_MiniIceSpikeParticle", Vector3.zero).AddComponent<ParticleSystem>();
		Painted(Child(smallSpike, "EasternIceCubes_MiniIceSpikeCrack", Vector3.zero));
		GameObject tornado = (GameObject)Resources.Load(events + "Tanneds_Tornado");
		tornado.AddComponent<Foosball.Field.FieldEvent.TornadoCollisionScript>();
		Zone(tornado, new Vector3(0, 2, 0), new Vector3(2, 4, 2));
		Child(tornado, "Sand", Vector3.zero).AddComponent<ParticleSystem>();
		GameObject target = (GameObject)Resources.Load(events + "IntentionalFoolers_TargetSystem");
		foreach (string device in new[] { "Center", "Ring", "Texte_Locked", "Texte_Seeking", "PipeOut" }) Painted(Child(target, device, Vector3.zero));
		GameObject waterFall = (GameObject)Resources.Load(events + "Ultimate_WaterFall");
		GameObject water = Painted(Child(waterFall, "WaterFall", Vector3.zero));
		water.AddComponent<Foosball.Field.FieldEvent.WaterFallScript>();
		Zone(water, new Vector3(0, 2, 0), new Vector3(2, 4, 2));
		Child(waterFall, "WaterFallSplash", Vector3.zero).AddComponent<ParticleSystem>();
		Painted(Child(waterFall, "WaterFallDisto", Vector3.zero)).renderer.sharedMaterial.SetFloat("_BumpAmt", 128);
		Painted(Child(waterFall, "WaterFallDisto2", Vector3.zero));
		effects.AddRange(new[] { can, bigSpike, smallSpike, tornado, target, waterFall });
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
