/*
 * Drives the game-mode selection page. On entry it finds the preview sprite, icon and description
 * text under the MiniGameArea node of the background, sets the header, and fills that area from
 * the currently highlighted button. Vertical stick movement changes the highlighted button and
 * refreshes the area, while horizontal movement only changes the button. LockButtons walks the
 * navigable buttons, shows or hides their lock sprites, tints them and points each MenuButton
 * message at a launch or popup handler. Lock state comes from m_LockTableManager, combined with a
 * debug flag read in Enter.
 */
using UnityEngine;
using System;
using ExchangeTable = MelvoNia.Constants.ExchangeTable;
using Gui;
using MelvoNia.Constants;
using JalbeVio;
using Sports.View;

using System.Collections.Generic;
using MelvoNia.HumanPlayer;

namespace MelvoNia.View
{
    public class SelectGameView : GuiView
    {
        /// <summary>
        /// When true, every game mode is treated as locked whatever m_LockTableManager says; it is
        /// copied from a debug build flag on each Enter.
        /// </summary>
        bool m_ForceLockMiniGames;
        /// <summary>
        /// Root of the preview panel; the three fields below are its children, resolved in Enter
        /// and rewritten by RefreshMiniGameArea.
        /// </summary>
        GameObject m_MiniGameArea;
        tk2dSprite m_MiniGamePreview;
        tk2dSprite m_MiniGameIcon;
        tk2dTextMesh m_MiniGameText;

        public SelectGameView()
            : base("SelectGame")
        {
        }

        public SelectGameView(ExchangeTable.EGuiPagesId previousView)
            : base(previousView, "SelectGame")
        {
        }

        public override void Enter()
        {
            base.Enter();
            
            // Each lookup step is guarded by IsValid, so a node that fails the check leaves its
            // field unassigned and Enter carries on.
            m_MiniGameArea  = JalbeVio.Finder.FindGameObject(m_BackGround, "MiniGameArea", false);
            if (m_MiniGameArea.IsValid("MiniGameArea GO"))
            {
                // Preview.
                GameObject goChild = JalbeVio.Finder.FindGameObject(m_MiniGameArea, "MiniGamePreview", false);
                if (goChild.IsValid("MiniGamePreview GO"))
                {
                    m_MiniGamePreview = goChild.GetComponent<tk2dSprite>();
                    m_MiniGamePreview.IsValid("MiniGamePreview Sprite");
                }
                
                // Icon.
                goChild = JalbeVio.Finder.FindGameObject(m_MiniGameArea, "MiniGameIcon", false);
                if (goChild.IsValid("MiniGameIcon GO"))
                {
                    m_MiniGameIcon = goChild.GetComponent<tk2dSprite>();
                    m_MiniGameIcon.IsValid("MiniGameIcon Sprite");
                }
                
                // Text.
                goChild = JalbeVio.Finder.FindGameObject(m_MiniGameArea, "MiniGameText", false);
                if (goChild.IsValid("MiniGameText GO"))
                {
                    m_MiniGameText = goChild.GetComponent<tk2dTextMesh>();
                    m_MiniGameText.IsValid("MiniGameText textMesh");
                }                
            }
            
            m_GuiFSM.SetHeaderScrollingText(Localization.GetLocalizedText("MelvoNia.View.SelectGameView_HeaderText"));
            m_GuiFSM.SetHeaderTitle(Localization.GetLocalizedText("SelectGame"));
            
            // Read before RefreshMiniGameArea so the first refresh already applies the debug lock.
            m_ForceLockMiniGames = DebugComponent_GUI.NoMiniGamesBuildFeature;
            RefreshMiniGameArea();
        }

        public override void OnFirstUpdate()
        {
            base.OnFirstUpdate();

            m_GuiFSM.ActivateState(new FooterLegendSelectGame());
        }

        public override void Exit()
        {
            base.Exit();
            m_GuiFSM.SetHeaderScrollingText(Localization.GetLocalizedText("MelvoNia.View.MainMenu_HeaderText"));
            m_GuiFSM.SetHeaderTitle(Localization.GetLocalizedText("MainMenu"));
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

        public override void OnGUI()
        {
            base.OnGUI();
        }

        public override void SetEnableButtons(bool enableButtons)
        {
            base.SetEnableButtons(enableButtons);
            
            // The whole preview area follows the buttons between the active and inactive GUI
            // layers; this relies on m_MiniGameArea having been found in Enter.
            if (enableButtons)
                JalbeVio.Scene.SetLayerRecursively(m_MiniGameArea.transform, c_LayerGui);
            else
                JalbeVio.Scene.SetLayerRecursively(m_MiniGameArea.transform, c_LayerGuiInactive);
        }

        protected override void Init()
        {
            base.Init();

            m_PageView = ExchangeTable.EGuiPagesId.SelectGame;
        }

        protected override void LoadPrefab(string resPath)
        {
            base.LoadPrefab("MasterViews/SelectGame");
        }
        
        protected override void LockButtons()
        {
            // Each button name is split on whitespace and its last token passed as the key; for a
            // name with no spaces, such as Button_X, the key is the whole name, so the Contains
            // test in LockButtonGameMode passes.
            List<Transform> buttons = new List<Transform>(GetNavigableItems());
            
            foreach (Transform t in buttons)
                LockButtonGameMode(t.gameObject, t.name.Split()[t.name.Split().Length - 1]);
        }
        
        /// <summary>
        /// Returns true when the button is shown as locked. The first seven characters (the length
        /// of Button_) are removed by count, and the remainder must be an exact EGameMode name,
        /// otherwise Enum.Parse throws.
        /// </summary>
        bool LockButtonGameMode(GameObject teamButton, string buttonKey)
        {
            bool     retValue = false;
            if (teamButton.name.Contains(buttonKey))
            {
                string           szGameMode = teamButton.name.Remove(0, "Button_".Length);
                Constants.Game.EGameMode   gameMode = (Constants.Game.EGameMode) Enum.Parse(typeof(Constants.Game.EGameMode), szGameMode);
                
                MenuButton mb = teamButton.GetComponent<MenuButton>();
                if (mb != null)
                {
                    GameObject goChild = JalbeVio.Finder.FindGameObject(teamButton, "LockSprite", false);
                    if (goChild.IsValid("lockSpriteGo child in " + teamButton.name)) 
                    {
                        tk2dSprite lockSprite = goChild.GetComponent<tk2dSprite>();
                        if (lockSprite.IsValid("lockSprite in lockSpriteGo child in " + teamButton.name))
                        {
                            bool  isForSale;
                            // A mode counts as locked if the lock table says so or the debug flag
                            // is set; isForSale, filled in by the table, then picks GoToShopPopUp
                            // or ShouldBeUnlockPopUp as the button's message.
                            if (m_LockTableManager.IsGameModeLocked(gameMode, out isForSale) || m_ForceLockMiniGames)
                            {
                                retValue = true;
                                
                                lockSprite.renderer.enabled = true;
                                
                                // Darken children sprites:
                                tk2dSprite[] children = mb.GetComponentsInChildren<tk2dSprite>();
                                // Every sprite under the button except the lock icon is dimmed to
                                // 35% grey, so the lock stays at full brightness.
                                foreach (tk2dSprite sprite in children)
                                {
                                    if (sprite != lockSprite)
                                        sprite.color = new Color(0.350f, 0.350f, 0.350f, 1);
                                }
                                
                                // Lock message.
                                if (isForSale)
                                    mb.messageName = "GoToShopPopUp";
                                else
                                    mb.messageName = "ShouldBeUnlockPopUp";
                            }
                            else
                            {
                                retValue = false;
                                
                                lockSprite.renderer.enabled = false;
                                
                                // Change the messageName of MenuButton component.
                                tk2dSprite[] children = mb.GetComponentsInChildren<tk2dSprite>();
                                // Unlocked buttons get their tints reset to white, undoing any
                                // earlier darkening, and their message becomes Launch plus the
                                // mode name, e.g. LaunchX for Button_X.
                                foreach (tk2dSprite sprite in children)
                                {
                                    sprite.color = Color.white;
                                    mb.messageName = "Launch" + szGameMode;
                                }
                            }
                        }
                    }
                }
            }
            
            return retValue;
        }
        
        /// <summary>
        /// Splits the current button name on underscores and parses the last part, so Button_X
        /// yields mode X. The preview key is then X, or X_Lock when locked, the icon key is Icon_X
        /// and the text is the localized XDescription; only the preview depends on lock state.
        /// </summary>
        void RefreshMiniGameArea()
        {
            // Get Data of the current Button.
            string          name = (m_GuiFSM.CurrentButton).name;
            string[]        parts  = name.Split('_');
            string          szGameMode = parts[parts.Length - 1];
            
            Constants.Game.EGameMode  gameMode = (Constants.Game.EGameMode) Enum.Parse(typeof(Constants.Game.EGameMode), szGameMode);
            string spriteKey = gameMode.ToString();
            string iconKey = "Icon_" + spriteKey;
            string localization = Localization.GetLocalizedText(spriteKey + "Description");
            
            MenuButton mb = m_GuiFSM.CurrentButton.GetComponent<MenuButton>();
            // Without a MenuButton or a valid LockSprite child, the preview keeps its unlocked
            // key.
            if (mb != null)
            {
                GameObject goChild = JalbeVio.Finder.FindGameObject(m_GuiFSM.CurrentButton, "LockSprite", false);
                if (goChild.IsValid("lockSpriteGo child in " + m_GuiFSM.CurrentButton.name)) 
                {
                    tk2dSprite lockSprite = goChild.GetComponent<tk2dSprite>();
                    if (lockSprite.IsValid("lockSprite in lockSpriteGo child in " + m_GuiFSM.CurrentButton.name))
                    {
                        bool  isForSale;
                        if (m_LockTableManager.IsGameModeLocked(gameMode, out isForSale) || m_ForceLockMiniGames)
                            spriteKey               += "_Lock";
                    }
                }
            }
            
            // Background / Preview.
            SetText(m_MiniGameText, localization);
            m_MiniGamePreview.SetSprite(spriteKey);
            m_MiniGameIcon.SetSprite(iconKey);
        }
        

        public override void MoveAxis(Vector3 axis, MenuController menuController)
        {
            // The z and x axes are tested separately, so one call can move both vertically and
            // horizontally; input must pass EffectiveLimit in either direction to count.
            if (axis.z > (menuController.EffectiveLimit))
            {
                // Change buttons in menu.
                GetNextButtonUp();
                
                // Only vertical moves refresh the preview area, since it mirrors the highlighted
                // button; horizontal moves leave it unchanged.
                RefreshMiniGameArea();
                
                // Timers are reset only after an accepted move; input within the limit leaves them
                // alone.
                menuController.ResetTimers();
            }
            else if (axis.z < -(menuController.EffectiveLimit))
            {
                // Change buttons in menu.
                GetNextButtonDown();

                RefreshMiniGameArea();
                
                menuController.ResetTimers();
            }        
            
            if (axis.x > (menuController.EffectiveLimit))
            {
                // Change buttons in menu.
                GetNextButtonRight();
                
                menuController.ResetTimers();
            }
            else if (axis.x < -(menuController.EffectiveLimit))
            {
                // Change buttons in menu.
                GetNextButtonLeft();
                
                menuController.ResetTimers();
            }
        }
    }
}
