/*
 * Records events as a doubly linked chain. Each Record or ManualRecord call creates an event,
 * stamps it with Time.time and links it after the last one. If that last event is at or before the
 * recorder manager's record start time and not marked DoNotDelete, the new event starts a fresh
 * chain instead. The shadow recorder marks its events DoNotDelete, so they are never dropped this
 * way.
 */
using UnityEngine;

namespace JalbeVio.Replay
{
    #region EventRecorderBase

    /// <summary>
    /// 事件记录器
    /// </summary>
    public class EventRecorderBase : TalreVia
    {
        protected bool m_IsFixedUpdate = true;
        protected RecordedEventBase m_PreviousRecordedEvent;
        protected RecorderManager m_RecorderManager;
        protected ReplayManager m_ReplayManager;

        public RecordedEventBase PreviousRecordedEvent
        {
            get { return m_PreviousRecordedEvent; }
            set { m_PreviousRecordedEvent = value; }
        }

        public bool IsFixedUpdate
        {
            get { return m_IsFixedUpdate; }
            set { m_IsFixedUpdate = value; }
        }

        public static implicit operator bool(EventRecorderBase exists)
        {
            // True for any non-null recorder, so a recorder can be tested directly in an if.
            return !(exists == null);
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public EventRecorderBase(RecorderManager recorderManager, ReplayManager replayManager)
        {
            this.m_PreviousRecordedEvent = null;

            this.m_RecorderManager = recorderManager;
            this.m_ReplayManager = replayManager;
        }

        /// <summary>
        /// 连接当前录制动作和上一个录制动作
        /// </summary>
        public virtual void LinkerRecordedEvent(RecordedEventBase newRecordedEvent)
        {
            if (null != m_PreviousRecordedEvent)
            {
                // With a record start time of 10, a previous event at 8 or exactly 10 is dropped
                // from the chain, while one at 12 is kept.
                if (m_PreviousRecordedEvent.Time <= m_RecorderManager.GetRecordStartTime() &&
                    !m_PreviousRecordedEvent.DoNotDelete)
                {
                    // Only this recorder's reference is cleared; the dropped event keeps whatever
                    // links it already had.
                    m_PreviousRecordedEvent = null;
                }
            }

            newRecordedEvent.PreviousRecordedEvent = m_PreviousRecordedEvent;
            if (null != m_PreviousRecordedEvent)
                m_PreviousRecordedEvent.NextRecordedEvent = newRecordedEvent;

            // The new event becomes the tail, so the next call links after it.
            m_PreviousRecordedEvent = newRecordedEvent;
        }

        /// <summary>
        /// 记录当前动作
        /// 可被重写改成你想要的
        /// </summary>
        /// <returns>
        /// 返回已被记录的RecordedActionBase派生类对象
        /// </returns>
        public virtual RecordedEventBase Record()
        {
            RecordedEventBase newAction = new RecordedEventBase(m_RecorderManager, m_ReplayManager);

            BaseRecord(newAction);

            return newAction;
        }

        /// <summary>
        /// 记录当前动作
        /// 可被重写改成你想要的
        /// </summary>
        /// <returns>
        /// 返回已被记录的RecordedActionBase派生类对象
        /// </returns>
        public virtual RecordedEventBase ManualRecord(object data)
        {
            // The base ignores data and records exactly as Record does.
            return this.Record();
        }

        public virtual void BaseRecord(RecordedEventBase newAction)
        {
            // This stamp is what the next LinkerRecordedEvent call compares with the record start
            // time.
            newAction.Time = Time.time;

            LinkerRecordedEvent(newAction);
        }
    }

    #endregion

    #region EventRecorderShadow

    /// <summary>
    /// 阴影事件记录器
    /// </summary>
    public class EventRecorderShadow : EventRecorderBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public EventRecorderShadow(Graphics.ShadowScript shadowScript, RecorderManager recorderManager,
            ReplayManager replayManager)
            : base(recorderManager, replayManager)
        {
            m_ShadowScript = shadowScript;
        }

        /// <summary>
        /// 重写record
        /// </summary>
        public override RecordedEventBase ManualRecord(object data)
        {
            RecordedEventBase newAction = new RecordedEventShadow(m_ShadowScript, data, m_RecorderManager, m_ReplayManager);

            newAction.Time = Time.time;
            // DoNotDelete keeps later events linked to this one even after its time falls at or
            // before the record start time.
            newAction.DoNotDelete = true;

            LinkerRecordedEvent(newAction);

            return newAction;
        }

        private Graphics.ShadowScript m_ShadowScript;
    }

    #endregion

} // namespace Replay
