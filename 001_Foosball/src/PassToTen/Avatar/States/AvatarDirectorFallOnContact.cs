/*
 * Fall state: entry hands the stored Direction to the controller and records a fall in the stats,
 * and exit calls ExitFromFallOnContact. When it asks for a transition it requests Idle. Move and
 * Idle may always follow, a new fall never may, and any other target goes to the base rule.
 */
using static MelvoNia.Constants.Game;
using UnityEngine;
using JalbeVio;

namespace PassToTen.Avatar.States
{
    class AvatarDirectorFallOnContact : Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        private Vector3 m_Direction = Vector3.zero;

        public AvatarDirectorFallOnContact()
			: base((int)AvatarDirector.EStatesId.FallOnContact)
        {}

        protected override void StateEnter()
        {
            base.StateEnter();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in FALL_ON_CONTACT");

            m_ContextFSM.ActorControllerTyped.EnterInFallOnContact(Direction);

            // (Special Skill) Call the stats
            m_ContextFSM.ActorControllerTyped.Stats.Fall();
        }

        protected override void StateExit()
        {
            base.StateExit();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from FALL_ON_CONTACT");

            m_ContextFSM.ActorControllerTyped.ExitFromFallOnContact();
        }

        protected override int OnRequestTransition()
        {
            return (int)AvatarDirector.EStatesId.Idle;
        }

        public override bool CanExitStateTo(Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            if (state.StateIdentifier == (int)AvatarDirector.EStatesId.Move)
            {
                return true;
            }

            if (state.StateIdentifier == (int)AvatarDirector.EStatesId.Idle)
            {
                return true;
            }

            // Refusing a second FallOnContact keeps a fall that is already running from being
            // restarted.
            if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
            {
                return false;
            }

            return base.CanExitStateTo(state);
        }

        public Vector3 Direction
        {
            set { m_Direction = value; }
            get { return (m_Direction); }
        }
    }
}
