namespace Jokgu
{
	/// <summary>
	/// Unity layers of the court objects the Jokgu ball tells apart on contact, and the two layers
	/// the ball itself switches between: Default while held or about to be shot, Ball once in flight.
	/// The numbers are the project's layer slots (the Futvolley ball tests the same ones by number).
	/// </summary>
	public enum ELayer
	{
		Default = 0,
		Court = 8,
		Net = 10,
		Avatar = 14,
		Ball = 17,
		Bounds = 27,
	}
}
