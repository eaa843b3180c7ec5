/*
 * Settings screen with one Yes/No scroll list for the UseXboxController save key.
 * LoadItemsFromSave sets the list from the save and keeps that value in m_UseXboxController.
 * StateValuesModified compares the list against it. ValidParameters stores the new value, rebuilds
 * the controllers when a keyboard controller is current, and writes the saves.
 */
using JalbeVio;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using MelvoNia;
using Sports;

namespace Gui
{
    public class GuiUseXboxController : GuiState
    {
        #region Attributes
        /// <summary>
        /// Value read from the save at load, used as the baseline for StateValuesModified.
        /// </summary>
        private bool m_UseXboxController;
        #endregion

        #region Constructeurs
        public GuiUseXboxController()
            : base("GuiUseXboxController")
        {
        }
        #endregion

        #region Validation/Back/Forward
        public override bool ValidParameters()
        {
            bool res = base.ValidParameters();
            if (res)
            {
                ApplyGameSettings();
            }

            return res;
        }
        protected override void LoadItemsFromSave()
        {
            LoadUseXboxControllerFromSave();
        }
        private void GetCurrentValues(out bool useXboxController)
        {
            // Stays false when no scroll list named Button_UseXboxController with a
            // ScrollingListScript is found.
            useXboxController = false;

            List<GameObject> scrollLists = new List<GameObject>(GetScrollLists());
            foreach (GameObject obj in scrollLists)
            {
                if (obj.name == "Button_UseXboxController")
                {
                    ScrollingListScript scroll = obj.GetComponent<ScrollingListScript>();
                    if (scroll != null)
                    {
                        // Any main item whose name contains Yes counts as true.
                        useXboxController = scroll.MainItem.name.Contains("Yes");
                     }
                }
            }
        }
        private void ApplyGameSettings()
        {
            bool useXboxController;
            GetCurrentValues(out useXboxController);

            m_SaveManager.SetValue("UseXboxController", useXboxController);

            // Controllers are deleted and recreated only when the current controller is a keyboard
            // one. The main menu controller is then validated again.
            if (m_GuiManager.IsKbController(m_GuiManager.CurrentController))
            {
                m_GuiManager.DeleteAllControllers();
                m_GuiManager.CreateAllControllers();
                m_GuiManager.ValidMainMenuControllerAs(m_GuiManager.GetMainMenuController().Controller);
            }
            // Saves are written whether or not the controllers were rebuilt.
            m_SaveManager.WriteSaves();
        }
        private void LoadUseXboxControllerFromSave()
        {
            List<GameObject> scrollLists = new List<GameObject>(GetScrollLists());
            foreach (GameObject obj in scrollLists)
            {
                if (obj.name == "Button_UseXboxController")
                {
                    ScrollingListScript scroll = obj.GetComponent<ScrollingListScript>();
                    if (scroll != null)
                    {
                        // The save value must be a boxed bool. The list jumps straight to the
                        // matching item, and the cached baseline is updated at the same time.
                        bool useXboxController = (bool)m_SaveManager.GetValue("UseXboxController");
                        m_UseXboxController = useXboxController;
                        string mainItem = useXboxController ? "Yes" : "No";
                        scroll.InstantChangeMainItem(mainItem);
                    }
                }
            }
        }
        public override void ConfirmFunction()
        {
            base.ConfirmFunction();
            // Closes the state once the base confirm has run.
            m_GuiFSM.DeactiveCurrentState(false);
        }
        public override bool StateValuesModified()
        {
            bool useXboxController;
            GetCurrentValues(out useXboxController);

            if (useXboxController != m_UseXboxController)
            {
                return true;
            }
            return false;
        }
        #endregion

    }
}
