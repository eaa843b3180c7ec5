/*
 * Gives each manager singleton its own GameObject that survives scene loads. The object is
 * parented under the "CoreSystems" Finder root and registered as a Finder root under the type's
 * short name. Shutdown unregisters and destroys it. GameObject returns null until Initialize has
 * run.
 */
using System;
using UnityEngine;
namespace JalbeVio
{
    public abstract class ManagerBase<T> : Singleton<T>, IManager
        where T : Singleton<T>
    {
        protected GameObject m_GameObject;

        public override void Initialize()
        {
            // Keeps only the last dotted segment, so "JalbeVio.WindManager" becomes "WindManager".
            // That name is both the object name and the Finder root key.
            var name = typeof(T).ToString();
            if (name.Contains("."))
            {
                var names = name.Split('.');
                name = names[names.Length - 1];
            }

            m_GameObject = new GameObject(name);
            m_GameObject.transform.parent = Finder.FindRoot("CoreSystems");

            UnityEngine.Object.DontDestroyOnLoad(m_GameObject);
            Finder.AddRoot(name, m_GameObject.transform);
        }

        public virtual void Clear()
        {
        }

        public override void Shutdown()
        {
            // The guard makes Shutdown a no-op if Initialize never ran. The root is removed by the
            // object's name, which is the same key that Initialize added.
            if (m_GameObject != null)
            {
                Finder.RemoveRoot(m_GameObject.name);
                UnityEngine.Object.Destroy(m_GameObject);
            }
        }

        public GameObject GameObject
        {
            get { return m_GameObject; }
        }
    }
}
