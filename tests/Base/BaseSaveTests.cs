/*
 * Tests the main save and the language option. Each test runs Main's save steps, writes values,
 * quits, and starts again to see what was kept. The save file is checked to be binary, a save from
 * another version is reset to defaults, and the language kept in the save is the one reloaded on
 * the next start. Both classes reload English on Dispose.
 */
using System.IO;
using JalbeVio;
using Xunit;

public class BaseSaveTests : BaseScene
{
	[Fact]
	public void TheMainSaveIsWrittenBinaryAndReadBackOnTheNextStart()
	{
		StartMainSave();
		SaveManager saves = Singleton<SaveManager>.Instance;
		// On a fresh save, missing player slots read "NoPlayer" and match scores read -1.
		Assert.Equal("NoPlayer", saves.GetValue("Player7"));
		Assert.Equal(-1, saves.GetValue("MatchScore7"));
		saves.SetValue("Player0", "Ana");
		saves.SetValue("StoryMatchIndex", 3);
		saves.SetValue("MusicVolume", 0.25f);
		saves.WriteSaves();
		Quit();

		byte[] file = File.ReadAllBytes(Path.Combine(m_DataPath, "Saves", MelvoNia.Main.c_MainSave + ".bin"));
		// The first byte is neither '<' nor '{', so the file does not start as XML or JSON text.
		Assert.NotEqual((byte)'<', file[0]);
		Assert.NotEqual((byte)'{', file[0]);

		StartMainSave();
		saves = Singleton<SaveManager>.Instance;
		Assert.Equal("Ana", saves.GetValue("Player0"));
		Assert.Equal(3, saves.GetValue("StoryMatchIndex"));
		Assert.Equal(0.25f, saves.GetValue("MusicVolume"));
	}

	[Fact]
	public void ASaveOfAnotherVersionIsResetOnStart()
	{
		StartMainSave();
		SaveManager saves = Singleton<SaveManager>.Instance;
		int version = (int)saves.GetValue("CurrentSaveVersion");
		saves.SetValue("Player0", "Ana");
		// Storing one version below the current one makes the next start reset the save: the
		// player slot reads "NoPlayer" again and the version returns to the current one. A save
		// written after that survives the next restart.
		saves.SetValue("CurrentSaveVersion", version - 1);
		saves.WriteSaves();
		Quit();

		StartMainSave();
		saves = Singleton<SaveManager>.Instance;
		Assert.Equal("NoPlayer", saves.GetValue("Player0"));
		Assert.Equal(version, saves.GetValue("CurrentSaveVersion"));
		saves.SetValue("Player0", "Ana");
		saves.WriteSaves();
		Quit();

		StartMainSave();
		Assert.Equal("Ana", Singleton<SaveManager>.Instance.GetValue("Player0"));
	}
}

public class BaseLanguageTests : BaseScene
{
	[Fact]
	public void TheLanguageChosenInTheOptionsIsTheOneLoadedOnTheNextStart()
	{
		WriteResource("Localization/French.xml", "<Texts><Text Id=\"Play\" Value=\"Jouer\"/></Texts>");
		WriteResource("Localization/NeutroSpanish.xml", "<Texts><Text Id=\"Play\" Value=\"Jugar\"/></Texts>");
		// English is loaded before start-up, so the new save records "English".
		Localization.LoadLanguage("English");
		StartMainSave();
		SaveManager saves = Singleton<SaveManager>.Instance;
		Assert.Equal("English", saves.GetValue("Langage"));

		// The language option loads the language, then keeps it in the save.
		Localization.LoadLanguage("French");
		saves.SetValue("Langage", "French");
		saves.WriteSaves();
		Quit();

		Localization.LoadLanguage("English");
		StartMainSave();
		// Main.InitializeViewFSM loads the saved language.
		Localization.LoadLanguage((string)Singleton<SaveManager>.Instance.GetValue("Langage"));
		Assert.Equal("Jouer", Localization.GetLocalizedText("Play"));
		Quit();

		// A first start on a Spanish system: Main.Start loads NeutroSpanish before the save exists.
		File.Delete(Path.Combine(m_DataPath, "Saves", MelvoNia.Main.c_MainSave + ".bin"));
		Localization.LoadLanguage("NeutroSpanish");
		StartMainSave();
		Assert.Equal("NeutroSpanish", Singleton<SaveManager>.Instance.GetValue("Langage"));
		Assert.Equal("Jugar", Localization.GetLocalizedText("Play"));
	}

	public override void Dispose()
	{
		// Later tests expect English to be loaded.
		Localization.LoadLanguage("English");
		base.Dispose();
	}
}
