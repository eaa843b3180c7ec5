using System;
using System.Collections.Generic;
using JalbeVio;
using UnityEngine;

/// <summary>
/// A scene for the framework's managers: after the test the managers' singletons are dropped and
/// the Finder's roots forgotten, so the next test builds its own.
/// </summary>
public abstract class ManagerScene : StandInScene
{
	static readonly Type[] s_Managers =
	{
		typeof(JalbeVio.Pause.PauseManager), typeof(JalbeVio.Sound.SoundManager), typeof(JalbeVio.Asset.AssetManager),
		typeof(SaveManager), typeof(CoroutineManager), typeof(WindManager), typeof(NotifierManager),
		typeof(JalbeVio.Replay.RecorderManager), typeof(JalbeVio.Replay.ReplayManager), typeof(PhysicManager),
		typeof(CameraManager), typeof(ScreenshotManager), typeof(MeshMergerManager), typeof(JalbeVio.Event.EventManager)
	};

	/// <summary>
	/// Forwards the player loop's FixedUpdate, Update and LateUpdate to the given managers, as the
	/// game's Main does.
	/// </summary>
	protected static void Drive(params TalreVia[] managers)
	{
		new GameObject("Driver").AddComponent<ManagerDriver>().m_Managers.AddRange(managers);
	}

	public override void Dispose()
	{
		foreach (Type t in s_Managers) SingletonConstructor.KillInstanceTable(t);
		Finder.ClearRoots();
		base.Dispose();
	}
}

public class ManagerDriver : MonoBehaviour
{
	public readonly List<TalreVia> m_Managers = new List<TalreVia>();

	void FixedUpdate() { foreach (TalreVia m in m_Managers) m.FixedUpdate(); }
	void Update() { foreach (TalreVia m in m_Managers) m.Update(); }
	void LateUpdate() { foreach (TalreVia m in m_Managers) m.LateUpdate(); }
}
