namespace MelvoNia.Constants.Debug
{
	/// <summary>
	/// The avatar capacities whose debug markers DebugAvatar switches on or off.
	/// </summary>
	public enum EAvatarCapacity
	{
		Move = 0,
		PrepareShoot,
		PreparePass,
	}
}
