/*
 * Base for phase states that run on one side. The first updates call the entry hook until it
 * reports success. Later updates run the side's update hook until DoesExitPhase holds, and then
 * the side's exit hook runs. Only the attacking side also sends Action_Restarted.
 */
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;
using JalbeVio;

namespace PassToTen.Ai.Team
{
    internal class PhaseTeamState : TeamState
    {
        private bool m_Offensive;
        protected NotifierManager m_NotifierManager;
        private bool m_FirstUpdate = true;

        private UnityEngine.Vector3 m_BallPosInit = UnityEngine.Vector3.zero;

        public PhaseTeamState(bool offensive)
        {
            m_Offensive = offensive;
            m_NotifierManager = Singleton<NotifierManager>.Instance;
        }

        /// <summary>
        /// Does not call TeamState.Enter, so no forced formation update happens. It records the
        /// ball's starting point for DoesExitPhase and clears the blocker, marker and catcher.
        /// </summary>
        public override void Enter()
        {
            m_BallPosInit = Ball.Position;

            SetCurrentBlocker(null);
            SetCurrentMarker(null, null);
            SetCurrentBallCatcher(null);
        }

        public override void Update()
        {
            if (m_FirstUpdate)
            {
                if (m_Offensive)
                {
                    // An entry hook that returns false is retried on the next update, and the
                    // update and exit checks still run in the meantime.
                    m_FirstUpdate = !EnterInAttackPhase();
                }
                else
                {
                    m_FirstUpdate = !EnterInDefendPhase();
                }
            }

            if (!DoesExitPhase())
            {
                if (m_Offensive)
                {
                    UpdateAttackPhase();
                }
                else
                {
                    UpdateDefendPhase();
                }
            }
            else
            {
                if (m_Offensive)
                {
                    ExitAttackPhase();
                    ExitPhase();
                }
                else
                {
                    ExitDefendPhase();
                }
            }
        }

        protected virtual bool EnterInAttackPhase()
        {
            return true;
        }

        protected virtual bool EnterInDefendPhase()
        {
            return true;
        }

        protected virtual void UpdateAttackPhase()
        { }

        protected virtual void UpdateDefendPhase()
        { }

        protected virtual void ExitAttackPhase()
        { }

        protected virtual void ExitDefendPhase()
        { }

        protected virtual void ExitPhase()
        {
            m_NotifierManager.SendEvent(EEvent.Action_Restarted);
        }

        protected virtual bool DoesExitPhase()
        {
            // The ball counts as played once it has moved more than about 1.41 units (squared
            // distance above 2) from where it was at Enter.
            return (m_BallPosInit - Ball.Position).sqrMagnitude > 2f;
        }
    }
}
