/*
 * Avatar state that plays a single TakeMe reaction and then returns to State_Idle. Update watches
 * layer 0 of the animator. The first time it sees an Idle-tagged state, it sets the TakeMe
 * animation and a sub-state; the next time, it switches to State_Idle. The selected avatar always
 * gets TakeMeYes, and the others draw a random sub-state, with neighbour-pointing choices dropped
 * when no neighbour is on that side. Enter locks the feet, and State_Idle releases them.
 */
using PanYQueso.Avatar;
using UnityEngine;
using JalbeVio;
using JalbeVio.FSM;
using JalbeVio.Sound;

namespace PanYQueso
{
    internal class State_TakeMe : FSMState
    {
        #region Members

        private Avatar.Avatar m_Avatar;
        private Game.InGame m_InGame;
        /// <summary>
        /// Stays false until the reaction has started; Exit resets it so the same object can be
        /// entered again.
        /// </summary>
        private bool m_ActionDone;

        #endregion Members

        #region Constructor

        public State_TakeMe(Avatar.Avatar avatar, Game.InGame inGame)
        {
            m_Avatar = avatar;
            m_InGame = inGame;
        }

        #endregion Constructor

        #region Methods

        public override void Enter()
        {
            Logger.Log("PanYQueso", m_Avatar.Team + " " + m_Avatar.AvatarId + " Enter State_TakeMe");
            base.Enter();

            m_Avatar.EnableFootLocker(true);
        }

        public override void Update()
        {
            base.Update();

            AnimatorStateInfo animatorStateInfo = m_Avatar.animator.GetCurrentAnimatorStateInfo(0);

            if (animatorStateInfo.IsTag("Idle"))
            {
                if (!m_ActionDone)
                {
                    Logger.Log("PanYQueso", m_Avatar.Team + " " + m_Avatar.AvatarId + " Update State_TakeMe: !m_ActionDone");
                    m_Avatar.SetAnimatorState(Avatar.Avatar.EAnimatorState.TakeMe);

                    // The selected avatar skips the random draw and always answers with TakeMeYes.
                    if (m_Avatar == m_InGame.GetSelectedAvatar())
                    {
                        Logger.Log("PanYQueso", m_Avatar.Team + " " + m_Avatar.AvatarId + " Update State_TakeMe: TakeMeYes");
                        m_Avatar.SetAnimatorSubState(Avatar.Avatar.EAnimatorSubState.TakeMeYes);
                    }
                    else
                    {
                        bool showWantAnimation = true;

                        // Int bounds exclude the top, so randAnim is 31 to 37; it is cast straight
                        // to an EAnimatorSubState value.
                        int randAnim = UnityEngine.Random.Range(31, 38);

                        // TakeHimLeft and TakeHimRight are kept only when InGame finds an avatar
                        // next to this one on that side. Otherwise no sub-state is set, although
                        // the TakeMe animation already has been.
                        if (randAnim == (int)Avatar.Avatar.EAnimatorSubState.TakeHimLeft)
                        {
                            if (m_InGame.GetAvatarJustLeftTo(m_Avatar) == null)
                            {
                                showWantAnimation = false;
                            }
                        }

                        if (randAnim == (int)Avatar.Avatar.EAnimatorSubState.TakeHimRight)
                        {
                            if (m_InGame.GetAvatarJustRightTo(m_Avatar) == null)
                            {
                                showWantAnimation = false;
                            }
                        }

                        if (showWantAnimation)
                        {
                            Logger.Log("PanYQueso", m_Avatar.Team + " " + m_Avatar.AvatarId + " Update State_TakeMe: playAnim:" + (Avatar.Avatar.EAnimatorSubState)randAnim);
                            m_Avatar.SetAnimatorSubState((Avatar.Avatar.EAnimatorSubState)randAnim);

                            // The extra voice plays only for TakeMeChoose1 or TakeMeChoose2, and
                            // only for PinkGang avatars.
                            if (randAnim == (int)Avatar.Avatar.EAnimatorSubState.TakeMeChoose1 || randAnim == (int)Avatar.Avatar.EAnimatorSubState.TakeMeChoose2)
                            {
                                //Sound -> hey woman
                                if (m_Avatar.Team == MelvoNia.Constants.Game.ETeam.PinkGang)
                                {
                                    Singleton<SoundManager>.Instance.Play("Common_HeyWoman", SoundConfig.EAudioGroup.AmbientFX, JalbeVio.Pause.PauseManager.ELayer.GUI, priority: 64, loop: false, destroySourceOnStop: true);
                                }
                            }
                        }
                    }

                    // This is set on every path, so the next Idle-tagged state sends the avatar to
                    // State_Idle.
                    m_ActionDone = true;
                }
                else
                {
                    m_Avatar.SetState(new State_Idle(m_Avatar, m_InGame));
                }
            }
        }

        public override void Exit()
        {
            Logger.Log("PanYQueso", m_Avatar.Team + " " + m_Avatar.AvatarId + " Exit State_TakeMe");
            base.Exit();

            m_ActionDone = false;
        }

        #endregion Methods
    }
}
