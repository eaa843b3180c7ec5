using System.Collections.Generic;
using UnityEngine;
using JalbeVio.Asset;
using JalbeVio.Pause;
using JalbeVio.Sound;

namespace JalbeVio.GameGeneric
{
    /// <summary>
    /// Base class that holds most of the game's initialization code.
    /// This class must be derived and the virtual/abstract functions overridden/implemented.
    /// It takes care of :
    /// 1) Creating and calling the most important managers.
    /// 2) Initializing the file system taking care of the disparities on different platforms.
    /// 3) Putting them to work by updating them.
    /// 4) Provides the MonoBehaviour callbacks for the game engine and let the update function to subclasses.
    /// 5) Provides shortcuts for development.
    /// </summary>
    public abstract class Main : MonoBehaviourManagerBase<Main>
    {
        // ----- [Define] For the language system
        public SystemLanguage m_ForceLanguage = SystemLanguage.Unknown;
        /// <summary>
        /// Holds the last language applied. Both fields start at Unknown, so nothing is loaded
        /// until a language is picked.
        /// </summary>
        private SystemLanguage m_ForcedLanguage = SystemLanguage.Unknown;

        // ----- [Define] For the demo/full version
        public bool m_Demo = false;

        // ----- [Define] For the save system to know what name to use to save the game
        protected string m_SaveName = "MainSave";

        // ----- [Define] Enables the development shortcuts
        public bool m_DevBuild = false;

        // ----- [Hold/] On all the managers that Main controls
        protected AssetManager m_AssetManager;
        protected ConfigManager m_ConfigManager;
        protected SaveManager m_SaveManager;
        protected CameraManager m_CameraManager;
        protected PhysicManager m_PhysicManager;
        protected PauseManager m_PauseManager;
        protected NotifierManager m_NotifierManager;
        protected SoundManager m_SoundManager;

        // ----- [Hold/Draw] On the main Finite State Machine of the Application
        [SerializeField]
        protected AdvancedFSM.FSM m_Application = new AdvancedFSM.FSM();

        // ----- [Hold/] On all the managers on scene
        protected IManager[] m_Managers;
        protected int m_ManagersCount;

        /// <summary>
        /// Initializes both the scene and main cameras, to be overridden in subclasses.
        /// </summary>
        protected abstract void InitializeCameras();

        /// <summary>
        /// Order matters: log types are enabled before any manager is created, managers exist
        /// before StartApplication, and the forced language loads last.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            m_Application.Name = "Application";
            m_Application.Initialize();
            InitializeLogger();
            InitializeManagers();
            StartApplication();
            ForceLanguage();
        }

        /// <summary>
        /// Managers update in the order CreateManagers added them, then the application FSM.
        /// FixedUpdate and LateUpdate use the same order.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            UpdatePublicData();
            if (m_DevBuild) {
                UpdateDevShortcuts();
            }
            // m_Managers stays null until Start has run InitializeManagers.
            if (m_Managers != null) {
                for (int i = 0; i < m_ManagersCount; i++) {
                    m_Managers[i].Update();
                }
            }
            m_Application.Update();
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if (m_Managers != null) {
                for (int i = 0; i < m_ManagersCount; i++) {
                    m_Managers[i].FixedUpdate();
                }
            }
            m_Application.FixedUpdate();
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            if (m_Managers != null) {
                for (int i = 0; i < m_ManagersCount; i++) {
                    m_Managers[i].LateUpdate();
                }
            }
            m_Application.LateUpdate();
        }

        protected virtual void OnGUI()
        {
            m_Application.OnGUI();
        }

        protected virtual void OnDrawGizmos()
        {
            m_Application.OnDrawGizmos();
        }

        /// <summary>
        /// Only changes the field. The "Demo" entry put in the FSM exchange table at start holds a
        /// copied bool and keeps the old value.
        /// </summary>
        public static bool Demo {
            get { return Instance.m_Demo; }
            set { Instance.m_Demo = value; }
        }

        // --------------------------------------------------------
        // Functions to initialize the core managers (on scene and static)

        /// <summary>
        /// Puts a reference to the <see cref="AssetManager"/> and configure it if needed.
        /// </summary>
        /// <param name="mgrLst">The list to append the manager to if valid.</param>
        protected void InitializeAssetManager(List<IManager> mgrLst)
        {
            // The asset manager is never added to mgrLst, so Main does not update it and
            // ClearManagers does not clear it; the same holds for the config manager.
            AssetManager.GetInstance(ref m_AssetManager);
            if (m_AssetManager.IsValid("AssetManager")) {
                // Overrides of InitializeAssetManagerFolders must keep the Save folder, which sits
                // under Unity's per-platform persistentDataPath.
                InitializeAssetManagerFolders();
            }
        }

        /// <summary>
        /// Puts a reference to the <see cref="ConfigManager"/> and configure it if needed.
        /// </summary>
        /// <param name="mgrLst">The list to append the manager to if valid.</param>
        protected void InitializeConfigManager(List<IManager> mgrLst)
        {
            ConfigManager.GetInstance(ref m_ConfigManager);
            if (m_ConfigManager.IsValid("ConfigManager")) {
                RegisterConfigFiles();
            }
        }

        /// <summary>
        /// Puts a reference to the <see cref="SaveManager"/> and load the main save.
        /// </summary>
        /// <param name="mgrLst">The list to append the manager to if valid.</param>
        protected void InitializeSaveManager(List<IManager> mgrLst)
        {
            SaveManager.GetInstance(ref m_SaveManager);
            if (m_SaveManager.IsValid("SaveManager")) {
                // The save name and pattern entries must be set before CreateMainSave.
                // OnLoadMainSave runs only when the save manager is valid.
                m_SaveManager.MainSaveName = m_SaveName;
                InitializeSavePattern();
                m_SaveManager.CreateMainSave();
                mgrLst.Add(m_SaveManager);

                // additional save load callback
                OnLoadMainSave();
            }
        }

        /// <summary>
        /// Puts a reference to the <see cref="PhysicManager"/>.
        /// </summary>
        /// <param name="mgrLst">The list to append the manager to if valid.</param>
        protected void InitializePhysicManager(List<IManager> mgrLst)
        {
            PhysicManager.GetInstance(ref m_PhysicManager);
            if (m_PhysicManager.IsValid("PhysicManager")) {
                mgrLst.Add(m_PhysicManager);
            }
        }

        /// <summary>
        /// Puts a reference to the <see cref="PauseManager"/>.
        /// </summary>
        /// <param name="mgrLst">The list to append the manager to if valid.</param>
        protected void InitializePauseManager(List<IManager> mgrLst)
        {
            PauseManager.GetInstance(ref m_PauseManager);
            if (m_PauseManager.IsValid("PauseManager")) {
                mgrLst.Add(m_PauseManager);
            }
        }

        /// <summary>
        /// Creates the instance of the <see cref="CoroutineManager"/> and append it to the list if valid.
        /// </summary>
        /// <param name="mgrLst">The list to append the manager to if valid.</param>
        protected void InitializeCoroutineManager(List<IManager> mgrLst)
        {
            CoroutineManager coroMgr = null;
            CoroutineManager.GetInstance(ref coroMgr);
            if (coroMgr.IsValid("CoroutineManager")) {
                mgrLst.Add(coroMgr);
            }
        }

        /// <summary>
        /// Puts a reference to the <see cref="SoundManager"/>.
        /// </summary>
        /// <param name="mgrLst">The list to append the manager to if valid.</param>
        protected void InitializeSoundManager(List<IManager> mgrLst)
        {
            SoundManager.GetInstance(ref m_SoundManager);
            if (m_SoundManager.IsValid("SoundManager")) {
                mgrLst.Add(m_SoundManager);
            }
        }

        /// <summary>
        /// Puts a reference to the <see cref="NotifierManager"/>.
        /// </summary>
        /// <param name="mgrLst">The list to append the manager to if valid.</param>
        protected void InitializeNotifierManager(List<IManager> mgrLst)
        {
            NotifierManager.GetInstance(ref m_NotifierManager);
            if (m_NotifierManager.IsValid("NotifierManager")) {
                mgrLst.Add(m_NotifierManager);
            }
        }

        /// <summary>
        /// Creates the instance of the <see cref="MeshMergerManager"/> and append it to the list if valid.
        /// </summary>
        /// <param name="mgrLst">The list to append the manager to if valid.</param>
        protected void InitializeMeshMergerManager(List<IManager> mgrLst)
        {
            MeshMergerManager meshMgr = null;
            MeshMergerManager.GetInstance(ref meshMgr);
            if (meshMgr.IsValid("MeshMergerManager")) {
                mgrLst.Add(meshMgr);
            }
        }

        /// <summary>
        /// Puts a reference to the <see cref="CameraManager"/> and initialize the cameras.
        /// </summary>
        /// <param name="mgrLst">The list to append the manager to if valid.</param>
        protected void InitializeCameraManager(List<IManager> mgrLst)
        {
            CameraManager.GetInstance(ref m_CameraManager);
            if (m_CameraManager.IsValid("CameraManager")) {
                // Subclass cameras are set up before the manager joins the update list.
                InitializeCameras();
                mgrLst.Add(m_CameraManager);
            }
        }

        // --------------------------------------------------------
        // Internal functions to manage the core managers

        /// <summary>
        /// Initialize all the individual managers.
        /// </summary>
        private void InitializeManagers()
        {
            // The count is fixed here, so managers created later are not updated by Main.
            List<IManager> mgrLst = new List<IManager>();
            CreateManagers(mgrLst);
            m_Managers = mgrLst.ToArray();
            m_ManagersCount = mgrLst.Count;
        }

        /// <summary>
        /// Proceeds to update public data and check that it has been modified.
        /// </summary>
        private void UpdatePublicData()
        {
            // In the editor the language field is checked every frame, so inspector changes apply
            // live; in builds it is checked only at Start.
            if (UnityEngine.Application.isEditor) {
                // update language
                ForceLanguage();
            }
        }

        /// <summary>
        /// Update the translate file to the forced value.
        /// </summary>
        private void ForceLanguage()
        {
            // test for language forcing
            if (m_ForceLanguage != m_ForcedLanguage) {
                // Reloads only when the field differs from the last applied value, so an unchanged
                // setting costs nothing per frame.
                Localization.LoadLanguage(m_ForceLanguage);
                m_ForcedLanguage = m_ForceLanguage;
            }
        }

        /// <summary>
        /// Sets the default options of the application FSM.
        /// </summary>
        protected virtual void SetApplicationDefaultApplicationOptions()
        {
            m_Application.SetDefaultOption(AdvancedFSM.FSM.EQueue.Push);
            m_Application.SetDefaultOption(AdvancedFSM.FSM.EStack.Clear);
            m_Application.SetDefaultOption(AdvancedFSM.FSM.EExit.DoNothing);
        }

        // -------------------------------------------------
        // Callbacks on Main for specific game initialization

        protected virtual void StartApplication()
        {
            AdvancedFSM.FSM.ExchangeTable.Add("Demo", m_Demo);
        }

        /// <summary>
        /// Overrides replace these defaults entirely unless they call base.
        /// </summary>
        protected virtual void InitializeLogger()
        {
            // Defines Debug and Log modes
            Logger.EnableLogType("Error", true);
            Logger.EnableLogType("Warning", true);
            Logger.EnableLogType("Debug", true);
            Logger.EnableLogType("Game", true);
            Logger.EnableLogType("Save", true);
        }

        /// <summary>
        /// Callback called last at initialization to know when to setup the main save.
        /// </summary>
        protected virtual void OnLoadMainSave()
        {
            
        }

        /// <summary>
        /// Creates every important manager.
        /// To be overridden for subclasses to create game specific managers.
        /// </summary>
        protected virtual void CreateManagers(List<IManager> mgrLst)
        {
            // mgrLst becomes m_Managers, so this order is also the per-frame update order.
            // Overrides that call base add their own managers after these.
            InitializeAssetManager(mgrLst);
            InitializeConfigManager(mgrLst);
            InitializeSaveManager(mgrLst);
            InitializePhysicManager(mgrLst);
            InitializePauseManager(mgrLst);
            InitializeCoroutineManager(mgrLst);
            InitializeNotifierManager(mgrLst);
            InitializeSoundManager(mgrLst);
            InitializeCameraManager(mgrLst);
        }

        /// <summary>
        /// Initializes the file system to have a known set of directories where to find and save disk files depending on the platform.
        /// To be overridden for subclasses to add or modify predefined folders.
        /// </summary>
        protected virtual void InitializeAssetManagerFolders()
        {
            // The Save folder is mandatory
            m_AssetManager.AddFolder("Save", UnityEngine.Application.persistentDataPath);
        }

        /// <summary>
        /// Initializes the savedata most basic values.
        /// To be overridden for subclasses to add the game specific savedata initialization.
        /// </summary>
        protected virtual void InitializeSavePattern()
        {
            m_SaveManager.AddPatternEntry("SoundVolume", 0.5f);
            m_SaveManager.AddPatternEntry("MusicVolume", 0.5f);
            m_SaveManager.AddPatternEntry("FxVolume", 0.5f);
        }

        /// <summary>
        /// Registers every config file that is going to be loaded at start.
        /// To be overridden for subclasses to add specific ConfigFiles into the <see cref="ConfigManager"/>
        /// </summary>
        protected virtual void RegisterConfigFiles()
        {
        }

        /// <summary>
        /// Updates shortcuts for developers, can be overridden for subclasses to have new shortcuts.
        /// </summary>
        protected virtual void UpdateDevShortcuts()
        {
            // Debug
            if (Input.GetKey(KeyCode.H)) {
                // Holding H and pressing G toggles the 2D culling mask. This runs only when
                // m_DevBuild is set.
                if (Input.GetKeyDown(KeyCode.G)) {
                    if (m_CameraManager.IsValid("CameraManager")) {
                        if (m_CameraManager.ShouldRevertCullingMask2D()) {
                            m_CameraManager.RevertCullingMask2D();
                        }
                        else {
                            m_CameraManager.ChangeCullingMask2D(0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears most of the managers that needs to be.
        /// </summary>
        public static void ClearManagers()
        {
            // Must run after Start: before InitializeManagers, m_Managers is null and the loop
            // throws.
            foreach (IManager mgr in Instance.m_Managers) {
                mgr.Clear();
            }
        }

        /// <summary>
        /// Getter for the FSM of the application.
        /// </summary>
        public AdvancedFSM.FSM Fsm {
            // Reads the singleton's FSM, not necessarily this object's.
            get { return Instance.m_Application; }
        }
    }
}
