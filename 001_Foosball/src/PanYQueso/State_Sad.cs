/*
 * Avatar state that plays one of two sad animations after a random delay, then returns the avatar
 * to State_Idle once the avatar can transit. A coroutine on the shared CoroutineManager does the
 * delayed part and sets m_IsSad, which Update waits for.
 */
using PanYQueso.Avatar;
using System;
using System.Collections;
using UnityEngine;
using JalbeVio;
using JalbeVio.FSM;

namespace PanYQueso
{
    internal class State_Sad : FSMState
    {
        #region Members

        private Avatar.Avatar m_Avatar;
        /// <summary>
        /// Only the coroutine sets this; it stops Update from leaving during the delay, before any
        /// sad animation has been set.
        /// </summary>
        bool m_IsSad;
        private Game.InGame m_InGame;

        #endregion Members

        #region Constructor

        public State_Sad(Avatar.Avatar avatar, Game.InGame inGame)
        {
            m_Avatar = avatar;
            m_InGame = inGame;
        }

        #endregion Constructor

        #region Methods

        public override void Enter()
        {
            base.Enter();

            Singleton<CoroutineManager>.Instance.StartCoroutine(PlayAnimationAtRandomTime());
        }

        public override void Update()
        {
            base.Update();

            // Back to idle if sad animation is completed
            if (m_Avatar.CanTransit() && m_IsSad)
            {
                m_Avatar.SetState(new State_Idle(m_Avatar, m_InGame));
            }
        }

        public override void Exit()
        {
            base.Exit();
        }

        private IEnumerator PlayAnimationAtRandomTime()
        {
            // The delay is drawn per avatar, from 0 to 1.2 seconds.
            float randomTime = UnityEngine.Random.Range(0.0f, 1.2f);
            yield return new WaitForSeconds(randomTime);

            // Int Range(0, 3) yields 0, 1 or 2, and only 0 picks TiredSad, so it plays about one
            // time in three and Sad plays otherwise.
            int randAnim = UnityEngine.Random.Range(0, 3);
            Avatar.Avatar.EAnimatorState animToPlay = Avatar.Avatar.EAnimatorState.Sad;

            if (randAnim == 0)
            {
                animToPlay = Avatar.Avatar.EAnimatorState.TiredSad;
            }

            m_Avatar.SetAnimatorState(animToPlay);

            m_IsSad = true;

            yield return new WaitForEndOfFrame();
        }

        #endregion Methods
    }
}
