/*
 * Pass build-up state: on entry and on every update it calls the controller's UpdatePreparePass
 * with the destination, gauge percent and pass type. The destination is passed by ref, so the
 * controller can replace it. Leaving needs both the controller's consent and ImmediatePass, and
 * the state then requests Pass. Move and Idle cannot interrupt it, but a fall can.
 */
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace PassToTen.Avatar.States
{
    class AvatarDirectorPreparePass : Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        private bool m_ImmediatePass = false;
        private float m_GaugePercent = 0;
        /// <summary>
        /// Passed by ref below, so a destination chosen by the controller is stored here and read
        /// back through PassDestination.
        /// </summary>
        private IAvatar m_PassDestination = null;
        private EPassType m_PassType = EPassType.Normal;

        public AvatarDirectorPreparePass()
			: base((int)AvatarDirector.EStatesId.PreparePass)
        {}

        protected override void StateEnter()
        {
            base.StateEnter();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in PREPARE_PASS");

            // Called on entry as well as in StateUpdate, so the controller sees the build-up
            // values from the very first frame.
            m_ContextFSM.ActorControllerTyped.UpdatePreparePass(ref m_PassDestination, m_GaugePercent, m_PassType);
        }

        protected override void StateUpdate()
        {
            base.StateUpdate();

            m_ContextFSM.ActorControllerTyped.UpdatePreparePass(ref m_PassDestination, m_GaugePercent, m_PassType);
        }

        protected override void StateExit()
        {
            base.StateExit();

            Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from PREPARE_PASS");

            // Only ImmediatePass is cleared; destination, gauge and type carry over into the next
            // visit until they are set again.
            m_ImmediatePass = false;
        }

        protected override int OnRequestTransition()
        {
            return (int)AvatarDirector.EStatesId.Pass;
        }

        protected override bool ShouldExitState()
        {
            // Both conditions are needed. For example, if the controller agrees but ImmediatePass
            // is false, the state stays.
            return m_ContextFSM.ActorControllerTyped.ControllerShouldExitState(m_Identifier) && m_ImmediatePass;
        }

        public override bool CanExitStateTo(Sports.Actor.AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            // A fall may interrupt the build-up, unlike in PrepareSpecialSkill.
            if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
            {
                return true;
            }

            // These states can't interrupt the PreparePass
            if (state.StateIdentifier == (int)AvatarDirector.EStatesId.Move || state.StateIdentifier == (int)AvatarDirector.EStatesId.Idle)
            {
                return false;
            }

            return base.CanExitStateTo(state);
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

        public EPassType PassType
        {
            set { m_PassType = value; }
            get { return (m_PassType); }
        }

        public bool ImmediatePass
        {
            set { m_ImmediatePass = value; }
            get { return (m_ImmediatePass); }
        }
    }
}
