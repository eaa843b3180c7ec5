/*
 * Team customization screen. Entering it clears the ManagementNews flag in the current save,
 * writes the save, and tells the current story mode view to update its news display. It then fills
 * the team name and the info panel with localized texts. Selecting a navigable item toggles the
 * ball glow and the team name, and sets each button's sprite and player name visibility to match
 * the selection.
 */
using System;
using System.Collections.Generic;
using static MelvoNia.Constants.Game;
using MelvoNia.View;
using UnityEngine;

namespace Gui
{
    public class GuiTeamCustomization : GuiState
    {
        private GameObject m_BallGlow;
        private tk2dTextMesh m_TeamName;
        private GameObject m_Infos;

        public GuiTeamCustomization(bool isStoryMode)
            : base("GuiTeamCustomization", isStoryMode)
        {
            // The save manager is the shared singleton instance.
            m_SaveManager = JalbeVio.Singleton<JalbeVio.SaveManager>.Instance;
        }

        public override void Enter()
        {
            base.Enter();

            //Set Managements News to false
            m_SaveManager.SetValue("ManagementNews", false);
            m_SaveManager.WriteSaves();

            ((StoryModeView)m_GuiFSM.ViewFSM.CurrentState).DisplayManagementNews(true);

            m_BallGlow = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, "Glow");
            GameObject teamNameGo = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, "TeamName");
            if (teamNameGo != null)
            {
                m_TeamName = teamNameGo.GetComponent<tk2dTextMesh>();
                if (m_TeamName != null)
                {
                    m_TeamName.text = JalbeVio.Localization.GetLocalizedText("TeamStripped");
                    m_TeamName.maxChars = m_TeamName.text.Length;
                    m_TeamName.Commit();

                    // Team name renderers are switched on at entry. Later selection changes hide
                    // them unless the Ball button is selected.
                    JalbeVio.Scene.ActivateRendererRecursively(m_TeamName.transform, true);

                    Transform teamTitle = m_TeamName.transform.FindChild("TeamTitle");
                    if (teamTitle != null)
                    {
                        tk2dTextMesh titleTextMesh = teamTitle.GetComponent<tk2dTextMesh>();
                        if (titleTextMesh != null)
                        {
                            SetText(titleTextMesh, JalbeVio.Localization.GetLocalizedText("Team") + " :");
                        }
                    }
                }

            }

            //Init Infos Panel
            m_Infos = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, "PanelInfos");
            if (m_Infos != null)
            {
                foreach (Transform go in m_Infos.transform)
                {
                    if (go != null)
                    {
                        tk2dTextMesh tmesh = go.GetComponent<tk2dTextMesh>();
                        if (tmesh != null)
                        {
                            // Each text mesh's authored text is used as a key. CurrentSaveName
                            // becomes the current save's name, and CurrentTeamName becomes the
                            // localized team name. Any other value is localized and given a
                            // trailing colon.
                            string text = string.Empty;
                            if (tmesh.text == "CurrentSaveName")
                            {
                                text = m_SaveManager.CurrentSaveFileReference.ToString();
                            }
                            else if (tmesh.text == "CurrentTeamName")
                            {
                                text = JalbeVio.Localization.GetLocalizedText("TeamStripped");
                            }
                            else
                            {
                                text = JalbeVio.Localization.GetLocalizedText(tmesh.text) + " :";
                            }

                            SetText(tmesh, text);
                        }
                    }
                }
            }
        }

        protected override void OnFirstUpdate()
        {
            base.OnFirstUpdate();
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

        /// <summary>
        /// Button names are split on underscores and the second part decides the look, so each name
        /// needs at least two parts.
        /// </summary>
        public override void SetCurrentNavigableItemSelectedAs(GameObject buttonSelected)
        {
            base.SetCurrentNavigableItemSelectedAs(buttonSelected);
            char[] splitter = { '_' };
            string[] splitButtonName = buttonSelected.name.Split(splitter);

            //Hide Glow if needed
            if (m_BallGlow != null)
            {
                // The glow and the team name are shown only when the selected button's second part
                // is Ball.
                m_BallGlow.renderer.enabled = (splitButtonName[1] == "Ball");

                //Show Team Name
                JalbeVio.Scene.ActivateRendererRecursively(m_TeamName.transform, splitButtonName[1] == "Ball");
                
                //Find the right button to turn active
                List<GameObject> buttons = GetButtons();
                // Nothing below runs when the prefab has no Glow object.
                foreach (GameObject button in buttons)
                {
                    MenuButton b = button.GetComponent<MenuButton>();
                    if (b != null && b.sprite != null)
                    {
                        // With the glow on, every button shows its down sprite. Otherwise every
                        // button shows its up sprite except the selected one, which gets the
                        // sprite named after its second part plus _HightLight; a button x_Keeper
                        // uses Keeper_HightLight.
                        string sprite = m_BallGlow.renderer.enabled ? b.buttonDownSprite : b.buttonUpSprite;

                        if (buttonSelected.name == button.name && splitButtonName[1] != "Ball")
                        {
                            sprite = splitButtonName[1] + "_HightLight";
                        }
                        b.sprite.spriteId = b.sprite.GetSpriteIdByName(sprite);

                        //Hide or show the corresponding player name
                        Transform pNameMesh = b.transform.FindChild("PlayerName");
                        if (pNameMesh != null)
                        {
                            // Only the selected button's player name stays visible.
                            pNameMesh.renderer.enabled = buttonSelected.name == button.name;
                        }
                    }
                }
            }
        }

        protected override void ReplaceScreenElementsToRatio()
        { }
    }

}
