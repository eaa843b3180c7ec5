#region Using Directives

using UnityEngine;
using MelvoNia;
using MelvoNia.Constants;
using JalbeVio;
using Sports;
using Sports.Actor;
using Futvolley.Game;
using Futvolley.Avatar;
using Futvolley.Team;
using Futvolley.Field;
using Event = MelvoNia.Constants.Event;

#endregion // Using Directives

namespace Futvolley.Rules
{
    /// <summary>
    /// Scores rallies from Goal and OutOfField events and wins sets. After each point that does not
    /// end a set, it waits and then serves again for the team that scored.
    /// </summary>
    public class GameRule : ARuler
    {
        #region Private Constants
        /// <summary>
        /// A set needs at least 5 points and a 2-point lead: 5-3 wins, 5-4 goes on, 6-4 wins.
        /// </summary>
        private const int c_SetScore = 5;
        private const int c_SetMaxCount = 3;
        /// <summary>
        /// Seconds between a point and the next serve.
        /// </summary>
        private const float c_WaitTimeBeforeReEngage = 2f;
        #endregion // Private Constants

        #region Protected Attributes
        private DataTable m_DataTable;
        private float m_ElapsedTime;
        private InGame m_InGameState;

        /// <summary>
        /// Time.time of the last point, or 0 when no serve is pending.
        /// </summary>
        private float m_GoalTime;
        /// <summary>
        /// Team that won the last point; it also serves next.
        /// </summary>
        private int m_TeamId;

        /// <summary>
        /// Team scores.
        /// </summary>
        private int[] m_TeamScore;

        /// <summary>
        /// Team sets.
        /// </summary>
        private int[] m_TeamSet;

        private NotifierManager m_NotifierManager = null;
        #endregion // Protected Attributes
        #region Constructors and Destructors
        /// <summary>
        /// The constructor setup the rules reference.
        /// </summary>
        public GameRule(DataTable dataTable, InGame inGameState)
        {
            m_TeamScore = new int[2];
            m_TeamSet = new int[2];

            JalbeVio.Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);

            // Callback register
            m_NotifierManager.RegisterDelegate(this.Goal, Event.EEvent.Goal);
            m_NotifierManager.RegisterDelegate(this.OutOfField, Event.EEvent.OutOfField);

            m_DataTable = dataTable;
            m_InGameState = inGameState;
            Initialize();
        }

        #endregion // Constructors and Destructors
        #region Properties

        /// <summary>
        /// Team sets getter.
        /// </summary>
        public int[] Sets
        {
            get
            {
                return m_TeamSet;
            }
        }

        /// <summary>
        /// Scores getter.
        /// </summary>
        public int[] Score
        {
            get
            {
                return m_TeamScore;
            }
        }

        /// <summary>
        /// Team1 score getter.
        /// </summary>
        public int Team1Score
        {
            get
            {
                return m_TeamScore[0];
            }
        }

        /// <summary>
        /// Team2 score getter.
        /// </summary>
        public int Team2Score
        {
            get
            {
                return m_TeamScore[1];
            }
        }
        #endregion // Properties

        #region Public Methods

        public override void Shutdown()
        {
            // Remove the callbacks
            m_NotifierManager.UnregisterDelegate(this.Goal, Event.EEvent.Goal);
            m_NotifierManager.UnregisterDelegate(this.OutOfField, Event.EEvent.OutOfField);

            base.Shutdown();
        }

        /// <summary>
        /// Periodic update.
        /// </summary>
        public override void UpdateRule()
        {
            m_ElapsedTime += Time.deltaTime;

            // Once 2 s have passed since the point, the ball and teams are reset and the scorer
            // serves; clearing the time makes this run once per point.
            if (m_GoalTime != 0 && Time.time - m_GoalTime > c_WaitTimeBeforeReEngage)
            {
                // reset gameplay
                m_InGameState.ResetBallAndTeams(m_TeamId);
                m_GoalTime = 0;
            }
        }

        /// <summary>
        /// endless rule.
        /// </summary>
        public override void ApplyRule()
        {
        }

        /// <summary>
        /// force the end the actual set.
        /// </summary>
        public void ForceEndRound()
        {
            // The leader is taken as the winner, and a tie goes to team 0. The set still ends only
            // if that team has 5 points and a 2-point lead.
            m_TeamId = m_TeamScore[0] >= m_TeamScore[1] ? 0 : 1; // Use the last status

            CheckWinner();

            // Show the cursor
            Main.ShowCursor(true);
        }

        /// <summary>
        /// Reset the scores to zero, from the set screen.
        /// </summary>
        public void ResetScore()
        {
            // Only points are cleared; set counts carry over.
            m_TeamScore[0] = m_TeamScore[1] = 0;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// callback when there is a good around an avatar.
        /// </summary>
        /// <param name="args">
        /// The side of the team who touched the ground.
        /// </param>
        private void Goal(object[] args)
        {
            // Only a single bool argument is handled; anything else is ignored.
            if (args.Length == 1 && args[0].GetType() == typeof(bool))
            {
                Goal((bool)args[0]);
            }
        }

        /// <summary>
        /// callback when there is a good.
        /// </summary>
        /// <param name="isLeftSide">
        /// The swide of the team who touched the ground.
        /// </param>

        private void Goal(bool isLeftSide)
        {
            // isLeftSide is the side where the ball landed. The team on that side concedes.
            // Example: Teams[1] on the left and the ball lands left, so team 0 scores.
            int firstIdTeam = 0;

            // retrieve the team id
            if (m_DataTable.Teams[1].IsLeftSide == isLeftSide) firstIdTeam = 1;


            // the one who scored
            m_TeamId = 1 - firstIdTeam;

            // scoring
            m_TeamScore[m_TeamId]++;

            // Unity google stat
            if (m_DataTable.Teams[m_DataTable.Ball.LastTouchingTeam].IsLeftSide == isLeftSide)
            {
                // A last touch from the side where the ball landed counts as that team's foul.
                // Otherwise it counts as a scored point, and also as an ace if the serve was the
                // last action.
                m_NotifierManager.SendEvent(Event.EEvent.Stats_FoulJGFV, firstIdTeam);
            }
            else
            {
                m_NotifierManager.SendEvent(Event.EEvent.Stats_ScoredPointJGFV, m_TeamId);
                if (m_DataTable.Ball.ServiceAsLastAction)
                    m_NotifierManager.SendEvent(Event.EEvent.Stats_AceJGFV, m_TeamId);
            }

            m_NotifierManager.SendEvent(Event.EEvent.Stats_PointJGFV, m_TeamId);

            // Give feedback when a point have happen
            AvatarController avatarFaul = m_DataTable.Teams[firstIdTeam].Avatars[0];
            // The sound plays at the conceding team's first avatar.
            avatarFaul.PlaySound("GiveBall", true, 1f, avatarFaul.Transform);

            // Check if someone win the set
            if (CheckWinner() == false)
            {
                // Else we active the wait time
                m_GoalTime = Time.time;
            }
        }

        /// <summary>
        /// callback when there is a out of field.
        /// </summary>
        private void OutOfField(object[] args)
        {
            // compute teamId
            m_TeamId = 1 - m_DataTable.Ball.LastTouchingTeam;
            
            // scoring
            m_TeamScore[m_TeamId]++;

            // The team that touched the ball last concedes: with LastTouchingTeam 0, team 1
            // scores.
            m_NotifierManager.SendEvent(Event.EEvent.Stats_FoulJGFV, m_DataTable.Ball.LastTouchingTeam);
            m_NotifierManager.SendEvent(Event.EEvent.Stats_PointJGFV, m_TeamId);

            // Play fault sound
            AvatarController avatarFaul = m_DataTable.Teams[m_DataTable.Ball.LastTouchingTeam].Avatars[0];
            avatarFaul.PlaySound("GiveBall", true, 1f, avatarFaul.Transform);

            // Check if someone have win the set
            if (CheckWinner() == false)
            {
                // Else we active the wait time
                m_GoalTime = Time.time;
            }
        }
        
        /// <summary>
        /// Check if someone has won the round.
        /// </summary>
        /// <returns></returns>
        private bool CheckWinner()
        {
            // check if someone win the round
            if (m_TeamScore[m_TeamId] >= c_SetScore)
            {
                // (m_TeamId + 1) % 2 is the other team.
                int diff = m_TeamScore[m_TeamId] - m_TeamScore[(m_TeamId + 1) % 2];

                if (diff >= 2)
                {
                    WinTheSet();
                    // No serve is scheduled after a won set, because m_GoalTime is left unset.
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// call when a team win a set.
        /// </summary>
        private void WinTheSet()
        {
            // Points are not cleared here; ResetScore does that.
            m_TeamSet[m_TeamId]++;

            // check if someone win the game
            if (m_TeamSet[m_TeamId] == m_DataTable.RoundCount)
            {
                // The match ends when the set count equals RoundCount; EndGame carries both the
                // points and the set arrays.
                m_NotifierManager.SendEvent(Event.EEvent.EndGame, m_TeamScore, m_TeamSet);
            }
            // continue playing
            else
            {
                m_NotifierManager.SendEvent(Event.EEvent.EndGame, m_TeamScore, m_TeamSet);
            }

            // Show the cursor
            Main.ShowCursor(true);
        }
        #endregion // Private Methods
    }
}
