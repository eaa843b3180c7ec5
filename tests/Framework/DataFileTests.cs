/*
 * Tests how data files are read from a resource folder and from the data path. Covered are typed
 * Config properties, localized texts with a fallback language, save files that round trip and
 * reset on a new revision or on damaged input, and a bundle cache read back from disk. Each test
 * writes its input files first and then reads them through the singleton under test. Classes that
 * hold a singleton kill it in Dispose, so the next test builds it anew.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using JalbeVio;
using JalbeVio.Asset;
using UnityEngine;
using Xunit;

public class ConfigTests : ResourcesFolder
{
	[Fact]
	public void AConfigFileReadsItsPropertiesAsTypes()
	{
		WriteResource("Config/Test/Game.xml", "<Config><Property Name=\"Speed\" Value=\"1.5\"/><Property Name=\"Count\" Value=\"4\"/><Property Name=\"Name\" Value=\"Cup\"/></Config>");

		// The file is named without its .xml extension when opened.
		ConfigFile file = new ConfigFile("Config/Test/Game");
		ConfigManager.Instance.AddConfig("Game", file);

		Assert.Same(file, ConfigManager.Instance.GetConfigFile("Game"));
		Assert.Equal(1.5f, file.GetPropertyAsFloat("Speed"));
		Assert.Equal(4, file.GetPropertyAsInt("Count"));
		Assert.Equal("Cup", file.GetProperty("Name"));
		// A missing property reads as an empty string, and a non-numeric value read as an int
		// gives 0.
		Assert.Equal("", file.GetProperty("Missing"));
		Assert.Equal(0, file.GetPropertyAsInt("Name"));
	}

	public override void Dispose()
	{
		Singleton<ConfigManager>.KillInstance();
		base.Dispose();
	}
}

public class LocalizationTests : ResourcesFolder
{
	[Fact]
	public void ALanguageIsLoadedAndAMissingOneFallsBackToEnglish()
	{
		WriteResource("Localization/English.xml", "<Texts><Text Id=\"Play\" Value=\"Play\"/><Text Id=\"Quit\" Value=\"Quit\"/></Texts>");
		WriteResource("Localization/French.xml", "<Texts><Text Id=\"Play\" Value=\"Jouer\"/></Texts>");

		Assert.True(Localization.LoadLanguage("French"));
		Assert.Equal("Jouer", Localization.GetLocalizedText("Play"));
		// "Quit" is absent from the French file and reads as empty; a French text does not fall
		// back to English key by key.
		Assert.Equal("", Localization.GetLocalizedText("Quit"));
		Assert.Equal(SystemLanguage.French, Localization.GetLanguageAsSystemLanguage());

		// An unknown language still loads successfully, but as English.
		Assert.True(Localization.LoadLanguage("Klingon"));
		Assert.Equal("English", Localization.GetLanguage());
		Assert.Equal("Quit", Localization.GetLocalizedText("Quit"));
	}
}

public class SaveTests : StandInScene
{
	/// <summary>
	/// Builds a binary save pattern tagged with the given revision. Its entries give the defaults,
	/// Goals 0 and Player "NoPlayer".
	/// </summary>
	static SaveFile Pattern(int revision)
	{
		SaveFile file = new SaveFile("Profile", SaveFile.EOutputMode.Binary, revision);
		file.AddPatternEntry("Goals", 0);
		file.AddPatternEntry("Player", "NoPlayer");
		return file;
	}

	[Fact]
	public void ASaveIsWrittenAndReadBack()
	{
		SaveManager saves = Singleton<SaveManager>.Instance;
		saves.RegisterSave("Profile", Pattern(1));
		saves.SetCurrentSave("Profile");
		saves.SetValue("Goals", 12);
		saves.SetValue("Player", "Ana");
		saves.WriteSaves();
		// Killing the instance drops everything held in memory, so the values read next can only
		// come from the written file.
		Singleton<SaveManager>.KillInstance();

		saves = Singleton<SaveManager>.Instance;
		saves.RegisterSave("Profile", Pattern(1));
		saves.SetCurrentSave("Profile");
		Assert.Equal(12, saves.GetValue("Goals"));
		Assert.Equal("Ana", saves.GetValue("Player"));
	}

	[Fact]
	public void ANewFileRevisionResetsTheSave()
	{
		SaveManager saves = Singleton<SaveManager>.Instance;
		saves.RegisterSave("Profile", Pattern(1));
		saves.SetCurrentSave("Profile");
		saves.SetValue("Goals", 12);
		saves.WriteSaves();
		Singleton<SaveManager>.KillInstance();

		saves = Singleton<SaveManager>.Instance;
		// The stored file carries revision 1. The pattern's revision 2 discards it, so Goals reads
		// its default of 0.
		saves.RegisterSave("Profile", Pattern(2));
		saves.SetCurrentSave("Profile");
		Assert.Equal(0, saves.GetValue("Goals"));
		// A name that was never registered cannot become current.
		Assert.False(saves.SetCurrentSave("Nobody"));
	}

	[Fact]
	public void ADamagedXmlSaveFallsBackToTheDefaults()
	{
		System.IO.Directory.CreateDirectory(m_DataPath + "/Saves");
		// The XML breaks off mid-document, and reading it yields the pattern's default.
		System.IO.File.WriteAllText(m_DataPath + "/Saves/Profile.xml", "<SaveGame><Hashtable Count=\"2\"><Pair>");

		SaveFile file = new SaveFile("Profile", SaveFile.EOutputMode.Xml);
		file.AddPatternEntry("Goals", 0);
		SaveManager saves = Singleton<SaveManager>.Instance;
		saves.RegisterSave("Profile", file);
		saves.SetCurrentSave("Profile");
		Assert.Equal(0, saves.GetValue("Goals"));
	}

	public override void Dispose()
	{
		Singleton<SaveManager>.KillInstance();
		base.Dispose();
	}
}

public class BundleLibraryTests : ManagerScene
{
	[Fact]
	public void ABundleListedAsAvailableIsFetchedAgainAfterARestart()
	{
		// The library is written as the last session's SaveLibrary left it, with the bundle loaded then.
		BundleInfo info = new BundleInfo { Url = "http://bundles.test/level1.unity3d", Reference = "level1", State = BundleInfo.EState.Available };
		Directory.CreateDirectory(m_DataPath + "/BundleCache");
		// The cache is a BinaryFormatter-serialized dictionary keyed by bundle reference.
		using (FileStream fs = File.OpenWrite(m_DataPath + "/BundleCache/bsync.db"))
#pragma warning disable SYSLIB0011
			new BinaryFormatter().Serialize(fs, new Dictionary<object, BundleInfo> { { "level1", info } });
#pragma warning restore SYSLIB0011

		bool succeeded = false, failed = false;
		// Despite the cached Available state, the load goes to the URL, which cannot be reached.
		// After one frame only the failure callback has run.
		Singleton<BundleManager>.Instance.LoadAssetBundle("level1", info.Url, args => succeeded = true, args => failed = true);
		PlayerLoop.RunFrame();

		Assert.False(succeeded);
		Assert.True(failed);
	}

	public override void Dispose()
	{
		Singleton<BundleManager>.KillInstance();
		base.Dispose();
	}
}
