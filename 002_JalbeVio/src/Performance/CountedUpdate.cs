/*
 * Lets a caller throttle its Update, FixedUpdate and LateUpdate work by counting calls. Each Can*
 * method increments its own counter and returns true once the counter reaches the matching
 * interval, then starts again from zero. When UseControl is false, every call returns true and the
 * counters are left untouched. The constructors also register and unregister each instance with
 * ObjectCounter.
 */
using UnityEngine;

namespace JalbeVio.Performance
{
    [System.Serializable]
    public class CountedUpdate
    {
        [SerializeField]
        int m_UpdateFrameInterval;
        [SerializeField]
        int m_FixedUpdateFrameInterval;
        [SerializeField]
        int m_LateUpdateFrameInterval;

        /// <summary>
        /// Defaults to true, so throttling is on unless it is disabled.
        /// </summary>
        [SerializeField]
        bool m_UseControl = true;

        /// <summary>
        /// Call counters are not serialized, so they start at zero in each new instance.
        /// </summary>
        int m_UpdateFrameCount;
        int m_FixedUpdateFrameCount;
        int m_LateUpdateFrameCount;

        #region constructor
        public CountedUpdate()
            : this(0, 0, 0)
        { }
        public CountedUpdate(int _UpdateTime)
            : this(_UpdateTime, 0, 0)
        { }
        public CountedUpdate(int _UpdateTime, int _FixedUpdateTime)
            : this(_UpdateTime, _FixedUpdateTime, 0)
        { }
        public CountedUpdate(int _UpdateTime, int _FixedUpdateTime, int _LateUpdateTime)
        {
            // Counted per runtime type, and the finalizer removes the count when the object is
            // collected.
            ObjectCounter.AddInstance(GetType());
            m_UpdateFrameInterval = _UpdateTime;
            m_FixedUpdateFrameInterval = _FixedUpdateTime;
            m_LateUpdateFrameInterval = _LateUpdateTime;
        }
        #endregion
        ~CountedUpdate()
        {
            ObjectCounter.RemoveInstance(GetType());
        }
        /// <summary>
        /// Returns wether the update should take effect
        /// </summary>
        /// <returns> false if no effect expected</returns>
        public bool CanUpdate()
        {
            if (!m_UseControl)
                return true;
            // With an interval of 3, the first two calls return false and the third returns true
            // and resets the count. An interval of 0 or 1 lets every call through.
            m_UpdateFrameCount++;
            if (m_UpdateFrameCount >= m_UpdateFrameInterval)
            {
                m_UpdateFrameCount = 0;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns wether the fixedupdate should take effect
        /// </summary>
        /// <returns> false if no effect expected</returns>
        public bool CanFixedUpdate()
        {
            if (!m_UseControl)
                return true;
            // Same counting as CanUpdate, using the fixed-update interval and counter.
            m_FixedUpdateFrameCount++;
            if (m_FixedUpdateFrameCount >= m_FixedUpdateFrameInterval)
            {
                m_FixedUpdateFrameCount = 0;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns wether the lateupdate should take effect
        /// </summary>
        /// <returns> false if no effect expected</returns>
        public bool CanLateUpdate()
        {
            if (!m_UseControl)
                return true;
            // Same counting as CanUpdate, using the late-update interval and counter.
            m_LateUpdateFrameCount++;
            if (m_LateUpdateFrameCount >= m_LateUpdateFrameInterval)
            {
                m_LateUpdateFrameCount = 0;
                return true;
            }
            return false;
        }

        #region Setter/Getter
        public bool UseControl
        {
            get { return m_UseControl; }
            set { m_UseControl = value; }
        }
        public int UpdateFrameInterval
        {
            get { return m_UpdateFrameInterval; }
            set { m_UpdateFrameInterval = value; }
        }
        [SerializeField]
        public int FixedUpdateFrameInterval
        {
            get { return m_FixedUpdateFrameInterval; }
            set { m_FixedUpdateFrameInterval = value; }
        }
        [SerializeField]
        public int LateUpdateFrameInterval
        {
            get { return m_LateUpdateFrameInterval; }
            set { m_LateUpdateFrameInterval = value; }
        }
        #endregion
    }
}
