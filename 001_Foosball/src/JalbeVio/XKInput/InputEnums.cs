namespace JalbeVio.XKInput
{
	#region Command Modes
	/// <summary>
	/// When a button command fires, and what it sends with it.
	/// Serialized as its int value.
	/// </summary>
	public enum EButtonMode
	{
		Stream			= 0,		// Every frame the button is down
		Hold			= Stream,
		HoldOnly		= Stream,
		DownStart		= 1,		// The frame the button is pressed
		Up				= 2,		// Every frame the button is not down
		UpStart			= 3,		// The frame the button is released
		Start			= 4,		// Press (true) and release (false) frames
		HoldAndRelease	= 5,		// Every frame down (true), then the release frame (false)
		StreamAndStarts	= 6,		// Every frame : { down, pressed or released this frame }
	}

	/// <summary>
	/// When an axis command fires, and what it sends (always a float[], one value per axis).
	/// Serialized as its int value.
	/// </summary>
	public enum EAxisMode
	{
		Stream				= 0,	// Every frame, the values
		StreamDelta			= 1,	// Every frame, the change since the last frame
		Difference			= 2,	// When the values change, the values
		DifferenceDelta		= 3,	// When the values change, the change
		DifferenceFromValue	= 4,	// When a value leaves its ignored zone, the values
	}
	#endregion

	#region Devices
	/// <summary>
	/// A game pad, as the KeyCode of its first button : a pad button's KeyCode is the pad plus
	/// the button. The name also prefixes the pad's axes in the input settings ("Pad0_DPad_X").
	/// </summary>
	public enum EPadIndex
	{
		Pad0		= 350,		// KeyCode.Joystick1Button0
		Pad1		= 370,		// KeyCode.Joystick2Button0
		Pad2		= 390,		// KeyCode.Joystick3Button0
		Pad3		= 410,		// KeyCode.Joystick4Button0
	}

	/// <summary>
	/// Button number of an Xbox pad, added to an EPadIndex. Commands get their values from the
	/// input config.
	/// </summary>
	public enum EXboxButton
	{
	}

	/// <summary>
	/// Button number of a PlayStation pad, added to an EPadIndex.
	/// </summary>
	public enum EPlayStationButton
	{
		Cross		= 1,
	}

	/// <summary>
	/// Button number of any game pad, added to an EPadIndex. Commands get their values from the
	/// input config.
	/// </summary>
	public enum EJoyPadButton
	{
	}

	/// <summary>
	/// Mouse button, as Input.GetMouseButton numbers them. Commands get their values from the
	/// input config.
	/// </summary>
	public enum EMouseButton
	{
	}
	#endregion

	#region Axes
	/// <summary>
	/// Names of the mouse axes in the input settings.
	/// </summary>
	public enum EMouseAxis
	{
		Mouse_X,
	}

	/// <summary>
	/// Names of the keyboard axes in the input settings.
	/// </summary>
	public enum EKeyAxis
	{
		ArrowsHorizontal,
		ArrowsVertical,
		ZQSDHorizontal,
		ZQSDVertical,
	}

	/// <summary>
	/// Names of the game pad axes in the input settings, after the pad's name.
	/// </summary>
	public enum EJoyPadAxis
	{
		DPad_X,
		LeftStick_X,
		LeftStick_Y,
		LeftTrigger,
		RightTrigger,
	}
	#endregion
}
