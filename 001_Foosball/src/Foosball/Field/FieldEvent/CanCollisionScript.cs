/*
 * Drives a loose can on the pitch. The can times its own life and destroys itself once it has
 * lived over three seconds and is outside its x/z limits or below y = -1. Hits from avatar attack
 * colliders either report a collision to the notifier, when the can is moving fast, or kick the
 * can forward, when the avatar is running. Every collision plays an impact sound attached to the
 * can, and pausing only freezes the life timer.
 */
using UnityEngine;
using Foosball.Avatar;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;
using MelvoNia.Constants.Layer;
using JalbeVio.Sound;
using JalbeVio.Pause;
using JalbeVio;

namespace Foosball.Field.FieldEvent
{
	using Avatar = global::Foosball.Avatar.Avatar;

	public class CanCollisionScript : IxteFen, IPausable {
		
		// Collision Config
		private Vector2 m_DisappeareanceLimitsX		= Vector2.zero;
		/// <summary>
		/// Limits are (min, max) pairs and stay at zero until SetLimits runs, so an unconfigured
		/// can is destroyed after three seconds unless it sits exactly at x = 0 and z = 0.
		/// </summary>
		private Vector2 m_DisappeareanceLimitsZ		= Vector2.zero;

		/// <summary>
		/// Shared by every can; GetCanCount returns the current value and then increments it, so
		/// successive calls give 0, 1, 2 across all instances.
		/// </summary>
		private static int s_CanCount				= 0;

		// Collision lifecycle
		private float m_LifeTime					= 0.0f;

		private SoundManager m_SoundManager			= null;

		/// <summary>
		/// While true, Update neither ages the can nor checks its limits.
		/// </summary>
		private bool m_IsPaused				= false;
		private PauseManager        m_PauseManager;

		
		
		public void SetLimits(Vector2 xLimits, Vector2 zLimits)
		{
			m_DisappeareanceLimitsX = xLimits;
			m_DisappeareanceLimitsZ = zLimits;			
		}
		

		public int GetCanCount()
		{
			return s_CanCount++;
		}

		protected override void Start() {
			base.Start();

			Register(PauseManager.ELayer.Game);
			Singleton<SoundManager>.GetInstance(ref m_SoundManager);
		}

		// Update is called once per frame
		protected override void Update () {
			base.Update();

			if(m_IsPaused)
				return;

			m_LifeTime += Time.deltaTime;

			// During the first three unpaused seconds a can outside its limits is kept; after
			// that, any position beyond them or below y = -1 destroys it.
			if(m_LifeTime > 3.0f)
			{
				if((transform.position.x > m_DisappeareanceLimitsX.y) || (transform.position.x < m_DisappeareanceLimitsX.x)
				|| (transform.position.z > m_DisappeareanceLimitsZ.y) || (transform.position.z < m_DisappeareanceLimitsZ.x)
				|| transform.position.y < -1.0f)
				{
					Destroy(gameObject);
				}
			}
		}

		void OnCollisionEnter(Collision collision)
		{
			// Only colliders on the two attack layers count as avatar hits; the Avatar is found by
			// walking up from the collided object.
			if(collision.collider.gameObject.layer == (int)ELayer.FleshAttack
			|| collision.collider.gameObject.layer == (int)ELayer.LegoAttack)
			{
				GameObject avatarObj = Finder.FindGameObjectUpwardStraightC(collision.gameObject, "Avatar");
				
				if (avatarObj.IsValid())
				{
					Avatar avatar = avatarObj.GetComponent<Avatar>();
					
					if (avatar.IsValid())
					{
						// Above 2.5 units per second the can counts as striking the avatar, and
						// the notifier gets the avatar and the can-to-avatar offset; otherwise an
						// avatar running faster than 3 pushes the can.
						if(rigidbody && rigidbody.velocity.magnitude > 2.5f)
						{
							Singleton<NotifierManager>.Instance.SendEvent(EEvent.BallAvatarCollision, avatar, avatar.Position - transform.position);
						}
						else if (avatar.CurrentSpeed > 3.0f)
						{
							// A forward of (0, 0, 1) at speed 4 becomes (0, 0.65, 1) scaled by 5,
							// giving a velocity of (0, 3.25, 5).
							Vector3 impactVelocity = avatar.Forward;
							impactVelocity.y = 0.65f;
							impactVelocity *= avatar.CurrentSpeed * 1.25f;
							rigidbody.velocity = impactVelocity;
						}
					}
				}	
			}

			// The sound plays on any collision, not only avatar hits, and is parented to the can
			// so it follows it.
			AudioElement audioElement = m_SoundManager.Play("CanImpact", SoundConfig.EAudioGroup.AmbientFX, PauseManager.ELayer.Game, 0.0f, 0.0f, 1.0f, 64, false, false, true);
			if(audioElement)
			{
				audioElement.GameObject.transform.parent = transform;
				audioElement.GameObject.transform.localPosition = Vector3.zero;
			}
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			Unregister();
		}

		public object[] Pause(object layer)
		{
			m_IsPaused = true;
			// The can has no state to restore, so it hands back null.
			return null;
		}
		public void Register(object layer)
		{
			m_PauseManager = Singleton<PauseManager>.Instance;
			m_PauseManager.RegisterObject(this, layer);
		}
		public void Resume(object[] param, object layer)
		{
			m_IsPaused = false;
		}
		public void Unregister()
		{
			m_PauseManager.UnregisterObject(this);
		}
	}
}
