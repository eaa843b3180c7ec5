/*
 * Tests that drive the input manager with simulated keys, mouse buttons and pads, one PlayerLoop
 * frame at a time, and check what reaches a human player's controller. StartInput writes the
 * bindings and restarts the manager so it loads them, Join builds a player whose active controller
 * is a Recorder, and Frame sets one key and runs a frame. Key state persists between frames until
 * set again. Further tests cover reading an Xbox pad directly and listener priority. Dispose
 * clears both pads' states so they do not carry into the next test.
 */
using System.Collections.Generic;
using JalbeVio;
using JalbeVio.XKInput;
using MelvoNia.HumanPlayer;
using Sports.Avatar;
using Sports.Team;
using UnityEngine;
using XInputDotNetPure;
using Xunit;
using static MelvoNia.Constants.Game;

public class BaseInputTests : BaseScene
{
	/// <summary>
	/// A player's controller that writes down the inputs reaching it: a button as "A down!" on its
	/// press frame, "A down" while held and "A up!" on its release frame.
	/// </summary>
	class Recorder : MelvoNia.HumanPlayer.IController<IAvatar>
	{
		public readonly List<string> Log = new List<string>();

		void Button(string name, bool pressed, bool transit)
		{
			// A call with neither pressed nor transit is an idle button and logs nothing, so only
			// press, hold and release frames leave entries.
			if (pressed || transit) Log.Add(name + (pressed ? " down" : " up") + (transit ? "!" : ""));
		}

		public void Update() { }
		public void Shutdown() { }
		public void SetControllable(IAvatar avatar) { }
		/// <summary>
		/// Only x and z are logged, and a zero axis is skipped.
		/// </summary>
		public void MoveAxis(Vector3 axis) { if (axis != Vector3.zero) Log.Add("move " + axis.x + " " + axis.z); }
		public void ButtonStart(bool pressed, bool transit) { Button("Start", pressed, transit); }
		public void ButtonBack(bool pressed, bool transit) { Button("Back", pressed, transit); }
		public void ButtonHelp(bool pressed, bool transit) { Button("Help", pressed, transit); }
		public void ButtonA(bool pressed, bool transit) { Button("A", pressed, transit); }
		public void ButtonB(bool pressed, bool transit) { Button("B", pressed, transit); }
		public void ButtonX(bool pressed, bool transit) { Button("X", pressed, transit); }
		public void ButtonY(bool pressed, bool transit) { Button("Y", pressed, transit); }
		public void ButtonLB(bool pressed, bool transit) { Button("LB", pressed, transit); }
		public void ButtonRB(bool pressed, bool transit) { Button("RB", pressed, transit); }
		public void ButtonLT(float pressure) { if (pressure != 0f) Log.Add("LT " + pressure); }
		public void ButtonRT(float pressure) { if (pressure != 0f) Log.Add("RT " + pressure); }
		public void ButtonLS(bool pressed, bool transit) { Button("LS", pressed, transit); }
		public void ButtonRS(bool pressed, bool transit) { Button("RS", pressed, transit); }
	}

	static CommandKey Key(string name, KeyCode key)
	{
		// The logs in these tests show that StreamAndStarts reports held frames ("down") as well
		// as the press and release edges.
		return new CommandKey(name) { KeyCode = key, Mode = EButtonMode.StreamAndStarts };
	}

	/// <summary>
	/// The bindings are written to the input config, which the input manager loads when it starts,
	/// and the manager is ticked every frame as Main ticks it.
	/// </summary>
	static void StartInput(params InputCommand[] commands)
	{
		// The creator table must be pushed before the first Instance access, so the singleton can
		// build the manager.
		SingletonConstructor.PushCreatorTable(typeof(InputManager), InputManager.CreateInstance);
		Dictionary<string, InputCommand> table = new Dictionary<string, InputCommand>();
		foreach (InputCommand command in commands) table.Add(command.Name, command);
		Singleton<InputManager>.Instance.Commands = table;
		Singleton<InputManager>.Instance.Save(Application.platform);
		// Killing the instance makes the next Instance access create a fresh manager, which reads
		// the config just saved for this platform.
		Singleton<InputManager>.KillInstance();
		Drive(Singleton<InputManager>.Instance);
	}

	/// <summary>
	/// A human player set up as the game factories set one up.
	/// </summary>
	static HumanPlayer<IAvatar, ITeam<IAvatar>> Join(EController controller, out Recorder recorder)
	{
		// Every joined player uses the Player1 id; only the controller kind differs.
		HumanPlayer<IAvatar, ITeam<IAvatar>> player = new HumanPlayer<IAvatar, ITeam<IAvatar>>(EPlayerId.Player1, null, controller);
		player.LoadProfile();
		player.RegisterControls();
		recorder = new Recorder();
		// The recorder goes in the Defensive slot and is activated, so the routed inputs land in
		// its log.
		player.AddController((int)EPlayerController.Defensive, recorder);
		player.ActivateController((int)EPlayerController.Defensive);
		return player;
	}

	static void Frame(KeyCode key, bool held)
	{
		Input.SetKey(key, held);
		PlayerLoop.RunFrame();
	}

	[Fact]
	public void KeysMouseButtonsAndPadButtonsReachThePlayerTheyAreBoundTo()
	{
		StartMainSave();
		// Return and Keypad0 are both A, for the first and second keyboard. Space is start, mouse
		// button 1 is X, and the pad command's Pad is cast from 370.
		StartInput(Key("ButtonAK1", KeyCode.Return), Key("ButtonAK2", KeyCode.Keypad0), Key("ButtonStartSelectK1", KeyCode.Space),
			new CommandMouseButton("ButtonXK1") { ButtonId = (EMouseButton)1, Mode = EButtonMode.StreamAndStarts },
			new CommandJoyPadButton("ButtonA2") { Pad = (EPadIndex)370, ButtonName = (EJoyPadButton)0, Mode = EButtonMode.StreamAndStarts });
		Recorder first, second, pad;
		Join(EController.Keyboard1, out first);
		Join(EController.Keyboard2, out second);
		Join(EController.GamePad2, out pad);

		// Press, hold, release over three frames yields "A down!", "A down", "A up!". The second
		// keyboard logs nothing because Return is bound to K1 only.
		Frame(KeyCode.Return, true);
		Frame(KeyCode.Return, true);
		Frame(KeyCode.Return, false);
		Assert.Equal(new[] { "A down!", "A down", "A up!" }, first.Log);
		Assert.Empty(second.Log);

		// The mouse button is held for one frame and released on the next, giving X down! then X
		// up! to the first player. In the same frames Keypad0 gives the second player its A press
		// and release.
		Input.SetMouseButton(1, true);
		Frame(KeyCode.Keypad0, true);
		Input.SetMouseButton(1, false);
		Frame(KeyCode.Keypad0, false);
		// The key code cast from the same 370 as the pad command's Pad stays held through the
		// Space frame, so the pad player logs a press and then a hold.
		Frame((KeyCode)370, true);
		Frame(KeyCode.Space, true);
		Assert.Equal(new[] { "A down!", "A down", "A up!", "X down!", "X up!", "Start down!" }, first.Log);
		// The second keyboard shares the first one's start key.
		Assert.Equal(new[] { "A down!", "A up!", "Start down!" }, second.Log);
		Assert.Equal(new[] { "A down!", "A down" }, pad.Log);
	}

	[Fact]
	public void TwoKeysOnOneButtonActAsOne()
	{
		StartMainSave();
		// B and Space are bound under different command names, yet both arrive as button B for
		// Keyboard1Only.
		StartInput(Key("ButtonBK3", KeyCode.B), Key("ButtonSpaceStdKB", KeyCode.Space));
		Recorder player;
		Join(EController.Keyboard1Only, out player);

		// Trace: B alone gives "B down!", B with Space gives "B down", and Space alone gives "B
		// down". No key gives "B up!", and a further idle frame adds nothing. The button is
		// released only once both keys are up.
		Frame(KeyCode.B, true);
		Frame(KeyCode.Space, true);
		Frame(KeyCode.B, false);
		Frame(KeyCode.Space, false);
		Frame(KeyCode.Space, false);
		Assert.Equal(new[] { "B down!", "B down", "B down", "B up!" }, player.Log);
	}

	/// <summary>
	/// A connected pad with every button released except A and the D-pad's left, as the flags ask.
	/// </summary>
	static GamePadState Pad(bool a, bool left)
	{
		ButtonState up = ButtonState.Released;
		GamePadState state = new GamePadState();
		state.IsConnected = true;
		state.Buttons = new GamePadButtons { Start = up, Back = up, LeftStick = up, RightStick = up, LeftShoulder = up, RightShoulder = up, A = a ? ButtonState.Pressed : up, B = up, X = up, Y = up };
		state.DPad = new GamePadDPad { Up = up, Down = up, Left = left ? ButtonState.Pressed : up, Right = up };
		return state;
	}

	[Fact]
	public void AnXboxPadIsReadDirectlyWhenTheProfileAsksForIt()
	{
		StartMainSave();
		Singleton<SaveManager>.Instance.SetValue("UseXboxController", true);
		StartInput(new CommandJoyPadButton("ButtonA2") { Pad = (EPadIndex)370, ButtonName = (EJoyPadButton)0, Mode = EButtonMode.StreamAndStarts });
		// Pad two starts idle before the player joins.
		GamePad.SetState(PlayerIndex.Two, Pad(false, false));
		Recorder recorder;
		HumanPlayer<IAvatar, ITeam<IAvatar>> player = Join(EController.GamePad2, out recorder);

		// The log gets nothing from this key frame, even though that key code matches the pad
		// binding's number.
		Frame((KeyCode)370, true);
		player.Update();
		// Trace: A with left gives "move -1 0" and "A down!", and the next update gives "move -1
		// 0" and "A down". Pad two going idle gives "A up!". Pad one's left press never reaches
		// the log.
		GamePad.SetState(PlayerIndex.Two, Pad(true, true));
		player.Update();
		player.Update();
		GamePad.SetState(PlayerIndex.One, Pad(false, true));
		GamePad.SetState(PlayerIndex.Two, Pad(false, false));
		player.Update();
		Assert.Equal(new[] { "move -1 0", "A down!", "move -1 0", "A down", "A up!" }, recorder.Log);
	}

	[Fact]
	public void TheFirstListenerThatTakesACommandKeepsItFromTheOthers()
	{
		StartInput(new CommandKey("ButtonAK1") { KeyCode = KeyCode.Return, Mode = EButtonMode.DownStart });
		List<string> log = new List<string>();
		// Unsorted, menu (2) is called first and returns false, so popup also gets the command.
		// Once sorted, popup (1) comes first and its true return leaves menu out of the log.
		InputListener menu = new InputListener(2f);
		menu.AddEntry("ButtonAK1", () => { log.Add("menu"); return false; });
		InputListener popup = new InputListener(1f);
		popup.AddEntry("ButtonAK1", () => { log.Add("popup"); return true; });

		Frame(KeyCode.Return, true);
		Frame(KeyCode.Return, false);
		Singleton<InputManager>.Instance.InputSorted = true;
		Frame(KeyCode.Return, true);
		Assert.Equal(new[] { "menu", "popup", "popup" }, log);
	}

	public override void Dispose()
	{
		// Reset both pads so their states do not carry into the next test.
		GamePad.SetState(PlayerIndex.One, new GamePadState());
		GamePad.SetState(PlayerIndex.Two, new GamePadState());
		base.Dispose();
	}
}
