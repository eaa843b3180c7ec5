/*
 * Groups IPausable objects into layers and pauses or resumes a whole layer at once. RegisterObject
 * files each object into a per-layer list in m_Table, creating unknown layers on demand. Pause
 * calls each object's Pause and keeps what it returns, and Resume hands that data back to the
 * object's Resume. Every layer pause pushes a controller ID onto a stack, and only the ID on top
 * (or AnyController) may resume. Initialize must run first because it seeds the ELayer layers that
 * null-layer registration relies on, and Clear drops pause state and non-persistent registrations
 * while keeping the layers.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace JalbeVio.Pause
{
    /// <summary>
    /// Gestionnaire de l'application singleton en pause
    /// </summary>
    /// <remarks>
    /// Les gameObject sont ajoutés dans une table de Hashage permettant d'accéder très rapidement aux 'layers' d'un objet pour pouvoir le mettre en pause ou le reprendre.
    /// </remarks>
    public class PauseManager : ManagerBase<PauseManager>
    {
        private const string c_Tag = "PauseManager";

        /// <summary>
        /// Objects listed here survive Clear. An object is added only when RegisterObject actually
        /// inserts it with persistent set.
        /// </summary>
        private List<IPausable> m_PersistentObjects = new List<IPausable>();
        /// <summary>
        /// Maps a layer key (boxed ELayer or any caller object) to its List&lt;IPausable&gt;.
        /// Lookups use the key's Equals and GetHashCode, so a boxed int 3 does not find the
        /// ELayer.Game key.
        /// </summary>
        private Hashtable m_Table = new Hashtable();
        /// <summary>
        /// Per object, the value its Pause returned. Resume casts it back to object[].
        /// </summary>
        private Hashtable m_SavedParameters = new Hashtable();
        private List<object> m_PausedObjects = new List<object>();
        /// <summary>
        /// Keys of the layers currently paused. Pause checks this so the same layer is not paused
        /// twice.
        /// </summary>
        private List<object> m_LayerPaused = new List<object>();
        /// <summary>
        /// Layer keys in the order they were created: the five ELayer values from Initialize, then
        /// any layer that RegisterObject adds.
        /// </summary>
        private List<object> m_LayerHierarchy = new List<object>();
        /// <summary>
        /// Stack of controller IDs, with one push per layer pause and one pop per allowed Resume.
        /// For example, pausing Game with 3 and then GUI with 7 gives [3, 7]. Resume with 3 is then
        /// refused until GUI is resumed with 7.
        /// </summary>
        private List<int> m_PauseControllerIds = new List<int>();

        /// <summary>
        /// Les différents types de layer actif, du moins important au plus important.
        /// These constants start at 0 and respects the scene hierarchy logic.
        /// </summary>
        public enum ELayer
        {
            Default = 0,
            Physic,
            Cutscenes,
            Game,
            GUI,
            /// <summary>
            /// Count is only the loop bound in Initialize and is never made into a layer.
            /// </summary>
            Count
        }

        public enum EPauseController
        {
            AnyController = -2,
            /// <summary>
            /// Equals the -1 that GetActiveController returns when nothing is paused.
            /// </summary>
            NoController = -1
        }

        /// <summary>
        /// Constructeur privé du gestionnaire
        /// </summary>
        private PauseManager()
        {
        }

        public static TalreVia CreateInstance()
        {
            // If an instance is already recorded, it is returned and no second manager is built.
            if (SingletonConstructor.ContainsInstance(typeof(PauseManager)))
                return SingletonConstructor.GetInstanceTable(typeof(PauseManager));

            if (!SingletonConstructor.ContainsConstructor(typeof(PauseManager)))
            {
                Logger.Log("Warning", "PauseManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                // Registers this method as the creator so the warning shows only on the first
                // unregistered call.
                SingletonConstructor.PushCreatorTable(typeof(PauseManager), CreateInstance);
            }
            return new PauseManager();
        }

        public override void Initialize()
        {
            base.Initialize();

            // Stores the same boxed values in both collections. GetLayerObject can then return the
            // exact key object that m_Table uses.
            for (ELayer i = 0; i < ELayer.Count; ++i)
            {
                m_LayerHierarchy.Add(i);
                m_Table[i] = new List<IPausable>();
            }
        }

        public override void Clear()
        {
            base.Clear();

            m_SavedParameters.Clear();
            m_PausedObjects.Clear();
            m_LayerPaused.Clear();
            m_PauseControllerIds.Clear();

            // Pause data is dropped without calling Resume on the objects. Layer keys and
            // m_LayerHierarchy stay in place.
            ClearTableAndLayers();
        }

        #region Checking layer current state

        public bool IsPaused(IPausable obj)
        {
            return (m_PausedObjects.Contains(obj));
        }

        public bool IsLayerPaused(object obj)
        {
            return (m_LayerPaused.Contains(obj));
        }

        public int GetActiveController()
        {
            // An empty stack reports NoController.
            if (m_PauseControllerIds.Count == 0) return -1;
            return m_PauseControllerIds[m_PauseControllerIds.Count - 1];
        }

        private bool CanResume(int controllerID)
        {
            // AnyController may always resume, whatever is on top of the stack.
            if (controllerID == (int)EPauseController.AnyController)
                return true;

            int pauseController = GetActiveController();
            // An empty stack gives -1, so a caller passing -1 (NoController) is allowed then.
            if (controllerID == pauseController || pauseController == (int)EPauseController.AnyController)
                return true;

            return false;
        }

        private object GetLayerObject(object layer)
        {
            for (int i = 0; i < m_LayerHierarchy.Count; ++i)
            {
                object itemLayer = m_LayerHierarchy[i];
                // Searches linearly with Equals and returns the stored instance, or null if no
                // match is found.
                if (layer.Equals(itemLayer))
                    return itemLayer;
            }
            return null;
        }

        #endregion

        #region Pause/Resume

        public void PauseAll()
        {
            PauseAll((int)EPauseController.AnyController);
        }

        public void PauseAll(int controllerID)
        {
            // Visits layers in the Hashtable's enumeration order, which does not follow
            // m_LayerHierarchy. Each layer not yet paused pushes one more controller ID.
            foreach (DictionaryEntry entry in m_Table)
            {
                this.Pause(entry.Key, controllerID);
            }
        }

        /// <summary>
        /// Permet de reprendre tous les layers dans un ordre croissant de priorité.
        /// </summary>
        public void ResumeAll(int controllerID)
        {
            // Each Resume pops one ID, so the stack top can change between layers. The permission
            // check runs again for every layer.
            foreach (DictionaryEntry entry in m_Table)
            {
                Resume(entry.Key, controllerID);
            }
        }

        /// <summary>
        /// Permet de mettre en pause les gameObject du layer spécifié
        /// </summary>
        public void Pause(object layer)
        {
            this.Pause(layer, (int)EPauseController.AnyController);
        }

        public void Pause(object layer, int controllerID)
        {
            List<IPausable> pausables = (List<IPausable>)m_Table[layer];

            // An unknown layer is ignored and nothing is pushed.
            if (pausables == null) return;

            // Returning early here keeps the stack holding one ID per paused layer.
            if (IsLayerPaused(layer)) return;

            m_PauseControllerIds.Add(controllerID);
            m_LayerPaused.Add(layer);

            for (int i = 0; i < pausables.Count; ++i)
            {
                IPausable pausable = pausables[i];
                if (pausable != null)
                {
                    m_PausedObjects.Add(pausable);
                    // If an object is in two paused layers, the second layer's result overwrites
                    // the first, and m_PausedObjects holds the object twice.
                    m_SavedParameters[pausable] = pausable.Pause(layer);
                }
            }
        }

        /// <summary>
        /// Permet de reprendre les gameObject du layer spécifié
        /// </summary>
        /// <param name="layer">le layer concerné</param>
        public void Resume(object layer, int controllerID)
        {
            if (!CanResume(controllerID))
            {
                JalbeVio.Logger.Log(c_Tag, "This controller is not allowed to resume application");
                // A refused resume leaves the stack and all objects unchanged.
                return;
            }

            List<IPausable> pausables = (List<IPausable>)m_Table[layer];

            if (pausables == null) return;

            int idx = m_PauseControllerIds.Count - 1;
            // This pops the top ID whichever layer is resumed, and it also pops when the layer was
            // not paused.
            if (idx >= 0)
                m_PauseControllerIds.RemoveAt(idx);

            m_LayerPaused.Remove(layer);

            for (int i = 0; i < pausables.Count; ++i)
            {
                IPausable pausable = pausables[i];
                if (pausable != null)
                {
                    // If the object was not paused (or its data was already taken by another
                    // layer), the lookup yields null and Resume receives null parameters.
                    object[] pauseParameters = (object[])m_SavedParameters[pausable];
                    m_SavedParameters.Remove(pausable);
                    // List.Remove drops only the first occurrence, which matches one Add per
                    // paused layer.
                    m_PausedObjects.Remove(pausable);
                    pausable.Resume(pauseParameters, layer);
                }
            }
        }
        #endregion

        #region More direct access

        public void RegisterObject(IPausable obj)
        {
            RegisterObject(obj, null, false);
        }

        public void RegisterObject(IPausable obj, object layer)
        {
            RegisterObject(obj, layer, false);
        }

        public void RegisterObject(IPausable obj, object layer, bool persistent)
        {
            if (layer == null)
                layer = GetLayerObject(ELayer.Default);

            List<IPausable> targetList = m_Table[layer] as List<IPausable>;
            if (targetList == null)
            {
                JalbeVio.Logger.Log(c_Tag, "PauseManager : RegisterObject: '" + layer + "' -> layer is not referenced. Adding layer at the end of list (high level priority).");
                // A new layer goes to the end of the hierarchy, which the log describes as the
                // highest priority.
                m_LayerHierarchy.Add(layer);
                targetList = new List<IPausable>();
                m_Table.Add(layer, targetList);
            }

            bool alreadyContains = false;
            // The loop runs backward so RemoveAt does not shift entries that have not been visited
            // yet. It keeps going after a duplicate is found so stale entries are still purged.
            for (int i = targetList.Count - 1; i >= 0; i--)
            {
                // Entries whose Equals(null) returns true, such as destroyed engine objects, are
                // treated as stale and removed.
                if (targetList[i].Equals(null))
                {
                    JalbeVio.Logger.Log("Error", "PauseManager : RegisterObject - removing outdated reference on: " + targetList[i].GetType());
                    targetList.RemoveAt(i);
                    continue;
                }
                if (targetList[i].Equals(obj))
                {
                    JalbeVio.Logger.Log("Error", "PauseManager : RegisterObject " + obj + " -> object already exist in HashTable, object not added.\nDisplayed only once.");
                    alreadyContains = true;
                }
            }

            if (alreadyContains)
            {
                return;
            }

            targetList.Add(obj);

            JalbeVio.Logger.Log(c_Tag, "PauseManager : RegisterObject " + obj + " - persistant: " + persistent + " - lst.count: " + targetList.Count);
            // A duplicate returns above, so an object is not recorded as persistent twice through
            // this path.
            if (persistent)
                m_PersistentObjects.Add(obj);
        }

        public void UnregisterObject(IPausable obj)
        {
            if (!UnityEngineExtensions.IsValid(obj, "PauseManager.UnregisterObject")) return;

            List<IPausable> targetList;
            // Removes one occurrence from every layer list. Entries in m_PausedObjects and
            // m_SavedParameters for the object are left untouched.
            foreach (DictionaryEntry entry in m_Table)
            {
                targetList = entry.Value as List<IPausable>;
                if (targetList.Contains(obj))
                {
                    targetList.Remove(obj);
                    JalbeVio.Logger.Log(c_Tag, "PauseManager : UnregisterObject " + obj + " - lst.count: " + targetList.Count);
                }
            }

            if (m_PersistentObjects.Contains(obj))
            {
                m_PersistentObjects.Remove(obj);
                JalbeVio.Logger.Log(c_Tag, "PauseManager : UnregisterObject " + obj + " - persistant.count: " + m_PersistentObjects.Count);
            }
        }

        public bool IsRegistered(IPausable obj, object layer)
        {
            // A null layer means any layer, and each key is checked through the same method.
            if (layer == null)
            {
                foreach (object key in m_Table.Keys)
                {
                    if (IsRegistered(obj, key)) return true;
                }
                return false;
            }
            if (m_Table.ContainsKey(layer))
            {
                List<IPausable> targetList = m_Table[layer] as List<IPausable>;
                return (targetList.Contains(obj));
            }
            return false;
        }

        public int CountRegistration(IPausable obj, object layer)
        {
            int count = 0;
            if (layer == null)
            {
                foreach (object key in m_Table.Keys)
                {
                    count += CountRegistration(obj, key);
                }
            }
            else if (m_Table.ContainsKey(layer))
            {
                int i = 0;
                List<IPausable> targetList = m_Table[layer] as List<IPausable>;
                for (i = 0; i < targetList.Count; ++i)
                {
                    if (targetList[i].Equals(obj))
                        count++;
                }
                // RegisterObject refuses duplicates, so a count above one in a single list is only
                // logged.
                if (count > 1)
                {
                    JalbeVio.Logger.Log("Error", "An object is referenced more than once to the same list - obj: " + obj + " - references: " + count);
                }
            }
            return count;
        }
        #endregion

        private void ClearTableAndLayers()
        {
            List<IPausable> pausables;
            foreach (object key in m_Table.Keys)
            {
                pausables = (List<IPausable>)m_Table[key];
                // The loop runs backward so removals keep the remaining indices valid. Only list
                // contents change, not the keys being enumerated.
                for (int i = pausables.Count - 1; i >= 0; i--)
                {
                    bool persistent = m_PersistentObjects.Contains(pausables[i]);
                    if (!persistent)
                    {
                        pausables.RemoveAt(i);
                    }
                }
            }
        }
    }
}
