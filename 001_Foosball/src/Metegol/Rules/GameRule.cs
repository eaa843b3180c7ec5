/*
 * Keeps the match score and decides when the match ends. The constructor writes round time, round
 * count and starting scores, taken from the handicap, into the DataTable. Each validated goal
 * increments a team score, plays a random start whistle and re-checks the end conditions, which
 * UpdateRule also checks every frame. The match ends when a team reaches the round count or when
 * elapsed time reaches the round time. At that point a decided score starts the end-game sequence,
 * while a tie switches to golden goal.
 */
using Metegol.Team;
using JalbeVio;
using UnityEngine;
using Constants = MelvoNia.Constants;

namespace Metegol.Rules
{
    public class GameRule : Ruler
    {
        public GameRule(DataTable dataTable) : base(dataTable)
        {
            // Get Managers
            Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);

            // Register Events
            m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(this.Goal), Constants.Event.EEvent.Goal_Validated);

            // Init Datatable
            this.m_DataTable.RoundTime = m_RoundTime;
            // Field initializers run before this body, so the table receives 90 s and 1 round.
            this.m_DataTable.RoundCount = m_RoundCount;

            m_DataTable.TeamsScore[(int)Constants.Team.ETeam.Team1] = 0;

            m_DataTable.TeamsScore[(int)Constants.Team.ETeam.Team2] = 0;

            // A positive handicap gives the second team a head start. Zero or negative gives
            // the first team -Handicap, for example -2 gives them 2 goals, and 0 leaves both
            // teams at 0.
            if (m_DataTable.Handicap > 0)
            {
                m_DataTable.TeamsScore[(int)Constants.Team.ETeam.Team2] = m_DataTable.Handicap;
            }
            else
            {
                m_DataTable.TeamsScore[(int)Constants.Team.ETeam.Team1] = -m_DataTable.Handicap;
            }
        }

        /// <summary>
        /// Team index of the last validated goal, used to index TeamsScore.
        /// </summary>
        private int m_TeamId = -1;
        /// <summary>
        /// Set once the time-based intensify in EndGame has fired; all three intensify sends check
        /// it first.
        /// </summary>
        private bool m_IntensifiedMusic;
        private float m_RoundTime = 90f;
        private int m_RoundCount = 1;

        private NotifierManager m_NotifierManager;

        #region Public methods

        public override void Shutdown()
        {
            base.Shutdown();

            // Unregister Events
            m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(this.Goal), Constants.Event.EEvent.Goal_Validated);
        }

        public override void UpdateRule()
        {
            EndGame();
        }

        public override void ApplyRule()
        {
        }

        public void ForceEndRound()
        {
            // Pushes elapsed time forward by a whole round, so the next EndGame sees elapsedTime
            // >= m_RoundTime; with the 90 s default, 30 s elapsed becomes 120 s.
            m_DataTable.ElapsedTime += m_RoundTime;
        }

        #endregion

        #region Events Handlers

        private void Goal(object[] args)
        {
            // Only non-null args are handled, and args[0] must be the scoring team index.
            if (args != null)
            {
                m_TeamId = (int)args[0];
                Goal();
            }
        }

        private void Goal()
        {
            JalbeVio.Logger.Log("Ruler", "GameRule.Goal - teamId: " + m_TeamId);

            // Add score
            m_DataTable.TeamsScore[m_TeamId]++;

            // Play whistle
            int soundCount = SoundConfig.GetMatchSoundCount(SoundConfig.EMatchSound.StartWhistle);
            // Integer Random.Range excludes its upper bound, so i runs from 1 to soundCount and
            // picks one numbered whistle variant.
            int i = Random.Range(0, soundCount) + 1;
            m_SoundManager.Play(
                                SoundConfig.EMatchSound.StartWhistle + "_" + i,
                                SoundConfig.EAudioGroup.SFX,
                                JalbeVio.Pause.PauseManager.ELayer.GUI,
                                0f,
                                0f,
                                1f
            );

            // Intensify music
            if (!m_IntensifiedMusic && m_DataTable.TeamsScore[m_TeamId] > Mathf.FloorToInt(m_RoundCount * 0.7f))
            {
                if (!m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Music_Intensify, null))
                {
                    JalbeVio.Logger.Log("Error", "Unable to send event: " + MelvoNia.Constants.Event.EEvent.Music_Intensify);
                }
            }

            // A goal can end the match at once, without waiting for the next UpdateRule.
            EndGame();
        }

        #endregion

        #region Private methods

        private void EndGame()
        {
            float elapsedTime = m_DataTable.ElapsedTime;

            bool end = false;
            // A round count or round time of zero or less disables that end condition.
            if (m_RoundCount > 0)
            {
                end |= m_DataTable.Teams[(int)Constants.Team.ETeam.Team1].AchievedRounds == m_RoundCount || m_DataTable.Teams[(int)Constants.Team.ETeam.Team2].AchievedRounds == m_RoundCount;
            }

            if (m_RoundTime > 0)
            {
                end |= elapsedTime >= m_RoundTime;

                // With the 90 s default, this fires once elapsed time reaches 63 s.
                if (!m_IntensifiedMusic && elapsedTime >= m_RoundTime * 0.7f)
                {
                    if (!m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Music_Intensify, null))
                    {
                        JalbeVio.Logger.Log("Error", "Unable to send event: " + MelvoNia.Constants.Event.EEvent.Music_Intensify);
                    }

                    m_IntensifiedMusic = true;
                }
            }

            if (end)
            {
                // A decided score ends the match, and a tie falls through to golden goal.
                if (m_DataTable.TeamsScore[(int)Constants.Team.ETeam.Team1] != m_DataTable.TeamsScore[(int)Constants.Team.ETeam.Team2])
                {
                    // Launch EndGame sequence
                    object[] sendParams = new object[] { m_DataTable, m_DataTable.GoldGoal };

                    m_DataTable.GoldGoal = true;

                    // Clears the notifier's authorized list, adds only the two end-game events,
                    // then sends with ForceSendEvent.
                    m_NotifierManager.ClearAuthorizedList();
                    m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Event.EEvent.EndGame);
                    m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Event.EEvent.StartEndGame);

                    MelvoNia.Main.ShowCursor(true);

                    if (!m_NotifierManager.ForceSendEvent(MelvoNia.Constants.Event.EEvent.StartEndGame, sendParams))
                    {
                        JalbeVio.Logger.Log("Error", "Unable to send event: " + MelvoNia.Constants.Event.EEvent.StartEndGame);
                    }
                }
                else if (!m_DataTable.GoldGoal)
                {
                    // Runs once at a tied end; later checks skip it because GoldGoal stays true,
                    // so the tie is left for the next goal to break.
                    m_DataTable.GoldGoal = true;
                    if (!m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.GoldGoal, new object[0]))
                    {
                        JalbeVio.Logger.Log("Error", "Unable to send event: " + MelvoNia.Constants.Event.EEvent.GoldGoal);
                    }

                    if (!m_IntensifiedMusic)
                    {
                        if (!m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Music_Intensify, null))
                        {
                            JalbeVio.Logger.Log("Error", "Unable to send event: " + MelvoNia.Constants.Event.EEvent.Music_Intensify);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
