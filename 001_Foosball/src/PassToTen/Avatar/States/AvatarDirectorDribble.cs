/*
 * Dribble state: it passes the stored Direction to the controller's enter, update and exit dribble
 * calls. On entry the state checks CanExitStateTo against itself and stores the result in
 * m_OldAction. When that result is true, all three controller calls are skipped for the whole
 * visit.
 */
using static MelvoNia.Constants.Game;
using UnityEngine;
using JalbeVio;

namespace PassToTen.Avatar.States
{
    class AvatarDirectorDribble : Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        private Vector3 m_Direction = Vector3.zero;

        public AvatarDirectorDribble()
			: base((int)AvatarDirector.EStatesId.Dribble)
        {}

        protected override void StateEnter()
        {
            base.StateEnter();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in DRIBBLE");

            // For this state as the target, the checks below reduce to base.CanExitStateTo(this),
            // because Dribble is neither FallOnContact, Move nor Idle.
            m_OldAction = CanExitStateTo(this);
            if (m_OldAction == false)
            {
                m_ContextFSM.ActorControllerTyped.EnterInDribble(Direction);
            }
        }

        protected override void StateExit()
        {
            base.StateExit();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from DRIBBLE");

            if (m_OldAction == false)
            {
                m_ContextFSM.ActorControllerTyped.ExitFromDribble();
            }
        }

        protected override void StateUpdate()
        {
            base.StateUpdate();

            if (m_OldAction == false)
            {
                m_ContextFSM.ActorControllerTyped.UpdateDribble(Direction);
            }
        }

        public override bool CanExitStateTo(Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            bool lIsNewActionAvailable = true;

            // A fall may always interrupt a dribble, without consulting the base rule.
            if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
            {
                return true;
            }

            if (state.StateIdentifier == (int)AvatarDirector.EStatesId.Move || state.StateIdentifier == (int)AvatarDirector.EStatesId.Idle)
            {
                // Move and Idle are accepted only when the state machine has no pending next
                // state, so a queued action is not dropped by a plain move or idle request.
                lIsNewActionAvailable &= (m_ContextFSM.NextState == null);
            }

            lIsNewActionAvailable &= base.CanExitStateTo(state);

            return lIsNewActionAvailable;
        }

        public Vector3 Direction
        {
            set { m_Direction = value; }
            get { return (m_Direction); }
        }
    }
}
