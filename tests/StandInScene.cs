using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Each test starts on an empty scene with a clock at zero, the same random sequence and a persistent
/// data folder of its own.
/// </summary>
public abstract class StandInScene : IDisposable
{
	protected readonly string m_DataPath = Path.Combine(Path.GetTempPath(), "foosball-tests-" + Guid.NewGuid().ToString("N"));

	protected StandInScene()
	{
		PlayerLoop.Reset();
		PlayerLoop.ThrowExceptions = true;
		UnityEngine.Random.seed = 1;
		Application.persistentDataPath = m_DataPath;
	}

	public virtual void Dispose()
	{
		PlayerLoop.Reset();
		if (Directory.Exists(m_DataPath)) Directory.Delete(m_DataPath, true);
	}
}
