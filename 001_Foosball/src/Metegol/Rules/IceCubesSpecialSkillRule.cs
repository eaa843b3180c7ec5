/*
 * Runs the EasternIceCubes special skill as a field rule: when an avatar whose
 * SpecialSkillAvailable() reports EasternIceCubes starts its special skill, every opposing avatar
 * gets a movement malus, and a blizzard effect (a tinted plane, two particle emitters and a
 * looping sound) starts. The constructor subscribes to every avatar's action events and builds the
 * effect objects under the 3D camera, hidden and stopped. While the skill is active, UpdateRule
 * maps the caller team's SpecialSkillGauge onto plane alpha, particle position, UV scroll and
 * emission rates. Once that team's SpecialSkillEnabled goes false, UpdateRule removes the malus
 * and tears the effect down. Pause and Resume save and restore emitter playback and the enabled
 * flag.
 */
using JalbeVio.Graphics;
using Metegol.Avatar;
using Metegol.Observation;
using Metegol.Team;
using MelvoNia.Constants;
using Sports.Observation;
using UnityEngine;
using JalbeVio.Asset;
using JalbeVio.FSM;
using Metegol.Ball;
using JalbeVio;
using Metegol.Field;
using Sports.Camera;
using JalbeVio.Sound;

namespace Metegol.Rules
{
    public class IceCubesSpecialSkillRule : Ruler , IObjectObserver< AvatarActionEvent >
    {	
		/// <summary>
		/// Written to each opponent's MoveMalus when the skill starts and reset to 0 when it ends.
		/// </summary>
		private const float c_BlizzardMalus = 0.3f;
		/// <summary>
		/// Peak plane alpha on a 0–255 scale; it is divided by 255 before being written to the
		/// shader's _TintColor.
		/// </summary>
		private const float c_BlizzardPlaneInitialColor = 107f;
		/// <summary>
		/// Local x the particle rig starts at; UpdateRule slides it from here to 0 as the gauge
		/// drops from 1 to 0.5.
		/// </summary>
		private const float c_HorizontalParticles = -3f;
		/// <summary>
		/// Emission rate both emitters start at; each is ramped down to 0 in its own gauge band.
		/// </summary>
		private const float c_InitialEmitter = 500f;
		/// <summary>
		/// Bounds of the offset fed to ModifyOffsetUV: it rises from 0.08 to 0.3 while the gauge
		/// falls from 1 to 0.5, then falls back and is clamped at 0.08.
		/// </summary>
		private const float c_InitialUV = 0.08f;
		private const float c_FinalUV = 0.3f;
		
		/// <summary>
		/// Team of the avatar that fired the skill and the source of the gauge; set by
		/// ProceedSpecialSkill and cleared by the teardown in UpdateRule.
		/// </summary>
		private ITeam 			 m_TeamOfCaller;
		private bool    		 m_SkillActive;
		
		private GameObject m_BlizzardParticles;
		private GameObject m_BlizzardPlane;
		/// <summary>
		/// Taken from renderer.material, which gives this plane its own material instance, so alpha
		/// changes touch only this plane.
		/// </summary>
		private Material 	m_BlizzardPlaneMat;
		private ModifyOffsetUV    m_UVModifier;
		private ParticleSystem    m_ParticleEmitter1;
		private ParticleSystem    m_ParticleEmitter2;
		
		private AudioElement      m_BlizzardSound;
		
		public IceCubesSpecialSkillRule(DataTable dataTable) : base(dataTable)
		{
			foreach(IAvatar avatar in m_DataTable.Avatars)
			{
				avatar.AddAvatarActionObserver(this);
			}
			
			AssetManager assetMgr = Singleton<AssetManager>.Instance;
			// Both effect objects are parented to the 3D camera's transform, so they move with it.
			Transform parent = Singleton<Sports.Camera.CameraManager>.Instance.cameraManager.Camera3D.transform;
			
			//Blizzard particles
			m_BlizzardParticles = assetMgr.InstantiatePrefab("Prefabs/Gameplay/Field/Foosball/FieldEvent/EasternIceCubes_Blizzard_SSFX");
			if(m_BlizzardParticles.IsValid("IceCubesSSRule.BlizzardParticles"))
			{
				// Passing false keeps the prefab's local transform as an offset from the camera
				// rather than its world placement.
				m_BlizzardParticles.transform.SetParent(parent,false);
				GameObject particle01 = m_BlizzardParticles.FindGameObject("SpecialSkill01",false);
				if(particle01.IsValid("IceCubesSSRule.ParticleEmitter01"))
				{
					m_ParticleEmitter1 = particle01.GetComponent<ParticleSystem>();
					if(m_ParticleEmitter1 != null)
					{
						// Emitters start stopped; ProceedSpecialSkill sets their rate and plays
						// them.
						m_ParticleEmitter1.Stop();
					}
				}
				GameObject particle02 = m_BlizzardParticles.FindGameObject("SpecialSkill02",false);
				if(particle02.IsValid("IceCubesSSRule.ParticleEmitter02"))
				{
					m_ParticleEmitter2 = particle02.GetComponent<ParticleSystem>();
					if(m_ParticleEmitter2 != null)
					{
						m_ParticleEmitter2.Stop();
					}
				}
				m_BlizzardParticles.transform.localRotation = Quaternion.Euler( new Vector3(0f,90f,0f));
			}
			
			//Blizzard plane
			m_BlizzardPlane = assetMgr.InstantiatePrefab("Prefabs/Gameplay/Field/Foosball/FieldEvent/EasternIceCubes_Blizzard_SSFXPlane");
			if(m_BlizzardPlane.IsValid("IceCubesSSRule.BlizzardPlane"))
			{
				m_BlizzardPlane.SetActive(false);
				// Passing true keeps the plane's current world position when it is reparented.
				m_BlizzardPlane.transform.SetParent(parent,true);
				m_BlizzardPlaneMat = m_BlizzardPlane.renderer.material;
				m_UVModifier       = m_BlizzardPlane.GetComponent<ModifyOffsetUV>();
			}
		}
		
        public override void UpdateRule()
        {
			if(m_SkillActive)
			{
				// Every formula below uses Mathf.Min(1f, t), so a gauge above 1 behaves as 1.
				float t = m_TeamOfCaller.SpecialSkillGauge;
				// In the top band alpha rises: t=1 gives 0, t=0.95 gives 53.5, t=0.9 gives 107.
				if (t>=0.9f)
				{
					Color c = m_BlizzardPlaneMat.GetColor("_TintColor");
					float alpha = c_BlizzardPlaneInitialColor * ((1 - Mathf.Min (1f,t)) / 0.1f);
					m_BlizzardPlaneMat.SetColor("_TintColor",new Color(c.r,c.g,c.b,alpha/255f));
				}
				else
				{
					Color c = m_BlizzardPlaneMat.GetColor("_TintColor");
					// Below 0.9 alpha falls linearly back: t=0.45 gives 107 - 107*0.5 = 53.5, and
					// t=0 gives 0.
					float alpha = c_BlizzardPlaneInitialColor - c_BlizzardPlaneInitialColor * ((0.9f - Mathf.Min (1f,t)) / 0.9f);
					m_BlizzardPlaneMat.SetColor("_TintColor",new Color(c.r,c.g,c.b,alpha/255f));
				}
				if (t>=0.5f)
				{
					// x goes from -3 at t=1 through -1.5 at t=0.75 to 0 at t=0.5, at height 2.3.
					m_BlizzardParticles.transform.localPosition = new Vector3(c_HorizontalParticles-c_HorizontalParticles * ((1 - Mathf.Min (1f,t)) / 0.5f) , 2.3f, 0f);
					if (m_UVModifier!=null)
					{
						// Offset rises from 0.08 at t=1 through 0.19 at t=0.75 to 0.3 at t=0.5.
						float offset = c_InitialUV + (c_FinalUV - c_InitialUV) * ((1 - Mathf.Min (1f,t)) / 0.5f);
						m_UVModifier.m_OffsetModifier = new Vector3(offset,0f,0f);
					}
				}
				else
				{
					// Below half gauge the rig sits at the camera's local origin.
					m_BlizzardParticles.transform.localPosition = new Vector3(0f,0f,0f);
					if (t>=0.25f)
					{
						if (m_ParticleEmitter2!=null)
						{
							// Second emitter's rate drops from 500 at t=0.5 through 250 at t=0.375
							// to 0 at t=0.25.
							m_ParticleEmitter2.emissionRate = c_InitialEmitter - c_InitialEmitter * ((0.5f - Mathf.Min (1f,t)) / 0.25f);
						}
					}
					else
					{
						// Offset falls from 0.3 at t=0.25 to 0.08 at t=0.15 and is held at 0.08
						// below that by Mathf.Max.
						float offset = c_FinalUV - (c_FinalUV - c_InitialUV) * ((0.25f - Mathf.Min (1f,t)) / 0.1f);
						m_UVModifier.m_OffsetModifier = new Vector3(Mathf.Max(c_InitialUV,offset),0f,0f);
						if (m_ParticleEmitter1!=null)
						{
							// First emitter's rate drops from 500 at t=0.25 to 0 at t=0.15, while
							// the second is held at 0 in this band.
							m_ParticleEmitter1.emissionRate = c_InitialEmitter - c_InitialEmitter * ((0.25f - Mathf.Min (1f,t)) / 0.1f);
						}
						if (m_ParticleEmitter2!=null)
						{
							m_ParticleEmitter2.emissionRate = 0f;
						}
					}
				}
			}
			if (m_TeamOfCaller!=null)
			{
				// Teardown runs on the first update in which the team's SpecialSkillEnabled is
				// false while the skill is active; it makes the skill available again, zeroes the
				// opponents' malus and stops every effect.
				if(!m_TeamOfCaller.SpecialSkillEnabled && m_SkillActive)
				{
					m_SkillActive = false;
					m_TeamOfCaller.SpecialSkillAvailable = true;
					foreach (IAvatar avatar in m_TeamOfCaller.OpponentTeam.Avatars)
					{
						avatar.MoveMalus = 0f;
					}
					m_TeamOfCaller = null;
					if (m_ParticleEmitter1!=null)
					{
						m_ParticleEmitter1.emissionRate = 0f;
						m_ParticleEmitter1.Stop();
					}
					if (m_ParticleEmitter2!=null)
					{
						m_ParticleEmitter2.emissionRate = 0f;
						m_ParticleEmitter2.Stop();
					}
					m_BlizzardPlane.SetActive(false);
					if (m_BlizzardSound)
					{
						// The looping sound is faded out rather than stopped at once.
						m_SoundManager.FadeOut (m_BlizzardSound, 0.5f);
					}
				}
			}
	    }
		
		public override void ApplyRule()
		{
		}
		
		public override void Shutdown()
		{
			base.Shutdown();
			// Unity's bool conversion on objects skips any that were never created or are already
			// destroyed.
			if(m_BlizzardParticles)
			{
				Object.Destroy(m_BlizzardParticles);
			}
			if(m_BlizzardPlane)
			{
				Object.Destroy(m_BlizzardPlane);
			}
		}
		
		private void ProceedSpecialSkill (IAvatar catcher)
		{
			m_SkillActive = true;
			m_TeamOfCaller = catcher.Team;
			// Keeps the skill from being offered again until the teardown in UpdateRule sets this
			// back to true.
			m_TeamOfCaller.SpecialSkillAvailable = false;
			foreach (IAvatar avatar in catcher.Team.OpponentTeam.Avatars)
			{
				avatar.MoveMalus = c_BlizzardMalus;
			}
			m_BlizzardPlane.SetActive(true);
			Color c = m_BlizzardPlaneMat.GetColor("_TintColor");
			// Alpha starts at 0 so the plane fades in as UpdateRule raises it.
			m_BlizzardPlaneMat.SetColor("_TintColor",new Color(c.r,c.g,c.b,0f/255f));
			if (m_UVModifier!=null)
			{
				m_UVModifier.m_OffsetModifier = new Vector3(c_InitialUV,0f,0f);
			}
			// Starts at x=-3, the same x UpdateRule gives at a full gauge.
			m_BlizzardParticles.transform.localPosition = new Vector3(c_HorizontalParticles,0f,0f);
			if (m_ParticleEmitter1!=null)
			{
				m_ParticleEmitter1.emissionRate = c_InitialEmitter;
				m_ParticleEmitter1.Play();
			}
			if (m_ParticleEmitter2!=null)
			{
				m_ParticleEmitter2.emissionRate = c_InitialEmitter;
				m_ParticleEmitter2.Play();
			}
			m_BlizzardSound = m_SoundManager.Play ("EasternIceCubes_SpecialSkill_Effect_1",
													SoundConfig.EAudioGroup.SFX,
													JalbeVio.Pause.PauseManager.ELayer.Game,
													0.25f, 0.25f, 1.0f,
													64,
													true, false, true
													);
			if (m_BlizzardSound)
			{
				// With the sound parented to the caller's transform at zero offset, it follows
				// that avatar.
				m_BlizzardSound.GameObject.transform.parent = catcher.Transform;
				m_BlizzardSound.GameObject.transform.localPosition = Vector3.zero;
			}
		}
		
		public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{
			
		}

		public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
		{
			
		}

		public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
		{
			// Routes every action event of the registering avatar into ProceedControllerChange.
			observableObject.RegisterToEvent(this, ProceedControllerChange);
		}

		public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
		{
			observableObject.UnregisterFromEvent(this, ProceedControllerChange);
		}
		
		private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
		{
			switch(evt.m_Action)
			{
			case AvatarActionEvent.EValue.SpecialSkill:
				{
					// Only the Start phase of a special skill whose caller reports EasternIceCubes
					// activates the rule; the end is driven by SpecialSkillEnabled in UpdateRule,
					// not by an End event.
					if(	( evt.m_AvatarCaller.SpecialSkillAvailable()==MelvoNia.Constants.Game.ETeam.EasternIceCubes ) &&
						(evt.m_Time == AvatarActionEvent.ETime.Start)
					  )
					{
						ProceedSpecialSkill(evt.m_AvatarCaller);
					}
					break;
				}
			default:
				break;
			}	
		}
		
		public override object[] Pause(object layer)
		{
			// Slots: [0] first emitter was playing, [1] second emitter was playing, [2] previous
			// m_IsEnabled; Resume reads them in this order.
			object[] evParams = new object[3];

            if (m_ParticleEmitter1.isPlaying)
            {
                evParams[0] = true;
                m_ParticleEmitter1.Pause();
            }
            else
            {
                evParams[0] = false;
            }

            if (m_ParticleEmitter2.isPlaying)
			{
                evParams[1] = true;
                m_ParticleEmitter2.Pause();
            }
            else
            {
                evParams[1] = false;
            }

            evParams[2] = this.m_IsEnabled;
            // m_IsEnabled stays false for the pause and is restored from slot 2 by Resume.
            this.m_IsEnabled = false;

			return evParams;
		}

		public override void Resume(object[] param, object layer)
		{
			// With no saved state nothing is restarted and m_IsEnabled keeps its current value.
			if (param == null)
			{
                return;
			}
			// Only emitters that were playing at Pause are restarted, so stopped ones stay
			// stopped.
			if(((bool)param[0]))
			{
				m_ParticleEmitter1.Play();
			}
            if ((bool)param[1])
			{
                m_ParticleEmitter2.Play();
            }
            this.m_IsEnabled = (bool)param[2];
		}
    }
}
