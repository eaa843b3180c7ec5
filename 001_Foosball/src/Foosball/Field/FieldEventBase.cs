/*
 * Base class for field events: Initialize stores the data table and field, fetches the config,
 * asset and sound manager singletons and works out the field limits subclasses use for placement.
 * The other lifecycle hooks do nothing by default, and the default wait between events is 30
 * seconds.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;
using JalbeVio.Sound;
using static MelvoNia.Constants.Game;

namespace Foosball.Field
{
    public class FieldEventBase
    {
        protected DataTable			m_DataTable;
        protected Field				m_Field;
        protected ConfigManager		m_ConfigManager;
        protected SoundManager      m_SoundManager;
        protected AssetManager      m_AssetManager;

        protected Vector2           m_FieldLimitX = Vector2.zero;
        protected Vector2           m_FieldLimitZ = Vector2.zero;

        public FieldEventBase() { }

        public virtual void Initialize(DataTable dataTable, Field field)
        {
            m_DataTable = dataTable;
            m_Field = field;

            Singleton<ConfigManager>.GetInstance(ref m_ConfigManager);
            Singleton<AssetManager>.GetInstance(ref m_AssetManager);
            Singleton<SoundManager>.GetInstance(ref m_SoundManager);

            // The field bounds are 2D, so their y component becomes the world z range: each vector
            // holds minimum in x and maximum in y.
            m_FieldLimitX = new Vector2(field.BottomLeftBound.x, field.TopRightBound.x);
            m_FieldLimitZ = new Vector2(field.BottomLeftBound.y, field.TopRightBound.y);
        }

        public virtual void StartEvent()						{ }
        public virtual void StartEvent(int team)				{ }
        public virtual void KillEvent()							{ }
        public virtual void UpdateEvent()                       { }
        public virtual void FixedUpdateEvent()					{ }

        public virtual float GetTimeToWait()					{ return 30f; }

        public virtual void Pause()								{ }
        public virtual void Resume()							{ }

        /// <summary>
        /// Lets callers test an event reference with if (evt) instead of a null comparison.
        /// </summary>
        public static implicit operator bool(FieldEventBase exists)
        {
            return exists != null;
        }
    }
}
