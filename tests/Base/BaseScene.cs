using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Gui;
using JalbeVio;
using JalbeVio.Sound;
using JalbeVio.XKInput;
using MelvoNia;
using Sports.Ai;
using UnityEngine;

/// <summary>
/// A scene for the game's shell: a Resources folder of the test's own, and the main save and lock
/// table started by Main's own start-up steps. The shell's singletons are dropped after the test.
/// </summary>
public abstract class BaseScene : ManagerScene
{
	static readonly Type[] s_Managers = { typeof(LockTableManager), typeof(InputManager), typeof(AiManager), typeof(ConfigManager), typeof(GuiManager) };

	readonly string m_PreviousRoot = Resources.RootPath;
	protected readonly string m_Root;

	protected BaseScene()
	{
		m_Root = Path.Combine(m_DataPath, "Resources");
		Resources.RootPath = m_Root;
		WriteResource("Localization/English.xml", "<Texts><Text Id=\"Play\" Value=\"Play\"/></Texts>");
	}

	protected void WriteResource(string path, string text)
	{
		string file = Path.Combine(m_Root, path);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file, text);
	}

	/// <summary>
	/// Runs the given steps of Main's start (its Initialize* methods) on a Main that is not in the
	/// scene, after the creator tables that Main.InitializeManagerTables pushes for their managers.
	/// </summary>
	protected static MelvoNia.Main StartMain(params string[] steps)
	{
		SingletonConstructor.PushCreatorTable(typeof(InputManager), InputManager.CreateInstance);
		SingletonConstructor.PushCreatorTable(typeof(LockTableManager), LockTableManager.CreateInstance);
		SingletonConstructor.PushCreatorTable(typeof(GuiManager), GuiManager.CreateInstance);
		SingletonConstructor.PushCreatorTable(typeof(SoundManager), SoundManager.CreateInstance);
		MelvoNia.Main main = new global::Main();
		List<IManager> managers = new List<IManager>();
		foreach (string step in steps)
		{
			Call(main, step, managers);
		}
		return main;
	}

	protected static void Call(MelvoNia.Main main, string method, params object[] args)
	{
		typeof(MelvoNia.Main).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main, args);
	}

	/// <summary>
	/// The steps of Main's start that build the lock table and the main save.
	/// </summary>
	protected static LockTableManager StartMainSave()
	{
		StartMain("InitializeLockTableManager", "InitializeSaveManager");
		return Singleton<LockTableManager>.Instance;
	}

	/// <summary>
	/// The game quits: the save and lock table managers are dropped, their files stay.
	/// </summary>
	protected static void Quit()
	{
		Singleton<SaveManager>.KillInstance();
		Singleton<LockTableManager>.KillInstance();
	}

	public override void Dispose()
	{
		foreach (Type t in s_Managers) SingletonConstructor.KillInstanceTable(t);
		Resources.RootPath = m_PreviousRoot;
		base.Dispose();
	}
}
