// Stand-in for the Unity engine: particle systems and the legacy emitter. No particle is simulated: a system
// holds its settings and its play state (with its children's), and its play time runs on the game clock.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		enum EState { Stopped, Playing, Paused }

		EState m_State;
		float m_Time, m_SyncedAt;

		public float emissionRate { get; set; } = 10f;
		public float startSize { get; set; } = 1f;

		public bool isPlaying { get { return m_State == EState.Playing; } }
		public bool isStopped { get { return m_State == EState.Stopped; } }

		// No particle outlives its system here: it is alive until it is stopped.
		public bool IsAlive() { return m_State != EState.Stopped; }

		// Seconds since it started playing.
		public float time { get { Sync(); return m_Time; } set { Sync(); m_Time = value; } }

		void Sync()
		{
			if (m_State == EState.Playing) m_Time += Time.time - m_SyncedAt;
			m_SyncedAt = Time.time;
		}

		// Each call acts on this system and the systems below it, as the engine does by default.
		public void Play() { foreach (ParticleSystem s in GetComponentsInChildren<ParticleSystem>()) s.Set(EState.Playing); }
		public void Pause() { foreach (ParticleSystem s in GetComponentsInChildren<ParticleSystem>()) s.Set(EState.Paused); }
		public void Stop() { foreach (ParticleSystem s in GetComponentsInChildren<ParticleSystem>()) s.Set(EState.Stopped); }

		void Set(EState state)
		{
			Sync();
			if (state == EState.Stopped || (state == EState.Playing && m_State == EState.Stopped)) m_Time = 0f;
			if (state == EState.Paused && m_State == EState.Stopped) return;
			m_State = state;
		}
	}

	public class ParticleEmitter : Component { }
}
