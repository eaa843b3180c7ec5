/*
 * Event raised for one step of an avatar action: who acted, which action, the phase it is in, and
 * generic avatar, vector, float, bool, shot, pass and skill parameters whose meaning depends on
 * the action. Creation goes through CreateInstance, which reuses a registered instance when one
 * exists.
 */
using PassToTen.Avatar;
using static MelvoNia.Constants.Game;
using Sports.Observation;
using UnityEngine;

namespace PassToTen.Observation
{
	public class AvatarActionEvent : AObservationEventType<AvatarActionEvent>
	{
		#region Enums
		public enum ETime {
			Start,
			InProgress,
			Event,
			End
		}
		
		public enum EValue {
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
			SpecialSkill
		}
		#endregion Enums
		
		public IAvatar					m_AvatarCaller;
		public EValue					m_Action;
		/// <summary>
		/// Defaults to End, the only phase BallHolderRule reacts to, so an event whose phase is
		/// never set still updates the ball holder.
		/// </summary>
		public ETime					m_Time = ETime.End;
		/// <summary>
		/// For CatchBall and DropBall, BallHolderRule reads the avatar from this field and not from
		/// m_AvatarCaller.
		/// </summary>
		public IAvatar					m_AvatarParam;
		public Vector3					m_VectorParam1 = Vector3.zero;
		public Vector3					m_VectorParam2 = Vector3.zero;
		public float					m_FloatParam1;
		public float					m_FloatParam2;
		public bool						m_BoolParam;
		public EShootType				m_ShootType;
		public EPassType				m_PassType;
		public EAction					m_SSParam = EAction.Count;
		
		//Prevents instance here
		private AvatarActionEvent()
		{
			
		}
		//end AvatarActionEvent()
		
		public static JalbeVio.TalreVia CreateInstance()
		{
			// Same creation pattern as the other events: reuse a registered instance, or register
			// this method with a warning and build a new one.
			if(JalbeVio.SingletonConstructor.ContainsInstance( typeof(AvatarActionEvent) ) )
			{
				return JalbeVio.SingletonConstructor.GetInstanceTable( typeof(AvatarActionEvent) );
			}
			
			if(JalbeVio.SingletonConstructor.ContainsConstructor(typeof(AvatarActionEvent)) == false)
			{
				JalbeVio.Logger.Log("Warning","AvatarActionEvent.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				JalbeVio.SingletonConstructor.PushCreatorTable( typeof(AvatarActionEvent), new JalbeVio.SingletonConstructor.Construct(AvatarActionEvent.CreateInstance));
			}
			
			return new AvatarActionEvent();
		}
		//end CreateInstance()
	}
}
