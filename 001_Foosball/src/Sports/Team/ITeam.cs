namespace Sports.Team
{
	/*
	 * A team of avatars (see ATeam) : its name, its avatars and the formation they hold.
	 */
	public interface ITeam<AvatarInterface> where AvatarInterface : Avatar.IAvatar
	{
		void RegisterAvatarToTeam(AvatarInterface avatar);

		string TeamName { get; set; }
		int AvatarsMaxCount { get; set; }
		AvatarInterface[] Avatars { get; }

		MelvoNia.Formation.FormationTable FormationTable { get; set; }

		/// <summary>
		/// True while a human player controls one of the avatars.
		/// </summary>
		bool IsControlled { get; set; }
	}
}
