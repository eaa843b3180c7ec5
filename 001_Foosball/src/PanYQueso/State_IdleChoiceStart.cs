/*
 * Avatar state that starts the IdleChoiceStart animation, then waits until the animator's current
 * state on layer 0 has the IdleChoiceStart tag. At that point it switches the avatar to
 * State_IdleChoice and passes the same InGame on.
 */
using PanYQueso.Avatar;
using JalbeVio;
using JalbeVio.FSM;

namespace PanYQueso
{
    internal class State_IdleChoiceStart : FSMState
    {
        #region Members

        private Avatar.Avatar m_Avatar;
        private Game.InGame m_InGame;

        #endregion Members

        #region Constructor

        public State_IdleChoiceStart(Avatar.Avatar avatar, Game.InGame inGame)
        {
            m_Avatar = avatar;
            m_InGame = inGame;
        }

        #endregion Constructor

        #region Methods

        public override void Enter()
        {
            Logger.Log("PanYQueso", m_Avatar.Team + " " + m_Avatar.AvatarId + " Enter State_IdleChoiceStart");
            base.Enter();

            m_Avatar.SetAnimatorState(Avatar.Avatar.EAnimatorState.IdleChoiceStart);
        }

        public override void Update()
        {
            base.Update();

            // Checking the tag each frame means State_IdleChoice starts only once the animator is
            // really in the tagged state, not while it is still in the state it had before.
            if (m_Avatar.animator.GetCurrentAnimatorStateInfo(0).IsTag("IdleChoiceStart"))
            {
                m_Avatar.SetState(new State_IdleChoice(m_Avatar, m_InGame));
            }
        }

        public override void Exit()
        {
            Logger.Log("PanYQueso", m_Avatar.Team + " " + m_Avatar.AvatarId + " Exit State_IdleChoiceStart");
            base.Exit();
        }

        #endregion Methods
    }
}
