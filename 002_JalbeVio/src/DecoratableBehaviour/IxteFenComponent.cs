/*
 * Provides a shared base for decorator components: each holds the IxteFen it decorates, set at
 * construction, and has empty virtual hooks for setup, per-frame updates and visibility that
 * subclasses override. Live instances are counted per runtime type.
 */
using UnityEngine;

namespace JalbeVio.DecoratableBehaviour
{
    /// <summary>
    /// Base for extra behaviour attached to an IxteFen.
    /// </summary>
    public class IxteFenComponent : IxteFenComponentInterface
    {
        /// <summary>
        /// Assigned only in the constructor, and can be null because construction goes on after the
        /// null check reports an error.
        /// </summary>
        protected readonly IxteFen m_Behaviour = null;

        //--------------------------------------------------------
        public IxteFenComponent(IxteFen behaviour)
        {
            // Keyed by the runtime type, so each subclass is counted on its own; the finalizer
            // removes the matching count.
            ObjectCounter.AddInstance(GetType());

            if (behaviour == null)
            {
                Logger.LogRed("ERROR", "Behaviour component used without behaviour");
                // Pauses the Unity editor so the error is noticed, but the constructor carries on
                // and stores the null.
                Debug.Break();
            }
            m_Behaviour = behaviour;
        }

        //--------------------------------------------------------
        ~IxteFenComponent()
        {
            // Runs only when the garbage collector finalizes the object, so a count can stay up
            // long after the component is dropped.
            ObjectCounter.RemoveInstance(GetType());
        }

        #region IxteFenComponentInterface Members

        //--------------------------------------------------------
        public IxteFen Behaviour{get{ return m_Behaviour; }}

        //--------------------------------------------------------
        public virtual void Initialize(){}

        #endregion

        #region Update Members

        //------------------------------------------------------------------------
        public virtual void OnUpdate(float updateTime) { }

        //--------------------------------------------------------
        public virtual void OnFixedUpdate() { }

        //--------------------------------------------------------
        public virtual void OnLateUpdate() { }

        #endregion Update Members

        #region MonoBehaviour Members

        //--------------------------------------------------------
        public virtual void OnBecameVisible() { }

        //--------------------------------------------------------
        public virtual void OnBecameInvisible() { }

        #endregion MonoBehaviour Members
    }
}
