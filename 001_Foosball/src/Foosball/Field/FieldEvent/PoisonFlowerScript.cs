/*
 * Plays a poison spray animation on demand and, during a window of that animation, runs four
 * particle systems and a sound and poisons avatars inside a narrow cone along the object's right
 * axis. Splurt starts the animation. LateUpdate watches its normalized time to open the window at
 * 0.279 and close it at 0.743. The trigger methods, called by PoisonAreaScript on a child, check
 * the cone only while the window is open. Pause and Resume, driven by the PauseManager on the Game
 * layer, freeze and restart the particles and the animation speed.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;
using JalbeVio;
using JalbeVio.Pause;
using JalbeVio.Sound;

namespace Foosball.Field.FieldEvent
{
	public class PoisonFlowerScript : IxteFen, IPausable
	{
		/// <summary>
		/// These are fractions of the "Take 001" clip's length, as normalizedTime running from 0 to
		/// 1, at which the spray window opens and closes.
		/// </summary>
		private const float c_StartFirstSplurt = 0.279f;
		
		private const float c_EndFirstSplurt = 0.743f;
		
		private PauseManager m_PauseManager;
		
		private ParticleSystem m_ParticleA;
		
		private ParticleSystem m_ParticleB;
		
		private ParticleSystem m_PlaneParticleA;
		
		private ParticleSystem m_PlaneParticleB;
		
		/// <summary>
		/// Half-angle in degrees of the cone around transform.right; a trigger contact inside it
		/// poisons an avatar.
		/// </summary>
		private float m_AngleLimit = 20.0f;
		
		/// <summary>
		/// True while the spray window is open. It gates poisoning in the trigger methods and the
		/// particle restart in Resume.
		/// </summary>
		private bool m_Splurting;
		
		private bool m_FirstSplurt;
		
		/// <summary>
		/// Set by Splurt and cleared when the window closes, so LateUpdate ignores the animation at
		/// other times.
		/// </summary>
		private bool m_Playing;
		
		private bool m_IsPaused;
		
		private SoundManager m_SoundManager;	
		
		public PoisonFlowerScript()
		{
		}

		protected override void Start()
		{
			base.Start();
			// Registers on the Game pause layer as soon as the component starts; OnDestroy
			// unregisters it.
			Register(PauseManager.ELayer.Game);
			GameObject buble;
			// Buble and PoisonFlower are looked up twice. The first pass, from this transform,
			// fills the plane particles. The second pass, under PoisonFlowerMain, fills the main
			// particles. Each PoisonFlower is searched from its Buble's parent.
			buble = Finder.FindGameObject(this.transform, "Buble");
			if(buble.IsValid("Buble"))
			{
				m_PlaneParticleA = buble.particleSystem;
			}
			GameObject poison = Finder.FindGameObject(buble.transform.parent, "PoisonFlower");
			if(poison.IsValid("PoisonFlower"))
			{
				m_PlaneParticleB = poison.particleSystem;
			}
			
			Transform poisonMain = Finder.FindTransform(this.transform, "PoisonFlowerMain");
			buble = Finder.FindGameObject(poisonMain, "Buble");
			if(buble.IsValid("Buble"))
			{		
				m_ParticleA = buble.particleSystem;
			}
			poison = Finder.FindGameObject(buble.transform.parent, "PoisonFlower");
			if(poison.IsValid("PoisonFlower"))
			{
				m_ParticleB = poison.particleSystem;
			}
	
			Singleton<SoundManager>.GetInstance(ref m_SoundManager);
		}

		protected override void LateUpdate()
		{
			base.Update();
			if(m_IsPaused || ! m_Playing)
			{
				return;
			}
			// At normalizedTime 0.3 this branch fires once (0.3 >= 0.279), starting all four
			// systems and a sound placed at the flower. Later frames fall through to the second
			// branch until the time reaches 0.743.
			if(! m_Splurting && animation["Take 001"].normalizedTime >= c_StartFirstSplurt)
			{
				m_ParticleA.Play();
				m_ParticleB.Play();
				m_PlaneParticleA.Play();
				m_PlaneParticleB.Play();
				m_Splurting = true;
				AudioElement splurtSound = m_SoundManager.Play(
					"PinkGangPoison",
					SoundConfig.EAudioGroup.AmbientFX,
					PauseManager.ELayer.Game);
				if(splurtSound != null)
				{
					splurtSound.GameObject.transform.position = this.transform.position;
				}
			}
			else if(m_Splurting && ! m_FirstSplurt && 
				animation["Take 001"].normalizedTime >= c_EndFirstSplurt)
			{
				// Closing the window also clears m_Playing, so nothing more happens until Splurt
				// is called again.
				m_ParticleA.Stop();
				m_ParticleB.Stop();
				m_PlaneParticleA.Stop();
				m_PlaneParticleB.Stop();
				m_Splurting = false;
				m_Playing = false;
			}
		}
		
		public void OnTriggerEnter(Collider other)
		{
			if(m_Splurting)
			{
				if(other.gameObject.layer == 14 || other.gameObject.layer == 15)
				{
					Vector3 dir = (other.transform.position - this.transform.position).NormalizedSafe();
					// Vector3.Angle gives 0 to 180 degrees. An avatar 10 degrees off
					// transform.right passes the 20-degree limit; one 30 degrees off does not.
					float angle = Mathf.Abs(Vector3.Angle(dir, this.transform.right));
					if(angle <= m_AngleLimit)
					{
						GameObject avatarRoot = Finder.FindGameObjectUpwardStraightC(
							other.gameObject, 
							"Avatar");
						if(avatarRoot.IsValid())
						{
							Avatar.Avatar avatar = avatarRoot.GetComponent<Avatar.Avatar>();
							if(avatar.IsValid())
							{
								Singleton<NotifierManager>.Instance.SendEvent(EEvent.AvatarPoisoned, avatar.Director);
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Repeats OnTriggerEnter's checks for every frame a collider stays inside. An avatar
		/// already in the cone when the window opens is therefore still poisoned, and the event can
		/// be sent on many consecutive frames.
		/// </summary>
		public void OnTriggerStay(Collider other)
		{
			if(m_Splurting)
			{
				if(other.gameObject.layer == 14 || other.gameObject.layer == 15)
				{
					Vector3 dir = (other.transform.position - this.transform.position).NormalizedSafe();
					float angle = Mathf.Abs(Vector3.Angle(dir, this.transform.right));
					if(angle <= m_AngleLimit)
					{
						GameObject avatarRoot = Finder.FindGameObjectUpwardStraightC(
							other.gameObject, 
							"Avatar");
						if(avatarRoot.IsValid())
						{
							Avatar.Avatar avatar = avatarRoot.GetComponent<Avatar.Avatar>();
							if(avatar.IsValid())
							{
								Singleton<NotifierManager>.Instance.SendEvent(EEvent.AvatarPoisoned, avatar.Director);
							}
						}
					}
				}
			}
		}

		#region IPausable implementation
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			Unregister();
		}

		/// <summary>
		/// Only systems that are playing are paused. The animation is frozen by setting its clip
		/// speed to zero, so Resume continues it from the same normalized time.
		/// </summary>
		public object[] Pause(object layer)
		{
			m_IsPaused = true;
			if(m_ParticleA.isPlaying)
			{
				m_ParticleA.Pause();
			}
			if(m_ParticleB.isPlaying)
			{
				m_ParticleB.Pause();
			}
			if(m_PlaneParticleA.isPlaying)
			{
				m_PlaneParticleA.Pause();
			}
			if(m_PlaneParticleB.isPlaying)
			{
				m_PlaneParticleB.Pause();
			}
			if(animation.isPlaying)
			{
				animation["Take 001"].speed = 0.0f;
			}
			return null;
		}
		
		public void Register(object layer)
		{
			m_PauseManager = Singleton<PauseManager>.Instance;
			m_PauseManager.RegisterObject(this, PauseManager.ELayer.Game);
		}
		
		/// <summary>
		/// Particles restart only if the spray window was open. The clip speed returns to 1 only
		/// while a cycle is in progress.
		/// </summary>
		public void Resume(object[] param, object layer)
		{
			m_IsPaused = false;
			if(m_Splurting)
			{
				m_ParticleA.Play();
				m_ParticleB.Play();
				m_PlaneParticleA.Play();
				m_PlaneParticleB.Play();
			}
			if(m_Playing)
			{
				animation["Take 001"].speed = 1.0f;
			}
		}
		
		public void Unregister()
		{
			m_PauseManager.UnregisterObject(this);
		}
		
		#endregion
		
		/// <summary>
		/// Starts the default animation and arms LateUpdate's window checks. Trigger contacts do
		/// nothing until normalizedTime passes 0.279.
		/// </summary>
		public void Splurt()
		{
			animation.Play();
			m_Playing = true;
		}	
	}
}
