/*
 * Judges whether a dribble succeeded and reports the outcome to the teams. Avatar action events
 * from every avatar arrive in ProceedControllerChange. A Dribble start opens a check for that
 * dribbler, and Tackle start and end keep a list of active tacklers. The first CatchBall end, or
 * the dribbler's own Dribble end, closes the check. Closing goes through SendResult, which counts
 * a dribble stat and then, unless the dribbler's GetDribble is EasternIceCubes or PinkGang, sends
 * a Dribble or DodgeTackle result through an ActionResultObservable whose observers are the teams.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Metegol.Observation;
using Metegol.Avatar;
using Metegol.Team;
using JalbeVio;
using Sports.Observation;

namespace Metegol.Rules
{
    public class DribbleSuccessRule : Ruler, IObjectObserver<AvatarActionEvent>
    {
        /// <summary>
        /// The avatar of the last Dribble start; a new start replaces it even while a check is
        /// still open.
        /// </summary>
        private IAvatar m_Dribbler;
        /// <summary>
        /// True from a Dribble start until a CatchBall end or the dribbler's Dribble end resolves
        /// it, so each check yields at most one result.
        /// </summary>
        private bool m_CheckDribble;

        /// <summary>
        /// Shared event object: SendResult overwrites its Action, Value and Avatar fields before
        /// each notification.
        /// </summary>
        private ActionResultObservable m_ActionResult;
        private NotifierManager m_NotifierManager;

        public DribbleSuccessRule(DataTable dataTable) : base(dataTable)
        {
            m_Tacklers = new List<IAvatar>();

            m_ActionResult = new ActionResultObservable();

            foreach (IAvatar avatar in m_DataTable.Avatars)
            {
                // Registers as an observer of each avatar's actions; delivery goes to
                // ProceedControllerChange, hooked in NotifyEventRegisterNeeded.
                avatar.AddAvatarActionObserver(this);
            }

            foreach (ITeam team in m_DataTable.Teams)
            {
                AddActionResultObserver(team);
            }

            Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);
        }

        /// <summary>
        /// Avatars between their Tackle start and Tackle end; CheckTackle scans this list when a
        /// dribble resolves.
        /// </summary>
        private List<IAvatar> m_Tacklers;

        public override void UpdateRule()
        {
        }

        public override void ApplyRule()
        {
        }

        private void RegisterDribble(IAvatar dribbler)
        {
            m_Dribbler = dribbler;
            m_CheckDribble = true;
        }

        /// <summary>
        /// Handles a CatchBall end. If a check is open, the catch is a success only when the
        /// catcher is the dribbler himself; a teammate or an opponent catching the ball makes it a
        /// fail.
        /// </summary>
        private void CheckCatcher(IAvatar catcher)
        {
            if (!m_CheckDribble)
            {
                return;
            }

            if (catcher != m_Dribbler)
            {
                SendResult(false);
            }
            else
            {
                SendResult(true);
            }

            m_CheckDribble = false;
        }

        private void SendResult(bool success)
        {
            // The dribble stat goes out for every resolved dribble, success or fail, before the
            // style check below.
            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_Dribble, new object[] { m_Dribbler });

            // Dribblers with these two GetDribble values get no action result from this rule, only
            // the stat above.
            if (m_Dribbler.GetDribble() == MelvoNia.Constants.Game.ETeam.EasternIceCubes
                || m_Dribbler.GetDribble() == MelvoNia.Constants.Game.ETeam.PinkGang)
            {
                return;
            }

            // A nearby active tackler turns the action into DodgeTackle, and only a successful
            // dodge also sends Stats_Dodge.
            if (CheckTackle())
            {
                m_ActionResult.Event.Action = MelvoNia.Constants.Game.EAction.DodgeTackle;

                if (success)
                {
                    m_ActionResult.Event.Value = ActionResultEvent.EValue.Success;
                    m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_Dodge, new object[] { m_Dribbler });
                }
                else
                {
                    m_ActionResult.Event.Value = ActionResultEvent.EValue.Fail;
                }
            }
            else
            {
                m_ActionResult.Event.Action = MelvoNia.Constants.Game.EAction.Dribble;

                if (success)
                {
                    m_ActionResult.Event.Value = ActionResultEvent.EValue.Success;
                }
                else
                {
                    m_ActionResult.Event.Value = ActionResultEvent.EValue.Fail;
                }
            }

            m_ActionResult.Event.Avatar = m_Dribbler;
            m_ActionResult.NotifyObserversOnEvent();
        }

        /// <summary>
        /// Handles a Dribble end. Only the registered dribbler's end counts, and the result depends
        /// on whether his team holds the ball at that moment.
        /// </summary>
        private void CheckEnd(IAvatar avatar)
        {
            if (m_CheckDribble && m_Dribbler == avatar)
            {
                if (m_Dribbler.Team.HasTheBall())
                {
                    SendResult(true);
                }
                else
                {
                    SendResult(false);
                }

                m_CheckDribble = false;
            }
        }

        /// <summary>
        /// Linear scan that stops at the first qualifying tackler. A goalkeeper qualifies whatever
        /// its team, and anyone else only if on another team. The squared-distance limit of 5 is
        /// about 2.24 units: a tackler 2 units away (sqr 4) counts, and one 2.5 units away (sqr
        /// 6.25) does not.
        /// </summary>
        private bool CheckTackle()
        {
            int i = 0;
            bool tackle = false;
            while (i < m_Tacklers.Count && !tackle)
            {
                IAvatar tackler = m_Tacklers[i];
                if (tackler.IsGoalKeeper() || tackler.Team.TeamIdentifier != m_Dribbler.Team.TeamIdentifier)
                {
                    if ((tackler.Position - m_Dribbler.Position).sqrMagnitude < 5f)
                    {
                        tackle = true;   
                    }
                }

                // i advances only on a miss, so the loop ends either on the first match or past
                // the end of the list.
                if (!tackle)
                {
                    ++i;
                }
            }

            return tackle;
        }

        private void AddTackler(IAvatar tackler)
        {
            m_Tacklers.Add(tackler);
        }

        private void RemoveTackler(IAvatar tackler)
        {
            // Tolerates a Tackle end for an avatar that never registered a start.
            if (m_Tacklers.Contains(tackler))
            {
                m_Tacklers.Remove(tackler);
            }
        }

        public void AddActionResultObserver(IObjectObserver<ActionResultEvent> actionResultObserver)
        {
            m_ActionResult.AddObserver(actionResultObserver);
        }

        #region 

        public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {
        }

        public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {
        }

        /// <summary>
        /// Hooks ProceedControllerChange to the observable; the unregister below passes the same
        /// method.
        /// </summary>
        public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            observableObject.RegisterToEvent(this, this.ProceedControllerChange);
        }

        public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, this.ProceedControllerChange);
        }

        #endregion

        /// <summary>
        /// Dispatches by action and phase. For Dribble and Tackle, ETime values other than Start
        /// and End are ignored, and CatchBall reacts only to End, taking m_AvatarParam as the
        /// catcher.
        /// </summary>
        private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            switch (evt.m_Action)
            {
                case AvatarActionEvent.EValue.Dribble:
                    if (evt.m_Time == AvatarActionEvent.ETime.Start)
                    {
                        RegisterDribble(evt.m_AvatarCaller);
                    }
                    else if (evt.m_Time == AvatarActionEvent.ETime.End)
                    {
                        CheckEnd(evt.m_AvatarCaller);
                    }
                    break;

                case AvatarActionEvent.EValue.Tackle:
                    if (evt.m_Time == AvatarActionEvent.ETime.Start)
                    {
                        AddTackler(evt.m_AvatarCaller);
                    }
                    else if (evt.m_Time == AvatarActionEvent.ETime.End)
                    {
                        RemoveTackler(evt.m_AvatarCaller);
                    }
                    break;

                case AvatarActionEvent.EValue.CatchBall:
                    if (evt.m_Time == AvatarActionEvent.ETime.End)
                    {
                        CheckCatcher(evt.m_AvatarParam);
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
