#region Header
/**
 * InGame.cs
 *   Implement the GAME state in the Foosball Master.
 *
 * @version		1.1
 * @category	JalbeVio
 * @package		DP01.Game.Foosball.Game
 *
 * @date		2010/12/20
 **/
#endregion Header

namespace Foosball.Game
{

    // ========================================================================
    // CLASSES
    // ========================================================================


    #region InGame

    /**
     * This state handle the gameplay.
     **/
    public class InGame : Sports.Game.GameState, JalbeVio.Pause.IPausable, Sports.Observation.IObjectObserver<Foosball.Observation.ActorChangeOwnerEvent>
    {
        // ====================================================================
        // ATTRIBUTES
        // ====================================================================
        /// PausableMonoBehaviour
        private JalbeVio.Pause.PauseManager m_PauseManager;
        /// PausableMonoBehaviour
        private JalbeVio.NotifierManager m_NotifierManager;
        /// PausableMonoBehaviour
        private JalbeVio.CoroutineManager m_CoroutineManager;
        /// PausableMonoBehaviour
        private JalbeVio.Sound.SoundManager m_SoundManager;
        /// GameMaster
        private MelvoNia.View.Game m_Master;
        /// PausableMonoBehaviour
        private DataTable m_DataTable;
        /// PausableMonoBehaviour
        private Sports.Camera.CameraManager m_CameraManager;
        /// PausableMonoBehaviour
        private Sports.Ai.AiManager m_AiManager;
        /// PausableMonoBehaviour
        private Foosball.Rules.RulesManager m_RulesManager;
        /// Global
        private Sports.Game.IGameFactory m_GameFactory;
        /// Global
        private System.Collections.Generic.HashSet<Sports.Actor.IActorBase> m_ActCtrlsToUpdate;
        /// Global
        private System.Collections.Generic.HashSet<Sports.Actor.IActorBase> m_ActCtrlsAddingToUpdate;
        /// Global
        private System.Collections.Generic.HashSet<Sports.Actor.IActorBase> m_ActCtrlsRemingFrUpdate;
        /// Global
        private System.Collections.Generic.List<Sports.HumanPlayer.IHumanPlayer<Foosball.Avatar.IAvatar>> m_HumanPlayers;

        /// <summary>
        /// Set by Pause and cleared by Resume. While true, Update, FixedUpdate and LateUpdate skip
        /// all their work, including the match clock and the fade-out timer.
        /// </summary>
        private bool m_IsPaused;        

        /// On/Off Timer
        private bool m_IncreaseTime = false;

        /// Tells if this is the first call of an EndAction or KickOff function
        private int m_ActionRestartSemaphore;

        // LIVE DEBUG Attributes
        /// Is the Debug alert displayed
        private bool m_DisplayDebugAlert;

        /// <summary>
        /// Count marks "no cutscene". Enter compares against it to choose between sending the
        /// Cutscene event and starting the screen fade directly.
        /// </summary>
        private MelvoNia.Constants.Game.ECutscene m_CutsceneToStart = MelvoNia.Constants.Game.ECutscene.Count;
        /// <summary>
        /// Read only by TweakKickingOffTeam. When true, the kicking-off team may be mirrored
        /// according to the story start-side config file.
        /// </summary>
        private bool m_StoryMode;
        /// <summary>
        /// Fetched in InitializeManagers. Used for the fade-in started by EndAction and the
        /// fade-outs started by the placement handlers and FadeNextRound.
        /// </summary>
        private ScreenFader m_ScreenFader;

        /// <summary>
        /// Set true when EndAction starts a fade-in, and cleared by EndFadeOut. While true, the
        /// placement handlers fade the screen back out before restarting play. It can also be set
        /// directly through IsFading.
        /// </summary>
        private bool m_FadedIn = false;
        /// <summary>
        /// Set by EndFadeOut. While true, Update accumulates m_FadeOutTimer and sends the restart
        /// event once the timer passes 0.5 s, then clears the flag so the event is sent only once.
        /// </summary>
        private bool m_FadedOut = false;

        /// <summary>
        /// Chosen by the placement handler that passed its semaphore. Update reads it to send
        /// KickOff_Restart when true and Action_Restart when false.
        /// </summary>
        private bool m_IsKickOff = false;
        /// <summary>
        /// Seconds of unpaused time since EndFadeOut. It is reset to 0 there and only grows while
        /// m_FadedOut is true.
        /// </summary>
        private float m_FadeOutTimer = 0;

        /// <summary>
        /// Set true when a kick-off placement completes and cleared by Action_Restarted. While
        /// true, EndAction does not start a fade-in.
        /// </summary>
        private bool m_Placement_Done = false;

        /// <summary>
        /// -1 means no pending kick-off. FadeNextRound stores the team here for the TeleportThemAll
        /// fade callback, which reads it and puts it back to -1.
        /// </summary>
        private int m_KickingOffTeam = -1;

        // ====================================================================
        // METHODS
        // ====================================================================

        #region JalbeVio.GameState

        public InGame(MelvoNia.Constants.Game.ECutscene cutscene, bool storyMode)
        {
            // Only stores the options. All managers and data are resolved later, in Enter.
            m_CutsceneToStart = cutscene;
            m_StoryMode = storyMode;
        }

        public override void Enter()
        {
            base.Enter();

            // The order matters. InitializeManagers sets m_DataTable, m_GameFactory and m_Master,
            // which every later step reads. InitializeCamera must run before
            // InitializeControllers, because that step asks m_CameraManager for the projected
            // forward direction.
            InitializeManagers();
            InitializeActors();
            InitializeCamera();
            InitializeAI();
            InitializeControllers();
            InitializeRules();

            InitializeEvents();

            // Register itself to be pausable
            Register(JalbeVio.Pause.PauseManager.ELayer.Game);
            Register(JalbeVio.Pause.PauseManager.ELayer.Game);

            // List of functionality that must be done before entering inGame
            LaunchGame();

            // The HUD is created once, stored on the master, and reused when this state is entered
            // again.
            if (m_Master.m_FoosballingameHUD == null)
                m_Master.m_FoosballingameHUD = new Gui.GuiInGameHUD(m_GameFSM);

            m_GuiManager.GetGuiFSM.ActivateState(m_Master.m_FoosballingameHUD);

            // When a cutscene was requested, the Cutscene event is sent with EEvent.StartGame
            // among its arguments; StartGame is the handler registered for that event. Otherwise
            // the screen fades out and LaunchGameAfterFade starts the match.
            if (m_CutsceneToStart != MelvoNia.Constants.Game.ECutscene.Count)
                m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Cutscene,
                                            m_CutsceneToStart,
                                            true,
                                            MelvoNia.Constants.Event.EEvent.StartGame);
            else
                JalbeVio.MonoBehaviourPersistantSingleton<ScreenFader>.Instance.StartFade(ScreenFader.EFade.FadeOut, LaunchGameAfterFade);
        }

        /// <summary>
        /// Fade callback for the no-cutscene path. StartGame ignores its arguments, so null is
        /// passed.
        /// </summary>
        private void LaunchGameAfterFade()
        {
            StartGame(null);

            // StartGame has already enabled every human player, so this loop sets the same flag
            // again.
            foreach (Sports.HumanPlayer.IHumanPlayer<Foosball.Avatar.IAvatar> player in m_HumanPlayers)
                player.Enabled = true;
        }

        public override void Exit()
        {
            // Tears down in roughly the reverse order of Enter. The pause registration is removed,
            // camera states are dropped, event delegates are unregistered and the rules are
            // cleared, and only then does the base state exit.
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

                // Human players are updated before the actors so that their input is applied in
                // the same frame.
                UpdatePlayers();

                // The game is not over
                if (!m_IsPaused)
                {
                    UpdateActors();

                    // The clock only runs between Action_Restarted, which sets m_IncreaseTime, and
                    // the next goal, out-of-field, foul or end-game handler, which clears it.
                    if (m_IncreaseTime)
                        m_DataTable.ElapsedTime += UnityEngine.Time.deltaTime;
                }


                // Delay after EndFadeOut. Because deltaTime is summed, at 60 fps (about 0.0167 s
                // per frame) the timer passes 0.5 after about 31 frames, and one restart event is
                // sent.
                if (m_FadedOut)
                {
                    m_FadeOutTimer += UnityEngine.Time.deltaTime;

                    if (m_FadeOutTimer > 0.5f)
                    {
                        m_FadedOut = false;
                        // Both events reach the same Action_Restart handler (see
                        // InitializeEvents). The choice matters for the notifier's authorized
                        // list: Goal_Validated authorizes KickOff_Restart, while out-of-field and
                        // foul authorize Action_Restart.
                        if (m_IsKickOff)
                            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.KickOff_Restart, null);
                        else
                            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Action_Restart, null);
                    }
                }
            }
        }

        public override void FixedUpdate()
        {
            if (!m_IsPaused)
            {
                base.FixedUpdate();

                // Physics-step counterpart of UpdateActors. It uses the same update set, so actors
                // queued for removal still receive this call until LateUpdate applies the queue.
                foreach (Sports.Actor.IActorBase actor in m_ActCtrlsToUpdate)
                    actor.ActorFixedUpdate();
            }
        }

        public override void LateUpdate()
        {
            if (!m_IsPaused)
            {
                base.LateUpdate();

                foreach (Sports.Actor.IActorBase actor in m_ActCtrlsToUpdate)
                    actor.ActorLateUpdate();

                // Apply the observable event to remove actor from update.
                foreach (Sports.Actor.IActorBase actor in m_ActCtrlsRemingFrUpdate)
                    m_ActCtrlsToUpdate.Remove(actor);
                // Cleared so each queued change is applied once.
                m_ActCtrlsRemingFrUpdate.Clear();

                // Apply the observable event to add actor from update.
                foreach (Sports.Actor.IActorBase actor in m_ActCtrlsAddingToUpdate)
                    m_ActCtrlsToUpdate.Add(actor);
                m_ActCtrlsAddingToUpdate.Clear();
            }
        }

        public override void OnDelete()
        {
            // No state-specific cleanup is done here; only the base handler runs.
            base.OnDelete();
        }

        public override void OnGUI()
        {
            UnityEngine.GUILayout.BeginVertical(UnityEngine.GUILayout.Width(UnityEngine.Screen.width));

            // Each debug panel is drawn only when its debug component flag is on. DisplayReset and
            // DisplayKickGUI are always drawn inside the same vertical layout.
            if (DebugComponent_Foosball.ControllerDebugModeAvailable)
                DisplayControllerDebugMode();

            if (DebugComponent_AI.DisplayAiInterface)
                DisplayAiEnabler();

            if (DebugComponent_AI.DisplayAiDebug)
                DisplayAiDebug();

            if (DebugComponent_Rules.DisplayDebugRules)
                DisplayDebugRules();

            if (DebugComponent_Actor.DisplayAvatarDebug)
                DisplayAvatarDebug();

            if (DebugComponent_Camera.DisplayCameraDebug)
                DisplayCameraDebug();

            DisplayReset();

            DisplayKickGUI();

            UnityEngine.GUILayout.EndVertical();
        }

        public override void OnDrawGizmos()
        {
            // Gizmos are drawn in the editor even outside play mode. This returns early there,
            // before any manager or data set up by Enter is touched.
            if (!UnityEngine.Application.isPlaying)
                return;

            if (DebugComponent_Camera.DisplayCameraDebug)
                DrawCameraDebug();

            if (DebugComponent_AI.DisplayAiDebug)
                DrawAiDebug();
        }

        // --------------------------------------------------------------------
        // Game Events
        // --------------------------------------------------------------------

        private void LaunchGame()
        {
            // Cannot catch the ball
            m_RulesManager.DisableRule("CatchBall");

            // Start the game
            ClearBall(UnityEngine.Vector3.zero);

            // Reset have a special skill maybe, the gauge must be reset
            ResetTeamsSpecialSkillGauge();

            // Clock, restart semaphore and timer flag start from zero. Time stays stopped until
            // Action_Restarted sets m_IncreaseTime after the first restart.
            m_DataTable.ElapsedTime = 0;
            m_ActionRestartSemaphore = 0;
            m_IncreaseTime = false;
        }

        public void LaunchNextRound(int kickingOffTeam)
        {
            // Cannot catch the ball
            m_RulesManager.DisableRule("CatchBall");
            // GameRule is turned back on because StartEndGame and Goal_Validated turn it off at
            // the end of the previous round.
            m_RulesManager.EnableRule("GameRule");
            m_DataTable.GoldGoal = false;
            // Both team scores restart at zero for the new round.
            m_DataTable.TeamsScore[0] = 0;
            m_DataTable.TeamsScore[1] = 0;

            // Swaps the goals between teams. The order matters. With Teams[0] owning A and facing
            // B, and Teams[1] owning B and facing A, the four assignments give Teams[0] own B and
            // opponent A, and Teams[1] own A and opponent B. Each team's new own goal is read
            // before its opponent goal is overwritten.
            m_DataTable.Teams[0].OwnGoal = m_DataTable.Teams[0].OpponentGoal;
            m_DataTable.Teams[1].OwnGoal = m_DataTable.Teams[1].OpponentGoal;

            m_DataTable.Teams[1].OpponentGoal = m_DataTable.Teams[0].OwnGoal;
            m_DataTable.Teams[0].OpponentGoal = m_DataTable.Teams[1].OwnGoal;

            // The goals' back-references to their owning teams are updated to match the swap.
            m_DataTable.Teams[0].OwnGoal.GoalOwner = m_DataTable.Teams[0];
            m_DataTable.Teams[1].OwnGoal.GoalOwner = m_DataTable.Teams[1];

            // Every avatar clears its goal reference and switches side, mirroring the goal swap
            // above.
            for (int i = 0; i < m_DataTable.Avatars.Length; ++i)
            {
                m_DataTable.Avatars[i].ResetGoal();
                m_DataTable.Avatars[i].IsLeftSide = !m_DataTable.Avatars[i].IsLeftSide;
            }

            // Start the game
            ClearBall(UnityEngine.Vector3.zero);

            // Reset have a special skill maybe, the gauge must be reset
            ResetTeamsSpecialSkillGauge();

            m_DataTable.ElapsedTime = 0;
            m_ActionRestartSemaphore = 0;
            m_IncreaseTime = false;

            MelvoNia.Main.ShowCursor(false);

            // The rest of the round setup (fade, teleport and kick-off) runs in the FadeNextRound
            // coroutine, driven by the coroutine manager.
            m_CoroutineManager.StartCoroutine(FadeNextRound(kickingOffTeam), this, false);
        }

        private void ClearBall(UnityEngine.Vector3 ballPosition)
        {
            // If an avatar holds the ball, its actions are cancelled, the give-ball sound plays
            // and DropFromEvent is sent with the holder. After that every avatar is reset, whether
            // or not the ball was held.
            if (m_DataTable.BallHolder != null)
            {
                m_DataTable.BallHolder.CancelAllActions();
                m_DataTable.BallHolder.GiveBallSound();
                m_NotifierManager.SendEvent(MelvoNia.Constants.Game.EBallEvent.DropFromEvent,
                                            m_DataTable.BallHolder);
            }

            ResetAvatars();
        }

        private void ResetAvatars()
        {
            // Calls Reset on every avatar in the data table.
            foreach (Foosball.Avatar.IAvatar avatar in m_DataTable.Avatars)
                avatar.Reset();
        }

        private void ResetTeamsSpecialSkillGauge()
        {
            // Only teams whose special skill is enabled get their gauge reset; the others are left
            // unchanged.
            foreach (Foosball.Team.ITeam team in m_DataTable.Teams)
                if (team.IsSpecialSkillEnabled())
                    team.ResetSpecialSkillGauge();
        }

        #region EventListener

        private void StartGame(object[] args)
        {
            // Team 0 kicks off when it is at home, otherwise team 1. The result may then be
            // mirrored by TweakKickingOffTeam, for example 0 becomes 1 in story mode on a field
            // configured "Right".
            int kickingOffTeam = m_DataTable.Teams[0].IsAtHome ? 0 : 1;
            // The ball object is activated here, at the first kick-off.
            m_DataTable.Ball.GameObject.SetActive(true);
            MelvoNia.Main.ShowCursor(false);
            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.KickOff, TweakKickingOffTeam(kickingOffTeam));

            foreach (Sports.HumanPlayer.IHumanPlayer<Foosball.Avatar.IAvatar> player in m_HumanPlayers)
                player.Enabled = true;
        }

        /// <summary>
        /// Handles EEvent.StartEndGame. Disabling GameRule and clearing m_IncreaseTime freezes
        /// scoring and the clock while the game ends.
        /// </summary>
        private void StartEndGame(params object[] args)
        {
            // On stop la gameRule pour ça, mais aussi pour tous les ScoreRules
            m_RulesManager.DisableRule("GameRule");

            // Stopping time
            m_IncreaseTime = false;
        }

        /// <summary>
        /// Handles a validated goal. Play is frozen by disabling ball catching and scoring, the
        /// ball is freed, gauges are reset, and the kick-off events are authorized, so the next
        /// restart goes through KickOff_PlacementDone. Unlike the out-of-field and foul handlers,
        /// the arguments are not read.
        /// </summary>
        void Goal_Validated(params object[] args)
        {
            // Cannot catch the ball
            m_RulesManager.DisableRule("CatchBall");

            // Prevent to score a goal
            m_RulesManager.DisableRule("GameRule");

            // Start the game
            ClearBall(UnityEngine.Vector3.zero);

            // Reset have a special skill maybe, the gauge must be reset
            ResetTeamsSpecialSkillGauge();

            // These events stay in the notifier's authorized list until Action_Restarted clears
            // it.
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Event.EEvent.KickOff_PlacementDone);
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Event.EEvent.KickOff_Restart);

            // Still authorized event
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Event.EEvent.StartEndGame);
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Event.EEvent.EndGame);
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Event.EEvent.Music_Intensify);
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Event.EEvent.Camera_ZoomAt);
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Game.EBallEvent.TeleportTo);

            // Zooms the camera on the ball for 2 s at distance 0.7 with no offset. Camera_ZoomAt
            // was authorized just above for this reason.
            SendZoomAtEvent(MelvoNia.Constants.Event.EZoomAction.Goal, 2f, 0.7f, UnityEngine.Vector3.zero);

            m_ActionRestartSemaphore = 0;
            m_IncreaseTime = false;
        }

        /// <summary>
        /// Handles EEvent.OutOfField. Null arguments are ignored. Otherwise args[3] must be a boxed
        /// Vector3; a shorter array or another type throws.
        /// </summary>
        void OutOfField_Validated(params object[] args)
        {
            if (args == null)
                return;

            // Cannot catch the ball
            m_RulesManager.DisableRule("CatchBall");

            // Prevent to score a goal
            m_RulesManager.DisableRule("GameRule");

            // Start the game
            ClearBall((UnityEngine.Vector3)args[3]);

            // The action events are authorized here instead of the kick-off ones, so play resumes
            // through Action_PlacementDone. Camera_ZoomAt is not authorized here, unlike in
            // Goal_Validated.
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Event.EEvent.Action_PlacementDone);
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Event.EEvent.Action_Restart);

            // Still authorized event
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Event.EEvent.StartEndGame);
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Event.EEvent.EndGame);
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Event.EEvent.Music_Intensify);
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Game.EBallEvent.TeleportTo);

            m_ActionRestartSemaphore = 0;
            m_IncreaseTime = false;
        }

        /// <summary>
        /// Same flow as OutOfField_Validated, but the ball position is read from args[2], which
        /// must be a boxed Vector3.
        /// </summary>
        void Foul_Validated(params object[] args)
        {
            if (args == null)
                return;

            // Cannot catch the ball
            m_RulesManager.DisableRule("CatchBall");

            // Prevent to score a goal
            m_RulesManager.DisableRule("GameRule");

            // Start the game
            ClearBall((UnityEngine.Vector3)args[2]);

            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Event.EEvent.Action_PlacementDone);
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Event.EEvent.Action_Restart);

            // Still authorized event
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Event.EEvent.StartEndGame);
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Event.EEvent.EndGame);
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Event.EEvent.Music_Intensify);
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Game.EBallEvent.TeleportTo);

            m_ActionRestartSemaphore = 0;
            m_IncreaseTime = false;
        }

        private void KickOff_PlacementDone(params object[] args)
        {
            // Needs two calls before acting. The first call moves the counter from 0 to 1 and
            // returns. The second moves it to 2, resets it to 0 and continues. Goal_Validated
            // resets the counter to 0 first, so a new count starts after every goal.
            ++m_ActionRestartSemaphore;
            if (m_ActionRestartSemaphore < 2)
                return;
            m_ActionRestartSemaphore = 0;

            // m_IsKickOff makes Update send KickOff_Restart after the fade-out. m_Placement_Done
            // stops EndAction from starting another fade-in before Action_Restarted.
            m_IsKickOff = true;
            m_Placement_Done = true;

            // If EndAction faded the screen in, the screen fades out over 0.5 s and Update sends
            // the restart via EndFadeOut. Otherwise KickOff_Restart is sent at once, with the same
            // arguments.
            if (m_FadedIn)
                m_ScreenFader.StartFade(ScreenFader.EFade.FadeOut, 0.5f, EndFadeOut);
            else
                m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.KickOff_Restart, args);
            
            int end = SoundConfig.GetMatchSoundCount(SoundConfig.EMatchSound.StartWhistle);
            // Random.Range with int bounds excludes the maximum, so this gives 1 to end. For
            // example, with end 3 the sound name ends in "_1", "_2" or "_3".
            int rand = UnityEngine.Random.Range(0, end) + 1;

            m_SoundManager.Play(SoundConfig.EMatchSound.StartWhistle +
                                "_" +
                                rand,
                                SoundConfig.EAudioGroup.SFX,
                                JalbeVio.Pause.PauseManager.ELayer.Game,
                                0.0f /* internal*/,
                                0.0f /*start*/,
                                1.0f /*volume*/,
                                64 /*prio*/,
                                false,
                                false,
                                true);
        }

        private void Action_PlacementDone(params object[] args)
        {
            // args[0] must be a boxed bool. When true, one call adds 2 and passes the semaphore
            // alone. When false, each call adds 1, so two calls are needed: 0→1 returns, 1→2
            // continues.
            bool useFadeIn = (bool)args[0];
            if (useFadeIn)
                ++m_ActionRestartSemaphore;
            ++m_ActionRestartSemaphore;

            if (m_ActionRestartSemaphore < 2)
                return;
            m_ActionRestartSemaphore = 0;

            m_IsKickOff = false;
            
            // Without a fade-in, EndFadeOut is called directly. Play still resumes only after
            // Update's 0.5 s delay, now sending Action_Restart because m_IsKickOff is false.
            if (m_FadedIn)
                m_ScreenFader.StartFade(ScreenFader.EFade.FadeOut, 0.5f, EndFadeOut);
            else
                EndFadeOut();
        }

        /// <summary>
        /// Registered for both Action_Restart and KickOff_Restart. It re-enables catching and
        /// scoring, and authorizes Action_Restarted and DropFromPass.
        /// </summary>
        private void Action_Restart(params object[] args)
        {
            m_RulesManager.EnableRule("CatchBall");
            m_RulesManager.EnableRule("GameRule");

            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Event.EEvent.Action_Restarted);
            m_NotifierManager.AddEventToAuthorizedList(MelvoNia.Constants.Game.EBallEvent.DropFromPass);
        }

        private void Action_Restarted(params object[] args)
        {
            // Clearing the flag lets the next EndAction start a fade-in again.
            m_Placement_Done = false;

            // Empties every authorization added by the goal, out-of-field, foul and restart
            // handlers. The clock then runs again.
            m_NotifierManager.ClearAuthorizedList();
            m_IncreaseTime = true;
        }

        private int TweakKickingOffTeam (int kickingOffTeam)
        {
            if (m_StoryMode)
            {
                // The story start-side config is keyed by the field's enum name. A value equal to
                // "Right", ignoring case, mirrors the team with 1 - team, so 0 becomes 1 and 1
                // becomes 0.
                JalbeVio.ConfigFile config = JalbeVio.Singleton<JalbeVio.ConfigManager>.Instance.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.StoryStartSide) as JalbeVio.ConfigFile;
                string orientation = config.GetProperty(m_DataTable.Field.FieldEnum.ToString());

                if (orientation.ToUpperInvariant() == "Right".ToUpperInvariant())
                {
                    kickingOffTeam = 1 - kickingOffTeam;
                }
            }

            return kickingOffTeam;
        }

        private void DebugMode(params object[] args)
        {
            // args[0] must be a boxed bool. The alert is only shown when the controller debug mode
            // is also available.
            m_DisplayDebugAlert = (bool)args[0] && DebugComponent_Foosball.ControllerDebugModeAvailable;
        }

        #endregion EventListener

        // --------------------------------------------------------------------
        // Interface to play with the code
        // --------------------------------------------------------------------

        /// LIVE DEBUG FUNCTION
        private void DisplayControllerDebugMode()
        {
            // Draws in the bottom tenth of the screen. For a 1080-pixel screen the area starts at
            // y 972 and is 108 high. The red tint is reset to white afterwards so other GUI is not
            // tinted.
            UnityEngine.GUI.color = UnityEngine.Color.red;
            UnityEngine.GUILayout.BeginArea(
                new UnityEngine.Rect(0,
                                     UnityEngine.Screen.height * 0.9f,
                                     UnityEngine.Screen.width,
                                     UnityEngine.Screen.height * 0.1f));
            if (m_DisplayDebugAlert)
            {
                UnityEngine.GUILayout.BeginHorizontal(UnityEngine.GUILayout.Height(15),
                                                      UnityEngine.GUILayout.Width(UnityEngine.Screen.width));
                UnityEngine.GUILayout.Button("Controller DebugMode enabled");
                UnityEngine.GUILayout.EndHorizontal();
            }
            UnityEngine.GUILayout.EndArea();
            UnityEngine.GUI.color = UnityEngine.Color.white;
        }

        private void DisplayDebugRules()
        {
            UnityEngine.GUI.color = UnityEngine.Color.white;
            // The left half lists the rules. Its width is (width - 20) / 2, so 950 pixels on a
            // 1920-pixel screen.
            UnityEngine.GUILayout.BeginArea(
                new UnityEngine.Rect(10,
                                     UnityEngine.Screen.height * 0.75f,
                                     (UnityEngine.Screen.width - 20f) / 2f,
                                     UnityEngine.Screen.height * 0.25f));

            System.Collections.Generic.Dictionary<string, Sports.ARuler> rules = JalbeVio.Singleton<Foosball.Rules.RulesManager>.Instance.RulesListWithName();

            // Clicking a rule's button turns its debug display on and every other rule's off, so
            // at most one rule shows its debug at a time. Each value must be a Ruler for the casts
            // to succeed.
            foreach (string rule_name in rules.Keys)
                if (UnityEngine.GUILayout.Button(rule_name))
                {
                    (rules[rule_name] as Foosball.Rules.Ruler).ToggleDisplayDebug(true);

                    foreach (string other_rule_name in rules.Keys)
                        if (other_rule_name != rule_name)
                            (rules[other_rule_name] as Foosball.Rules.Ruler).ToggleDisplayDebug(false);
                }
            

            UnityEngine.GUILayout.EndArea();

            // The right half, starting at width / 2 + 10, lets every rule draw its own debug
            // output.
            UnityEngine.GUILayout.BeginArea(
                new UnityEngine.Rect(UnityEngine.Screen.width / 2f + 10f,
                                     UnityEngine.Screen.height * 0.75f,
                                     (UnityEngine.Screen.width - 20f) / 2f,
                                     UnityEngine.Screen.height * 0.25f));

            foreach (Foosball.Rules.Ruler rule in rules.Values)
                rule.DisplayDebug();

            UnityEngine.GUILayout.EndArea();
        }

        /// LIVE DEBUG FUNCTION
        private void DisplayAiEnabler()
        {
            UnityEngine.GUILayout.BeginHorizontal(UnityEngine.GUILayout.Height(20),
                                                  UnityEngine.GUILayout.Width(UnityEngine.Screen.width));

            // The per-team buttons send AI_Activate with the new state and the team index, 0 or 1.
            if (m_DataTable.Teams[0].AiBrain.Enable)
            {
                if (UnityEngine.GUILayout.Button("IA TEAM 0 ON->OFF"))
                    m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.AI_Activate, false, 0);
            }
            else
            {
                if (UnityEngine.GUILayout.Button("IA TEAM 0 OFF->ON"))
                    m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.AI_Activate, true, 0);
            }

            // The AI state label is drawn blue while that team has the ball, and the colour is
            // reset to white afterwards.
            if (m_DataTable.Teams[0].HasTheBall())
                UnityEngine.GUI.color = UnityEngine.Color.blue;

            if (m_DataTable.Teams[0].AiBrain.CurrentState != null)
                UnityEngine.GUILayout.Label(m_DataTable.Teams[0].AiBrain.CurrentState.TypeNameClean);

            UnityEngine.GUI.color = UnityEngine.Color.white;

            // The global toggle also flips DebugComponent_AI.AiEnabled and sends -1 as the team
            // argument. If SendEvent returns false, the error is logged and Debug.Break pauses the
            // editor.
            if (DebugComponent_AI.AiEnabled)
            {
                if (UnityEngine.GUILayout.Button("IA ON->OFF"))
                {
                    DebugComponent_AI.AiEnabled = false;
                    if (!m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.AI_Activate, false, -1))
                    {
                        JalbeVio.Logger.Log("Error", "InGame.AIEnabler failed - Unable to send EEvent.AI_Activate");
                        UnityEngine.Debug.Break();
                    }
                }
            }
            else
            {
                if (UnityEngine.GUILayout.Button("IA OFF->ON"))
                {
                    DebugComponent_AI.AiEnabled = true;
                    if (!m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.AI_Activate, true, -1))
                    {
                        JalbeVio.Logger.Log("Error", "InGame.AIEnabler failed - Unable to send EEvent.AI_Activate");
                        UnityEngine.Debug.Break();
                    }
                }
            }

            if (m_DataTable.Teams[1].HasTheBall())
                UnityEngine.GUI.color = UnityEngine.Color.blue;

            if (m_DataTable.Teams[1].AiBrain.CurrentState != null)
                UnityEngine.GUILayout.Label(m_DataTable.Teams[1].AiBrain.CurrentState.TypeNameClean);

            UnityEngine.GUI.color = UnityEngine.Color.white;

            if (m_DataTable.Teams[1].AiBrain.Enable)
            {

                if (UnityEngine.GUILayout.Button("IA TEAM 1 ON->OFF"))
                    if (!m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.AI_Activate, false, 1))
                    {
                        JalbeVio.Logger.Log("Error", "InGame.AIEnabler failed - Unable to send EEvent.AI_Activate");
                        UnityEngine.Debug.Break();
                    }
            }
            else
            {
                if (UnityEngine.GUILayout.Button("IA TEAM 1 OFF->ON"))
                    if (!m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.AI_Activate, true, 1))
                    {
                        JalbeVio.Logger.Log("Error", "InGame.AIEnabler failed - Unable to send EEvent.AI_Activate");
                        UnityEngine.Debug.Break();
                    }
            }

            UnityEngine.GUILayout.EndHorizontal();

            UnityEngine.GUILayout.BeginHorizontal(UnityEngine.GUILayout.Height(20),
                                                  UnityEngine.GUILayout.Width(UnityEngine.Screen.width));
            // Each of these buttons indexes avatars 0 to 4 directly, so each team must hold at
            // least five avatars.
            if (UnityEngine.GUILayout.Button("AVATARS T0 KICKER"))
            {
                // Only avatars with no controller are moved to the fixed position (0, -75, 0).
                for (int i = 0; i < 5; ++i)
                {
                    if (!m_DataTable.Teams[0].Avatars[i].IsControlled)
                        m_DataTable.Teams[0].Avatars[i].Transform.position = new UnityEngine.Vector3(0f, -75f, 0f);
                }
            }

            if (UnityEngine.GUILayout.Button("AVATARS T1 KICKER"))
            {
                for (int i = 0; i < 5; ++i)
                {
                    if(!m_DataTable.Teams[1].Avatars[i].IsControlled)
                        m_DataTable.Teams[1].Avatars[i].Transform.position = new UnityEngine.Vector3(0f, -75f, 0f);
                }
            }
            UnityEngine.GUILayout.EndHorizontal();

           

            UnityEngine.GUILayout.BeginHorizontal(UnityEngine.GUILayout.Height(20),
                                                  UnityEngine.GUILayout.Width(UnityEngine.Screen.width));

            if (UnityEngine.GUILayout.Button("Default AVATARS KICKER"))
            {
                // Moves team 0 avatars 1, 2 and 4 (not 0 or 3) and team 1 avatars 1 to 4 to (0,
                // -75, 0), whether or not they are controlled.
                for (int i = 1; i < 3; ++i)
                    m_DataTable.Teams[0].Avatars[i].Transform.position = new UnityEngine.Vector3(0f, -75f, 0f);
                m_DataTable.Teams[0].Avatars[4].Transform.position = new UnityEngine.Vector3(0f, -75f, 0f);

                for (int i = 1; i < 5; ++i)
                    m_DataTable.Teams[1].Avatars[i].Transform.position = new UnityEngine.Vector3(0f, -75f, 0f);

            }

            if (UnityEngine.GUILayout.Button("Kick Avatars without Controller"))
            {
                for (int i = 0; i < 2; ++i)
                {
                    for (int j = 0; j < 5; ++j)
                    {
                        if (!m_DataTable.Teams[i].Avatars[j].IsControlled)
                            m_DataTable.Teams[i].Avatars[j].Transform.position = new UnityEngine.Vector3(0f, -75f, 0f);
                    }
                }
            }

            if (UnityEngine.GUILayout.Button("Goal Test"))
            {
                // Moves uncontrolled avatars 1 to 4 of both teams to (150, -75, 150). Avatar 0 of
                // each team stays on the field.
                for (int i = 0; i < 2; ++i)
                {
                    for (int j = 1; j < 5; ++j)
                    {
                        if (!m_DataTable.Teams[i].Avatars[j].IsControlled)
                            m_DataTable.Teams[i].Avatars[j].Transform.position = new UnityEngine.Vector3(150f, -75f, 150f);
                    }
                }
            }

            if (UnityEngine.GUILayout.Button("AVATARS KICK T0 (KEEP GK)"))
            {
                // Moves avatars 1 to 4 even when they are controlled, keeping only index 0.
                for (int i = 1; i < 5; ++i)
                {
                    m_DataTable.Teams[0].Avatars[i].Transform.position = new UnityEngine.Vector3(0f, -75f, 0f);
                }
            }

            if (UnityEngine.GUILayout.Button("AVATARS KICK T1 (KEEP GK)"))
            {
                for (int i = 1; i < 5; ++i)
                {
                    m_DataTable.Teams[1].Avatars[i].Transform.position = new UnityEngine.Vector3(0f, -75f, 0f);
                }
            }
            

            UnityEngine.GUILayout.EndHorizontal();
        }

        /// LIVE DEBUG FUNCTION
        private void DisplayCameraDebug()
        {
            // Null-guarded forward to the camera manager's own debug GUI.
            if (m_CameraManager != null)
                m_CameraManager.OnGUI();
        }

        /// LIVE DEBUG FUNCTION
        private void DrawCameraDebug()
        {
            // Null-guarded forward to the camera manager's gizmo drawing.
            if (m_CameraManager != null)
                m_CameraManager.OnDrawGizmos();
        }

        /// LIVE DEBUG FUNCTION
        private void DisplayAiDebug()
        {
            UnityEngine.GUILayout.BeginHorizontal(UnityEngine.GUILayout.Height(20));
            if (!DebugComponent_AI.DisplayAiSteering)
            {
                if (UnityEngine.GUILayout.Button("Draw Steerings"))
                    DebugComponent_AI.DisplayAiSteering = true;
            }
            else
            {
                if (UnityEngine.GUILayout.Button("Don't Draw Steerings"))
                    DebugComponent_AI.DisplayAiSteering = false;
            }

            // Only avatar 0 is checked. Every avatar's DrawForce is rewritten when it differs from
            // the flag, which keeps them all in step as long as only this code changes them.
            if (m_DataTable.Avatars[0].Vehicle.DrawForce != DebugComponent_AI.DisplayAiSteering)
                foreach (Foosball.Avatar.IAvatar avatar in m_DataTable.Avatars)
                    avatar.Vehicle.DrawForce = DebugComponent_AI.DisplayAiSteering;

            UnityEngine.GUILayout.EndHorizontal();

            // Null-guarded forward to the AI manager's debug GUI.
            if (m_AiManager != null)
                m_AiManager.OnGUI();
        }

        /// LIVE DEBUG FUNCTION
        private void DrawAiDebug()
        {
            // Null-guarded forward to the AI manager's gizmo drawing.
            if (m_AiManager != null)
                m_AiManager.OnDrawGizmos();
        }

        private void DisplayReset()
        {
            UnityEngine.GUILayout.BeginHorizontal(UnityEngine.GUILayout.Height(20));

            // Makes the current holder pass with a null target and 0.1; nothing happens when
            // nobody holds the ball.
            if (UnityEngine.GUILayout.Button("Force BallHolder to pass the ball"))
            {
                if (m_DataTable.BallHolder != null)
                {
                    m_DataTable.BallHolder.PreparePass(null, 0.1f, false);
                    m_DataTable.BallHolder.Pass();
                }
            }

            // Shows red "Ball Free" when BallHolder is null and green "Ball Taken" otherwise, then
            // restores white.
            if (DebugComponent_Actor.AvatarShowHasTheBall)
            {
                if (m_DataTable.BallHolder == null)
                {
                    UnityEngine.GUI.color = UnityEngine.Color.red;
                    UnityEngine.GUILayout.Label("Ball Free");
                }
                else
                {
                    UnityEngine.GUI.color = UnityEngine.Color.green;
                    UnityEngine.GUILayout.Label("Ball Taken");
                }

                UnityEngine.GUI.color = UnityEngine.Color.white;
            }

            UnityEngine.GUILayout.EndHorizontal();
        }


        private void DisplayKickGUI()
        {
            UnityEngine.GUILayout.BeginHorizontal(UnityEngine.GUILayout.Height(20));

            if (UnityEngine.GUILayout.Button("KickGUI"))
            {
                // Clearing the flag lets the debug GUI be switched off from inside this state.
                DebugComponent_GUI.DebugGUI = false;
            }

            UnityEngine.GUILayout.EndHorizontal();
        }

        /// LIVE DEBUG FUNCTION
        private void DisplayAvatarDebug()
        {
            if (m_DataTable.Avatars != null)
                foreach (Foosball.Avatar.IAvatar avatar in m_DataTable.Avatars)
                {
                    UnityEngine.GUI.color = UnityEngine.Color.Lerp(UnityEngine.Color.red, UnityEngine.Color.yellow, 0.5f);

                    // WorldToScreenPoint measures y from the bottom, while GUI rects measure from
                    // the top, hence height - y. On a 1080-pixel screen with y 600, the first
                    // label's top is 1080 - 600 + 40 = 520. The next labels sit at +60 and +80.
                    UnityEngine.Vector3 guiPos = UnityEngine.Camera.main.WorldToScreenPoint(avatar.Position + UnityEngine.Vector3.up * 2);
                    
                    UnityEngine.GUI.Label(
                        new UnityEngine.Rect(
                            guiPos.x,
                            UnityEngine.Screen.height - guiPos.y + 40,
                            250,
                            30),
                            avatar.Name + ".Team" + 
                            avatar.Team.TeamIdentifier + 
                            " " +
                            (avatar as Foosball.Avatar.AvatarDirector).CurrentStateName);

                    UnityEngine.GUI.color = UnityEngine.Color.white;

                    UnityEngine.GUI.color = UnityEngine.Color.Lerp(
                        UnityEngine.Color.green,
                        UnityEngine.Color.yellow,
                        0.5f);

                    guiPos = UnityEngine.Camera.main.WorldToScreenPoint(avatar.Position + UnityEngine.Vector3.up * 2);
                    UnityEngine.GUI.Label(
                        new UnityEngine.Rect(
                                 guiPos.x,
                                 UnityEngine.Screen.height - guiPos.y + 60,
                                 250,
                                 30),
                                 (avatar as Foosball.Avatar.AvatarDirector).NextStateName);

                    UnityEngine.GUI.color = UnityEngine.Color.white;

                    if (DebugComponent_Actor.AvatarShowHasTheBall)
                        UnityEngine.GUI.Label(
                            new UnityEngine.Rect(
                                     guiPos.x,
                                     UnityEngine.Screen.height - guiPos.y + 80,
                                     250,
                                     30),
                                     avatar.HasTheBall().ToString());
                }
        }

        /// GAME MANAGEMENT METHOD
        /**
         * Update actors displayed in the InGame state
         * If the game is over do not update them anymore.
         * @note: MUST BE REMOVE TO GO TO UI
         **/
        private void UpdatePlayers()
        {
            // Skips a missing player list and null entries. Each present entry must be the
            // concrete HumanPlayer type named in the foreach.
            if (m_DataTable.Players != null)
                foreach (MelvoNia.HumanPlayer.HumanPlayer<Foosball.Avatar.IAvatar, Foosball.Team.ITeam> player in m_DataTable.Players)
                {
                    if (player != null)
                        player.Update();
                }
        }

        /// GAME MANAGEMENT METHOD
        /**
         * Update the controllers displayed in the InGame state
         * If the game is over do not update them anymore.
         * @note: MUST BE REMOVE TO GO TO UI
         **/
        private void UpdateActors()
        {
            // Per-frame update for the ball and every avatar currently in the update set.
            foreach (Sports.Actor.IActorBase actor in m_ActCtrlsToUpdate)
                actor.ActorUpdate();
        }

        /// <summary>
        /// Public coroutine. Unless a kick-off placement is done or the game is over, it marks the
        /// fade-in and fades the screen in over 0.5 s, teleporting AI avatars when the fade
        /// completes. The placement handlers then see m_FadedIn and fade back out.
        /// </summary>
        public System.Collections.IEnumerator EndAction()
        {
            if (!m_Placement_Done && !m_DataTable.IsGameOver())
            {
                m_FadedIn = true;
                m_ScreenFader.StartFade(ScreenFader.EFade.FadeIn, 0.5f, TeleportPlayers);
            }

            yield return new UnityEngine.WaitForEndOfFrame();
        }

        private System.Collections.IEnumerator FadeNextRound(int kickingOffTeam)
        {
            // Stored for TeleportThemAll, which runs as the fader's callback and cannot take the
            // team as a parameter.
            m_KickingOffTeam = kickingOffTeam;

            // Runs a FadeBoth fade of 0.5 s through the coroutine manager. Its callback
            // TeleportThemAll resets the field and sends the kick-off.
            yield return m_CoroutineManager.StartCoroutine(
                m_ScreenFader.coFader(
                    ScreenFader.EFade.FadeBoth,
                    0.5f,
                    TeleportThemAll),
                    this,
                    false);

            yield return new UnityEngine.WaitForEndOfFrame();
        }

        private void EndFadeOut()
        {
            // Hands control to Update, which sends the restart event once m_FadeOutTimer passes
            // 0.5 s.
            m_FadedIn = false;
            m_FadedOut = true;
            m_FadeOutTimer = 0;
        }

        private void TeleportPlayers()
        {
            // Only AI agents currently in the GoHome or EndAction state are teleported, through
            // their state's Teleport; agents in other states are left where they are.
            foreach (Foosball.Ai.AiAvatar avatar in m_DataTable.AiAgents)
            {
                if (avatar.CurrentState is Foosball.Ai.Avatar.GoHome)
                {
                    Foosball.Ai.Avatar.GoHome goHomeState = avatar.CurrentState as Foosball.Ai.Avatar.GoHome;
                    goHomeState.Teleport();
                }
                else if (avatar.CurrentState is Foosball.Ai.Avatar.EndAction)
                {
                    Foosball.Ai.Avatar.EndAction endActionState = avatar.CurrentState as Foosball.Ai.Avatar.EndAction;
                    endActionState.Teleport();
                }
            }

            // FieldEventManager is tested as a Unity object, so a destroyed manager counts as
            // absent.
            if ((m_DataTable != null) && (m_DataTable.Field != null) && m_DataTable.Field.FieldEventManager)
            {
                m_DataTable.Field.FieldEventManager.RequestKillEvent();
            }
        }

        private void TeleportThemAll()
        {
            // Ball catching stays off while players and ball are repositioned. Action_Restart
            // turns it back on.
            m_RulesManager.DisableRule("CatchBall");

            if (m_DataTable.BallHolder != null)
            {
                m_DataTable.BallHolder.CancelAllActions();
                m_NotifierManager.SendEvent(MelvoNia.Constants.Game.EBallEvent.DropFromEvent,
                                            m_DataTable.BallHolder);
            }

            // Sends the kick-off before teleporting, using the team stored by FadeNextRound, then
            // resets the stored team to -1.
            m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.KickOff,
                                        TweakKickingOffTeam(m_KickingOffTeam));
            TeleportPlayers();
            m_KickingOffTeam = -1;
            // The ball centre is placed at its own radius above y 0, so its bottom rests on y 0 at
            // the field origin.
            m_DataTable.Ball.Teleport(new UnityEngine.Vector3(0, m_DataTable.Ball.Radius, 0));
        }

        public bool IsFading
        {
            // Exposes m_FadedIn. Setting it from outside changes whether the placement handlers
            // fade out or restart directly.
            get { return m_FadedIn; }
            set { m_FadedIn = value; }
        }

        #endregion JalbeVio.GameState

        #region PausableMonoBehaviourInitialisation 

        private void InitializeManagers()
        {
            // Must run before every other initializer; they all read the fields set here.
            m_PauseManager = JalbeVio.Singleton<JalbeVio.Pause.PauseManager>.Instance;
            m_NotifierManager = JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance;
            m_CoroutineManager = JalbeVio.Singleton<JalbeVio.CoroutineManager>.Instance;
            JalbeVio.Singleton<JalbeVio.Sound.SoundManager>.GetInstance(ref m_SoundManager);
            m_Master = m_GameMaster as MelvoNia.View.Game;
            JalbeVio.MonoBehaviourPersistantSingleton<ScreenFader>.GetInstance(ref m_ScreenFader);
            // Both casts assume the game FSM holds this project's DataTable and a
            // MelvoNia.View.Game master.
            m_DataTable = (DataTable) GameFSM.DataTable;
            m_GameFactory = (GameFSM.GameMaster as MelvoNia.View.Game).GameFactory;
       }

        /**
         * Put the actors in an Actors Controller 
         */
        private void InitializeActors()
        {
            // The ball and every non-null avatar start in the update set. The two pending sets
            // receive ownership changes for LateUpdate to apply.
            m_ActCtrlsToUpdate = new System.Collections.Generic.HashSet<Sports.Actor.IActorBase>();
            m_ActCtrlsAddingToUpdate = new System.Collections.Generic.HashSet<Sports.Actor.IActorBase>();
            m_ActCtrlsRemingFrUpdate = new System.Collections.Generic.HashSet<Sports.Actor.IActorBase>();
            m_ActCtrlsToUpdate.Add(m_DataTable.Ball);
            foreach (Foosball.Avatar.IAvatar avatar in m_DataTable.Avatars)
            {
                if (avatar == null)
                    continue;
                m_ActCtrlsToUpdate.Add(avatar);
            }

            foreach (Foosball.Avatar.IAvatar avatar in m_DataTable.Avatars)
            {
                if (avatar == null)
                    continue;
                // Each avatar gets this state as its change-owner observer, so controller
                // ownership changes can reach ProceedOwnerChange.
                avatar.AddChangeOwnerObserver(this);
            }
        }

        /**
         * Add the controllers available in the state specifed
         * Setup the controllers for the next round if needed
        */
        private void InitializeControllers()
        {
            // The factory fills the list. Each player's directions come from the camera's
            // projected forward, its cross product with up, and up. For a forward of (0, 0, 1),
            // Vector3.Cross gives (-1, 0, 0).
            m_HumanPlayers = new System.Collections.Generic.List<Sports.HumanPlayer.IHumanPlayer<Foosball.Avatar.IAvatar>>();
            m_GameFactory.ConfigurePlayers<Foosball.Avatar.IAvatar>(m_HumanPlayers);
            foreach (Sports.HumanPlayer.IHumanPlayer<Foosball.Avatar.IAvatar> player in m_HumanPlayers)
            {
                UnityEngine.Vector3 camForwardProjected = m_CameraManager.ComputeCameraForwardProjected();
                player.SetDirections(camForwardProjected,
                     UnityEngine.Vector3.Cross(camForwardProjected, UnityEngine.Vector3.up),
                     UnityEngine.Vector3.up);

                // Input stays off until StartGame enables it.
                player.Enabled = false;
            }
        }

        /**
         * Add the rules to check during the given state
        */
        private void InitializeRules()
        {
            // Every rule from the manager is appended to the master's Rulers, and each ruler's
            // GameMaster is pointed at this state.
            JalbeVio.Singleton<Foosball.Rules.RulesManager>.GetInstance(ref m_RulesManager);
            m_Master.Rulers.AddRange(m_RulesManager.RulesList());

            foreach (Sports.ARuler ruler in m_Master.Rulers)
            {
                ruler.GameMaster = this;
            }
        }

        /**
         * Camera initialisation
        */
        private void InitializeCamera()
        {
            // The camera follows the ball's transform on the current field and is put into its
            // foosball main state.
            JalbeVio.Singleton<Sports.Camera.CameraManager>.GetInstance(ref m_CameraManager);
            m_CameraManager.Target = m_DataTable.Ball.Transform;
            m_CameraManager.Field = m_DataTable.Field;
            m_CameraManager.FoosballMainState(m_DataTable);

        }

        /**
         * Put the AI AVatars to handle
        */
        private void InitializeAI()
        {
            JalbeVio.Singleton<Sports.Ai.AiManager>.GetInstance(ref m_AiManager);
            // The game factory configures which agents the AI manager drives.
            m_GameFactory.ConfigureAi(m_AiManager);
        }

        private void InitializeEvents()
        {
            // Action_Restart is registered for both Action_Restart and KickOff_Restart.
            // ShutdownEvents must list the same pairs so Exit removes every delegate added here.
            m_NotifierManager.RegisterDelegate(StartGame, MelvoNia.Constants.Event.EEvent.StartGame);
            m_NotifierManager.RegisterDelegate(StartEndGame, MelvoNia.Constants.Event.EEvent.StartEndGame);
            m_NotifierManager.RegisterDelegate(Goal_Validated, MelvoNia.Constants.Event.EEvent.Goal_Validated);
            m_NotifierManager.RegisterDelegate(KickOff_PlacementDone, MelvoNia.Constants.Event.EEvent.KickOff_PlacementDone);
            m_NotifierManager.RegisterDelegate(OutOfField_Validated, MelvoNia.Constants.Event.EEvent.OutOfField);
            m_NotifierManager.RegisterDelegate(Action_PlacementDone, MelvoNia.Constants.Event.EEvent.Action_PlacementDone);
            m_NotifierManager.RegisterDelegate(Action_Restart, MelvoNia.Constants.Event.EEvent.Action_Restart);
            m_NotifierManager.RegisterDelegate(Action_Restart, MelvoNia.Constants.Event.EEvent.KickOff_Restart);
            m_NotifierManager.RegisterDelegate(Action_Restarted, MelvoNia.Constants.Event.EEvent.Action_Restarted);
            m_NotifierManager.RegisterDelegate(Foul_Validated, MelvoNia.Constants.Event.EEvent.Foul_Validated);
            m_NotifierManager.RegisterDelegate(DebugMode, MelvoNia.Constants.Event.EEvent.DebugMode);
        }

        private void ShutdownCamera()
        {
            // Drops all camera states on exit.
            m_CameraManager.CameraFSM.DropAll();
        }

        private void ShutdownEvents()
        {
            m_NotifierManager.UnregisterDelegate(StartGame, MelvoNia.Constants.Event.EEvent.StartGame);
            m_NotifierManager.UnregisterDelegate(StartEndGame, MelvoNia.Constants.Event.EEvent.StartEndGame);
            m_NotifierManager.UnregisterDelegate(Goal_Validated, MelvoNia.Constants.Event.EEvent.Goal_Validated);
            m_NotifierManager.UnregisterDelegate(KickOff_PlacementDone, MelvoNia.Constants.Event.EEvent.KickOff_PlacementDone);
            m_NotifierManager.UnregisterDelegate(OutOfField_Validated, MelvoNia.Constants.Event.EEvent.OutOfField);
            m_NotifierManager.UnregisterDelegate(Action_PlacementDone, MelvoNia.Constants.Event.EEvent.Action_PlacementDone);
            m_NotifierManager.UnregisterDelegate(Action_Restart, MelvoNia.Constants.Event.EEvent.Action_Restart);
            m_NotifierManager.UnregisterDelegate(Action_Restart, MelvoNia.Constants.Event.EEvent.KickOff_Restart);
            m_NotifierManager.UnregisterDelegate(Action_Restarted, MelvoNia.Constants.Event.EEvent.Action_Restarted);
            m_NotifierManager.UnregisterDelegate(Foul_Validated, MelvoNia.Constants.Event.EEvent.Foul_Validated);
            m_NotifierManager.UnregisterDelegate(DebugMode, MelvoNia.Constants.Event.EEvent.DebugMode);
        }

        private void ShutdownRules()
        {
            // Clears the rules manager on exit.
            m_RulesManager.ClearRules();
        }

        private void SendZoomAtEvent(MelvoNia.Constants.Event.EZoomAction action,
                                     float time,
                                     float distance,
                                     UnityEngine.Vector3 targetOffset)
        {
            // A time of 0 or less sends nothing. Otherwise the arguments go out in the order
            // action, ball transform, offset, time, distance. Goal_Validated sends (Goal, ball,
            // zero, 2, 0.7).
            if (time > 0.0f)
            {
                System.Collections.Generic.List<object> args = new System.Collections.Generic.List<object>();
                args.Add(action);
                args.Add(m_DataTable.Ball.Transform);
                args.Add(targetOffset);
                args.Add(time);
                args.Add(distance);
                m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Camera_ZoomAt, args.ToArray());
            }
        }
        #endregion PausableMonoBehaviourInitialisation

        #region IObjectObserver<ActorChangeOwnerEvent> Implementation

        /// <summary>
        /// No action is needed when an observer is added.
        /// </summary>
        public void NotifyObserverAdded(Sports.Observation.IObjectObserver<Foosball.Observation.ActorChangeOwnerEvent> objectObserver,
                                        Sports.Observation.AObservableObject<Foosball.Observation.ActorChangeOwnerEvent> observableObject)
        {
        }

        /// <summary>
        /// No action is needed when an observer is removed.
        /// </summary>
        public void NotifyObserverRemoved(Sports.Observation.IObjectObserver<Foosball.Observation.ActorChangeOwnerEvent> objectObserver,
                                          Sports.Observation.AObservableObject<Foosball.Observation.ActorChangeOwnerEvent> observableObject)
        { 
        }

        public void NotifyEventRegisterNeeded(Sports.Observation.AObservableObject<Foosball.Observation.ActorChangeOwnerEvent> observableObject)
        {
            // Subscribes ProceedOwnerChange to the observable's change-owner events.
            observableObject.RegisterToEvent(this, new Sports.Observation.AObservableObject<Foosball.Observation.ActorChangeOwnerEvent>.ObservableEventDelegate(ProceedOwnerChange));
        }

        public void NotifyEventUnregisterNeeded(Sports.Observation.AObservableObject<Foosball.Observation.ActorChangeOwnerEvent> observableObject)
        {
            // Unsubscribes by passing a new delegate for the same method and target.
            observableObject.UnregisterFromEvent(this, new Sports.Observation.AObservableObject<Foosball.Observation.ActorChangeOwnerEvent>.ObservableEventDelegate(ProceedOwnerChange));
        }

        private void ProceedOwnerChange (Sports.Observation.AObservableObject<Foosball.Observation.ActorChangeOwnerEvent> owner, Foosball.Observation.ActorChangeOwnerEvent evt)
        {
            // An actor added to a controller is queued for removal from the update set, and one
            // removed from a controller is queued to be added back. Both take effect in the next
            // unpaused LateUpdate; other values are ignored.
            switch (evt.Value)
            {
                case Foosball.Observation.ActorChangeOwnerEvent.EValue.AddedToController:
                    m_ActCtrlsRemingFrUpdate.Add(evt.TargetActor);
                    break;


                case Foosball.Observation.ActorChangeOwnerEvent.EValue.RemovedFromController: 
                    m_ActCtrlsAddingToUpdate.Add(evt.TargetActor);
                    break;

                default:
                    break;
            }
        }

        #endregion IObjectObserver<ActorChangeOwnerEvent> Implementation

        /// Register to the Pause Manager
        public void Register(object layer)
        {
            // Registers this state with the pause manager on the given layer, so Pause and Resume
            // reach it.
            m_PauseManager.RegisterObject(this, layer);
        }

        /// Unregister from the Pause Manager
        public void Unregister()
        {
            m_PauseManager.UnregisterObject(this);
        }

        /// Called when the game has just been paused 
        public object[] Pause(object layer)
        {
            // Pausing only raises the flag checked by the update methods. No state is saved, so
            // null is returned.
            m_IsPaused = true;
            return null;
        }

        /// Called when the game is resumed
        public void Resume(object[] param, object layer)
        {
            // Clears the pause flag, so the next Update, FixedUpdate and LateUpdate run again.
            m_IsPaused = false;
        }

    }

    #endregion InGame

}
