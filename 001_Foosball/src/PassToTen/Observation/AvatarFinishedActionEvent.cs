/*
 * Event describing a finished avatar action: the caller, the action, a target time, an avatar
 * parameter, a target position and a special-skill action. The private constructor blocks direct
 * construction from outside the class.
 */
using UnityEngine;

using static MelvoNia.Constants.Game;
using Sports.Observation;
using PassToTen.Avatar;

namespace PassToTen.Observation
{
	public class AvatarFinishedActionEvent : AObservationEventType<AvatarFinishedActionEvent>
	{
		#region Enums
		public enum EValue {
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
			SpecialSkill
		}
		#endregion Enums
		
		public IAvatar					m_AvatarCaller;
		public EValue					m_Action;
		public float					m_TargetTime;
		public IAvatar					m_AvatarParam;
		public Vector3					m_TargetParam = Vector3.zero;
		public EAction					m_SSParam = EAction.Count;
		
		//Prevents instance here
		private AvatarFinishedActionEvent()
		{
			
		}
		//end AvatarFinishedActionEvent()
		
	}
}
