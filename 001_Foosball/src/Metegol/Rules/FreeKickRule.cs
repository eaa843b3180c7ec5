/*
 * Turns raw fouls into whistled, validated or waived free kicks, and holds back goal and
 * out-of-field events while a free kick is pending. OnFoul records the last foul and opens a
 * random validity window. If OnFoulMarked matches that foul within the window, it whistles,
 * reports a MarkFoul result and starts a short trigger countdown that UpdateRule runs down. When
 * the countdown passes zero, or when a goal or ball-out arrives during it, ValidateFoul emits
 * either Foul_Advantage or Foul_Validated. Goal and OutOfField are forwarded as their _Validated
 * events only when no pending foul overrides them.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using Metegol;
using Metegol.Avatar;
using JalbeVio;
using JalbeVio.Pause;
using Metegol.Observation;
using Sports.Observation;
using Metegol.Team;
using MelvoNia.Constants;
using Event = MelvoNia.Constants.Event;
using Random = UnityEngine.Random;

namespace Metegol.Rules
{
    public class FreeKickRule : Ruler
    {
        /// <summary>
        /// Arguments of the last recorded foul; OnFoulMarked compares their first two entries by
        /// reference, and ValidateFoul forwards them.
        /// </summary>
        private object[] m_LastArgs;
        /// <summary>
        /// Seconds left in which a mark of the last foul is accepted; UpdateRule keeps lowering it,
        /// also below zero.
        /// </summary>
        private float m_ValidTime = default(float);
        private bool m_Triggered;
        private float m_TriggerTime;
        private NotifierManager m_NotifierManager;
        private ActionResultObservable m_ActionResult;

        /// <summary>
        /// Static and shared across instances, so the tuned values below are applied by the first
        /// constructor only.
        /// </summary>
        private static bool s_Initialized;
        private static float s_MinValidTime = 1.5f;
        private static float s_MaxValidTime = 5f;
        private static float s_TriggerTime = 0.5f;
        private static float s_ValidationProbability = 1f;
        /// <summary>
        /// -1 until the first recorded foul, so every team differs from it at that point.
        /// </summary>
        private int m_LastFoulerTeam = -1;

        public FreeKickRule(DataTable dataTable) : base(dataTable)
        {
            // Get Managers
            m_NotifierManager = Singleton<NotifierManager>.Instance;

            // Register Events
            if (DebugComponent_Metegol.FoulActive)
            {
                m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(OnFoul), Event.EEvent.Foul);
            }

            m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(OnGoal), Event.EEvent.Goal);

            m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(OnOutOfField), Event.EEvent.OutOfField);

            // Init statics
            if (!s_Initialized)
            {
                // These replace the declared defaults, so validity windows are drawn between 2.5
                // and 4 seconds.
                s_MinValidTime = 2.5f;
                s_MaxValidTime = 4f;
                s_ValidationProbability = 1f;

                s_Initialized = true;
            }

            m_ActionResult = new ActionResultObservable();

            foreach (ITeam team in m_DataTable.Teams)
            {
                AddActionResultObserver(team);
            }
        }

        #region Virtual methods
        public override void Shutdown()
        {
            // After the base shutdown, removes the handlers the constructor added, under the same
            // FoulActive guard for Foul.
            base.Shutdown();

            // Unregister Events
            if (DebugComponent_Metegol.FoulActive)
            {
                m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(OnFoul), Event.EEvent.Foul);
            }

            m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(OnGoal), Event.EEvent.Goal);

            m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(OnOutOfField), Event.EEvent.OutOfField);
        }

        public override void UpdateRule()
        {
            // Update
            m_ValidTime -= Time.deltaTime;

            if (m_Triggered)
            {
                // While a foul is triggered, the 0.5 s countdown runs down, and the first frame it
                // drops below zero validates the foul, which also clears m_Triggered.
                m_TriggerTime -= Time.deltaTime;
                if (m_TriggerTime < 0)
                {
                    ValidateFoul();
                }
            }
        }

        public override void ApplyRule()
        {
        }
        #endregion

        #region Methods

        public void AddActionResultObserver(IObjectObserver<ActionResultEvent> actionResultObserver)
        {
            m_ActionResult.AddObserver(actionResultObserver);
        }

        #region Events Handlers

        protected void OnFoul(object[] args)
        {
            IAvatar fouler = (IAvatar)args[0];
            // Goalkeeper fouls are ignored entirely and leave the previous foul's data in place.
            if (fouler.IsGoalKeeper())
            {
                return;
            }

            // Update valid time (consecutive fouls increase the valid time)
            if (Random.value < s_ValidationProbability)
            {
                // A new fouling team gets a fresh window, while the same team keeps the longer of
                // its remaining time and a new draw. For example, 3.2 s left and a draw of 2.7 s
                // keeps 3.2 s.
                if (m_LastFoulerTeam != fouler.Team.TeamIdentifier)
                {
                    m_ValidTime = Random.Range(s_MinValidTime, s_MaxValidTime);
                }
                else
                {
                    m_ValidTime = Mathf.Max(m_ValidTime, Random.Range(s_MinValidTime, s_MaxValidTime));
                }

                m_LastFoulerTeam = fouler.Team.TeamIdentifier;
                m_LastArgs = args;
            }
        }

        protected void OnFoulMarked(object[] args)
        {
            // Check if foul is already triggered or not valid
            if (!m_Triggered && args[0] == m_LastArgs[0] && args[1] == m_LastArgs[1] && m_ValidTime > 0)
            {
                // Start triggered
                m_Triggered = true;
                // Starts the 0.5 s delay during which a goal or a ball-out can still decide the
                // foul.
                m_TriggerTime = s_TriggerTime;

                // Play whistle
                m_SoundManager.Play(
                                    SoundConfig.EMatchSound.FoulWhistle,
                                    SoundConfig.EAudioGroup.SFX,
                                    PauseManager.ELayer.GUI,
                                    0f,
                                    0f,
                                    1f
                );

                // Add to stats
                m_ActionResult.Event.Action = MelvoNia.Constants.Game.EAction.MarkFoul;
                m_ActionResult.Event.Value = ActionResultEvent.EValue.Success;
                m_ActionResult.Event.Avatar = (IAvatar)args[0];
                m_ActionResult.NotifyObserversOnEvent();
            }
        }

        protected void OnGoal(object[] args)
        {
            if (IsFoulTriggered())
            {
                int teamId = (int)args[0];
                // args[0] is the scoring team id. During the delay, a goal by a team other than
                // the last fouler stands and cancels the foul, while a goal by the fouling team is
                // not validated and the foul is validated instead.
                if (m_LastFoulerTeam != teamId)
                {
                    m_NotifierManager.SendEvent(Event.EEvent.Goal_Validated, args);
                    CancelFoul();
                }
                else
                {
                    ValidateFoul();
                }
            }
            else
            {
                m_NotifierManager.SendEvent(Event.EEvent.Goal_Validated, args);
            }
        }

        protected void OnOutOfField(object[] args)
        {
            if (IsFoulTriggered())
            {
                // A ball-out during the delay is swallowed: the foul is decided instead, and
                // neither OutOfField_Validated nor the camera zoom is sent.
                ValidateFoul();
            }
            else
            {
                m_NotifierManager.SendEvent(Event.EEvent.OutOfField_Validated, args);

                m_NotifierManager.SendEvent(Event.EEvent.Camera_ZoomAt, new object[] { Event.EZoomAction.OutOfField, this.DataTable.Ball.Transform, Vector3.zero, 2f, 1.25f });
            }
        }

        #endregion

        #region Private methods

        private bool IsFoulTriggered()
        {
            // Also checks the remaining time, so a countdown already at or below zero counts as
            // not triggered.
            return m_Triggered && (m_TriggerTime > 0);
        }

        private void ValidateFoul()
        {
            m_Triggered = false;
            m_TriggerTime = 0;
            // If the non-fouling team already holds the ball, play goes on as an advantage. With
            // no holder, or with the fouler's team holding it, the foul is validated with the
            // stored arguments.
            if (this.DataTable.BallHolder != null && this.DataTable.BallHolder.Team.TeamIdentifier != m_LastFoulerTeam)
            {
                m_NotifierManager.SendEvent(Event.EEvent.Foul_Advantage, null);
            }
            else
            {
                m_NotifierManager.SendEvent(Event.EEvent.Foul_Validated,m_LastArgs);
            }
        }

        private void CancelFoul()
        {
            // Clears the pending state without sending any event.
            m_Triggered = false;
            m_TriggerTime = 0;
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Remaining validity window in seconds; it can be negative.
        /// </summary>
        public float ValidTime
        {
            get
            {
                return m_ValidTime;
            }
        }

        #endregion
    }
}
