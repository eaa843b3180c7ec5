/*
 * Runs one timed field event per field. Initialize creates a FieldEventBase subclass by reflection
 * from the ETeam name and subscribes to the match events that allow or block launching. While
 * launching is allowed, Update counts time up to the event's wait and then starts the event,
 * passing the leading team's index when one side leads by three goals or more. Blocking events
 * also request a kill, which Update carries out on its next frame. Each frame and physics step is
 * forwarded to the event, and Pause/Resume stop this and pass through to it.
 */
using System;
using JalbeVio;
using JalbeVio.Pause;
using JalbeVio.Sound;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;
using UnityEngine;

namespace Foosball.Field
{
	public class FieldEventManager : IxteFen, IPausable
	{
		private PauseManager		m_PauseManager;
		private DataTable			m_DataTable;

		private global::Foosball.Field.Field	m_Field;
		private FieldEventBase		m_FieldEvent;

		/// <summary>
		/// Counts seconds only while launching is allowed and is compared against m_TimeToWait,
		/// which the event supplies again each time the wait elapses.
		/// </summary>
		private float				m_Timer;
		private float				m_TimeToWait;
		[SerializeField]
		private bool				m_LaunchEvent = false;
		
		// Pause
		private bool				m_IsPaused      = false;

		[SerializeField]
		private bool				m_CanLaunch		= false;

		/// <summary>
		/// Set by CantLaunch or RequestKillEvent; Update calls KillEvent on the next unpaused frame
		/// that has an event.
		/// </summary>
		private bool				m_MustKill		= false;

//-----------------------------------------------------------------------------

		public FieldEventManager()
		{

		}
//-----------------------------------------------------------------------------
		protected override void Start()
		{
			base.Start();
		}

//-----------------------------------------------------------------------------
		protected override void Update()
		{
			base.Update();

			// When no event was created, as for ETeam.Unibrownies_Test, nothing below runs.
			if(m_FieldEvent == null)
				return;

			if(m_IsPaused)
				return;

			if(m_MustKill)
			{
				KillEvent();
			}


			if(m_CanLaunch)
			{
				m_Timer += Time.deltaTime;
			}

			// When the wait is reached the timer restarts and a fresh wait is read from the event;
			// a launch is flagged only if launching is still allowed.
			if(m_Timer >= m_TimeToWait)
			{
				m_Timer = 0.0f;

				if(m_CanLaunch)
				{
					m_LaunchEvent = true;
				}

				m_TimeToWait = m_FieldEvent.GetTimeToWait();
			}

			if(m_LaunchEvent && m_CanLaunch)
			{
				m_LaunchEvent = false;

				// A lead of three or more passes that team's index, so a score of 4 to 1 starts
				// the event with 0; closer scores use the default StartEvent.
				if(m_DataTable.TeamsScore[0] >= (m_DataTable.TeamsScore[1]+3))
				{
					m_FieldEvent.StartEvent(0);
				}
				else if(m_DataTable.TeamsScore[1] >= (m_DataTable.TeamsScore[0]+3))
				{
					m_FieldEvent.StartEvent(1);
				}
				else
				{
					m_FieldEvent.StartEvent();
				}
			}

			// Runs on every unpaused frame, whether or not a launch happened.
			m_FieldEvent.UpdateEvent();
		}

//-----------------------------------------------------------------------------
		protected override void FixedUpdate()
		{
			base.FixedUpdate();

			if(m_FieldEvent == null)
				return;

			if(m_IsPaused)
				return;

			m_FieldEvent.FixedUpdateEvent();
		}

//-----------------------------------------------------------------------------

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Any remaining event is killed before the manager leaves the pause manager and the
			// notifier.
			if(m_FieldEvent)
			{
				KillEvent();
			}

			Unregister();
		}

		public object[] Pause(object layer)
		{
			m_IsPaused = true;

			// The event is paused along with the manager; null is returned because there is
			// nothing to hand back.
			if(m_FieldEvent != null)
			{
				m_FieldEvent.Pause();
			}

			return null;
		}

		public void Register(object layer)
		{
			m_PauseManager = Singleton<PauseManager>.Instance;
			// The manager registers on the Game layer (its former Global layer is Game too),
			// whatever layer is passed in.
			m_PauseManager.RegisterObject(this, PauseManager.ELayer.Game);
			m_PauseManager.RegisterObject(this, PauseManager.ELayer.Game);
		}

		public void Resume(object[] param, object layer)
		{
			m_IsPaused = false;

			if(m_FieldEvent != null)
			{
				m_FieldEvent.Resume();
			}
		}

		public void Unregister()
		{
			m_PauseManager.UnregisterObject(this);

			// Drops the notifier subscriptions made in Initialize.
			Singleton<NotifierManager>.Instance.UnregisterDelegate(CanLaunch, EEvent.BallInPlay);
			Singleton<NotifierManager>.Instance.UnregisterDelegate(CantLaunch, EEvent.KickOff);
			Singleton<NotifierManager>.Instance.UnregisterDelegate(CantLaunch, EEvent.Goal);
			Singleton<NotifierManager>.Instance.UnregisterDelegate(CantLaunch, EEvent.OutOfField);
			Singleton<NotifierManager>.Instance.UnregisterDelegate(CantLaunch, EEvent.Foul_Marked);
		}
//-----------------------------------------------------------------------------

		public void Initialize(DataTable dataTable, global::Foosball.Field.Field field, ETeam eField)
		{
			Register(PauseManager.ELayer.Game);

			m_DataTable = dataTable;
			m_Field = field;
			
			m_Field.IsValid("FieldEventManager.Field");
			
			// Instantiate FieldEvent
			if(eField != ETeam.Unibrownies_Test)
			{
				// The class name is built from the enum, so a value X gives Foosball.Field.XEvent.
				// If Type.GetType finds no such type it returns null, and CreateInstance then
				// throws.
				string typeOfField = "Foosball.Field." + eField.ToString() + "Event";
				System.Type fieldEvTypeoF = System.Type.GetType(typeOfField);
				
				m_FieldEvent = (FieldEventBase)System.Activator.CreateInstance(fieldEvTypeoF);
				
				if(m_FieldEvent.IsValid(typeOfField))
				{
					m_FieldEvent.Initialize(dataTable, field);
					// The first wait is read only when the created event passes the validity
					// check.
					m_TimeToWait = m_FieldEvent.GetTimeToWait();
				}
			}

			// Ball in play allows launching; kickoff, goal, out of field and a validated foul
			// block it and request a kill of the running event.
			Singleton<NotifierManager>.Instance.RegisterDelegate(CanLaunch, 	EEvent.BallInPlay);
			Singleton<NotifierManager>.Instance.RegisterDelegate(CantLaunch, 	EEvent.KickOff);
			Singleton<NotifierManager>.Instance.RegisterDelegate(CantLaunch, 	EEvent.Goal);
			Singleton<NotifierManager>.Instance.RegisterDelegate(CantLaunch, 	EEvent.OutOfField);
			Singleton<NotifierManager>.Instance.RegisterDelegate(CantLaunch, 	EEvent.Foul_Validated);
		}
		
		///////////////////////////////////////////////////////////////////////
		public void RequestKillEvent()
		{
			// Only sets the flag; the kill takes effect on the next Update.
			m_MustKill = true;
		}
		//-----------------------------------------------------------------------------
		private void CanLaunch(object[] args)
		{
			m_CanLaunch = true;
		}
		
		//-----------------------------------------------------------------------------
		private void CantLaunch(object[] args)
		{
			m_CanLaunch = false;
			m_MustKill = true;
		}
		
		//-----------------------------------------------------------------------------
		private void KillEvent()
		{
			m_MustKill = false;
			
			if(m_FieldEvent != null)
			{
				m_FieldEvent.KillEvent();
			}
		}
	}
}
