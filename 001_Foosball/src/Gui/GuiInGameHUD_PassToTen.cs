/*
 * Runs the HUD for a pass-counting mode: time left as mm:ss, each team's best pass streak, the
 * live pass count, and a yellow bar with pulsing glow on the side holding the ball. InitGUI finds
 * the text meshes in the screen prefab and loads the event prefab. Each Update refreshes streaks
 * from TeamsScore while the round clock runs, re-checks possession for the bars, and then calls
 * UpdateInGameHUD to write the texts. Notifier delegates react to end of game, validated
 * out-of-field and kick-off. End of game leads to WaitBeforeEoR, which picks a winner, opens the
 * end-of-round screen, clears stats and resets the HUD while keeping round progress.
 */
using System.Collections;
using UnityEngine;
using JalbeVio;
using MelvoNia.Constants.Event;
using MelvoNia.Constants;
using PassToTen;
using PassToTen.Game;
using PassToTen.HumanPlayer;
using Sports.Game;
using PassToTen.Rules;

namespace Gui
{
    public class GuiInGameHUD_PassToTen : BaseGuiInGame
    {
        private const float c_PopTime = 1f;

        private const float c_StayDisplayedTime = 2f;

        // Data & Characters
        private DataTable m_DataTable;

        /// <summary>
        /// Pointer to the main screen PassText textMesh
        /// </summary>
        private tk2dTextMesh m_PassText;

        private tk2dTextMesh m_ElapsedTimeText;

        /// <summary>
        /// Per-side bar shown while that side of the field has the ball.
        /// </summary>
        private tk2dSprite[] m_YellowBar = new tk2dSprite[2];

        /// <summary>
        /// Glow over each bar whose alpha GlowOnYellowBar pulses.
        /// </summary>
        private tk2dSprite[] m_YellowGlow = new tk2dSprite[2];

        /// <summary>
        /// Last possession state written for each bar; it is also the loop condition that ends
        /// GlowOnYellowBar.
        /// </summary>
        private bool[] m_EnabledBars = new bool[2];

        /// <summary>
        /// Highest TeamsScore seen for each team during the round; ResetHUD sets both to zero.
        /// </summary>
        private int[] m_BestPassSerie = {0, 0};

        private tk2dTextMesh[] m_BestPassSerieText = new tk2dTextMesh[2];

        /// <summary>
        /// Initializes a new instance of the <see cref="GuiInGameHUD_PassToTen"/> class.
        /// </summary>
        public GuiInGameHUD_PassToTen(GameFSM gameFSM)
            : base("GuiInGameHUD_PassToTen", gameFSM)
        {
            m_DataTable = (DataTable)m_GameFSM.DataTable;
        }

        /// <summary>
        /// Init the BaseGui GameObject
        /// </summary>
        protected override void InitGUI()
        {
            // Runs the base setup first, then the component lookups and the event prefab load that
            // the rest of this HUD uses.
            base.InitGUI();
            InitializeGuiComponents();
            LoadEventPrefabAndVars();
        }

        private void InitializeGuiComponents()
        {
            GameObject hudRoot = null;
            GameObject workingObject = null;
            
            // Each lookup is checked with a descriptive label, so a missing node skips only its
            // own branch.
            if (UnityEngineExtensions.IsValid(m_ScreenPrefab, "screen prefab"))
            {
                hudRoot = Finder.FindGameObject(m_ScreenPrefab, "Score");
                if(UnityEngineExtensions.IsValid(hudRoot, "score root"))
                {
                    workingObject = Finder.FindGameObject(hudRoot, "Time");
                    if(UnityEngineExtensions.IsValid(workingObject, "Time workingObject"))
                    {
                        m_ElapsedTimeText = workingObject.GetComponent<tk2dTextMesh>();
                            
                        // Whole seconds left, clamped at zero. Example: RoundTime 90.7,
                        // ElapsedTime 30.2 gives 90−30 = 60, shown as "01:00". TimeSpan.Minutes
                        // drops whole hours.
                        int remainingSeconds = (int)m_DataTable.RoundTime - (int)m_DataTable.ElapsedTime;
                        remainingSeconds = Mathf.Max(remainingSeconds, 0);
                        System.TimeSpan fromSeconds = System.TimeSpan.FromSeconds(remainingSeconds);
                        string formatTime = string.Format("{0:00}:{1:00}", fromSeconds.Minutes, fromSeconds.Seconds);
                        SetText(m_ElapsedTimeText, formatTime);
                    }
                }

                for (int i = 0; i < 2; i++)
                {
                    // Team roots are named Team1 and Team2, so index i maps to i+1.
                    hudRoot = Finder.FindGameObject(m_ScreenPrefab, "Team" + (i+1));
                    if(UnityEngineExtensions.IsValid(hudRoot, "Team" + (i + 1) + " root"))
                    {
                        workingObject = Finder.FindGameObject(hudRoot, "Score");
                        if( UnityEngineExtensions.IsValid(workingObject, "Score workingObject") )
                        {
                            m_BestPassSerieText[i] = workingObject.GetComponent<tk2dTextMesh>();
                            if( UnityEngineExtensions.IsValid(m_BestPassSerieText[i], "BestPassSerieText[" + i + "]") )
                            {
                                SetText(m_BestPassSerieText[i], m_BestPassSerie[i].ToString());
                            }
                        }
                    }
                }
            }
        }
        

        #region Notifier Methods

        protected override void InitializeEvents()
        {
            base.InitializeEvents();

            if (m_NotifierManager != null)
            {
                // These three delegates are removed again in UnregisterEvents with the same event
                // keys.
                m_NotifierManager.RegisterDelegate(EndRound, EEvent.EndGame);
                m_NotifierManager.RegisterDelegate(Outfield, EEvent.OutOfField_Validated);
                m_NotifierManager.RegisterDelegate(KickOff, EEvent.KickOff);
            }
        }

        protected override void InitializeTeamsName()
        {
            base.InitializeTeamsName();
            SetText(m_TeamNameTextMesh[0], m_DataTable.Teams[0].TeamName);
            SetText(m_TeamNameTextMesh[1], m_DataTable.Teams[1].TeamName);

            GameObject gameObject = Finder.FindGameObject(m_ScreenPrefab, "TeamHead1");
            if (gameObject != null)
            {
                tk2dSprite teamIcon = gameObject.GetComponent<tk2dSprite>();
                // The team head sprite is chosen by name as Circle_ plus the team's enum value.
                teamIcon.spriteId = teamIcon.GetSpriteIdByName("Circle_"+m_DataTable.Teams[0].TeamEnum);
            }

            gameObject = Finder.FindGameObject(m_ScreenPrefab, "TeamHead2");
            if (gameObject != null)
            {
                tk2dSprite teamIcon = gameObject.GetComponent<tk2dSprite>();
                teamIcon.spriteId = teamIcon.GetSpriteIdByName("Circle_" + m_DataTable.Teams[1].TeamEnum);
            }
        }

        protected override void InitializeScores()
        {
            base.InitializeScores();

            // Bars and glows are found by name from the prefab root: Left, Right, LeftGlow,
            // RightGlow.
            GameObject gameObject = Finder.FindGameObject(m_ScreenPrefab, "Left");
            if (gameObject != null)
            {
                m_YellowBar[(int)eTeam.Left] = gameObject.GetComponent<tk2dSprite>();
            }

            gameObject = Finder.FindGameObject(m_ScreenPrefab, "Right");
            if (gameObject != null)
            {
                m_YellowBar[(int)eTeam.Right] = gameObject.GetComponent<tk2dSprite>();
            }

            gameObject = Finder.FindGameObject(m_ScreenPrefab, "LeftGlow");
            if (gameObject != null)
            {
                m_YellowGlow[(int)eTeam.Left] = gameObject.GetComponent<tk2dSprite>();
            }

            gameObject = Finder.FindGameObject(m_ScreenPrefab, "RightGlow");
            if (gameObject != null)
            {
                m_YellowGlow[(int)eTeam.Right] = gameObject.GetComponent<tk2dSprite>();
            }

            //PassText
            gameObject = Finder.FindGameObject(m_ScreenPrefab, "PassText");
            if (gameObject != null)
            {
                m_PassText = gameObject.GetComponent<tk2dTextMesh>();
            }
        }

        protected override void UnregisterEvents()
        {
            base.UnregisterEvents();

            if (m_NotifierManager != null)
            {
                m_NotifierManager.UnregisterDelegate(EndRound, EEvent.EndGame);
                m_NotifierManager.UnregisterDelegate(Outfield, EEvent.OutOfField_Validated);
                m_NotifierManager.UnregisterDelegate(KickOff, EEvent.KickOff);
            }
        }

        protected override void InitializeRounds(int rounds)
        {
            base.InitializeRounds(rounds);
        }

        /// <summary>
        /// Casts the current state to InGame to start its EndAction coroutine, then shows the Touch
        /// event.
        /// </summary>
        protected void Outfield(object[] args)
        {
            m_CoroutineManager.StartCoroutine(((InGame)m_GameFSM.CurrentState).EndAction());
            AddHudEvent("Touch");
        }

        protected void KickOff(object[] args)
        {
            AddHudEvent("KickOff");
        }

        private void EndRound(object[] args)
        {
            // The winner is decided in WaitBeforeEoR after a short delay.
            Singleton<CoroutineManager>.Instance.StartCoroutine(WaitBeforeEoR());
        }

        #endregion Notifier Methods

        #region InGame

        protected override void UpdateInGameHUD()
        {
            // Same mm:ss countdown as InitializeGuiComponents.
            int remainingSeconds = (int)m_DataTable.RoundTime - (int)m_DataTable.ElapsedTime;
            remainingSeconds = Mathf.Max(remainingSeconds, 0);
            System.TimeSpan fromSeconds = System.TimeSpan.FromSeconds(remainingSeconds);
            string formatTime = string.Format("{0:00}:{1:00}", fromSeconds.Minutes, fromSeconds.Seconds);
            SetText(m_ElapsedTimeText, formatTime);

            for (int i = 0; i < (int)eTeam.Count; i++)
            {
                SetText(m_BestPassSerieText[i], m_BestPassSerie[i].ToString());
            }

            // The base refresh runs after this mode's texts are written.
            base.UpdateInGameHUD();
        }

        #endregion InGame

        #region Public Methods

        /// <summary>
        /// Zeroes streaks and the pass text, then re-finds components, which rewrites the time and
        /// streak texts. Round markers are rebuilt unless keepRound, in which case only the
        /// chevrons are refreshed.
        /// </summary>
        public override void ResetHUD(bool keepRound)
        {
            base.ResetHUD(keepRound);

            for (int i = 0; i < (int)eTeam.Count; i++)
            {
                m_BestPassSerie[i] = 0;
                SetText(m_BestPassSerieText[i], m_BestPassSerie[i].ToString());
            }
            SetText(m_PassText, "0");
            
            InitializeGuiComponents();
            
            if (!keepRound)
            {
                InitializeRounds(m_DataTable.RoundCount);
            }
            else
            {
                UpdateRounds((int)eTeam.Left);
                UpdateRounds((int)eTeam.Right);
            }
        }

        private void UpdateRounds(int teamId)
        {
            // Chevrons are lit for indices below AchievedRounds. Example: RoundCount 3 and 1
            // achieved gives On, Off, Off. Single-round games show no chevrons.
            int roundsactive = m_DataTable.Teams[teamId].AchievedRounds;

            //Round Points
            if (m_DataTable.RoundCount > 1)
            {

                for (int i = 0; i < m_DataTable.RoundCount; i++)
                {
                    string spriteName = (i < roundsactive) ? "Chevron_On" : "Chevron_Off";

                    m_RoundsSprite[teamId][i].spriteId = m_RoundsSprite[teamId][i].GetSpriteIdByName(spriteName); 
                }
            }
        }
        #endregion Public Methods

        #region MonoBehaviour

        public override void Enter()
        {
            base.Enter();
            InitGUI();
            
            
            // Multiplies the prefab's current scale by m_ScaleModifier.
            if (m_ScreenPrefab != null) m_ScreenPrefab.gameObject.transform.localScale *= m_ScaleModifier;
        }

        public override void Exit()
        {
            base.Exit();

            // Removes the event prefab loaded by InitGUI.
            UnityEngine.Object.DestroyObject(m_EventPrefab);
        }

        public override void OnDelete()
        {
            base.OnDelete();
        }

        public override void Update()
        {
            base.Update();

            // Enters only when a side that is not flagged now has the ball. Both bars and flags
            // are then rewritten from current possession, and a cleared flag ends that side's glow
            // loop. The glow starts for the side holding the ball, left checked first.
            if ((!m_EnabledBars[(int)eTeam.Right] && RightTeamHasBall()) ||
                (!m_EnabledBars[(int)eTeam.Left] && LeftTeamHasBall()))
            {
                m_YellowBar[(int)eTeam.Left].renderer.enabled = LeftTeamHasBall();
                m_EnabledBars[(int)eTeam.Left] = LeftTeamHasBall();
                m_YellowBar[(int)eTeam.Right].renderer.enabled = RightTeamHasBall();
                m_EnabledBars[(int)eTeam.Right] = RightTeamHasBall();

                if (m_YellowBar[(int)eTeam.Left].renderer.enabled)
                {
                    m_CoroutineManager.StartCoroutine(GlowOnYellowBar((int)eTeam.Left));
                }
                else if (m_YellowBar[(int)eTeam.Right].renderer.enabled)
                {
                    m_CoroutineManager.StartCoroutine(GlowOnYellowBar((int)eTeam.Right));
                }
            }

            // Streaks update only while the clock is strictly between 0 and RoundTime, and only
            // ever rise.
            if (m_DataTable.ElapsedTime > 0f && m_DataTable.ElapsedTime < m_DataTable.RoundTime)
            {
                if (m_BestPassSerie[(int)eTeam.Left] < m_DataTable.TeamsScore[(int)eTeam.Left])
                {
                    m_BestPassSerie[(int)eTeam.Left] = m_DataTable.TeamsScore[(int)eTeam.Left];
                }
                if (m_BestPassSerie[(int)eTeam.Right] < m_DataTable.TeamsScore[(int)eTeam.Right])
                {
                    m_BestPassSerie[(int)eTeam.Right] = m_DataTable.TeamsScore[(int)eTeam.Right];
                }
            }

            SetText(m_PassText, m_DataTable.PassCount.ToString());

            UpdateInGameHUD();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
        }

        public override void LateUpdate()
        {
            base.LateUpdate();
        }

        protected override void LoadPrefab()
        {
            base.LoadPrefab();
            if (m_ScreenPrefab != null) m_ScreenPrefab.transform.position += new Vector3(0f, -1.5f, 0f);
        }
        #endregion MonoBehaviour

        #region Getters & Setters
        /// <summary>
        /// Returns the data table's own array, not a copy.
        /// </summary>
        public override int[] GetScores()
        {
            return m_DataTable.TeamsScore;
        }

        /// <summary>
        /// Checks which team plays on the left of the field, team 0 first, and reports that team's
        /// possession; false if neither is marked left.
        /// </summary>
        public bool LeftTeamHasBall()
        {
            if (m_DataTable.Teams[(int)eTeam.Left].IsLeftSide) //left team is left side
            {
                return m_DataTable.Teams[(int)eTeam.Left].HasTheBall();
            }
            else if (m_DataTable.Teams[(int)eTeam.Right].IsLeftSide) //right team is left side
            {
                return m_DataTable.Teams[(int)eTeam.Right].HasTheBall();
            }
            return false;
        }

        public bool RightTeamHasBall()
        {
            // Mirror of LeftTeamHasBall for the right side of the field.
            if (!m_DataTable.Teams[(int)eTeam.Left].IsLeftSide) //left team is right side
            {
                return m_DataTable.Teams[(int)eTeam.Left].HasTheBall();
            }
            else if (!m_DataTable.Teams[(int)eTeam.Right].IsLeftSide) //right team is right side
            {
                return m_DataTable.Teams[(int)eTeam.Right].HasTheBall();
            }
            return false;
        }

        #endregion Getters & Setters

        #region Coroutines

        private IEnumerator WaitBeforeEoR()
        {
            // Waits 0.5 s before judging the round.
            yield return new WaitForSeconds(0.5f);

            NotifierManager.Instance.ClearAuthorizedList();
            
            //decide the winner
            int winningTeam = -1;
            
            // Ties are broken in order: score, then TeamsPassCounts, then the current ball
            // holder's team, then the latest holder's team. Example: 3–3 with passes 12–10 gives
            // Left.
            if (m_DataTable.TeamsScore[(int)eTeam.Left] > m_DataTable.TeamsScore[(int)eTeam.Right])
            {
                winningTeam = (int)eTeam.Left;
            }
            else if (m_DataTable.TeamsScore[(int)eTeam.Right] > m_DataTable.TeamsScore[(int)eTeam.Left])
            {
                winningTeam = (int)eTeam.Right;
            }
            else if (m_DataTable.TeamsPassCounts[(int)eTeam.Left] > m_DataTable.TeamsPassCounts[(int)eTeam.Right])
            {
                winningTeam = (int)eTeam.Left;
            }
            else if (m_DataTable.TeamsPassCounts[(int)eTeam.Right] > m_DataTable.TeamsPassCounts[(int)eTeam.Left])
            {
                winningTeam = (int)eTeam.Right;
            }
            else if (m_DataTable.BallHolder != null)
            {
                // Any identifier other than Left counts as Right.
                if( m_DataTable.BallHolder.Team.TeamIdentifier == (int)eTeam.Left)
                {
                    winningTeam = (int)eTeam.Left;
                }
                else
                {
                    winningTeam = (int)eTeam.Right;
                }
            }
            else if (m_DataTable.LatestBallHolder != null)
            {
                if( m_DataTable.LatestBallHolder.Team.TeamIdentifier == (int)eTeam.Left)
                {
                    winningTeam = (int)eTeam.Left;
                }
                else
                {
                    winningTeam = (int)eTeam.Right;
                }
            }
            else
            {
                Logger.Log("Error", "No win condition founded!");
                // Falls back to Left so the round can still close.
                winningTeam = (int)eTeam.Left;
            }

            //Add round and score to the winner teams
            m_DataTable.Teams[winningTeam].AchievedRounds++;
            
            m_GuiFSM.ActivateState(new GuiEndOfRound(m_GameFSM, m_DataTable.TeamsScore, m_DataTable.Teams, winningTeam));

            //borramos las stats cuando se acaba el round para no compartir variables.
            PassToTen.StatsTable statTable = Singleton<GameFactory>.Instance.DataTable.StatsTable;
            statTable.ResetStats();

            // Set so the end-of-round state can return to this HUD.
            m_GuiFSM.GetState("GuiEndOfRound").PreviousState = this;

            // keepRound true keeps achieved rounds and refreshes the chevrons.
            ResetHUD(true);

            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Pulses the glow at 200°/s with angle wrapped at 360. Alpha is |sin| with a period of
        /// 180°, about 0.9 s, on a white tint. Stops and hides the glow once m_EnabledBars for that
        /// team turns false.
        /// </summary>
        private IEnumerator GlowOnYellowBar(int teamId)
        {
            float angle = 0;
            m_YellowGlow[teamId].renderer.enabled = true;

            while (m_EnabledBars[teamId])
            {
                angle = angle + Time.deltaTime * 200f;

                if (angle >= 360)
                {
                    angle = 0f;
                }

                float alpha = Mathf.Abs(Mathf.Sin(Mathf.Deg2Rad * angle));

                m_YellowGlow[teamId].color = new Color(1, 1, 1, alpha);

                yield return new WaitForEndOfFrame();
            }
            m_YellowGlow[teamId].renderer.enabled = false;
        }

        #endregion Coroutines
    }
}
