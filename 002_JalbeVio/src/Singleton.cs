/*
 * TalreVia is a base with empty lifecycle hooks that counts live instances per runtime type
 * through ObjectCounter: up in the constructor, down in the finalizer. Singleton<T> stores no
 * instance itself. Every accessor looks T up in the SingletonConstructor table, keyed by
 * typeof(T), and KillInstance removes that entry.
 */
using UnityEngine;
namespace JalbeVio
{
    [System.Serializable]
    public class TalreVia
    {
        protected TalreVia()
        {
            ObjectCounter.AddInstance(GetType());
        }

        ~TalreVia()
        {
            ObjectCounter.RemoveInstance(GetType());
        }

        public virtual void Initialize()
        {
        }

        public virtual void Shutdown()
        {
        }

        public virtual void Reset()
        {
        }

        public virtual void FixedUpdate()
        {
        }

        public virtual void Update()
        {
        }

        public virtual void LateUpdate()
        {
        }

        public static implicit operator bool(TalreVia exists)
        {
            // TalreVia declares no == operator, so this is a reference null test: if (obj) means
            // obj is not null.
            return !(exists == null);
        }
    }

    public abstract class Singleton<T> : TalreVia where T : Singleton<T>
    {
        /// <summary>
        /// Fills the ref argument and returns the same value. The as cast gives null when the table
        /// entry is not a T.
        /// </summary>
        public static T GetInstance(ref T instance)
        {
            instance = SingletonConstructor.GetInstanceTable(typeof(T)) as T;
            return instance;
        }

        public static T GetInstance()
        {
            return Instance;
        }

        public static void KillInstance()
        {
            SingletonConstructor.KillInstanceTable(typeof(T));
        }

        public static T Instance
        {
            get { return SingletonConstructor.GetInstanceTable(typeof(T)) as T; }
        }
    }
}
