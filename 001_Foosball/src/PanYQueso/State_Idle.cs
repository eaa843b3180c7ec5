/*
 * Idle state for an avatar. On each frame where the avatar allows the move to idle, it releases
 * the foot locker, sets the Idle animation and gives the animator a random speed. Exit releases
 * the foot locker again.
 */
using PanYQueso.Avatar;
using MelvoNia.Constants;
using JalbeVio;
using JalbeVio.FSM;

namespace PanYQueso
{
    internal class State_Idle : FSMState
    {
        #region Members

        private Avatar.Avatar m_Avatar;

        #endregion Members

        #region Constructor

        public State_Idle(Avatar.Avatar avatar, Game.InGame inGame)
        {
            m_Avatar = avatar;
        }

        #endregion Constructor

        #region Methods

        public override void Enter()
        {
            Logger.Log("PanYQueso", m_Avatar.Team + " " + m_Avatar.AvatarId + " Enter State_Idle");
            base.Enter();
        }

        public override void Update()
        {
            base.Update();

            // This runs on every frame the check passes, so the speed is drawn again each time;
            // the 0.9 to 1.1 range keeps avatars slightly out of step.
            if (m_Avatar.CanTransitToIdle())
            {
                m_Avatar.EnableFootLocker(false);
                m_Avatar.SetAnimatorState(Avatar.Avatar.EAnimatorState.Idle);

                float animSpeed = UnityEngine.Random.Range(0.9f, 1.1f);
                m_Avatar.animator.speed = animSpeed;
            }
        }

        public override void Exit()
        {
            Logger.Log("PanYQueso", m_Avatar.Team + " " + m_Avatar.AvatarId + " Exit State_Idle");
            base.Exit();
            m_Avatar.EnableFootLocker(false);
        }

        #endregion Methods
    }
}
