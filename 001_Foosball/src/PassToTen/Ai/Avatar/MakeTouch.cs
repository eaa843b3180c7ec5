/*
 * AI state for the avatar taking a touch: it stays in place while turning, picks a receiver and
 * passes after a wait. Each frame until a pass is made, Update takes one of three branches. It
 * counts down the wait once a target exists. It passes once the wait is over, CanPassTo holds and
 * the 0.5-second minimum has elapsed. Otherwise it searches with FindTarget and announces the
 * result through TouchPhase.SetReciever. OnActionFinished returns to the default state after a
 * pass or ball drop, and FallBack forces a pass.
 */
using JalbeVio;
using UnityEngine;


namespace PassToTen.Ai.Avatar
{
    class MakeTouch : TimedAvatarState
    {
        /// <summary>
        /// Minimum time in the state before a pass; Enter sets it to 0.5 seconds.
        /// </summary>
        private float m_MinTimer = 3.0f;
        private bool m_Passed = false;
        private AiAvatar m_Target = null;
        private bool m_IsCenter = false;
        private float m_WaitTimer = 0.0f;
        private float m_WaitDuration = 1.5f;

        public MakeTouch() : base()
        {
         
        }

        public override void Enter()
        {
            base.Enter();
            Brain.JustTurnYourself();


            m_WaitDuration = Brain.GetConstant("MakeTouchWaitDuration");
            m_WaitTimer = m_WaitDuration;


            m_MinTimer = 0.5f;
            // The avatar cannot move during the touch; Exit restores movement and releases look
            // control.
            AvatarVehicle.CanMove = false;
            AvatarVehicle.LookEnabled = true;
        }

        public override void Exit()
        {
            base.Exit();

            AvatarVehicle.CanMove = true;
            AvatarVehicle.LookEnabled = false;
        }

        public override void Update()
        {
            base.Update();

            m_MinTimer -= UnityEngine.Time.deltaTime;


            if (!m_Passed)
            {
                // Example with a 1.5-second wait: the timer counts down for 1.5 seconds, then a
                // pass needs CanPassTo. If that fails, the last branch searches again and restarts
                // the wait.
                if (m_Target != null && m_WaitTimer > 0.0f)
                {
                    m_WaitTimer -= UnityEngine.Time.deltaTime;
                }
                else if (m_Target != null && Brain.CanPassTo(m_Target) && m_MinTimer < 0.0f)
                {
                    // BallInPlay is forced before the pass is issued.
                    JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance.ForceSendEvent(
                        MelvoNia.Constants.Event.EEvent.BallInPlay);

                    Brain.Passing(m_Target, m_IsCenter);
                    m_Passed = true;
                }
                else if (FindTarget(Brain, out m_Target, out m_IsCenter))
                {
                    PassToTen.Ai.Team.TouchPhase.SetReciever(m_Target);
                    m_WaitTimer = m_WaitDuration;
                }

                if (m_Target != null)
                {
                    AvatarVehicle.LookDir = (m_Target.Position - Position).NormalizedSafe();
                }

            }
        }

        public override Color GetStateColor()
        {
            if (m_Target == null)
                return base.GetStateColor();

            // Goes from red at the start of the wait to blue when it ends; half the wait left
            // gives the midpoint colour.
            return Color.Lerp(Color.blue, Color.red, m_WaitTimer / m_WaitDuration);
        }

        public override void FallBack()
        {
            // Passes without waiting, taking the closest friend with a non-center pass when
            // FindTarget finds nobody.
            if (!FindTarget(Brain, out m_Target, out m_IsCenter))
            {
                m_IsCenter = false;
                FindBackupTarget(Brain, out m_Target);
            }

            if (m_Target != null)
            {
                Brain.Passing(m_Target, m_IsCenter);
                m_Passed = true;
            }
        }


        public void OnActionFinished(
            Sports.Observation.AObservableObject<PassToTen.Observation.AvatarActionEvent> owner,
            PassToTen.Observation.AvatarActionEvent evt)
        {
            // Only pass and drop-ball actions end the state.
            if(evt.m_Action == PassToTen.Observation.AvatarActionEvent.EValue.Pass ||
                evt.m_Action == PassToTen.Observation.AvatarActionEvent.EValue.DropBall)
            {
                Brain.DefaultState();
            }

        }




        /// <summary>
        /// Tries the pass types in the order Tactical, Retreat, Pressing, ByDefault and keeps the
        /// first non-null target with its isCenter flag. A null holder yields false with null and
        /// false outputs.
        /// </summary>
        public static bool FindTarget(AiAvatar ballHolder, out AiAvatar target, out bool isCenter)
        {
            if (ballHolder == null)
            {
                target = null;
                isCenter = false;
                return false;
            }


            target = ballHolder.WhoToGiveTheBall(AiAvatar.EPassType.Tactical, out isCenter);

            if (target == null)
            {
                target = ballHolder.WhoToGiveTheBall(AiAvatar.EPassType.Retreat, out isCenter);
            }
            if (target == null)
            {
                target = ballHolder.WhoToGiveTheBall(AiAvatar.EPassType.Pressing, out isCenter);
            }
            if (target == null)
            {
                target = ballHolder.WhoToGiveTheBall(AiAvatar.EPassType.ByDefault, out isCenter);
            }

            if (target!=null)
            {
                return true;
            }


            return false;
        }


        public static void FindBackupTarget(AiAvatar ballHolder, out AiAvatar target)
        {
            if (ballHolder == null)
            {
                target = null;
                return;
            }

            target = ballHolder.ClosestFriend;
        }


    }
}
