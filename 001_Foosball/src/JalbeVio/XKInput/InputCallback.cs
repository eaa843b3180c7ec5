namespace JalbeVio.XKInput
{
	#region Input Callbacks
	/// <summary>
	/// Called by an InputEntry when its command fires. Returning true consumes the input: the
	/// command is offered to no later listener this frame.
	/// </summary>
	public delegate bool InputCallback();

	/// <summary>
	/// Same as InputCallback, with the value the command computed (a bool, a bool[] or a float[]
	/// depending on the command and its mode; null when the mode sends none).
	/// </summary>
	public delegate bool InputCallbackParam( object param );
	#endregion
}
