/*
 * Defines an out-of-bounds trigger for one side. It plays a random whistle and reports to the
 * field when a ball-layer collider enters while WaitForInField is false, then sets the flag until
 * InFieldFB clears it. Initialize must run first, because it fetches the SoundManager used by the
 * trigger and takes the side from the object's name.
 */
using MelvoNia.Constants;

using System;

using UnityEngine;

using JalbeVio;
using JalbeVio.Pause;
using JalbeVio.Sound;

namespace Foosball.Field
{
    using Game = MelvoNia.Constants.Game;
    public class OutFieldFB : IxteFen
    {
        private DataTable m_DataTable;
        /// <summary>
        /// Count means no side has been matched yet.
        /// </summary>
        private Game.EOut m_Side = Game.EOut.Count;
        private IField m_Field; 
        private SoundManager m_SoundManager;

        protected void OnTriggerEnter( Collider collider )
        {
            if ( !collider.isTrigger )
            {
                if ( collider.gameObject.layer == (int)MelvoNia.Constants.Game.ELayerMask.Ball ||
                     collider.gameObject.layer == (int)MelvoNia.Constants.Game.ELayerMask.BallTrigger ||
                     collider.gameObject.layer == (int)MelvoNia.Constants.Game.ELayerMask.InfiniteTrigger )
                {
                    if ( m_DataTable.IsValid( "OutFieldFB.DataTable" ) && m_DataTable.WaitForInField == false )
                    {
                        // Play Out Whistle
                        int count = SoundConfig.GetMatchSoundCount( SoundConfig.EMatchSound.OutWhistle );
                        // Random.Range with ints excludes its upper bound, so r runs from 1 to
                        // count. With count 3 the clip name is "OutWhistle_1", "_2" or "_3".
                        int r = UnityEngine.Random.Range( 0, count ) + 1;
                        m_SoundManager.Play(
                            SoundConfig.EMatchSound.OutWhistle + "_" + r, 
                            SoundConfig.EAudioGroup.SFX, 
                            JalbeVio.Pause.PauseManager.ELayer.GUI,
                            0,
                            0,
                            1,
                            (int)ESoundPriority.NORMAL, 
                            false,                    // loop
                            false,
                            true                       // sound plays even on paused environment
                        );
                        // Setting the flag stops further out or goal reports until the ball enters
                        // the in-field trigger again.
                        m_Field.OutFieldTriggered( this );
                        m_DataTable.WaitForInField = true;
                    }
                }
            }
        }

		public void Initialize()
        {
            int i = 0;
            bool found = false;
            string element = String.Empty;
            // This finds the first EOut value whose name appears in the object's name, ignoring
            // case. A name containing two values' names gets the lower-numbered one.
            while ( i < (int)Game.EOut.Count && !found )
            {
                element = ((Game.EOut)i).ToString();
                if ( name.ToUpperInvariant().Contains( element.ToUpperInvariant() ) )
                {
                    found = true;
                    m_Side = (Game.EOut)i;
                }
                else
                {
                    ++i;
                }
            }
            // When nothing matches, i ends equal to Count, so m_Side keeps its Count value and the
            // error is logged.
            if ( i >= (int)Game.EOut.Count )
            {
                JalbeVio.Logger.Log( "Error", "OutField not correctly initialized" );
            }

			Singleton<SoundManager>.GetInstance( ref m_SoundManager );
        }

        public Vector3 Position
        {
            get
            {
                return transform.position;
            }
        }
        
        public IField Field
        {
            get
            {
                return m_Field;
            }
            set
            {
                m_Field = value;
            }
        }

        public DataTable DataTable
        {
            set
            {
                m_DataTable = value;
            }
        }

        public Game.EOut Side
        {
            get { return m_Side; }
        }
    }
}
