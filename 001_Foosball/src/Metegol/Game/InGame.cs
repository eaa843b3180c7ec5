/*
 * Drives the main in-match state of a foosball game. On Enter it wires singleton managers, actors,
 * camera, AI, human players, rules and event handlers in a fixed order, resets the ball, and
 * starts play after either a cutscene or a screen fade. Each frame it updates human players and a
 * set of actor controllers, and it holds back additions and removals to that set until LateUpdate.
 * Match flow runs through notifier events: goal, out-of-field and foul handlers stop the rules and
 * clock, placement handlers count confirmations until two arrive, and a timed fade-out then sends
 * a restart event that re-enables the rules and restarts the clock. One paused flag, set through
 * the pause manager, gates all three update loops, and OnGUI draws debug controls.
 */
using System.Collections.Generic;
using MelvoNia.HumanPlayer;
using UnityEngine;
using JalbeVio;
using JalbeVio.Pause;
using JalbeVio.Sound;
using System.Collections;
using CameraManager = Sports.Camera.CameraManager;
using AiManager = Sports.Ai.AiManager;
using EEvent = MelvoNia.Constants.Event.EEvent;
using EZoomAction = MelvoNia.Constants.Event.EZoomAction;
using Sports.Game;
using Metegol.Observation;
using Sports.Observation;
using Gui;
using Sports.Actor;
using System;
using Sports.HumanPlayer;
using Metegol.Avatar;
using MelvoNia.Constants;
using Metegol.Rules;
using Sports;
using Metegol.Team;
using Metegol.Ai;

namespace Metegol.Game
{
    using Camera = UnityEngine.Camera;
    /// <summary>
    /// The INGAME state is the main state of FSM_Game. it is supposed to handle 
    /// the entire gameplay, delegating some tasks to substates
    /// </summary>
    public class InGame : GameState, IPausable, IObjectObserver<ActorChangeOwnerEvent>
    {
        // Manager Singletons
        private PauseManager m_PauseManager;
        private NotifierManager m_NotifierManager;
        private CoroutineManager m_CoroutineManager;
        private SoundManager m_SoundManager;

        // Temporary pending GameMaster refactoring
        private MelvoNia.View.Game m_Master;

        // DataTable for quick access to game related data elements
        private DataTable m_DataTable = null;

        // Managers
        private CameraManager m_CameraManager = null;
        private AiManager m_AiManager = null;
        private RulesManager m_RulesManager = null;
        private IGameFactory m_GameFactory = null;

        /// <summary>
        /// Actors whose ActorUpdate, ActorFixedUpdate and ActorLateUpdate this state calls.
        /// InitializeActors fills it with the ball and every non-null avatar. After that it changes
        /// only in LateUpdate, from the two pending sets below, so it is never modified while a
        /// loop is walking it.
        /// </summary>
        private HashSet<IActorBase> m_ActCtrlsToUpdate;
        /// <summary>
        /// Actors queued to rejoin the update set. ProceedOwnerChange fills it when an actor is
        /// removed from a controller.
        /// </summary>
        private HashSet<IActorBase> m_ActCtrlsAddingToUpdate;
        /// <summary>
        /// Actors queued to leave the update set. ProceedOwnerChange fills it when an actor is
        /// added to a controller. LateUpdate applies these removals before the additions, so an
        /// actor queued in both sets ends up in the update set.
        /// </summary>
        private HashSet<IActorBase> m_ActCtrlsRemingFrUpdate;

        /// <summary>
        /// Human players built by the game factory in InitializeControllers. They start disabled
        /// and are enabled when StartGame runs.
        /// </summary>
        private List<IHumanPlayer<IAvatar>> m_HumanPlayers;

        private MelvoNia.Constants.Game.ECutscene m_CutScene = MelvoNia.Constants.Game.ECutscene.Count; // No cutscene by default

        private bool m_IsPaused = false; // Pausing/Resuming manually the game - there is no other mechanism in place

        /// <summary>
        /// ElapsedTime in the data table grows only while this is true. Action_Restarted sets it
        /// once play resumes; launching, goals, outs, fouls and the start of the end game clear it.
        /// </summary>
        private bool m_IncreaseTime = false;

        /// <summary>
        /// Counts placement confirmations after a stoppage. The restart sequence fires when it
        /// reaches 2, and it then goes back to 0. It is also zeroed whenever a new stoppage or
        /// launch begins, so confirmations from an earlier stoppage do not carry over.
        /// </summary>
        private int m_ActionRestartSemaphore = 0;

        private bool m_DisplayDebugAlert = false;

        private bool m_StoryMode = false;

        private ScreenFader m_ScreenFader;
        /// <summary>
        /// True from the moment EndAction starts a fade-in until EndFadeOut runs. While it is set,
        /// the placement handlers fade back out before restarting instead of restarting at once.
        /// </summary>
        private bool m_FadedIn = false;
        /// <summary>
        /// Set by EndFadeOut. Update then counts m_FadeOutTimer up and, after more than 0.5
        /// seconds, clears this flag and sends the restart event chosen by m_IsKickOff.
        /// </summary>
        private bool m_FadedOut = false;
        /// <summary>
        /// Records whether the last completed placement was a kick-off, so the delayed restart in
        /// Update sends KickOff_Restart rather than Action_Restart.
        /// </summary>
        private bool m_IsKickOff = false;
        private float m_FadeOutTimer = 0f;

        /// <summary>
        /// Team index passed from LaunchNextRound to TeleportThemAll across the fade coroutine,
        /// because that fader callback takes no arguments. It is -1 when no round change is
        /// pending.
        /// </summary>
        private int m_KickingOffTeam = -1;

        /// <summary>
        /// Constructor of the InGame state
        /// </summary>
        /// <param name="cutscene">cutscene to start before the game, Count for none</param>
        /// <param name="storyMode">whether the game is played in story mode</param>
        public InGame(MelvoNia.Constants.Game.ECutscene cutscene, bool storyMode)
        {
            m_CutScene = cutscene;
            m_StoryMode = storyMode;
        }

        #region AGameState Methods

        /// <summary>
        /// The initialisation order matters. InitializeManagers fetches the data table and factory
        /// that every later step reads. The camera must exist before InitializeControllers asks it
        /// for a forward direction. Rules and event handlers must be in place before LaunchGame
        /// disables a rule and before the opening cutscene or fade can reach StartGame.
        /// </summary>
        public override void Enter()
        {
            base.Enter();
            InitializeManagers();
            InitializeActors();
            InitializeCamera();
            InitializeAI();
            InitializeControllers();
            InitializeRules();
            InitializeEvents();

            Register(PauseManager.ELayer.Game);
            Register(PauseManager.ELayer.GUI);

            LaunchGame();

            // +++ HUD +++
            m_Master.m_MetegolInGameHUD = new GuiInGameHUD_Metegol(m_GameFSM);
            m_GuiManager.GetGuiFSM.ActivateState(m_Master.m_MetegolInGameHUD);

            // With a cutscene, EEvent.StartGame travels as an argument of the Cutscene event, and
            // StartGame is the handler registered for that event. Without a cutscene, a screen
            // fade-out calls LaunchGameAfterFade when it completes.
            if (m_CutScene != MelvoNia.Constants.Game.ECutscene.Count)
            {
                m_NotifierManager.SendEvent(EEvent.Cutscene, m_CutScene, true, EEvent.StartGame);
            }
            else
            {
                ScreenFader.Instance.StartFade(ScreenFader.EFade.FadeOut, new ScreenFader.Callback(LaunchGameAfterFade));
            }
        }

        /// <summary>
        /// Fade callback for the start without a cutscene. It runs StartGame, which activates the
        /// ball and sends the kick-off, then enables every human player.
        /// </summary>
        private void LaunchGameAfterFade()
        {
            StartGame(null);

            foreach (var player in m_HumanPlayers)
            {
                player.Enabled = true;
            }
        }

        /// <summary>
        /// Tears down roughly in reverse order of Enter: it leaves the pause manager, drops all
        /// camera states, unregisters every handler registered in InitializeEvents, then clears the
        /// rules.
        /// </summary>
        public override void Exit()
        {
            Unregister();
            ShutdownCamera();
            ShutdownEvents();
            ShutdownRules();
            base.Exit();
        }

        public override void Update()
        {
            if (!m_IsPaused)
            {
                base.Update();
                UpdatePlayers();
                // Checked again because Pause may have been called while players updated, which
                // sets the flag mid-frame. In that case actors and the clock skip this frame.
                if (!m_IsPaused)
                {
                    UpdateActors();
                    if (m_IncreaseTime)
                        m_DataTable.ElapsedTime += UnityEngine.Time.deltaTime;
                }
                // Review : Fade quick'n dirty
                if (m_FadedOut)
                {
                    // At 60 frames per second the timer passes 0.5 after about 31 frames. The
                    // restart event is sent only once, because m_FadedOut is cleared before
                    // sending.
                    m_FadeOutTimer += UnityEngine.Time.deltaTime;
                    if (m_FadeOutTimer > 0.5f)
                    {
                        m_FadedOut = false;
                        if (m_IsKickOff)
                        {
                            m_NotifierManager.SendEvent(EEvent.KickOff_Restart, null);
                        }
                        else
                        {
                            m_NotifierManager.SendEvent(EEvent.Action_Restart, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Physics-step update for the same actor set, skipped entirely while paused.
        /// </summary>
        public override void FixedUpdate()
        {
            if (!m_IsPaused)
            {
                base.FixedUpdate();
                foreach (var actor in m_ActCtrlsToUpdate)
                {
                    actor.ActorFixedUpdate();
                }
            }
        }

        /// <summary>
        /// After every actor's late update, the pending owner changes are applied here. Changing
        /// m_ActCtrlsToUpdate inside one of its own foreach loops would throw
        /// InvalidOperationException, which is why ProceedOwnerChange only queues them.
        /// </summary>
        public override void LateUpdate()
        {
            if (!m_IsPaused)
            {
                base.LateUpdate();

                foreach (var actor in m_ActCtrlsToUpdate)
                {
                    actor.ActorLateUpdate();
                }

                foreach (var actor in m_ActCtrlsRemingFrUpdate)
                {
                    m_ActCtrlsToUpdate.Remove(actor);
                }

                m_ActCtrlsRemingFrUpdate.Clear();

                foreach (var actor in m_ActCtrlsAddingToUpdate)
                {
                    m_ActCtrlsToUpdate.Add(actor);
                }

                m_ActCtrlsAddingToUpdate.Clear();
            }
        }

        public override void OnDelete()
        {
            base.OnDelete();
        }

        /// <summary>
        /// Builds the IMGUI debug overlay inside one vertical group as wide as the screen. Each
        /// panel appears only when its debug flag is on, while the reset row and the KickGUI row
        /// are always drawn.
        /// </summary>
        public override void OnGUI()
        {
            GUILayout.BeginVertical(GUILayout.Width(Screen.width));

            // AI
            if (DebugComponent_AI.DisplayAiInterface)
            {
                DisplayAiEnabler();
            }

            if (DebugComponent_AI.DisplayAiDebug)
            {
                DisplayAiDebug();
            }

            // Rules
            if (DebugComponent_Rules.DisplayDebugRules)
            {
                DisplayDebugRules();
            }

            // Display avatar states
            if (DebugComponent_Actor.DisplayAvatarDebug)
            {
                DisplayAvatarDebug();
            }

            // Display Camera state
            if (DebugComponent_Camera.DisplayCameraDebug)
            {
                DisplayCameraDebug();
            }

            DisplayReset();

            DisplayKickGUI();

            GUILayout.EndVertical();
        }

        /// <summary>
        /// Gizmos are drawn only in play mode, and only the camera and AI debug panels produce
        /// gizmo output.
        /// </summary>
        public override void OnDrawGizmos()
        {
            if (!Application.isPlaying)
                return;
            // Draw Gizmos

            // Camera
            if (DebugComponent_Camera.DisplayCameraDebug)
            {
                DrawCameraDebug();
            }

            // AI
            if (DebugComponent_AI.DisplayAiDebug)
            {
                DrawAiDebug();
            }
        }

        #endregion

        #region Game Start

        /// <summary>
        /// Resets the match for the opening kick-off. Catching is switched off, any held ball is
        /// dropped and avatars are reset, and the goalkeeper receives the ball through a forced
        /// teleport to the goal position. Special-skill gauges are reset for teams with the skill
        /// enabled, and the clock and placement counter are zeroed.
        /// </summary>
        private void LaunchGame()
        {
            // Disable catch of the ball
            m_RulesManager.DisableRule("CatchBall");

            //initialize ball stuff
            ClearBall(Vector3.zero);

            // Looking at a point one unit behind along world Z turns the goalkeeper to face the
            // negative Z direction.
            m_DataTable.GoalKeeper.Transform.LookAt(m_DataTable.GoalKeeper.Position - Vector3.forward);

            m_NotifierManager.ForceSendEvent(MelvoNia.Constants.Game.EBallEvent.TeleportTo, m_DataTable.Goal.Position, m_DataTable.GoalKeeper);

            ResetTeamsSpecialSkillGauge();

            m_DataTable.ElapsedTime = 0.0f;
            m_ActionRestartSemaphore = 0;
            m_IncreaseTime = false;
        }

        /// <summary>
        /// Public entry for a new round. It does the same reset as LaunchGame, and also re-enables
        /// GameRule, clears both scores and the golden-goal flag, hides the cursor, and runs
        /// FadeNextRound, which sends the kick-off for kickingOffTeam from inside the fade.
        /// </summary>
        public void LaunchNextRound(int kickingOffTeam)
        {
            // Disable catch of the ball
            m_RulesManager.DisableRule("CatchBall");
            m_RulesManager.EnableRule("GameRule");

            // Reset Scores
            m_DataTable.GoldGoal = false;
            m_DataTable.TeamsScore[0] = 0;
            m_DataTable.TeamsScore[1] = 0;

            //initialize ball stuff
            ClearBall(Vector3.zero);

            m_DataTable.GoalKeeper.Transform.LookAt(m_DataTable.GoalKeeper.Position - Vector3.forward);

            m_NotifierManager.ForceSendEvent(MelvoNia.Constants.Game.EBallEvent.TeleportTo, m_DataTable.Goal.Position, m_DataTable.GoalKeeper);

            ResetTeamsSpecialSkillGauge();

            m_DataTable.ElapsedTime = 0.0f;
            m_ActionRestartSemaphore = 0;
            m_IncreaseTime = false;

            MelvoNia.Main.ShowCursor(false);
            m_CoroutineManager.StartCoroutine(FadeNextRound(kickingOffTeam), this, false);
        }

        /// <summary>
        /// If an avatar holds the ball, its actions are cancelled, the give-ball sound plays and a
        /// DropFromEvent is sent for it. Every avatar is then reset, whether or not the ball was
        /// held.
        /// </summary>
        private void ClearBall(Vector3 ballPosition)
        {
            if (m_DataTable.BallHolder != null)
            {
                m_DataTable.BallHolder.CancelAllActions();
                m_DataTable.BallHolder.GiveBallSound();
                m_NotifierManager.SendEvent(MelvoNia.Constants.Game.EBallEvent.DropFromEvent, m_DataTable.BallHolder);
            }

            ResetAvatars();
        }

        private void ResetAvatars()
        {
            foreach (var avatar in m_DataTable.Avatars)
            {
                avatar.Reset();
            }
        }

        /// <summary>
        /// Only teams with the special skill enabled have their gauge reset.
        /// </summary>
        private void ResetTeamsSpecialSkillGauge()
        {
            foreach (var team in m_DataTable.Teams)
            {
                if (team.IsSpecialSkillEnabled())
                {
                    team.ResetSpecialSkillGauge();
                }
            }
        }

        /// <summary>
        /// Handler for EEvent.StartGame, also called directly after the opening fade. The home team
        /// kicks off, so Teams[0].IsAtHome false gives team 1, before TweakKickingOffTeam may swap
        /// it in story mode. The ball object is activated, and human players are enabled after the
        /// KickOff event is sent.
        /// </summary>
        private void StartGame(object[] args)
        {
            // Ball placement
            int kickingOffTeam = m_DataTable.Teams[0].IsAtHome == true ? 0 : 1;

            m_DataTable.Ball.GameObject.SetActive(true);

            MelvoNia.Main.ShowCursor(false);

            m_NotifierManager.SendEvent(EEvent.KickOff, TweakKickingOffTeam(kickingOffTeam));

            foreach (var player in m_HumanPlayers)
            {
                player.Enabled = true;
            }
        }

        /// <summary>
        /// Handler for StartEndGame. It turns off GameRule and stops the clock, and leaves
        /// CatchBall as it is.
        /// </summary>
        private void StartEndGame(object[] args)
        {
            // Disable game rule
            m_RulesManager.DisableRule("GameRule");

            m_IncreaseTime = false;
        }

        #endregion

        #region Events' Callbacks

        /// <summary>
        /// Stops play after a goal. Both rules are disabled and the ball is dropped with avatars
        /// reset. Kick-off events, end-game events, music, camera zoom and ball teleport go on the
        /// notifier's authorized list, which Action_Restarted clears once play resumes. The camera
        /// then zooms on the ball for 2 seconds at distance 0.7.
        /// </summary>
        private void Goal_Validated(object[] args)
        {
            m_RulesManager.DisableRule("CatchBall");
            m_RulesManager.DisableRule("GameRule");

            // Ball placement
            ClearBall(Vector3.zero);

            ResetTeamsSpecialSkillGauge();

            m_NotifierManager.AddEventToAuthorizedList(EEvent.KickOff_PlacementDone);
            m_NotifierManager.AddEventToAuthorizedList(EEvent.KickOff_Restart);
            m_NotifierManager.AddEventToAuthorizedList(EEvent.StartEndGame);
            m_NotifierManager.AddEventToAuthorizedList(EEvent.EndGame);
            m_NotifierManager.AddEventToAuthorizedList(EEvent.Music_Intensify);
            m_NotifierManager.AddEventToAuthorizedList(EEvent.Camera_ZoomAt);
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Game.EBallEvent.TeleportTo);
            SendZoomAtEvent(EZoomAction.Goal, 2f, 0.7f, Vector3.zero);
            m_ActionRestartSemaphore = 0;
            m_IncreaseTime = false;
        }

        /// <summary>
        /// Handler for EEvent.OutOfField. It returns without changes when args is null. Otherwise
        /// it stops play like Goal_Validated, but it authorizes the action-restart events instead
        /// of the kick-off ones and sends no camera zoom.
        /// </summary>
        private void OutOfField_Validated(object[] args)
        {
            if (args == null)
            {
                return;
            }

            m_RulesManager.DisableRule("CatchBall");
            m_RulesManager.DisableRule("GameRule");

            // Ball placement
            ClearBall((Vector3)args[3]);

            m_NotifierManager.AddEventToAuthorizedList(EEvent.Action_PlacementDone);
            m_NotifierManager.AddEventToAuthorizedList(EEvent.Action_Restart);
            m_NotifierManager.AddEventToAuthorizedList(EEvent.StartEndGame);
            m_NotifierManager.AddEventToAuthorizedList(EEvent.EndGame);
            m_NotifierManager.AddEventToAuthorizedList(EEvent.Music_Intensify);
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Game.EBallEvent.TeleportTo);
            m_ActionRestartSemaphore = 0;
            m_IncreaseTime = false;
        }

        /// <summary>
        /// Same stoppage as OutOfField_Validated, used for a foul. A null args array is ignored.
        /// </summary>
        private void Foul_Validated(object[] args)
        {
            if (args == null)
            {
                return;
            }

            m_RulesManager.DisableRule("CatchBall");
            m_RulesManager.DisableRule("GameRule");

            // Ball placement
            ClearBall((Vector3)args[2]);

            m_NotifierManager.AddEventToAuthorizedList(EEvent.Action_PlacementDone);
            m_NotifierManager.AddEventToAuthorizedList(EEvent.Action_Restart);
            m_NotifierManager.AddEventToAuthorizedList(EEvent.StartEndGame);
            m_NotifierManager.AddEventToAuthorizedList(EEvent.EndGame);
            m_NotifierManager.AddEventToAuthorizedList(EEvent.Music_Intensify);
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Game.EBallEvent.TeleportTo);
            m_ActionRestartSemaphore = 0;
            m_IncreaseTime = false;
        }

        /// <summary>
        /// Each call adds one confirmation, and the second call triggers the restart. If the
        /// goalkeeper has lost the ball, it gets it back. Then either a 0.5 second fade-out leads
        /// to KickOff_Restart through EndFadeOut and Update, or, when no fade-in is active,
        /// KickOff_Restart is sent at once with the same args.
        /// </summary>
        private void KickOff_PlacementDone(object[] args)
        {
            m_ActionRestartSemaphore++;
            if (m_ActionRestartSemaphore >= 2)
            {
                m_ActionRestartSemaphore = 0;
                m_IsKickOff = true;

                if (!m_DataTable.GoalKeeper.HasTheBall())
                {
                    m_NotifierManager.ForceSendEvent(MelvoNia.Constants.Game.EBallEvent.TeleportTo, m_DataTable.Goal.Position, m_DataTable.GoalKeeper);
                }
                // Review : Fade quick'n dirty
                if (m_FadedIn)
                {
                    m_ScreenFader.StartFade(ScreenFader.EFade.FadeOut, 0.5f, new ScreenFader.Callback(EndFadeOut));
                }
                else
                {
                    m_NotifierManager.SendEvent(EEvent.KickOff_Restart, args);
                }

                // Random.Range with int bounds excludes the maximum, so adding 1 picks a whistle
                // number from 1 to the count. With 3 sounds, the clip name ends in _1, _2 or _3.
                int matchSoundCount = SoundConfig.GetMatchSoundCount(SoundConfig.EMatchSound.StartWhistle);
                int i = UnityEngine.Random.Range(0, matchSoundCount) + 1;
                m_SoundManager.Play(
                    SoundConfig.EMatchSound.StartWhistle + "_" + i,
                    SoundConfig.EAudioGroup.SFX,
                    PauseManager.ELayer.Game,
                    0.0f, 0.0f, 1.0f);
            }
        }

        /// <summary>
        /// args[0] says whether the placement was accepted. An accepted placement counts twice, so
        /// a single accepted call reaches 2 and restarts at once. A refused one counts once, so a
        /// second call is needed. Unlike the kick-off path, the no-fade case also goes through
        /// EndFadeOut, so the restart still waits 0.5 seconds in Update.
        /// </summary>
        private void Action_PlacementDone(object[] args)
        {
            bool placementAccepted = (bool)args[0];
            if (placementAccepted)
            {
                m_ActionRestartSemaphore++;
            }

            m_ActionRestartSemaphore++;
            if (m_ActionRestartSemaphore >= 2)
            {
                m_ActionRestartSemaphore = 0;
                m_IsKickOff = false;

                if (!m_DataTable.GoalKeeper.HasTheBall())
                {
                    m_NotifierManager.ForceSendEvent(MelvoNia.Constants.Game.EBallEvent.TeleportTo, m_DataTable.Goal.Position, m_DataTable.GoalKeeper);
                }

                // Review : Fade quick'n dirty
                if (m_FadedIn)
                {
                    m_ScreenFader.StartFade(ScreenFader.EFade.FadeOut, 0.5f, new ScreenFader.Callback(EndFadeOut));
                }
                else
                {
                    EndFadeOut();
                }
            }
        }

        /// <summary>
        /// Registered for both Action_Restart and KickOff_Restart. It re-enables catching and the
        /// game rule, and authorizes Action_Restarted and pass drops so play can resume.
        /// </summary>
        private void Action_Restart(object[] args)
        {
            m_RulesManager.EnableRule("CatchBall");
            m_RulesManager.EnableRule("GameRule");

            m_NotifierManager.AddEventToAuthorizedList(EEvent.Action_Restarted);
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Game.EBallEvent.DropFromPass);
        }

        /// <summary>
        /// Final step of a restart: it clears the notifier's authorized list and starts the match
        /// clock again.
        /// </summary>
        private void Action_Restarted(object[] args)
        {
            m_NotifierManager.ClearAuthorizedList();
            m_IncreaseTime = true;
        }

        #endregion

        /// <summary>
        /// In story mode, the StoryStartSide config file holds an entry for each field. A value
        /// equal to Right, compared without case, flips the team with 1 - kickingOffTeam, so 0
        /// becomes 1 and 1 becomes 0. Outside story mode the team is returned unchanged.
        /// </summary>
        private int TweakKickingOffTeam(int kickingOffTeam)
        {
            // Check sigil on the current field to see where the Story sigil is.
            if (m_StoryMode)
            {
                ConfigFile configFile;
                configFile = Singleton<ConfigManager>.Instance.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.StoryStartSide) as ConfigFile;
                string startingTeamEntry = configFile.GetProperty(m_DataTable.Field.FieldEnum.ToString());

                if (startingTeamEntry.ToUpperInvariant() == "Right".ToUpperInvariant())
                {
                    kickingOffTeam = 1 - kickingOffTeam;
                }
            }
            
            return kickingOffTeam;
        }

        #region Callbacks for debug

        /// <summary>
        /// Handler registered for EEvent.DebugMode. It has no body, so the event has no effect in
        /// this state.
        /// </summary>
        private void DebugMode(object[] args)
        {
        }

        /// <summary>
        /// Draws a red alert button in the bottom tenth of the screen while m_DisplayDebugAlert is
        /// true.
        /// </summary>
        private void DisplayControllerDebugMode()
        {
            GUI.color = Color.red;
            GUILayout.BeginArea(new Rect(0, Screen.height * 0.9f, Screen.width, Screen.height * 0.1f));
            if (m_DisplayDebugAlert == true)
            {
                GUILayout.BeginHorizontal(GUILayout.Height(15), GUILayout.Width(Screen.width));
                GUILayout.Button("Controller DebugMode enabled");
                GUILayout.EndHorizontal();
            }
            GUILayout.EndArea();
            GUI.color = Color.white;
        }

        #endregion

        #region Debug

        /// <summary>
        /// The left half of the bottom quarter lists one button per rule. Pressing one turns that
        /// rule's debug display on and every other rule's off. The right half then calls
        /// DisplayDebug on every ruler.
        /// </summary>
        private void DisplayDebugRules()
        {
            GUI.color = Color.white;
            GUILayout.BeginArea(new Rect(10, Screen.height * 0.75f, ((Screen.width - 20f) / 2), Screen.height * 0.25f));
            Dictionary<string, ARuler> dicRules = RulesManager.Instance.RulesListWithName();
            foreach (string key in dicRules.Keys)
            {
                if (GUILayout.Button(key))
                {
                    ((Ruler)dicRules[key]).ToggleDisplayDebug(true); 
                    foreach (string otherKey in dicRules.Keys)
                    {
                        if (otherKey != key)
                        {
                            ((Ruler)dicRules[otherKey]).ToggleDisplayDebug(false);
                        }
                    }
                }
            }
            GUILayout.EndArea();

            GUILayout.BeginArea(new Rect((Screen.width / 2f) + 10, Screen.height * 0.75f, ((Screen.width - 20f) / 2), Screen.height * 0.25f));
            foreach (Ruler ruler in dicRules.Values)
            {
                ruler.DisplayDebug();
            }
            GUILayout.EndArea();
        }

        /// <summary>
        /// The team toggles send AI_Activate with the new state and the team index. The global
        /// toggle also flips DebugComponent_AI.AiEnabled and sends -1 as the team. A failed send is
        /// logged, and Debug.Break pauses the editor. The labels between the toggles show each
        /// team's AI state name, drawn in blue while that team has the ball.
        /// </summary>
        private void DisplayAiEnabler()
        {
            GUILayout.BeginHorizontal(GUILayout.Height(20), GUILayout.Width(Screen.width));

            // AI TEAM 0 Debug
            if (m_DataTable.Teams[0].AiBrain.Enable)
            {
                if (GUILayout.Button("IA TEAM 0 ON->OFF"))
                {
                    m_NotifierManager.SendEvent(EEvent.AI_Activate, false, 0);
                }
            }
            else
            {
                if (GUILayout.Button("IA TEAM 0 OFF->ON"))
                {
                    m_NotifierManager.SendEvent(EEvent.AI_Activate, true, 0);
                }
            }

            // AI TEAM 0 Behaviors
            if (m_DataTable.Teams[0].HasTheBall())
            {
                GUI.color = Color.blue;
            }
            if (m_DataTable.Teams[0].AiBrain.CurrentState != null)
            {
                GUILayout.Label(m_DataTable.Teams[0].AiBrain.CurrentState.TypeNameClean);
            }
            GUI.color = Color.white;

            // AI Debug
            if (DebugComponent_AI.AiEnabled)
            {
                if (GUILayout.Button("IA ON->OFF"))
                {
                    DebugComponent_AI.AiEnabled = false;

                    if (!m_NotifierManager.SendEvent(EEvent.AI_Activate, false, -1))
                    {
                        JalbeVio.Logger.Log("Error", "InGame.AIEnabler failed - Unable to send EEvent.AI_Activate");
                        Debug.Break();
                    }
                }
            }
            else
            {
                if (GUILayout.Button("IA OFF->ON"))
                {
                    DebugComponent_AI.AiEnabled = true;

                    if (!m_NotifierManager.SendEvent(EEvent.AI_Activate, true, -1))
                    {
                        JalbeVio.Logger.Log("Error", "InGame.AIEnabler failed - Unable to send EEvent.AI_Activate");
                        Debug.Break();
                    }
                    
                }
            }

            // AI TEAM 1 Behaviors
            if (m_DataTable.Teams[1].HasTheBall())
            {
                GUI.color = Color.blue;
            }
            if (m_DataTable.Teams[1].AiBrain.CurrentState != null)
            {
                GUILayout.Label(m_DataTable.Teams[1].AiBrain.CurrentState.TypeNameClean);
            }
            GUI.color = Color.white;

            // AI TEAM 1 Debug
            if (m_DataTable.Teams[1].AiBrain.Enable)
            {
                if (GUILayout.Button("IA TEAM 1 ON->OFF"))
                {

                    if (!m_NotifierManager.SendEvent(EEvent.AI_Activate, false, 1))
                    {
                        JalbeVio.Logger.Log("Error", "InGame.AIEnabler failed - Unable to send EEvent.AI_Activate");
                        Debug.Break();
                    }
                }
            }
            else
            {
                if (GUILayout.Button("IA TEAM 1 OFF->ON"))
                {
                    if (!m_NotifierManager.SendEvent(EEvent.AI_Activate, true, 1))
                    {
                        JalbeVio.Logger.Log("Error", "InGame.AIEnabler failed - Unable to send EEvent.AI_Activate");
                        Debug.Break();
                    }
                }
            }

            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal(GUILayout.Height(20), GUILayout.Width(Screen.width));
            // These two buttons move a team's avatars to (0, -75, 0). They skip avatars that are
            // currently controlled and index exactly five avatars per team.
            if (GUILayout.Button("AVATARS T0 KICKER"))
            {
                for (int i = 0; i < 5; ++i)
                {
                    if (!m_DataTable.Teams[0].Avatars[i].IsControlled)
                    {
                        m_DataTable.Teams[0].Avatars[i].Transform.position = new Vector3(0, -75, 0);
                    }
                }
            }
            if (GUILayout.Button("AVATARS T1 KICKER"))
            {
                for (int i = 0; i < 5; ++i)
                {
                    if (!m_DataTable.Teams[1].Avatars[i].IsControlled)
                    {
                        m_DataTable.Teams[1].Avatars[i].Transform.position = new Vector3(0, -75, 0);
                    }
                }
            }
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal(GUILayout.Height(20), GUILayout.Width(Screen.width));
            // Moves team 0 avatars 1, 2 and 4, and team 1 avatars 1 to 4, whether controlled or
            // not.
            if (GUILayout.Button("Default AVATARS KICKER"))
            {
                for (int i = 1; i < 3; ++i)
                {
                    m_DataTable.Teams[0].Avatars[i].Transform.position = new Vector3(0, -75, 0);
                }
                m_DataTable.Teams[0].Avatars[4].Transform.position = new Vector3(0, -75, 0);

                for (int i = 1; i < 5; ++i)
                {
                    m_DataTable.Teams[1].Avatars[i].Transform.position = new Vector3(0, -75, 0);
                }
            }
            if (GUILayout.Button("Kick Avatars without Controller"))
            {
                for (int j = 0; j < 2; ++j)
                {
                    for (int i = 0; i < 5; ++i)
                    {
                        if (!m_DataTable.Teams[j].Avatars[i].IsControlled)
                        {
                            m_DataTable.Teams[j].Avatars[i].Transform.position = new Vector3(0, -75, 0);
                        }
                    }
                }
            }
            // Moves every uncontrolled avatar except index 0 of each team to (150, -75, 150).
            if (GUILayout.Button("Goal Test"))
            {
                for (int j = 0; j < m_DataTable.Teams.Length; j++)
                {
                    for (int i = 1; i < m_DataTable.Teams[j].Avatars.Length; ++i)
                    {
                        if (!m_DataTable.Teams[j].Avatars[i].IsControlled)
                        {
                            m_DataTable.Teams[j].Avatars[i].Transform.position = new Vector3(150, -75, 150);
                        }
                    }
                }
            }
            // Starts at index 1, so avatar 0 of the team stays in place.
            if (GUILayout.Button("AVATARS KICK T0 (KEEP GK)"))
            {
                for (int i = 1; i < m_DataTable.Teams[0].Avatars.Length; ++i)
                {
                    m_DataTable.Teams[0].Avatars[i].Transform.position = new Vector3(0, -75, 0);
                }
            }
            if (GUILayout.Button("AVATARS KICK T1 (KEEP GK)"))
            {
                for (int i = 1; i < m_DataTable.Teams[1].Avatars.Length; ++i)
                {
                    m_DataTable.Teams[1].Avatars[i].Transform.position = new Vector3(0, -75, 0);
                }
            }
            GUILayout.EndHorizontal();
        }

        private void DisplayCameraDebug()
        {
            if (m_CameraManager != null)
            {
                m_CameraManager.OnGUI();
            }
        }

        private void DrawCameraDebug()
        {
            if (m_CameraManager != null)
            {
                m_CameraManager.OnDrawGizmos();
            }
        }

        /// <summary>
        /// The steering button flips a debug flag. All avatars' DrawForce values are rewritten only
        /// when the first avatar's value differs from that flag, so that one avatar decides whether
        /// any update is needed.
        /// </summary>
        private void DisplayAiDebug()
        {
            GUILayout.BeginHorizontal(GUILayout.Height(20));

            if (!DebugComponent_AI.DisplayAiSteering)
            {
                if (GUILayout.Button("Draw Steerings"))
                {
                    DebugComponent_AI.DisplayAiSteering = true;
                }
            }
            else
            {
                if (GUILayout.Button("Don't Draw Steerings"))
                {
                    DebugComponent_AI.DisplayAiSteering = false;
                }
            }

            if (m_DataTable.Avatars[0].Vehicle.DrawForce != DebugComponent_AI.DisplayAiSteering)
            {
                foreach (IAvatar avatar in m_DataTable.Avatars)
                {
                    avatar.Vehicle.DrawForce = DebugComponent_AI.DisplayAiSteering;
                }
            }

            GUILayout.EndHorizontal();
            if (m_AiManager != null)
            {
                m_AiManager.OnGUI();
            }
        }

        private void DrawAiDebug()
        {
            if (m_AiManager != null)
            {
                m_AiManager.OnDrawGizmos();
            }
        }

        /// <summary>
        /// Debug row. One button makes the current ball holder prepare a pass with a null target
        /// and 0.1, then pass. When AvatarShowHasTheBall is set, a red or green label shows whether
        /// anyone holds the ball.
        /// </summary>
        private void DisplayReset()
        {
            GUILayout.BeginHorizontal(GUILayout.Height(20));
            {
                if (GUILayout.Button("Force BallHolder to pass the ball"))
                {
                    if (m_DataTable.BallHolder != null)
                    {
                        m_DataTable.BallHolder.PreparePass(null, 0.1f, false);
                        m_DataTable.BallHolder.Pass();
                    }
                }

                if (DebugComponent_Actor.AvatarShowHasTheBall)
                {
                    if (m_DataTable.BallHolder == null)
                    {
                        GUI.color = Color.red;
                        GUILayout.Label("Ball Free");
                    }
                    else
                    {
                        GUI.color = Color.green;
                        GUILayout.Label("Ball Taken");
                    }
                    GUI.color = Color.white;
                }
            }
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Button that turns off DebugComponent_GUI.DebugGUI.
        /// </summary>
        private void DisplayKickGUI()
        {
            GUILayout.BeginHorizontal(GUILayout.Height(20));
            {
                if (GUILayout.Button("KickGUI"))
                {
                    DebugComponent_GUI.DebugGUI = false;
                }
            }
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Labels each avatar with its name and current state, its next state 20 pixels lower and,
        /// if enabled, whether it has the ball. Screen y is flipped because WorldToScreenPoint
        /// measures from the bottom while GUI rects start at the top. The anchor point sits two
        /// units above the avatar.
        /// </summary>
        private void DisplayAvatarDebug()
        {
            if (m_DataTable.Avatars != null)
            {
                foreach (IAvatar avatar in m_DataTable.Avatars)
                {
                    GUI.color = Color.Lerp(Color.red, Color.yellow, 0.5f);
                    Vector3 hudPosition = Camera.main.WorldToScreenPoint(avatar.Position + (Vector3.up * 2));
                    GUI.Label(new Rect(hudPosition.x, Screen.height - hudPosition.y + 40, 250, 30), avatar.Name + " " + (avatar as AvatarDirector).CurrentStateName);
                    GUI.color = Color.white;
                    GUI.color = Color.Lerp(Color.green, Color.yellow, 0.5f);
                    hudPosition = Camera.main.WorldToScreenPoint(avatar.Position + (Vector3.up * 2));
                    GUI.Label(new Rect(hudPosition.x, Screen.height - hudPosition.y + 60, 250, 30), (avatar as AvatarDirector).NextStateName);
                    GUI.color = Color.white;
                    if (DebugComponent_Actor.AvatarShowHasTheBall)
                    {
                        GUI.Label(new Rect(hudPosition.x, Screen.height - hudPosition.y + 80, 250, 30), avatar.HasTheBall().ToString());
                    }
                }
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// Updates every non-null entry in the data table's player list, each treated as
        /// HumanPlayer&lt;IAvatar, ITeam&gt;.
        /// </summary>
        private void UpdatePlayers()
        {
            if (m_DataTable.Players != null)
            {
                foreach (HumanPlayer<IAvatar, ITeam> player in m_DataTable.Players)
                {
                    if (player != null)
                    {
                        player.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Per-frame actor update. Pending set changes from ProceedOwnerChange are not applied
        /// until LateUpdate.
        /// </summary>
        private void UpdateActors()
        {
            foreach (IActorBase actorController in m_ActCtrlsToUpdate)
            {
                actorController.ActorUpdate();
            }
        }
        #endregion

        // Review : Fade quick'n dirty
        #region Fade
        public bool IsFading { get { return m_FadedIn; }set { m_FadedIn = value; } }


        /// <summary>
        /// Coroutine that, unless the game is over, marks a fade as active and fades in over 0.5
        /// seconds, calling TeleportPlayers when done. Because m_FadedIn is now set, the next
        /// completed placement fades out before restarting.
        /// </summary>
        public IEnumerator EndAction()
        {
            if (!m_DataTable.IsGameOver())
            {
                m_FadedIn = true;
                m_ScreenFader.StartFade(ScreenFader.EFade.FadeIn, 0.5f, new ScreenFader.Callback(TeleportPlayers));
            }
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Runs a 0.5 second FadeBoth through the coroutine manager and waits for it.
        /// TeleportThemAll, the fader callback, reads the team stored here.
        /// </summary>
        private IEnumerator FadeNextRound(int kickingOffTeam)
        {
            m_KickingOffTeam = kickingOffTeam;
            yield return m_CoroutineManager.StartCoroutine(m_ScreenFader.coFader(ScreenFader.EFade.FadeBoth, 0.5f, new ScreenFader.Callback(TeleportThemAll)), this, false);
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Ends the fade phase and starts the 0.5 second delay that Update counts before sending
        /// the restart.
        /// </summary>
        private void EndFadeOut()
        {
            // Review : Fade quick'n dirty
            m_FadedIn = false;
            m_FadedOut = true;
            m_FadeOutTimer = 0.0f;
        }

        /// <summary>
        /// Only AI avatars whose current state is GoHome or EndAction are teleported. Avatars in
        /// any other state keep their positions.
        /// </summary>
        private void TeleportPlayers()
        {
            foreach (AiAvatar avatar in m_DataTable.AiAgents)
            {
                if (avatar.CurrentState is Metegol.Ai.Avatar.GoHome)
                {
                    Metegol.Ai.Avatar.GoHome goHome = avatar.CurrentState as Metegol.Ai.Avatar.GoHome;
                    goHome.Teleport();
                }
                else if (avatar.CurrentState is Metegol.Ai.Avatar.EndAction)
                {
                    Metegol.Ai.Avatar.EndAction goHome = avatar.CurrentState as Metegol.Ai.Avatar.EndAction;
                    goHome.Teleport();
                }
            }
        }

        /// <summary>
        /// Round-change callback. With catching off, it drops any held ball, sends KickOff for the
        /// stored team after the story-mode swap, teleports AI avatars, clears the stored team, and
        /// places the ball's centre one radius above the origin.
        /// </summary>
        private void TeleportThemAll()
        {
            m_RulesManager.DisableRule("CatchBall");
            if (m_DataTable.BallHolder != null)
            {
                m_DataTable.BallHolder.CancelAllActions();
                m_NotifierManager.SendEvent(MelvoNia.Constants.Game.EBallEvent.DropFromEvent, m_DataTable.BallHolder);
            }
            m_NotifierManager.SendEvent(EEvent.KickOff, TweakKickingOffTeam(m_KickingOffTeam));
            TeleportPlayers();
            m_KickingOffTeam = -1;

            m_DataTable.Ball.Transform.position = new Vector3(0f, m_DataTable.Ball.Radius, 0f);
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Gets the singleton managers, the screen fader, the data table and the game factory.
        /// Every later Initialize step reads these fields.
        /// </summary>
        private void InitializeManagers()
        {
            m_PauseManager = Singleton<PauseManager>.Instance;
            m_NotifierManager = Singleton<NotifierManager>.Instance;
            m_CoroutineManager = Singleton<CoroutineManager>.Instance;

            Singleton<SoundManager>.GetInstance(ref m_SoundManager);

            // Temporary pending GameMaster refactoring
            m_Master = m_GameMaster as MelvoNia.View.Game;

            MonoBehaviourPersistantSingleton<ScreenFader>.GetInstance(ref m_ScreenFader);

            m_DataTable = (DataTable)GameFSM.DataTable;

            m_GameFactory = (GameFSM.GameMaster as MelvoNia.View.Game).GameFactory;
        }

        /// <summary>
        /// Creates the three actor sets and puts the ball and each non-null avatar into the update
        /// set. It also registers this state as an owner-change observer on each non-null avatar,
        /// so controller changes reach ProceedOwnerChange.
        /// </summary>
        private void InitializeActors()
        {
            m_ActCtrlsToUpdate = new HashSet<IActorBase>();
            m_ActCtrlsAddingToUpdate = new HashSet<IActorBase>();
            m_ActCtrlsRemingFrUpdate = new HashSet<IActorBase>();

            m_ActCtrlsToUpdate.Add(m_DataTable.Ball);

            foreach (IAvatar avatar in m_DataTable.Avatars)
            {
                if (avatar == null)
                    continue;
                m_ActCtrlsToUpdate.Add(avatar);
            }

            foreach (IAvatar avatar in m_DataTable.Avatars)
            {
                if (avatar == null)
                    continue;
                avatar.AddChangeOwnerObserver(this);
            }
        }

        private void InitializeControllers()
        {
            m_HumanPlayers = new List<IHumanPlayer<IAvatar>>();
            m_GameFactory.ConfigurePlayers(m_HumanPlayers);

            foreach (IHumanPlayer<IAvatar> humanPlayer in m_HumanPlayers)
            {
                // Each player receives the camera's projected forward, the cross product of
                // forward and up, and world up. For example, forward (0, 0, 1) gives (-1, 0, 0) as
                // the second direction.
                Vector3 forward = m_CameraManager.ComputeCameraForwardProjected();
                humanPlayer.SetDirections(forward, Vector3.Cross(forward, Vector3.up), Vector3.up);
                // Players stay disabled until StartGame enables them after the opening fade or
                // cutscene and the kick-off event.
                humanPlayer.Enabled = false; // Review : Disabling player for "tous à leur place"
            }
        }

        /// <summary>
        /// Adds the rules manager's rules to the master's list and points every ruler in that list
        /// at this state.
        /// </summary>
        private void InitializeRules()
        {
            RulesManager.GetInstance(ref m_RulesManager);
            m_Master.Rulers.AddRange(m_RulesManager.RulesList());
            foreach (ARuler ruler in m_Master.Rulers)
            {
                ruler.GameMaster = this;
            }
        }

        /// <summary>
        /// The camera follows the ball's transform and is given the field before entering its main
        /// Metegol state with the data table.
        /// </summary>
        private void InitializeCamera()
        {
            CameraManager.GetInstance(ref m_CameraManager);
            m_CameraManager.Target = m_DataTable.Ball.Transform;
            m_CameraManager.Field = m_DataTable.Field;

            m_CameraManager.MetegolMainState(m_DataTable);
        }

        private void InitializeAI()
        {
            AiManager.GetInstance(ref m_AiManager);
            m_GameFactory.ConfigureAi(m_AiManager);
        }

        /// <summary>
        /// Each registration here has a matching UnregisterDelegate in ShutdownEvents.
        /// KickOff_Restart and Action_Restart share one handler.
        /// </summary>
        private void InitializeEvents()
        {
            m_NotifierManager.RegisterDelegate(StartGame, EEvent.StartGame);
            m_NotifierManager.RegisterDelegate(StartEndGame, EEvent.StartEndGame);
            m_NotifierManager.RegisterDelegate(Goal_Validated, EEvent.Goal_Validated);

            m_NotifierManager.RegisterDelegate(KickOff_PlacementDone, EEvent.KickOff_PlacementDone);
            m_NotifierManager.RegisterDelegate(OutOfField_Validated, EEvent.OutOfField);
            m_NotifierManager.RegisterDelegate(Action_PlacementDone, EEvent.Action_PlacementDone);
            m_NotifierManager.RegisterDelegate(Action_Restart, EEvent.Action_Restart);
            m_NotifierManager.RegisterDelegate(Action_Restart, EEvent.KickOff_Restart);
            m_NotifierManager.RegisterDelegate(Action_Restarted, EEvent.Action_Restarted);

            if (DebugComponent_Metegol.FoulActive)
            {
            }
            m_NotifierManager.RegisterDelegate(DebugMode, EEvent.DebugMode);
        }

        #endregion

        #region Shutdown

        private void ShutdownCamera()
        {
            m_CameraManager.CameraFSM.DropAll();
        }

        private void ShutdownEvents()
        {
            m_NotifierManager.UnregisterDelegate(StartGame, EEvent.StartGame);
            m_NotifierManager.UnregisterDelegate(StartEndGame, EEvent.StartEndGame);
            m_NotifierManager.UnregisterDelegate(Goal_Validated, EEvent.Goal_Validated);

            m_NotifierManager.UnregisterDelegate(KickOff_PlacementDone, EEvent.KickOff_PlacementDone);
            m_NotifierManager.UnregisterDelegate(OutOfField_Validated, EEvent.OutOfField);
            m_NotifierManager.UnregisterDelegate(Action_PlacementDone, EEvent.Action_PlacementDone);
            m_NotifierManager.UnregisterDelegate(Action_Restart, EEvent.Action_Restart);
            m_NotifierManager.UnregisterDelegate(Action_Restart, EEvent.KickOff_Restart);
            m_NotifierManager.UnregisterDelegate(Action_Restarted, EEvent.Action_Restarted);

            if (DebugComponent_Metegol.FoulActive)
            {
            }
            m_NotifierManager.UnregisterDelegate(DebugMode, EEvent.DebugMode);
        }

        private void ShutdownRules()
        {
            m_RulesManager.ClearRules();
        }

        #endregion

        /// <summary>
        /// Sends Camera_ZoomAt with its arguments in the order action, ball transform, target
        /// offset, time, distance. Nothing is sent when time is zero or negative.
        /// </summary>
        private void SendZoomAtEvent(EZoomAction action, float time, float distance, Vector3 targetOffset)
        {
            if (time > 0.0f)
            {
                List<object> evtArgs = new List<object>();
                evtArgs.Add(action);
                evtArgs.Add(m_DataTable.Ball.Transform);
                evtArgs.Add(targetOffset);
                evtArgs.Add(time);
                evtArgs.Add(distance);

                m_NotifierManager.SendEvent(EEvent.Camera_ZoomAt, evtArgs.ToArray());
            }
        }

        #region IObjectObserver implementation

        public void NotifyObserverAdded(IObjectObserver<ActorChangeOwnerEvent> objectObserver, AObservableObject<ActorChangeOwnerEvent> observableObject)
        {
        }

        public void NotifyObserverRemoved(IObjectObserver<ActorChangeOwnerEvent> objectObserver, AObservableObject<ActorChangeOwnerEvent> observableObject)
        {
        }

        /// <summary>
        /// Subscribes ProceedOwnerChange to the observable's owner-change events. The unregister
        /// method below removes the same handler.
        /// </summary>
        public void NotifyEventRegisterNeeded(AObservableObject<ActorChangeOwnerEvent> observableObject)
        {
            observableObject.RegisterToEvent(this, ProceedOwnerChange);
        }

        public void NotifyEventUnregisterNeeded(AObservableObject<ActorChangeOwnerEvent> observableObject)
        {
            observableObject.UnregisterFromEvent(this, ProceedOwnerChange);
        }

        /// <summary>
        /// An actor added to a controller is queued to leave this state's update loops, and one
        /// removed from a controller is queued to rejoin them. Other event values are ignored, and
        /// LateUpdate applies both queues.
        /// </summary>
        private void ProceedOwnerChange(AObservableObject<ActorChangeOwnerEvent> owner, ActorChangeOwnerEvent evt)
        {
            switch (evt.Value)
            {
                case ActorChangeOwnerEvent.EValue.AddedToController:
                    {
                        m_ActCtrlsRemingFrUpdate.Add(evt.TargetActor);
                        break;
                    }
                case ActorChangeOwnerEvent.EValue.RemovedFromController:
                    {
                        m_ActCtrlsAddingToUpdate.Add(evt.TargetActor);
                        break;
                    }
            }
        }

        #endregion

        #region IPausable implementation

        /// <summary>
        /// Enter calls this for the Game and GUI layers, and Exit's call to Unregister drops this
        /// object from the pause manager.
        /// </summary>
        public void Register(object layer)
        {
            m_PauseManager.RegisterObject(this, layer);
        }

        public void Unregister()
        {
            m_PauseManager.UnregisterObject(this);
        }

        /// <summary>
        /// Both layers share one flag, so pausing either layer stops Update, FixedUpdate and
        /// LateUpdate, and resuming either starts them again. Pause returns null, so Resume gets no
        /// saved state back.
        /// </summary>
        public object[] Pause(object layer)
        {
            m_IsPaused = true;
            return null;
        }

        public void Resume(object[] param, object layer)
        {
            m_IsPaused = false;
        }

        #endregion
    }
}
