using UnityEngine;
using static MelvoNia.Constants.Game;

namespace Sports.Field
{
	/*
	 * The field a game is played on (see AField) : its size and bounds on the ground, the
	 * bounds of the camera above it, and the team it belongs to.
	 */
	public interface IField
	{
		float Length { get; }
		Vector2 FieldSize { get; set; }
		Vector2 BottomLeftBound { get; }
		Vector2 TopRightBound { get; }

		Vector3 CameraBoundMin { get; set; }
		Vector3 CameraBoundMax { get; set; }

		ETeam FieldEnum { get; set; }

		GameObject GameObject { get; }
		Transform Transform { get; }
	}
}
