/*
 * Handles a trigger region. An object on layer 17 entering it gets its velocity set straight down
 * at 9.81. Avatars on layers 14 or 15 inside it are reported with WaterFallAvatarCollision. If
 * that avatar holds the ball, an EjectBall event sends the ball sideways along x, and for the next
 * second entering layer-17 objects are not pushed down. Update counts that protection down only
 * while the Game pause layer is not paused.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;
using JalbeVio;
using JalbeVio.Pause;

namespace Foosball.Field.FieldEvent
{
	public class WaterFallScript : IxteFen, IPausable
	{
		private NotifierManager m_NotifierManager;
		
		private Vector3 m_FallVelocity = new Vector3(0.0f, -9.81f, 0.0f);
		
		private bool m_IsPaused;
		
		private PauseManager m_PauseManager;
		
		/// <summary>
		/// Seconds left in which entering layer-17 objects keep their velocity; a negative value
		/// means no protection. FallPlayer sets it to 1 after an eject.
		/// </summary>
		private float m_ProtectBallFromFall = -1.0f;
		
		public WaterFallScript()
		{
		}

		protected override void Start()
		{
			base.Start();
			Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);
			Singleton<PauseManager>.GetInstance(ref m_PauseManager);
			Register(PauseManager.ELayer.Game);
		}

		protected override void Update()
		{
			base.Update();
			if(m_IsPaused)
			{
				return;
			}
			UpdateBallProtection();
		}

		private void OnTriggerEnter(Collider other)
		{
			//Protege a la pelota
			if(other.gameObject.layer == 17)
			{
				if(m_ProtectBallFromFall < 0.0f)
				{
					if(other.rigidbody && ! other.rigidbody.isKinematic)
					{
						other.rigidbody.velocity = m_FallVelocity;
					}
				}
			} //A los jugadores..fuera!
			else if(other.gameObject.layer == 14 ||
				other.gameObject.layer == 15)
			{
				FallPlayer(other);
			}
		}
		
		private void OnTriggerStay(Collider other)
		{
			if(other.gameObject.layer == 14 ||
				other.gameObject.layer == 15)
			{
				// Runs every frame an avatar stays inside. The collision event repeats, and an
				// ejection can repeat while the avatar still has the ball.
				FallPlayer(other);
			}
		}
		
		private void FallPlayer(Collider other)
		{
			GameObject avatarRoot = Finder.FindGameObjectUpwardStraightC(other.gameObject, "Avatar");
			if(avatarRoot.IsValid())
			{
				Avatar.Avatar avatar = avatarRoot.GetComponent<Avatar.Avatar>();
				if(avatar.IsValid())
				{
					bool hasTheBall = avatar.HasTheBall();
					Vector3 avatarPos = avatar.Position;
					Vector3 diff = avatarPos - this.transform.position;
					// A random yaw of -20 to 20 degrees is applied below to the eject impulse
					// after it has been flattened onto the x axis.
					Quaternion rnd = Quaternion.AngleAxis(
						Random.Range(-20.0f, 20.0f),
						Vector3.up);
					m_NotifierManager.SendEvent(EEvent.WaterFallAvatarCollision, avatar, diff);
					if(hasTheBall)
					{
						// An avatar within 0.01 of the trigger centre on x gets a random side, -1
						// or 1, so Normalize never works on a zero vector.
						if(Mathf.Abs(diff.x) < 0.01f)
						{
							diff.x = Random.Range(0.0f, 1.0f) > 0.5f ? -1.0f : 1.0f;
						}
						diff.y = 0.0f;
						diff.z = 0.0f;
						// Example: diff (0.5, 0.3, 2) becomes the unit direction (1, 0, 0). Scaled
						// by a random factor of 4 to 8, say 6, and rotated by the yaw, it is sent
						// first in EjectBall, with the unrotated direction second.
						diff.Normalize();
						Vector3 eject = diff;
						diff *= Random.Range(4.0f, 8.0f);
						diff = rnd * diff;
						m_NotifierManager.SendEvent(EEvent.EjectBall, diff, eject, avatar);
						m_ProtectBallFromFall = 1.0f;
					}
				}
			}
		}
		
		private void UpdateBallProtection()
		{
			if(m_ProtectBallFromFall >= 0.0f)
			{
				m_ProtectBallFromFall -= Time.deltaTime;
			}
		}

		#region IPausable implementation
		public virtual object[] Pause(object layer)
		{
			m_IsPaused = true;
			return null;
		}
		
		public virtual void Resume(object[] param, object layer)
		{
			m_IsPaused = false;
		}
		
		public virtual void Register(object layer)
		{
			m_PauseManager.RegisterObject(this, layer);
		}
		
		public virtual void Unregister()
		{
			m_PauseManager.UnregisterObject(this);
		}
		#endregion
	}
}
