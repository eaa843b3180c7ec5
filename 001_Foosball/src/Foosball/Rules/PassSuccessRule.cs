/*
 * Decides whether a pass succeeded and reports the result. A finished Pass action starts a
 * countdown toward the intended receiver, and a finished catch by anyone else fails the pass at
 * once. When the countdown ends, the pass succeeds only if the receiver holds the ball. Results go
 * through one ActionResultObservable to every team registered in the constructor, and to
 * NotifierManager as a pass statistic for the passer's side. Only one pass is tracked at a time,
 * and a new Pass overwrites the pending one.
 */
using UnityEngine;

using Foosball.Avatar;
using Foosball.Observation;
using Foosball.Team;

using Sports.Observation;

using MelvoNia.Constants;

using JalbeVio;
using JalbeVio.Pause;
using JalbeVio.Sound;

using System;

namespace Foosball.Rules
{
    using Game = MelvoNia.Constants.Game;
    public class PassSuccessRule : Ruler, IObjectObserver<AvatarActionEvent>
    {
        private IAvatar m_Passer = null;

        private IAvatar m_Receiver = null;

        /// <summary>
        /// Seconds left before the receiver is checked; UpdateRule counts this down only while
        /// m_CheckPass is true.
        /// </summary>
        private float m_InTime = 0.0f;

        /// <summary>
        /// True while a pass is pending; cleared when a result is sent by the timer or by a wrong
        /// catcher.
        /// </summary>
        private bool m_CheckPass = false;

        private ActionResultObservable m_ActionResult;

        private NotifierManager m_NotifierManager;

        public PassSuccessRule(DataTable dataTable)
            : base(dataTable)
        {
            m_ActionResult = new ActionResultObservable();

            foreach (IAvatar avatar in m_DataTable.Avatars)
            {
                avatar.AddAvatarActionObserver(this);
            }

            foreach( ITeam team in m_DataTable.Teams)
            {
                // Each team is added as an observer of pass results.
                AddActionResultObserver(team);
            }

            m_NotifierManager = Singleton<NotifierManager>.Instance;
        }

        public override void UpdateRule()
        {
            if (m_CheckPass == true)
            {
                m_InTime -= Time.deltaTime;
                if (m_InTime <= 0.0f)
                {
                    // With a null receiver, the pass ends without any result being sent.
                    if (m_Receiver != null)
                    {
                        if (m_Receiver.HasTheBall() == true)
                        {
                            SendResult(true);
                        }
                        else
                        {
                            SendResult(false);
                        }
                    }
                    m_CheckPass = false;
                }
            }
        }

        public override void ApplyRule()
        {
        }

        private void RegisterPass(IAvatar passer, IAvatar receiver, float inTime)
        {
            m_Passer = passer;
            // m_Passer is set before this check so the self-pass failure still names the passer,
            // and no countdown starts for it.
            if (passer == receiver)
            {
                SendResult(false);
                return;
            }
            m_Receiver = receiver;
            m_InTime = inTime;
            m_CheckPass = true;
        }

        private void CheckCatcher( IAvatar catcher )
        {
            if (m_CheckPass == false)
            {
                return;
            }
            // A catch by the intended receiver does nothing here; success is decided only when the
            // countdown in UpdateRule ends.
            if (catcher != m_Receiver)
            {
                SendResult(false);
                m_CheckPass = false;
            }
        }

        private void SendResult( bool success )
        {
            // The single Event object is overwritten for each result before observers are
            // notified.
            m_ActionResult.Event.Action = Game.EAction.Pass;
            m_ActionResult.Event.Value = (success == true) ? ActionResultEvent.EValue.Success : ActionResultEvent.EValue.Fail;
            m_ActionResult.Event.Avatar = m_Passer;
            m_ActionResult.NotifyObserversOnEvent();

            if (m_Passer != null)
            {
                m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_Pass, success, m_Passer.Team.IsLeftSide);
            }
        }

        public void AddActionResultObserver(IObjectObserver<ActionResultEvent> actionResultObserver)
        {
            m_ActionResult.AddObserver(actionResultObserver);
        }

        #region IObjectObserver<AvatarActionEvent> implementation
        /// <see cref="IObjectObserver.NotifyObserverAdded(IObjectObserver, AObservableObject)"/>
        public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {

        }

        /// <see cref="IObjectObserver.NotifyObserverRemoved(IObjectObserver, AObservableObject)"/>
        public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {

        }

        /// <see cref="IObjectObserver.NotifyEventRegisterNeeded(AObservableObject)"/>
        public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            observableObject.RegisterToEvent(this, ProceedControllerChange);
        }

        /// <see cref="IObjectObserver.NotifyEventUnregisterNeeded(AObservableObject)"/>
        public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, ProceedControllerChange);
        }

        private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            // Only the End phase counts, so a pass registers once it has finished and a catch once
            // it has completed.
            if (evt.m_Time != AvatarActionEvent.ETime.End)
            {
                return;
            }

            switch (evt.m_Action)
            {
                case AvatarActionEvent.EValue.Pass:
                    // The caller is the passer, m_AvatarParam is the receiver, and m_FloatParam1
                    // is the countdown in seconds.
                    RegisterPass(evt.m_AvatarCaller, evt.m_AvatarParam, evt.m_FloatParam1);
                    break;

                case AvatarActionEvent.EValue.CatchBall:
                    CheckCatcher(evt.m_AvatarParam);
                    break;
            }
        }

        #endregion

    }
}
