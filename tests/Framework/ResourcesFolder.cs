using System.IO;
using UnityEngine;

/// <summary>
/// A Resources folder of the test's own, filled with the files the test writes, for the classes
/// that read their data through Resources.Load.
/// </summary>
public abstract class ResourcesFolder : StandInScene
{
	readonly string m_PreviousRoot = Resources.RootPath;
	protected readonly string m_Root;

	protected ResourcesFolder()
	{
		m_Root = Path.Combine(m_DataPath, "Resources");
		Resources.RootPath = m_Root;
	}

	protected void WriteResource(string path, string text)
	{
		string file = Path.Combine(m_Root, path);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file, text);
	}

	public override void Dispose()
	{
		Resources.RootPath = m_PreviousRoot;
		base.Dispose();
	}
}
