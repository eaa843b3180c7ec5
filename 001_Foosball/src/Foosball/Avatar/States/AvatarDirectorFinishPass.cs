using UnityEngine;
 
using Sports.Actor;

/// <summary>
/// Avatar Director State : finish pass state
/// </summary>
namespace Foosball.Avatar.States
{
    /// <summary>
    /// Closing step of a pass, reached from Pass. It only logs on entry and exit; no controller
    /// call is made here.
    /// </summary>
    internal class AvatarDirectorFinishPass : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AvatarDirectorFinishPass() : base((int) AvatarDirector.EStatesId.FinishPass)
        {
        }

        /// <summary>
        /// Initialize State
        /// </summary>
        protected override void StateEnter()
        {
            base.StateEnter();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in FINISH_PASS");
        }

        /// <summary>
        /// Leaves the state (Parent Class is also favoured)
        /// </summary>
        protected override void StateExit()
        {
            base.StateExit();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from FINISH_PASS");
        }
        
        protected override int OnRequestTransition()
        {
            // Always returns to Idle, ending the chain PreparePass, Pass, FinishPass, Idle.
            return (int)AvatarDirector.EStatesId.Idle;
        }
    }
}
