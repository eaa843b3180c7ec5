/*
 * Tracks how many passes in a row one team makes and awards a goal once a team reaches ten.
 * ApplyRule watches the ball holder in the shared DataTable. When the ball moves to a new holder
 * on the same team, the run grows by one pass. When it moves to a holder on another team, the run
 * closes and restarts at zero. Each team's TeamsScore keeps its longest run so far.
 */
using UnityEngine;
using Sports;
using JalbeVio;
using Sports.Observation;
using MelvoNia.Constants;
using PassToTen.Avatar;
using PassToTen.Observation;

namespace PassToTen.Rules
{
    using Event = MelvoNia.Constants.Event;
    // Scripted rule that allow to get 10 points in a row
    public class PassToTenRule : Ruler
    {
        private IAvatar m_CurrentAvatar = null;

        private NotifierManager m_NotifierManager;

        public PassToTenRule(DataTable dataTable)
            : base(dataTable)
        {
            // -1 means no team owns the run yet, so the first holder always goes through the reset
            // branch and starts at zero passes.
            m_CurrentTeam = -1;

            Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);
        }


        int m_CurrentTeam;

        #region ARule Members
        public override void Shutdown()
        {
            base.Shutdown();
        }

        public override void UpdateRule()
        {
        }

        public override void ApplyRule()
        {

            // Only a change of holder counts. A free ball (null holder) or the same avatar getting
            // the ball back leaves the run as it is. Example: A0 catches (run 0), B0 catches (1),
            // A0 catches (2), then C1 catches: team 0 keeps 2 as its best and the count restarts
            // at 0.
            if (m_DataTable.BallHolder != null && m_CurrentAvatar != m_DataTable.BallHolder)
            {
                m_CurrentAvatar = m_DataTable.BallHolder;

                if (m_CurrentTeam == m_CurrentAvatar.Team.TeamIdentifier)
                {
                    m_DataTable.PassCount++;
                    m_DataTable.StatsTable.AddPass(m_CurrentTeam);
                    m_DataTable.TeamsPassCounts[m_CurrentTeam] += 1;
                    m_DataTable.TeamsScore[m_CurrentTeam] = Mathf.Max(m_DataTable.PassCount, m_DataTable.TeamsScore[m_CurrentTeam]);

                }
                else
                {
                    if (m_CurrentTeam > -1)
                    {
                        m_DataTable.TeamsScore[m_CurrentTeam] = Mathf.Max(m_DataTable.PassCount, m_DataTable.TeamsScore[m_CurrentTeam]);
                    }
                    m_DataTable.PassCount = 0;
                }

                m_CurrentTeam = m_CurrentAvatar.Team.TeamIdentifier;

            }

            // At ten, the score is set to 10 and every tracking field returns to its starting
            // value, so the next holder begins a new run.
            if (m_DataTable.PassCount >= 10)
            {
                m_DataTable.TeamsScore[m_CurrentTeam] = 10;
                m_NotifierManager.SendEvent(Event.EEvent.Goal_Validated, new object[] { m_CurrentTeam });
                m_DataTable.PassCount = 0;
                m_CurrentTeam = -1;
                m_CurrentAvatar = null;

            }
        }
        #endregion


    }
}
