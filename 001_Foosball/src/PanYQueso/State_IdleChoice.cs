/*
 * Avatar state that plays the IdleChoice animation and, on entry, hands control to the selected
 * avatar if there is one. It notifies that avatar, plays a call sound and moves it into
 * State_Choose. When no avatar is selected, only the animation is set.
 */
using PanYQueso.Avatar;
using MelvoNia.Constants;
using JalbeVio;
using JalbeVio.FSM;
using JalbeVio.Pause;
using JalbeVio.Sound;

namespace PanYQueso
{
    internal class State_IdleChoice : FSMState
    {
        #region Members

        private Avatar.Avatar m_Avatar;
        private Game.InGame m_InGame;

        #endregion Members

        #region Constructor

        public State_IdleChoice(Avatar.Avatar avatar, Game.InGame inGame)
        {
            m_Avatar = avatar;
            m_InGame = inGame;
        }

        #endregion Constructor

        #region Methods

        public override void Enter()
        {
            Logger.Log("PanYQueso", m_Avatar.Team + " " + m_Avatar.AvatarId + " Enter State_IdleChoice");
            base.Enter();

            m_Avatar.SetAnimatorState(Avatar.Avatar.EAnimatorState.IdleChoice);

            Avatar.Avatar selectedAvatar = m_InGame.GetSelectedAvatar();
            if (selectedAvatar != null)
            {
                selectedAvatar.OnSelectAvatar();

                // The sound depends on this avatar's team, not on the selected avatar's: PinkGang
                // always plays the whistle, and other teams pick one of the two entries.
                string[] callSounds = new[] { "Common_ComeOverHere", SoundConfig.EMatchSound.OutWhistle + "_1" };
                if (m_Avatar.Team == MelvoNia.Constants.Game.ETeam.PinkGang)
                {
                    Singleton<SoundManager>.Instance.Play(SoundConfig.EMatchSound.OutWhistle + "_1", SoundConfig.EAudioGroup.AmbientFX, PauseManager.ELayer.GUI, priority: 64, loop: false, destroySourceOnStop: true);
                }
                else
                {
                    // Random.Range with int bounds excludes the upper bound, so the index is 0 or
                    // 1.
                    Singleton<SoundManager>.Instance.Play(callSounds[UnityEngine.Random.Range(0, 2)], SoundConfig.EAudioGroup.AmbientFX, PauseManager.ELayer.GUI, priority: 64, loop: false, destroySourceOnStop: true);
                }

                // The selected avatar gets a new state object; this avatar's own state is not
                // changed here.
                selectedAvatar.SetState(new State_Choose(selectedAvatar, m_InGame));
            }
        }

        public override void Update()
        {
            base.Update();
        }

        public override void Exit()
        {
            Logger.Log("PanYQueso", m_Avatar.Team + " " + m_Avatar.AvatarId + " Exit State_IdleChoice");
            base.Exit();
        }

        #endregion Methods
    }
}
