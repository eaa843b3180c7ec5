/*
 * Avatar state that plays the Happy animation after a random delay. Enter starts a coroutine on
 * the shared CoroutineManager, so the wait runs outside this state's Update and continues even if
 * the state is exited first.
 */
using PanYQueso.Avatar;
using System.Collections;
using UnityEngine;
using JalbeVio;
using JalbeVio.FSM;

namespace PanYQueso
{
    internal class State_Happy : FSMState
    {
        #region Members

        private Avatar.Avatar m_Avatar;

        #endregion Members

        #region Constructor

        public State_Happy(Avatar.Avatar avatar)
        {
            m_Avatar = avatar;
        }

        #endregion Constructor

        #region Methods

        public override void Enter()
        {
            base.Enter();

            Singleton<CoroutineManager>.Instance.StartCoroutine(WaitForHappy());
        }

        public override void Update()
        {
            base.Update();
        }

        public override void Exit()
        {
            base.Exit();
        }

        private IEnumerator WaitForHappy()
        {
            // Each avatar draws its own delay between 0.3 and 2 seconds, so avatars that enter
            // together start at different moments.
            float timeToWait = Random.Range(0.3f, 2.0f);
            yield return new WaitForSeconds(timeToWait);

            m_Avatar.SetAnimatorState(Avatar.Avatar.EAnimatorState.Happy);

            yield return new WaitForEndOfFrame();
        }

        #endregion Methods
    }
}
