using System.Collections;
using System.IO;
using System.Reflection;
using JalbeVio;
using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;

/// <summary>
/// Job 1: the program's start, as the host runs it, on the game's own data files.
/// </summary>
public class StartTests : StandInScene
{
	[Fact]
	public void MainBuildsItsManagersLoadsItsDataAndWritesTheMainSave()
	{
		Program.LoadFirstScene();
		PlayerLoop.RunFrames(3);

		Assert.True(File.Exists(Path.Combine(m_DataPath, "Saves", "SolleriaGlobalParameters.bin")));
		Assert.Equal(9, Singleton<SaveManager>.Instance.GetValue("CurrentSaveVersion"));
		Assert.IsType<ConfigFile>(ConfigManager.Instance.GetConfigFile(EConfigFile.Game));
		Assert.Equal("English", Localization.GetLanguage());
		Assert.NotNull(Finder.FindRoot("MelvoNiaSystems"));
		Assert.NotNull(GameObject.Find("ZennetroCore"));
	}

	public override void Dispose()
	{
		base.Dispose();
		// Main's managers are table singletons: the next test starts without them.
		((Hashtable)typeof(SingletonConstructor).GetField("s_InstanceTable", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		Finder.ClearRoots();
	}
}
