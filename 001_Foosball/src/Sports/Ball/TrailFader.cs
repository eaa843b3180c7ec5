/*
 * Drives a TrailRenderer's tint, width and lifetime from configured presets indexed by ETrail.
 * Setting NextTrail snapshots the live values and restarts the timer, then Update calls FadeTrail
 * each frame to blend from that snapshot toward the target preset and push the result onto the
 * renderer. Once a non-Normal preset has fully faded in, it reverts to Normal after its
 * RevertTime. A glow object is shown only while SpecialSkillShoot is current, and DeactivateTrail
 * hides the trail for one second.
 */
using UnityEngine;
using JalbeVio;

namespace Sports.Ball
{    
	public class TrailFader : IxteFen
	{
		private const string c_TintColor = "_TintColor";

		/// <summary>
		/// One preset of trail values; Serializable so the m_Trails array can be edited in the
		/// inspector.
		/// </summary>
		[System.Serializable]
		public class CFaderData //Variables that can be changed during normal play
		{
			public Color Color = Color.white;
			public float StartWidth = 0.2f;
			public float EndWidth = 0.1f;
			public float Time = 0.2f;
			public float FadeInTime = 0.2f;
			public float RevertTime = 2.0f;

			/// <summary>
			/// Writes the blend into this instance: t=0 gives a, t=1 gives b; e.g. StartWidth 0.2
			/// to 0.4 at t=0.5 gives 0.3.
			/// </summary>
			public void Lerp(CFaderData a, CFaderData b, float t)
			{
				Color = Color.Lerp(a.Color, b.Color, t);
				StartWidth = a.StartWidth * (1f - t) + b.StartWidth * t;
				EndWidth = a.EndWidth * (1f - t) + b.EndWidth * t;
				Time = a.Time * (1f - t) + b.Time * t;
				FadeInTime = a.FadeInTime * (1f - t) + b.FadeInTime * t;
				RevertTime = a.RevertTime * (1f - t) + b.RevertTime * t;
			}

			public void CopyTo(CFaderData fader)
			{
				fader.Color = Color;
				fader.StartWidth = StartWidth;
				fader.EndWidth = EndWidth;
				fader.Time = Time;
				fader.FadeInTime = FadeInTime;
				fader.RevertTime = RevertTime;
			}
		}

		/// <summary>
		/// Count is not a trail; it is the number of presets and sizes m_Trails.
		/// </summary>
		public enum ETrail
		{
			Normal = 0,
			Pass,
			Shoot,
			Dribble,
			SpecialSkillShoot,
			SpecialSkillPass,
			
			Count
		}

		/// <summary>
		/// Indexed by casting ETrail to int; every slot must be non-null or the fader disables
		/// itself.
		/// </summary>
		public CFaderData[] m_Trails = new CFaderData[(int)ETrail.Count];

		private Material m_TrailMat;
		private TrailRenderer m_Trail = null;

		/// <summary>
		/// m_LastFader is where the current fade starts; m_Fader holds the blended values actually
		/// applied to the renderer.
		/// </summary>
		private CFaderData m_LastFader = new CFaderData();
		private CFaderData m_Fader = new CFaderData();

		private ETrail m_CurrentTrail = ETrail.Normal;
	
		/// <summary>
		/// Differs from m_CurrentTrail only while a fade is in progress.
		/// </summary>
		private ETrail m_NextTrail = ETrail.Normal;
		
		/// <summary>
		/// Shared: measures fade progress while fading, then time spent on a non-Normal preset
		/// before reverting.
		/// </summary>
		private float m_Timer = 0.0f;
		/// <summary>
		/// Negative means no pending re-enable.
		/// </summary>
		private float m_DeactivationTimer = -1.0f;
		private bool m_Active = true;
		private bool m_CanGlow = true;

		private GameObject m_GlowParticles = null;
		
		protected override void Start()
		{
			base.Start();

			m_Trail = gameObject.GetComponent<TrailRenderer>();
			
			UnityEngineExtensions.IsValid(m_Trail, "TrailFader.TrailRenderer");
			m_Active = CheckTrailFaderValidity();
			
			if ( m_Active )
			{
				//set our start fader to the configured 'normal' trail
				m_Fader.Color = m_Trails[(int)m_CurrentTrail].Color;
				m_Fader.StartWidth = m_Trails[(int)m_CurrentTrail].StartWidth;
				m_Fader.EndWidth = m_Trails[(int)m_CurrentTrail].EndWidth;
				m_Fader.FadeInTime = m_Trails[(int)m_CurrentTrail].FadeInTime;
				m_Fader.Time = m_Trails[(int)m_CurrentTrail].Time;
				
				//make sure we transition from the 'normal' trail
				m_LastFader.Color = m_Trails[(int)m_CurrentTrail].Color;
				m_LastFader.StartWidth = m_Trails[(int)m_CurrentTrail].StartWidth;
				m_LastFader.EndWidth = m_Trails[(int)m_CurrentTrail].EndWidth;
				m_LastFader.FadeInTime = m_Trails[(int)m_CurrentTrail].FadeInTime;
				m_LastFader.Time = m_Trails[(int)m_CurrentTrail].Time;
				
				//store the normal trails material
				m_TrailMat = m_Trail.materials[0];
				
				//cause the trail to be copied on the next time its used
				m_Trail.materials[0] = m_TrailMat; 

				//Set our material to something bright enough to stop shader errors
				m_TrailMat.SetColor(c_TintColor, Color.green); 
				// Push the initial Normal values onto the renderer before the first Update.
				ApplyFaderOnTrail();

				// The glow object is optional; without it glow toggling is skipped entirely.
				m_GlowParticles = Finder.FindGameObject(transform, "GlowBall_Trail_SpecialSkill", false);
				if(!UnityEngineExtensions.IsValid(m_GlowParticles, "TrailFader.GlowParticlesGameObject"))
				{
					m_CanGlow = false;								
				}
				else
				{
					m_GlowParticles.SetActive(false);
				}
			}
			else
			{
				m_CanGlow = false;
			}
		}
		
		protected override void Update()
		{
			base.Update();

			if(m_Active)
			{
				if(m_NextTrail != m_CurrentTrail)
				{
					FadeTrail();
				}
				else if(m_CurrentTrail != ETrail.Normal && m_CurrentTrail == m_NextTrail)
				{
					m_Timer += Time.deltaTime;
					if(m_Timer > m_Fader.RevertTime)
					{
						NextTrail = ETrail.Normal;
					}
				}
			}

			if(m_CanGlow)
			{
				if(m_CurrentTrail == ETrail.SpecialSkillShoot)
				{
					m_GlowParticles.SetActive(true);					
				}
				else
				{
					m_GlowParticles.SetActive(false);					
				}
			}

			// Runs even when the fader is inactive, so a deactivated trail still comes back.
			UpdateDeactivation();
		}
		
		public ETrail NextTrail
		{
			get
			{
				return m_NextTrail;
			}
			set
			{
				// Assigning the same value is ignored, so repeated requests don't restart the
				// fade.
				if(m_NextTrail != value)
				{
					m_NextTrail = value;
					m_Timer = 0.0f;
					// Snapshotting the live blend lets a fade interrupted midway continue from
					// where it is, without a jump.
					m_Fader.CopyTo(m_LastFader);
				}
			}
		}

		private bool CheckTrailFaderValidity()
		{
			// Requires at least one preset per ETrail value.
			if( m_Trails.Length == 0 || m_Trails.Length < (int)ETrail.Count)
			{
				Logger.LogRed("Error", "Unable JalbeVio start TrailFader as no trail were configured some cases");
				Debug.Break(); 
				m_Active = false;
				return false;
			}
			else
			{
				for(int i = 0; i < m_Trails.Length; i++)
				{
					if( m_Trails[i] == null)
					{
						Logger.Log("Error", "Unable JalbeVio start TrailFader as no trail were configured");
						m_Active = false;
						return false;	
					}
				}
			}
						
			return true;
		}
		
		private void FadeTrail()
		{
			float t;			
			bool finished = false;
			
			CFaderData config = m_Trails[(int)m_NextTrail];

			m_Timer += Time.deltaTime; 
			
			// Guards against dividing by a near-zero time; 1.1 forces the fade to finish this
			// frame. E.g. FadeInTime 0.2 after 0.1s gives t=0.5.
			if ( config.FadeInTime > 0.0001f )
			{
				t = m_Timer / config.FadeInTime;
			}
			else
			{
				t = 1.1f;
			}
			
			
			// Clamp so the final frame lands exactly on the target preset.
			if ( t >= 1.0f )
			{
				t = 1.0f;
				finished = true;
			}
			
			m_Fader.Lerp(m_LastFader, config, t);
			
			ApplyFaderOnTrail();
		
			if (finished)
			{
				// Commit the target and reset the timer so the revert countdown starts from zero.
				m_CurrentTrail = m_NextTrail;
				m_Timer = 0.0f;
			}
		}
		
		private void ApplyFaderOnTrail()
		{
			m_TrailMat.SetColor(c_TintColor, m_Fader.Color);
			m_Trail.time = m_Fader.Time;
			m_Trail.startWidth = m_Fader.StartWidth;
			m_Trail.endWidth = m_Fader.EndWidth;	
		}
		
		private void UpdateDeactivation()
		{
			// When the countdown crosses below zero, the trail is re-enabled and the timer stays
			// negative.
			if (m_DeactivationTimer >= 0.0f )
			{
				m_DeactivationTimer -= Time.deltaTime;
				
				if ( m_DeactivationTimer < 0.0f )
				{
					m_Trail.enabled = true;
				}
			}
		}
		
		public void DeactivateTrail()
		{
			m_DeactivationTimer = 1.0f;
			m_Trail.enabled = false; 
		}
	}

}
