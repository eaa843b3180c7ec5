using UnityEngine;
using Sports.Avatar;

namespace Sports.HumanPlayer
{
	/*
	 * A human player (see AHumanPlayer) : the view it plays in, the directions its controllers
	 * read the sticks in, and whether its input is taken.
	 */
	public interface IHumanPlayer<AvatarInterface> where AvatarInterface : IAvatar
	{
		void SetDirections(Vector3 forward, Vector3 left, Vector3 up);

		View.View MasterView { get; set; }
		Vector3 Forward { get; }
		Vector3 Left { get; }
		bool Enabled { get; set; }
	}
}
