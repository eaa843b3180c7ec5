using Sports.Avatar;

namespace Sports.HumanPlayer
{
	/*
	 * One way a human player drives its avatar (pad, keyboard, menu...) : the player ticks it,
	 * shuts it down, and hands it the avatar to control (default when none).
	 */
	public interface IController<AvatarInterface> where AvatarInterface : IAvatar
	{
		void Update();
		void Shutdown();

		void SetControllable(AvatarInterface avatar);
	}
}
