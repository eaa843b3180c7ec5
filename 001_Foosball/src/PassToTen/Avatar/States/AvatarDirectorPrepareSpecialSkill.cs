/*
 * Special-skill build-up state: it switches on SpecialSkill to choose which controller preparation
 * call to make. On entry only Pass and Shoot are prepared. On each update Pass, Dribble, Shoot and
 * Action are prepared, and Tackle makes no call. The controller decides when to leave, and the
 * state then requests SpecialSkill. Move, Idle and even a fall are refused as interruptions.
 */
using static MelvoNia.Constants.Game;
using UnityEngine;
using JalbeVio;

namespace PassToTen.Avatar.States
{
    class AvatarDirectorPrepareSpecialSkill : Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        private bool m_ImmediateShoot = false;
        private float m_AngleBetweenDirAndGoalCenter = 0;
        private float m_GaugePercent = 0;
        private Vector3 m_Direction = Vector3.zero;
        private IAvatar m_PassDestination = null;
        /// <summary>
        /// Starts at EAction.Count, which matches no case below, so until it is set entry and
        /// update do nothing beyond the base class.
        /// </summary>
        private EAction m_SpecialSkill = EAction.Count;

        public AvatarDirectorPrepareSpecialSkill()
            : base((int)AvatarDirector.EStatesId.PrepareSpecialSkill)
        {}

        protected override void StateEnter()
        {
            base.StateEnter();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in PREPARE_SPECIAL_SKILL");

            // Dribble and Action have no entry case, so their first controller call happens on the
            // first update.
            switch (m_SpecialSkill)
            {
                case EAction.Pass:

                    m_ContextFSM.ActorControllerTyped.UpdatePrepareSpecialSkillPass(PassDestination, m_GaugePercent);

                    break;

                case EAction.Shoot:

                    m_ContextFSM.ActorControllerTyped.UpdatePrepareSpecialSkillShoot(m_AngleBetweenDirAndGoalCenter, m_GaugePercent);

                    break;
            }
        }

		protected override void StateUpdate()
        {
            base.StateUpdate();

            switch (m_SpecialSkill)
            {
                case EAction.Pass:

                    m_ContextFSM.ActorControllerTyped.UpdatePrepareSpecialSkillPass(PassDestination, m_GaugePercent);

                    break;

                case EAction.Dribble:

                    m_ContextFSM.ActorControllerTyped.UpdatePrepareSpecialSkillDribble(Direction);

                    break;

                case EAction.Shoot:

                    m_ContextFSM.ActorControllerTyped.UpdatePrepareSpecialSkillShoot(m_AngleBetweenDirAndGoalCenter, m_GaugePercent);

                    break;

                // Tackle is accepted but calls nothing on the controller.
                case EAction.Tackle:
                    break;

                case EAction.Action:

                    m_ContextFSM.ActorControllerTyped.UpdatePrepareSpecialSkillAction();

                    break;
            }
        }

        protected override void StateExit()
        {
            base.StateExit();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from PREPARE_SPECIAL_SKILL");

            // Only these two values are reset; gauge, destination, direction and skill carry over
            // into the next visit until they are set again.
            m_ImmediateShoot = false;
            m_AngleBetweenDirAndGoalCenter = 0;
        }

        protected override int OnRequestTransition()
        {
            return (int)AvatarDirector.EStatesId.SpecialSkill;
        }

        protected override bool ShouldExitState()
        {
            // Unlike PreparePass, no extra flag is needed here; the controller's answer alone
            // decides.
            return m_ContextFSM.ActorControllerTyped.ControllerShouldExitState(m_Identifier);
        }

        public override bool CanExitStateTo(Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            // A fall is refused here too, so nothing of these three can interrupt a special skill
            // that is being prepared.
            if (state.StateIdentifier == (int)AvatarDirector.EStatesId.Move ||
                state.StateIdentifier == (int)AvatarDirector.EStatesId.Idle ||
                state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
            {
                return false;
            }

            return base.CanExitStateTo(state);
        }

        public float AngleBetweenDirAndGoalCenter
        {
            set { m_AngleBetweenDirAndGoalCenter = value; }
            get { return (m_AngleBetweenDirAndGoalCenter); }
        }

        public IAvatar PassDestination
        {
            set { m_PassDestination = value; }
            get { return (m_PassDestination); }
        }

        public float GaugePercent
        {
            set { m_GaugePercent = value; }
            get { return (m_GaugePercent); }
        }

        public bool ImmediateShoot
        {
            set { m_ImmediateShoot = value; }
            get { return (m_ImmediateShoot); }
        }

        public EAction SpecialSkill
        {
            set { m_SpecialSkill = value; }
            get { return (m_SpecialSkill); }
        }

        public Vector3 Direction
        {
            set { m_Direction = value; }
            get { return (m_Direction); }
        }
    }
}
