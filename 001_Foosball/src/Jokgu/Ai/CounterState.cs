/*
 * A counter state whose Enter, Update and Exit only call the FSMState base, so entering it adds no
 * movement or action of its own.
 */
using UnityEngine;
using Jokgu.Ai;

namespace Jokgu.Ai
{
    /// <summary>
    /// State pour contrer au filet.
    /// </summary>
    public class CounterState : BaseState
    {
        #region Construction / Destruction
        public CounterState(AiAvatar ai, DataTable dt) : base(ai, dt)
        {
        }
        #endregion
        
        #region FSMState Implementation
        public override void Enter()
        {
            base.Enter();
        }

        public override void Update()
        {
            base.Update();
        }

        public override void Exit()
        {
            base.Exit();
        }
        #endregion
    }
}
