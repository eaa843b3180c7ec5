using UnityEngine;

using Sports.Actor;

/// <summary>
/// Avatar Director State : special skill state
/// </summary>
namespace Foosball.Avatar.States
{
    /// <summary>
    /// Runs the special skill, updating it with Direction on every frame. Direction is not cleared
    /// on exit, so the last value is reused unless set again.
    /// </summary>
    internal class AvatarDirectorSpecialSkill : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        //============================================
        // Member data
        //============================================
        Vector3         m_Direction = Vector3.zero;     // Direction to the ball

        /// <summary>
        /// Accessors
        /// </summary>
        public Vector3 Direction { get { return m_Direction; } set { m_Direction = value; } }

        /// <summary>
        /// Constructor
        /// </summary>
        public AvatarDirectorSpecialSkill()
            : base((int) AvatarDirector.EStatesId.SpecialSkill)
        {
        }

        /// <summary>
        /// Initialize State
        /// </summary>
        protected override void StateEnter()
        {
            base.StateEnter();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in SPECIAL_SKILL");

            m_ContextFSM.ActorControllerTyped.EnterInSpecialSkill();
        }

        /// <summary>
        /// Leaves the state
        /// </summary>
        protected override void StateExit()
        {
            base.StateExit();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from SPECIAL_SKILL");

            m_ContextFSM.ActorControllerTyped.ExitFromSpecialSkill();
        }

        /// <summary>
        /// Updates the state
        /// </summary>
        protected override void StateUpdate()
        {
            base.StateUpdate();

            m_ContextFSM.ActorControllerTyped.UpdateSpecialSkill(Direction);
        }

        /// <summary>
        /// Will the state leave (Parent class is also favoured)
        /// </summary>
        /// <returns>True if should leave else False</returns>
        protected override bool ShouldExitState()
        {
            // A queued PrepareShoot or PreparePass also ends the skill, even though CanExitStateTo
            // refuses going to either of them directly; the transition requested is
            // FinishSpecialSkill.
            return base.ShouldExitState() ||
                   m_ContextFSM.ActorControllerTyped.IsNextState(AvatarDirector.EStatesId.PrepareShoot) ||
                   m_ContextFSM.ActorControllerTyped.IsNextState(AvatarDirector.EStatesId.PreparePass);
        }

        /// <summary>
        /// Transite to the FINISH_SPECIAL_SKILL state
        /// </summary>
        /// <returns>FINISH_SPECIAL_SKILL state's identifier</returns>
        protected override int OnRequestTransition()
        {
            return (int)AvatarDirector.EStatesId.FinishSpecialSkill;
        }

        /// <summary>
        /// Check whether a transition is allowed from this state
        /// </summary>
        /// <param name="state">the state's name we want to go on</param>
        /// <returns>True if transition is allowed else False</returns>
        public override bool CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            // A contact can interrupt the skill while it runs, bypassing the base check, even
            // though it could not interrupt the preparation.
            if (state.StateIdentifier == (int)AvatarDirector.EStatesId.FallOnContact)
                return true;
            // Every target other than FallOnContact and FinishSpecialSkill is refused.
            if (state.StateIdentifier != (int)AvatarDirector.EStatesId.FinishSpecialSkill)
                return false;

            return base.CanExitStateTo(state);
        }
    }
}
