using System.IO;
using JalbeVio;
using UnityEngine;
using Xunit;
using static MelvoNia.Constants.Game;

/// <summary>
/// Job 1: the program's start, as the host runs it, on the game's own data files.
/// </summary>
public class StartTests : GuiScene
{
	[Fact]
	public void MainBuildsItsManagersLoadsItsDataAndWritesTheMainSave()
	{
		Start();
		PlayerLoop.RunFrames(2);

		Assert.True(File.Exists(Path.Combine(m_DataPath, "Saves", "SolleriaGlobalParameters.bin")));
		Assert.Equal(9, Singleton<SaveManager>.Instance.GetValue("CurrentSaveVersion"));
		Assert.IsType<ConfigFile>(ConfigManager.Instance.GetConfigFile(EConfigFile.Game));
		Assert.Equal("English", Localization.GetLanguage());
		Assert.IsType<MelvoNia.View.ZennetroView>(View);
		Assert.Equal("GuiZennetro", Current);
	}
}
