/*
 * Turns the actions of m_Object1 into calls on m_Object2 and messages sent through a lazily
 * fetched NotifierManager. Catching, dropping, moving, dribbling, shooting and passing each become
 * speed, trail or rotation changes on m_Object2. Drops from falls, shots and passes, and
 * special-skill teleports, are sent as EBallEvent messages and are not applied directly. Shooted
 * lets the first avatar of the opposing team take over a shot, and reports the result back through
 * its ref parameters.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using Foosball.Avatar;
using Foosball.Ball;
using Sports.Ball;
using IBall = Foosball.Ball.IBall;


namespace Foosball.Proxy
{
	public class AvatarToBallProxy : AvatarProxy<IBall>
	{
        private JalbeVio.NotifierManager m_NotifierManager;

		public AvatarToBallProxy ()
		{
		}
		
        /// <summary>
        /// Looks up the singleton on the first call and caches it in m_NotifierManager for later
        /// calls.
        /// </summary>
        private JalbeVio.NotifierManager NotifierManager()
        {
            if (m_NotifierManager == null)
            {
                m_NotifierManager = JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance;
            }

            return m_NotifierManager;
        }

		public override void Idle ()
		{
			m_Object2.Idle();
		}
		
		public override void Move (Vector3 direction, EMoveType moveType)
		{
			m_Object2.Move(m_Object1.Forward);
		}
		
		public override void CatchBall (ref Transform inTransform, ref float animationTime, ref bool canRotate)
		{
			// Hands the catching transform and animation time to m_Object2, and copies the
			// rotation permission given by the caller.
			m_Object2.TookMove(inTransform, animationTime);
			m_Object2.CanRotate = canRotate;
			m_Object2.ActivateTrail(TrailFader.ETrail.Normal);
		}
		
		public override void DropBall (IBall ball)
		{
			m_Object2.FreeMove();
			// Rotation is turned back on whatever value canRotate had at CatchBall.
			m_Object2.CanRotate = true;
		}
		
		public override void FallOnContact (Vector3 direction)
		{
            NotifierManager().SendEvent(EBallEvent.DropFromFall, new object[] { m_Object1 });
		}
		
		public override void Shoot ()
		{
			m_Object2.Shoot();
		}
		
		public override void Shooted (ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType)
		{
			// Without the ball there is no shot, so no event is sent and every ref argument stays
			// unchanged.
			if (!(m_Object1 as IAvatar).HasTheBall())
			{
				return;
			}

            NotifierManager().SendEvent(EBallEvent.DropFromShoot, new object[] { m_Object1 });

			// Get Trail
			time = -1f;
			m_Object2.ActivateTrail(TrailFader.ETrail.Shoot);

			// Precompute shoot destination
			Vector3 goalDestination = m_Object2.PrecomputeShootSpeed(shootDirection, ref time, gaugePercent, shootType);
			
			// Apply rules
			IAvatar shooter = m_Object1 as IAvatar;
			// Only the first avatar of the opposing team is asked. It receives the precomputed
			// destination and may overwrite ballDestination and passTime.
			IAvatar destination = shooter.Team.OpponentTeam.Avatars[0];
			float passTime = 0f;
			Vector3 ballDestination = goalDestination;
			if (destination.AskedForShoot(shooter, shootType, ref passTime, ref ballDestination))
			{
				// When the shot is taken over, it is re-aimed from m_Object2's current position to
				// the returned destination and timed with passTime.
				shootDirection = ballDestination - m_Object2.Position;
				time = passTime;
				
				m_Object2.GiveShootSpeed(shootDirection, ref time, gaugePercent, shootType);
				
				m_Object2.BlockToPosition(ballDestination);

				// Once the speed is set, the caller receives the absolute destination in
				// shootDirection instead of a direction, and the shot type becomes NormalTricky.
				shootDirection = ballDestination;
				shootType = EShootType.NormalTricky;
			}
			else
			{
				// Otherwise the original direction is kept and time goes back to -1, as it was
				// before the precompute.
				time = -1f;
				m_Object2.GiveShootSpeed(shootDirection, ref time, gaugePercent, shootType);
			}
		}
		
		public override void Pass ()
		{
			m_Object2.Pass();
		}
		
		public override void Passed (ref IAvatar passDestination, ref Vector3 ballDestination, ref Vector3 receiverPosition, ref float time, ref float gaugePercent, ref EPassType passType)
		{
            NotifierManager().SendEvent(EBallEvent.DropFromPass, new object[] { m_Object1 });
			// The pass direction runs from m_Object2's current position to ballDestination. Time
			// is passed by ref.
			m_Object2.GivePassSpeed(ballDestination - m_Object2.Position, ballDestination, ref time, gaugePercent, passType);
			m_Object2.ActivateTrail(TrailFader.ETrail.Pass);
		}	
		
		public override void Dribble (Vector3 direction)
		{
			m_Object2.ActivateTrail(TrailFader.ETrail.Dribble);
			m_Object2.Dribble();
		}

		public override void SpecialSkillShootDone (ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType)
		{
			Shooted(ref shootDirection, ref gaugePercent, ref time, ref shootType);
			// This runs after Shooted, which has already activated the Shoot trail. It also runs
			// when Shooted returned early.
			m_Object2.ActivateTrail(TrailFader.ETrail.SpecialSkillShoot);
		}

		public override void SpecialSkillPassDone (ref IAvatar passDestination, ref Vector3 passDirection, ref float time, ref float gaugePercent, ref float minSpeed, ref bool center)
		{
			if (passDestination != null)
			{
                // The teleport target is m_Object2's position offset by passDirection. The
                // receiver is sent with it and has its skill turned on.
                NotifierManager().SendEvent(EBallEvent.TeleportTo, new object[] { m_Object2.Position + passDirection, passDestination });
				passDestination.ActivateSkill(ETeam.Unibrownies, true);
			}
			else
			{
                // With no receiver, the same teleport is sent with a null destination.
                NotifierManager().SendEvent(EBallEvent.TeleportTo, new object[] { m_Object2.Position + passDirection, null });
			}

			m_Object2.ActivateTrail(TrailFader.ETrail.SpecialSkillPass);
		}
	}
}
