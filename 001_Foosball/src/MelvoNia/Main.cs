/*
 * Boots and drives the game from one persistent MonoBehaviour. Awake adjusts anti-aliasing,
 * installs a type resolver, and either enables Steamworks or removes its scene object, depending
 * on the connection mode. Start then sets up logging, fills the singleton creator table, and
 * creates the managers in a fixed order into m_Managers. After that it loads the localization
 * charset and builds the view and GUI state machines. Every frame the registered managers are
 * ticked in creation order ahead of the view state machine, while static helpers supply the
 * default save pattern, cursor control and a dev-build query.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using JalbeVio;
using JalbeVio.Pause;
using JalbeVio.Asset;
using JalbeVio.XKInput;
using static MelvoNia.Constants.Game;
using MelvoNia.View;
using MelvoNia.Config;
using Sports.Ai;
using Sports.Camera;
using Sports.Game;
using Sports.View;
using Gui;
using JalbeVio.Sound;
using CameraManager = Sports.Camera.CameraManager;

namespace MelvoNia
{
    /// <summary>
    /// Each lifecycle override calls its base method before its own work. The static members reach
    /// the running object through MonoBehaviourPersistantSingleton&lt;Main&gt;.Instance, so they
    /// need that instance to exist.
    /// </summary>
    public class Main : MonoBehaviourManagerBase<Main>
    {
        /// <summary>
        /// Build version text. It plays no part in save compatibility, which s_SaveVersion alone
        /// decides at startup.
        /// </summary>
        public const string c_GameVersion = "1.3";
        /// <summary>
        /// Selects the startup path. Steam enables Steamworks in Awake and opens on the splash.
        /// Zennetro destroys the Steamworks scene object and, outside demo builds, opens through
        /// the ZennetroCore connection view. Count (value 2) is an end marker; InitializeViewFSM
        /// sends it to the splash through its default branch.
        /// </summary>
        public enum ConnectionMode 
        {
            Zennetro = 0,
            Steam,
            Count
        }

        #region Variables
        /// <summary>
        /// Save layout version. It is written into every new save pattern as CurrentSaveVersion and
        /// compared with the stored value at startup. A save holding 8 while this is 9 is deleted,
        /// so raising this number discards every existing main save.
        /// </summary>
        static private int s_SaveVersion = 9;
        /// <summary>
        /// Used as the registered name, the current-save name, the MainSaveName and the DeleteSave
        /// argument; all four uses must agree.
        /// </summary>
        public const string c_MainSave = "SolleriaGlobalParameters";
        /// <summary>
        /// Inspector switch that deletes the main save on every startup, whatever version it holds.
        /// </summary>
        public bool m_DeleteSaves = false;

        /// <summary>
        /// Read in Awake and again in InitializeViewFSM, so it must be set before the object wakes.
        /// </summary>
        public ConnectionMode m_ConnectionMode = ConnectionMode.Zennetro;
        /// <summary>
        /// Copied to LockTableManager.IsDemoVersion. In Zennetro mode it also sends startup
        /// straight to the splash instead of creating the connection object.
        /// </summary>
        public bool m_Demo = false;
        /// <summary>
        /// Gates the H+G dev shortcut each frame and is the value IsDevBuild reports.
        /// </summary>
        public bool m_DevBuild = false;
        /// <summary>
        /// Edge latch for the unlock key chord. It is cleared when the chord fires and set again
        /// once any of its keys is released, so holding the keys triggers the unlock only once.
        /// </summary>
        private bool m_CanUseCheat = true;


        #region Managers
        /// <summary>
        /// Each manager field is filled in Start by Singleton&lt;T&gt;.GetInstance, so it is null
        /// until then. Being set does not by itself mean the manager joined m_Managers, since that
        /// depends on its IsValid check.
        /// </summary>
        CoroutineManager m_CoroutineManager = null;
        PhysicManager m_PhysicManager = null;
        NotifierManager m_NotifierManager = null;
        MeshMergerManager m_MeshMergerManager = null;
        AssetManager m_AssetManager = null;
        SaveManager m_SaveManager = null;
        PauseManager m_PauseManager = null;
        InputManager m_InputManager = null;
        ConfigManager m_ConfigManager = null;
        CameraManager m_CameraManager = null;
        AiManager m_AiManager = null;
        WindManager m_WindManager = null;
        GameFactorySet m_GameFactorySet = null;

        LockTableManager m_LockTableManager = null;
        SoundManager m_SoundManager = null;
        MusicManager m_MusicManager = null;
        GuiManager m_GuiManager = null;

        /// <summary>
        /// Managers in the order their Initialize methods added them, which is also the order of
        /// every Update, FixedUpdate, LateUpdate and Clear pass. m_ManagersCount caches the array
        /// length for the per-frame loops.
        /// </summary>
        private IManager[] m_Managers = null;
        private int m_ManagersCount = 0;
        #endregion


        #region FSM
        /// <summary>
        /// Created in InitializeViewFSM and ticked from Update, FixedUpdate and LateUpdate.
        /// </summary>
        private ViewFSM m_ViewFSM = null;
        /// <summary>
        /// Taken from GuiManager in InitializeGuiFSM and linked to m_ViewFSM; this class ticks it
        /// only from FixedUpdate.
        /// </summary>
        private GuiFSM m_GuiFSM = null;
        #endregion
        #endregion
        #region Functions


        #region Awake
        protected override void Awake ()
        {
            base.Awake();
            // On desktop devices whose graphics vendor string contains the checked substring,
            // multisample anti-aliasing is forced to 2 samples, overriding the active quality
            // level's value.
            if (SystemInfo.deviceType == DeviceType.Desktop && SystemInfo.graphicsDeviceVendor.Contains("ATI"))
            {
                QualitySettings.antiAliasing = 2;
            }
            // From here on, Misc resolves names through GetTypeFromName, which drops any assembly
            // part after the first comma.
            Misc.TypeGetter = new Misc.GetTypeDlg(GetTypeFromName);
            // Steam mode only raises the flag. Any other mode destroys the scene object named
            // Steamworks if one is found. GameObject.Find sees only active objects, so an inactive
            // one stays in place.
            if(m_ConnectionMode == ConnectionMode.Steam)
            {
                Steamworks.IsEnabled = true;
            }
            else
            {
                GameObject steamworkPrefab = GameObject.Find("Steamworks");
                if(steamworkPrefab != null)
                {
                    Destroy(steamworkPrefab);
                }
            }
        }
        #endregion

        #region Start
        /// <summary>
        /// Order matters here. Managers must exist before localization, which loads through
        /// m_AssetManager. The view state machine must exist before the GUI one, which is handed
        /// m_ViewFSM.
        /// </summary>
        protected override void Start () {
            base.Start();

            // This runs before InitializeManagers, where the save pattern's Langage default is
            // read from Localization.GetLanguage(). InitializeViewFSM later loads whichever
            // language the save holds.
            if(Application.systemLanguage == SystemLanguage.Spanish)
            {
                Localization.LoadLanguage("NeutroSpanish");
            }

            InitializeLogger();

            InitializeManagers();
            InitializeLocalization();
            
            InitializeViewFSM();
            InitializeGuiFSM();
        }
        #endregion

        #region Update
        /// <summary>
        /// Per frame: dev shortcuts when m_DevBuild is set, then each registered manager, then the
        /// view state machine, then the unlock chord check.
        /// </summary>
        protected override void Update () {
            base.Update();

            UpdatePublicData();
            if(m_DevBuild)
            {
                UpdateDevShortcuts();
            }

            // m_Managers stays null until InitializeManagers builds it, so any tick before that
            // skips the loop.
            if (m_Managers != null)
            {
                for (int i = 0; i < m_ManagersCount; i++)
                {
                    m_Managers[i].Update();
                }
            }
            if (m_ViewFSM != null)
            {
                m_ViewFSM.Update();
            }
            UpdateCheatCodes();
        }
        #endregion

        #region FixedUpdate
        /// <summary>
        /// Managers tick first, then the view state machine, then the GUI state machine. This is
        /// the only place this class ticks m_GuiFSM.
        /// </summary>
        protected override void FixedUpdate() {
            base.FixedUpdate();
            if (m_Managers != null)
            {
                for (int i = 0; i < m_ManagersCount; i++)
                {
                    m_Managers[i].FixedUpdate();
                }
            }
            if (m_ViewFSM != null)
            {
                m_ViewFSM.FixedUpdate();
            }
            if (m_GuiFSM != null)
            {
                m_GuiFSM.FixedUpdate();
            }
        }
        #endregion
        #region LateUpdate
        /// <summary>
        /// Keeps the same manager-then-view order as Update, without the input checks.
        /// </summary>
        protected override void LateUpdate () {
            base.LateUpdate();

            if (m_Managers != null)
            {
                for (int i = 0; i < m_ManagersCount; i++)
                {
                    m_Managers[i].LateUpdate();
                }
            }
            
            if (m_ViewFSM != null)
            {
                m_ViewFSM.LateUpdate();
            }
        }
        #endregion

        #region Init & Uninit


        #region Logger
        void InitializeLogger()
        {
            Logger.SetProjectName("Foosball Solleria Mundial");
            // Error and warning output follow the debug component's flags, and the Config category
            // is always switched off.
            Logger.EnableLogType("Error", DebugComponent_Log.ErrorLogEnabled);
            Logger.EnableLogType("Warning", DebugComponent_Log.WarningLogEnabled);
            Logger.EnableLogType("Config", false);
        }
        #endregion

        #region Managers
        /// <summary>
        /// Order constraints: AssetManager comes first, so later steps can load resources.
        /// LockTableManager must precede SaveManager, because InitializeSaveManager calls
        /// m_LockTableManager.LoadLockTable() and AddPatternEntries reads
        /// Singleton&lt;LockTableManager&gt;.Instance. GuiManager must exist before
        /// InitializeGuiFSM. The list order also becomes the tick order.
        /// </summary>
        void InitializeManagers()
        {
            // The controller is reparented under the MelvoNiaSystems root, the same root
            // that InitializeViewFSM later looks up for the connection object.
            transform.parent = Finder.FindRoot("MelvoNiaSystems");
            List<IManager> mgrLst = new List<IManager>();

            // The creator table is filled before the first Singleton lookup below.
            InitializeManagerTables();
            InitializeAssetManager(mgrLst);
            InitializeConfigManager(mgrLst);
            InitializeLockTableManager(mgrLst);
            InitializeSaveManager(mgrLst);
            InitializePauseManager(mgrLst);
            InitializeCoroutineManager(mgrLst);
            InitializePhysicManager(mgrLst);
            InitializeCameraManager(mgrLst);
            InitializeNotifierManager(mgrLst);
            InitializeMeshMergerManager(mgrLst);
            InitializeInputManager(mgrLst);
            InitializeAiManager(mgrLst);
            InitializeWindManager(mgrLst);
            InitializeGameFactorySet(mgrLst);
            InitializeGuiManager(mgrLst);
            InitializeSoundManager(mgrLst);
            InitializeMusicManager(mgrLst);
            
            // Only managers that passed their IsValid check are in the list, so the array can hold
            // fewer than the seventeen attempted.
            m_Managers = mgrLst.ToArray();
            m_ManagersCount = mgrLst.Count;
        }

        /// <summary>
        /// Maps each type to its own CreateInstance delegate through
        /// SingletonConstructor.PushCreatorTable. The entries cover eight core managers, six game
        /// factories, three rules managers, and per-game avatar decorator builders and observation
        /// events. Asset, config, save, pause, coroutine, physics, notifier, mesh-merger and wind
        /// managers are not pushed here.
        /// </summary>
        void InitializeManagerTables()
        {
            SingletonConstructor.PushCreatorTable(typeof(InputManager), new SingletonConstructor.Construct(InputManager.CreateInstance));
            SingletonConstructor.PushCreatorTable(typeof(LockTableManager), new SingletonConstructor.Construct(LockTableManager.CreateInstance));
            SingletonConstructor.PushCreatorTable(typeof(AiManager), new SingletonConstructor.Construct(AiManager.CreateInstance));
            SingletonConstructor.PushCreatorTable(typeof(GuiManager), new SingletonConstructor.Construct(GuiManager.CreateInstance));
            SingletonConstructor.PushCreatorTable(typeof(SoundManager), new SingletonConstructor.Construct(SoundManager.CreateInstance));
            SingletonConstructor.PushCreatorTable(typeof(MusicManager), new SingletonConstructor.Construct(MusicManager.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(CameraManager), new SingletonConstructor.Construct(CameraManager.CreateInstance));
            SingletonConstructor.PushCreatorTable(typeof(GameFactorySet), new SingletonConstructor.Construct(GameFactorySet.CreateInstance));

            // Each of the six factories that InitializeGameFactorySet later reads through
            // Singleton<...>.Instance has its creator pushed here.
            SingletonConstructor.PushCreatorTable(typeof(Foosball.Game.GameFactory), new SingletonConstructor.Construct(Foosball.Game.GameFactory.CreateInstance));
            SingletonConstructor.PushCreatorTable(typeof(PassToTen.Game.GameFactory), new SingletonConstructor.Construct(PassToTen.Game.GameFactory.CreateInstance));
            SingletonConstructor.PushCreatorTable(typeof(Futvolley.Game.GameFactory), new SingletonConstructor.Construct(Futvolley.Game.GameFactory.CreateInstance));
            SingletonConstructor.PushCreatorTable(typeof(Jokgu.Game.GameFactory), new SingletonConstructor.Construct(Jokgu.Game.GameFactory.CreateInstance));
            SingletonConstructor.PushCreatorTable(typeof(PanYQueso.Game.GameFactory), new SingletonConstructor.Construct(PanYQueso.Game.GameFactory.CreateInstance));
            SingletonConstructor.PushCreatorTable(typeof(Metegol.Game.GameFactory), new SingletonConstructor.Construct(Metegol.Game.GameFactory.CreateInstance));

			// Only three of the games have a rules manager entry: Foosball, PassToTen and Metegol.
			SingletonConstructor.PushCreatorTable(typeof(Foosball.Rules.RulesManager), new SingletonConstructor.Construct(Foosball.Rules.RulesManager.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Rules.RulesManager), new SingletonConstructor.Construct(PassToTen.Rules.RulesManager.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Rules.RulesManager), new SingletonConstructor.Construct(Metegol.Rules.RulesManager.CreateInstance));

			// Avatar Decorator

			SingletonConstructor.PushCreatorTable(typeof(Foosball.Avatar.AvatarDecoratorGranatesSS.Builder), new SingletonConstructor.Construct(Foosball.Avatar.AvatarDecoratorGranatesSS.Builder.CreateInstance));
			// Foosball pushes eight SS builders and eight Dribble builders, one per team look,
			// followed by goalkeeper and head-look builders.
			SingletonConstructor.PushCreatorTable(typeof(Foosball.Avatar.AvatarDecoratorTannedsSS.Builder), new SingletonConstructor.Construct(Foosball.Avatar.AvatarDecoratorTannedsSS.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Foosball.Avatar.AvatarDecoratorEasternIceCubesSS.Builder), new SingletonConstructor.Construct(Foosball.Avatar.AvatarDecoratorEasternIceCubesSS.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Foosball.Avatar.AvatarDecoratorUnibrowniesSS.Builder), new SingletonConstructor.Construct(Foosball.Avatar.AvatarDecoratorUnibrowniesSS.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Foosball.Avatar.AvatarDecoratorPinkGangSS.Builder), new SingletonConstructor.Construct(Foosball.Avatar.AvatarDecoratorPinkGangSS.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Foosball.Avatar.AvatarDecoratorStrippedSS.Builder), new SingletonConstructor.Construct(Foosball.Avatar.AvatarDecoratorStrippedSS.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Foosball.Avatar.AvatarDecoratorRollingPlayersSS.Builder), new SingletonConstructor.Construct(Foosball.Avatar.AvatarDecoratorRollingPlayersSS.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Foosball.Avatar.AvatarDecoratorIntentionalFoolersSS.Builder), new SingletonConstructor.Construct(Foosball.Avatar.AvatarDecoratorIntentionalFoolersSS.Builder.CreateInstance));

			SingletonConstructor.PushCreatorTable(typeof(Foosball.Avatar.AvatarDecoratorGranatesDribble.Builder), new SingletonConstructor.Construct(Foosball.Avatar.AvatarDecoratorGranatesDribble.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Foosball.Avatar.AvatarDecoratorTannedsDribble.Builder), new SingletonConstructor.Construct(Foosball.Avatar.AvatarDecoratorTannedsDribble.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Foosball.Avatar.AvatarDecoratorEasternIceCubesDribble.Builder), new SingletonConstructor.Construct(Foosball.Avatar.AvatarDecoratorEasternIceCubesDribble.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Foosball.Avatar.AvatarDecoratorUnibrowniesDribble.Builder), new SingletonConstructor.Construct(Foosball.Avatar.AvatarDecoratorUnibrowniesDribble.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Foosball.Avatar.AvatarDecoratorPinkGangDribble.Builder), new SingletonConstructor.Construct(Foosball.Avatar.AvatarDecoratorPinkGangDribble.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Foosball.Avatar.AvatarDecoratorStrippedDribble.Builder), new SingletonConstructor.Construct(Foosball.Avatar.AvatarDecoratorStrippedDribble.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Foosball.Avatar.AvatarDecoratorRollingPlayersDribble.Builder), new SingletonConstructor.Construct(Foosball.Avatar.AvatarDecoratorRollingPlayersDribble.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Foosball.Avatar.AvatarDecoratorIntentionalFoolersDribble.Builder), new SingletonConstructor.Construct(Foosball.Avatar.AvatarDecoratorIntentionalFoolersDribble.Builder.CreateInstance));

			SingletonConstructor.PushCreatorTable(typeof(Foosball.Avatar.AvatarDecoratorGoalkeeper.Builder), new SingletonConstructor.Construct(Foosball.Avatar.AvatarDecoratorGoalkeeper.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Foosball.Avatar.AvatarDecoratorHeadLook.Builder), new SingletonConstructor.Construct(Foosball.Avatar.AvatarDecoratorHeadLook.Builder.CreateInstance));

			// Each of the three games with decorators also pushes the same four observation event
			// types, one set per namespace.
			SingletonConstructor.PushCreatorTable(typeof(Foosball.Observation.ActionResultEvent), new SingletonConstructor.Construct(Foosball.Observation.ActionResultEvent.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Foosball.Observation.CatchBallEvent), new SingletonConstructor.Construct(Foosball.Observation.CatchBallEvent.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Foosball.Observation.ActorChangeOwnerEvent), new SingletonConstructor.Construct(Foosball.Observation.ActorChangeOwnerEvent.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Foosball.Observation.AvatarActionEvent), new SingletonConstructor.Construct(Foosball.Observation.AvatarActionEvent.CreateInstance));
			
			// PassToTen mirrors Foosball's sixteen team builders but adds only a head-look
			// builder, with no goalkeeper builder.
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Avatar.AvatarDecoratorGranatesSS.Builder), new SingletonConstructor.Construct(PassToTen.Avatar.AvatarDecoratorGranatesSS.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Avatar.AvatarDecoratorTannedsSS.Builder), new SingletonConstructor.Construct(PassToTen.Avatar.AvatarDecoratorTannedsSS.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Avatar.AvatarDecoratorEasternIceCubesSS.Builder), new SingletonConstructor.Construct(PassToTen.Avatar.AvatarDecoratorEasternIceCubesSS.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Avatar.AvatarDecoratorUnibrowniesSS.Builder), new SingletonConstructor.Construct(PassToTen.Avatar.AvatarDecoratorUnibrowniesSS.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Avatar.AvatarDecoratorPinkGangSS.Builder), new SingletonConstructor.Construct(PassToTen.Avatar.AvatarDecoratorPinkGangSS.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Avatar.AvatarDecoratorStrippedSS.Builder), new SingletonConstructor.Construct(PassToTen.Avatar.AvatarDecoratorStrippedSS.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Avatar.AvatarDecoratorRollingPlayersSS.Builder), new SingletonConstructor.Construct(PassToTen.Avatar.AvatarDecoratorRollingPlayersSS.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Avatar.AvatarDecoratorIntentionalFoolersSS.Builder), new SingletonConstructor.Construct(PassToTen.Avatar.AvatarDecoratorIntentionalFoolersSS.Builder.CreateInstance));
			
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Avatar.AvatarDecoratorGranatesDribble.Builder), new SingletonConstructor.Construct(PassToTen.Avatar.AvatarDecoratorGranatesDribble.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Avatar.AvatarDecoratorTannedsDribble.Builder), new SingletonConstructor.Construct(PassToTen.Avatar.AvatarDecoratorTannedsDribble.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Avatar.AvatarDecoratorEasternIceCubesDribble.Builder), new SingletonConstructor.Construct(PassToTen.Avatar.AvatarDecoratorEasternIceCubesDribble.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Avatar.AvatarDecoratorUnibrowniesDribble.Builder), new SingletonConstructor.Construct(PassToTen.Avatar.AvatarDecoratorUnibrowniesDribble.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Avatar.AvatarDecoratorPinkGangDribble.Builder), new SingletonConstructor.Construct(PassToTen.Avatar.AvatarDecoratorPinkGangDribble.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Avatar.AvatarDecoratorStrippedDribble.Builder), new SingletonConstructor.Construct(PassToTen.Avatar.AvatarDecoratorStrippedDribble.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Avatar.AvatarDecoratorRollingPlayersDribble.Builder), new SingletonConstructor.Construct(PassToTen.Avatar.AvatarDecoratorRollingPlayersDribble.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Avatar.AvatarDecoratorIntentionalFoolersDribble.Builder), new SingletonConstructor.Construct(PassToTen.Avatar.AvatarDecoratorIntentionalFoolersDribble.Builder.CreateInstance));
			
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Avatar.AvatarDecoratorHeadLook.Builder), new SingletonConstructor.Construct(PassToTen.Avatar.AvatarDecoratorHeadLook.Builder.CreateInstance));
			
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Observation.ActionResultEvent), new SingletonConstructor.Construct(PassToTen.Observation.ActionResultEvent.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Observation.CatchBallEvent), new SingletonConstructor.Construct(PassToTen.Observation.CatchBallEvent.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Observation.ActorChangeOwnerEvent), new SingletonConstructor.Construct(PassToTen.Observation.ActorChangeOwnerEvent.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(PassToTen.Observation.AvatarActionEvent), new SingletonConstructor.Construct(PassToTen.Observation.AvatarActionEvent.CreateInstance));
			
			// Metegol mirrors Foosball, ending with both head-look and goalkeeper builders.
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Avatar.AvatarDecoratorGranatesSS.Builder), new SingletonConstructor.Construct(Metegol.Avatar.AvatarDecoratorGranatesSS.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Avatar.AvatarDecoratorTannedsSS.Builder), new SingletonConstructor.Construct(Metegol.Avatar.AvatarDecoratorTannedsSS.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Avatar.AvatarDecoratorEasternIceCubesSS.Builder), new SingletonConstructor.Construct(Metegol.Avatar.AvatarDecoratorEasternIceCubesSS.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Avatar.AvatarDecoratorUnibrowniesSS.Builder), new SingletonConstructor.Construct(Metegol.Avatar.AvatarDecoratorUnibrowniesSS.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Avatar.AvatarDecoratorPinkGangSS.Builder), new SingletonConstructor.Construct(Metegol.Avatar.AvatarDecoratorPinkGangSS.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Avatar.AvatarDecoratorStrippedSS.Builder), new SingletonConstructor.Construct(Metegol.Avatar.AvatarDecoratorStrippedSS.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Avatar.AvatarDecoratorRollingPlayersSS.Builder), new SingletonConstructor.Construct(Metegol.Avatar.AvatarDecoratorRollingPlayersSS.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Avatar.AvatarDecoratorIntentionalFoolersSS.Builder), new SingletonConstructor.Construct(Metegol.Avatar.AvatarDecoratorIntentionalFoolersSS.Builder.CreateInstance));
			
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Avatar.AvatarDecoratorGranatesDribble.Builder), new SingletonConstructor.Construct(Metegol.Avatar.AvatarDecoratorGranatesDribble.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Avatar.AvatarDecoratorTannedsDribble.Builder), new SingletonConstructor.Construct(Metegol.Avatar.AvatarDecoratorTannedsDribble.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Avatar.AvatarDecoratorEasternIceCubesDribble.Builder), new SingletonConstructor.Construct(Metegol.Avatar.AvatarDecoratorEasternIceCubesDribble.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Avatar.AvatarDecoratorUnibrowniesDribble.Builder), new SingletonConstructor.Construct(Metegol.Avatar.AvatarDecoratorUnibrowniesDribble.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Avatar.AvatarDecoratorPinkGangDribble.Builder), new SingletonConstructor.Construct(Metegol.Avatar.AvatarDecoratorPinkGangDribble.Builder.CreateInstance));
		    SingletonConstructor.PushCreatorTable(typeof(Metegol.Avatar.AvatarDecoratorStrippedDribble.Builder), new SingletonConstructor.Construct(Metegol.Avatar.AvatarDecoratorStrippedDribble.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Avatar.AvatarDecoratorRollingPlayersDribble.Builder), new SingletonConstructor.Construct(Metegol.Avatar.AvatarDecoratorRollingPlayersDribble.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Avatar.AvatarDecoratorIntentionalFoolersDribble.Builder), new SingletonConstructor.Construct(Metegol.Avatar.AvatarDecoratorIntentionalFoolersDribble.Builder.CreateInstance));
			
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Avatar.AvatarDecoratorHeadLook.Builder), new SingletonConstructor.Construct(Metegol.Avatar.AvatarDecoratorHeadLook.Builder.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Avatar.AvatarDecoratorGoalkeeper.Builder), new SingletonConstructor.Construct(Metegol.Avatar.AvatarDecoratorGoalkeeper.Builder.CreateInstance));
			
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Observation.ActionResultEvent), new SingletonConstructor.Construct(Metegol.Observation.ActionResultEvent.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Observation.CatchBallEvent), new SingletonConstructor.Construct(Metegol.Observation.CatchBallEvent.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Observation.ActorChangeOwnerEvent), new SingletonConstructor.Construct(Metegol.Observation.ActorChangeOwnerEvent.CreateInstance));
			SingletonConstructor.PushCreatorTable(typeof(Metegol.Observation.AvatarActionEvent), new SingletonConstructor.Construct(Metegol.Observation.AvatarActionEvent.CreateInstance));
		}

        void InitializeAssetManager(List<IManager> mgrLst)
        {
            // The asset manager is first in the list, so it ticks before every other manager.
            Singleton<AssetManager>.GetInstance(ref m_AssetManager);
            if (m_AssetManager.IsValid("AssetManager"))
            {
                // Maps folder keys to paths. All keys but Save use resource-relative paths. Save
                // points at Application.persistentDataPath, the per-user writable directory
                // outside the built resources.
                m_AssetManager.AddFolder("Avatar", "Prefabs/Gameplay/Avatar");
                m_AssetManager.AddFolder("Field", "Prefabs/Gameplay/Field");
                m_AssetManager.AddFolder("Ball", "Prefabs/Gameplay/Ball");
                m_AssetManager.AddFolder("Material", "Graphics/Materials/Gameplay/Avatar");
                m_AssetManager.AddFolder("Config", "Config/");
                m_AssetManager.AddFolder("Screen", "Prefabs/Screen");
                m_AssetManager.AddFolder("Cutscene", "Prefabs/Cutscene");
                m_AssetManager.AddFolder("CutsceneSequence", "Prefabs/Cutscene/Sequences");
                m_AssetManager.AddFolder("Save", Application.persistentDataPath);
                
                mgrLst.Add(m_AssetManager);
            }
        }
        void InitializeConfigManager(List<IManager> mgrLst)
        {
            Singleton<ConfigManager>.GetInstance(ref m_ConfigManager);
            if (m_ConfigManager.IsValid("ConfigManager"))
            {
                mgrLst.Add(m_ConfigManager);
                // Each config key is bound to a loader and a resource path. Vests and
                // FieldBallTable come from the Common folder; the rest come from the Foosball
                // folder, except the base Config entry, which takes no path.
                m_ConfigManager.AddConfig(EConfigFile.Config, new JalbeVio.Config());
                m_ConfigManager.AddConfig(EConfigFile.Vests, new ConfigVests("Config/Common/Vests"));
				m_ConfigManager.AddConfig(EConfigFile.FieldBallTable, new ConfigFieldBallTable("Config/Common/FieldBallTable"));
				m_ConfigManager.AddConfig(EConfigFile.Game, new ConfigFile("Config/Foosball/Game"));
				m_ConfigManager.AddConfig(EConfigFile.Avatars, new ConfigAvatars("Config/Foosball/Avatars"));
				m_ConfigManager.AddConfig(EConfigFile.Ai, new ConfigAi("Config/Foosball/Ai"));
				m_ConfigManager.AddConfig(EConfigFile.Teams, new ConfigTeams("Config/Foosball/Teams"));
				m_ConfigManager.AddConfig(EConfigFile.Campaigns, new ConfigCampaigns("Config/Foosball/Campaigns"));
                m_ConfigManager.AddConfig(EConfigFile.Balls, new ConfigBalls("Config/Foosball/Balls"));
                m_ConfigManager.AddConfig(EConfigFile.FieldEvents, new ConfigFile("Config/Foosball/FieldEvents"));
                m_ConfigManager.AddConfig(EConfigFile.UnlockTable, new UnlockTable("Config/Foosball/UnlockTable"));
                m_ConfigManager.AddConfig(EConfigFile.StoryStartSide, new ConfigFile("Config/Foosball/StoryStartSide"));
                m_ConfigManager.AddConfig(EConfigFile.Dialog, new ConfigCutsceneDialog("Config/Foosball/Cutscenes_Dialog"));
                m_ConfigManager.AddConfig(EConfigFile.Sequence, new ConfigCutsceneSequence("Config/Foosball/Cutscenes_Sequence"));
                
            }
        }
        void InitializeSavePattern()
        {
            // The main save is written binary-encoded under the name SolleriaGlobalParameters, and
            // it is made the current save right after registration.
            SaveFile sf = new SaveFile(c_MainSave, SaveFile.EOutputMode.Binary);
            // The pattern holds default values for every entry. AddPatternEntries reads the lock
            // table manager, so this call must come after InitializeLockTableManager.
            AddPatternEntries(sf);
            m_SaveManager.RegisterSave(c_MainSave, sf);
            m_SaveManager.SetCurrentSave(c_MainSave);
        }
        void InitializeSaveManager(List<IManager> mgrLst)
        {
            Singleton<SaveManager>.GetInstance(ref m_SaveManager);
            if (m_SaveManager.IsValid("SaveManager"))
            {
                m_SaveManager.MainSaveName = c_MainSave;
                InitializeSavePattern();

                // The int cast unboxes whatever GetValue returns for CurrentSaveVersion. Example:
                // a stored 8 against s_SaveVersion 9 deletes the main save, and so does
                // m_DeleteSaves even when both are 9.
                if (s_SaveVersion != (int)m_SaveManager.GetValue("CurrentSaveVersion") || m_DeleteSaves)
                {
                    m_SaveManager.DeleteSave(c_MainSave);
                }
                // Saves are written after any deletion, so the current save is in place before
                // anything reads it.
                m_SaveManager.WriteSaves();
                // The lock table is loaded only after the save, whose pattern includes a LockTable
                // entry, has been set up and written.
                m_LockTableManager.LoadLockTable();
                mgrLst.Add(m_SaveManager);
            }
        }
        /// <summary>
        /// The pause, coroutine, physics, notifier, mesh-merger, input, AI, wind, GUI and music
        /// managers need no setup here beyond the IsValid check and joining the tick list.
        /// </summary>
        void InitializePauseManager(List<IManager> mgrLst)
        {
            Singleton<PauseManager>.GetInstance(ref m_PauseManager);
            if (m_PauseManager.IsValid("PauseManager"))
            {
                mgrLst.Add(m_PauseManager);
            }
        }
        void InitializeCoroutineManager(List<IManager> mgrLst)
        {
            Singleton<CoroutineManager>.GetInstance(ref m_CoroutineManager);
            if (m_CoroutineManager.IsValid("CoroutineManager"))
            {
                mgrLst.Add(m_CoroutineManager);
            }
        }
        void InitializePhysicManager(List<IManager> mgrLst)
        {
            Singleton<PhysicManager>.GetInstance(ref m_PhysicManager);
            if (m_PhysicManager.IsValid("PhysicManager"))
            {
                mgrLst.Add(m_PhysicManager);
            }
        }
        void InitializeCameraManager(List<IManager> mgrLst)
        {
            Singleton<CameraManager>.GetInstance(ref m_CameraManager);
            if (m_CameraManager.IsValid("CameraManager"))
            {
                mgrLst.Add(m_CameraManager);
                // Camera.allCameras lists only enabled cameras, so a camera disabled at this point
                // is not registered. Orthographic cameras are registered as 2D and the rest as 3D,
                // each under its GameObject name.
                Camera[] cameras = Camera.allCameras;
                foreach(Camera camera in cameras)
                {
                    if(camera.isOrthoGraphic)
                    {
                        m_CameraManager.cameraManager.RegisterCamera2D(camera.gameObject.name, camera);
                    }
                    else
                    {
                        m_CameraManager.cameraManager.RegisterCamera3D(camera.gameObject.name, camera);
                    }
                    
                }
            }
        }
        void InitializeNotifierManager(List<IManager> mgrLst)
        {
            Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);
            if (m_NotifierManager.IsValid("NotifierManager"))
            {
                mgrLst.Add(m_NotifierManager);
            }
        }
        void InitializeMeshMergerManager(List<IManager> mgrLst)
        {
            Singleton<MeshMergerManager>.GetInstance(ref m_MeshMergerManager);
            if (m_MeshMergerManager.IsValid("MeshMergerManager"))
            {
                mgrLst.Add(m_MeshMergerManager);
            }
        }
        void InitializeInputManager(List<IManager> mgrLst)
        {
            Singleton<InputManager>.GetInstance(ref m_InputManager);
            if (m_InputManager.IsValid("InputManager"))
            {
                mgrLst.Add(m_InputManager);
            }
        }
        void InitializeAiManager(List<IManager> mgrLst)
        {
            Singleton<AiManager>.GetInstance(ref m_AiManager);
            if (m_AiManager.IsValid("AiManager"))
            {
                mgrLst.Add(m_AiManager);
            }
        }
        void InitializeWindManager(List<IManager> mgrLst)
        {
            Singleton<WindManager>.GetInstance(ref m_WindManager);
            if (m_WindManager.IsValid("WindManager"))
            {
                mgrLst.Add(m_WindManager);
            }
        }
        void InitializeGuiManager(List<IManager> mgrLst)
        {
            Singleton<GuiManager>.GetInstance(ref m_GuiManager);
            if (m_GuiManager.IsValid("GuiManager"))
            {
                mgrLst.Add(m_GuiManager);
            }
        }
        void InitializeLockTableManager(List<IManager> mgrLst)
        {
            Singleton<LockTableManager>.GetInstance(ref m_LockTableManager);
            if (m_LockTableManager.IsValid("LockTableManager"))
            {
                mgrLst.Add(m_LockTableManager);
                // FakeUnlock is copied from the debug GUI component, and the demo flag from this
                // object, before anything reads the lock table.
                m_LockTableManager.FakeUnlock = DebugComponent_GUI.FakeUnlock;
                m_LockTableManager.IsDemoVersion = m_Demo;
            }
        }
        void InitializeSoundManager(List<IManager> mgrLst)
        {
            Singleton<SoundManager>.GetInstance(ref m_SoundManager);
            if (m_SoundManager.IsValid("SoundManager"))
            {
                // The sound manager is configured by SoundConfig before it joins the tick list.
                SoundConfig.InitSoundManager(m_SoundManager);
                mgrLst.Add(m_SoundManager);
            }
        }
        void InitializeMusicManager(List<IManager> mgrLst)
        {
            Singleton<MusicManager>.GetInstance(ref m_MusicManager);
            if (m_MusicManager.IsValid("MusicManager"))
            {
                mgrLst.Add(m_MusicManager);
            }
        }
        void InitializeGameFactorySet(List<IManager> mgrLst)
        {
            m_GameFactorySet = null;
            Singleton<GameFactorySet>.GetInstance(ref m_GameFactorySet);
            if (m_GameFactorySet.IsValid("GameFactorySet"))
            {
                mgrLst.Add(m_GameFactorySet);
                // The capacity of 6 matches the six AddFactory calls below. Factories are added in
                // the order Foosball, Futvolley, Jokgu, PassToTen, PanYQueso, Metegol, and each
                // Instance is resolved through the creator table filled earlier.
                m_GameFactorySet.InitializeSetWith(6);
                m_GameFactorySet.AddFactory(Singleton<Foosball.Game.GameFactory>.Instance);
                m_GameFactorySet.AddFactory(Singleton<Futvolley.Game.GameFactory>.Instance);
                m_GameFactorySet.AddFactory(Singleton<Jokgu.Game.GameFactory>.Instance);
                m_GameFactorySet.AddFactory(Singleton<PassToTen.Game.GameFactory>.Instance);
                m_GameFactorySet.AddFactory(Singleton<PanYQueso.Game.GameFactory>.Instance);
                m_GameFactorySet.AddFactory(Singleton<Metegol.Game.GameFactory>.Instance);
            }
        }
        #endregion

        #region FSM

        void InitializeGuiFSM()
        {
            // The GUI state machine is owned by GuiManager. It receives m_ViewFSM before its own
            // validity check, so InitializeViewFSM must have run first.
            m_GuiFSM = m_GuiManager.GetGuiFSM;
            m_GuiFSM.ViewFSM = m_ViewFSM;
            if (m_GuiFSM.IsValid("GuiFSM"))
            {
                m_GuiFSM.Initialize();
            }
        }

        void InitializeViewFSM()
        {
            m_ViewFSM = new ViewFSM();

            if (m_ViewFSM.IsValid("ViewFSM"))
            {
                m_ViewFSM.Initialize();

                // Reads the saved language. In a new save, this is the Langage default recorded by
                // AddPatternEntries.
                string currLangage = (string)(m_SaveManager.GetValue("Langage"));  
                Localization.LoadLanguage(currLangage);
                // Looks up the same systems root that InitializeManagers reparented this object
                // under.
                Transform systemRoot = Finder.FindRoot("MelvoNiaSystems");
                if(systemRoot.IsValid("MelvoNiaSystems"))
                {
                    // Demo builds and Steam go straight to the splash. The full Zennetro build first
                    // creates the ZennetroCore connection object under the systems root and opens
                    // ZennetroView. In that branch, a state is set only when the prefab instantiates.
                    switch(m_ConnectionMode)
                    {
                        case ConnectionMode.Zennetro:
                        {
                            if(m_Demo)
                            {
                                m_ViewFSM.CurrentState = new Splash();
                            }
                            else
                            {
                                // Loaded through the asset manager by resource path; if the result
                                // fails its check, no starting state is assigned here.
                                GameObject zennetroCore = m_AssetManager.InstantiateResource<GameObject>("Prefabs/CoreConnection/ZennetroCore");
                                if(zennetroCore.IsValid("CoreConnection - ZennetroCore"))
                                {
                                    zennetroCore.name = "ZennetroCore";
                                    zennetroCore.transform.parent = systemRoot;
                                    m_ViewFSM.CurrentState = new ZennetroView(false);

                                }
                            }
                        }
                        break;
                        case ConnectionMode.Steam:
                        {
                            m_ViewFSM.CurrentState = new Splash();
                        }
                        break;
                        default:
                            m_ViewFSM.CurrentState = new Splash();
                        break;
                    }
                }
            }
        }
        #endregion


		#region Localization
		void InitializeLocalization()
		{
			// Loads the credits text and pushes its whole content as a one-element array to the
			// localization charset. m_AssetManager must already exist, which is why this runs
			// after InitializeManagers.
			TextAsset text = m_AssetManager.LoadResource<TextAsset>("Localization/CreditsFenmetra");
			string[] charsetsString = {text.text};
			Localization.PushToCharset(charsetsString);
		}
		#endregion

        #endregion


        #region Update
        void UpdatePublicData()
        {


        }
        #endregion
        #region Update cheat codes
        /// <summary>
        /// Trace: holding F3, F6 and F9 for 60 frames unlocks everything and plays the achievement
        /// sound on the first frame only. The next 59 frames find the latch cleared, and releasing
        /// any of the three keys sets the latch again.
        /// </summary>
        void UpdateCheatCodes()
        {
            if (m_LockTableManager != null)
            {
                if (Input.GetKey(KeyCode.F3) && Input.GetKey(KeyCode.F6) && Input.GetKey(KeyCode.F9))
                {
                    if (m_CanUseCheat)
                    {
                        m_CanUseCheat = false;
                        m_LockTableManager.UnlockThemAll();
                        m_GuiManager.PlaySound(Gui.GuiAudio.EMenuSounds.Achievement);
                    }
                }
                else
                {
                    m_CanUseCheat = true;
                }
            }
        }
        #endregion



        #region DEV Shortcuts
        protected void UpdateDevShortcuts()
        {
            // Needs H held and G pressed this frame. Each press toggles between reverting the 2D
            // culling mask and setting it to 0, choosing the branch by ShouldRevertCullingMask2D.
            if(Input.GetKey(KeyCode.H) && Input.GetKeyDown(KeyCode.G) && m_CameraManager.IsValid("CameraManager"))
            {
                if(m_CameraManager.cameraManager.ShouldRevertCullingMask2D())
                {
                    m_CameraManager.cameraManager.RevertCullingMask2D();
                }
                else
                {
                    m_CameraManager.cameraManager.ChangeCullingMask2D(0);
                }
            }
        }
        #endregion

        #region GetTypeFromName
        /// <summary>
        /// Keeps only the part before the first comma. For example, "Ns.Type, SomeAssembly" becomes
        /// "Ns.Type". Type.GetType then searches without an assembly name and returns null when
        /// nothing matches.
        /// </summary>
        Type GetTypeFromName(string typeName)
        {
            if(typeName.Contains(","))
            {
                typeName = typeName.Split(',')[0];
            }
            return Type.GetType (typeName);
        }
        #endregion
        #region ClearManagers
        /// <summary>
        /// Calls Clear on every registered manager in tick order through the persistent instance.
        /// It iterates m_Managers directly, so InitializeManagers must have run.
        /// </summary>
        static public void ClearManagers()
        {
            IManager[] managers = MonoBehaviourPersistantSingleton<Main>.Instance.m_Managers;
            foreach (IManager manager in managers)
            {
                manager.Clear();
            }
        }
        #endregion
                
        #region Query
        /// <summary>
        /// Reads m_DevBuild from the persistent instance, so it reflects that object's inspector
        /// value.
        /// </summary>
        public static bool IsDevBuild
        {
            get { return MonoBehaviourPersistantSingleton<Main>.Instance.m_DevBuild; }
        }
        #endregion

        #region Static members
        #region Pattern
        /// <summary>
        /// Defaults for a new main save. CurrentSaveVersion gets s_SaveVersion, and Player0 to
        /// Player7 start as "NoPlayer". Four volume entries start at 0.5, Dribble0 to Dribble4 and
        /// Special0 to Special4 at 1, and MatchScore0 to MatchScore7 at -1. Quality, FullScreen,
        /// Resolution and Langage are captured from the running state when the pattern is built.
        /// </summary>
        public static void AddPatternEntries(SaveFile sf)
        {
            sf.AddPatternEntry("CurrentSaveVersion", s_SaveVersion);
            sf.AddPatternEntry("UseXboxController", false);
            for(int i = 0; i < 8; i++)
            {
                sf.AddPatternEntry("Player" + i, "NoPlayer");
            }
            
            sf.AddPatternEntry("GeneralVolume", 0.5f);
            sf.AddPatternEntry("MusicVolume", 0.5f);
            sf.AddPatternEntry("FxVolume", 0.5f);
            sf.AddPatternEntry("AmbientVolume", 0.5f);
            sf.AddPatternEntry("LastFieldSelected", 8);
            sf.AddPatternEntry("ModeTwoKeyboards", false);
            sf.AddPatternEntry("PostProcess", true);
            sf.AddPatternEntry("VSync", true);
            sf.AddPatternEntry("Quality", QualitySettings.GetQualityLevel());
            sf.AddPatternEntry("FullScreen", Screen.fullScreen);
            
            sf.AddPatternEntry("Resolution", GetCurrentResolution());
            sf.AddPatternEntry("Langage", Localization.GetLanguage().ToString());

            sf.AddPatternEntry("Difficulty", 1);
            sf.AddPatternEntry("ValueToReach" + 0, 3);
            sf.AddPatternEntry("ValueToReach" + 1, 1);
            sf.AddPatternEntry("TeamSpirit", 0);
            for (int i = 0; i < 5; i++)
            {
                sf.AddPatternEntry("Dribble" + i, 1);
                sf.AddPatternEntry("Special" + i, 1);
            }

            // Reads the lock table through its singleton, which InitializeLockTableManager must
            // already have created.
            sf.AddPatternEntry("LockTable", JalbeVio.Singleton<LockTableManager>.Instance.GetSequence());
            
            
            sf.AddPatternEntry("StoryMatchIndex", 0);
            sf.AddPatternEntry("ManagementNews", true);
            for (int i = 0; i < 8; i++)
            {
                sf.AddPatternEntry("MatchScore" + i, -1);
            }
            sf.AddPatternEntry("ProgressionPercent", 0.0f);
        }

        private static string GetCurrentResolution()
        {
            // Screen.currentResolution gives the display's current mode, so a 1920 by 1080 display
            // yields "1920x1080". The values are also logged.
            int currentWidth = Screen.currentResolution.width;
            int currentHeight = Screen.currentResolution.height;
            Debug.Log("%%%%% CURRENT WIDTH: " + currentWidth + ", CURRENT HEIGHT: " + currentHeight);
            return (currentWidth + "x" + currentHeight);
        }
        #endregion
        /// <summary>
        /// Cached visibility, starting true. CursorVisible reports this cache rather than querying
        /// Screen.
        /// </summary>
        static bool s_CursorVisible = true;
        public static bool CursorVisible { get { return s_CursorVisible; } }
        public static void ShowCursor(bool b)
        {
            // Acts only in full screen and only when the request differs from the cache. Trace:
            // with the cache true, ShowCursor(false) hides and locks the cursor and stores false.
            // The same call in windowed mode changes nothing, not even the cache.
            if (Screen.fullScreen && s_CursorVisible == !b)
            {
                Screen.showCursor = b;
                Screen.lockCursor = !b;
                s_CursorVisible = b;
            }

        }
        #endregion      
        #endregion
    }
}
