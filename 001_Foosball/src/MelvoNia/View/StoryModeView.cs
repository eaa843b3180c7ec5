/*
 * Runs the story-mode campaign screen. It reads the current save's lock table and match index,
 * draws an eight-slot match progression strip with three stars per slot, and fills a team panel
 * for whichever slot the navigation cursor is on. Enter selects the save and calls
 * LoadSaveCampaign, which fills m_Unlocks before LoadMatchProgression and LoadTeamPanel read it. A
 * win comes in through HasWon, which stores the score and sets m_Victory; OnFirstUpdate then runs
 * WonMatch. WonMatch either starts star animations, whose last one finishes the win, or processes
 * unlocks and advances the match index directly, and both paths queue an achievement popup and set
 * m_NeedReload so Update rebuilds the screen once the GUI state machine has no current state.
 * MoveAxis moves the cursor across matches already reached and reloads the panel for the slot it
 * lands on.
 */
using UnityEngine;
using JalbeVio;

namespace MelvoNia.View
{
    public class StoryModeView : Sports.View.GuiView
    {

        /// <summary>
        /// Root of the eight-slot progression strip; every per-slot lookup in LoadMatchProgression
        /// and the cursor lookup search under it.
        /// </summary>
        private GameObject m_MatchProgression;
        /// <summary>
        /// Cursor sprite that DisplayScreenNavigationCursor moves onto the square at
        /// m_LookingTeamIndex.
        /// </summary>
        private tk2dSprite m_NavigationCursor;
        /// <summary>
        /// Created in OnFirstUpdate and exited in Exit; it stays null until the first update, which
        /// is why Exit checks it.
        /// </summary>
        private Gui.GuiState m_FooterForeground = null;
        /// <summary>
        /// Save reference handed to SetCurrentSave in Enter, so the view reads and writes the save
        /// it was built with.
        /// </summary>
        private object m_SaveName = null;

        /// <summary>
        /// Campaign name passed as a string to GetMatch; every match lookup in this class is keyed
        /// by it.
        /// </summary>
        private MelvoNia.Constants.Game.ETeam m_StoryTeam = MelvoNia.Constants.Game.ETeam.Stripped;
        /// <summary>
        /// Team at position 2 of the match at the saved StoryMatchIndex, set by LoadTeamPanel; this
        /// is the match the player can launch.
        /// </summary>
        private MelvoNia.Constants.Game.ETeam m_CurrentTeam = MelvoNia.Constants.Game.ETeam.Stripped;
        /// <summary>
        /// Team shown in the panel for the cursor's slot; when it differs from m_CurrentTeam the
        /// buttons are disabled.
        /// </summary>
        private MelvoNia.Constants.Game.ETeam m_LookingTeam = MelvoNia.Constants.Game.ETeam.Stripped;
        /// <summary>
        /// Slot 0 to 7 under the cursor; the initial 1 is replaced by LoadTeamPanel(false) during
        /// Enter.
        /// </summary>
        private int m_LookingTeamIndex = 1;

        /// <summary>
        /// Set when win processing ends; Update then rebuilds the campaign once no GUI state is
        /// current.
        /// </summary>
        private bool m_NeedReload = false;
        /// <summary>
        /// Set by HasWon and consumed in OnFirstUpdate, so WonMatch runs at most once per win.
        /// </summary>
        private bool m_Victory = false;
        /// <summary>
        /// True until the first LoadSaveCampaign finishes. It decides whether m_Unlocks entries are
        /// added and whether LoadTeamPanel first undoes the previous achievement layout.
        /// </summary>
        private bool m_FirstLoad = true;
        /// <summary>
        /// Opponent rounds for each of the eight matches, shown as "2-" followed by the value.
        /// </summary>
        private int[] m_Scores = new int[8];

        /// <summary>
        /// Per team, three flags read from the lock table: [0] from its second '-' segment, [1]
        /// from its fourth and [2] from its fifth. The index is also the star index drawn by
        /// IsStarAchieved.
        /// </summary>
        private System.Collections.Generic.Dictionary<MelvoNia.Constants.Game.ETeam, bool[]> m_Unlocks =
            new System.Collections.Generic.Dictionary<MelvoNia.Constants.Game.ETeam, bool[]>();
        /// <summary>
        /// Set by HasWon: [0] allows the special-skill unlock and [1] the dribble unlock in
        /// WonMatch. Both start false, so neither unlock happens until HasWon passes flags.
        /// </summary>
        bool[] m_UnlockSkillOrDribble = new bool[2];

        private tk2dSprite m_MiniGameArea;
        private tk2dSprite m_MiniGameSprite;
        private tk2dTextMesh m_MiniGameTextMesh;

        /// <summary>
        /// Built by UnlockPopup one line per call, shown by DisplayAchievementPopup and cleared on
        /// reload.
        /// </summary>
        private string m_PopupText = string.Empty;
        /// <summary>
        /// Star animations still running; only the coroutine that brings this to zero finishes the
        /// win.
        /// </summary>
        private int m_RunningStarCoroutines = 0;

        public StoryModeView()
            : base("StoryMode")
        {
            // Without an argument the view binds to whichever save is current when it is
            // constructed.
            m_SaveName = m_SaveManager.CurrentSaveFileReference;

            m_IsStoryMode = true;
        }

        public StoryModeView(object saveName)
            : base("StoryMode")
        {
            m_SaveName = saveName;

            /* tells that we need to go to story mode when escaping from lower menu */
            m_IsStoryMode = true;
        }

        /// <summary>
        /// Enter the current screen
        /// </summary>
        public override void Enter()
        {
            base.Enter();

            //MiniGame Area
            GameObject go = Finder.FindGameObject(m_BackGround, "UnlockMiniGame", false);
            // The three mini-game elements are found one inside another and hidden until
            // LoadTeamPanel decides whether the viewed team unlocks a mini-game. They are hidden
            // only when all three are found.
            if (go.IsValid("UnlockMiniGame"))
            {
                m_MiniGameArea = go.GetComponent<tk2dSprite>();
                if (m_MiniGameArea.IsValid("UnlockMiniGame Sprite"))
                {
                    go = Finder.FindGameObject(go, "SpriteMiniGame", false);
                    if (go.IsValid("SpriteMiniGame"))
                    {
                        m_MiniGameSprite = go.GetComponent<tk2dSprite>();
                        if (m_MiniGameSprite.IsValid("SpriteMiniGame Sprite"))
                        {
                            // go now points at the sprite object, so the area is searched again to
                            // reach its text child.
                            go = Finder.FindGameObject(m_BackGround, "UnlockMiniGame", false);
                            go = Finder.FindGameObject(go, "TextMiniGame", false);
                            m_MiniGameTextMesh = go.GetComponent<tk2dTextMesh>();
                            if (m_MiniGameTextMesh.IsValid("TextMiniGame TextMesh"))
                            {
                                m_MiniGameArea.renderer.enabled = false;
                                m_MiniGameSprite.renderer.enabled = false;
                                m_MiniGameTextMesh.renderer.enabled = false;
                            }
                        }
                    }
                }
            }

            m_MatchProgression = Finder.FindGameObject(m_BackGround, "MatchProgression", false);
            if (m_MatchProgression.IsValid("MatchProgression"))
            {
                go = Finder.FindGameObject(m_MatchProgression, "NavigationCursor", false);
                if (go.IsValid("NavigationCursor GO"))
                {
                    m_NavigationCursor = go.GetComponent<tk2dSprite>();
                    m_NavigationCursor.IsValid("NavigationCursor sprite");
                }
            }

            // The save must be selected before the lock table loads and before LoadSaveCampaign
            // reads "LockTable", "StoryMatchIndex" and the scores from it.
            m_SaveManager.SetCurrentSave(m_SaveName);

            m_LockTableManager.LoadLockTable();

            // Set header texts
            m_GuiFSM.SetHeaderScrollingText(Localization.GetLocalizedText("MelvoNia.View.StoryModeView_HeaderText"));
            m_GuiFSM.SetHeaderTitle(Localization.GetLocalizedText("StoryMode"));

            // Passing false lets the "New" marker show if the save has ManagementNews set.
            DisplayManagementNews(false);

            LoadSaveCampaign();
        }

        /// <summary>
        /// Actions that depends on the Update function
        /// </summary>
        public override void OnFirstUpdate()
        {
            base.OnFirstUpdate();

            // Prepare velcro strips footer states to display
            m_FooterForeground = new Gui.FooterLegendStoryMode();
            m_GuiFSM.ActivateState(m_FooterForeground);

            // The win is processed here, after Enter has built the screen and the footer is
            // active; clearing the flag keeps it from running again.
            if (m_Victory)
            {
                WonMatch();
                m_Victory = false;
            }
        }

        /// <summary>
        /// Exit the current screen and release its resources
        /// </summary>
        public override void Exit()
        {
            base.Exit();

            if (m_FooterForeground != null)
            {
                m_FooterForeground.Exit();
            }
        }

        /// <summary>
        /// Destroys the current view and its Gameobject
        /// </summary>
        public override void OnDelete()
        {
            base.OnDelete();
        }

        /// <summary>
        /// Handle the custom logic every frame
        /// </summary>
        public override void Update()
        {
            base.Update();

            if (m_GuiFSM.GetCurrentState() == null && m_NeedReload == true) // Make sure no popup appears before killing this
            {
                // The rebuild reads the advanced match index and new unlocks, then re-applies the
                // button locks. Pending unlock requests are cancelled and the popup text cleared
                // so the next win starts with none.
                LoadSaveCampaign();
                LockButtons();
                SetEnableButtons(true);
                m_LockTableManager.CancelUnlockReqests();
                m_NeedReload = false;
                m_PopupText = string.Empty;
            }
        }

        /// <summary>
        /// Handle the custom logic every fixed framerate
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
        }

        /// <summary>
        /// Handle the custom logic at each last frame of update 
        /// </summary>
        public override void LateUpdate()
        {
            base.LateUpdate();
        }

        /// <summary>
        /// Initialize the view
        /// </summary>
        protected override void Init()
        {
            base.Init();

            m_PageView = Constants.ExchangeTable.EGuiPagesId.StoryMode;
        }

        /// <summary>
        /// Disable or enable item buttons
        /// </summary>
        public override void SetEnableButtons(bool enableButtons)
        {
            base.SetEnableButtons(enableButtons);

            // Disabling the buttons also hides the "New" marker; enabling shows it again only if
            // the save asks for it.
            bool disableNews = !enableButtons;
            DisplayManagementNews(disableNews);
        }

        /// <summary>
        /// Setup the prefab
        /// </summary>
        /// <param name="resPath">The path.</param>
        protected override void LoadPrefab(string resPath)
        {
            // The given path is ignored; this view always loads "MasterViews/StoryMode".
            base.LoadPrefab("MasterViews/StoryMode");
        }

        /// <summary>
        /// Lock the team buttons exept the one you can play
        /// </summary>
        protected override void LockButtons()
        {
            // When the current team is Granates no button is changed; otherwise every navigable
            // item is passed on and only names containing "Button_NextGame" are touched.
            System.Collections.Generic.List<Transform> navigableItems = new System.Collections.Generic.List<Transform>(GetNavigableItems());
            foreach (Transform navigableItem in navigableItems)
            {
                // Lock all the buttons except the next game from the custom campaign
                if (m_CurrentTeam != Constants.Game.ETeam.Granates)
                {
                    LockButtonNextGame(navigableItem.gameObject, "Button_NextGame");
                }
            }
        }

        /// <summary>
        /// Returns true only for a matching button in the demo version; LockButtons ignores the
        /// result.
        /// </summary>
        private bool LockButtonNextGame(GameObject teamButton, string buttonKey)
        {
            bool locked = false;

            if (teamButton.name.Contains(buttonKey))
            {
                // The "Button_" prefix is cut off, so "Button_NextGame" gives "NextGame" and the
                // launch message "LaunchNextGame".
                string teamName = teamButton.name.Remove(0, "Button_".Length);

                MenuButton button = teamButton.GetComponent<MenuButton>();
                if (button != null)
                {
                    // In the demo version every child sprite is greyed to 0.35 and the button
                    // sends "GoToShopPopUp" instead of launching.
                    if (m_LockTableManager.IsDemoVersion)
                    {
                        locked = true;

                        tk2dSprite[] tk2dSpr = button.GetComponentsInChildren<tk2dSprite>();
                        foreach (tk2dSprite spr in tk2dSpr)
                        {
                            spr.color = new Color(0.35f, 0.35f, 0.35f, 1.0f);
                        }
                        button.messageName = "GoToShopPopUp";
                    }
                    else
                    {
                        // Full white and the launch message are set again, undoing any earlier
                        // greying.
                        locked = false;

                        tk2dSprite[] tk2dSpr = button.GetComponentsInChildren<tk2dSprite>();
                        foreach (tk2dSprite spr in tk2dSpr)
                        {
                            spr.color = Color.white;
                            button.messageName = "Launch" + teamName;
                        }
                    }
                }
            }
            return locked;
        }

        private void LoadSaveCampaign()
        {
            #region Load campaign lock into array
            // The lock table is a '-'-separated string; only segments 1, 3 and 4 are read here,
            // and each must have a character at every team value below 10.
            string lockTable = (string)m_SaveManager.GetValue("LockTable");
            string[] lockTables = lockTable.Split('-');

            string uniqueChars = lockTables[1];
            string skills = lockTables[3];
            string spirits = lockTables[4];

            // Entries are added only on the first load because Dictionary.Add throws on a key
            // already present; later loads overwrite the same arrays. A flag is true only when its
            // character equals the manager's UnlockedChar.
            for (MelvoNia.Constants.Game.ETeam j = MelvoNia.Constants.Game.ETeam.DefaultTeam; (int)j < 10; j++)
            {
                if (m_FirstLoad)
                {
                    m_Unlocks.Add(j, new bool[3]);
                }
                m_Unlocks[j][0] = uniqueChars[(int)j] == m_LockTableManager.UnlockedChar ? true : false;
                m_Unlocks[j][1] = skills[(int)j] == m_LockTableManager.UnlockedChar ? true : false;
                m_Unlocks[j][2] = spirits[(int)j] == m_LockTableManager.UnlockedChar ? true : false;
            }
            #endregion Load campaign lock into array

            // Both loaders read m_Unlocks, and LoadTeamPanel reads m_FirstLoad, so the flag is
            // cleared only after they run.
            LoadMatchProgression();
            LoadTeamPanel(false);

            m_FirstLoad = false;
        }

        /// <summary>
        /// Draws each of the eight slots by comparing it with StoryMatchIndex modulo 8, sets its
        /// three stars and stores a progression percentage in the save. Example: index 3 shows
        /// slots 0 to 2 as played with scores, slot 3 as the current match and slots 4 to 7 greyed;
        /// at index 8 the modulo makes slot 0 the current one again.
        /// </summary>
        private void LoadMatchProgression()
        {
            MelvoNia.Config.ConfigCampaigns campaignConfig = m_ConfigManager.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.Campaigns) as MelvoNia.Config.ConfigCampaigns;
            int savedIndex = (int)m_SaveManager.GetValue("StoryMatchIndex");
            int achivedMatchIndex = 0;
            for (int i = 0; i < 8; i++)
            {
                // Scores are read for every slot, including ones not yet played.
                m_Scores[i] = (int)m_SaveManager.GetValue("MatchScore" + i);
                // Position 2 of the match array is the team whose captain icon and stars this slot
                // shows.
                MelvoNia.Constants.Game.ETeam[] matchList = campaignConfig.GetMatch(m_StoryTeam.ToString(), i);
                if (i < savedIndex % 8)
                {
                    string objectToFind = i.ToString() + "_TeamSquare";
                    string spriteToSet = "Square_Deselected";
                    SetGOSprite(objectToFind, spriteToSet, m_MatchProgression);

                    objectToFind = i.ToString() + "_CaptainIcon";
                    spriteToSet = "Square_" + matchList[2].ToString();
                    SetGOSprite(objectToFind, spriteToSet, m_MatchProgression);

                    objectToFind = i.ToString() + "_Slide";
                    spriteToSet = "StorySlide_Full";
                    SetGOSprite(objectToFind, spriteToSet, m_MatchProgression);

                    objectToFind = i.ToString() + "_MatchScore";
                    GameObject matchScore = Finder.FindGameObject(m_BackGround, objectToFind, false);
                    // Played slots show "2-" plus the stored opponent rounds, so 1 becomes "2-1".
                    SetText(matchScore.GetComponent<tk2dTextMesh>(), "2-" + m_Scores[i]);
                    matchScore.renderer.enabled = true;
                }
                else if (i == savedIndex % 8)
                {
                    string objectToFind = i.ToString() + "_TeamSquare";
                    string spriteToSet = "Square_Story";
                    SetGOSprite(objectToFind, spriteToSet, m_MatchProgression);

                    objectToFind = i.ToString() + "_CaptainIcon";
                    spriteToSet = "Square_" + matchList[2].ToString();
                    SetGOSprite(objectToFind, spriteToSet, m_MatchProgression);

                    objectToFind = i.ToString() + "_Slide";
                    spriteToSet = "StorySlide_Empty";
                    SetGOSprite(objectToFind, spriteToSet, m_MatchProgression);

                    objectToFind = i.ToString() + "_MatchScore";
                    GameObject matchScore = Finder.FindGameObject(m_BackGround, objectToFind, false);
                    if (matchScore != null)
                    {
                        matchScore.renderer.enabled = false;
                    }
                }
                else if (i >= savedIndex % 8)
                {
                    string objectToFind = i.ToString() + "_TeamSquare";
                    string spriteToSet = "Square_BlackWhite";
                    SetGOSprite(objectToFind, spriteToSet, m_MatchProgression);

                    objectToFind = i.ToString() + "_CaptainIcon";
                    spriteToSet = "Square_" + matchList[2].ToString() + "_Grey";
                    SetGOSprite(objectToFind, spriteToSet, m_MatchProgression);

                    objectToFind = i.ToString() + "_Slide";
                    spriteToSet = "StorySlide_Empty";
                    SetGOSprite(objectToFind, spriteToSet, m_MatchProgression);

                    objectToFind = i.ToString() + "_MatchScore";
                    GameObject matchScore = Finder.FindGameObject(m_BackGround, objectToFind, false);
                    if (matchScore != null)
                    {
                        matchScore.renderer.enabled = false;
                    }
                }
                // Star sprites come from the slot team's m_Unlocks flags; each true flag is
                // counted once per slot whose star object and sprite exist.
                for (int j = 0; j < 3; j++)
                {
                    GameObject goStar = Finder.FindGameObject(m_MatchProgression, i + "_Star" + j, false);
                    if (goStar != null)
                    {
                        tk2dSprite star = goStar.GetComponent<tk2dSprite>();
                        if (star != null)
                        {
                            star.SetSprite(IsStarAchieved(matchList[2], j));
                            if (m_Unlocks[matchList[2]][j])
                            {
                                achivedMatchIndex++;
                            }
                        }
                    }
                }
            }

            // Calculated in % of campaign achievement
            float matchIndexF = savedIndex > 8 ? 8 : savedIndex;
            float achievedF = achivedMatchIndex;
            // Each match reached, capped at 8, and each counted star adds 3.33. Example: 3 matches
            // and 5 stars give 26.64; 30 in total give 99.9, which the check below turns into 100.
            float ProgressionPercent = 3.33f * (matchIndexF + achievedF);

            if (ProgressionPercent > 99.0f)
            {
                // So it will be displayed as 100%
                ProgressionPercent = 100.0f;
            }

            m_SaveManager.SetValue("ProgressionPercent", ProgressionPercent);
            // The percentage is written to the save on every load, not only after a win.
            m_SaveManager.WriteSaves();
        }

        /// <summary>
        /// The cursor is scaled to 1.1 when the viewed team is the playable one and 1.0 otherwise,
        /// and placed 0.2 toward negative z from the slot square. If the square is missing the
        /// cursor keeps its old place.
        /// </summary>
        private void DisplayScreenNavigationCursor()
        {
            string lookingTeamIndex = m_LookingTeamIndex.ToString() + "_TeamSquare";
            GameObject nextButton = Finder.FindGameObject(m_MatchProgression, lookingTeamIndex, false);
            if (nextButton != null)
            {
                float scaleForCursor = m_CurrentTeam != m_LookingTeam ? 1.0f : 1.1f;
                m_NavigationCursor.transform.localScale = scaleForCursor * Vector3.one;
                Vector3 newPosition = nextButton.transform.position + new Vector3(0.0f, 0.0f, -0.2f);
                m_NavigationCursor.transform.position = newPosition;
            }
        }

        /// <summary>
        /// Set description and achievement for the chosen team
        /// </summary>
        private void LoadTeamPanel(bool forLookingInfos)
        {
            // forLookingInfos true keeps the slot chosen by MoveAxis; false moves the cursor back
            // to the saved match. m_CurrentTeam is refreshed from the save on every call either
            // way.
            GameObject teamPanel = Finder.FindGameObject(m_BackGround, "TeamPanel", false);
            if (teamPanel != null)
            {
                MelvoNia.Config.ConfigCampaigns campaignConfig = m_ConfigManager.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.Campaigns) as MelvoNia.Config.ConfigCampaigns;
                int savedIndex = (int)m_SaveManager.GetValue("StoryMatchIndex");
                MelvoNia.Constants.Game.ETeam[] matchList = campaignConfig.GetMatch(m_StoryTeam.ToString(), savedIndex);
                m_CurrentTeam = matchList[2];
                if (!forLookingInfos)
                {
                    /* Load team panel after winning the current team game */
                    m_LookingTeamIndex = savedIndex % 8;
                    m_LookingTeam = m_CurrentTeam;
                }

                DisplayScreenNavigationCursor();
                // Buttons work only when the panel shows the playable team; browsing back to an
                // earlier opponent disables them.
                if (m_CurrentTeam != m_LookingTeam)
                {
                    SetEnableButtons(false);
                }
                else
                {
                    SetEnableButtons(true);
                }

                /* Captain */
                string objectToFind = "CaptainPosing";
                // Keys are built from the team name, so a Stripped team uses "Captain_Stripped",
                // "TeamStripped" and "StrippedDescription".
                string spriteToSet = "Captain_" + m_LookingTeam.ToString();
                SetGOSprite(objectToFind, spriteToSet, teamPanel);

                GameObject goText = Finder.FindGameObject(teamPanel, "TeamName", false);
                if (goText != null)
                {
                    tk2dTextMesh textMesh = goText.GetComponentInChildren<tk2dTextMesh>();
                    if (textMesh != null)
                    {
                        SetText(textMesh, Localization.GetLocalizedText("Team" + m_LookingTeam.ToString()));
                    }
                }

                /* Description */
                goText = Finder.FindGameObject(teamPanel, "TeamDescription", false);
                if (goText != null)
                {
                    tk2dTextMesh textMesh = goText.GetComponentInChildren<tk2dTextMesh>();
                    if (textMesh != null)
                    {
                        SetText(textMesh, Localization.GetLocalizedText(m_LookingTeam.ToString() + "Description"));
                    }
                }

                /* Mini-Game */
                Constants.Game.EGameMode teamMiniGame = m_UnlockTable.GetUnlockGameMode(m_LookingTeam);

                // The mini-game block is hidden when the debug feature disables mini-games or when
                // the team unlocks no game mode (the unlock table then gives the zero value,
                // Foosball).
                if (!DebugComponent_GUI.NoMiniGamesBuildFeature && teamMiniGame != Constants.Game.EGameMode.Foosball)
                {
                    string nameMiniGame = Localization.GetLocalizedText(teamMiniGame.ToString());
                    string minigameText = Localization.GetLocalizedText("UnlockMiniGame") + "\n" + nameMiniGame;

                    SetText(m_MiniGameTextMesh, minigameText);
                    // The icon sprite name is "Icon_" followed by the game mode's name.
                    m_MiniGameSprite.SetSprite("Icon_" + teamMiniGame);

                    m_MiniGameArea.renderer.enabled = true;
                    m_MiniGameSprite.renderer.enabled = true;
                    m_MiniGameTextMesh.renderer.enabled = true;
                }
                else
                {
                    m_MiniGameArea.renderer.enabled = false;
                    m_MiniGameSprite.renderer.enabled = false;
                    m_MiniGameTextMesh.renderer.enabled = false;
                }

                // An achievement with nothing to unlock is pushed 100 to the left, and each one
                // after it moves up by 0.75 per hidden entry. After the first load, this
                // loop first undoes that layout. Any entry left of -50 counts as hidden and is
                // moved back. On the first load nothing has moved yet, so the loop is skipped.
                GameObject achievementObject = null;
                float offsetPositionAchivement = 0.0f;
                // Example: if only entry 1 had nothing to unlock, it sits 100 to the left and
                // entry 2 sits 0.75 higher. This loop leaves entry 0, moves entry 1 back by 100,
                // then lowers entry 2 by 0.75. Like the layout loop, it skips entries without a
                // sprite.
                if (m_NeedReload || forLookingInfos || !m_FirstLoad)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        achievementObject = Finder.FindGameObject(teamPanel, "Achievement" + i, false);
                        if (achievementObject != null && achievementObject.GetComponentInChildren<tk2dSprite>() != null)
                        {
                            achievementObject.transform.localPosition += new Vector3(0.0f, -offsetPositionAchivement, 0.0f);

                            if (achievementObject.transform.localPosition.x < -50.0f)
                            {
                                achievementObject.transform.localPosition += new Vector3(100.0f, 0.0f, 0.0f);
                                offsetPositionAchivement += 0.75f;
                            }
                        }
                    }
                }

                // The offset restarts at zero so each hidden entry shifts only the entries after
                // it in this pass.
                offsetPositionAchivement = 0.0f;
                for (int i = 0; i < 3; i++)
                {
                    achievementObject = Finder.FindGameObject(teamPanel, "Achievement" + i, false);
                    if (achievementObject != null)
                    {
                        tk2dSprite achievementStar = achievementObject.GetComponentInChildren<tk2dSprite>();
                        if (achievementStar != null)
                        {
                            // The unlock check always prefixes the team, as in
                            // "StrippedAchievementWinMatch" or "StrippedAchievement1"; the first
                            // description key is team-prefixed only for entries 1 and 2.
                            string achievementName = i == 0 ? "AchievementWinMatch" : "Achievement" + i;
                            achievementObject.transform.Translate(new Vector3(0.0f, offsetPositionAchivement, 0.0f));

                            if (m_UnlockTable.IsThereAnythingToUnlock(m_LookingTeam.ToString() + achievementName))
                            {
                                achievementStar.SetSprite(IsStarAchieved(m_LookingTeam, i));
                                tk2dTextMesh textMesh = achievementObject.GetComponentInChildren<tk2dTextMesh>();
                                // An entry whose text mesh is empty keeps no description.
                                if (textMesh != null && textMesh.text != string.Empty)
                                {
                                    string descriptionText = i == 0 ? Localization.GetLocalizedText(achievementName) : Localization.GetLocalizedText(m_LookingTeam + achievementName);
                                    descriptionText += " ";
                                    // The Ultimate team reads its own "Ultimate" Infos key; the
                                    // team name fills both {0} and {1} of the joined text.
                                    string descriptionKey = m_LookingTeam == MelvoNia.Constants.Game.ETeam.Ultimate ? "Ultimate" : string.Empty;
                                    descriptionKey += achievementName + "Infos";
                                    descriptionText += Localization.GetLocalizedText(descriptionKey);
                                    SetText(textMesh, string.Format(descriptionText, m_LookingTeam, m_LookingTeam));
                                }
                            }
                            else
                            {
                                achievementObject.transform.localPosition += new Vector3(-100.0f, 0.0f, 0.0f);
                                offsetPositionAchivement += 0.75f;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Set a sprite in a gameobject
        /// </summary>
        /// <returns>False if the object is not found</returns>
        /// <param name="gOToFind">The name of the gameobject to search</param>
        /// <param name="spriteToSet">The name of the sprite</param>
        /// <param name="gORoot">The gameObject where the first search is done</param>
        private bool SetGOSprite(string gOToFind, string spriteToSet, GameObject gORoot)
        {
            GameObject go = Finder.FindGameObject(gORoot, gOToFind, false);
            if (go != null)
            {
                tk2dSprite sprite = go.GetComponent<tk2dSprite>();
                if (sprite != null)
                {
                    sprite.SetSprite(spriteToSet);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps a team's flag j to a star sprite name; the team must have an m_Unlocks entry, which
        /// LoadSaveCampaign adds for team values below 10, or the lookup throws.
        /// </summary>
        private string IsStarAchieved(MelvoNia.Constants.Game.ETeam i, int j)
        {
            string starState = m_Unlocks[i][j] ? "Stars_Full" : "Stars_Empty";
            return starState;
        }

        /// <summary>
        /// Three separate checks can each start a star animation: team, field or spirit still
        /// locked gives star 0; a locked special skill allowed by HasWon gives star 1; a locked
        /// dribble allowed by HasWon gives star 2. If any star starts, the last StarAnimAndGoNext
        /// to finish completes the win; otherwise it is completed here.
        /// </summary>
        private void WonMatch()
        {
            bool starAchieved = false;
            // The Ultimate team skips every check, so its win always takes the no-star path below.
            if (m_CurrentTeam == Constants.Game.ETeam.Ultimate)
            {
            }
            else
            {
                bool locked = false;
                // Any one of the three still locked is enough; then the team, field, spirit and
                // game-mode unlocks from the unlock table are all requested together.
                if (m_LockTableManager.IsFieldLocked(m_CurrentTeam, out locked) ||
                    m_LockTableManager.IsTeamLocked(m_CurrentTeam, out locked) ||
                    m_LockTableManager.IsSpiritLocked(m_CurrentTeam, out locked))
                {
                    MelvoNia.Constants.Game.ETeam unlockTeam = m_UnlockTable.GetUnlockTeam(m_CurrentTeam);
                    MelvoNia.Constants.Game.ETeam unlockField = m_UnlockTable.GetUnlockField(m_CurrentTeam);
                    MelvoNia.Constants.Game.ETeam unlockSpirit = m_UnlockTable.GetUnlockSpirit(m_CurrentTeam);
                    MelvoNia.Constants.Game.EGameMode unlockGameMode = m_UnlockTable.GetUnlockGameMode(m_CurrentTeam);

                    m_LockTableManager.AskForUnlock(MelvoNia.Constants.Game.ELockable.Team, unlockTeam);
                    m_LockTableManager.AskForUnlock(MelvoNia.Constants.Game.ELockable.Field, unlockField);
                    m_LockTableManager.AskForUnlock(MelvoNia.Constants.Game.ELockable.Spirit, unlockSpirit);
                    m_LockTableManager.AskForUnlock(MelvoNia.Constants.Game.ELockable.GameMode, unlockGameMode);

                    // Pending requests are applied to the lock table of the
                    // "SolleriaGlobalParameters" save. Then the previous save and its lock table
                    // are restored. Writing first keeps the current save's pending values.
                    // Reloading at the end keeps later lock checks on this save's table.
                    m_SaveManager.WriteSaves();
                    object lastSaveName = m_SaveManager.CurrentSaveFileReference;
                    m_SaveManager.SetCurrentSave("SolleriaGlobalParameters");

                    m_LockTableManager.LoadLockTable();
                    m_LockTableManager.ProcessUnlockRequests(false, null);
                    m_LockTableManager.SaveLockTable();

                    m_SaveManager.WriteSaves();
                    m_SaveManager.SetCurrentSave(lastSaveName);
                    m_LockTableManager.LoadLockTable();

                    LaunchStarCoroutine(0);
                    starAchieved = true;
                }
                if (m_UnlockSkillOrDribble[0] &&
                    m_LockTableManager.IsSpecialSkillLocked(m_CurrentTeam, out locked))
                {
                    MelvoNia.Constants.Game.ETeam unlockSkill = m_UnlockTable.GetUnlockSkill(m_CurrentTeam);

                    m_LockTableManager.AskForUnlock(MelvoNia.Constants.Game.ELockable.SuperSkill, unlockSkill);

                    // ManagementNews is set on the story save before the switch, so
                    // DisplayManagementNews shows the "New" marker for this save.
                    m_SaveManager.SetValue("ManagementNews", true);
                    m_SaveManager.WriteSaves();
                    object lastSaveName = m_SaveManager.CurrentSaveFileReference;
                    m_SaveManager.SetCurrentSave("SolleriaGlobalParameters");

                    m_LockTableManager.LoadLockTable();
                    m_LockTableManager.ProcessUnlockRequests(false, null);
                    m_LockTableManager.SaveLockTable();

                    m_SaveManager.WriteSaves();
                    m_SaveManager.SetCurrentSave(lastSaveName);
                    m_LockTableManager.LoadLockTable();

                    LaunchStarCoroutine(1);
                    starAchieved = true;
                }
                if (m_UnlockSkillOrDribble[1] &&
                    m_LockTableManager.IsDribbleLocked(m_CurrentTeam, out locked))
                {
                    MelvoNia.Constants.Game.ETeam unlockDribble = m_UnlockTable.GetUnlockDribble(m_CurrentTeam);

                    m_LockTableManager.AskForUnlock(MelvoNia.Constants.Game.ELockable.Dribble, unlockDribble);

                    m_SaveManager.SetValue("ManagementNews", true);
                    m_SaveManager.WriteSaves();
                    object lastSaveName = m_SaveManager.CurrentSaveFileReference;
                    m_SaveManager.SetCurrentSave("SolleriaGlobalParameters");

                    m_LockTableManager.LoadLockTable();
                    m_LockTableManager.ProcessUnlockRequests(false, null);
                    m_LockTableManager.SaveLockTable();

                    // Get back Lock Table for the current save name
                    m_SaveManager.WriteSaves();
                    m_SaveManager.SetCurrentSave(lastSaveName);
                    m_LockTableManager.LoadLockTable();

                    LaunchStarCoroutine(2);
                    starAchieved = true;
                }
            }

            // Nothing unlocked ?
            if (!starAchieved)
            {
                // This does on the current save what the last star coroutine does: process
                // requests with UnlockPopup collecting popup lines, save the lock table, then
                // advance StoryMatchIndex by one, here without the team check.
                m_LockTableManager.ProcessUnlockRequests(false, new LockTableManager.UnlockEvent(this.UnlockPopup));
                m_LockTableManager.SaveLockTable();
                int actualMatchIndex = (int)m_SaveManager.GetValue("StoryMatchIndex");
                m_SaveManager.SetValue("StoryMatchIndex", actualMatchIndex + 1);
                m_SaveManager.WriteSaves();

                DisplayAchievementPopup();

                // Update rebuilds the screen once the popup and any other GUI state are gone.
                m_NeedReload = true;
            }
        }

        /// <summary>
        /// Sets the panel star to full and starts its pulse. The counter rises before
        /// StartCoroutine, so it already includes this animation; if the star object is missing
        /// nothing starts and the counter is unchanged.
        /// </summary>
        private void LaunchStarCoroutine(int starIndex)
        {
            GameObject teamPanel = Finder.FindGameObject(m_BackGround, "TeamPanel", false);
            if (teamPanel != null)
            {
                GameObject star = Finder.FindGameObject(teamPanel, "Star" + starIndex, false);
                if (star != null)
                {
                    tk2dSprite starSprite = star.GetComponent<tk2dSprite>();
                    if (starSprite != null)
                    {
                        starSprite.SetSprite("Stars_Full");
                    }
                    m_RunningStarCoroutines++;
                    CoroutineManager.Instance.StartCoroutine(StarAnimAndGoNext(star, star.transform.localScale, 1.0f, 5.0f));
                }
            }
        }

        /// <summary>
        /// Compares teams, not slot indices.
        /// </summary>
        public bool IsOnNextMatch()
        {
            return m_CurrentTeam == m_LookingTeam;
        }

        /// <summary>
        /// Set the panel to the current team
        /// </summary>
        public void GoToNextMatch()
        {
            // Passing false moves the cursor and panel back to the saved match index.
            LoadTeamPanel(false);
        }


        /// <summary>
        /// Show or hide the 'Nouveau' next to squad management menu
        /// </summary>
        public void DisplayManagementNews(bool forceHide)
        {
            // The label is relocalised on every call; it shows only when the save's ManagementNews
            // is true and forceHide is false.
            GameObject goText = Finder.FindGameObject(m_BackGround, "Text_New", false);
            if (goText.IsValid("StoryMode: Text_New"))
            {
                tk2dTextMesh textMesh = goText.GetComponent<tk2dTextMesh>();
                if (textMesh.IsValid("StoryMode: Text_New Mesh"))
                {
                    SetText(textMesh, Localization.GetLocalizedText("New"));
                }

                if ((bool)m_SaveManager.GetValue("ManagementNews") && !forceHide)
                {
                    goText.renderer.enabled = true;
                }
                else
                {
                    goText.renderer.enabled = false;
                }
            }
        }

        /// <summary>
        /// Unlock popup
        /// </summary>
        private void UnlockPopup(MelvoNia.Constants.Game.ELockable lockType)
        {
            // Passed to ProcessUnlockRequests as its event; each call appends one line. The key is
            // "Unlock" plus the lock type, and {0} gets the game mode for GameMode and the current
            // team otherwise, so a Team unlock reads "UnlockTeam" with the team filled in.
            string unlockText = Localization.GetLocalizedText("Unlock" + lockType.ToString());
            object unlock = null;
            string temp;
            switch (lockType)
            {
                case MelvoNia.Constants.Game.ELockable.GameMode:
                    unlock = m_UnlockTable.GetUnlockGameMode(m_CurrentTeam);
                    break;
                default:
                    unlock = m_CurrentTeam;
                    break;
            }
            temp = unlockText + "\n";
            temp = string.Format(temp, unlock);
            m_PopupText += temp;
        }

        private void DisplayAchievementPopup()
        {
            if (!string.IsNullOrEmpty(m_PopupText))
            {
                // Nothing opens when no unlock added text; the popup opens over the current GUI
                // state.
                m_GuiFSM.ActivateStateAsPopup(new Gui.GuiAchievementPopup(m_PopupText), m_GuiFSM.GetCurrentState());
            }
        }

        /// <summary>
        /// Records a win; m_Victory is read only in OnFirstUpdate, so this must run before the
        /// view's first update to trigger WonMatch. The flag array is kept by reference, not
        /// copied. Example: StoryMatchIndex 10 and 1 opponent round store 1 in slot 2 and in
        /// "MatchScore2".
        /// </summary>
        public void HasWon(int opponentRounds, bool[] unlockSkillOrDribble)
        {
            SetEnableButtons(false);
            m_MiniGameArea.renderer.enabled = false;
            m_MiniGameSprite.renderer.enabled = false;
            m_MiniGameTextMesh.renderer.enabled = false;
            m_Victory = true;
            m_UnlockSkillOrDribble = unlockSkillOrDribble;
            int actualMatchIndex = (int)m_SaveManager.GetValue("StoryMatchIndex");
            actualMatchIndex %= 8;
            m_Scores[actualMatchIndex] = opponentRounds;
            m_SaveManager.SetValue("MatchScore" + actualMatchIndex, opponentRounds);
            m_SaveManager.WriteSaves();
        }

        /// <summary>
        /// Pulses a star from startScale to endScale times its default scale in 0.5 s and back in
        /// 0.5 s, timed with realtimeSinceStartup so a zero timeScale does not stop it. The GUI
        /// manager's controller is paused for this view during the pulse.
        /// </summary>
        public System.Collections.IEnumerator StarAnimAndGoNext(GameObject star, Vector3 defaultScale, float startScale, float endScale)
        {
            m_GuiManager.PauseController(this);
            float scaleTime = 0.5f;
            float t0 = Time.realtimeSinceStartup;
            Vector3 scale = defaultScale;
            float s = 0.0f;
            //scale to endsize
            while (s < scaleTime)
            {
                float t = Mathf.Clamp01(s / scaleTime);
                // Example with LaunchStarCoroutine's 1 to 5 range: at 0.25 s t is 0.5, so the star
                // is 3 times its default scale.
                float scl = Mathf.Lerp(startScale, endScale, t);
                scale = defaultScale * scl;
                star.transform.localScale = scale;
                yield return null;
                s = Time.realtimeSinceStartup - t0;
            }
            // Snaps exactly to the end scale, since the loop can stop before t reaches 1.
            star.transform.localScale = defaultScale * endScale;
            s = 0.0f;
            // scale back to default size.
            t0 = Time.realtimeSinceStartup;
            while (s < scaleTime)
            {
                float t = Mathf.Clamp01(s / scaleTime);
                float scl = Mathf.Lerp(endScale, startScale, t);
                scale = defaultScale * scl;
                star.transform.localScale = scale;
                yield return null;
                s = Time.realtimeSinceStartup - t0;
            }
            star.transform.localScale = defaultScale * startScale;

            // This wait counts frames, not time: adding fixedDeltaTime from 0.5 to 1.0 takes 25
            // frames at a fixedDeltaTime of 0.02.
            float counter = 0.5f;
            while (counter < 1.0f)
            {
                counter += Time.fixedDeltaTime;
                yield return null;
            }

            // Each coroutine resumes the controller once, matching its own pause; all but the last
            // stop here.
            m_RunningStarCoroutines--;
            if (m_RunningStarCoroutines > 0)
            {
                m_GuiManager.ResumeController(this);
                yield break;
            }

            // Pending requests are processed on the story save, with UnlockPopup building the
            // popup text.
            m_LockTableManager.ProcessUnlockRequests(false, new LockTableManager.UnlockEvent(this.UnlockPopup));
            m_LockTableManager.SaveLockTable();

            int actualMatchIndex = (int)m_SaveManager.GetValue("StoryMatchIndex");
            MelvoNia.Config.ConfigCampaigns campaignConfig = m_ConfigManager.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.Campaigns) as MelvoNia.Config.ConfigCampaigns;
            MelvoNia.Constants.Game.ETeam[] matchList = campaignConfig.GetMatch(m_StoryTeam.ToString(), actualMatchIndex);
            // Only the last star coroutine to finish reaches this point, and WonMatch can start up
            // to three of them. m_CurrentTeam only changes on the reload in Update, so the index
            // advances only while the saved index still points at the current match.
            if (m_CurrentTeam == matchList[2])
            {
                m_SaveManager.SetValue("StoryMatchIndex", actualMatchIndex + 1);
                m_SaveManager.WriteSaves();
            }

            DisplayAchievementPopup();

            m_NeedReload = true;
            m_GuiManager.ResumeController(this);
        }

        /// <summary>
        /// Up and down move between buttons only while the cursor is on the playable slot. Right
        /// stops at slot 7 and at the current slot, so matches not yet reached cannot be viewed;
        /// left stops at 0. Example: with current slot 3 and the cursor on 3, right does nothing
        /// and left moves to 2, disabling the buttons unless match 2 has the same team.
        /// </summary>
        public override void MoveAxis(Vector3 axis, HumanPlayer.MenuController menuController)
        {
            int actualMatchIndex = (int)m_SaveManager.GetValue("StoryMatchIndex");
            actualMatchIndex %= 8;
            if (m_LookingTeamIndex == actualMatchIndex)
            {
                if (axis.z > menuController.EffectiveLimit)
                {
                    GetNextButtonUp();
                    menuController.ResetTimers();
                }
                else if (axis.z < -menuController.EffectiveLimit)
                {
                    GetNextButtonDown();
                    menuController.ResetTimers();
                }
            }
            bool changeTeam = false;
            if (axis.x > menuController.EffectiveLimit)
            {
                if (m_LookingTeamIndex < 7 && m_LookingTeamIndex < actualMatchIndex)
                {
                    m_LookingTeamIndex++;
                    changeTeam = true;
                    menuController.ResetTimers();
                }
            }
            else if (axis.x < -menuController.EffectiveLimit && m_LookingTeamIndex > 0)
            {
                m_LookingTeamIndex--;
                changeTeam = true;
                menuController.ResetTimers();
            }

            MelvoNia.Config.ConfigCampaigns campaignConfig = m_ConfigManager.GetConfigFile(MelvoNia.Constants.Game.EConfigFile.Campaigns) as MelvoNia.Config.ConfigCampaigns;
            MelvoNia.Constants.Game.ETeam[] matchList = campaignConfig.GetMatch(m_StoryTeam.ToString(), m_LookingTeamIndex);
            // The viewed team is refreshed on every call, even without movement; the panel reloads
            // only when the slot changed.
            m_LookingTeam = matchList[2];
            if (changeTeam)
            {
                LoadTeamPanel(true);
            }
        }
    }
}
