/*
 * Drives a small ice shard that, on a collision, pushes avatars it hits, plays an impact sound and
 * becomes a flat crack on the ground with particles. After the hit it stays for 2 seconds. It then
 * fades the crack over 2.5 seconds by raising the material's _Cutoff, and destroys its object.
 * Update runs both phases on one shared timer and skips them while the Game pause layer is paused.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;
using JalbeVio;
using JalbeVio.Pause;
using JalbeVio.Sound;

namespace Foosball.Field.FieldEvent
{
	public class SmallIceShardCollisionScript : IxteFen, IPausable
	{
		private GameObject m_Particles;
		
		private GameObject m_IceCrack;
		
		private float m_StayDuration = 2.0f;
		
		private float m_ParticleDuration = 2.5f;
		
		private float m_Timer;
		
		private bool m_TimeToDie;
		
		private bool m_Stay;
		
		private bool m_IsPaused;
		
		private PauseManager m_PauseManager;
		
		protected override void Start()
		{
			base.Start();
			Register(PauseManager.ELayer.Game);
			this.name = "SmallIceShard";
			
			Transform particles = this.transform.FindChild("EasternIceCubes_MiniIceSpikeParticle");
			if(particles.IsValid())
			{
				particles.name = "SmallIceShard_Particles";
				m_Particles = particles.gameObject;
			}
			Transform crack = this.transform.FindChild("EasternIceCubes_MiniIceSpikeCrack");
			if(crack.IsValid())
			{
				crack.name = "IceCrack";
				m_IceCrack = crack.gameObject;
				if(m_IceCrack.renderer)
				{
					m_IceCrack.renderer.enabled = false;
					// The crack stays hidden until a collision. Its material is replaced by a new
					// instance from Object.Instantiate before Update changes _Cutoff.
					m_IceCrack.renderer.material = (Material)Object.Instantiate(m_IceCrack.renderer.material);
				}
			}
		}

		protected override void Update()
		{
			base.Update();
			if(m_IsPaused)
			{
				return;
			}
			if(m_Stay)
			{
				m_Timer += Time.deltaTime;
				if(m_Timer >= m_StayDuration)
				{
					m_Stay = false;
					// Resetting the timer lets the fade phase below start counting from zero in
					// this same frame.
					m_Timer = 0.0f;
					m_TimeToDie = true;
				}
			}
			if(m_TimeToDie)
			{
				m_Timer += Time.deltaTime;
				// t runs from 0 to 1 over m_ParticleDuration. At 1.25 s of a 2.5 s fade, t is 0.5
				// and _Cutoff is 0.25, on its way from 0.1 to 0.4.
				float t = m_Timer * (1.0f / m_ParticleDuration);
				if(m_IceCrack && m_IceCrack.renderer && m_IceCrack.renderer.material)
				{
					m_IceCrack.renderer.material.SetFloat("_Cutoff", Mathf.Lerp(0.1f, 0.4f, t));
				}
				if(m_Timer >= m_ParticleDuration)
				{					
					GameObject.DestroyImmediate(this.gameObject);
				}
			}
		}
		
		private void OnCollisionEnter(Collision collision)
		{
			// Only avatars on layers 14 or 15 receive BallAvatarCollision, with the vector from
			// the shard to the avatar. The sound and the switch to the crack happen for any
			// collision.
			if(collision.collider.gameObject.layer == 14 || 
				collision.collider.gameObject.layer == 15)
			{
				GameObject avatarRoot = Finder.FindGameObjectUpwardStraightC(
					collision.gameObject, 
					"Avatar");
				if(avatarRoot.IsValid())
				{
					Avatar.Avatar avatar = avatarRoot.GetComponent<Avatar.Avatar>();
					if(avatar.IsValid())
					{
						Singleton<NotifierManager>.Instance.SendEvent(
							EEvent.BallAvatarCollision, 
							avatar, 
							avatar.Position - this.transform.position);
					}
				}
			}
			AudioElement sound = Singleton<SoundManager>.Instance.Play(
					"MiniIceSpike_Impact",
					SoundConfig.EAudioGroup.AmbientFX,
					PauseManager.ELayer.Game);
			if(sound)
			{
				sound.GameObject.transform.position = this.transform.position;
			}
			
			// Lays the shard at y 0.02, rotated 270 degrees about x. It then hides the mesh,
			// disables the collider and makes the rigidbody kinematic, so this method is not
			// entered again.
			this.transform.position = new Vector3(this.transform.position.x, 0.02f, this.transform.position.z);
			this.transform.localRotation = Quaternion.Euler(new Vector3(270.0f, 0.0f, 0.0f));
			m_Stay = true;
			this.renderer.enabled = false;
			this.collider.enabled = false;
			this.rigidbody.isKinematic = true;
			m_IceCrack.renderer.enabled = true;
			m_Particles.particleSystem.Play();
		}

		#region IPausable implementation
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			Unregister();
		}
		
		public object[] Pause(object layer)
		{
			m_IsPaused = true;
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
		#endregion
	}
}
