/*
 * Decides whether a tackle succeeded and reports the result to registered observers. A Tackle
 * Start event records the tackler and whoever holds the ball at that moment, then arms a check.
 * The check is settled by whichever comes first. If a CatchBall End comes first, the tackle
 * succeeds when the tackler is the catcher. If a later Tackle event from the tackler comes first,
 * it succeeds when the tackler holds the ball. Each armed check produces one Tackle result event
 * and is then disarmed.
 */
using System;
using UnityEngine;
using Sports;
using JalbeVio;
using Sports.Observation;
using MelvoNia.Constants;
using PassToTen.Avatar;
using PassToTen.Observation;

namespace PassToTen.Rules
{
    using Game = MelvoNia.Constants.Game;
    /// <summary>
    /// Description of TackleSuccessRule.
    /// </summary>
    public class TackleSuccessRule : Ruler, IObjectObserver<AvatarActionEvent>
    {
        private IAvatar m_Tackler;
        private IAvatar m_Target;
        /// <summary>
        /// True between a tackle's Start and its first resolution. Results are sent only while it
        /// is set, which limits each tackle to one result.
        /// </summary>
        private bool m_CheckTackle;
        private ActionResultObservable m_ActionResult;
       
        #region Core
        public TackleSuccessRule(DataTable dataTable)
            : base(dataTable)
        {
            m_ActionResult = new ActionResultObservable();
        }
        #endregion

        #region ARule Members

        public override void UpdateRule()
        {

        }

        public override void ApplyRule()
        {

        }
        #endregion

        /// <summary>
        /// A new Start replaces any unresolved tackle without sending a result for it. The target
        /// is the ball holder at this moment.
        /// </summary>
        private void RegisterTackle(IAvatar shooter)
        {
            m_Tackler = shooter;
            m_Target = m_DataTable.BallHolder;
            m_CheckTackle = true;            
        }

        private void CheckCatcher(IAvatar catcher)
        {
            if (!m_CheckTackle)
            {
                return;
            }

            // The catch decides the result: the tackler catching is success, anyone else is
            // failure. The check then ends.
            if (catcher != m_Tackler)
            {
                SendResult(false);
            }
            else
            {
                SendResult(true);
            }

            m_CheckTackle = false;
        }

        private void SendResult(bool success)
        {
            // The shared event object is filled in field by field and then pushed to every
            // registered observer.
            m_ActionResult.Event.Action = Game.EAction.Tackle;

            if (success)
            {
                m_ActionResult.Event.Value = ActionResultEvent.EValue.Success;
            }
            else
            {
                m_ActionResult.Event.Value = ActionResultEvent.EValue.Fail;
            }
            
            m_ActionResult.Event.Avatar = m_Tackler;
            m_ActionResult.Event.Target = m_Target;
            m_ActionResult.NotifyObserversOnEvent();
        }

        private void CheckEnd(IAvatar avatar)
        {
            // Events from avatars other than the tackler, or arriving when no check is armed, are
            // ignored.
            if(m_CheckTackle && m_Tackler == avatar)
            {
                if(m_Tackler.HasTheBall())
                {
                    SendResult(true);
                }
                else
                {
                    SendResult(false);
                }
                m_CheckTackle = false;
            }
        }

        public void AddActionResultObserver(IObjectObserver<ActionResultEvent> actionResultObserver)
        {
            m_ActionResult.AddObserver(actionResultObserver);
        }

        #region IObjectObserver implementation

        public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {
            
        }
        
        public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {
            
        }
        
        public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            observableObject.RegisterToEvent(this, ProceedControllerChange);
        }
        
        public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, ProceedControllerChange);
        }
        
        #endregion

        private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner,AvatarActionEvent evt)
        {
            switch(evt.m_Action)
            {
                case AvatarActionEvent.EValue.Tackle:

                    // Every Tackle time other than Start counts as the end of the tackle for
                    // CheckEnd.
                    if (evt.m_Time == AvatarActionEvent.ETime.Start)
                    {
                        RegisterTackle(evt.m_AvatarCaller);
                    }
                    else
                    {
                        CheckEnd(evt.m_AvatarCaller);
                    }

                break;

                case AvatarActionEvent.EValue.CatchBall:

                    if (evt.m_Time == AvatarActionEvent.ETime.End)
                    {
                        // The catcher is taken from m_AvatarParam, not m_AvatarCaller.
                        CheckCatcher(evt.m_AvatarParam);
                    }

                break;

            }
        }
    }
}
