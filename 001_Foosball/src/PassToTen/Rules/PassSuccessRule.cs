/*
 * Decides whether a pass succeeded and broadcasts the result to both teams and to the notifier
 * manager's pass statistics. Only End-moment avatar actions are read. A Pass starts a countdown,
 * whose length comes from the event's float parameter, toward the intended receiver, and a
 * CatchBall by anyone else fails the pass at once. When UpdateRule runs the countdown down to
 * zero, the pass succeeds if the receiver then holds the ball and fails otherwise. m_Passer,
 * m_Receiver, m_InTime and m_CheckPass hold one pending pass, and a new pass overwrites them.
 */
using PassToTen.Avatar;
using PassToTen.Observation;
using Sports.Observation;
using UnityEngine;
using MelvoNia.Constants;
using JalbeVio;

namespace PassToTen.Rules
{
    using Game = MelvoNia.Constants.Game;
    using No = PassToTen.Observation.ActionResultEvent.EValue;

    public class PassSuccessRule : Ruler, IObjectObserver<PassToTen.Observation.AvatarActionEvent>
    {
		IAvatar m_Passer;
        IAvatar m_Receiver;
        /// <summary>
        /// Seconds left before the receiver's possession is checked; reduced by Time.deltaTime
        /// while m_CheckPass is true.
        /// </summary>
        float m_InTime;
        bool m_CheckPass;
        PassToTen.Observation.ActionResultObservable m_ActionResult;
        NotifierManager m_NotifierManager;

        public PassSuccessRule(DataTable dataTable)
            : base(dataTable)
        {
            m_ActionResult = new PassToTen.Observation.ActionResultObservable();

            foreach (IAvatar avatar in dataTable.Avatars)
            {
                avatar.AddAvatarActionObserver(this);
            }

            foreach (var team in dataTable.Teams)
            {
                AddActionResultObserver(team);
            }

            m_NotifierManager = Singleton<NotifierManager>.Instance;
        }

        public override void UpdateRule()
        {
            if (m_CheckPass)
            {
                // Example: a window of 0.5 at a deltaTime of 0.02 is checked after 25 frames.
                m_InTime -= Time.deltaTime;
                if (m_InTime <= 0.0f)
                {
                    // With no receiver recorded, the countdown ends without sending a result.
                    if (null != m_Receiver)
                    {
                        if (m_Receiver.HasTheBall())
                        {
                            SendResult(true);
                        }
                        else
                        {
                            // ball was lost, notify result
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

		void RegisterPass(IAvatar passer, IAvatar receiver, float inTime)
        {
            m_Passer = passer;

            // Passing to oneself fails at once and starts no countdown; m_Passer is still set
            // first, so the failure names the passer.
            if (Object.ReferenceEquals(passer, receiver))
            {
                SendResult(false);
            }
            else
            {
                m_Receiver = receiver;
                m_InTime = inTime;
                m_CheckPass = true;
            }
        }

		void CheckCatcher(IAvatar catcher)
        {
            if (m_CheckPass)
            {
                // A catch by the intended receiver does not end the check; success is decided only
                // when the countdown runs out and the receiver still has the ball.
                if (!Object.ReferenceEquals(catcher, m_Receiver))
                {
                    SendResult(false);
                    m_CheckPass = false;
                }
            }
        }

        void SendResult(bool success)
        {
            m_ActionResult.Event.Action = Game.EAction.Pass;
            m_ActionResult.Event.Value = (success) ? ActionResultEvent.EValue.Success : ActionResultEvent.EValue.Fail;
            // The shared event object is overwritten and then broadcast, so results go out one at
            // a time.
            m_ActionResult.Event.Avatar = m_Passer;
            m_ActionResult.NotifyObserversOnEvent();

            // The statistics event carries the success flag and whether the passer's team is on
            // the left side; it is skipped when no passer is known.
            if(m_Passer != null)
            {
                m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_Pass, success, m_Passer.Team.IsLeftSide);
            }
        }

        public void AddActionResultObserver(IObjectObserver<ActionResultEvent> actionResultObserver)
        {
            m_ActionResult.AddObserver(actionResultObserver);
        }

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

        private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            // Actions are handled only at their End moment.
            if (evt.m_Time != AvatarActionEvent.ETime.End)
            {
                return;
            }

            switch (evt.m_Action)
            {
                case AvatarActionEvent.EValue.Pass:
                    // The receiver comes from m_AvatarParam and the window length from
                    // m_FloatParam1.
                    RegisterPass(evt.m_AvatarCaller, evt.m_AvatarParam, evt.m_FloatParam1);
                    break;
                case AvatarActionEvent.EValue.CatchBall:
                    // For a catch, the catching avatar is read from m_AvatarParam, not from the
                    // caller.
                    CheckCatcher(evt.m_AvatarParam);
                    break;
            }
        }
    }
}
