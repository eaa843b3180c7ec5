/*
 * Drives the GUI state machine's menu pages the way their buttons do. Each test starts on a fresh
 * main menu, sends launcher messages through Press, and then checks the active page's name, the
 * header's localized title and the master view. When a pop-up's outcome leaves the game, such as
 * quitting or opening a web page, Logged captures the console output so the test can look for the
 * call. The profile and language tests first add the named children those pages look up to their
 * blank screen prefabs.
 */
using System;
using System.IO;
using Gui;
using JalbeVio;
using MelvoNia;
using UnityEngine;
using Xunit;

/// <summary>
/// The menu pages in the GUI FSM, entered and left through the launchers their buttons call, and
/// the pop-ups' confirm (OnYes) and cancel (OnNo) buttons.
/// </summary>
public class GuiMenuTests : GuiScene
{
	/// <summary>
	/// xUnit builds a new instance for every test, so each test begins just after Start and
	/// ToMainMenu.
	/// </summary>
	public GuiMenuTests()
	{
		Start();
		ToMainMenu();
	}

	/// <summary>
	/// Expected titles come from the same localization lookup the header uses, so these checks do
	/// not hard-code English text.
	/// </summary>
	static string Text(string key) { return Localization.GetLocalizedText(key); }

	[Fact]
	public void PagesStackOnTheMainMenuAndBackUnwindsThemOneByOne()
	{
		// On the main menu no GUI page is active, so Current is null.
		Assert.Null(Current);
		Assert.Equal(Text("MainMenu"), HeaderTitle);

		Press("LaunchOptions");
		Assert.Equal("GuiOptions", Current);
		Assert.Equal(Text("Options"), HeaderTitle);
		Press("LaunchSoundParameters");
		Assert.Equal("GuiSoundParameters", Current);
		Assert.Equal(Text("SoundParameters"), HeaderTitle);
		// A page opened over another leaves the lower page in the state machine but inactive, and
		// Back reactivates it.
		Assert.False(Fsm.GetState("GuiOptions").IsActive);

		Press("LaunchBackState");
		Assert.Equal("GuiOptions", Current);
		Assert.Equal(Text("Options"), HeaderTitle);
		Assert.False(Fsm.GetState("GuiSoundParameters").IsIn);
		Press("LaunchBackState");
		Assert.Null(Current);
		Assert.Equal(Text("MainMenu"), HeaderTitle);
		Assert.IsType<MelvoNia.View.MainMenu>(View);
	}

	[Fact]
	public void TheDeactivateProductPopupCancelsBackToTheSystemPageAndConfirmsIntoTheAccountPage()
	{
		Press("LaunchOptions");
		Press("LaunchSystemParameters");
		Press("DeactivateProduct");
		Assert.Equal("GuiConfirmPopup", Current);

		Press("OnNo");
		Assert.Equal("GuiSystemParameters", Current);
		// Cancelling removes the pop-up's state from the state machine instead of only hiding it.
		Assert.Null(Fsm.GetState("GuiConfirmPopup"));
		Assert.IsType<MelvoNia.View.MainMenu>(View);

		Press("DeactivateProduct");
		Press("OnYes");
		// The switch to the account view needs frames to finish, so one second of frames runs
		// before the checks.
		PlayerLoop.RunFrames(60);
		Assert.IsType<MelvoNia.View.ZennetroView>(View);
		Assert.Equal("GuiZennetro", Current);
		Assert.Null(Fsm.GetState("GuiSystemParameters"));
	}

	[Fact]
	public void InTheDemoTheDeactivateButtonOffersTheShopAndConfirmingItOnlyClosesIt()
	{
		// In demo mode the same button opens the shop pop-up instead of the deactivate
		// confirmation.
		Singleton<LockTableManager>.Instance.IsDemoVersion = true;
		Press("LaunchOptions");
		Press("LaunchSystemParameters");
		Press("DeactivateProduct");
		Assert.Equal("GuiGoToShopPopUp", Current);

		string log = Logged(() => Press("OnYes"));
		Assert.Contains("Application.OpenURL", log);
		Assert.Equal("GuiSystemParameters", Current);
		Assert.Null(Fsm.GetState("GuiGoToShopPopUp"));
		Assert.IsType<MelvoNia.View.MainMenu>(View);
	}

	[Fact]
	public void ExitAsksFirstAndOnlyItsConfirmQuits()
	{
		Press("ExitGame");
		Assert.Equal("GuiConfirmPopup", Current);
		Assert.DoesNotContain("Application.Quit", Logged(() => Press("OnNo")));
		Assert.Null(Current);
		Assert.Equal(Text("MainMenu"), HeaderTitle);

		Press("ExitGame");
		string log = Logged(() => Press("OnYes"));
		// Exactly one logged line names Application.Quit, so confirming quits once and cancelling
		// never did.
		Assert.Single(log.Split('\n'), l => l.Contains("Application.Quit"));
		Assert.Null(Current);
	}

	[Fact]
	public void DeletingAProfileAsksFirstCancelKeepsItAndConfirmFreesItsSlot()
	{
		GameObject slots = Child(ScreenArt("GuiStates/GuiSavesList"), "Buttons");
		// Slots are named "index_NewSaveSlot"; after the profile is created, slot 0 is looked up
		// as "0_ExistingSave".
		for (int i = 0; i < 8; ++i) Child(slots, i + "_NewSaveSlot");
		Child(ScreenArt("Others/ExistingSaveSlot"), "Name", typeof(MeshRenderer), typeof(tk2dTextMesh));
		Child(ScreenArt("Others/NewSaveSlot"), "Name", typeof(MeshRenderer), typeof(tk2dTextMesh));
		CreateProfile("Tester");
		ToMainMenu();
		Press("LaunchStoryModeView");
		GuiSavesList list = (GuiSavesList)Fsm.GetCurrentState();
		SaveManager saves = Singleton<SaveManager>.Instance;

		// The player picks the profile's slot and asks to delete it (X).
		list.SetCurrentNavigableItemSelectedAs(Finder.FindGameObject(list.ScreenPrefab, "0_ExistingSave"));
		list.DeleteSave();
		Assert.Equal("GuiConfirmPopup", Current);
		Press("OnNo");
		Assert.Same(list, Fsm.GetCurrentState());
		// Cancel keeps the profile's save file on disk and keeps Player0 bound to it.
		Assert.Single(Directory.GetFiles(Path.Combine(m_DataPath, "Saves"), "tester.*"));
		Assert.Equal("tester", saves.GetValue("Player0"));

		list.DeleteSave();
		Press("OnYes");
		Assert.Same(list, Fsm.GetCurrentState());
		Assert.Null(Fsm.GetState("GuiConfirmPopup"));
		// Confirming deletes the file, resets Player0 to NoPlayer and turns slot 0 back into an
		// empty slot.
		Assert.Empty(Directory.GetFiles(Path.Combine(m_DataPath, "Saves"), "tester.*"));
		Assert.Equal("NoPlayer", saves.GetValue("Player0"));
		Assert.NotNull(Finder.FindGameObject(list.ScreenPrefab, "0_NewSaveSlot"));
		Assert.IsType<MelvoNia.View.MainMenu>(View);
	}

	[Fact]
	public void StartOnASplashWithNoIntroMovieGoesOnThroughTheCompanySplashToTheMainMenu()
	{
		Child(ScreenArt("MasterViews/Splash"), "Fenmetra", typeof(MeshRenderer), typeof(tk2dSprite));
		Fsm.ChangeMasterView(new MelvoNia.View.Splash(), true);
		PlayerLoop.RunFrames(3 * 60);
		// Return skips the splash's intro; the five seconds that follow let the next splash run on
		// to the main menu.
		Input.SetKey(KeyCode.Return, true);
		PlayerLoop.RunFrame();
		Input.SetKey(KeyCode.Return, false);
		PlayerLoop.RunFrames(5 * 60);
		Assert.IsType<MelvoNia.View.MainMenu>(View);
	}

	[Fact]
	public void SpanishChosenOnTheLanguagePageTranslatesTheScreen()
	{
		// The language page's list (art): an item a language, and its arrows.
		GameObject list = Child(Child(ScreenArt("GuiStates/GuiLangageParameters"), "Buttons"), "Button_ScrollingLangage");
		GameObject items = Child(list, "ItemsToScroll");
		Child(items, "0_English");
		Child(items, "1_Spanish");
		ScrollingListScript script = list.AddComponent<ScrollingListScript>();
		script.m_ItemsCount = 2;
		script.m_FixedArrows = true;
		script.m_LeftArrow = Child(list, "Button_ScrollLeft");
		script.m_RightArrow = Child(list, "Button_ScrollRight");
		Press("LaunchOptions");
		Press("LaunchLangageParameters");

		// The right arrow's message moves the list on to Spanish; then the player validates.
		Finder.FindGameObject(Fsm.GetCurrentState().ScreenPrefab, "Button_ScrollingLangage").SendMessage("ChangeToNextItem");
		Press("ValidateCurrentOptions");

		Assert.Equal("GuiOptions", Current);
		Assert.Equal("Spanish", Singleton<SaveManager>.Instance.GetValue("Langage"));
		// A literal Spanish title proves the screen was retranslated and not just the setting
		// saved.
		Assert.Equal("Opciones", HeaderTitle);
	}

	public override void Dispose()
	{
		// Restores English, since the language test leaves Spanish loaded.
		Localization.LoadLanguage("English");
		base.Dispose();
	}

	static string Logged(Action action)
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		// The finally restores the previous writer even when the action throws, so later output is
		// not swallowed.
		try { action(); }
		finally { Console.SetOut(console); }
		return log.ToString();
	}
}
