/*
 * Places an avatar at the midpoint between two AI avatars and holds it there. Once GoToPosition
 * has reported true for longer than the InterceptingDuration constant in total, Update returns it
 * to the default state; it does the same when its team gets the ball. Exit resets the Intercept
 * clock.
 */
using Metegol.Steering;

namespace Metegol.Ai.Avatar
{
    class Intercepting : TimedAvatarState
    {
        AiAvatar m_PlayerA;
        AiAvatar m_PlayerB;
        float m_Time;

        public Intercepting(AiAvatar playerA, AiAvatar playerB)
            : base()
        {
            m_PlayerA = playerA;
            m_PlayerB = playerB;
        }
        public override void Enter()
        {
            base.Enter();
            m_Time = 0;
        }

        public override void Update()
        {
            if (TeamHasBall())
                Brain.DefaultState();
            if (ReflexPass())
                return;

            base.Update();
            if (MakeAction())
                Brain.DefaultState();
        }

        public override void Exit()
        {
            base.Exit();
            Brain.ResetClock(AiAvatar.EClockName.Intercept);
        }

        // action done, return true
        bool MakeAction()
        {
            // Example: avatars at (0,0,0) and (4,0,2) give a target of (2,0,1); the midpoint is
            // recomputed each frame, so it follows both avatars.
            var targetPosition = (m_PlayerA.Position + m_PlayerB.Position) / 2;
            if (GoToPosition(targetPosition, 2.0f))
            {
                m_Time += UnityEngine.Time.deltaTime;
                if (m_Time > Brain.GetConstant("InterceptingDuration"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Retargets without resetting m_Time, so time already held counts toward the duration.
        /// </summary>
        public void SetPlayers(AiAvatar playerA, AiAvatar playerB)
        {
            m_PlayerA = playerA;
            m_PlayerB = playerB;
        }
    }
}
