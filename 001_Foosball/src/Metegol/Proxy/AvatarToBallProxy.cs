/*
 * Forwards an avatar's ball actions to the ball it controls. m_Object1 is the acting avatar and
 * m_Object2 is the ball. Catching, dropping, dribbling and moving drive the ball directly. Shots,
 * passes and falls also raise ball events through a notifier that is looked up once and then
 * cached. A shot first asks the opposing team's first avatar whether it blocks, and a block
 * redirects the ball and rewrites the caller's shot values.
 */
using UnityEngine;
using MelvoNia.Constants;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;

using JalbeVio;

using Sports.Actor;
using Sports.Observation;
using Sports.Avatar;
using Sports.Ball;

using Metegol.Avatar;
using Metegol.Ball;

using IAvatar = Metegol.Avatar.IAvatar;
using IBall = Metegol.Ball.IBall;

namespace Metegol.Proxy
{
	public class AvatarToBallProxy : AvatarProxy< IBall >
	{
		private JalbeVio.NotifierManager m_NotifierManager;
		
		public AvatarToBallProxy(): base()
		{
		}
	
		/// <summary>
		/// Fetches the singleton on first use and keeps it in m_NotifierManager, so later calls
		/// reuse the same instance.
		/// </summary>
		private NotifierManager NotifierManager()
		{
			if( m_NotifierManager == null )
			{
				m_NotifierManager = Singleton< NotifierManager >.Instance;
			}
			
			return( m_NotifierManager );
		}
		
		public override void Idle()
		{
			m_Object2.Idle();
		}
		
		public override void Move( Vector3 direction, EMoveType moveType )
		{
			// The ball follows the avatar's forward vector; the direction and moveType arguments
			// are ignored.
			m_Object2.Move( m_Object1.Forward );
		}
		
		public override void CatchBall( ref Transform inTransform, ref float animationTime, ref bool canRotate )
		{
			m_Object2.TookMove( inTransform, animationTime );
			m_Object2.CanRotate = canRotate;
			m_Object2.ActivateTrail( TrailFader.ETrail.Normal );
		}
		
		public override void DropBall( IBall ball )
		{
			// Re-enables rotation, undoing the flag that CatchBall copied from the avatar.
			m_Object2.FreeMove();
			m_Object2.CanRotate = true;
		}
		
		public override void FallOnContact( Vector3 direction )
		{
			NotifierManager().SendEvent( EBallEvent.DropFromFall, m_Object1 );
		}
		
		public override void Shoot()
		{
			m_Object2.Shoot();
		}
		
		public override void Shooted( ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType )
		{
			//Throw drop from shoot event
			NotifierManager().ForceSendEvent( EBallEvent.DropFromShoot, m_Object1 );
			
			m_Object2.ActivateTrail( TrailFader.ETrail.Shoot );

            // Compute the speed
            time = -1.0f;
			// The speed is computed before the keeper is asked, and it also seeds keeperPosition
			// as the keeper's starting value.
			Vector3 speed = m_Object2.PrecomputeShootSpeed( shootDirection, ref time, gaugePercent, shootType );
			
			IAvatar shoother = (IAvatar)m_Object1;
			IAvatar goalKeeper = shoother.Team.OpponentTeam.Avatars[0]; // I know it's the goal keeper
			
			float keeperTime = 0.0f;
			Vector3 keeperPosition = speed;
			// If the keeper reports a block, the ball is aimed at keeperPosition with keeperTime
			// and locked there. The ref values then return the keeper position itself, not a
			// direction, and the shot type becomes NormalTricky.
			if( goalKeeper.AskedForShoot( shoother, shootType, ref keeperTime, ref keeperPosition ) )
			{
				shootDirection = keeperPosition - m_Object2.Position;
				time = keeperTime;
				m_Object2.GiveShootSpeed( shootDirection, ref time, gaugePercent, shootType );
				m_Object2.BlockToPosition( keeperPosition );
				shootDirection = keeperPosition;
				shootType = EShootType.NormalTricky;
			}
			else
			{
				// Time is reset to -1 because PrecomputeShootSpeed received it by ref and may have
				// changed it.
				time = -1.0f;
				m_Object2.GiveShootSpeed( shootDirection, ref time, gaugePercent, shootType );
			}
		}
		
		public override void Pass()
		{
			m_Object2.Pass();
		}
		
		public override void Passed( ref IAvatar passDestination, ref Vector3 ballDestination, ref Vector3 receiverPosition, ref float time, ref float gaugePercent, ref EPassType passType )
		{
			//Throw drop from pass event
			NotifierManager().SendEvent( EBallEvent.DropFromPass, m_Object1 );
			
			m_Object2.GivePassSpeed( ballDestination - m_Object2.Position, ballDestination, ref time, gaugePercent, passType );
			
			m_Object2.ActivateTrail( TrailFader.ETrail.Pass );
		}
		
		public override void Dribble( Vector3 direction )
		{
			m_Object2.ActivateTrail( TrailFader.ETrail.Dribble );
			m_Object2.Dribble();
		}
		
		public override void SpecialSkillShootDone( ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType )
		{
			// Shooted sets the Shoot trail first, and the next line replaces it with the special
			// skill trail.
			Shooted( ref shootDirection, ref gaugePercent, ref time, ref shootType );
			m_Object2.ActivateTrail( TrailFader.ETrail.SpecialSkillShoot );
		}
		
		public override void SpecialSkillPassDone( ref IAvatar passDestination, ref Vector3 passDirection, ref float time, ref float gaugePercent, ref float minSpeed, ref bool center )
		{
			if( passDestination != null )
			{
				// The ball teleports to its own position offset by passDirection, and the receiver
				// gets the Unibrownies skill.
				NotifierManager().SendEvent( EBallEvent.TeleportTo, m_Object2.Position + passDirection, passDestination );
				passDestination.ActivateSkill( ETeam.Unibrownies, true );
			}
			else
			{
				NotifierManager().SendEvent( EBallEvent.TeleportTo, m_Object2.Position + passDirection, null );
			}
			m_Object2.ActivateTrail( TrailFader.ETrail.SpecialSkillPass );
		}
	}
}
