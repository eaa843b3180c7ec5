// Stand-in for the Unity engine: audio. No sound is made: sources keep their clip, settings and play state,
// which runs on the real-time clock (stopped while the listener is paused).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		// Seconds; a clip that is not shipped is empty.
		public float length { get; internal set; }
	}

	public class AudioListener : Behaviour
	{
		static bool s_Pause;
		static float s_PausedAt, s_PausedTotal;

		public static float volume { get; set; } = 1f;
		public AudioVelocityUpdateMode velocityUpdateMode { get; set; }

		public static bool pause
		{
			get { return s_Pause; }
			set
			{
				if (value == s_Pause) return;
				s_Pause = value;
				if (value) s_PausedAt = Time.realtimeSinceStartup;
				else s_PausedTotal += Time.realtimeSinceStartup - s_PausedAt;
			}
		}

		// The audio clock: real time, less the time spent paused.
		internal static float Now { get { return (s_Pause ? s_PausedAt : Time.realtimeSinceStartup) - s_PausedTotal; } }
	}

	public class AudioSource : Behaviour
	{
		enum EState { Stopped, Playing, Paused }

		EState m_State;
		float m_StartedAt;
		float m_PausedTime;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public int priority { get; set; } = 128;
		public bool playOnAwake { get; set; } = true;

		float Length { get { return clip != null ? clip.length : 0f; } }

		float Elapsed { get { return (AudioListener.Now - m_StartedAt) * Mathf.Abs(pitch); } }

		// Playing from Play until Stop or, unless looping, until the clip's end.
		public bool isPlaying { get { return m_State == EState.Playing && clip != null && (loop || Elapsed < Length); } }

		// The play position in seconds.
		public float time
		{
			get
			{
				if (m_State == EState.Paused) return m_PausedTime;
				if (m_State == EState.Stopped || !isPlaying) return 0f;
				return loop && Length > 0f ? Elapsed % Length : Elapsed;
			}
			set
			{
				if (m_State == EState.Paused) m_PausedTime = value;
				else m_StartedAt = AudioListener.Now - value / Mathf.Max(Mathf.Abs(pitch), 1e-6f);
			}
		}

		// Resumes after Pause, else starts from the beginning.
		public void Play()
		{
			float from = m_State == EState.Paused ? m_PausedTime : 0f;
			m_State = EState.Playing;
			time = from;
		}

		public void Pause()
		{
			if (m_State != EState.Playing) return;
			m_PausedTime = time;
			m_State = EState.Paused;
		}

		public void Stop() { m_State = EState.Stopped; }

		// Play on Awake starts the clip when the source comes alive; turning it off stops it.
		internal override void OnActiveChanged(bool active)
		{
			if (active && playOnAwake && clip != null) Play();
			else if (!active) Stop();
		}
	}
}
