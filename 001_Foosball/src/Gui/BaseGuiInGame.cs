/*
 * Provides the shared in-game HUD logic for the sport modes. The constructor reads the
 * rounds-to-win count from the game's data table. Once the screen prefab is loaded, InitGUI finds
 * each team's name, score and round-marker objects and hides unused markers. AddHudEvent queues
 * event messages into two parallel lists, names and animation states. UpdateInGameHUD, driven by
 * Time.deltaTime, takes only the head entry through slide-in, a two-second hold and slide-out
 * before removing it, and it moves the event panel on every call, so LoadEventPrefabAndVars must
 * run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sports;
using Sports.Game;
using Sports.View;
using JalbeVio;

namespace Gui
{
    /**
     * Base class for IG GUI. In charge of all base logic
     */
    public class BaseGuiInGame : GuiState
    {
        protected NotifierManager m_NotifierManager;
        protected GameFSM m_GameFSM; //!< Game FSM.
        protected CoroutineManager m_CoroutineManager;
        /// <summary>
        /// Set by InitGUI after the first initialization so later calls do not search and hide
        /// prefab objects again; it is never cleared in this class.
        /// </summary>
        protected bool m_DontLoadAgain; //!< Flag to not load twice.

        /// <summary>
        /// Per-team score indexed by eTeam (0 left, 1 right); ResetHUD zeroes it and writes it to
        /// m_ScoreTextMesh.
        /// </summary>
        protected int[]            m_Score = new int[2];

        /// <summary>
        /// Per-team rounds won; ResetHUD clears it only when keepRound is false.
        /// </summary>
        protected int[]            m_Rounds = new int[2];

        protected tk2dTextMesh[] m_ScoreTextMesh = new tk2dTextMesh[2];
        protected tk2dTextMesh[] m_TeamNameTextMesh = new tk2dTextMesh[2];
        protected tk2dSprite[] m_TeamIconSprite = new tk2dSprite[2];
        /// <summary>
        /// Rows are allocated in InitializeRounds with three slots per team; slots for hidden round
        /// markers stay null.
        /// </summary>
        protected tk2dSprite[][] m_RoundsSprite = new tk2dSprite[2][];

        /// <summary>
        /// Rounds needed to win, read from the data table in the constructor; stays 1 when the
        /// table matches none of the listed types, and a value of 1 hides every round marker.
        /// </summary>
        protected int m_RoundCount = 1;

        protected tk2dTextMesh m_EventText;
        protected Transform m_EventRoot;
        protected GameObject m_EventPrefab;
        /// <summary>
        /// Seconds spent in the current slide or hold phase of the head event; reset at each phase
        /// change.
        /// </summary>
        protected float m_EventHUDTime;
        /// <summary>
        /// Duration in seconds of each slide in or out.
        /// </summary>
        protected float m_EventScrollTime = 0.5f;
        /// <summary>
        /// Seconds accumulated while the event queue is non-empty; the NewEvent phase uses it to
        /// speed up an AchievementDone message once it passes one second.
        /// </summary>
        protected float m_TimerEvent;

        /// <summary>
        /// Rest position of the event panel after its leftward shift, captured in
        /// LoadEventPrefabAndVars; every message slides out from here and back.
        /// </summary>
        protected Vector3 m_OriginalPos = Vector3.zero;
        /// <summary>
        /// Horizontal distance the panel slides right to show a message.
        /// </summary>
        protected float m_EventOffset = 25.0f;

        /// <summary>
        /// Parallel to m_EventHUDName: entry i is the animation state of event i, and only entry 0
        /// is animated.
        /// </summary>
        protected List<EInGameHUDState> m_EventHUDCurrentState = new List<EInGameHUDState>();
        protected List<string> m_EventHUDName = new List<string>();
        /// <summary>
        /// Visible position of the panel, m_OriginalPos moved right by m_EventOffset; computed in
        /// the Initialize phase.
        /// </summary>
        protected Vector3 m_EventHUDEndPos = Vector3.zero;

        /**
         * Gui in game constructor. Set state name
         * 
         * @param className Class name.
         * @param gameFSM Reference to Game fsm.
         */
        public BaseGuiInGame(string className, GameFSM gameFSM)
            : base(className)
        {
            m_GameFSM = gameFSM;
            m_NotifierManager = Singleton<NotifierManager>.Instance;
            m_IsForeGround = true;
            m_CoroutineManager = Singleton<CoroutineManager>.Instance;

            // Each game has its own DataTable type, so the round count is read by checking the
            // runtime type; a PanYQueso table keeps the default of 1.
            ADataTable dataTable = m_GameFSM.DataTable;

            Type dType = dataTable.GetType();
            if (typeof(Foosball.DataTable).IsAssignableFrom(dType))
            {
                m_RoundCount = ((Foosball.DataTable)dataTable).RoundCount;
            }
            else if (typeof(Futvolley.DataTable).IsAssignableFrom(dType))
            {
                m_RoundCount = ((Futvolley.DataTable)dataTable).RoundCount; 
            }
            else if (typeof(Jokgu.DataTable).IsAssignableFrom(dType))
            {
                m_RoundCount = ((Jokgu.DataTable)dataTable).RoundCount; 
            }
            else if (typeof(PassToTen.DataTable).IsAssignableFrom(dType))
            {
                m_RoundCount = ((PassToTen.DataTable)dataTable).RoundCount; 
            }
            else if (typeof(Metegol.DataTable).IsAssignableFrom(dType))
            {
                m_RoundCount = ((Metegol.DataTable)dataTable).RoundCount;
            }
            else if (typeof(PanYQueso.DataTable).IsAssignableFrom(dType))
            {
                // No score to display
            }
        }

        protected void LoadEventPrefabAndVars()
        {
            // The panel is parented to the GUI root and then moved left by 10 plus ten times the
            // aspect ratio; on a 1920x1080 screen that is 10 + 17.78 = 27.78 units.
            GameObject eventGO = m_AssetManager.InstantiatePrefab("Screen", "InGame/EventPanel") as GameObject;
            eventGO.transform.parent = m_GuiManager.GuiGoRoot.transform;
            m_EventPrefab = eventGO;
            m_EventRoot = eventGO.transform;
            m_EventRoot.Translate(new Vector3(-10.0f - (float)Screen.width / (float)Screen.height * 10.0f, 0, 0));
            // Captured after the shift so that every slide starts and ends at this point.
            m_OriginalPos = m_EventRoot.position;

            // If no EventText child exists, m_EventText stays null.
            GameObject eventTextGO = Finder.FindGameObject(eventGO, "EventText");
            if (eventTextGO != null)
            {
                m_EventText = eventTextGO.GetComponent<tk2dTextMesh>();
            }
        }

        protected virtual void InitializeEvents()
        {

        }

        /**
        * Find team's text mesh and then, set the visibility  of them
        */
        protected virtual void InitializeTeamsName()
        {
            // A missing TeamName object leaves its slot in m_TeamNameTextMesh null.
            GameObject go = null;
            go = Finder.FindGameObject(m_ScreenPrefab, "TeamName1");
            if (go != null)
            {
                m_TeamNameTextMesh[0] = go.GetComponent<tk2dTextMesh>();
            }

            go = Finder.FindGameObject(m_ScreenPrefab, "TeamName2");
            if (go != null)
            {
                m_TeamNameTextMesh[1] = go.GetComponent<tk2dTextMesh>();
            }
        }

        /**
         * Find team's text mesh and then, set the score visibility of them and initialize at 0
         */
        protected virtual void InitializeScores()
        {
            GameObject go = null;

            go = Finder.FindGameObject(m_ScreenPrefab, "Score1");
            if (go != null)
            {
                m_ScoreTextMesh[0] = go.GetComponent<tk2dTextMesh>();
            }

            go = Finder.FindGameObject(m_ScreenPrefab, "Score2");
            if (go != null)
            {
                m_ScoreTextMesh[1] = go.GetComponent<tk2dTextMesh>();
            }
        }

        /**
         * Find rounds in the Gui, active only the defined and dim the non-active rounds
         */
        protected virtual void InitializeRounds(int winningRounds)
        {
            GameObject go = null;

            // Each team has a RoundsN object with children named 1 to 3; the RoundsN object must
            // exist, since its transform is read without a check.
            for (int idx = 0; idx < 2; idx++ )
            {
                m_RoundsSprite[idx] = new tk2dSprite[3];
                go = Finder.FindGameObject(m_ScreenPrefab, "Rounds" + (idx + 1).ToString());

                for (int k = 0; k < 3; k++)
                {
                    Transform teamRound = go.transform.FindChild((k + 1).ToString());

                    if (teamRound != null)
                    {
                        // Markers past the winning count are hidden, and a single-round match
                        // hides all three; e.g. winningRounds 2 keeps markers 1 and 2 and hides 3.
                        // Only visible markers get a sprite reference.
                        if ((k >= winningRounds) || (winningRounds == 1))
                        {
                            teamRound.gameObject.SetActive(false);
                        }
                        else
                        {
                            m_RoundsSprite[idx][k] = teamRound.GetComponent<tk2dSprite>();
                        }
                    }
                }               
            }
        }

        /**
        * Initializes the Team Icons in Game
         */
        protected virtual void InitializeTeamIcons()
        {
        }

        protected virtual void UnregisterEvents()
        {
        }

        /**
         * Initializes all the elements in the gui
         */
        protected virtual void InitGUI()
        {
            // Runs the setup hooks once, and only after the screen prefab exists; the round count
            // passed on comes from the data table.
            if (m_ScreenPrefab != null && !m_DontLoadAgain)
            {
                InitializeEvents();
                InitializeTeamsName();
                InitializeScores();
                InitializeTeamIcons();
                InitializeRounds(m_RoundCount); 

                m_DontLoadAgain = true;
            }
        }

        /**
         *  Show and then hide a message that suits the current event and state
         */
        protected virtual void UpdateInGameHUD()
        {
            // Only the head of the queue is animated; later events wait until it finishes Leave
            // and is removed.
            if (m_EventHUDCurrentState.Count > 0)
            {
                m_TimerEvent += Time.deltaTime;

                switch (m_EventHUDCurrentState[0])
                {
                    case EInGameHUDState.None:
                        m_TimerEvent = 0.0f;
                        break;

                    // Initialize variables
                    case EInGameHUDState.Initialize:
                        // Side-specific names share one localization key, and the queue entry
                        // itself is rewritten: Left6m and Right6m become 6m, both corner names
                        // become Corner.
                        if (m_EventHUDName[0] == "Right6m" || m_EventHUDName[0] == "Left6m")
                        {
                            m_EventHUDName[0] = "6m";
                        }
                        else if (m_EventHUDName[0] == "LeftCorner" || m_EventHUDName[0] == "RightCorner")
                        {
                            m_EventHUDName[0] = "Corner";
                        }
                        SetText(m_EventText, Localization.GetLocalizedText(m_EventHUDName[0]));
                        m_EventHUDEndPos = new Vector3(m_OriginalPos.x + m_EventOffset, m_OriginalPos.y, m_OriginalPos.z);
                        m_EventHUDTime = 0.0f;

                        m_EventHUDCurrentState[0] = EInGameHUDState.Come;

                        break;

                    // Come in
                    case EInGameHUDState.Come:
                        {
                            m_EventHUDTime += Time.deltaTime;

                            // Vector3.Slerp clamps its fraction to 0..1, so with the 0.5 s scroll
                            // time the panel lands exactly on the end position even when a frame
                            // overshoots.
                            m_EventRoot.position = Vector3.Slerp(m_OriginalPos, m_EventHUDEndPos, m_EventHUDTime / m_EventScrollTime);

                            if (m_EventHUDTime > m_EventScrollTime)
                            {
                                m_EventHUDTime = 0.0f;
                                m_EventHUDCurrentState[0] = EInGameHUDState.Wait;
                            }
                        }
                        break;

                    // Let message stand
                    case EInGameHUDState.Wait:
                        {
                            m_EventHUDTime += Time.deltaTime;

                            // The message holds for two seconds before sliding out.
                            if (m_EventHUDTime > 2.0f)
                            {
                                m_EventHUDTime = 0.0f;
                                m_EventHUDCurrentState[0] = EInGameHUDState.Leave;
                            }
                        }
                        break;

                    // Leave
                    case EInGameHUDState.Leave:
                        {
                            m_EventHUDTime += Time.deltaTime;

                            m_EventRoot.position = Vector3.Slerp(m_EventHUDEndPos, m_OriginalPos, m_EventHUDTime / m_EventScrollTime);

                            if (m_EventHUDTime > m_EventScrollTime)
                            {
                                // Both lists drop their head together so names and states stay
                                // aligned.
                                m_EventHUDName[0] = string.Empty; m_EventHUDName.RemoveAt(0);
                                m_EventHUDCurrentState[0] = EInGameHUDState.None; m_EventHUDCurrentState.RemoveAt(0);
                            }
                        }
                        break;

                    // Go from right to original position
                    case EInGameHUDState.NewEvent:
                        {
                            // If the panel is already at rest the message starts at once;
                            // otherwise it first slides back from the visible position to rest.
                            if (m_EventRoot.position == m_OriginalPos)
                            {
                                m_EventHUDCurrentState[0] = EInGameHUDState.Initialize;
                            }
                            else
                            {
                                // An AchievementDone message whose m_TimerEvent exceeds one second
                                // slides back three times as fast.
                                float acceleration = (m_TimerEvent > 1.0f && m_EventHUDName[0] == "AchievementDone") ? 3.0f : 1.0f;

                                m_EventHUDTime += acceleration * Time.deltaTime;

                                m_EventRoot.position = Vector3.Slerp(m_EventHUDEndPos, m_OriginalPos, m_EventHUDTime / m_EventScrollTime);

                                if (m_EventHUDTime > m_EventScrollTime)
                                {
                                    m_EventHUDCurrentState[0] = EInGameHUDState.Initialize;
                                }
                            }
                        }
                        break;
                }
            }
            else
            {
                // If for some reason it's not in the original position, reset it
                if (m_EventRoot.position != m_OriginalPos)
                {
                    m_EventRoot.position = m_OriginalPos;
                }
            }
        }

        public override void Exit()
        {
            // The base exit runs first, then subclasses drop their registrations in
            // UnregisterEvents.
            base.Exit();
            UnregisterEvents();
        }

        //! Enum for the in-game HUD event message states.
        public enum EInGameHUDState
        {
            Initialize = 0,
            Come,
            Wait,
            Leave,
            NewEvent,
            None
        }

        //! Index of a team's side in the HUD's per-team arrays (scores, bars, glows).
        public enum eTeam
        {
            /// <summary>
            /// Count (2) matches the length of the per-team arrays.
            /// </summary>
            Left = 0,
            Right,
            Count
        }

        /**
         * Resets HUD, scores will bet set to 0 in each team. If not specified to keep them in keepRound, rounds will bet set to 0 as well
         * 
         * @param keepRound if false, rounds are set to 0. If true, rounds are kept for future resets.
         */
        public virtual void ResetHUD(bool keepRound)
        {
            // Scores always go to 0 and are redrawn; rounds are cleared only when keepRound is
            // false.
            for (int i = 0; i < 2; i++)
            {
                if (!keepRound)
                {
                    m_Rounds[i] = 0;
                }

                m_Score[i] = 0;    
                SetText(m_ScoreTextMesh[i], m_Score[i].ToString());
            }
        }

        protected virtual void AddHudEvent(string eventName)
        {
            bool done = false;

            string shot = "AchievementDone";
            // When another event arrives while AchievementDone is queued, the last AchievementDone
            // entry is moved behind the new one; e.g. [Goal, AchievementDone] plus Foul becomes
            // [Goal, Foul, AchievementDone].
            if (eventName != shot && m_EventHUDName.Contains(shot))
            {
                int id = 0;
                for (int i = 0; i < m_EventHUDName.Count; i++)
                {
                    if (m_EventHUDName[i] == shot)
                    {
                        id = i;
                    }
                }
                // id stays 0 when the only match is at the head, so a message already being
                // animated is never moved.
                if (id != 0)
                {
                    done = true;
                    m_EventHUDName.RemoveAt(id);
                    m_EventHUDCurrentState.RemoveAt(id);
                }
            }

            // New events start in NewEvent, which first returns the panel to rest.
            m_EventHUDName.Add(eventName);
            m_EventHUDCurrentState.Add(EInGameHUDState.NewEvent);

            if (done)
            {
                m_EventHUDName.Add(shot);
                m_EventHUDCurrentState.Add(EInGameHUDState.NewEvent);
            }
        }

        protected virtual void AddHudEvent(EInGameHUDState eventType, string eventName)
        {
            bool done = false;

            string shot = "AchievementDone";
            EInGameHUDState doneType = EInGameHUDState.NewEvent;
            // Same reordering as the other overload, but the new event takes the caller's state
            // and a moved AchievementDone keeps its previous state instead of restarting at
            // NewEvent.
            if (eventName != shot && m_EventHUDName.Contains(shot))
            {
                int id = 0;
                for (int i = 0; i < m_EventHUDName.Count; i++)
                {
                    if (m_EventHUDName[i] == shot)
                    {
                        id = i;
                    }
                }
                if (id != 0)
                {
                    done = true;
                    m_EventHUDName.RemoveAt(id);
                    doneType = m_EventHUDCurrentState[id];
                    m_EventHUDCurrentState.RemoveAt(id);
                }
            }

            m_EventHUDName.Add(eventName);
            m_EventHUDCurrentState.Add(eventType);

            if (done)
            {
                m_EventHUDName.Add(shot);
                m_EventHUDCurrentState.Add(doneType);
            }
        }

        /**
         * Base instantiation of the Borders
         */
        protected override void LoadPrefab()
        {
            // The prefab path is GuiStates/ followed by the state name, anchored at the upper
            // center.
            base.LoadPrefab("GuiStates/" + m_Name, GuiManager.Anchors.AnchorUpperCenter.ToString());
        }

        /**
         * Get of scores. Not implemented in base class.
         * 
         * @return Array of 2 scores.
         */
        public virtual int[] GetScores()
        {
            // Returns null here; subclasses supply the two scores.
            return null;
        }

        /**
         * Increment the score of tean "team" with the quantity defined in "val".
         * Not implemented in base class.
         * 
         * @param team Team id.
         * @param val Score to be incremented in team.
         */
        public virtual int SetRounds(int team, int val)
        {
            // Returns 0 here and changes nothing.
            return 0;
        }

        /**
         * Set score to the defined on each team. Not implemented in base class.
         * 
         * @param Array of scores to and the scores in each team.
         */
        public virtual void SetScores(int[] scores)
        {
        }

        /**
         * Property get game fsm.
         */
        public GameFSM GameFSM
        {
            get
            {
                return m_GameFSM;
            }
        }
    }
}
