using System.Collections.Generic;
using JalbeVio;
using JalbeVio.Anim;
using MelvoNia;
using Sports.View;
using UnityEngine;
using ETeam = MelvoNia.Constants.Game.ETeam;
using EAvatarId = MelvoNia.Constants.Game.EAvatarId;
using EAnimatorState = PanYQueso.Avatar.Avatar.EAnimatorState;

/// <summary>
/// The pitch of a PanYQueso round as the game factory fills its data table: the two captains in
/// slot 0 of their teams (Granates on the left, Tanneds on the right), and eight avatars of both
/// teams waiting to be picked. The GUI manager (and the input manager its menu players use) is the
/// one the data table reads its GUI FSM from.
/// </summary>
public abstract class PanYQuesoPitch : ManagerScene
{
	protected readonly PanYQueso.DataTable m_DataTable;
	protected readonly ExchangeTable m_Exchange;
	protected readonly PanYQueso.Avatar.Avatar[] m_Captains = new PanYQueso.Avatar.Avatar[2];
	protected readonly PanYQueso.Avatar.Avatar[] m_Waiting = new PanYQueso.Avatar.Avatar[8];
	readonly ExchangeTable m_PreviousViewTable = View.GetExchangeTable;

	protected PanYQuesoPitch()
	{
		// The scene's core systems, with the game's debug settings on them, are there before any
		// manager.
		Finder.ClearRoots();
		new GameObject("CoreSystems").AddComponent<DebugComponent_Game>().m_GameMode = MelvoNia.Constants.Game.EGameMode.PanYQueso;
		SingletonConstructor.PushCreatorTable(typeof(Gui.GuiManager), Gui.GuiManager.CreateInstance);
		SingletonConstructor.PushCreatorTable(typeof(JalbeVio.XKInput.InputManager), JalbeVio.XKInput.InputManager.CreateInstance);

		m_Exchange = ExchangeTable.Instance();
		m_Exchange.Shutdown();
		m_Exchange.AddElement(MelvoNia.Constants.ExchangeTable.ESelection_Key.HumanPlayersCount, 0);
		m_DataTable = new PanYQueso.DataTable(m_Exchange);

		Transform game = new GameObject("Game").transform;
		m_DataTable.FinalTeamRoot = new GameObject[] { new GameObject("Team 0"), new GameObject("Team 1") };
		for (int side = 0; side < 2; ++side)
		{
			m_DataTable.FinalTeamRoot[side].transform.parent = game;
			m_Captains[side] = NewAvatar(side == 0 ? ETeam.Granates : ETeam.Tanneds, EAvatarId.GoalKeeper);
			m_Captains[side].transform.parent = m_DataTable.FinalTeamRoot[side].transform;
			m_DataTable.AddAvatarInTeam(side, m_Captains[side], 0);
		}
		for (int i = 0; i < m_Waiting.Length; ++i)
		{
			m_Waiting[i] = NewAvatar(i % 2 == 0 ? ETeam.Granates : ETeam.Tanneds, EAvatarId.GoalKeeper + 1 + i / 2);
			m_DataTable.AddAvatarWaitingForSelection(m_Waiting[i]);
		}
	}

	protected static PanYQueso.Avatar.Avatar NewAvatar(ETeam team, EAvatarId id)
	{
		GameObject body = new GameObject("Avatar" + (int)id);
		GiveBody(body);
		PanYQueso.Avatar.Avatar avatar = body.AddComponent<PanYQueso.Avatar.Avatar>();
		avatar.Team = team;
		avatar.AvatarId = id;
		return avatar;
	}

	/// <summary>
	/// What an avatar's body holds that the round reads: the animator, the controller's marker,
	/// and the bones the avatar turns (spine, head, right clavicle) and stands on (the toes, 0.1 m
	/// either side and 0.15 m in front of the body's centre).
	/// </summary>
	public static void GiveBody(GameObject body)
	{
		body.AddComponent<Animator>().runtimeAnimatorController = Controller();
		body.AddComponent<Mecanimator>();
		Child(body, "HumanController", Vector3.zero).AddComponent<HumanControllerFader>();
		Child(body, "Man_Body", Vector3.zero).AddComponent<SkinnedMeshRenderer>();
		GameObject biped = Child(body, "BipedMan", Vector3.zero);
		Child(biped, "BipedMan Spine1", new Vector3(0, 1, 0));
		Child(biped, "BipedMan Head", new Vector3(0, 1.6f, 0));
		Child(biped, "BipedMan R Clavicle", new Vector3(0.1f, 1.4f, 0));
		Child(biped, "BipedMan L Toe0", new Vector3(-0.1f, 0, 0.15f));
		Child(biped, "BipedMan R Toe0", new Vector3(0.1f, 0, 0.15f));
	}

	/// <summary>
	/// The prefabs the PanYQueso factory builds the round from. The field's: where each team waits
	/// (TeamsDummy, all at the centre), the way a picked avatar runs (Waypoints) and the four places
	/// behind each captain (PlayersSelected). Every avatar's of the teams that can be loaded: its body.
	/// The prefabs are returned, for the test to drop them.
	/// </summary>
	public static List<GameObject> BuildPrefabs(ETeam field)
	{
		GameObject pitch = (GameObject)Resources.Load("Prefabs/Gameplay/Field/PanYQueso/" + field);
		List<GameObject> prefabs = new List<GameObject> { pitch };
		GameObject dummies = Child(pitch, "TeamsDummy", Vector3.zero);
		for (ETeam team = ETeam.Stripped; team <= ETeam.Granates; ++team) Child(dummies, team.ToString(), Vector3.zero);
		GameObject waypoints = Child(pitch, "Waypoints", Vector3.zero);
		Child(waypoints, "0", new Vector3(0, 0, 2));
		Child(waypoints, "1", new Vector3(0, 0, -3.5f));
		GameObject selected = Child(pitch, "PlayersSelected", Vector3.zero);
		for (int side = 0; side < 2; ++side)
		{
			GameObject places = Child(selected, (side == 0 ? "Left" : "Right") + "Team", Vector3.zero);
			for (int place = 1; place <= 4; ++place) Child(places, "Avatar" + place, new Vector3((side == 0 ? -1 : 1) * (2 + place), 0, -1.5f));
		}

		MelvoNia.Config.ConfigTeams teams = (MelvoNia.Config.ConfigTeams)Singleton<ConfigManager>.Instance.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.Teams);
		MelvoNia.Config.ConfigAvatars avatars = (MelvoNia.Config.ConfigAvatars)Singleton<ConfigManager>.Instance.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.Avatars);
		for (ETeam team = ETeam.Stripped; team <= ETeam.Granates; ++team)
			for (EAvatarId id = EAvatarId.GoalKeeper; id < EAvatarId.Count; ++id)
			{
				GameObject prefab = (GameObject)Resources.Load("Prefabs/Gameplay/Avatar/PanYQueso/" + team + "/" + avatars.GetStats(team, teams.GetComposition(team)[0][(int)id]).Prefab);
				if (prefab.GetComponent<Animator>() != null) continue;
				GiveBody(prefab);
				prefabs.Add(prefab);
			}
		return prefabs;
	}

	/// <summary>
	/// The avatars' animator controller. Each state asked for through "AnimatorState" is entered
	/// from any other, but for the stances, taken from the idle, and the steps, taken from a stance,
	/// which move the captain forward by 0.46 m per unit of "BlendValue" and end in the stance of
	/// the foot that stepped; the choices and the pleas end back in the idle. A run moves 5 m/s
	/// forward. No clip is a "Pan" idle or a "Walk": the foot locker holds no foot, the root's
	/// motion carries the body.
	/// </summary>
	static RuntimeAnimatorController Controller()
	{
		RuntimeAnimatorController controller = new RuntimeAnimatorController();
		Dictionary<EAnimatorState, RuntimeAnimatorController.State> states = new Dictionary<EAnimatorState, RuntimeAnimatorController.State>();
		for (EAnimatorState value = EAnimatorState.Idle; value < EAnimatorState.Count; ++value)
		{
			if (!System.Enum.IsDefined(typeof(EAnimatorState), value)) continue;
			string name = value.ToString();
			RuntimeAnimatorController.State state = new RuntimeAnimatorController.State { name = name, tag = name, length = 0.5f };
			if (name.StartsWith("WalkLong"))
			{
				state.name = name.Replace("WalkLong", "Step");
				state.tag = "Walk";
				state.rootSpeed = 0.46f / state.length;
				state.speedParameter = "BlendValue";
			}
			else if (name.StartsWith("Selected")) state.tag = "Selected";
			else if (value == EAnimatorState.TakeMe) state.tag = "Take";
			else if (value == EAnimatorState.Run)
			{
				state.loop = true;
				state.rootSpeed = 5f;
				state.speedParameter = "RunSpeed";
				state.curves.Add(new RuntimeAnimatorController.Curve { parameter = "RunSpeed", start = 0f, end = 1f });
			}
			states[value] = state;
			controller.states.Add(state);
		}
		EAnimatorState[] stances = { EAnimatorState.IdleLeft, EAnimatorState.IdleRight };
		foreach (KeyValuePair<EAnimatorState, RuntimeAnimatorController.State> pair in states)
		{
			RuntimeAnimatorController.Transition asked = new RuntimeAnimatorController.Transition { to = pair.Value, parameter = "AnimatorState", value = (int)pair.Key };
			if (System.Array.IndexOf(stances, pair.Key) >= 0) asked.from = states[EAnimatorState.Idle];
			if (pair.Key == EAnimatorState.WalkLongLeft || pair.Key == EAnimatorState.WalkLongRight)
			{
				foreach (EAnimatorState stance in stances)
					controller.transitions.Add(new RuntimeAnimatorController.Transition { from = states[stance], to = pair.Value, parameter = "AnimatorState", value = (int)pair.Key });
				EAnimatorState end = pair.Key == EAnimatorState.WalkLongLeft ? EAnimatorState.IdleLeft : EAnimatorState.IdleRight;
				controller.transitions.Add(new RuntimeAnimatorController.Transition { from = pair.Value, to = states[end], parameter = "AnimatorState", value = (int)end, exitTime = true });
				continue;
			}
			controller.transitions.Add(asked);
			if (pair.Value.tag == "Selected" || pair.Value.tag == "Take")
				controller.transitions.Add(new RuntimeAnimatorController.Transition { from = pair.Value, to = states[EAnimatorState.Idle], exitTime = true });
		}
		return controller;
	}

	static GameObject Child(GameObject parent, string name, Vector3 localPosition)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		child.transform.localPosition = localPosition;
		return child;
	}

	public override void Dispose()
	{
		View.GetExchangeTable = m_PreviousViewTable;
		m_Exchange.Shutdown();
		SingletonConstructor.KillInstanceTable(typeof(Gui.GuiManager));
		SingletonConstructor.KillInstanceTable(typeof(JalbeVio.XKInput.InputManager));
		base.Dispose();
	}
}
