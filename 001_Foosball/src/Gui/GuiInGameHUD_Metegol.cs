using System.Collections;
using Metegol;
using MelvoNia;
using Sports.Game;
using UnityEngine;
using JalbeVio;
using JalbeVio.Pause;
using System;
using System.Collections.Generic;
using Metegol.Team;
using Metegol.Game;
using MelvoNia.Constants.Event;
using MelvoNia.HumanPlayer;
using GameConstants = MelvoNia.Constants.Game;

namespace Gui
{
    /// <summary>
    /// In-match HUD state. It drives the clock, scores, round chevrons, skill energy bars, goal and
    /// golden-goal overlays, the shot time-out countdown and off-screen player arrows from the
    /// shared DataTable.
    /// </summary>
    public class GuiInGameHUD_Metegol : BaseGuiInGame
    {
        // - Time -----------------------
        const float c_LastSecondsTime = 10.0f;
        /// <summary>
        /// Duration of SmoothGauge, in seconds.
        /// </summary>
        const float c_SmoothTime = 0.35f;
        /// <summary>
        /// Local-space travel of an energy bar from empty to full.
        /// </summary>
        const float c_EnergyWidth = 12.0f;
        const float c_GlowAnimationSpeed = 1.7f;
        const float c_GlowAlphaMin = 0.25f;
        const float c_GlowAlphaMax = 1.0f;
        const float c_LightningSpeed = 8.0f;
        const float c_BlinkTime = 1.0f;

        /// <summary>
        /// Also used as the pulse amplitude of the timer, the goal overlay's start delay, and the
        /// lightning alpha offset.
        /// </summary>
        const float m_GoldGoalAnimDuration = 0.25f;
        const float m_GoldGoalAnimFirstDuration = 0.2f;
        const float m_GoldGoalRotationSpeed = 1000.0f;
        #region members fields
        Metegol.DataTable m_DataTable;

        /// <summary>
        /// Indexes c_BarColor: blue when idle, then the two colours the bar alternates between
        /// while the skill is charged.
        /// </summary>
        enum EBarState
        {
            NotInUse = 0,
            InUseA = 1,
            InUseB = 2
        };
        tk2dTextMesh m_TimerTextMesh;
        Transform m_TimerBackground;
        string m_CurrentTimeText;

        readonly Color[] c_BarColor = new[]
                                        {
                                            new Color(0.0f,0.6431f,0.901f,1), 
                                            new Color(1.0f,0.15f,0.0f,1), 
                                            new Color(1.0f,0.811f,0.0f,1)
                                        };

        bool m_IsSmoothingGauge = false;
        bool m_PlayGlowOnEnergyBar;

        const float c_ArrowFadeLimit = 180;
        /// <summary>
        /// This is evaluated once, when the object is constructed. A later change of resolution
        /// does not move the top fade threshold.
        /// </summary>
        float m_ScreenHeightForArrow = Screen.height - 75;// every 75 pixel, the arrow will not be seen anymore
        float m_ScreenRectOffset = 70.0f;
        float m_RemainingTime;



        tk2dTextMesh[] m_SpecialSkillText = new tk2dTextMesh[2];
        tk2dTextMesh[] m_SpecialSkillGlowText = new tk2dTextMesh[2];
        tk2dSprite[] m_SpecialSkillButton = new tk2dSprite[2];
        GameObject[] m_SpecialSkillMask = new GameObject[2];
        tk2dSprite[] m_SpecialSkillButtonGlow = new tk2dSprite[2];

        float[] m_Gauge = new float[2];
        tk2dSprite[] m_Energy = new tk2dSprite[2];
        tk2dSprite[] m_Glow = new tk2dSprite[2];
        tk2dSprite[] m_Lightning = new tk2dSprite[2];

        tk2dSprite[] m_GaugeBackground = new tk2dSprite[2];
        tk2dSprite[] m_LightningProgress = new tk2dSprite[2];
        tk2dSprite[] m_GlowProgress = new tk2dSprite[2];

        GameObject[] m_Particles = new GameObject[2];
        tk2dSprite[] m_ActivationEffet = new tk2dSprite[2];


        bool[] m_AnimatingBar = new bool[2];
        Vector3[] m_Origin = new Vector3[2];
        Vector3[] m_FinalPos = new Vector3[2];
        Vector3[] m_ParticleOrigin = new Vector3[2];
        float[] m_EnergyWidth = new float[2];

        // - Goal Animation -------------
        tk2dTextMesh[] m_GoalScore = new tk2dTextMesh[2];
        float m_GoalGrowTime = 0.2f;
        Vector3 m_GoalGrowScaleMax = new Vector3(1.2f, 1.2f, 1.2f);
        bool m_GoalAnimationEnded = true;

        // - Free Kick ------------------
        tk2dSprite[] m_OutOfScreenArrow = new tk2dSprite[8];
        tk2dSprite[] m_ArrowStroke = new tk2dSprite[8];
        
        // --- Time Out ---
        tk2dTextMesh m_TimeOutText;
        bool m_IsWaitingTimeOut;
        GameObject m_TimeOutRoot;

        tk2dTextMesh m_GoalSeparationText;
        tk2dSprite m_GoalBackground;

        GameObject m_GoalPrefab;
        GameObject m_GoldGoalPrefab;

        #endregion

        /// <summary>
        /// Keys passed to the coroutine manager, one per team for each bar effect.
        /// </summary>
        enum ECoroutines
        {
            GaugeTeam1,
            GaugeTeam2,

            GlowTeam1,
            GlowTeam2,

            GlowProgress1,
            GlowProgress2,

            Event,

            Count
        };

        UnityEngine.Camera m_Camera3D;
        PauseManager m_PauseManager;


        public GuiInGameHUD_Metegol(GameFSM gameFSM)
            : base("GuiInGameHUD", gameFSM)
        {
            m_DataTable = (Metegol.DataTable)m_GameFSM.DataTable;
        }

        /// <summary>
        /// This runs from Enter and again from every ResetHUD, so each step must tolerate being
        /// repeated.
        /// </summary>
        protected override void InitGUI()
        {
            base.InitGUI();
            // -- Lightning Var ---
            InitializeLightning();
            InitializingGaugeBackground();
            InitializingLightningProgress();
            InitializingGlowProgress();

            InitializeArrows();
            InitializeMarkFoul();


            InitializeTimeOut();

            InitializeSpecials();

            LoadGoalPrefabAndVars();
            LoadEventPrefabAndVars();

            m_PauseManager = Singleton<PauseManager>.Instance;
            
            m_Camera3D = m_CameraManager.Camera3D;
        }

        protected void InitializeArrows()
        {
            for (int i = 0; i < m_ArrowStroke.Length; ++i)
            {
                // Arrow objects are named after the controller enum value, so the 8 slots must
                // match the first 8 EController values.
                string controllerName = "Arrow_" + ((GameConstants.EController)i);

                GameObject goArrowRoot = Finder.FindGameObject(m_ScreenPrefab, controllerName);

                if (goArrowRoot != null)
                {
                    m_ArrowStroke[i] = goArrowRoot.GetComponent<tk2dSprite>();
                    m_OutOfScreenArrow[i] = goArrowRoot.transform.FindChild("Sprite").GetComponent<tk2dSprite>();
                }
            }
        }

        protected override void InitializeEvents()
        {
            base.InitializeEvents();
            if (m_NotifierManager != null)
            {
                // Every registration here must have a matching call in UnregisterEvents with the
                // same delegate and event.
                m_NotifierManager.RegisterDelegate(Goal, EEvent.Goal_Validated);
                m_NotifierManager.RegisterDelegate(GoldGoal, EEvent.GoldGoal);
                m_NotifierManager.RegisterDelegate(EndRound, EEvent.EndGame);
                m_NotifierManager.RegisterDelegate(OutOfField, EEvent.OutOfField_Validated);
                m_NotifierManager.RegisterDelegate(Foul, EEvent.Foul);
                m_NotifierManager.RegisterDelegate(FoulValidated, EEvent.Foul_Validated);
                m_NotifierManager.RegisterDelegate(KickOff_Restart, EEvent.KickOff_Restart);
                m_NotifierManager.RegisterDelegate(KickOff, EEvent.KickOff);
                m_NotifierManager.RegisterDelegate(StatsFeedback, EEvent.Stats_Feedback);
                m_NotifierManager.RegisterDelegate(BeginTimeOut, EEvent.LockShoot);
                m_NotifierManager.RegisterDelegate(EndTimeOut, EEvent.UnlockShoot);
            }
        }

        protected void InitializeMarkFoul()
        {
            GameObject[] canMarkFoul = new GameObject[2];
            GameObject teamRoot = Finder.FindGameObject(m_ScreenPrefab,"Team1");
            if(teamRoot!=null){ canMarkFoul[0] = Finder.FindGameObject(teamRoot, "CanMarkFoul");}
            teamRoot = Finder.FindGameObject(m_ScreenPrefab, "Team2");
            if (teamRoot != null) { canMarkFoul[1] = Finder.FindGameObject(teamRoot, "CanMarkFoul"); }

            // The foul markers are only looked up so they can be hidden at start.
            if (canMarkFoul[0].IsValid("Team1-CanMarkFoul"))
                canMarkFoul[0].gameObject.SetActive(false);

            if (canMarkFoul[1].IsValid("Team2-CanMarkFoul"))
                canMarkFoul[1].gameObject.SetActive(false);
        }

        protected void InitializeTimeOut()
        {
            m_TimeOutRoot = Finder.FindGameObject(m_ScreenPrefab, "TimeOut");

            if (m_TimeOutRoot.IsValid("timeOut GO"))
            {
                GameObject timeOutTextGo = Finder.FindGameObject(m_ScreenPrefab, "TimeOutText");

                if (timeOutTextGo.IsValid("TimeOutText GO"))
                {
                    m_TimeOutText = timeOutTextGo.GetComponent<tk2dTextMesh>();

                    if (m_TimeOutText.IsValid("TimeOutText tk2dTextMesh"))
                    {
                        m_IsWaitingTimeOut = false;
                    }
                }
            }


            // This runs even when the root was not found. All countdown visuals start hidden until
            // BeginTimeOut.
            foreach (UnityEngine.Transform child in m_TimeOutRoot.transform)
            {
                child.gameObject.renderer.enabled = false;
            }
        }

        protected void InitializeSpecials()
        {
            GameObject go = Finder.FindGameObject(m_ScreenPrefab, "SpecialSkill1");
            if (go != null)
            {
                m_SpecialSkillText[0] = go.GetComponent<tk2dTextMesh>();

                Transform t = m_SpecialSkillText[0].transform.FindChild("TextGlow");
                if(t != null)
                {
                    m_SpecialSkillGlowText[0] = t.GetComponent<tk2dTextMesh>();
                    m_SpecialSkillGlowText[0].gameObject.SetActive(false);
                }

                t = m_SpecialSkillText[0].transform.FindChild("SpecialSkillButton");
                if(t != null)
                {
                    m_SpecialSkillButton[0] = t.GetComponent<tk2dSprite>();
                    m_SpecialSkillButton[0].spriteId = m_SpecialSkillButton[0].GetSpriteIdByName(GetSpecialSkillButtonName(0));
                }

                t = m_SpecialSkillText[0].transform.FindChild("SpecialSkillButtonGlow");
                if (t != null )
                {
                    m_SpecialSkillButtonGlow[0] = t.GetComponent<tk2dSprite>();
                }
            }

            go = Finder.FindGameObject(m_ScreenPrefab, "SpecialSkill2");
            if (go != null)
            {
                m_SpecialSkillText[1] = go.GetComponent<tk2dTextMesh>();

                Transform t = m_SpecialSkillText[1].transform.FindChild("TextGlow");
                if (t != null)
                {
                    m_SpecialSkillGlowText[1] = t.GetComponent<tk2dTextMesh>();
                    m_SpecialSkillGlowText[1].gameObject.SetActive(false);
                }

                t = m_SpecialSkillText[1].transform.FindChild("SpecialSkillButton");
                if(t != null)
                {
                    m_SpecialSkillButton[1] = t.GetComponent<tk2dSprite>();
                    m_SpecialSkillButton[1].spriteId = m_SpecialSkillButton[1].GetSpriteIdByName(GetSpecialSkillButtonName(1));
                }
                t = m_SpecialSkillText[1].transform.FindChild("SpecialSkillButtonGlow");
                if(t != null)
                {
                    m_SpecialSkillButtonGlow[1] = t.GetComponent<tk2dSprite>();
                }
            }

            m_SpecialSkillMask[0] = Finder.FindGameObject(m_ScreenPrefab, "FakeMask1");
            m_SpecialSkillMask[1] = Finder.FindGameObject(m_ScreenPrefab, "FakeMask2");

            // Both skill texts start hidden. AnimateEnergyBarMinimal shows them once a gauge is
            // full.
            m_SpecialSkillText[0].gameObject.SetActive(false);
            m_SpecialSkillText[1].gameObject.SetActive(false);
        }

        protected override void InitializeTeamsName()
        {
            base.InitializeTeamsName();

            SetText(m_TeamNameTextMesh[0], m_DataTable.Teams[0].TeamName);
            SetText(m_TeamNameTextMesh[1], m_DataTable.Teams[1].TeamName);

            GameObject go = Finder.FindGameObject(m_ScreenPrefab, "TeamHead1");
            if(go!=null)
            {
                tk2dSprite sprite = go.GetComponent<tk2dSprite>();
                sprite.spriteId = sprite.GetSpriteIdByName("Circle_"+m_DataTable.Teams[0].TeamEnum);
            }

            go = Finder.FindGameObject(m_ScreenPrefab, "TeamHead2");
            if (go != null)
            {
                tk2dSprite sprite = go.GetComponent<tk2dSprite>();
                sprite.spriteId = sprite.GetSpriteIdByName("Circle_" + m_DataTable.Teams[1].TeamEnum);
            }
        }

        protected override void InitializeScores()
        {
            base.InitializeScores();

            SetText(m_ScoreTextMesh[0], m_DataTable.TeamsScore[0].ToString());
            SetText(m_ScoreTextMesh[1], m_DataTable.TeamsScore[1].ToString());
            SetText(m_GoalScore[0], m_DataTable.TeamsScore[0].ToString());
            SetText(m_GoalScore[1], m_DataTable.TeamsScore[1].ToString());
        }

        protected override void UnregisterEvents()
        {
            base.UnregisterEvents();

            if (m_NotifierManager != null)
            {
                // This mirrors InitializeEvents pair for pair.
                m_NotifierManager.UnregisterDelegate(Goal, EEvent.Goal_Validated);
                m_NotifierManager.UnregisterDelegate(GoldGoal, EEvent.GoldGoal);
                m_NotifierManager.UnregisterDelegate(EndRound, EEvent.EndGame);
                m_NotifierManager.UnregisterDelegate(OutOfField, EEvent.OutOfField_Validated);
                m_NotifierManager.UnregisterDelegate(Foul, EEvent.Foul);
                m_NotifierManager.UnregisterDelegate(FoulValidated, EEvent.Foul_Validated);
                m_NotifierManager.UnregisterDelegate(KickOff_Restart, EEvent.KickOff_Restart);
                m_NotifierManager.UnregisterDelegate(KickOff, EEvent.KickOff);
                m_NotifierManager.UnregisterDelegate(StatsFeedback, EEvent.Stats_Feedback);
                m_NotifierManager.UnregisterDelegate(BeginTimeOut, EEvent.LockShoot);
                m_NotifierManager.UnregisterDelegate(EndTimeOut, EEvent.UnlockShoot);
            }
        }

        protected override void InitializeRounds(int rounds)
        {
            base.InitializeRounds(m_DataTable.RoundCount);
        }

        private GameConstants.ETeam SetSpecialSkillNameFromCurrentPlayer(int teamId)
        {
            GameConstants.ETeam ret = GameConstants.ETeam.DefaultTeam;
            Metegol.Avatar.IAvatar[] avatars = m_DataTable.Teams[teamId].Avatars;
            foreach(Metegol.Avatar.IAvatar avatar in avatars)
            {
                // If several avatars report holding the ball, the last one in the array wins. If
                // none does, DefaultTeam is used.
                if(avatar.HasTheBall())
                {
                    ret = avatar.SpecialSkillAvailable();
                }
            }

            string locName = Localization.GetLocalizedText("SpecialSkill_"+ret);

            // An empty translation leaves the previous skill name on screen.
            if (!string.IsNullOrEmpty(locName))
            {
                SetText(m_SpecialSkillText[teamId], locName);
                SetText(m_SpecialSkillGlowText[teamId], locName);
            }

            return ret;
        }

        private string GetSpecialSkillButtonName(int teamId)
        {
            string name = string.Empty;

            GameConstants.ETeam sskill = SetSpecialSkillNameFromCurrentPlayer(teamId);
            GameConstants.EAction action = GameConstants.ConvertTeamToSpecialSkill(sskill);
            // This also rewrites the skill text as a side effect. Actions with no legend return an
            // empty name, and callers then leave the sprite unchanged.
            switch (action)
            {
                case GameConstants.EAction.Shoot:
                    name = "Footer_Legend_B";
                    break;
                case GameConstants.EAction.Pass:
                    name = "Footer_Legend_A";
                    break;
                case GameConstants.EAction.Dribble:
                    name = "Footer_Legend_X";
                    break;
                case GameConstants.EAction.Action:
                    name = "Footer_Legend_Y";
                    break;
                default:
                    name = string.Empty;
                    break;
            }

            return name;
        }

        //------------------------------------------------------------------------------------------------

        // -- Init -----------------------
        private void InitializeCoroutines()
        {
        }

        private void InitializeLightning()
        {
            GameObject go = null;
            go = Finder.FindGameObject(m_ScreenPrefab, "Lightning1");
            if (go != null) { m_Lightning[0] = go.GetComponent<tk2dSprite>(); }

            go = Finder.FindGameObject(m_ScreenPrefab, "Lightning2");
            if (go != null) { m_Lightning[1] = go.GetComponent<tk2dSprite>(); }

            m_Particles[0] = Finder.FindGameObject(m_ScreenPrefab, "EnergyBar_Sparke_1");
            m_Particles[1] = Finder.FindGameObject(m_ScreenPrefab, "EnergyBar_Sparke_2");
            m_Particles[0].SetActive(false);
            m_Particles[1].SetActive(false);

            m_ParticleOrigin[0] = m_Particles[0].transform.localPosition;
            m_ParticleOrigin[1] = m_Particles[1].transform.localPosition;


            

            go = Finder.FindGameObject(m_ScreenPrefab, "Activation1");
            if (go != null) { m_ActivationEffet[0] = go.GetComponent<tk2dSprite>(); }
            go = Finder.FindGameObject(m_ScreenPrefab, "Activation2");
            if (go != null) { m_ActivationEffet[1] = go.GetComponent<tk2dSprite>(); }
        }

        private void InitializingGaugeBackground()
        {
            GameObject go = null;
            go = Finder.FindGameObject(m_ScreenPrefab, "GaugeBackground1");
            if (go != null) { m_GaugeBackground[0] = go.GetComponent<tk2dSprite>(); }
            go = Finder.FindGameObject(m_ScreenPrefab, "GaugeBackground2");
            if (go != null) { m_GaugeBackground[1] = go.GetComponent<tk2dSprite>(); }
        }

        private void InitializingLightningProgress()
        {
            GameObject go = null;
            go = Finder.FindGameObject(m_ScreenPrefab, "LightningProgress1");
            if (go != null) { m_LightningProgress[0] = go.GetComponent<tk2dSprite>(); }
            go = Finder.FindGameObject(m_ScreenPrefab, "LightningProgress2");
            if (go != null) { m_LightningProgress[1] = go.GetComponent<tk2dSprite>(); }
        }

        private void InitializingGlowProgress()
        {
            GameObject go = null;
            go = Finder.FindGameObject(m_ScreenPrefab, "GlowProgress1");
            if (go != null) { m_GlowProgress[0] = go.GetComponent<tk2dSprite>(); }
            go = Finder.FindGameObject(m_ScreenPrefab, "GlowProgress2");
            if (go != null) { m_GlowProgress[1] = go.GetComponent<tk2dSprite>(); }
        }

        private void LoadGoalPrefabAndVars()
        {
            GameObject goal = m_AssetManager.InstantiatePrefab("Screen", "InGame/NewGoal");
            goal.transform.parent = m_GuiManager.GuiGoRoot.transform;
            m_GoalPrefab = goal;
            GameObject go = null;
            go = Finder.FindGameObject(goal, "LeftScore");
            if (go != null) { m_GoalScore[0] = go.GetComponent<tk2dTextMesh>(); }
            go = Finder.FindGameObject(goal, "RightScore");
            if (go != null) { m_GoalScore[1] = go.GetComponent<tk2dTextMesh>(); }
            
            go = Finder.FindGameObject(goal, "-");
            if (go != null) { m_GoalSeparationText = go.GetComponent<tk2dTextMesh>(); }
            go = Finder.FindGameObject(goal, "Background");
            if (go != null) { m_GoalBackground = go.GetComponent<tk2dSprite>(); }
        }
        #region Events

        /// <summary>
        /// When the goldgoal event is triggered, we must desactivate time!
        /// </summary>
        private void GoldGoal(object[] args)
        {
            // The clock is hidden during a golden goal. KickOff shows it again.
            Scene.ActivateRendererRecursively(m_TimerTextMesh.transform, false);
            Scene.ActivateRendererRecursively(m_TimerBackground.transform, false);
            AddHudEvent(EEvent.GoldGoal.ToString());
            m_CoroutineManager.StartCoroutine(GoldGoalEvent());
        }

        private void Goal(object[] args)
        {
            if (args == null)
            {
                return;
            }
            // A validated goal ends any gold ball animation still showing.
            m_GoldGoalPrefab.SetActive(false);
            // args[0] must be the scoring team's index, 0 or 1, as a boxed int.
            int teamId = (int)args[0];
            SetText(m_ScoreTextMesh[teamId], m_DataTable.TeamsScore[teamId].ToString());            
            m_CoroutineManager.StartCoroutine(EventGoal());
        }

        private void OutOfField(object[] args)
        {
            if (args == null)
            {
                return;
            }            
            // args[0] is a boxed int that holds an EGameEvent value. Its name is used as the HUD
            // event key.
            GameConstants.EGameEvent currentEvent = (GameConstants.EGameEvent)(int)args[0];
            AddHudEvent(currentEvent.ToString());
        }

        private void Foul(object[] args)
        {
            if (((Metegol.Avatar.IAvatar)args[0]).IsGoalKeeper())
            {
                return;
            }
        }

        private void FoulValidated(object[] args)
        {
            AddHudEvent(GameConstants.EGameEvent.FreeKick.ToString());
        }

        private void KickOff_Restart(object[] args)
        {
            AddHudEvent(GameConstants.EGameEvent.KickOff.ToString());
        }


        private void KickOff(object[] args)
        {
            // This shows the timer again after GoldGoal hid it.
            Scene.ActivateRendererRecursively(m_TimerTextMesh.transform, true);
            Scene.ActivateRendererRecursively(m_TimerBackground.transform, true);
        }

        private void EndRound(object[] args)
        {
            Singleton<CoroutineManager>.Instance.StartCoroutine(WaitBeforeEoR());
        }

        private void StatsFeedback(object[] args)
        {
            if (args.Length < 1)
            {
                return;
            }
            AddHudEvent(args[0].ToString());
        }
        #endregion

        #region TimeOut Events

        private void BeginTimeOut(object[] args)
        {
            SetText(m_TimeOutText, m_DataTable.LockShootTime.ToString());

            m_IsWaitingTimeOut = true;

            foreach (UnityEngine.Transform child in m_TimeOutRoot.transform)
            {
                child.gameObject.renderer.enabled = true;
            }
        }

        private void EndTimeOut(object[] args)
        {
            SetText(m_TimeOutText, "0");

            m_IsWaitingTimeOut = false;

            foreach (UnityEngine.Transform child in m_TimeOutRoot.transform)
            {
                child.gameObject.renderer.enabled = false;
            }
        }
        #endregion


        private IEnumerator WaitBeforeEoR()
        {
            yield return new WaitForSeconds(0.5f);
            // This first waits 0.5 s, then until the goal overlay has faded out, so the
            // end-of-round screen never covers the goal animation.
            while (m_GoalBackground.color.a > float.Epsilon)
                yield return new WaitForEndOfFrame();

            Singleton<NotifierManager>.Instance.ClearAuthorizedList();

            EndTimeOut(null);

            // On a tie neither team is credited a round.
            if (m_DataTable.TeamsScore[0] > m_DataTable.TeamsScore[1])
            {
                m_DataTable.Teams[0].AchievedRounds++;
            }
            else if (m_DataTable.TeamsScore[1] > m_DataTable.TeamsScore[0])
            {
                m_DataTable.Teams[1].AchievedRounds++;
            }

            m_GuiFSM.ActivateState(new GuiEndOfRound(m_GameFSM, m_DataTable.TeamsScore, m_DataTable.Teams));  

            m_EventHUDCurrentState.Clear();
            m_EventHUDName.Clear();

            // This can only be looked up after ActivateState, which creates the GuiEndOfRound
            // state.
            m_GuiFSM.GetState("GuiEndOfRound").PreviousState = this;

            Metegol.StatsTable statTable = Singleton<Metegol.Game.GameFactory>.Instance.DataTable.StatsTable;
            statTable.ResetStats();

            // keepRound is true, so won rounds survive the reset, and InitGUI rebinds the HUD for
            // the next round.
            ResetHUD(true);

            yield return new WaitForEndOfFrame();
        }

        private IEnumerator HightlightLastSeconds()
        {
            float amplitude = m_GoldGoalAnimFirstDuration;
            float speed = 4.0f;
            float time = 0.0f;
            float scale = 1.0f;
            float t = 1.0f;
            Color c = Color.white;
            // The pulse lasts until a golden goal or game over, not until the clock stops. The
            // text is then put back to unit scale and white.
            while (!m_DataTable.GoldGoal && !m_DataTable.IsGameOver())
            {
                time += Time.smoothDeltaTime;
                t = Mathf.Sin(time * speed);
                scale = t * t;
                // sin² lies in the range 0..1, so with amplitude 0.2 the scale pulses between 1.2
                // and 1.4. With a speed of 4, the period of sin² is π/4, about 0.79 s.
                scale = 1 + amplitude + scale * amplitude;
                m_TimerTextMesh.transform.localScale = new Vector3(scale, scale, scale);
                // Green and blue follow sin, which lies in the range -1..1, so they swing between
                // 0 and 1 while red stays at 1. The timer therefore pulses between white and red.
                c.b = c.g = 0.5f + t * 0.5f;
                m_TimerTextMesh.color = c;
                m_TimerTextMesh.Commit();
                yield return new WaitForEndOfFrame();
            }
            m_TimerTextMesh.transform.localScale = new Vector3(1,1,1);
            m_TimerTextMesh.color = Color.white;
            m_TimerTextMesh.Commit();
        }

        // -- Update ---------------------
        private void UpdateGauge(int teamId)
        {
            float energy = m_DataTable.Teams[teamId].SpecialSkillGauge;
            // A rise of 0.05 or more in one frame, for example 0.40 to 0.46, triggers the blink.
            // Smaller steps do not.
            if (energy - m_Gauge[teamId] >= 0.05f)
            {
                m_CoroutineManager.StartCoroutine(BlinkGlowForUpGauge(teamId), (ECoroutines)(teamId == 0 ? ECoroutines.GlowProgress1 : ECoroutines.GlowProgress2));
            }

            if (energy != m_Gauge[teamId])
            {
                // m_IsSmoothingGauge is shared by both teams. While one bar is smoothing, a change
                // on the other team is recorded in m_Gauge but not animated. No smoothing runs at
                // all while the team's skill is enabled.
                if ((m_DataTable.Teams[teamId].SpecialSkillEnabled == false) && (m_IsSmoothingGauge == false))
                {
                    m_CoroutineManager.StartCoroutine(SmoothGauge(m_Energy[teamId], energy, teamId), (ECoroutines)(teamId == 0 ? ECoroutines.GaugeTeam1 : ECoroutines.GaugeTeam2));
                }
                // m_Gauge is updated even when no smoothing started. The next smoothing therefore
                // begins from this value and not from where the bar is drawn.
                m_Gauge[teamId] = energy;    
            }            
        }

        private void UpdateRounds(int teamId)
        {
            int achievedRounds = m_DataTable.Teams[teamId].AchievedRounds;
            // Chevrons are only drawn for matches of more than one round. The first achievedRounds
            // chevrons are lit.
            if (m_DataTable.RoundCount > 1)
            {
                for (int i = 0; i < m_DataTable.RoundCount; ++i)
                {
                    string spriteName = i < achievedRounds ? "Chevron_On" : "Chevron_Off";
                    m_RoundsSprite[teamId][i].spriteId = m_RoundsSprite[teamId][i].GetSpriteIdByName(spriteName);
                }
            }
        }

        private void CheckForGlows()
        {
            for (int i = 0; i < 2; ++i)
            {
                float gauge = m_DataTable.Teams[i].SpecialSkillGauge;
                // This starts at most one glow animation per team. m_AnimatingBar is set inside
                // the coroutine and cleared when the gauge reaches zero.
                if (gauge >= 1.0f && m_AnimatingBar[i] == false)
                {
                    m_CoroutineManager.StartCoroutine(AnimateEnergyBarMinimal(i), (ECoroutines)(i == 0 ? ECoroutines.GlowTeam1 : ECoroutines.GlowTeam2));
                }
            }
        }

        private void SetTextMeshColor(tk2dTextMesh t, Color c)
        {
            t.color = c;
            t.Commit();
        }


        protected override void UpdateInGameHUD()
        {
            base.UpdateInGameHUD();
        }

        private void UpdateTimeOut()
        {
            // Adding 0.9 and truncating rounds up except in the last 0.1 s of each second. For
            // example, 2.15 shows "3", while 2.05 shows "2". Truncation goes toward zero, so
            // values down to just above -1.9 still show "0".
            int seconds = (int)(m_DataTable.LockShootTime + 0.9f);
            if(seconds >= 0)
            {
                SetText(m_TimeOutText, seconds.ToString());
            }
        }

        // -- GameStates Functions -------
        public override void Enter()
        {
            base.Enter();
            
            GameObject go = null;
            if (m_ScreenPrefab != null)
            {
                go = Finder.FindGameObject(m_ScreenPrefab, "Time");
                if (go != null)
                {
                    m_TimerTextMesh = go.GetComponent<tk2dTextMesh>();
                    m_TimerBackground = go.transform.GetChild(0);
                    if (m_TimerBackground != null)
                    {
                        // After the background is reparented beside the timer text, it no longer
                        // inherits the text's pulsing scale. ActivateRendererRecursively on the
                        // text also no longer reaches it, which is why GoldGoal and KickOff toggle
                        // both.
                        m_TimerBackground.transform.parent = go.transform.parent;
                    }
                }

                go = Finder.FindGameObject(m_ScreenPrefab, "CurrentEnergy1");
                if (go != null)
                {
                    m_Energy[0] = go.GetComponent<tk2dSprite>();
                    m_Origin[0] = m_Energy[0].transform.localPosition;
                    m_FinalPos[0] = m_Origin[0];
                    m_FinalPos[0].x += GuiInGameHUD_Metegol.c_EnergyWidth;
                }
                go = Finder.FindGameObject(m_ScreenPrefab, "CurrentEnergy2");
                if (go != null)
                {
                    m_Energy[1] = go.GetComponent<tk2dSprite>();
                    m_Origin[1] = m_Energy[1].transform.localPosition;
                    m_FinalPos[1] = m_Origin[1];
                    m_FinalPos[1].x -= GuiInGameHUD_Metegol.c_EnergyWidth;
                }
                // Each width is signed: +12 for team 1 and -12 for team 2, so the two bars fill
                // toward opposite sides. For example, a gauge of 0.5 puts team 1's bar 6 units
                // right of its origin and team 2's bar 6 units left.
                m_EnergyWidth[0] = m_FinalPos[0].x - m_Origin[0].x;
                m_EnergyWidth[1] = m_FinalPos[1].x - m_Origin[1].x;

                go = Finder.FindGameObject(m_ScreenPrefab, "Glow1");
                if (go != null)
                {
                    m_Glow[0] = go.GetComponent<tk2dSprite>();
                }
                go = Finder.FindGameObject(m_ScreenPrefab, "Glow2");
                if (go != null)
                {
                    m_Glow[1] = go.GetComponent<tk2dSprite>();
                }
                // Bars are placed at the current gauge straight away, so entering mid-match does
                // not animate from empty.
                m_Energy[0].transform.localPosition = m_Origin[0] + new Vector3(m_EnergyWidth[0] * m_DataTable.Teams[0].SpecialSkillGauge, 0.0f, 0.0f);
                m_Energy[1].transform.localPosition = m_Origin[1] + new Vector3(m_EnergyWidth[1] * m_DataTable.Teams[1].SpecialSkillGauge, 0.0f, 0.0f);

                float y = m_ScreenPrefab.transform.position.y;
                // For example, with y = -3 and m_ScaleModifier = 0.8, the offset is (-3 + 2.4) / 3
                // = -0.2, so the scaled HUD is moved 0.2 units further down.
                float offset = (y - y * m_ScaleModifier) / 3f;
                m_ScreenPrefab.gameObject.transform.localScale *= m_ScaleModifier;
                m_ScreenPrefab.transform.Translate(new Vector3(0f, offset, 0f));

                m_GoldGoalPrefab = m_AssetManager.InstantiatePrefab("Screen", "InGame/Goldball");
                m_GoldGoalPrefab.SetActive(false);
                // The gold ball overlay is parented after the screen has been scaled, so it
                // inherits that scale.
                m_GoldGoalPrefab.transform.parent = m_ScreenPrefab.transform;

                InitGUI();
                InitializeCoroutines();
            }
        }

        protected override void OnFirstUpdate()
        {
            base.OnFirstUpdate();
        }

        public override void Exit()
        {
            base.Exit();
            // These are the overlays instantiated by this state. They are destroyed when the state
            // is left.
            UnityEngine.Object.DestroyObject(m_EventPrefab);
            UnityEngine.Object.DestroyObject(m_GoalPrefab);
            UnityEngine.Object.DestroyObject(m_GoldGoalPrefab);
        }

        public override void OnDelete()
        {
            base.OnDelete();
        }


        private void SetIntersectionPoint(Vector3 p, Vector2 segmentBegin, Vector2 segmentEnd, ref Vector3 arrowPos)
        {
            Vector2 intersectionPoint = Vector2.zero;
            // The direction is stretched by 1000 so that the segment from the centre always
            // reaches past the rectangle edges.
            Matht.SegmentsIntersect(new Vector2(0, 0), new Vector2(p.x * GuiInGameHUD_Metegol.m_GoldGoalRotationSpeed, p.y * GuiInGameHUD_Metegol.m_GoldGoalRotationSpeed), 
                segmentBegin, segmentEnd,0.01f, out intersectionPoint);

            // An intersection exactly at (0, 0) is indistinguishable from "no hit" and leaves
            // arrowPos unchanged.
            if (intersectionPoint != Vector2.zero)
            {
                // This converts the doubled-pixel hit point to HUD units. An inset edge at x = W −
                // offset lands a little under 10·(W/H), and y = H − offset lands a little under
                // 10.
                arrowPos.x = intersectionPoint.x / UnityEngine.Screen.width * c_LastSecondsTime * ((float)UnityEngine.Screen.width / (float)UnityEngine.Screen.height);
                arrowPos.y = intersectionPoint.y / UnityEngine.Screen.height * c_LastSecondsTime;
                arrowPos.z = c_ArrowFadeLimit;
            }
        }
    
        private void UpdateTimer()
        {
            // This reads the remaining time from the previous frame, before it is refreshed below.
            // Together with the check at the end, the highlight starts only on the frame the clock
            // crosses 10 s. For example, 10.02 becomes 9.98. Since m_RemainingTime starts at 0, a
            // round that begins with under 10 s left never starts the highlight.
            bool lastSeconds = m_RemainingTime >= c_LastSecondsTime;

            m_RemainingTime = m_DataTable.RoundTime - m_DataTable.ElapsedTime;
            m_RemainingTime = Mathf.Max(m_RemainingTime, 0.0f);

            System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(m_RemainingTime);
            // TimeSpan.Minutes wraps at 60, so 3725 s would show as "02:05" and the hours are
            // dropped.
            m_CurrentTimeText = string.Format("{0:00}:{1:00}", timeSpan.Minutes, timeSpan.Seconds);
            SetText(m_TimerTextMesh, m_CurrentTimeText);
            
            
            if (lastSeconds &&
                m_RemainingTime < c_LastSecondsTime)
            {
                m_CoroutineManager.StartCoroutine(HightlightLastSeconds(), false);
            }
        }
        
        private void UpdatePlayersArrow()
        {
            foreach (var p in m_DataTable.HumanPlayers.Values)
            {
                Metegol.HumanPlayer.HumanPlayer player = p as Metegol.HumanPlayer.HumanPlayer;
                if (player != null)
                {
                    int controllerIndex = (int)player.Controller;
                    if (m_Camera3D != null)
                    {
                        Vector3 camToControllable = m_Camera3D.WorldToScreenPoint(player.Controllable.Transform.position);
                        Vector3 centredPosition = camToControllable;

                        // This maps screen pixels to a centre-origin space doubled in size. x goes
                        // from -W to W and y from -H to H, so the screen centre becomes (0, 0).
                        centredPosition.y = centredPosition.y * 2f - Screen.height;
                        centredPosition.x = centredPosition.x * 2f - Screen.width;
                        Vector3 right = new Vector3(1f, 0.0f, 0.0f).NormalizedSafe();
                        Vector3 direction = centredPosition.NormalizedSafe();
                        float baseAngle = Vector3.Angle(right, direction);
                        // Vector3.Angle returns 0..180°, so the sign of y picks the half-plane. A
                        // target below the centre gets a negative rotation.
                        Vector3 angles = new Vector3(0.0f, 0.0f, centredPosition.y > 0f ? baseAngle : -baseAngle);

                        Vector3 arrowPosition = Vector3.zero;

                        // The four calls test the ray from the centre against the four sides of
                        // the screen rectangle inset by m_ScreenRectOffset. Each hit overwrites
                        // arrowPosition, so the last side hit wins. If nothing is hit, the arrow
                        // stays at the origin.
                        SetIntersectionPoint(centredPosition, new Vector2(Screen.width-m_ScreenRectOffset, Screen.height - m_ScreenRectOffset), new Vector2(Screen.width - m_ScreenRectOffset, -Screen.height + m_ScreenRectOffset), ref arrowPosition);
                        SetIntersectionPoint(centredPosition, new Vector2(-Screen.width + m_ScreenRectOffset, Screen.height - m_ScreenRectOffset), new Vector2(-Screen.width + m_ScreenRectOffset, -Screen.height + m_ScreenRectOffset),ref arrowPosition);
                        SetIntersectionPoint(centredPosition, new Vector2(-Screen.width + m_ScreenRectOffset, Screen.height - m_ScreenRectOffset), new Vector2(Screen.width - m_ScreenRectOffset, Screen.height - m_ScreenRectOffset), ref arrowPosition);
                        SetIntersectionPoint(centredPosition, new Vector2(-Screen.width + m_ScreenRectOffset, -Screen.height + m_ScreenRectOffset), new Vector2(Screen.width - m_ScreenRectOffset, -Screen.height + m_ScreenRectOffset), ref arrowPosition);

                        // controllerIndex must be below 8, the size of the arrow arrays, and the
                        // arrow must have been found in InitializeArrows.
                        m_ArrowStroke[controllerIndex].transform.position = arrowPosition;
                        m_ArrowStroke[controllerIndex].transform.rotation = Quaternion.Euler(angles);
                        // The -1 x scale mirrors both sprites horizontally, and the rotation above
                        // is applied on top of it.
                        m_ArrowStroke[controllerIndex].scale=new Vector3(-1.0f, 1.0f, 1.0f);
                        m_OutOfScreenArrow[controllerIndex].scale = new Vector3(-1.0f, 1.0f, 1.0f);

                        float alpha = 0.0f;
                        // The arrow is invisible (alpha 0) while the player is on screen and fades
                        // in with distance past the edge. For example, 90 px left of the screen
                        // gives 0.5, and from 180 px on the alpha reaches or exceeds 1. Horizontal
                        // distance is checked first; vertical distance only counts when x is on
                        // screen.
                        if (camToControllable.x < 0 || camToControllable.x > Screen.width)
                        {
                            alpha = (camToControllable.x) < 0 ? -(camToControllable.x / GuiInGameHUD_Metegol.c_ArrowFadeLimit) : (camToControllable.x > Screen.width ? ((camToControllable.x - Screen.width) / c_ArrowFadeLimit) : 0.0f);
                        }
                        else if (camToControllable.y < 0 || camToControllable.y > m_ScreenHeightForArrow)
                        {
                            alpha = (camToControllable.y) < 0 ? -(camToControllable.y / GuiInGameHUD_Metegol.c_ArrowFadeLimit) : (camToControllable.y > m_ScreenHeightForArrow ? ((camToControllable.y - m_ScreenHeightForArrow) / c_ArrowFadeLimit) : 0.0f);
                        }                        

                        m_OutOfScreenArrow[controllerIndex].color = new Color(player.PlayerColor.r, player.PlayerColor.g, player.PlayerColor.b, alpha);
                        m_ArrowStroke[controllerIndex].color = new Color(1.0f, 1.0f, 1.0f, alpha);                      
                    }
                }
            }
        }
               
        public override void Update()
        {
            base.Update();
            
            UpdateTimer();

            UpdateRounds(0);
            UpdateRounds(1);

            UpdateGauge(0);
            UpdateGauge(1);
            CheckForGlows();
            UpdatePlayersArrow();

            UpdateInGameHUD();

            if (m_IsWaitingTimeOut)
            {
                UpdateTimeOut();
            }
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
            if (m_ScreenPrefab != null)
            {
                m_ScreenPrefab.transform.position += new Vector3(0, -2.2f, 5f);
            }
            // This multiplies on every call, so the arrow inset becomes 70 × m_ScaleModifier
            // pixels. A second call would compound the factor.
            m_ScreenRectOffset *= m_ScaleModifier;
        }

        public override void ResetHUD(bool keepRound)
        {
            base.ResetHUD(keepRound);
            InitGUI();
        }

        #region Coroutines
        private IEnumerator GoldGoalEvent()
        {
            m_GoldGoalPrefab.SetActive(true);
            m_GoldGoalPrefab.animation.Play("Take 001");
            yield return new WaitForEndOfFrame();
        }

        private IEnumerator BlinkGlowForUpGauge(int teamId)
        {
            // The glow fades in over 0.5 s and back out by c_BlinkTime (1 s). When glow is off,
            // the coroutine only waits one frame.
            if (m_PlayGlowOnEnergyBar)
            {
                m_GlowProgress[teamId].renderer.enabled = true;
                float currTime = 0.0f;
                float halfBlinkTime = 0.5f;
                while (currTime < halfBlinkTime)
                {
                    currTime += Time.deltaTime;
                    float alpha = currTime / halfBlinkTime;
                    m_GlowProgress[teamId].color = new Color(1.0f, 1.0f, 1.0f, alpha);
                    yield return new WaitForEndOfFrame();
                }
                while (currTime < c_BlinkTime)
                {
                    currTime += Time.deltaTime;
                    float alpha = 1.0f - (currTime - halfBlinkTime) / halfBlinkTime;
                    m_GlowProgress[teamId].color = new Color(1.0f, 1.0f, 1.0f, alpha);
                    yield return new WaitForEndOfFrame();
                }
                m_GlowProgress[teamId].renderer.enabled = false;
            }
            else
            {
                yield return new WaitForEndOfFrame();
            }
        }

        private IEnumerator SmoothGauge(tk2dSprite sprite, float final, int teamId)
        {
            m_IsSmoothingGauge = true;
            float currTime = 0.0f;
            float GaugeTeamId = m_Gauge[teamId];
            Vector3 lightningPos = m_LightningProgress[teamId].transform.localPosition;

            Vector3 beginPos = m_Origin[teamId] + new Vector3(m_EnergyWidth[teamId] * GaugeTeamId, 0.0f, 0.0f);
            Vector3 finalPos = beginPos + new Vector3(m_EnergyWidth[teamId] * (final - GaugeTeamId), 0.0f, 0.0f);
            if (sprite != null)
            {
                sprite.color = c_BarColor[0];
                while (currTime < GuiInGameHUD_Metegol.c_SmoothTime)
                {
                    currTime += Time.deltaTime;

                    // The target is re-read every frame, so gauge changes during the 0.35 s are
                    // followed rather than frozen at the value passed in.
                    float currentGauge = m_DataTable.Teams[teamId].SpecialSkillGauge;
                    finalPos = beginPos + new Vector3(m_EnergyWidth[teamId] * (currentGauge - GaugeTeamId), 0.0f, 0.0f);
                    Vector3 p = Vector3.Slerp(beginPos, finalPos, currTime / GuiInGameHUD_Metegol.c_SmoothTime);
                    sprite.transform.localPosition = p;

                    if (m_PlayGlowOnEnergyBar)
                    {
                        Vector3 glowPos = m_GlowProgress[teamId].transform.localPosition;
                        m_GlowProgress[teamId].transform.localPosition = new Vector3(p.x, glowPos.y, glowPos.z);
                        m_LightningProgress[teamId].transform.localPosition = new Vector3(p.x, lightningPos.y, lightningPos.z);
                        // The lightning alpha is the cached gauge plus 0.2. For example, a gauge
                        // of 0.5 gives an alpha of 0.7.
                        m_LightningProgress[teamId].color = new Color(1.0f, 1.0f, 1.0f, m_Gauge[teamId] + m_GoldGoalAnimFirstDuration);
                    }

                    yield return new WaitForEndOfFrame();
                }
            }
            m_IsSmoothingGauge = false;
        }

        private IEnumerator EventGoal()
        {
            m_GoalAnimationEnded = false;
            float time = 0.0f;
            // Goal() has already written the new score into m_ScoreTextMesh but not into
            // m_GoalScore, so the side whose texts differ is the side that scored. For example, a
            // left score of "2" on the HUD and "1" on the overlay gives index 0.
            int index = m_GoalScore[0].text != m_ScoreTextMesh[0].text ? 0 : 1;
            // This is the other side. Its overlay number is refreshed at once without animation,
            // so both numbers are current once the scorer's text is swapped.
            int goalReceiverIndex = index == 0 ? 1 : 0;

            //Increment score in GoalScore TextMesh
            SetText(m_GoalScore[goalReceiverIndex], m_DataTable.TeamsScore[goalReceiverIndex].ToString());

            Vector3 originalScale = m_GoalScore[index].scale;
            SetTextMeshColor(m_GoalScore[0], new Color(1.0f, 1.0f, 1.0f, 1.0f));
            SetTextMeshColor(m_GoalScore[1], new Color(1.0f, 1.0f, 1.0f, 1.0f));
            SetTextMeshColor(m_GoalSeparationText, new Color(1.0f, 1.0f, 1.0f, 1.0f));
            m_GoalBackground.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

            yield return new WaitForSeconds(m_GoldGoalAnimFirstDuration);
            while (time < m_GoalGrowTime)
            {
                // While pause layer Layer3 is active, time does not advance, so the grow, shrink
                // and fade freeze in place and resume after the pause.
                if (!m_PauseManager.IsLayerPaused(PauseManager.ELayer.Game))
                    time += Time.deltaTime;
                Vector3 v = Vector3.Slerp(originalScale, m_GoalGrowScaleMax, time / m_GoalGrowTime);
                m_GoalScore[index].scale = v;
                m_GoalScore[index].Commit();
                yield return new WaitForEndOfFrame();
            }
            // The new score is swapped in at the peak of the grow, while the number is at its
            // largest (scale 1.2). maxChars is then set to the new length so that a second digit,
            // as in "9" to "10", is not cut off.
            m_GoalScore[index].text = m_ScoreTextMesh[index].text;
            m_GoalScore[index].maxChars = m_GoalScore[index].text.Length;
            m_GoalScore[index].Commit();

            time = 0.0f;
            while (time < m_GoalGrowTime)
            {
                if (!m_PauseManager.IsLayerPaused(PauseManager.ELayer.Game))
                    time += Time.deltaTime;
                Vector3 v = Vector3.Slerp(m_GoalGrowScaleMax, originalScale, time / m_GoalGrowTime);
                m_GoalScore[index].scale = v;
                m_GoalScore[index].Commit();
                yield return new WaitForEndOfFrame();
            }

            // The result stays on screen for 1.5 s, then everything fades out over 1 s.
            // WaitBeforeEoR waits for this fade to reach zero alpha.
            yield return new WaitForSeconds(1.5f);
            time = 0;
            float end = 1.0f;
            while (time < end)
            {
                if (!m_PauseManager.IsLayerPaused(PauseManager.ELayer.Game))
                    time += Time.deltaTime;
                Color c = new Color(1.0f, 1.0f, 1.0f, 1.0f - (time / end));
                SetTextMeshColor(m_GoalScore[0], c);
                SetTextMeshColor(m_GoalScore[1], c);
                SetTextMeshColor(m_GoalSeparationText, c);
                m_GoalBackground.color = c;
                yield return new WaitForEndOfFrame();
            }

            m_GoalAnimationEnded = true;

            yield return new WaitForEndOfFrame();
        }

        private IEnumerator AnimateEnergyBarMinimal(int teamId)
        {
            float t = 0.0f;
            bool fromAToB = false;
            Color a = c_BarColor[(int)EBarState.NotInUse];
            Color b = c_BarColor[(int)EBarState.InUseA];
            float alpha = c_GlowAlphaMin;
            int glowSens = 1;
            bool firstPass = true;

            ActivateSpecialSkillTextForGlow(teamId);
            m_AnimatingBar[teamId] = true;

            // The loop is driven by the cached m_Gauge, which UpdateGauge refreshes every frame.
            // The animation ends when the skill has drained to zero.
            while (m_Gauge[teamId] > 0)
            {
                UpdateTextGlow(teamId, ref alpha, ref glowSens, ref firstPass);
                UpdateBarColorFading(teamId, ref t, ref fromAToB, ref a, ref b);

                // While the gauge is below 1 (draining during use), the bar is placed directly
                // each frame, because SmoothGauge does not run while the skill is enabled.
                if (m_Gauge[teamId] < 1.0f)
                {
                    UpdateBarPosition(teamId);
                }

                yield return new WaitForEndOfFrame();
            }

            // Final placement at the drained value before the bar returns to its idle colour.
            UpdateBarPosition(teamId);

            m_Energy[teamId].color = c_BarColor[(int)EBarState.NotInUse];

            DeactivateSpecialSkillText(teamId);
            m_AnimatingBar[teamId] = false;

            yield return null;
        }

        private void ActivateSpecialSkillTextForGlow(int teamId)
        {
            m_SpecialSkillButton[teamId].spriteId = m_SpecialSkillButton[teamId].GetSpriteIdByName("Footer_Legend_Y");
            SetSpecialSkillNameFromCurrentPlayer(teamId);
            m_SpecialSkillText[teamId].gameObject.SetActive(true);
            m_SpecialSkillButton[teamId].gameObject.SetActive(true);
            // The button legend is hidden when no human player is in the team.
            if (!m_GuiManager.IsAnyPlayerInTeam(teamId))
            {
                m_SpecialSkillButton[teamId].gameObject.SetActive(false);
            }
            m_SpecialSkillButtonGlow[teamId].renderer.enabled = false;
        }

        private void DeactivateSpecialSkillText(int teamId)
        {
            m_SpecialSkillText[teamId].gameObject.SetActive(false);
        }

        private void UpdateBarColorFading(int teamId, ref float t, ref bool fromAToB, 
            ref Color a, ref Color b)
        {
            // At 2.78 per second each colour leg lasts about 0.36 s. The first leg fades NotInUse
            // to InUseA, then the bar alternates InUseA→InUseB, InUseB→InUseA. It freezes while
            // Layer3 is paused.
            if(!m_PauseManager.IsLayerPaused(PauseManager.ELayer.Game))
                t += Time.smoothDeltaTime * 2.78f;
            
            if (t >= 1.0f)
            {
                t = 0.0f;
                a = c_BarColor[(int)EBarState.InUseA];
                b = c_BarColor[(int)EBarState.InUseB];
                fromAToB = !fromAToB;
                if (!fromAToB)
                {
                    Color aux = a;
                    a = b;
                    b = aux;
                }
            }
            m_Energy[teamId].color = Color.Lerp(a, b, t);
        }

        private void UpdateTextGlow(int teamId, ref float alpha, ref int glowSens, ref bool firstPass)
        {
            // alpha ping-pongs between 0.25 and 1.0. At 1.7 per second each leg takes 0.75 / 1.7 ≈
            // 0.44 s.
            alpha += Time.deltaTime * c_GlowAnimationSpeed * glowSens;
            alpha = Mathf.Clamp(alpha, c_GlowAlphaMin, c_GlowAlphaMax);
            if (alpha >= c_GlowAlphaMax)
            {
                glowSens = -1;
            }
            else if (alpha <= c_GlowAlphaMin)
            {
                glowSens = 1;
            }

            // The button sprite is chosen once, on the first frame the skill is enabled. Before
            // that, the skill name is refreshed every frame to follow whoever holds the ball.
            if (m_DataTable.Teams[teamId].SpecialSkillEnabled)
            {
                if (firstPass)
                {
                    firstPass = false;
                    string name = GetSpecialSkillButtonName(teamId);
                    if (!string.IsNullOrEmpty(name))
                    {
                        m_SpecialSkillButton[teamId].spriteId = m_SpecialSkillButton[teamId].GetSpriteIdByName(name);
                        if (name == "Footer_Legend_Y")
                        {
                            m_SpecialSkillButton[teamId].gameObject.SetActive(false);
                        }
                    }
                }
            }
            else
            {
                SetSpecialSkillNameFromCurrentPlayer(teamId);
            }
        }

        private void UpdateBarPosition(int teamId)
        {
            float energy = m_DataTable.Teams[teamId].SpecialSkillGauge;
            Vector3 t = m_Origin[teamId] + new Vector3(m_EnergyWidth[teamId] * energy, 0.0f, 0.0f);
            m_Energy[teamId].transform.localPosition = t;
        }
        #endregion

        public override int[] GetScores()
        {
            // This returns the table's own array. Changes made by the caller affect the live
            // scores.
            return m_DataTable.TeamsScore;
        }

        public override int SetRounds(int team, int val)
        {
            // This returns the value just assigned.
            return m_DataTable.Teams[team].AchievedRounds = val;
        }

        /// <summary>
        /// This stores the caller's array by reference, not a copy.
        /// </summary>
        public override void SetScores(int[] scores)
        {
            m_DataTable.TeamsScore = scores;
        }

        public bool GoalAnimationEnded
        {
            get { return m_GoalAnimationEnded; }
        }


        public Metegol.DataTable GetDataTable
        {
            get { return m_DataTable; }
        }
    }
}
