/*
 * Gives a ball object its collision behaviour. It sends BallAvatarCollision to avatars it hits
 * fast enough, plays impact sounds once enabled and snaps back to its start point when it touches
 * a goal. Init stores that start point, Enable turns on the impact sounds, and Launched starts a
 * 30-second countdown. When the countdown ends, Update stops the rigidbody and moves the object
 * back to its start over 3 seconds. Both timers freeze while the Game pause layer is paused.
 */
using UnityEngine;
using Foosball.Avatar;
using MelvoNia.Constants.Event;
using JalbeVio;
using JalbeVio.Pause;
using JalbeVio.Sound;

namespace Foosball.Field.FieldEvent
{
	public class VelocityDependentCollisionScript : IxteFen, IPausable
	{
		private SoundManager m_SoundManager;
		
		/// <summary>
		/// Defaults to Vector3.zero until Init sets it. Goal resets and the return path both use
		/// it.
		/// </summary>
		private Vector3 m_InitialPos = Vector3.zero;
		
		private float m_TimeTillComeBack = 30.0f;
		
		private float m_TimeToComeBack = 3.0f;
		
		private bool m_Enabled;
		
		private bool m_Launched;
		
		private float m_Timer;
		
		private bool m_ComingBack;
		
		private Vector3 m_LastPos = Vector3.zero;
		
		private bool m_IsPaused;
		
		private PauseManager m_PauseManager;
		
		public VelocityDependentCollisionScript()
		{
		}

		protected override void Start()
		{
			base.Start();
			// Start and Init each fetch the managers only if they are still missing. Whichever
			// runs first registers with the pause layer, and the other skips registering again.
			if(m_SoundManager == null)
			{
				Singleton<SoundManager>.GetInstance(ref m_SoundManager);
			}
			if(m_PauseManager == null)
			{
				Singleton<PauseManager>.GetInstance(ref m_PauseManager);
				Register(PauseManager.ELayer.Game);
			}
		}

		protected override void Update()
		{
			base.Update();
			if(m_IsPaused)
			{
				return;
			}
			if(m_Launched)
			{
				m_Timer += Time.deltaTime;
				if(m_Timer >= m_TimeTillComeBack)
				{
					m_Launched = false;
					m_Timer = 0.0f;
					// The current position becomes the start of the return path. Velocity is
					// zeroed so the body does not keep moving while being interpolated.
					m_LastPos = this.transform.position;
					if(this.rigidbody != null)
					{
						this.rigidbody.velocity = Vector3.zero;
					}
					m_ComingBack = true;
				}
			}
			if(m_ComingBack)
			{
				m_Timer += Time.deltaTime;
				// Example: 1.5 s into a 3 s return, t is 0.5 and the object sits halfway between
				// m_LastPos and m_InitialPos. Vector3.Lerp clamps t at 1 on the last frame.
				float t = m_Timer * (1.0f / m_TimeToComeBack);
				this.transform.position = Vector3.Lerp(m_LastPos, m_InitialPos, t);
				if(m_Timer >= m_TimeToComeBack)
				{
					m_ComingBack = false;
					m_Timer = 0.0f;
				}
			}
		}

		private void OnCollisionEnter(Collision collision)
		{
			//Reset si tocó una porteria
			if(collision.collider.gameObject.layer == 8 && collision.gameObject.name.Contains("Goal"))
			{
				// A goal contact needs layer 8 and a name containing Goal. The object is
				// teleported to its start point and stopped.
				this.transform.position = m_InitialPos;
				if(this.rigidbody != null)
				{
					this.rigidbody.velocity = Vector3.zero;
				}
			} //Reposiciona un player
			else if(collision.collider.gameObject.layer == 14 || 
				collision.collider.gameObject.layer == 15)
			{
				if(this.rigidbody)
				{
					// Avatar contacts below 1 unit per second send nothing.
					if(this.rigidbody.velocity.magnitude >= 1.0f)
					{
						GameObject avatarRoot = Finder.FindGameObjectUpwardStraightC(
							collision.gameObject, 
							"Avatar");
						if(avatarRoot.IsValid())
						{
							Avatar.Avatar avatar = avatarRoot.GetComponent<Avatar.Avatar>();
							if(avatar.IsValid())
							{
								// If the avatar faces within about 45 degrees of the ball's
								// direction (dot above 0.7) and is faster than the ball, no event
								// is sent. Example: a ball at 3 and an avatar at 4 moving the same
								// way returns early.
								if(Vector3.Dot(avatar.Forward, this.rigidbody.velocity.NormalizedSafe()) > 0.7f)
								{
									if(avatar.CurrentSpeed > this.rigidbody.velocity.magnitude)
									{
										return;
									}
								}
								Singleton<NotifierManager>.Instance.SendEvent(EEvent.BallAvatarCollision, avatar, avatar.Position - this.transform.position);
							}
						}
					}
				}
			} //Colisión con paredes
			else if(collision.collider.gameObject.layer == 20)
			{
				// Layer 20 contacts and all remaining contacts need Enable and a speed of at least
				// 0.3. The sound object is parented at this transform's origin so it moves with
				// the ball.
				if(m_Enabled && this.rigidbody)
				{
					if(this.rigidbody.velocity.magnitude >= 0.3f)
					{
						string collideSound = "BallImpact_1";
						if(Random.Range(0, 2) > 0)
						{
							collideSound = "BallImpact_2";
						}
						AudioElement impactSound = m_SoundManager.Play(
							collideSound,
							SoundConfig.EAudioGroup.AmbientFX,
							PauseManager.ELayer.Game);
						if(impactSound)
						{
							impactSound.GameObject.transform.parent = this.transform;
							impactSound.GameObject.transform.localPosition = Vector3.zero;
						}
					}
				}
			} //Colisión con el resto
			else if(m_Enabled && this.rigidbody)
			{
				if(this.rigidbody.velocity.magnitude >= 0.3f)
				{
					AudioElement impactSound = m_SoundManager.Play(
						"BallFieldImpact",
						SoundConfig.EAudioGroup.AmbientFX,
						PauseManager.ELayer.Game);
					if(impactSound)
					{
						impactSound.GameObject.transform.parent = this.transform;
						impactSound.GameObject.transform.localPosition = Vector3.zero;
					}
				}
			}
		}
		
		/// <summary>
		/// May run before Start. It stores the point used by goal resets and by the return path.
		/// </summary>
		public void Init(Vector3 initialPos)
		{
			if(m_SoundManager == null)
			{
				Singleton<SoundManager>.GetInstance(ref m_SoundManager);
			}
			if(m_PauseManager == null)
			{
				Singleton<PauseManager>.GetInstance(ref m_PauseManager);
				Register(PauseManager.ELayer.Game);
			}
			m_InitialPos = initialPos;
		}
		
		public void Enable()
		{
			m_Enabled = true;
		}
		
		public void Launched()
		{
			// Resets the shared timer and starts the 30-second countdown in Update.
			m_Timer = 0.0f;
			m_Launched = true;
		}
		
		public Vector3 InitialPos()
		{
			return m_InitialPos;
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
