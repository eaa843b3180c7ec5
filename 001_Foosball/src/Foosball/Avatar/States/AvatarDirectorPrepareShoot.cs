using UnityEngine;

using Sports.Actor;

/// <summary>
/// Avatar Director State : prepare shoot state
/// </summary>
namespace Foosball.Avatar.States
{
    /// <summary>
    /// Charges a shot. The angle and gauge are pushed to the controller on entry and on every
    /// update; ShootDirection is only stored here and is cleared on exit.
    /// </summary>
    internal class AvatarDirectorPrepareShoot : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        //============================================
        // Member data
        //============================================
        private Vector3         m_ShootDirection = Vector3.zero;
        private bool            m_ImmediateShoot;               // Shoot action can be done immediately
        private float           m_AngleBetweenDirAndGoalCenter;
        private float           m_GaugePercent;

        public AvatarDirectorPrepareShoot() : base((int) AvatarDirector.EStatesId.PrepareShoot)
        {
        }

        /// <summary>
        /// Initialize State
        /// </summary>
        protected override void StateEnter()
        {
            base.StateEnter();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in PREPARE_SHOOT");
            // Called on entry as well, so the first frame already uses the angle and gauge set
            // before entering.
            m_ContextFSM.ActorControllerTyped.UpdatePrepareShoot(m_AngleBetweenDirAndGoalCenter, m_GaugePercent);
        }

        /// <summary>
        /// Updates the state
        /// </summary>
        protected override void StateUpdate()
        {
            base.StateUpdate();

            m_ContextFSM.ActorControllerTyped.UpdatePrepareShoot(m_AngleBetweenDirAndGoalCenter, m_GaugePercent);
        }
        
        /// <summary>
        /// Leaves the state
        /// </summary>
        protected override void StateExit()
        {
            base.StateExit();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from PREPARE_SHOOT");
            // ImmediateShoot, angle and direction are cleared on exit so a later shot starts from
            // zero; the gauge is kept and must be set again if a different power is wanted.
            m_ImmediateShoot                = false;
            m_AngleBetweenDirAndGoalCenter  = 0.0f;
            m_ShootDirection                = Vector3.zero;
        }

        /// <summary>
        /// Transite to the SHOOT state
        /// </summary>
        /// <returns>SHOOT state's identifier</returns>
        protected override int OnRequestTransition()
        {
            return (int)AvatarDirector.EStatesId.Shoot;
        }

        /// <summary>
        /// Should exit the prepare shoot state if we have requested the transite to the SHOOT state and asked to do it immediately
        /// </summary>
        /// <returns>True if should exit</returns>
        protected override bool ShouldExitState()
        {
            // Needs both controller approval and ImmediateShoot; without the flag the state holds
            // even when the controller is ready.
            return m_ContextFSM.ActorControllerTyped.ControllerShouldExitState(m_Identifier) && m_ImmediateShoot;
        }

        /// <summary>
        /// Check whether a transition is allowed from this state
        /// </summary>
        /// <param name="state">the state's name we want to go on</param>
        /// <returns>True if transition is allowed else False</returns>
        public override bool CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            // A contact can interrupt the shot preparation, bypassing the base check.
            if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
                return true;
            // No shoot immediately after idle, move or celebration
            if ((state.StateIdentifier == (int)AvatarDirector.EStatesId.Idle) ||
                (state.StateIdentifier == (int)AvatarDirector.EStatesId.Move) ||
                (state.StateIdentifier == (int)AvatarDirector.EStatesId.Celebrate))
            {
                // Idle, Move and Celebrate are always refused as targets; any other target falls
                // through to the base check.
                return false;
            }

            return base.CanExitStateTo(state);
        }

        #region Accessors
        //============================================
        // Accessors
        //============================================
        public Vector3 ShootDirection { get { return m_ShootDirection; } set { m_ShootDirection = value; } }
        public float AngleBetweenDirAndGoalCenter { get { return m_AngleBetweenDirAndGoalCenter; } set { m_AngleBetweenDirAndGoalCenter = value; } }
        public float GaugePercent { get { return m_GaugePercent; } set { m_GaugePercent = value; } }
        public bool ImmediateShoot { get { return m_ImmediateShoot; } set { m_ImmediateShoot = value; } }
        #endregion
    }
}
