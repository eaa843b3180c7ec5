/*
 * Base for dead-ball phases, built for either the attacking or the defending side. Enter clears
 * every team role and the shared passer. The first update that finds a ball holder records it as
 * the passer and calls the side's enter hook, retrying on later updates while that hook returns
 * false. After that each update calls the side's update hook until the AI ball holder differs from
 * the recorded passer, then calls the side's exit hook, and the left team also sends
 * Action_Restarted.
 */
using Metegol.Avatar;
using MelvoNia.Constants.Event;
using static MelvoNia.Constants.Game;
using JalbeVio;
using UnityEngine;

namespace Metegol.Ai.Team
{
    class PhaseTeamState : TeamState
    {
        /// <summary>
        /// Static, so every instance, on either team, reads and overwrites the same passer.
        /// </summary>
        protected static AiAvatar s_Passer = null;

        private bool m_Offensive;
        private bool m_FirstUpdate = true;
        protected NotifierManager m_NotifierManager;

        public PhaseTeamState(bool offensive)
        {
            m_Offensive = offensive;
            m_NotifierManager = Singleton<NotifierManager>.Instance;
        }

        /// <summary>
        /// Does not call base.Enter, so no forced formation is applied on entry.
        /// </summary>
        public override void Enter()
        {
            SetCurrentBlocker(null);
            SetCurrentMarker(null, null);
            SetCurrentPresser(null);

            SetCurrentBallCatcher(null);
            SetCurrentCenterCaller(null);
            s_Passer = null;
        }

        /// <summary>
        /// Replaces base.Update, so the shared ball-catch and situation pass never runs during a
        /// phase.
        /// </summary>
        public override void Update()
        {
            if (m_FirstUpdate)
            {
                if (DataTable.BallHolder == null)
                {
                    // Nobody holds the ball yet, so the phase neither starts nor ends this frame.
                    return;
                }

                s_Passer = DataTable.AiBallHolder;

                if (m_Offensive)
                {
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
                }
                else
                {
                    ExitDefendPhase();
                }

                if (Team.TeamIdentifier == (int)EGoal.Left)
                {
                    ExitPhase();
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
        {
            
        }

        protected virtual void UpdateDefendPhase()
        {
            
        }

        protected virtual void ExitAttackPhase()
        {
            
        }

        protected virtual void ExitDefendPhase()
        {
            
        }

        protected virtual void ExitPhase()
        {
            m_NotifierManager.SendEvent(EEvent.Action_Restarted, new object[0]);
        }

        protected virtual bool DoesExitPhase()
        {
            return s_Passer != DataTable.AiBallHolder;
        }
    }
}
