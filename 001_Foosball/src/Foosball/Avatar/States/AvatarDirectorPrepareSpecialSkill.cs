using System;

using UnityEngine;

using static MelvoNia.Constants.Game;
using Sports.Actor;

/// <summary>
/// Avatar Director State : prepare special skill state
/// </summary>
namespace Foosball.Avatar.States
{
    /// <summary>
    /// Prepares a special skill. SpecialSkill selects which controller update runs; values the
    /// chosen skill does not use are ignored.
    /// </summary>
    internal class AvatarDirectorPrepareSpecialSkill : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        //============================================
        // Member data
        //============================================
        private Vector3         m_Direction = Vector3.zero;         // Direction to the ball
        /// <summary>
        /// Starts at Count, which matches no case below, so nothing is sent to the controller until
        /// a skill is set. It is not reset on exit, so the last skill set is reused.
        /// </summary>
        private EAction         m_SpecialSkill = EAction.Count;     // special skill type
        private bool            m_ImmediateShoot;                   // Shoot action can be done immediately
        private float           m_AngleBetweenDirAndGoalCenter;
        private float           m_GaugePercent;
        private IAvatar         m_PassDestination;                  // Pass destination position

        #region Accessors
        //============================================
        // Accessors
        //============================================
        public float AngleBetweenDirAndGoalCenter { get { return m_AngleBetweenDirAndGoalCenter; } set { m_AngleBetweenDirAndGoalCenter = value; } }
        public IAvatar PassDestination { get { return m_PassDestination; } set { m_PassDestination = value; } }
        public float GaugePercent { get { return m_GaugePercent; } set { m_GaugePercent = value; } }
        public bool ImmediateShoot { get { return m_ImmediateShoot; } set { m_ImmediateShoot = value; } }
        public Vector3 Direction { get { return m_Direction; } set { m_Direction = value; } }
        public EAction SpecialSkill { get { return m_SpecialSkill; } set { m_SpecialSkill = value; } }
        #endregion

        public AvatarDirectorPrepareSpecialSkill()
            : base((int)AvatarDirector.EStatesId.PrepareSpecialSkill)
        {
        }

        /// <summary>
        /// Initialize State
        /// </summary>
        protected override void StateEnter()
        {
            base.StateEnter();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in PREPARE_SPECIAL_SKILL");

            // Only Pass and Shoot get a controller call on entry; Dribble and Action are first
            // sent on the first update.
            switch (m_SpecialSkill)
            {
                case EAction.Pass:
                    m_ContextFSM.ActorControllerTyped.UpdatePrepareSpecialSkillPass(PassDestination, m_GaugePercent);
                break;
                case EAction.Shoot:
                    m_ContextFSM.ActorControllerTyped.UpdatePrepareSpecialSkillShoot(m_AngleBetweenDirAndGoalCenter, m_GaugePercent);
                break;
                default:
                break;
            }
        }

        /// <summary>
        /// Updates the state
        /// </summary>
        protected override void StateUpdate()
        {
            base.StateUpdate();

            switch (m_SpecialSkill)
            {
                case EAction.Pass:
                    m_ContextFSM.ActorControllerTyped.UpdatePrepareSpecialSkillPass(PassDestination, m_GaugePercent);
                break;
                // Direction is read only for Dribble.
                case EAction.Dribble:
                    m_ContextFSM.ActorControllerTyped.UpdatePrepareSpecialSkillDribble(Direction);
                break;
                case EAction.Shoot:
                    m_ContextFSM.ActorControllerTyped.UpdatePrepareSpecialSkillShoot(m_AngleBetweenDirAndGoalCenter, m_GaugePercent);
                break;
                case EAction.Action:
                    m_ContextFSM.ActorControllerTyped.UpdatePrepareSpecialSkillAction();
                break;
                default:
                break;
            }
        }
        
        /// <summary>
        /// Leaves the state
        /// </summary>
        protected override void StateExit()
        {
            base.StateExit();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from PREPARE_SPECIAL_SKILL");
            // ImmediateShoot and the angle are cleared on exit; the skill type, gauge, direction
            // and pass destination are kept.
            m_ImmediateShoot                = false;
            m_AngleBetweenDirAndGoalCenter  = 0.0f;
        }

        /// <summary>
        /// Transite to the SPECIAL_SKILL state
        /// </summary>
        /// <returns>SPECIAL_SKILL state's identifier</returns>
        protected override int OnRequestTransition()
        {
            return (int)AvatarDirector.EStatesId.SpecialSkill;
        }

        /// <summary>
        /// Should exit the prepare special skill state
        /// </summary>
        /// <returns>True if should exit</returns>
        protected override bool ShouldExitState()
        {
            // Unlike the pass and shoot preparations, no immediate flag is required; the
            // controller alone decides when to leave.
            return m_ContextFSM.ActorControllerTyped.ControllerShouldExitState(m_Identifier);
        }

        /// <summary>
        /// Check whether a transition is allowed from this state
        /// </summary>
        /// <param name="state">the state's name we want to go on</param>
        /// <returns>True if transition is allowed else False</returns>
        public override bool CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            // No transition to idle, move or fall on contact
            if ((state.StateIdentifier == (int)AvatarDirector.EStatesId.Idle) ||
                (state.StateIdentifier == (int)AvatarDirector.EStatesId.Move) ||
                (state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact))
            {
                // FallOnContact is refused here too, so unlike the other preparations a contact
                // cannot interrupt a special skill being prepared.
                return false;
            }

            return base.CanExitStateTo(state);
        }
    }
}
