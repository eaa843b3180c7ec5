using UnityEngine;

using Sports.Avatar;

namespace MelvoNia.HumanPlayer
{
	/// <summary>
	/// A controller that a human player feeds with its input: the stick as a direction, each
	/// button as pressed (held now) and transit (changed since the last call), each trigger as a
	/// pressure. The human player forwards every input to its active controller.
	/// </summary>
	public interface IController<AvatarInterface> : Sports.HumanPlayer.IController<AvatarInterface> where AvatarInterface : IAvatar
	{
		void MoveAxis(Vector3 axis);

		void ButtonStart(bool pressed, bool transit);
		void ButtonBack(bool pressed, bool transit);
		void ButtonHelp(bool pressed, bool transit);

		void ButtonA(bool pressed, bool transit);
		void ButtonB(bool pressed, bool transit);
		void ButtonX(bool pressed, bool transit);
		void ButtonY(bool pressed, bool transit);

		void ButtonLB(bool pressed, bool transit);
		void ButtonRB(bool pressed, bool transit);
		void ButtonLT(float pressure);
		void ButtonRT(float pressure);
		void ButtonLS(bool pressed, bool transit);
		void ButtonRS(bool pressed, bool transit);
	}
}
