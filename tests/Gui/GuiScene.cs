using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Gui;
using JalbeVio;
using UnityEngine;

/// <summary>
/// The game as the host starts it: Start() loads the host's first scene (the Main component, the
/// menus' camera with its screen anchors, the fields' camera) and runs its first frame, in which
/// Main builds its managers, configs, save, view FSM and GUI FSM. The art is not shipped, so the
/// screens a test goes through get the few named children the code reads from them. Before and
/// after the test every singleton a start makes is dropped.
/// </summary>
public abstract class GuiScene : StandInScene
{
	static readonly string[] s_AccountKeys = { "local_settings", "liam", "snowman" };
	readonly string m_PreviousRoot = Resources.RootPath;
	GameObject m_Launcher;

	protected GuiScene()
	{
		// The game's Resources folder, also when the tests are built away from the sources.
		if (!Directory.Exists(Path.Combine(Resources.RootPath, "Config"))) Resources.RootPath = GameResources();
		ForgetGame();
		Steamworks.IsEnabled = false;
		Child(ScreenArt("Headers/Header"), "ScrollingText", typeof(MeshRenderer), typeof(tk2dTextMesh));
		Child(ScreenArt("Headers/Header"), "Title", typeof(MeshRenderer), typeof(tk2dTextMesh));
		Child(ScreenArt("MasterViews/Splash"), "Text_PressStartOrEnter", typeof(MeshRenderer), typeof(tk2dTextMesh));
		Child(ScreenArt("Others/ScreenFader"), "ColouredSprite", typeof(MeshRenderer), typeof(tk2dSprite));
		LoadingArt();
	}

	/// <summary>
	/// The loading page before a match: the players' and controls' texts it lays out, the A
	/// prompt and the loading text, each with its glow.
	/// </summary>
	static void LoadingArt()
	{
		GameObject loading = ScreenArt("GuiStates/GuiLoading");
		foreach (string name in new[] { "Button1_Keyboard", "Button2_Keyboard", "Button1_OnePlayer", "Button2_TwoPlayers", "Button_ControlsDetailInfo", "Button_PathToControlsDetailsInfos" })
			Child(loading, name, typeof(MeshRenderer), typeof(tk2dTextMesh));
		Child(Child(loading, "Button_A"), "Glow", typeof(MeshRenderer), typeof(tk2dSprite));
		Child(Child(loading, "Button_Loading", typeof(MeshRenderer), typeof(tk2dTextMesh)), "Glow", typeof(MeshRenderer), typeof(tk2dSprite));
	}

	static string GameResources([CallerFilePath] string here = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "001_Foosball", "Resources"));
	}

	/// <summary>
	/// What a start leaves behind: the managers' singletons, the persistent singletons' instances,
	/// the Finder's roots, the main menu's first entry, a match's camera updates and the account
	/// kept in the player prefs.
	/// </summary>
	static void ForgetGame()
	{
		Hashtable instances = (Hashtable)typeof(SingletonConstructor).GetField("s_InstanceTable", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		instances.Clear();
		foreach (Type t in new[] { typeof(MonoBehaviourPersistantSingleton<MelvoNia.Main>), typeof(MonoBehaviourPersistantSingleton<ScreenFader>) })
		{
			t.GetProperty("IsInstanciated").SetValue(null, false);
			t.GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			t.GetField("s_GameObjectCreated", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		}
		Finder.ClearRoots();
		MelvoNia.View.MainMenu.s_FirstEnter = true;
		CameraHelper.CameraUpdater = null;
		foreach (string key in s_AccountKeys) PlayerPrefs.DeleteKey(key);
	}

	#region Art
	/// <summary>
	/// The screen prefab at this path under Prefabs/Screen (a blank placeholder).
	/// </summary>
	protected static GameObject ScreenArt(string path)
	{
		return Resources.Load<GameObject>("Prefabs/Screen/" + path);
	}

	/// <summary>
	/// Gives a prefab (or a child of it) a named child with the components the code reads; as part
	/// of the prefab, its scripts wake only in the prefab's copies.
	/// </summary>
	protected static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		foreach (Type t in components) child.AddComponent(t);
		return child;
	}

	/// <summary>
	/// The story mode's view: the unlocked mini-game's area, the team panel's stars and the eight
	/// matches' scores.
	/// </summary>
	protected static void StoryModeArt()
	{
		GameObject story = ScreenArt("MasterViews/StoryMode");
		GameObject miniGame = Child(story, "UnlockMiniGame", typeof(MeshRenderer), typeof(tk2dSprite));
		Child(miniGame, "SpriteMiniGame", typeof(MeshRenderer), typeof(tk2dSprite));
		Child(miniGame, "TextMiniGame", typeof(MeshRenderer), typeof(tk2dTextMesh));
		GameObject panel = Child(story, "TeamPanel");
		for (int i = 0; i < 3; ++i) Child(panel, "Star" + i, typeof(MeshRenderer), typeof(tk2dSprite));
		for (int i = 0; i < 8; ++i) Child(story, i + "_MatchScore", typeof(MeshRenderer), typeof(tk2dTextMesh));
	}
	#endregion

	#region The game
	protected static GuiFSM Fsm { get { return Singleton<GuiManager>.Instance.GetGuiFSM; } }

	protected static object View { get { return Fsm.ViewFSM.CurrentState; } }

	protected static string HeaderTitle
	{
		get { return Finder.FindGameObject(Singleton<GuiManager>.Instance.GuiGoRoot, "Title").GetComponent<tk2dTextMesh>().text; }
	}

	protected static string Current { get { return Fsm.GetCurrentState() == null ? null : Fsm.GetCurrentState().Name; } }

	/// <summary>
	/// The host's first scene, and its first frame.
	/// </summary>
	protected void Start()
	{
		Program.LoadFirstScene();
		PlayerLoop.RunFrame();
	}

	/// <summary>
	/// The splash, which a successful activation opens (its first update preloads the team
	/// selection), then what it does once its intro is over.
	/// </summary>
	protected void ToMainMenu()
	{
		Fsm.ChangeMasterView(new MelvoNia.View.Splash(), true);
		PlayerLoop.RunFrames(2);
		Fsm.ChangeMasterView(new MelvoNia.View.MainMenu(), true);
		PlayerLoop.RunFrames(2);
	}

	/// <summary>
	/// A menu button sends its message to its launcher; this is that message.
	/// </summary>
	protected void Press(string message)
	{
		if (m_Launcher == null)
		{
			m_Launcher = new GameObject("Buttons");
			m_Launcher.AddComponent<LaunchScreenTransition>();
			m_Launcher.AddComponent<LaunchSetGameParameters>();
			PlayerLoop.RunFrame();
		}
		m_Launcher.SendMessage(message);
		PlayerLoop.RunFrames(2);
	}

	/// <summary>
	/// The story mode's saves list, then the new-profile page as its empty slot opens it, with a
	/// name typed in and validated: the game goes to the new profile's story mode.
	/// </summary>
	protected void CreateProfile(string name)
	{
		Child(Child(ScreenArt("GuiStates/GuiSetProfile"), "Buttons"), "Input_TypeName", typeof(tk2dUITextInput));
		Press("LaunchStoryModeView");
		Fsm.ActivateState(new GuiSetProfile());
		PlayerLoop.RunFrame();
		Fsm.GetState("GuiSetProfile").GetTextInputs()[0].GetComponent<tk2dUITextInput>().Text = name;
		Press("ValidStoryMode");
	}
	#endregion

	public override void Dispose()
	{
		base.Dispose();
		ForgetGame();
		Resources.RootPath = m_PreviousRoot;
	}
}
