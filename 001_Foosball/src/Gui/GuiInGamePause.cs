/*
 * Runs the in-game pause screen and, in story mode, fills a team panel with a captain image, team
 * name, description and up to three achievement slots. Story mode comes from the game factory only
 * when the in-game state is a GuiInGameHUD; otherwise the achievements panel is destroyed. The
 * shown team is the third entry of the campaign match at the saved story match index. Its unlock
 * flags are read from the saved lock table into m_Unlocks. Each slot then shows a full or empty
 * star, or is shifted out of view when nothing is left to unlock.
 */
using static MelvoNia.Constants.Game;
using System;
using UnityEngine;
using MelvoNia.Config;
using JalbeVio;
using Foosball.Game;
using System.Collections.Generic;


namespace Gui
{
    public class GuiInGamePause : GuiState
    {
        GameObject m_AchievementsScreenPrefab = null;

        UnlockTable m_UnlockTable;


        /// <summary>
        /// Fixed campaign key for the config lookup; m_CurrentTeam is replaced on every story-mode
        /// entry.
        /// </summary>
        ETeam m_StoryTeam = ETeam.Stripped;
        ETeam m_CurrentTeam = ETeam.Granates;
        /// <summary>
        /// One three-flag array per team, filled by AchievementsInitUnlocks and read by
        /// AchievementsIsStarAchieved.
        /// </summary>
        Dictionary<ETeam, bool[]> m_Unlocks = new Dictionary<ETeam, bool[]>();

        public GuiInGamePause()
            : base("GuiInGamePause")
        {
            m_UnlockTable = m_ConfigManager.GetConfigFile(EConfigFile.UnlockTable) as UnlockTable;
        }

        public override void Enter()
        {
            base.Enter();
            GuiState InGameState = m_GuiFSM.GetState(typeof(BaseGuiInGame));
            // IsAssignableFrom accepts the HUD type itself and any subclass of it.
            if (typeof(GuiInGameHUD).IsAssignableFrom(InGameState.GetType()))
            {
                m_IsStoryMode = GameFactory.Instance.StoryMode;
            }
            else
            {
                m_IsStoryMode = false;
            }

            m_AchievementsScreenPrefab = Finder.FindGameObject(m_ScreenPrefab, "GuiInGameAchievementsInfos");

            if (m_IsStoryMode)
            {
                AchievementsEnter();
            }
            else
            {
                GameObject.Destroy(m_AchievementsScreenPrefab);
            }
        }

        public override void Exit()
        {
            base.Exit();
        }



        public override void OnDelete()
        {
            base.OnDelete();
        }

        public override void Update()
        {
            base.Update();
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
            LoadPrefab("GuiStates/GuiInGamePause", GuiManager.Anchors.AnchorMiddleLeft.ToString());
            if (m_ScreenPrefab != null)
            {
                // The pause prefab is scaled by the same screen modifier that sets its later
                // horizontal offset; for example, a modifier of 1.5 moves it 43.5 right and 1
                // down.
                m_ScreenPrefab.transform.localScale *= m_CamAnchors.m_ScreenModifier;
            }
        }

        protected override void ReplaceScreenElementsToRatio()
        {
            m_ScreenPrefab.transform.position += new Vector3(29f * m_CamAnchors.m_ScreenModifier, -1f, 0f);
        }



        public override void ConfirmFunction()
        {
            base.ConfirmFunction();
        }

        void AchievementsEnter()
        {
            GameObject teamInfoPanel = Finder.FindGameObject(m_AchievementsScreenPrefab, "TeamPanel");

            ConfigCampaigns conf = m_ConfigManager.GetConfigFile(EConfigFile.Campaigns) as ConfigCampaigns;
            // The saved value is cast straight to int, so this save entry must hold a boxed int.
            int index = (int)m_SaveManager.GetValue("StoryMatchIndex");

            ETeam[] teams = conf.GetMatch(m_StoryTeam.ToString(), index);
            // The match array needs at least three entries, because the third one becomes the team
            // whose panel is shown.
            m_CurrentTeam = teams[2];


            // This must run before any star is chosen, because AchievementsIsStarAchieved indexes
            // m_Unlocks by this team.
            AchievementsInitUnlocks();


            string glowName = "CaptainPosing";
            string resPath = "Captain_" + teams[2].ToString();


            AchievementsSetGOSprite(glowName, resPath, teamInfoPanel);

            GameObject teamName = Finder.FindGameObject(teamInfoPanel, "TeamName");
            if (teamName != null)
            {
                tk2dTextMesh textMesh = teamName.GetComponentInChildren<tk2dTextMesh>();
                if (textMesh != null)
                {
                    SetText(textMesh, JalbeVio.Localization.GetLocalizedText("Team" + m_CurrentTeam.ToString()));
                }
            }

            // Description
            teamName = Finder.FindGameObject(teamInfoPanel, "TeamDescription");
            if (teamName != null)
            {
                tk2dTextMesh textMesh = teamName.GetComponentInChildren<tk2dTextMesh>();
                if (textMesh != null)
                {
                    SetText(textMesh, JalbeVio.Localization.GetLocalizedText(m_CurrentTeam.ToString() + "Description"));
                }
            }

            GameObject achievGO = null;

            float UpShift = 0f;

            bool replaceInCenter = false;
            // A slot left of x = -50 was pushed out by the hiding step below, so it moves back by
            // the same 100. Each slot is lowered by the lift it got from the hidden slots before it.
            for (int i = 0; i < 3; i++)
            {
                achievGO = Finder.FindGameObject(teamInfoPanel, "Achievement" + i);
                if (achievGO != null)
                {
                    if (i != 0)
                    {
                        if (replaceInCenter)
                            achievGO.transform.Translate(new Vector3(0f, UpShift, 0f));
                    }
                    // Example: if only slot 1 had been shifted out, slot 0 is left alone, slot 1
                    // moves back by 100 so UpShift becomes -0.75, and slot 2 is then translated
                    // down by 0.75.
                    if (achievGO.transform.localPosition.x < -50f)
                    {
                        replaceInCenter = true;
                        achievGO.transform.localPosition += new Vector3(100f, 0f, 0f);
                        UpShift -= 0.75f;
                    }
                }
            }

             // The second pass builds a fresh lift from the slots it hides.
             UpShift = 0f;

            for (int i = 0; i < 3; i++)
            {
                achievGO = Finder.FindGameObject(teamInfoPanel, "Achievement" + i);

                if (achievGO != null)
                {
                    tk2dSprite sprite = achievGO.GetComponentInChildren<tk2dSprite>();

                    if (sprite != null)
                    {
                        // Slot 0 uses the shared AchievementWinMatch key, and slots 1 and 2 use
                        // Achievement1 and Achievement2; each is prefixed with the team name for
                        // the unlock lookup.
                        string extension = (i == 0) ? "AchievementWinMatch" : "Achievement" + i.ToString();

                        // The slot is translated before its own check, so it rises 0.75 for each
                        // earlier slot hidden in this pass.
                        achievGO.transform.Translate(new Vector3(0f, UpShift, 0f));

                        if (m_UnlockTable.IsThereAnythingToUnlock(m_CurrentTeam.ToString() + extension))
                        {
                            sprite.SetSprite(AchievementsIsStarAchieved(m_CurrentTeam, i));
                            tk2dTextMesh text = achievGO.GetComponentInChildren<tk2dTextMesh>();
                            // Text is rewritten only where the prefab already holds non-empty
                            // text.
                            if (text != null && text.text != string.Empty)
                            {
                                // Slot 0's name key is shared by all teams and the others are per
                                // team. The info key gains an Ultimate prefix for the Ultimate
                                // team, giving keys such as AchievementWinMatchInfos or
                                // UltimateAchievement1Infos.
                                string achievText = (i == 0) ? JalbeVio.Localization.GetLocalizedText(extension) : JalbeVio.Localization.GetLocalizedText(m_CurrentTeam + extension);
                                achievText += " ";

                                string infos = (m_CurrentTeam == ETeam.Ultimate) ? "Ultimate" : string.Empty;
                                infos += extension + "Infos";
                                Color col = Color.white;
                                GuiInGameHUD hud = (GuiInGameHUD)m_GuiFSM.GetState("GuiInGameHUD");
                                if (hud != null)
                                {
                                    if (i > 0)
                                    {
                                        // The stats flags start at slot 1, so AchievementsDone[0]
                                        // colors slot 1, and slot 0 always stays white.
                                        col = hud.GetDataTable.StatsTable.AchievementsDone[i - 1] ? Color.green : Color.white;
                                    }
                                }
                                achievText += JalbeVio.Localization.GetLocalizedText(infos);

                                // Both format arguments are the team, so the localized text can
                                // use {0} and {1} for it.
                                SetText(text, string.Format(achievText, m_CurrentTeam, m_CurrentTeam), col);
                            }
                        }
                        else
                        {
                            // A slot with nothing to unlock is pushed 100 to the left, below the
                            // -50 threshold that the first pass checks.
                            achievGO.transform.localPosition += new Vector3(-100f, 0f, 0f);
                            UpShift += 0.75f;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits the saved LockTable string on '-' and takes fields 1, 3 and 4 as the three flags.
        /// Each field holds one character per team, read at the team's enum value, and a character
        /// equal to UnlockedChar marks that star as earned. For a team whose value is 2, the third
        /// character of each of those fields is compared.
        /// </summary>
        void AchievementsInitUnlocks()
        {
            string test = (string)m_SaveManager.GetValue("LockTable");
            string[] splitTest = test.Split('-');

            string firstUnlocks = splitTest[1];
            string secondUnlocks = splitTest[3];
            string thirdUnlocks = splitTest[4];

            // The array is created once per team, and its three flags are overwritten on every
            // entry.
            if (!m_Unlocks.ContainsKey(m_CurrentTeam))
                m_Unlocks.Add(m_CurrentTeam, new bool[3]);

            m_Unlocks[m_CurrentTeam][0] = firstUnlocks[(int)m_CurrentTeam] == m_LockTableManager.UnlockedChar ? true : false;
            m_Unlocks[m_CurrentTeam][1] = secondUnlocks[(int)m_CurrentTeam] == m_LockTableManager.UnlockedChar ? true : false;
            m_Unlocks[m_CurrentTeam][2] = thirdUnlocks[(int)m_CurrentTeam] == m_LockTableManager.UnlockedChar ? true : false;
        }

        /// <summary>
        /// Returns true only when both the named object and its sprite exist.
        /// </summary>
        bool AchievementsSetGOSprite(string gOToFind, string spriteToSet, GameObject gORoot)
        {
            GameObject gO = Finder.FindGameObject(gORoot, gOToFind);
            if (gO != null)
            {
                tk2dSprite sprite = gO.GetComponent<tk2dSprite>();
                if (sprite != null)
                {
                    sprite.SetSprite(spriteToSet);

                    return true;
                }
            }
            return false;
        }

        string AchievementsIsStarAchieved(ETeam i, int j)
        {
            string path = (m_Unlocks[i][j]) ? "Stars_Full" : "Stars_Empty";

            return path;
        }
    }
}
