namespace MelvoNia.Constants.Team
{
	/// <summary>
	/// The two sides of a match, by index in the data table's teams.
	/// </summary>
	public enum ETeam
	{
		Team1 = 0,
		Team2,
		Count,
	}
}
