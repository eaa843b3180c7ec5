/*
 * Foosball field component that freezes and restores its child particle systems and animations
 * when the pause manager pauses the game layer. Initialize caches those children and registers the
 * field. Pause returns one playing flag per cached particle system, and Resume expects that same
 * array back so it restarts only the systems that were running.
 */
using JalbeVio;
using Sports.Field;
using UnityEngine;
using static MelvoNia.Constants.Game;
using JalbeVio.Pause;

namespace PanYQueso.Field
{
    public class Field : AField<Field, IField, IFieldComponent>, IPausable, IField
    {
        #region Members

        private ParticleSystem[] m_ParticleSystems;
        private Animation[] m_Animations;
        private PauseManager m_PauseManager;

        #endregion Members

        #region Methods

        public bool Initialize(DataTable dataTable, string name, ETeam eField, int maxGoalsCount)
        {
            Singleton<PauseManager>.GetInstance(ref m_PauseManager);

            this.Initialize();

            this.gameObject.name = name;
            m_FieldName = eField.ToString();

            // Children are cached once here, so particle systems or animations added later are not
            // paused.
            m_ParticleSystems = GetComponentsInChildren<ParticleSystem>();
            m_Animations = GetComponentsInChildren<Animation>();

            // Registration comes after the caches are filled, because Pause reads them.
            Register(PauseManager.ELayer.Game);

            return true;
        }

        #region IPausable

        public virtual object[] Pause(object layer)
        {
            // Entry i holds the playing flag of m_ParticleSystems[i]; Resume relies on that order.
            object[] result = new object[m_ParticleSystems.Length];

            for (int i = 0; i < m_ParticleSystems.Length; i++)
            {
                result[i] = m_ParticleSystems[i].isPlaying;

                if (m_ParticleSystems[i].isPlaying)
                {
                    m_ParticleSystems[i].Pause();
                }
            }

            for (int i = 0; i < m_Animations.Length; i++)
            {
                foreach (AnimationState state in m_Animations[i])
                {
                    // A speed of 0 freezes each animation state in place and keeps its current
                    // time.
                    state.speed = 0.0f;
                }
            }

            return result;
        }

        public virtual void Resume(object[] param, object layer)
        {
            // With no saved flags the method returns before touching the animations, so they stay
            // at speed 0.
            if (param == null)
            {
                return;
            }

            for (int i = 0; i < param.Length; i++)
            {
                if ((bool)param[i])
                {
                    // Only systems that were playing at pause time restart; systems that were
                    // already stopped stay stopped.
                    m_ParticleSystems[i].Play();
                }
            }

            for (int i = 0; i < m_Animations.Length; i++)
            {
                foreach (AnimationState state in m_Animations[i])
                {
                    // Speeds go back to 1, not to whatever speed a state had before Pause.
                    state.speed = 1.0f;
                }
            }
        }

        public virtual void Register(object layer)
        {
            Singleton<PauseManager>.GetInstance(ref m_PauseManager);
            m_PauseManager.RegisterObject(this, layer);
        }

        public virtual void Unregister()
        {
            // Relies on m_PauseManager having been set by Initialize or Register.
            m_PauseManager.UnregisterObject(this);
        }

        #endregion IPausable

        #endregion Methods
    }
}
