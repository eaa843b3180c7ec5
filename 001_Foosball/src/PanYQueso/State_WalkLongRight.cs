/*
 * Avatar state for the long walk to the right. Each frame it asks InGame to update the distance
 * between feet while that value is zero or more. Once the value is negative, the captain of the
 * side opposite CurrentSide plays one end voice. When the avatar can transit, a footstep plays
 * once and the IdleRight animation is set.
 */
using PanYQueso.Avatar;
using UnityEngine;
using JalbeVio;
using JalbeVio.FSM;
using JalbeVio.Sound;

namespace PanYQueso
{
    internal class State_WalkLongRight : FSMState
    {
        #region Members

        private Avatar.Avatar m_Avatar;
        private Game.InGame m_InGame;
        private bool m_EndSoundPlayed;
        private bool m_StepSoundPlayed;

        #endregion Members

        #region Constructor

        public State_WalkLongRight(Avatar.Avatar avatar, Game.InGame inGame)
        {
            m_Avatar = avatar;
            m_InGame = inGame;
        }

        #endregion Constructor

        #region Methods

        public override void Enter()
        {
            base.Enter();

            m_Avatar.SetAnimatorState(Avatar.Avatar.EAnimatorState.WalkLongRight);
        }

        public override void Update()
        {
            base.Update();

            // Watch distance between feets of characters
            if (m_InGame.CurrentDistanceBetweenFeet >= 0.0f)
            {
                m_InGame.UpdateDistanceBetweenFeet();
            }
            else if (!m_EndSoundPlayed
                && m_InGame.Captains[1 - m_InGame.CurrentSide] == m_Avatar)
            {
                m_EndSoundPlayed = true;

                string[] endSounds = new[] { "GoalKeeper_StopBall_Voice_2", "Common_Fall_Voice_1", "Common_GiveBall_1" };
                if (m_Avatar.Team == MelvoNia.Constants.Game.ETeam.PinkGang)
                {
                    Singleton<SoundManager>.Instance.Play("Common_VoiceWoman", SoundConfig.EAudioGroup.AmbientFX, JalbeVio.Pause.PauseManager.ELayer.GUI, priority: 64, loop: false, destroySourceOnStop: true);
                }
                else
                {
                    // Int Range(0, 2) gives index 0 or 1 of endSounds.
                    Singleton<SoundManager>.Instance.Play(endSounds[UnityEngine.Random.Range(0, 2)], SoundConfig.EAudioGroup.AmbientFX, JalbeVio.Pause.PauseManager.ELayer.GUI, priority: 64, loop: false, destroySourceOnStop: true);
                }
            }

            // SetAnimatorState runs on every frame CanTransit holds; the footstep is guarded by
            // m_StepSoundPlayed, so it plays once.
            if (m_Avatar.CanTransit())
            {
                if (!m_StepSoundPlayed)
                {
                    Singleton<SoundManager>.Instance.Play("Common_FootStep", SoundConfig.EAudioGroup.AmbientFX, JalbeVio.Pause.PauseManager.ELayer.GUI, priority: 64, loop: false, destroySourceOnStop: true);
                }
                m_StepSoundPlayed = true;
                m_Avatar.SetAnimatorState(Avatar.Avatar.EAnimatorState.IdleRight);
            }
        }

        public override void Exit()
        {
            base.Exit();
        }

        #endregion Methods
    }
}
