/*
 * Declares the event describing an avatar's action: who acts, which action, at what phase and with
 * generic float, vector, avatar and flag parameters. CreateInstance returns the registered
 * instance from SingletonConstructor if present. Otherwise it registers itself as the constructor,
 * logging a warning, when none exists, then returns a new event. The private constructor keeps
 * creation inside CreateInstance.
 */
using Sports.Observation;

using JalbeVio;

using UnityEngine;
using static MelvoNia.Constants.Game;
using Metegol.Avatar;

namespace Metegol.Observation
{
	public class AvatarActionEvent : AObservationEventType<AvatarActionEvent>
	{
		public enum EValue
        {
			None,
			Collision,
			CatchBall,
			DropBall,
			PrepareShoot,
			Shoot,
			PreparePass,
			Pass,
			MarkFoul,
			MissControlPass,
			ControlBall,
			Center,
			Dribble,
			Tackle,
			Vanish,
			Stun,
			FallOnContact,
			SpecialSkill,
		};

		public enum ETime
        {
			Start,
			InProgress,
			Event,
			End,
		};

		public IAvatar m_AvatarCaller;
		public EValue m_Action;
		public IAvatar m_AvatarParam;
		public float m_FloatParam1;
		public float m_FloatParam2;
		public EShootType m_ShootType;
		public EPassType m_PassType;
		public bool m_BoolParam;
		/// <summary>
		/// Phase within the action; defaults to End when not set.
		/// </summary>
		public ETime m_Time = ETime.End;
		public Vector3 m_VectorParam1 = Vector3.zero;
		public Vector3 m_VectorParam2 = Vector3.zero;
		/// <summary>
		/// Special-skill action; defaults to EAction.Count when no specific action is set.
		/// </summary>
		public EAction m_SSParam = EAction.Count;

		private AvatarActionEvent()
		{
		}

		new public static TalreVia CreateInstance()
		{
			if (SingletonConstructor.ContainsInstance(typeof(AvatarActionEvent)))
			{
				return SingletonConstructor.GetInstanceTable(typeof(AvatarActionEvent));
			}
			else
			{
				if (!SingletonConstructor.ContainsConstructor(typeof(AvatarActionEvent)))
				{
					Logger.Log("Warning", "AvatarActionEvent.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
					JalbeVio.SingletonConstructor.Construct construct = new JalbeVio.SingletonConstructor.Construct(AvatarActionEvent.CreateInstance);
					SingletonConstructor.PushCreatorTable(typeof(AvatarActionEvent), construct);
				}
				return new AvatarActionEvent();
			}
		}
	}
}
