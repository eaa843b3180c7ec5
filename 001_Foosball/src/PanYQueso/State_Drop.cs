/*
 * Plays the Drop animation for an avatar whose neighbour was picked, then returns it to
 * State_Idle.
 */
using JalbeVio;
using JalbeVio.FSM;

using PanYQueso.Avatar;
using PanYQueso.Game;

namespace PanYQueso
{
    class State_Drop : FSMState
    {
        private Avatar.Avatar m_Avatar;
        private InGame m_InGame;

        public State_Drop(Avatar.Avatar avatar, InGame inGame)
            : base()
        {
            m_Avatar = avatar;
            m_InGame = inGame;
        }

        public override void Enter()
        {
            Logger.Log("PanYQueso", m_Avatar.Team + " " + m_Avatar.AvatarId + " Enter State_Drop");
            base.Enter();
            m_Avatar.SetAnimatorState(Avatar.Avatar.EAnimatorState.Drop);
        }

        public override void Update()
        {
            base.Update();
            // As soon as layer 0 reports a Drop-tagged state, the avatar is moved to a new
            // State_Idle.
            if (m_Avatar.animator.GetCurrentAnimatorStateInfo(0).IsTag("Drop"))
            {
                m_Avatar.SetState(new State_Idle(m_Avatar, m_InGame));                
            }
        }

        public override void Exit()
        {
            Logger.Log("PanYQueso", m_Avatar.Team + " " + m_Avatar.AvatarId + " Exit State_Drop");
            base.Exit();            
        }
    }
}
