using UnityEngine;

using Sports.Actor;

/// <summary>
/// Avatar Director State : Stun state
/// </summary>
namespace Foosball.Avatar.States
{
    /// <summary>
    /// Stun state. The figure stays stunned until the base exit condition holds or a Vanish is
    /// queued; Vanish is the only target allowed.
    /// </summary>
    internal class AvatarDirectorStun : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        private bool            m_CanExitToIdle;     

        /// <summary>
        /// Constructor
        /// </summary>
        public AvatarDirectorStun() : base((int) AvatarDirector.EStatesId.Stun)
        {
        }

        /// <summary>
        /// Initialize State
        /// </summary>
        protected override void StateEnter()
        {
            base.StateEnter();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in STUN");

            m_ContextFSM.ActorControllerTyped.EnterInStun();
        }

        /// <summary>
        /// Updates the state
        /// </summary>
        protected override void StateUpdate()
        {
            base.StateUpdate();
        }

        /// <summary>
        /// Leaves the state (Parent Class is also favoured)
        /// </summary>
        protected override void StateExit()
        {
            base.StateExit();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from STUN");
        }

        /// <summary>
        /// Will the state leave
        /// </summary>
        /// <returns></returns>
        protected override bool ShouldExitState()
        {
            // A queued Vanish on its own is enough to end the stun, whatever the base condition
            // says.
            return base.ShouldExitState() || m_ContextFSM.ActorControllerTyped.IsNextState(AvatarDirector.EStatesId.Vanish);
        }

        /// <summary>
        /// Check whether a transition is allowed from this state
        /// </summary>
        /// <param name="state">the state's name we want to go on</param>
        /// <returns>True if transition is allowed else False</returns>
        public override bool CanExitStateTo(AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState state)
        {
            // From STUN it can only go to Vanish
            if (state.StateIdentifier == (int)AvatarDirector.EStatesId.Vanish)
                return true;

            // Every target other than Vanish is refused without consulting the base, so a stun
            // never leads back to Idle by itself.
            return false;
        }

        //============================================
        // Accessors
        //============================================
        public bool CanExitToIdle
        {
            get { return m_CanExitToIdle; }
            set { m_CanExitToIdle = value; }
        }
    }
}
