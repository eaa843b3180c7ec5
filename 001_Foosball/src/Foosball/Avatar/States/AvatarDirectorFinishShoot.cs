using UnityEngine;
 
using Sports.Actor;

/// <summary>
/// Avatar Director State : finish shoot state
/// </summary>
namespace Foosball.Avatar.States
{
    /// <summary>
    /// Closing step of a shot, reached from Shoot. It only logs on entry and exit; no controller
    /// call is made here.
    /// </summary>
    internal class AvatarDirectorFinishShoot : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AvatarDirectorFinishShoot() : base((int) AvatarDirector.EStatesId.FinishShoot)
        {
        }

        /// <summary>
        /// Initialize State
        /// </summary>
        protected override void StateEnter()
        {
            base.StateEnter();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in FINISH_SHOOT");
        }

        /// <summary>
        /// Leaves the state (Parent Class is also favoured)
        /// </summary>
        protected override void StateExit()
        {
            base.StateExit();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from FINISH_SHOOT");
        }
        
        protected override int OnRequestTransition()
        {
            // Always returns to Idle, ending the chain PrepareShoot, Shoot, FinishShoot, Idle.
            return (int)AvatarDirector.EStatesId.Idle;
        }
    }
}
