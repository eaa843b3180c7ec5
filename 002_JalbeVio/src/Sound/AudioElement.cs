/*
 * Wraps one AudioClip in its own GameObject with an AudioSource, and holds the per-sound state
 * that SoundManager reads and advances: target volume, fade durations, fade timer, pause layer and
 * stop behaviour. The group constructors register the element with its AudioGroup, parent the
 * object under the group's LoadedRoot and start from the group's volume. Play, Pause and Stop then
 * move the object between the group's PlayingRoot, PausedRoot and LoadedRoot while driving the
 * source. AudioListenerInfoScript copies the global listener volume and pause flag, and the
 * velocity update mode of its own listener, into serialized fields every frame.
 */
using UnityEngine;
using JalbeVio;

namespace JalbeVio.Sound
{
	public class AudioElement : TalreVia
	{
		//========================================
		// Public Methods
		//========================================
		public AudioElement(AudioClip clip, float fadeIn, float fadeOut, object pauseLayer)
		{
			// The GameObject takes the clip's name. An element built this way has no group, so
			// Play, Pause and Stop never reparent it.
			m_GameObject = new GameObject(clip.name);
			m_GameObject.AddComponent<AudioSourceInfoScript>();
			// playOnAwake is cleared so the source only sounds once Play is called.
			m_Source = m_GameObject.AddComponent<AudioSource>();
			m_Source.playOnAwake = false;
			m_Source.clip = clip;
			// Going through the properties rather than the fields also sets the MustFadeIn and
			// MustFadeOut flags.
			FadeInDuration = fadeIn;
			FadeOutDuration = fadeOut;
			m_PauseLayer = pauseLayer;
		}
		
		public AudioElement(AudioGroup group, AudioClip clip, float fadeIn, float fadeOut, object pauseLayer)
		{
			m_Group = group;
			// The group receives the element before its GameObject and source exist, so at that
			// moment both still read null.
			m_Group.AddElement(this);
			m_GameObject = new GameObject(clip.name);
			m_GameObject.AddComponent<AudioSourceInfoScript>();
			m_GameObject.transform.parent = group.LoadedRoot;
			m_GameObject.transform.localPosition = Vector3.zero;
			m_Source = m_GameObject.AddComponent<AudioSource>();
			m_Source.playOnAwake = false;
			// The target volume and the live source volume both start at the group's volume, and
			// SoundManager's per-frame update keeps them there until Volume changes.
			m_Volume = group.Volume;
			m_Source.volume = m_Volume;
			m_Source.clip = clip;
			FadeInDuration = fadeIn;
			FadeOutDuration = fadeOut;
			m_PauseLayer = pauseLayer;
		}
		
		public AudioElement(AudioGroup group, AudioClip clip, float fadeIn, float fadeOut)
		{
			m_Group = group;
			m_Group.AddElement(this);
			m_GameObject = new GameObject(clip.name);
			m_GameObject.AddComponent<AudioSourceInfoScript>();
			m_GameObject.transform.parent = group.LoadedRoot;
			m_GameObject.transform.localPosition = Vector3.zero;
			m_Source = m_GameObject.AddComponent<AudioSource>();
			m_Source.playOnAwake = false;
			m_Volume = group.Volume;
			m_Source.volume = m_Volume;
			m_Source.clip = clip;
			FadeInDuration = fadeIn;
			FadeOutDuration = fadeOut;
			// Unlike the five-argument group constructor, the pause layer comes from the group, so
			// the element pauses with its group's layer.
			m_PauseLayer = m_Group.PauseLayer;
		}
		
		public void Play()
		{
			if((TalreVia)m_Group && m_GameObject)
				m_GameObject.transform.parent = m_Group.PlayingRoot;
			
			if(m_Source)
				m_Source.Play();
			
			// SoundManager uses WasPlaying, together with IsPlaying and Time, to detect that a
			// clip ended on its own and clean the element up.
			m_WasPlaying = true;
		}
		
		public void Stop()
		{
			if(m_Source)
				m_Source.Stop();
			
			// With DestroySourceOnStop the whole GameObject, source included, is destroyed, and
			// the guarded accessors then return their defaults. Otherwise the object goes back
			// under LoadedRoot and can be played again.
			if(m_DestroyOnStop && m_GameObject)
				UnityEngine.Object.Destroy(m_GameObject);
			else if((TalreVia)m_Group && m_GameObject)
				m_GameObject.transform.parent = m_Group.LoadedRoot;
			
			m_WasPlaying = false;
		}
		
		/// <summary>
		/// Pause leaves WasPlaying set. A paused source keeps its position, so SoundManager's end
		/// check, which also needs Time of zero, does not treat it as finished.
		/// </summary>
		public void Pause()
		{
			if((TalreVia)m_Group && m_GameObject)
				m_GameObject.transform.parent = m_Group.PausedRoot;
			
			if(m_Source)
				m_Source.Pause();
		}
		
		//========================================
		// Accessors
		//========================================
		public float FadeInDuration
		{
			get {return m_FadeInDuration;}
			set
			{
				m_FadeInDuration = value;
				
				// A positive duration enables the clip-position fade, and zero or less disables
				// it.
				if(m_FadeInDuration > 0)
					m_MustFadeIn = true;
				else
					m_MustFadeIn = false;
			}
		}
		
		public float FadeOutDuration
		{
			get {return m_FadeOutDuration;}
			set
			{
				m_FadeOutDuration = value;
				
				// Same rule as fade-in: only a positive duration turns on the fade-out near the
				// clip's end.
				if(m_FadeOutDuration > 0)
					m_MustFadeOut = true;
				else
					m_MustFadeOut = false;
			}
		}
		
		/// <summary>
		/// FadeOnceDuration and FadeTimer serve the explicit fades started by SoundManager.FadeIn
		/// and FadeOut, not the clip-position fades.
		/// </summary>
		public float FadeOnceDuration
		{
			get {return m_FadeOnceDuration;}
			set{m_FadeOnceDuration = value;}
		}
		
		public float FadeTimer
		{
			get {return m_FadeTimer;}
			set{m_FadeTimer = value;}
		}
		
		/// <summary>
		/// While Fading is true, SoundManager skips the clip-position fade, so only one fade writes
		/// SourceVolume.
		/// </summary>
		public bool Fading
		{
			get {return m_Fading;}
			set{ m_Fading = value; }
		}
		
		public bool WasPlaying
		{
			get{ return m_WasPlaying; }
			set{ m_WasPlaying = value; }
		}
		
		public AudioSource Source
		{
			get {return m_Source;}
		}
		
		public AudioGroup Group
		{
			get {return m_Group;}
			set{ m_Group = value; }
		}
		
		public AudioClip Clip
		{
			// The source-backed accessors use Unity's object truth test, so once the source is
			// destroyed they return null, 0 or false instead of touching it.
			get {if(m_Source) return m_Source.clip; return null;}
			set{ m_Source.clip = value; }
		}
		
		public float Time
		{
			get {if(m_Source) return m_Source.time; return 0;}
		}
		
		public bool IsPlaying
		{
			get {return (bool)m_Source && m_Source.isPlaying;}
		}
		
		public bool MustFadeIn
		{
			get {return m_MustFadeIn;}
		}
		
		public bool MustFadeOut
		{
			get {return m_MustFadeOut;}
		}
		
		/// <summary>
		/// Volume is the target level that fades interpolate from or toward. SourceVolume is what
		/// the AudioSource actually plays at.
		/// </summary>
		public float Volume
		{
			get  {return m_Volume;}
			set {m_Volume = value;}
		}
		
		public float SourceVolume
		{
			get {if(m_Source) return m_Source.volume; return 0;}
			set {if(m_Source) m_Source.volume = value;}
		}
		
		public bool UnloadClipOnStop
		{
			get {return m_UnloadOnStop;}
			set{m_UnloadOnStop = value;}
		}
		
		public bool DestroySourceOnStop
		{
			get {return m_DestroyOnStop;}
			set{m_DestroyOnStop = value;}
		}
		
		public GameObject GameObject
		{
			get {return m_GameObject;}
		}
		
		public bool Loop
		{
			get {return (bool)m_Source && m_Source.loop;}
			set{if(m_Source) m_Source.loop = value;}
		}
		
		public bool Mute
		{
			get {return (bool)m_Source && m_Source.mute;}
			set{if(m_Source) m_Source.mute = value;}
		}
		
		public float Pitch
		{
			get {if(m_Source) return m_Source.pitch; return 0;}
			set{if(m_Source) m_Source.pitch = value;}
		}
		
		public int Priority
		{
			get {if(m_Source) return m_Source.priority; return 0;}
			set{if(m_Source) m_Source.priority = value;}
		}
		
		/// <summary>
		/// Compared with Equals against the layer SoundManager pauses or resumes. A null layer
		/// means the element ignores layer pausing.
		/// </summary>
		public object PauseLayer
		{
			get {return m_PauseLayer;}
			set{m_PauseLayer = value;}
		}
		
		//========================================
		// Private Members
		//========================================
		private GameObject m_GameObject;
		private AudioSource m_Source;
		private AudioGroup m_Group;
		private bool m_DestroyOnStop;
		private bool m_UnloadOnStop;
		private bool m_Fading;
		private bool m_WasPlaying;
		private bool m_MustFadeIn;
		private bool m_MustFadeOut;
		private float m_FadeOnceDuration;
		private float m_FadeInDuration;
		private float m_FadeOutDuration;
		private float m_FadeTimer;
		/// <summary>
		/// Full volume is the default for elements built without a group.
		/// </summary>
		private float m_Volume = 1;
		private object m_PauseLayer;
	}
	
	public class AudioListenerInfoScript : IxteFen
	{
		//==================================
		// MonoBehaviour Methods
		//==================================
		protected override void Start()
		{
			base.Start();
			
			Init();
		}
		
		protected override void Update()
		{
			base.Update();
			
			UpdateInfos();
		}
		
		protected virtual void Init()
		{
			// The listener is looked up once at start. If the GameObject has none, only the global
			// values are refreshed.
			m_Listener = GetComponent<AudioListener>();
		}
		
		protected virtual void UpdateInfos()
		{
			m_Volume = AudioListener.volume;
			m_Pause = AudioListener.pause;
			if(m_Listener != null)
				m_VelocityUpdateMode = m_Listener.velocityUpdateMode;
		}
		
		//==================================
		// Members
		//==================================
		[SerializeField]
		protected float m_Volume;
		[SerializeField]
		protected bool m_Pause;
		[SerializeField]
		protected AudioVelocityUpdateMode m_VelocityUpdateMode;

		protected AudioListener m_Listener;
	}
}
