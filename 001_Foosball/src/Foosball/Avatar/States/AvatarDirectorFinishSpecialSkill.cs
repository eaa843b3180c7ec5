using UnityEngine;
 
using Sports.Actor;

/// <summary>
/// Avatar Director State : finish special skill state
/// </summary>
namespace Foosball.Avatar.States
{
    /// <summary>
    /// Closing step of a special skill, reached from SpecialSkill. It only logs on entry and exit;
    /// no controller call is made here.
    /// </summary>
    internal class AvatarDirectorFinishSpecialSkill : AActorControllerTyped<AvatarDirector, Avatar, IAvatarPrivate, IAvatarComponent>.ActorControllerState
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AvatarDirectorFinishSpecialSkill() : base((int) AvatarDirector.EStatesId.FinishSpecialSkill)
        {
        }

        /// <summary>
        /// Initialize State
        /// </summary>
        protected override void StateEnter()
        {
            base.StateEnter();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " enters in FINISH_SPECIAL_SKILL");
        }

        /// <summary>
        /// Leaves the state (Parent Class is also favoured)
        /// </summary>
        protected override void StateExit()
        {
            base.StateExit();

            JalbeVio.Logger.Log("FoosballAvatar", "Info: " + m_ContextFSM.Name + " exits from FINISH_SPECIAL_SKILL");
        }
        
        protected override int OnRequestTransition()
        {
            // Always returns to Idle, ending the chain PrepareSpecialSkill, SpecialSkill,
            // FinishSpecialSkill, Idle.
            return (int)AvatarDirector.EStatesId.Idle;
        }
    }
}
