/*
 * Avatar state with no behaviour of its own: the constructor keeps nothing from its avatar
 * argument, and Enter, Update and Exit only call the base state.
 */
using PanYQueso.Avatar;
using JalbeVio.FSM;

namespace PanYQueso
{
    internal class State_Idleleft : FSMState
    {
        #region Constructor

        public State_Idleleft(Avatar.Avatar avatar)
        {
        }

        #endregion Constructor

        #region Methods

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

        #endregion Methods
    }
}
