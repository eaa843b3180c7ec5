/*
 * Knocks down opponents near an avatar that dribbles while its GetDribble() returns
 * EasternIceCubes, then slides each knocked-down avatar along a stored direction every frame until
 * it stops falling. Avatar action events arrive in ProceedControllerChange, which keeps only the
 * dribble's Event moment and calls ProceedDribble. That method picks each nearby opponent's fall
 * direction, flags it in m_Falling and, if anyone fell, reports a Dribble or DodgeTackle success
 * to the teams and to the notifier manager. UpdateRule reads the flags and directions written
 * there, so the two methods share state through the three dictionaries.
 */
using PassToTen.Avatar;
using PassToTen.Observation;
using MelvoNia.Constants;
using Sports.Observation;
using JalbeVio;

using UnityEngine;
using System.Collections.Generic;

namespace PassToTen.Rules
{
    using Game = MelvoNia.Constants.Game;
    public class IceCubesDribbleRule : Ruler, IObjectObserver<AvatarActionEvent>
    {
        private const float c_EasternIceCubesDribbleRadius = 2.5f;

        private const float c_ProjectionSpeed = 5.0f;
        /// <summary>
        /// Squared radius, 2.5 × 2.5 = 6.25, so distance checks can compare against sqrMagnitude
        /// without taking a square root.
        /// </summary>
        private readonly float c_EasternIceCubesDribbleSqrRadius;

        /// <summary>
        /// Per-avatar flag, true while UpdateRule is sliding that avatar; it holds an entry for
        /// every avatar of the data table from construction on.
        /// </summary>
        private Dictionary<IAvatar, bool> m_Falling;
		private Dictionary<IAvatar, Vector3> m_FallDirection;
		/// <summary>
		/// Staging area for the next value of each m_Falling flag; it is filled and cleared within
		/// a single UpdateRule call.
		/// </summary>
		private Dictionary<IAvatar, bool> m_NextFalling;

        private NotifierManager m_NotifierManager;
        private ActionResultObservable m_ActionResult;

        public IceCubesDribbleRule(DataTable dataTable)
            : base(dataTable)
        {
            c_EasternIceCubesDribbleSqrRadius = c_EasternIceCubesDribbleRadius * c_EasternIceCubesDribbleRadius;

            m_Falling = new Dictionary<IAvatar, bool>();
            m_NextFalling = new Dictionary<IAvatar, bool>();
            m_FallDirection = new Dictionary<IAvatar, Vector3>();

            // Each avatar gets entries up front, so the dictionary reads in UpdateRule and
            // ProceedDribble find a key for any avatar of the data table.
            foreach (IAvatar avatar in m_DataTable.Avatars)
            {
                avatar.AddAvatarActionObserver(this);
                m_Falling[avatar] = false;
                m_FallDirection[avatar] = avatar.Forward;
            }

            Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);

            // Each team observes the shared result event, so a dribble success reaches both teams.
            m_ActionResult = new ActionResultObservable();
            foreach (PassToTen.Team.ITeam team in m_DataTable.Teams)
            {
                AddActionResultObserver(team);
            }
        }

        public override void UpdateRule()
        {
			foreach (IAvatar avatar in m_Falling.Keys)
			{
				if (m_Falling[avatar])
				{
					// Sliding continues only while the avatar is both falling and projectable; the
					// first frame either check fails ends the slide and clears its flag.
					bool isFalling = avatar.IsFalling() && avatar.IsProjectable();
					// Moves at c_ProjectionSpeed units per second: at a deltaTime of 0.02 the
					// avatar shifts 5 × 0.02 = 0.1 units along its fall direction.
					if (isFalling)
						avatar.Transform.position = avatar.Transform.position + (m_FallDirection[avatar] * c_ProjectionSpeed * Time.deltaTime);
					m_NextFalling[avatar] = isFalling;
				}
			}

			// New flags are copied back only after the loop over m_Falling.Keys has ended, so that
			// dictionary is not modified while its keys are being enumerated.
			foreach (IAvatar avatar in m_NextFalling.Keys)
			{
				m_Falling[avatar] = m_NextFalling[avatar];
			}
			m_NextFalling.Clear();
        }
        public override void ApplyRule()
        {
        }
        public void AddActionResultObserver(IObjectObserver<ActionResultEvent> actionResultObserver)
        {
            m_ActionResult.AddObserver(actionResultObserver);
        }

        private void ProceedDribble(IAvatar catcher)
        {
            // Only the catcher's opponent team is tested; the result event is sent once for the
            // whole dribble, not once per opponent.
            IAvatar[] avatars = catcher.Team.OpponentTeam.Avatars;

            bool success = false;
            bool dodge = false;

            for (int i = 0; i < avatars.Length; ++i)
            {
                IAvatar avatar = avatars[i];
                float sqrDistance = (avatar.Position - catcher.Position).sqrMagnitude;

                // Example: an opponent 2 units away gives 4 ≤ 6.25 and is knocked down; one 3
                // units away gives 9 and is skipped.
                if (sqrDistance > c_EasternIceCubesDribbleSqrRadius)
                    continue;

                // A tackling opponent falls backward along its own facing and marks the dribble as
                // a dodged tackle.
                if (avatar.IsTackling())
                {
                    avatar.FallOnContact(-avatar.Forward);
                    m_FallDirection[avatar] = -avatar.Forward;
                    dodge = true;
                }
                else
                {
                    // Dot of the catcher-to-opponent direction with the opponent's facing: 0 or
                    // more means the opponent faces away from the catcher and falls forward, a
                    // negative value means it faces the catcher and falls backward, so either way
                    // it moves away from the catcher along its own facing axis.
                    float forwardAngle = Vector3.Dot((avatar.Position - catcher.Position).NormalizedSafe(), avatar.Forward);

                    if (forwardAngle >= 0)
                    {
                        avatar.FallOnContact(avatar.Forward);
                        m_FallDirection[avatar] = avatar.Forward;
                    }
                    else
                    {
                        avatar.FallOnContact(-avatar.Forward);
                        m_FallDirection[avatar] = -avatar.Forward;
                    }
                }

                // Flagging the avatar here hands it to UpdateRule, which slides it along the
                // direction just stored.
                m_Falling[avatar] = true;
                success = true;
            }

            if (success)
            {
				m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_Dribble, catcher);
                // DodgeTackle takes precedence over Dribble if any opponent in range was tackling.
                if (dodge)
                {
                    m_ActionResult.Event.Action = Game.EAction.DodgeTackle;
                }
                else
                {
                    m_ActionResult.Event.Action = Game.EAction.Dribble;
                }
                // The shared event object is overwritten and then broadcast, so all its fields
                // must be set before NotifyObserversOnEvent.
                m_ActionResult.Event.Value = ActionResultEvent.EValue.Success;
                m_ActionResult.Event.Avatar = catcher;
                m_ActionResult.NotifyObserversOnEvent();
            }
        }

        public void NotifyObserverAdded(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {
        }

        public void NotifyObserverRemoved(IObjectObserver<AvatarActionEvent> objectObserver, AObservableObject<AvatarActionEvent> observableObject)
        {
        }

        public void NotifyEventRegisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            // Hooks ProceedControllerChange as the handler; the unregister call passes the same
            // method so the pair matches.
            observableObject.RegisterToEvent(this, ProceedControllerChange);
        }

        public void NotifyEventUnregisterNeeded(AObservableObject<AvatarActionEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, ProceedControllerChange);
        }

        private void ProceedControllerChange(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            switch(evt.m_Action)
            {
                case AvatarActionEvent.EValue.Dribble:
                    // Only the Event moment of a dribble whose caller's GetDribble() is
                    // EasternIceCubes triggers knock-downs; other moments and actions are ignored.
                    if (evt.m_AvatarCaller.GetDribble() == Game.ETeam.EasternIceCubes && evt.m_Time == AvatarActionEvent.ETime.Event)
                    {
                        ProceedDribble(evt.m_AvatarCaller);
                    }
                    break;
            }

        }
    }
}
