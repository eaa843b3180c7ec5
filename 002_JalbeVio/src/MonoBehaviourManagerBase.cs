/*
 * Adds scene-hierarchy registration to the persistent singleton: Awake parents the manager under
 * the CoreSystems root and registers it as a root under its own name, and OnDestroy removes that
 * root only if Awake got that far.
 */
using UnityEngine;

namespace JalbeVio
{
    /// <summary>
    /// Base class to implement a singleton MonoBehaviour only accessible by one instance.
    /// </summary>
    public abstract class MonoBehaviourManagerBase<T> : MonoBehaviourPersistantSingleton<T> where T : MonoBehaviourPersistantSingleton<T>
    {
        protected override void Awake()
        {
            base.Awake();
            if (this == null)
                return;
            transform.parent = Finder.FindRoot("CoreSystems");
            Finder.AddRoot(name, transform);
            m_RegisteredRoot = true;
        }

        private bool m_RegisteredRoot;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (m_RegisteredRoot)
                Finder.RemoveRoot(name);
        }
    }
}
