/*
 * Loads every menu sound clip into the shared SoundManager once the base Start has run, using each
 * EMenuSounds value as the clip identifier.
 */
using JalbeVio.Sound;
using JalbeVio;
using UnityEngine;

namespace Gui
{
    /// <summary>
    /// Defines the different sounds used by the menu.
    /// </summary>
    public class GuiAudio : JalbeVio.IxteFen
    {
        /// <summary>
        /// Defines every existing sounds.
        /// </summary>
        public enum EMenuSounds
        {
            Achievement,
            Achievement2,
            ChangeSelection,
            Select,
            Cancel,
            Unlock,
            Action,
            Locked,
            Count
        }

        private SoundManager m_SoundManager;

        protected override void Start()
        {
            base.Start();
            Singleton<SoundManager>.GetInstance(ref m_SoundManager);

            // Count is a sentinel, not a sound: the loop loads values 0 through 7 and stops before
            // it.
            for (int i = 0; i < (int)EMenuSounds.Count; ++i)
            {
                m_SoundManager.LoadClip((EMenuSounds)i);
            }
        }
    }
}
