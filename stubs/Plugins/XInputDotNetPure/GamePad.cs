// Stand-in for XInputDotNetPure: the four game pads are state that the host sets per player index
// (GamePad.SetState); until it does, no pad is connected and every button is released.
namespace XInputDotNetPure
{
	public enum PlayerIndex { One, Two, Three, Four }

	public enum ButtonState { Pressed, Released }

	public struct GamePadButtons
	{
		public ButtonState Start, Back, LeftStick, RightStick, LeftShoulder, RightShoulder, A, B, X, Y;
	}

	public struct GamePadDPad
	{
		public ButtonState Up, Down, Left, Right;
	}

	public struct GamePadThumbSticks
	{
		public struct StickValue
		{
			public float X, Y;
		}

		public StickValue Left, Right;
	}

	public struct GamePadTriggers
	{
		public float Left, Right;
	}

	public struct GamePadState
	{
		public bool IsConnected;
		public GamePadButtons Buttons;
		public GamePadDPad DPad;
		public GamePadThumbSticks ThumbSticks;
		public GamePadTriggers Triggers;
	}

	public static class GamePad
	{
		static readonly GamePadState[] s_States = { Unplugged(), Unplugged(), Unplugged(), Unplugged() };

		public static GamePadState GetState(PlayerIndex playerIndex) { return s_States[(int)playerIndex]; }

		public static void SetState(PlayerIndex playerIndex, GamePadState state) { s_States[(int)playerIndex] = state; }

		static GamePadState Unplugged()
		{
			GamePadState state = new GamePadState();
			ButtonState r = ButtonState.Released;
			// ButtonState's first member, Pressed, is its zero default, so each button is set to
			// Released by hand; the sticks and triggers stay at 0.
			state.Buttons = new GamePadButtons { Start = r, Back = r, LeftStick = r, RightStick = r, LeftShoulder = r, RightShoulder = r, A = r, B = r, X = r, Y = r };
			state.DPad = new GamePadDPad { Up = r, Down = r, Left = r, Right = r };
			return state;
		}
	}
}
