namespace PanYQueso
{
	/// <summary>
	/// Sorting orders of the PanYQueso scene parts, from the back (the field) to the front.
	/// </summary>
	public enum ESortingOrders
	{
		FIELD = 0,
	}
}
