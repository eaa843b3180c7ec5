using UnityEngine;
using JalbeVio.Pause;
using System.Collections.Generic;


namespace JalbeVio.Replay
{
    // class used to reset elements before a record replay
    public class ElementToResetForReplay : TalreVia
    { 
        public object ObjectToReset { get; set; }
        /// <summary>
        /// On the record clock: Time.time minus the pause total at the moment the element was
        /// added, as event times are.
        /// </summary>
        public float Time { get; set; }
    }

    /// <summary>
    /// Singleton that polls the registered recorders each frame and keeps only the last
    /// m_RecordTime seconds of events, in time order, for replay. Initialize must run before use,
    /// and Update, LateUpdate and FixedUpdate must be forwarded from a MonoBehaviour.
    /// </summary>
    public class RecorderManager : ManagerBase<RecorderManager>, IPausable
    {
        /// <summary>
        /// Different states of the recorder.
        /// </summary>
        public enum ERecordStatus
        {
            /// <summary>
            /// The values start at 1, so a fresh manager holds 0, which matches none of them.
            /// IsRecording and IsPaused are then both false, and LastRecordLength goes through
            /// RecordTime, which logs an error and returns 0.
            /// </summary>
            Stopped     = 0x1,
            Paused      = 0x2,
            Recording   = 0x3
        }

        protected ERecordStatus m_RecordStatus;
        protected float m_StartedRecording; // the time when we started to record.
        protected float m_TimePaused = 0.0f; // time elapsed while a record has been paused during a recording
        protected float m_PausedAt = 0.0f; // the time when we paused the current record (=> recordTime)
        protected float m_StoppedAtLength = 0f; // the length of the last record (obtained after we stop to record)
        protected int m_IndexDoNotDelete = 0; // the current ID we give to our event for sorting goal ( index event when DoNotDelete is true in a active RecordedEventBase.
        protected float m_RecordTime = 7f;  // the length of the record in seconds.
        /// <summary>
        /// Fixed frames between two compactions of m_EventList. SetRecordLengthInSeconds recomputes
        /// it from the record length.
        /// </summary>
        protected int m_FixedFrameBetweenClear = 90;
        protected bool m_AuthorizedRecord = true;
        protected List<ElementToResetForReplay> m_ResetList = new List<ElementToResetForReplay>();     // when we replay, elements in this list will be reset ( like a block that has been moved)
        protected List<EventRecorderBase> m_RecorderList = new List<EventRecorderBase>();               // all recorders that will be used
        protected List<RecordedEventBase> m_EventList = new List<RecordedEventBase>();                  // all recorders that has been used for this record
        protected PauseManager m_PauseManager;
        protected bool m_SystemPaused;
        private int m_FixedFrameElapsed;

        #region Singleton Methods
        protected RecorderManager() { }
        public static TalreVia CreateInstance()
        {
            // An existing instance is returned as is. Otherwise this method registers itself as
            // the creator, so later lookups through the singleton tables find it, and then builds
            // a new manager.
            if (SingletonConstructor.ContainsInstance(typeof(RecorderManager)))
            {
                return SingletonConstructor.GetInstanceTable(typeof(RecorderManager));
            }
            // this test is made for unity initialisation order problem, so you can get this instance in Awake and use it in Start (even if the singleton instance as not been created before)
            if (SingletonConstructor.ContainsConstructor(typeof(RecorderManager)) == false)
            {
                Logger.Log("Warning", "RecorderManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(RecorderManager), CreateInstance);
            }
            return new RecorderManager();
        }
        #endregion

        // Must be called to use the manager
        public override void Initialize()
        {
            // m_PauseManager must be set before Register, which calls into it.
            Singleton<PauseManager>.GetInstance(ref m_PauseManager);
            Register(PauseManager.ELayer.Game);
        }

        // Must be called from Monobehaviour Update
        public override void Update()
        {
            if (m_SystemPaused)
            {
                // Time spent in a system pause is summed so that RecordTime and every event time
                // leave it out.
                m_TimePaused += Time.deltaTime;
            }
        }

        // Must be called from Monobehaviour LateUpdate
        public override void LateUpdate()
        {
            if (IsRecording() == false)
                return; // should not work

            // Authorization is checked every frame. Revoking it stops the record at the next
            // LateUpdate or FixedUpdate.
            if (CanRecord() == false)
            {
                StopRecording(); // no more authorization to continue the record !
                return;
            }

            // During a system pause the status stays Recording, but nothing is recorded.
            if (m_SystemPaused)
                return;
            // Recorders not flagged IsFixedUpdate are polled here.
            RecordAction(false);
        }

        // Must be called from Monobehaviour FixedUpdate
        public override void FixedUpdate()
        {
            if (IsRecording() == false)
                return; // should not work

            if (CanRecord() == false)
            {
                StopRecording(); // no more authorization to continue the record !
                return;
            }

            if (m_SystemPaused)
                return;

            // Sliding window: once the record is longer than m_RecordTime, its start moves forward
            // by one fixed step each fixed frame, so the length stays near m_RecordTime. Inside
            // FixedUpdate, Time.deltaTime returns the fixed step.
            if (RecordTime() > m_RecordTime)
            {
                m_FixedFrameElapsed++;
                m_StartedRecording += Time.deltaTime;

                int i;
                // Walks from the front only while slots are empty or older than the new start,
                // which relies on m_EventList being in time order. DoNotDelete events are passed
                // over and kept.
                for (i = 0; i < m_EventList.Count && (m_EventList[i] == false || m_EventList[i].Time <= m_StartedRecording); i++)
                {
                    // comparing time is okay since the list is ordered.
                    RecordedEventBase ev = m_EventList[i];

                    if (ev == false || ev.DoNotDelete == true)
                        continue;
                    else
                    {
                        // link/unlink previous and next
                        RecordedEventBase prevEv = ev.NextRecordedEvent;
                        RecordedEventBase nextEv = ev.PreviousRecordedEvent;
                        // prevEv holds the event after ev and nextEv the one before it. These
                        // lines splice ev out of its chain so its neighbours point at each other.
                        // With no event before ev, the follower becomes the head.
                        if (prevEv != null) prevEv.PreviousRecordedEvent = null;
                        if (nextEv != null)
                        {
                            nextEv.NextRecordedEvent = prevEv;
                            if (prevEv != null) prevEv.PreviousRecordedEvent = nextEv;
                        }
                        // The slot is nulled rather than removed so the loop's indices stay valid.
                        // The compaction below drops the nulls.
                        m_EventList[i] = null;
                    }
                }

                // Compaction runs every m_FixedFrameBetweenClear * timeScale fixed frames. With
                // the default 90 at timeScale 0.5, that is every 45 fixed frames.
                if (m_FixedFrameElapsed >= (m_FixedFrameBetweenClear * Time.timeScale))
                {
                    m_FixedFrameElapsed = 0;

                    List<RecordedEventBase> recordedEventArray = new List<RecordedEventBase>();
                    for (i = 0; i < m_EventList.Count; i++)
                    {
                        if (m_EventList[i] == true)
                        {
                            recordedEventArray.Add(m_EventList[i]);
                        }
                    }
                    m_EventList = recordedEventArray;
                }
            }

            // Fixed-update recorders run after trimming, whether or not the window moved.
            RecordAction(true); // record data that aren't saved with the other recorder which are saved in Update func.
        }

        public override void Shutdown()
        {
            base.Shutdown();
            m_PauseManager = null;
        }

        #region Get/Remove Record 
        /// <summary>
        /// Return the time (in seconds) the record of events is.
        /// If set to paused, it returns the time that the record was got until it got paused.
        /// </summary>
        ///<remarks>
        /// The value return doesn't take in account the pause moment as time has been set to pause.
        /// </remarks>
        public float RecordTime()
        {
            if (m_RecordStatus != ERecordStatus.Recording)
            {
                Logger.Log("Error", "There is no recording time, because the manager is not in recording state.");
                return 0.0f;
            }

            // Example: started at 10, now 20, paused 3 seconds in total gives 7.
            return Time.time - m_StartedRecording - m_TimePaused;
        }

        /// <summary>
        /// Return the date when the recording started.
        /// </summary>
        public float GetRecordStartTime()
        {
            return m_StartedRecording;
        }

        /// <summary>
        /// Returns if the manager is recording a record or not.
        /// </summary>
        public bool IsRecording()
        {
            return m_RecordStatus == ERecordStatus.Recording;
        }
        
        /// <summary>
        /// Returns if the manager has been paused.
        /// </summary>
        public bool IsPaused()
        {
            return m_RecordStatus == ERecordStatus.Paused;
        }
        
        /// <summary>
        /// Returns the duration (in seconds) of the last Record.
        /// If the manager is recording returns the RecordTime.
        /// </summary>
        public float LastRecordLength()
        {
            // When Paused, this returns m_PausedAt, which StartRecording(float) sets.
            if (m_RecordStatus == ERecordStatus.Paused)
                return m_PausedAt;
            else if (m_RecordStatus != ERecordStatus.Stopped)
                return RecordTime();
            else
                return m_StoppedAtLength;
        }
        
        /// <summary>
        /// Returns the full list of recording events.
        /// </summary>
        public List<RecordedEventBase> GetEventsList()
        {
            // Empty slots are dropped by replacing m_EventList with a new list. The caller gets
            // the manager's own list, and any reference to the previous list no longer follows it.
            int i;
            List<RecordedEventBase> recordedEventArray = new List<RecordedEventBase>();
            for (i = 0; i < m_EventList.Count; i++)
            {
                if (m_EventList[i] == true)
                {
                    recordedEventArray.Add(m_EventList[i]);
                }
            }
            m_EventList = recordedEventArray;

            return m_EventList;
        }
        /// <summary>
        /// Returns the list of elements that will be reset upon replay.
        /// </summary>
        public List<ElementToResetForReplay> GetResetList()
        {
            return m_ResetList;
        }
        #endregion

        #region Set Record
        /// <summary>
        /// Set if the manager can record or not.
        /// </summary>
        public bool AuthorizedRecord
        {
            get { return m_AuthorizedRecord; }
            set { m_AuthorizedRecord = value; }
        }
        
        /// <summary>
        /// Set the duration of the record (in seconds)
        /// </summary>
        public void SetRecordLengthInSeconds(float recordLength)
        {
            m_RecordTime = recordLength;
            // Example: 7 s with a fixed step of 0.02 s is 350 fixed frames, and 25% of that
            // truncates to 87. This uses the fixed step current at the time of the call.
            m_FixedFrameBetweenClear = (int)((m_RecordTime / Time.fixedDeltaTime) * 0.25f); // we will remove 25% of the fixed frame recorded passed the length of the record.
        }
        #endregion

        #region EventRecord Methods
        /// <summary>
        /// Trigger a record action on registered recorders ( should be called before altering state of a recordable).
        /// </summary>
        private void RecordAction(bool isFixedUpdate)
        {
            // Only recorders whose IsFixedUpdate matches the caller are polled, so each recorder
            // runs once per frame of its own kind.
            foreach (EventRecorderBase recorder in m_RecorderList)
                if (isFixedUpdate == recorder.IsFixedUpdate)
                    RecordAction(recorder, false, null);
        }

        /// <summary>
        /// Trigger a record action on a singular recorder ( should be called before altering state of a recordable).
        /// </summary>
        private void RecordAction(EventRecorderBase eventRecorder, bool isManualRecord, object data)
        {
            if (eventRecorder == null)
                return;

            RecordedEventBase recordedEvent = null;
            if (isManualRecord == true)
                recordedEvent = eventRecorder.ManualRecord(data);
            else
                recordedEvent = eventRecorder.Record();
            
            // A recorder may return null to record nothing this frame.
            if (recordedEvent != null)
            {
                recordedEvent.ManuallyRecorded = isManualRecord; // set if manually recorded or not
                recordedEvent.Time -= m_TimePaused; // regarding the time the record has been paused, we take it in account for the record. Didn't made that in RecordTime function for more precision.
                m_EventList.Add(recordedEvent);
            }
        }

        /// <summary>
        /// Reset the event list without destroying old elements.
        /// </summary>
        private void ClearEventList()
        {
            if (m_EventList != null)
                m_EventList.Clear();

            if (m_RecorderList != null)
                for (int i = 0; i < m_RecorderList.Count; ++i)
                {
                    EventRecorderBase recorder = m_RecorderList[i];
                    // Chain heads are cleared so the next events don't link to the discarded ones.
                    recorder.PreviousRecordedEvent = null;
                }
        }

        /// <summary>
        /// Remove the transform event from other events.
        /// </summary>
        private void RemoveTransformEventIfReset(Transform gpTrans)
        {
            for (int i = 0; i < m_EventList.Count; ++i)
            {
                RecordedEventTransform eventTransform = m_EventList[i] as RecordedEventTransform;
                if (eventTransform && eventTransform.Transform == gpTrans)
                {
                    // The i-- rechecks the slot that the removal shifted down.
                    m_EventList.RemoveAt(i--);
                }
            }
        }

        #endregion

        #region Replay Methods
        /// <summary>
        /// Prepare the manager for a replay after having stopped recording. (should be called before launching the replay)
        /// </summary>
        public void PostReplay()
        {
            List<RecordedEventBase> events = GetEventsList();

            for (int i = 0; i < events.Count; ++i)
            { 
                events[i].PostReplay();

                // An event with no next one is the last of its chain.
                if (events[i].NextRecordedEvent == null)
                    events[i].PrepareLastRecord();
            }
        }

        /// <summary>
        /// Prepare the manager for a live record before launch the replay. (should be called after the replay has been launched)
        /// </summary>
        public void PrepareForReplay()
        {

            List<RecordedEventBase> events = GetEventsList();
            List<ElementToResetForReplay> resetList = GetResetList();
            
            // Needs at least one event whenever the reset list has entries, since events[0] is
            // read. As the first of a time-ordered list, it is the earliest kept event.
            for (int n = 0; n < resetList.Count; ++n)
                if (events.Count > 0 && resetList[n].Time > events[0].Time) // must only set values if the object would have been altered later 
                    ResetObject(resetList[n]);
            
            for (int i = 0; i < events.Count; ++i)
            { 
                events[i].ResetImportantAction();
                events[i].PrepareForReplay();

                // An event with no previous one is the first of its chain.
                if (events[i].PreviousRecordedEvent == null)
                    events[i].PrepareFirstRecord();
            }
        }
        #endregion

        #region Record Methods
        /// <summary>
        /// Begin a recording ( can resume on a paused recording, if not paused it restart the record )
        /// </summary>
        /// <param name="startTime">reset the recording starting at a specific time</param>
        public void StartRecording(float startTime)
        {
            if (m_EventList.Count >= 0)
            {
                // Walks backwards so a removal doesn't shift elements still to visit. Events at or
                // after startTime are dropped.
                for (int i = m_EventList.Count - 1; i >= 0; --i)
                {
                    RecordedEventBase recordedEvent = m_EventList[i];

                    if (recordedEvent != null && recordedEvent.Time >= startTime)
                        m_EventList.Remove(recordedEvent);
                }
            }

            // Used only if the status is Paused: StartRecording then places the start so that
            // RecordTime resumes at startTime. In any other state, ResetBeforeRecording clears the
            // events anyway.
            m_PausedAt = startTime;

            StartRecording();
        }

		/// <summary>
		/// Begin a recording ( can resume on a paused recording, if not paused it restart the record )
		/// </summary>
		public void StartRecording()
		{
			// Without authorization the call is ignored and the status is left as it was.
			if (CanRecord() == false)
				return;

			if (m_RecordStatus == ERecordStatus.Paused)                 // we should simply resume the pause so avoid reseting all.
			{
				// Example: m_PausedAt 4 and Time.time 30 give a start of 26, so RecordTime returns
				// 4 minus the paused total.
				m_StartedRecording = Time.time - m_PausedAt;
			}
			else
			{
                ResetBeforeRecording();
			}

			m_RecordStatus = ERecordStatus.Recording;
		}
        
        /// <summary>
        /// Add a recorder, it will be called on record.
        /// </summary>
        public void Add(EventRecorderBase eventRecorder)
        {
            m_RecorderList.Add(eventRecorder);
        }
        
        /// <summary>
        /// Remove the recorder, it will no longer be callede.
        /// </summary>
        public void RemoveRecorder(EventRecorderBase eventRecorder)
        {
            if (eventRecorder != null)
                m_RecorderList.Remove(eventRecorder);
        }

        /// <summary>
        /// Remove all recorders.
        /// </summary>
        public void ResetRecorderManager()
		{
            ClearEventList();
			m_TimePaused = 0.0f;
			// clear all our tables 
			m_RecorderList.Clear();
            m_ResetList.Clear();			
		}
        
        /// <summary>
        /// Stop the recording.
        /// </summary>
        public void StopRecording()
        {
            // Only a running record can be stopped. From Paused or Stopped this just logs.
            if (m_RecordStatus != ERecordStatus.Recording)
            {
                Logger.Log("Error", "Unable to stop recording.");
                return;
            }

            // The length is read before the status changes, because RecordTime returns 0 outside
            // Recording.
            m_StoppedAtLength = RecordTime();
            m_RecordStatus = ERecordStatus.Stopped;
        }
        
        /// <summary>
        /// Trigger a manual record.
        /// </summary>
        public void DoManualRecord(EventRecorderBase eventRecorder)
        {
            RecordAction(eventRecorder, true, null);
        }
        
        /// <summary>
        /// Trigger a manual record with data passed by parameter.
        /// </summary>
        /// <remarks>
        /// Can be used to record some extra infos related to the recorder.
        /// </remarks>
        public void DoManualRecord(EventRecorderBase eventRecorder, object data)
        {
            RecordAction(eventRecorder, true, data);
        }
        #endregion

        #region Virtual Methods
        /// <summary>
        /// Set different elements to zero before starting a record ( :
        /// </summary>
        protected virtual void ResetBeforeRecording()
        {
            // Only per-record state is reset. m_RecordTime and the recorder list are kept.
            m_StartedRecording = Time.time;
            m_TimePaused = 0.0f;
            m_IndexDoNotDelete = 0;

            // Reset records and elements to reset.
            ClearEventList();
            m_ResetList.Clear();
        }
        
        /// <summary>
        /// Reset the element.
        /// </summary>
        protected virtual void ResetObject(ElementToResetForReplay element)
        {
        }
        
        /// <summary>
        /// Add an object to the reset list.
        /// </summary>
        public virtual void AddObjectToResetList(object objectToReset)
        {
            ElementToResetForReplay element = new ElementToResetForReplay();
            element.ObjectToReset = objectToReset;
            // Compared against events[0].Time in PrepareForReplay, so both must use the same
            // clock.
            element.Time = Time.time - m_TimePaused; // elements to reset must take the made record time. ( but shouldn't take the time the game has been paused ). 

            m_ResetList.Add(element);
        }
        
        /// <summary>
        /// Return if we can record or not.
        /// </summary>
        protected virtual bool CanRecord()
        {
            return m_AuthorizedRecord;
        }
        #endregion

        #region IPausable Implementation 
        /// <summary>
        /// Pause the manager.
        /// </summary>
        public object[] Pause(object layer)
        {
            m_SystemPaused = true;
            // Nothing has to be handed back to Resume, so null is returned.
            return null;
        }

        /// <summary>
        /// Register to the pause manager.
        /// </summary>
        public void Register(object layer)
        {
            // Needs m_PauseManager, which Initialize sets.
            m_PauseManager.RegisterObject(this, layer);
        }

        /// <summary>
        /// Resume the pause manager.
        /// </summary>
        public void Resume(object[] param, object layer)
        {
            m_SystemPaused = false;
        }

        /// <summary>
        /// Unregister from the pause manager.
        /// </summary>
        public void Unregister()
        {
            m_PauseManager.UnregisterObject(this);
        }
        #endregion
    }
}
