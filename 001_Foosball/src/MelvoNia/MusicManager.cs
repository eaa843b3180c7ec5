using UnityEngine;

using JalbeVio;
using JalbeVio.Pause;
using JalbeVio.Sound;

using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;

namespace MelvoNia
{
    /// <summary>
    /// Plays menu music, and per team a main track, an alternative track and ambience. Switches
    /// from main to alternative once after Music_Intensify.
    /// </summary>
    public class MusicManager : ManagerBase<MusicManager>
    {
        #region Private Fields
        // Sound Manager we will use
        private SoundManager        m_SoundManager  = null;
        // Save Manager to get sound parameters    
        private SaveManager         m_SaveManager   = null;

        // The different audioElement
        AudioElement m_MenuMusic;

        /// <summary>
        /// The alternative track is created idle in EnterInGame and starts only when UpdateSwitch
        /// hands over from main.
        /// </summary>
        AudioElement m_MusicMain;
        AudioElement m_MusicAlt;
        AudioElement m_Ambient;

        /// <summary>
        /// m_MainToAltSwitch is the pending request that UpdateSwitch consumes. m_Switched makes
        /// LetsGetGroovy take effect only once.
        /// </summary>
        bool m_MainToAltSwitch = false;
        bool m_Switched = false;

        // Current team mode (Music is based on this team)
        private ETeam   m_CurrentTeam   = ETeam.Count;

        // Fade duration when switching from main to alternative music and fading in/out sounds
        float m_FadeDuration            = 0.5f; // seconds
        /// <summary>
        /// Also passed as the fade values when the ambient track is played.
        /// </summary>
        float m_FadeDurationAmbient     = 0.2f; // seconds
        
        // At which percentage of the main should we switch
        float m_PercentageToSwitch      = 0.999f;
        #endregion

        #region Private Constructors
        private MusicManager() { }
        #endregion

        #region Public Static Methods
        #region XKSingleton Toolset
        /// <summary>
        /// Use XKSingleton to create instance of this class. (For future type overloading).
        /// </summary>
        public static TalreVia CreateInstance()
        {
            if (SingletonConstructor.ContainsInstance(typeof(MusicManager)))
            {
                return SingletonConstructor.GetInstanceTable(typeof(MusicManager));
            }

            if (!SingletonConstructor.ContainsConstructor(typeof(MusicManager)))
            {
                Logger.Log("Warning", "MusicManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(MusicManager), new SingletonConstructor.Construct(CreateInstance));
            }

            return new MusicManager();
        }
        #endregion
        #endregion

        #region Public Methods
        public override void Initialize()
        {
            base.Initialize();



            // Both managers must be fetched before the volume setup below uses them.
            Singleton<SoundManager>.GetInstance(ref m_SoundManager);
            Singleton<SaveManager >.GetInstance(ref m_SaveManager );



            // Register to event 'music_Intensify'
            Singleton<NotifierManager>.Instance.RegisterDelegate(LetsGetGroovy, EEvent.Music_Intensify);

            // Setup volume
            AudioGroup group = m_SoundManager.GetAudioGroup(SoundConfig.EAudioGroup.Music);
            // Saved volumes must be boxed floats; unboxing another numeric type throws
            // InvalidCastException.
            group.Volume = (float)m_SaveManager.GetValue("MusicVolume");
            group = m_SoundManager.GetAudioGroup(SoundConfig.EAudioGroup.SFX);
            group.Volume = (float)m_SaveManager.GetValue("FxVolume");
            group = m_SoundManager.GetAudioGroup(SoundConfig.EAudioGroup.AmbientFX);
            // AmbientFX follows the FX volume at 60%, e.g. FX 0.5 gives 0.3. SetSoundParameter
            // applies the same rule.
            group.Volume = (float)m_SaveManager.GetValue("FxVolume") * 0.6f;
            group = m_SoundManager.GetAudioGroup(SoundConfig.EAudioGroup.Ambient);
            group.Volume = (float)m_SaveManager.GetValue("AmbientVolume");
            
            // Setup master volume
            m_SoundManager.MasterVolume = (float)m_SaveManager.GetValue("GeneralVolume");

            // Register music/ambient clipsptah to play
            m_SoundManager.AddClipPath("Menu", "Sounds/Music/Menu");

            // Registers keys such as "RollingPlayersMain", "RollingPlayersAlt" and
            // "RollingPlayersAmbient". EnterInGame builds the same keys from m_CurrentTeam. Only
            // teams from RollingPlayers to Granates in enum order get clips.
            for (int i = (int)ETeam.RollingPlayers; i <= (int)ETeam.Granates; ++i)
            {
                m_SoundManager.AddClipPath(((ETeam)i).ToString() +  "Main",     "Sounds/Music/" + (ETeam)i + "_Main");
                m_SoundManager.AddClipPath(((ETeam)i).ToString() +  "Alt",      "Sounds/Music/" + (ETeam)i + "_Alt");
                m_SoundManager.AddClipPath(((ETeam)i).ToString() +  "Ambient",  "Sounds/Ambience/" + (ETeam)i);
            }
        }


        public override void Shutdown()
        {
            base.Shutdown();

            // Unregister to event 'music_Intensify'
            Singleton<NotifierManager>.Instance.UnregisterDelegate(LetsGetGroovy, EEvent.Music_Intensify);
        }




        public override void Update()
        {
            base.Update();

            UpdateSwitch();
        }
        #endregion

        #region Public Audio Methods
        public void EnterInMenu()
        {
            // MENU
            if (m_MenuMusic == null)
            {
                Logger.Log("Sound", "EnterInMenu");
                // Created on first entry and replayed on later entries.
                m_MenuMusic = m_SoundManager.Play("Menu", SoundConfig.EAudioGroup.Music, PauseManager.ELayer.GUI);
            }
            else
            {
                m_SoundManager.Play(m_MenuMusic);
            }

            // GAME
            StopMusic(m_MusicMain);
            StopMusic(m_MusicAlt);
            m_MusicMain = null;
            m_MusicAlt = null;

            // The ambient source is destroyed once its fade-out ends. Clearing the field makes the
            // next EnterInGame create new ambience.
            if(m_Ambient != null)
            {
                m_Ambient.DestroySourceOnStop = true;
                m_SoundManager.FadeOut(m_Ambient, m_FadeDuration);
                m_Ambient = null;
            }

            // SET CURRENT TEAM TO EQUIPE MODE
            m_CurrentTeam = ETeam.Count;
        }


        /// <summary>
        /// When main, alternative and ambient all exist, no track is recreated: the new team only
        /// changes m_CurrentTeam.
        /// </summary>
        public void EnterInGame(ETeam team)
        {
            m_CurrentTeam = team;

            // MENU
            if (m_MenuMusic != null)
            {
                m_SoundManager.FadeOut(m_MenuMusic, m_FadeDuration);
                m_MenuMusic = null;
            }

            // GAME
            // Only change current background if its a background different to current one
            if(m_MusicMain == null || m_MusicAlt == null || m_Ambient == null)
            {
                // Play main music and then fadein
                m_MusicMain = m_SoundManager.Play(m_CurrentTeam + "Main", SoundConfig.EAudioGroup.Music, PauseManager.ELayer.GUI);
                // Fades in only an element that Play actually returned.
                if(m_MusicMain != null)
                {
                    m_SoundManager.FadeIn(m_MusicMain, m_FadeDuration);
                }

                // Get alternative music but don't play it
                m_MusicAlt = m_SoundManager.GetNewAudioElement(m_CurrentTeam + "Alt", SoundConfig.EAudioGroup.Music, PauseManager.ELayer.GUI);

                // Play ambient music and then fadein
                m_Ambient = m_SoundManager.Play(m_CurrentTeam + "Ambient", SoundConfig.EAudioGroup.Ambient, PauseManager.ELayer.GUI, m_FadeDurationAmbient, m_FadeDurationAmbient);
                if(m_Ambient != null)
                {
                    m_SoundManager.FadeIn(m_Ambient, m_FadeDuration);
                }
            }
        }
        #endregion

        #region Private Methods
        void StopMusic(AudioElement elt)
        { 
            if(elt != null)
            {
                // The source is destroyed when the element stops, whether by fade-out or by an
                // immediate stop.
                elt.DestroySourceOnStop = true;

                // Only stop if soud is playing
                if(elt.IsPlaying)
                {
                    m_SoundManager.FadeOut(elt, m_FadeDuration);
                }
                else
                {
                    m_SoundManager.Stop(elt);
                }

                elt = null;
            }
        }


        #region Core Functions
        /// <summary>
        /// Only the first Music_Intensify has an effect, and its arguments are ignored. The actual
        /// switch happens later, in UpdateSwitch.
        /// </summary>
        void LetsGetGroovy(params object[] args)
        {
            // We can't lets get groovy, music has already been switched
            if (m_Switched)
            { return; }

            // We have to switch
            m_Switched = true;
            m_MainToAltSwitch = true;
                
        }


        /// <summary>
        /// Runs every frame. The request stays pending while main or alternative is missing. The
        /// switch happens once main has stopped or reached 99.9% of its clip; with a 120 s clip
        /// that is at 119.88 s.
        /// </summary>
        void UpdateSwitch()
        {
            // We have to switch and both element exists
            if (m_MainToAltSwitch && (m_MusicMain != null) && (m_MusicAlt != null))
            {
                // Main is not playing or we have reached the switching point
                if (!m_MusicMain.IsPlaying || ((m_MusicMain.Time / m_MusicMain.Clip.length) >= m_PercentageToSwitch))
                {
                    // Cleared first so the handover runs only once.
                    m_MainToAltSwitch = false;

                    // Play alt and stop main music
                    m_SoundManager.Play(m_MusicAlt, 0f, 0f, true, true, false);
                    m_SoundManager.Stop(m_MusicMain);
                }
            }
        }
        #endregion


        #region SetParameter
        //=======================================================================================

        /// <summary>
        /// Be sure that key is in this list !
        /// </summary>
        public void SetSoundParameter(string key, float value)
        {
            // Applies the value live without saving it. Unknown keys are ignored. "FxVolume" also
            // sets AmbientFX to 60% of the value.
            AudioGroup group = null;
            switch (key)
            {
                case "GeneralVolume":
                    m_SoundManager.MasterVolume = value;

                    break;
                case "MusicVolume":
                    group = m_SoundManager.GetAudioGroup(SoundConfig.EAudioGroup.Music);
                    group.Volume = value;

                    break;
                case "FxVolume":
                    group = m_SoundManager.GetAudioGroup(SoundConfig.EAudioGroup.SFX);
                    group.Volume = value;
                    group = m_SoundManager.GetAudioGroup(SoundConfig.EAudioGroup.AmbientFX);
                    group.Volume = value * 0.6f;

                    break;
                case "AmbientVolume":
                    group = m_SoundManager.GetAudioGroup(SoundConfig.EAudioGroup.Ambient);
                    group.Volume = value;

                    break;
                default:
                    break;
            }
        }    
        //=======================================================================================
        #endregion
        #endregion
    }
}
