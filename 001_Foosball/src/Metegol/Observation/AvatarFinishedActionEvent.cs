/*
 * Declares the event describing an avatar finishing an action, with a target avatar, time and
 * position. It has a private constructor and no CreateInstance of its own. The observable declared
 * here is typed on AvatarActionEvent.
 */
using Sports.Observation;

using JalbeVio;

using UnityEngine;
using static MelvoNia.Constants.Game;
using Metegol.Avatar;

namespace Metegol.Observation
{
	public class AvatarFinishedActionEvent : AObservationEventType<AvatarFinishedActionEvent>
	{
		public enum EValue
        {
			None,
			CatchBall,
			DropBall,
			Shoot,
			ReceivePass,
			UnreceivePass,
			Pass,
			Center,
			Dribble,
			Tackle,
			ControlBall,
			SpecialSkill,
		};

		public IAvatar m_AvatarCaller;
		public EValue m_Action;
		public IAvatar m_AvatarParam;
		public float m_TargetTime;
		public Vector3 m_TargetParam = Vector3.zero;
		public EAction m_SSParam = EAction.Count;

		private AvatarFinishedActionEvent()
		{
		}
	}

	public class AvatarFinishedActionObservable : AObservableObject<AvatarActionEvent>
	{
	}
}
