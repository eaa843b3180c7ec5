using UnityEngine;

using Sports.Actor;
using static MelvoNia.Constants.Game;

/// <summary>
/// Avatar Director State : prepare pass state
/// </summary>
namespace Foosball.Avatar.States
{
    /// <summary>
    /// Charges a pass toward PassDestination. Destination, gauge and center flag are pushed to the
    /// controller on entry and on every update, so changing them while the state is active takes
    /// effect on the next frame.
    /// </summary>
    internal class AvatarDirectorPreparePass : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        //============================================
        // Member data
        //============================================
        private bool            m_ImmediatePass;        // Pass action can be done immediately
        private IAvatar         m_PassDestination;      // Pass destination position
        private float           m_GaugePercent;         // Pass Power [0;1] (0 : min, 1: max)
        private bool            m_Center;               // Is center pass?

        public AvatarDirectorPreparePass() : base((int) AvatarDirector.EStatesId.PreparePass)
        {
        }

        /// <summary>
        /// Initialize State
        /// </summary>
        protected override void StateEnter()
        {
            base.StateEnter();
            
            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in PREPARE_PASS");
            // Called on entry as well, so the first frame already reflects the values set before
            // entering.
            m_ContextFSM.ActorControllerTyped.UpdatePreparePass(m_PassDestination, m_GaugePercent, m_Center);
        }

        /// <summary>
        /// Updates the state
        /// </summary>
        protected override void StateUpdate()
        {
            base.StateUpdate();

            m_ContextFSM.ActorControllerTyped.UpdatePreparePass(m_PassDestination, m_GaugePercent, m_Center);
        }
        
        /// <summary>
        /// Leaves the state
        /// </summary>
        protected override void StateExit()
        {
            base.StateExit();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from PREPARE_PASS");
            // ImmediatePass is cleared on exit, so each new preparation must ask for it again;
            // destination, gauge and center flag are kept.
            m_ImmediatePass = false;
        }

        /// <summary>
        /// Transite to the PASS state
        /// </summary>
        /// <returns>PASS state's identifier</returns>
        protected override int OnRequestTransition()
        {
            return (int)AvatarDirector.EStatesId.Pass;
        }

        /// <summary>
        /// Should exit the prepare pass state if we have requested the transite to the PASS state and asked to do it immediately
        /// </summary>
        /// <returns>True if should exit</returns>
        protected override bool ShouldExitState()
        {
            // Both conditions are required: the controller must allow leaving and ImmediatePass
            // must be set. Without ImmediatePass the state holds even when the controller is
            // ready.
            return m_ContextFSM.ActorControllerTyped.ControllerShouldExitState(m_Identifier) && m_ImmediatePass;
        }

        /// <summary>
        /// Check whether a transition is allowed from this state
        /// </summary>
        /// <param name="state">the state's name we want to go on</param>
        /// <returns>True if transition is allowed else False</returns>
        public override bool CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            // A contact can interrupt the preparation, bypassing the base check.
            if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
                return true;
            // No pass immediately after idle or move
            if ((state.StateIdentifier == (int)AvatarDirector.EStatesId.Idle) ||
                (state.StateIdentifier == (int)AvatarDirector.EStatesId.Move))
            {
                // Leaving toward Idle or Move is always refused, so once preparing, a pass can
                // only be left through a contact or a target the base allows.
                return false;
            }

            return base.CanExitStateTo(state);
        }

        #region Accessors
        //============================================
        // Accessors
        //============================================
        public IAvatar PassDestination { get { return m_PassDestination; } set { m_PassDestination = value; } }
        public float GaugePercent { get { return m_GaugePercent; } set { m_GaugePercent = value; } }
        public bool Center { get { return m_Center; } set { m_Center = value; } }
        public bool ImmediatePass { get { return m_ImmediatePass; } set { m_ImmediatePass = value; } }
        #endregion
    }
}
