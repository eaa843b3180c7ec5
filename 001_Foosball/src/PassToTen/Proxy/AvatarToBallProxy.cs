/*
 * Forwards an avatar's actions onto the ball held in m_Object2. Catching attaches the ball to a
 * transform, dropping frees it, passing gives it speed toward a destination, and each action
 * switches the ball's trail effect. Falls, passes and special-skill passes are also announced
 * through NotifierManager, and the drop events carry m_Object1.
 */
using System.Resources;
using PassToTen.Avatar;
using PassToTen.Ball;
using PassToTen.Team;
using static MelvoNia.Constants.Game;
using Sports;
using Sports.Ball;
using Sports.Actor;
using Sports.Observation;
using UnityEngine;
using JalbeVio;
using IBall = PassToTen.Ball.IBall;

namespace PassToTen.Proxy
{
	public class AvatarToBallProxy : AvatarProxy<IBall>, IAvatarPrivate
	{
		private NotifierManager m_NotifierManager = null;
		
		/// <summary>
		/// Fetches the NotifierManager singleton on first use and caches it for later events.
		/// </summary>
		private NotifierManager NotifierManager()
		{
			if(m_NotifierManager == null)
			{
				m_NotifierManager = JalbeVio.Singleton<NotifierManager>.Instance;
			}
			return m_NotifierManager;
		}
//end NotifierManager()

        public AvatarToBallProxy(): base()
        {
        }//end AvatarToBallProxy()

		#region Actions

		public override void Idle()
		{
			m_Object2.Idle();
		}
//end Idle()

		public override void Move( Vector3 direction, EMoveType moveType )
		{
			// Ignores both direction and moveType: the ball always moves along m_Object1's facing.
			m_Object2.Move( m_Object1.Forward );
		}
//end Move()

		public override void CatchBall( ref Transform inTransform, ref float animationTime, ref bool canRotate  )
		{
			// The ball follows inTransform over animationTime, takes the caller's rotation flag
			// and shows the normal trail.
			m_Object2.TookMove(inTransform, animationTime);
			m_Object2.CanRotate = canRotate;
			m_Object2.ActivateTrail(TrailFader.ETrail.Normal);

		}
//end CatchBall()

		public override void DropBall( IBall ball )
		{
			//Ball to Rigidbody Collision
			m_Object2.FreeMove();
			// Once released, the ball may rotate freely again.
			m_Object2.CanRotate = true;
		}
//end DropBall()

		public override void FallOnContact( Vector3 direction )
		{
			// Only an event is sent here; this method does not touch the ball itself.
			NotifierManager().SendEvent(EBallEvent.DropFromFall, new object[]{m_Object1});
		}
//end FallOnContact()

		public override void Pass()
		{
			m_Object2.Pass();
		}
//end Pass()

		public override void Passed( ref IAvatar passDestination, ref Vector3 ballDestination, ref Vector3 receiverPosition, ref float time, ref float gaugePercent, ref EPassType passType )
		{
			// The drop event goes out before the ball gets its speed; time is passed by ref, so
			// GivePassSpeed may change the flight time the caller sees.
			NotifierManager().SendEvent(EBallEvent.DropFromPass, new object[]{m_Object1});
			m_Object2.GivePassSpeed(ballDestination - m_Object2.Position, ballDestination, ref time, gaugePercent, passType);
			m_Object2.ActivateTrail(TrailFader.ETrail.Pass);
		}
//end Passed()

		public override void Dribble( Vector3 direction )
		{
			m_Object2.ActivateTrail(TrailFader.ETrail.Dribble);
			m_Object2.Dribble();
		}
//end Dribble()
		#endregion Actions
		
		#region Special Skills
		
		public override void SpecialSkillPassDone( ref IAvatar passDestination, ref Vector3 passDirection, ref float time, ref float gaugePercent, ref float minSpeed, ref bool center )
		{
			// The ball is teleported to its position offset by passDirection; with a receiver,
			// that receiver's skill is also activated, and without one the event carries null.
			if(passDestination != null)
			{
				NotifierManager().SendEvent(EBallEvent.TeleportTo, new object[]{m_Object2.Position + passDirection, passDestination});
				passDestination.ActivateSkill(ETeam.Unibrownies, true);
			}
			else
			{
				NotifierManager().SendEvent(EBallEvent.TeleportTo, new object[]{m_Object2.Position + passDirection, null});
			}
			m_Object2.ActivateTrail(TrailFader.ETrail.SpecialSkillPass);
		}
//end SpecialSkillPassDone()
		#endregion Special Skills
    
}
}
