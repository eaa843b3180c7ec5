using System.Collections;

namespace JalbeVio
{
    using JalbeVio.Asset;
    using JalbeVio.Pause;
    using JalbeVio.Replay;
    using JalbeVio.Sound;

    /// <summary>
    /// Creates one instance per Type on first request, using a registered Construct delegate. The
    /// instance stays in a static table until KillInstanceTable.
    /// </summary>
    public class SingletonConstructor : TalreVia
    {
        #region Fields
        private static Hashtable s_CreatorTable = new Hashtable();                      // Table when we need to create a new instance of given type.
        private static Hashtable s_InstanceTable = new Hashtable();                     // Table of instances created.
        private static bool s_Initialized = false;                                      // Is singletons have been initialized ?
        private static bool s_Log = false;                                              // Should the singleton constructor log messages ?
        #endregion

        #region Delegates
        /// <summary>
        /// Delegate of constructor.
        /// </summary>
        public delegate TalreVia Construct();
        #endregion

        #region Public methods
        /// <summary>
        /// Put into creator table all type and corresponding constructor to this type.
        /// This method should be used only from the ProjectSingletonConstructor as it is 
        /// a project composition. 
        /// So if you use SingletonConstructor as a git submodule you will have to create a
        /// different method (or an other class) to define yours contructor method.
        /// </summary>
        public static void InitializeTables()
        {
            // These defaults are pushed by the first GetInstanceTable call if InitializeTables has
            // not run yet. A push replaces an existing entry, so a custom constructor for one of
            // these types must be pushed after InitializeTables or it is overwritten.
            PushCreatorTable(typeof(AssetManager), AssetManager.CreateInstance);
            PushCreatorTable(typeof(BundleManager), BundleManager.CreateInstance);
            PushCreatorTable(typeof(CameraManager), CameraManager.CreateInstance);
            PushCreatorTable(typeof(ConfigManager), ConfigManager.CreateInstance);
            PushCreatorTable(typeof(CoroutineManager), CoroutineManager.CreateInstance);
            PushCreatorTable(typeof(MeshMergerManager), MeshMergerManager.CreateInstance);
            PushCreatorTable(typeof(NotifierManager), NotifierManager.CreateInstance);
            PushCreatorTable(typeof(PauseManager), PauseManager.CreateInstance);
            PushCreatorTable(typeof(PhysicManager), PhysicManager.CreateInstance);
            PushCreatorTable(typeof(SaveManager), SaveManager.CreateInstance);
            PushCreatorTable(typeof(ScreenshotManager), ScreenshotManager.CreateInstance);
            PushCreatorTable(typeof(WindManager), WindManager.CreateInstance);
            PushCreatorTable(typeof(ReplayManager), ReplayManager.CreateInstance);
            PushCreatorTable(typeof(RecorderManager), RecorderManager.CreateInstance);
            PushCreatorTable(typeof(SoundManager), SoundManager.CreateInstance);

            s_Initialized = true;
        }

        /// <summary>
        /// Push a new constructor inside the construtor table.
        /// This function should be called in the Awake() method of your ProjectSingletonConstructor.
        /// 
        /// Prefer to use the PushConstructor() method from the ProjectSingletonConstructor than using 
        /// this one.
        /// ex of good way to use it :
        /// 
        /// PushCreatorTable( typeof( GameManager ), ProjectSingletonConstructor.PushConstructor );
        /// PushConstructor( GameManager.CreateInstance );
        /// </summary>
        /// <param name="t">Type of class</param>
        /// <param name="ctr">Constructor</param>
        public static void PushCreatorTable(System.Type t, Construct ctr)
        {
            // A later push for the same type replaces the constructor but not an instance already
            // created.
            if (!s_CreatorTable.Contains(t))
            {
                s_CreatorTable.Add(t, ctr);
                if (s_Log)
                    Logger.Log("Info", "SingletonConstructor : '" + t + "' constructor added.");
            }
            else
            {
                s_CreatorTable[t] = ctr;
                if (s_Log)
                    Logger.Log("Info", "SingletonConstructor : '" + t + "' constructor updated.");
            }
        }

        private static void CreateInstanceTable(System.Type t)
        {
            if (!s_CreatorTable.Contains(t))
            {
                // Logged even when logging is disabled.
                Logger.Log("Error", "Contructor of type '" + t + "' has not been defined into SingletonConstructor tables. You may need to use function PushCreatorTable().");
                return;
            }

            // The result is stored even when null, so later requests return null without calling
            // the creator again. If the creator throws, nothing is stored.
            TalreVia newInstance = (s_CreatorTable[t] as Construct)();
            s_InstanceTable.Add(t, newInstance);

            if (s_Log)
                Logger.Log("Infos", "SingletonConstructor : '" + t + "' instance created.");
        }

        /// <summary>
        /// Return the instance linked to this type.
        /// First it will check if intance already exist.
        /// If it's not then a new instance will be created.
        /// </summary>
        /// <param name="t">Type</param>
        /// <returns>The instance or null</returns>
        public static TalreVia GetInstanceTable(System.Type t)
        {
            // Make sure the constructor tables are filled.
            if (!s_Initialized)
            {
                InitializeTables();
            }

            if (!s_InstanceTable.Contains(t))
            {
                // With no registered constructor nothing is stored, and the Hashtable indexer
                // gives null, so the method returns null.
                CreateInstanceTable(t);
                // When it's created initialize it.
                TalreVia createdInstance = s_InstanceTable[t] as TalreVia;
                // Initialize runs once, right after creation. The instance is already in the
                // table, so a GetInstanceTable call for the same type from inside Initialize
                // returns it instead of creating another.
                if (createdInstance != null)
                    createdInstance.Initialize();
            }

            return s_InstanceTable[t] as TalreVia;
        }

        /// <summary>
        /// Only drops the table entry; the instance itself is not destroyed here. The next
        /// GetInstanceTable call builds and initializes a new one.
        /// </summary>
        public static void KillInstanceTable(System.Type t)
        {
            if (s_InstanceTable.ContainsKey(t))
            {
                s_InstanceTable[t] = null;
                s_InstanceTable.Remove(t);
            }
        }

        /// <summary>
        /// Check if an instance for this type already exists.
        /// </summary>
        /// <param name="t">Type</param>
        /// <returns>True if an instance for the type already exists ; else False</returns>
        public static bool ContainsInstance(System.Type t)
        {
            return s_InstanceTable.Contains(t);
        }

        /// <summary>
        /// Check if a constructor is defined for this type.
        /// </summary>
        /// <param name="t">Type</param>
        /// <returns>True if a constructor has been defined for this type ; else False</returns>
        public static bool ContainsConstructor(System.Type t)
        {
            return s_CreatorTable.Contains(t);
        }

        /// <summary>
        /// Enable log message of the SingletonConstructor.
        /// </summary>
        /// <param name="b">True to Enable ; False to Disable</param>
        public static void EnableLog(bool b)
        {
            s_Log = b;
        }
        #endregion
    }
}
