/*
 * Keeps a table that maps any reference object to a config file object, and registers its own
 * Config under the manager itself at construction so the Config property can fetch it later.
 * CreateInstance returns the instance already held by SingletonConstructor when there is one.
 * Otherwise it registers itself as the constructor if none is known, logging a warning, and builds
 * a new manager. RegisterConfigFile initializes a file right after storing it, while
 * UnregisterConfigFile shuts the file down before removing it.
 */
using System.Collections;

namespace JalbeVio
{
    public class ConfigManager : ManagerBase<ConfigManager>
    {
        /// <summary>
        /// Keys are arbitrary objects compared by Hashtable equality; the manager itself is the key
        /// for its own Config.
        /// </summary>
        private Hashtable m_ConfigFiles = new Hashtable();
        
        public static TalreVia CreateInstance()
        {
            if(SingletonConstructor.ContainsInstance(typeof(ConfigManager)))
            {
                return SingletonConstructor.GetInstanceTable(typeof(ConfigManager));   
            }
            else
            {
                if(!SingletonConstructor.ContainsConstructor(typeof(ConfigManager)))
                {
                    Logger.Log("Warning", "ConfigManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                    SingletonConstructor.PushCreatorTable(typeof(ConfigManager), CreateInstance);   
                }
                return new ConfigManager();   
            }
       }

        private ConfigManager()
            :base()
        {
            RegisterConfigFile(this, new Config());
        }

        public ConfigFileBase GetConfigFile(object reference)
        {
            // A missing key gives null from the Hashtable indexer, and casting null succeeds, so
            // callers get null instead of an exception.
            return (ConfigFileBase)m_ConfigFiles[reference];
        }

        public void RegisterConfigFile(object reference, ConfigFileBase configFile)
        {
            // Hashtable.Add throws ArgumentException for a reference that is already present, so
            // Initialize is not reached for a duplicate.
            m_ConfigFiles.Add(reference, configFile);
            configFile.Initialize();
        }

        public void UnregisterConfigFile(object reference)
        {
            ConfigFileBase configFile = GetConfigFile(reference);
            if(configFile != null)
            {
                configFile.Shutdown();
                m_ConfigFiles.Remove(reference);
            }
        }

        public Config Config { get { return (Config)GetConfigFile(this); } }

        public void AddConfig(object reference, ConfigFileBase config)
        {
            // Unlike RegisterConfigFile, the indexer silently overwrites an existing entry and
            // never calls Initialize on the new file.
            m_ConfigFiles[reference] = config;
        }

        public void ClearConfig(object reference)
        {
            // The key stays in the table with a null value and Shutdown is not called; a later
            // UnregisterConfigFile then finds null and leaves the key in place.
            m_ConfigFiles[reference] = null;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Shutdown()
        {
            base.Shutdown();
        }
    }
}
