using UnityEngine;
using System.Collections.Generic;

namespace JalbeVio.Replay
{
	/// <summary>
	/// Replays RecorderManager events. It pauses the Game layer, advances its own replay time, and
	/// interpolates each event chain. Play resumes once every chain is used up.
	/// </summary>
	public class ReplayManager : ManagerBase<ReplayManager>, Pause.IPausable
	{
		////////CONFIGURABLE ATTRIBUTES////////

        public bool AuthorizedReplay
        {
            get
            {
                return m_AuthorizedReplay;
            }
            set
            {
                m_AuthorizedReplay = value;
            }
        }

		public float TimeScale
		{
			get
			{
				return m_TimeScale;
			}
			set
			{
				m_TimeScale = value;
			}
		}

		public float TimeToReplayBeforeDeath
		{
			get
			{
				return m_TimeToReplayBeforeDeath;
			}
			set
			{
				m_TimeToReplayBeforeDeath = value;
			}
		}

		public float WaitingTimeAfterReplay
		{
			get
			{
				return m_WaitingTimeAfterReplay;
			}
			set
			{
				m_WaitingTimeAfterReplay = value;
			}
		}

		protected float	m_TimeScale = 1f;
		protected bool 	m_AuthorizedReplay = true;
		protected float m_TimeToReplayBeforeDeath = 2f;	//Put 0 to be immediatily slowed
		protected float m_WaitingTimeAfterReplay = 3f;	//Put lower than 0 to wait for user action
		

		////////VARIABLES EXPOSED BY ACCESSORS////////

		protected float m_ReplayTime;
		protected float m_FirstActionTime;	//Not changed at Initialize(). We don't want to Apply EVERYTHING
		protected bool  m_ForceToApplyTillEvent;

		protected float m_CurrentWaitingTimeAfterReplay;

        //Whether the replay camera will react according to player movements.
        //E.g.: The camReplay will move to the left according to the player.
        protected bool m_ComplexReplayCamera;

		protected bool m_ViewingReplay  = false;
		protected Camera m_ReplayCam;

		/// <summary>
		/// Holds one slot per event chain: the next pending event of that chain, or null once the
		/// chain is done.
		/// </summary>
		protected List<RecordedEventBase> m_CurrentRecordedEventList = new List<RecordedEventBase>();

		////////MANAGERS////////
		protected Pause.PauseManager m_PauseManager;
        protected bool m_SystemPaused;
		protected RecorderManager m_RecorderManager;
		protected NotifierManager m_NotifierManager;

		////////STRUCTURE_SINGLETON_CREATOR////////
		
		/// <summary>
		/// Prevents constructor from being accessible directly. ReplayManager::CreateInstance() is supposed to be called by SingletonCreator.
		/// </summary>
		protected ReplayManager () {}
		
		/// <summary>
		/// Meant to be called only by SingletonConstructor
		/// </summary>
		/// <returns>
		/// The instance of ReplayManager
		/// </returns>
		public static TalreVia CreateInstance () {
			//fetching instance if already defined
			if (SingletonConstructor.ContainsInstance (typeof(ReplayManager)))
				return SingletonConstructor.GetInstanceTable(typeof(ReplayManager));
			
			//if you are in this section, your singleton is NOT defined in SingletonCreator
			if (!SingletonConstructor.ContainsConstructor (typeof(ReplayManager))){
				Logger.Log("Warning", "ReplayManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable (typeof(ReplayManager), new SingletonConstructor.Construct (CreateInstance));
			}
			return new ReplayManager();
		}
		
		////////COMMON_FUNCTIONS////////
		
		/// <summary>
		/// Initialize this instance.
		/// </summary>
		public override void Initialize () {
			base.Initialize();

			Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);
			Singleton<RecorderManager>.GetInstance(ref m_RecorderManager);
			Singleton<Pause.PauseManager>.GetInstance(ref m_PauseManager);
		}
		
		/// <summary>
		/// Update this instance.
		/// </summary>
		public override void Update () {
            // A system pause freezes replay time too, separately from m_ViewingReplay.
            if (m_SystemPaused) return;

			if (!m_ViewingReplay)
				return;

			UpdateReplayTime();

			InterpolateBetweenPrevAndNext();
		}
		
		/// <summary>
		/// FixedUpdate this instance.
		/// </summary>
		public override void FixedUpdate () {
		}
		
		/// <summary>
		/// LateUpdate this instance.
		/// </summary>
		public override void LateUpdate () {
		}
		
		/// <summary>
		/// Shutdown this instance.
		/// </summary>
		public override void Shutdown () {
			base.Shutdown ();

			m_PauseManager = null;
			m_RecorderManager = null;
		}


		////////REPLAYMANAGER_FUNCTIONS////////



		public void SkipReplay () {
			if (!m_ViewingReplay)
				return;

			List<RecordedEventBase> RecordedEventList = m_RecorderManager.GetEventsList();
			// This needs a non-empty list sorted by time. The next Update consumes every event,
			// and the replay stops one Update later.
			m_ReplayTime = RecordedEventList[RecordedEventList.Count-1].Time;
		}

		public bool IsReplaying () {
			return m_ViewingReplay;
		}

		public void StartReplayFrom (float timepoint) {
			StartReplay();
			// Zero keeps the time StartReplay left, including any set by SetSpecificReplayTime.
			if (timepoint == 0) return;
			// FirstApply already ran at the earlier time, so events up to timepoint are applied by
			// the next Update's catch-up loop.
			m_ReplayTime = timepoint;
		}

		/////////PROTECTED_FUNCTIONS////////
		
		protected void UpdateReplayTime () {
			//No need to execute it slomo
			if (m_TimeScale <= 0) return;

			// For example, m_TimeScale 0.5 and a 0.016 s frame advance the replay by 0.008 s. A
			// value of 0 or less freezes it.
			m_ReplayTime += Time.deltaTime * m_TimeScale;
		}

		protected void TimelessApplyAction () {
			List<RecordedEventBase> RecordedEventList = m_RecorderManager.GetEventsList();
			int i;
			for (i = 0 ; i < RecordedEventList.Count && m_ForceToApplyTillEvent ; ++i) {
				if (RecordedEventList[i].NextRecordedEvent == null)
					RecordedEventList[i].ApplyAction(1.0f);
				//If it is a OnLaunch, THEN all previous action will be applied. No need to check for m_ForceToApplyTillEvent
				if (RecordedEventList[i].ManuallyRecorded)
					RecordedEventList[i].ApplyImportantAction();
			}
			if (i >= RecordedEventList.Count) {
				Logger.Log("Error", "OnLaunch not detected");
				return;
			}
			m_ReplayTime = RecordedEventList[i].Time;
		}
		
		/// <summary>
		/// For each chain, events whose time has passed are consumed, and the pending one is
		/// interpolated from its previous event.
		/// </summary>
		protected void InterpolateBetweenPrevAndNext () {
			//Ok because if the replayTime is wrong, the recording will be false anyway
			float RTCopy = ReplayTime;

			//Contain true if all action have been applied.
			//Because we are 100% sure that for one update, all action will be applied.
			//After that update, stop replay.
			bool EverythingApplied = true;
			// The replay stops only on a pass that finds every slot null. That happens the Update
			// after the last event is consumed.
			for (int i = 0; i < m_CurrentRecordedEventList.Count; ++i) {
				RecordedEventBase currentREB = m_CurrentRecordedEventList[i];
				if (currentREB == null)
					continue;

				// Any non-null slot, even one consumed on this pass, keeps the replay running one
				// more Update.
				EverythingApplied = false;
				//Check the next recorded event
				if (currentREB.Time <= RTCopy) {
					//Directly replace the "current" recorded event by the next one
					m_CurrentRecordedEventList[i] = currentREB.NextRecordedEvent;
					//-1 because we want to perform the same iteration on the next event
					--i;
					//Declaring this event as done
					currentREB.ApplyLastImportantAction();
					// Only the last event of a chain is applied at full weight when consumed;
					// earlier ones give way to their successor's interpolation.
					if (currentREB.NextRecordedEvent == null)
						currentREB.ApplyAction (1);
					//Blank shot just to be sure and avoid an important action not applied if it was not done yet
					if (!currentREB.IsActionApplied && currentREB.ManuallyRecorded)
						currentREB.ApplyImportantAction();
				}
				//Not ready yet, just compute
				else {
					//skips if there's no previous, no need to compute
					if (currentREB.PreviousRecordedEvent != null) {
						float Interp = 1;
						// A previous event is consumed only once its time has passed, so Interp
						// stays in [0,1). For example, previous 2.0, current 3.0 and time 2.25
						// give 0.25.
						if (currentREB.Time >= RTCopy){
							// Holds the previous state until the event time is reached, then
							// jumps.
							if (currentREB.DoNotLerp)
								Interp = 0.0f;
							else
								Interp = (RTCopy - currentREB.PreviousRecordedEvent.Time)/(currentREB.Time-currentREB.PreviousRecordedEvent.Time);
						}
						currentREB.ApplyLastImportantAction();
						currentREB.ApplyAction(Interp);
						//Blank shot just to be sure and avoid an important action not applied if it was not done yet
						if (Interp == 1 && !currentREB.IsActionApplied && currentREB.ManuallyRecorded)
							currentREB.ApplyImportantAction();
					}
				}
			}

			//If EverythingApplied is still true at this moment, then we are 100% sure replay is finished!
			if (EverythingApplied)
				StopReplay();
		}

		/// <summary>
		/// Applies the actions until ReplayTime.
		/// Should be called only at the beginning of StartReplay()
		/// </summary>
		protected void FirstApply () {
			// This mirrors InterpolateBetweenPrevAndNext but never stops the replay, so
			// StartReplay cannot end the replay in the same call.
			float RTCopy = ReplayTime;
			
			for (int i = 0; i < m_CurrentRecordedEventList.Count; ++i) {
				RecordedEventBase currentREB = m_CurrentRecordedEventList[i];
				if (currentREB == null)
					continue;
				
				//Check the next recorded event
				if (currentREB.Time <= RTCopy) {
					//Directly replace the "current" recorded event by the next one
					m_CurrentRecordedEventList[i] = currentREB.NextRecordedEvent;
					//-1 because we want to perform the same iteration on the next event
					--i;
					//Declaring this event as done
					currentREB.ApplyLastImportantAction();
					if (currentREB.NextRecordedEvent == null)
						currentREB.ApplyAction (1);
					//Blank shot just to be sure and avoid an important action not applied if it was not done yet
					if (!currentREB.IsActionApplied && currentREB.ManuallyRecorded)
						currentREB.ApplyImportantAction();
				}
				//Not ready yet, just compute
				else  {
					//skips if there's no previous, no need to compute
					if (currentREB.PreviousRecordedEvent != null) {
						float Interp = 1;
						if (currentREB.Time >= RTCopy){
							if (currentREB.DoNotLerp)
								Interp = 0.0f;
							else
								Interp = (RTCopy - currentREB.PreviousRecordedEvent.Time)/(currentREB.Time-currentREB.PreviousRecordedEvent.Time);
						}
						currentREB.ApplyLastImportantAction();
						currentREB.ApplyAction(Interp);
						//Blank shot just to be sure and avoid an important action not applied if it was not done yet
						if (Interp == 1 && !currentREB.IsActionApplied && currentREB.ManuallyRecorded)
							currentREB.ApplyImportantAction();
					}
				}
			}
		}

		/// <summary>
		/// Skips each chain past events strictly before time without applying them; an event at
		/// exactly time stays pending.
		/// </summary>
		protected void InitCurrentREBListFromTime (float time) {
			for (int i = 0; i < m_CurrentRecordedEventList.Count; ++i) {
				if (m_CurrentRecordedEventList[i] != null && m_CurrentRecordedEventList[i].Time < time) {
					m_CurrentRecordedEventList[i] = m_CurrentRecordedEventList[i].NextRecordedEvent;
					//-1 because we want to perform the same iteration on the next event
					--i;
				}
			}
		}

		/// <summary>
		/// Only chain heads (events with no previous) go in, giving one slot per chain. This must
		/// run after PrepareForReplay has linked the events.
		/// </summary>
		protected void InitCurrentRecordedEventList () {
			m_CurrentRecordedEventList.Clear();
			List<RecordedEventBase> RecordedEventList = m_RecorderManager.GetEventsList();
			foreach (RecordedEventBase REB in RecordedEventList) {
				if (REB.PreviousRecordedEvent == null)
					m_CurrentRecordedEventList.Add(REB);
			}
		}

		////////PROPERTIES_PROTECTED_FUNCTIONS////////

		protected float ReplayTime {
			get {
				return m_ReplayTime;
			}
		}

		protected void StopReplayWithDelay () {
			// Dividing by Time.timeScale counts the wait in unscaled seconds. For example,
			// timeScale 0.5 and deltaTime 0.01 add 0.02.
			m_CurrentWaitingTimeAfterReplay += Time.deltaTime/Time.timeScale;
			if (m_CurrentWaitingTimeAfterReplay > m_WaitingTimeAfterReplay)
				StopReplay();
		}

		////////VIRTUAL_FUNCTIONS////////

		protected virtual void InitReplay () {
			//Override it
		}

		public virtual void StartReplay () {
			// The m_ViewingReplay check blocks re-entry; RestartReplay clears the flag first to
			// get past it.
			if (!m_AuthorizedReplay || !m_RecorderManager.AuthorizedRecord || m_ViewingReplay)
				return;
			
			//If StopReplay is not perform by the end of the player (for instance at a replay of a replay), no need to obstruct a record file
			if (m_RecorderManager.IsRecording())
				m_RecorderManager.StopRecording();

			m_ViewingReplay = true;

			m_PauseManager.Pause (JalbeVio.Pause.PauseManager.ELayer.Game);
			//Not happening during the for, so we are 100% sure OnDeath() will be called for all the objects, anyway it's gonna be deleted
			PauseAndResetObjects();

			SetReplayCamera();

			// The replay always runs at normal engine speed; m_TimeScale alone sets its pace.
			Time.timeScale = 1;
			m_ReplayTime = 0;
			m_CurrentWaitingTimeAfterReplay = 0;

			InitReplay();

			//RecordedEvents have been saved in reverse order, they need to be reversed now
			List<RecordedEventBase> RecordedEventList = m_RecorderManager.GetEventsList();
			m_RecorderManager.PrepareForReplay();

			//Initiate _FirstActionTime to the time from the first element
			m_FirstActionTime = 0;
			// This falls back to the first event's time, or 0 on an empty list, when every event
			// is DoNotDelete.
			if (m_RecorderManager.GetEventsList().Count > 0)
				m_FirstActionTime = RecordedEventList[0].Time;

			foreach (RecordedEventBase RE in RecordedEventList) {
				//Skip OnOpening event (only visual events)
				if (!RE.DoNotDelete) {
					//No need to continue to go through all objects since the element are sorted by time
					m_FirstActionTime = RE.Time;
					break;
				}
			}
			
			// Chain heads are loaded before SetSpecificReplayTime, so an override can move them,
			// for example with InitCurrentREBListFromTime, before FirstApply applies the state.
			InitCurrentRecordedEventList();
			SetSpecificReplayTime();

			// Listeners get StartReplay before the first state is applied.
			m_NotifierManager.SendEvent("StartReplay", null);

			//Because of ManuallyRecordedEvents
			FirstApply();
		}

		protected virtual void SetReplayCamera () {
			//Override it
		}

		protected virtual void PauseAndResetObjects () {
			//Override it
		}

		protected virtual void SetSpecificReplayTime () {
			//Override it
		}

		/// <summary>
		/// StopReplay is not called here, so PostReplay does not run and the Game layer stays
		/// paused between the two runs.
		/// </summary>
		public virtual void RestartReplay () {
			if (!m_ViewingReplay)
				return;
			m_ViewingReplay = false;
			StartReplay();
		}

        public virtual void StopReplay()
        {
            if (!m_ViewingReplay)
                return;

            m_RecorderManager.PostReplay();

            //Reset cam position
            if (m_ReplayCam)
                m_ReplayCam.transform.position = Vector3.zero;

            m_PauseManager.Resume(JalbeVio.Pause.PauseManager.ELayer.Game, -1);
            // The flag is cleared before EndReplay is sent, so listeners see IsReplaying() as
            // false.
            m_ViewingReplay = false;

            m_NotifierManager.SendEvent("EndReplay", null);
        }

        /////////INTERFACE_JALBEVIO_PAUSE_METHODS/////

        public object[] Pause(object layer)
        {
            m_SystemPaused = true;

            return null;
        }

        public bool IsPaused
        {
            get
            {
                return m_SystemPaused;
            }
        }

        public void Register(object layer)
        {
            // This uses the manager fetched in Initialize, so it must run after Initialize.
            m_PauseManager.RegisterObject(this, layer);
        }

        public void Resume(object[] param, object layer)
        {
            m_SystemPaused = false;
        }

        public void Unregister()
        {
            m_PauseManager.UnregisterObject(this);
        }
	}
}
