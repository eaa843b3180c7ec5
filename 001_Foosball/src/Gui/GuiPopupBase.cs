/*
 * Runs a GUI state as a popup over an earlier state. Enter tints the grey background and shrinks
 * the screen. The first update then starts the ShowMe coroutine, which grows the screen back to
 * full size, and disables the MenuButtons of PreviousState so input goes only to the popup. Exit
 * turns those buttons back on and removes the popup from the GUI state machine. Subclasses supply
 * m_PopupText and can change m_ScaleTime or extend OnShowEnd.
 */
using JalbeVio;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Sports;
using MelvoNia;
using MelvoNia.Constants;
using MelvoNia.View;


namespace Gui
{
    public class GuiPopupBase : GuiState
    {
        protected string m_PopupText;
        private bool m_IsShown;
        /// <summary>
        /// Length in seconds of the grow animation in ShowMe. The elapsed time is divided by it, so
        /// it must stay above zero.
        /// </summary>
        protected float m_ScaleTime = 0.3f;
        /// <summary>
        /// Half-transparent near-black tint applied to the BackgroundGreyScale sprite when the
        /// popup is entered.
        /// </summary>
        Color m_GreyScale = new Color(0.05f, 0.05f, 0.05f, 0.5f);

        public GuiPopupBase(string name)
            : base(name)
        {
            // Marks this state as a popup for the base state and the state machine.
            m_IsPopup = true;
        }

        public override void Enter()
        {
            base.Enter();

            GameObject greyScale = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, "BackgroundGreyScale", false);
            if (greyScale != null)
            {
                tk2dSprite sprite = greyScale.GetComponent<tk2dSprite>();
                if (sprite != null)
                {
                    sprite.color = m_GreyScale;
                }
            }
            // Starts at 1% size so the screen is not drawn at full scale before ShowMe runs on the
            // first update.
            m_ScreenPrefab.transform.localScale *= 0.01f;
        }
        public override void Exit()
        {
            base.Exit();

            // Order matters here: the previous state is marked inactive and its buttons are
            // re-enabled before this popup takes itself out of the state machine.
            if (PreviousState != null)
            {
                PreviousState.IsActive = false;
            }
            ActivatePreviousStateComponents(true);
            m_GuiFSM.RemoveState(this);
        }
        protected override void OnFirstUpdate()
        {
            base.OnFirstUpdate();
            // The grow animation goes from 1% to full size on top of Vector3.one, so the final
            // scale is always exactly one.
            CoroutineManager.Instance.StartCoroutine(ShowMe(Vector3.one, 0.01f, 1f));

            // Disables every MenuButton under the previous screen so it cannot react while the
            // popup is open. Exit calls this again with true.
            ActivatePreviousStateComponents(false);
        }
        #region InputsControllers/Gui elements

        public override void EnableAllowedControllers()
        {
            if (m_GuiManager.IsAnyControllerValidated)
            {
                // Once a controller has been validated, only the one that last pressed a menu
                // button stays enabled.
                m_GuiManager.EnableOnlyController(MelvoNia.HumanPlayer.MenuController.s_LastPressedController);
            }
        }

        public override void SetNavigableItemsTextAndCam()
        {
            if (m_ScreenPrefab != null)
            {
                // Only direct children are enumerated, so PopupText must sit at the top level of
                // the prefab to receive m_PopupText.
                foreach (Transform t in m_ScreenPrefab.transform)
                {
                    if (t.name == "PopupText")
                    {
                        tk2dTextMesh objText = t.GetComponent<tk2dTextMesh>();
                        SetText(objText, m_PopupText);
                    }
                }                
            }

            Camera cam = m_CameraManager.Camera2D;
            List<Transform> items = new List<Transform>(GetNavigableItems());
            foreach (Transform t in items)
            {
                if (t.gameObject != null)
                {
                    MenuButton menuButton = t.GetComponent<MenuButton>();
                    if (menuButton != null)
                    {
                        menuButton.viewCamera = cam;
                    }

                    foreach (Transform inChild in t)
                    {
                        if (inChild.gameObject != null && inChild.name == "ButtonText")
                        {
                            // The localization key is the part after the first underscore of the
                            // button name: Button_Ok gives Ok. A name with no underscore is used
                            // whole.
                            string id = t.name;
                            string[] splitter = id.Split(new char[] { '_' });
                            id = (splitter.Length > 1) ? splitter[1] : splitter[0];

                            tk2dTextMesh objText = inChild.GetComponent<tk2dTextMesh>();
                            SetText(objText, JalbeVio.Localization.GetLocalizedText(id));
                        }
                    }
                }
            }			
        }
        #endregion

        #region Animation
        protected override void ShowScreen()
        {
            base.ShowScreen();
            // Also force-shows the previous state. When there is none, the current state of the
            // view state machine is force-shown instead, cast to GuiView.
            if (m_PreviousState != null)
            {
                m_PreviousState.ForceShow();
            }
            else
            {
                ((Sports.View.GuiView)m_GuiFSM.ViewFSM.CurrentState).ForceShow();
            }
        }
        protected virtual IEnumerator ShowMe(Vector3 defaultScale, float startScale, float endScale)
        {
            float timer = 0.0f;
            Vector3 scale = defaultScale;

            m_ScreenPrefab.transform.localScale *= startScale;
            while (timer < m_ScaleTime)
            {
                // While another state is on top, the loop keeps yielding without advancing the
                // timer, so the animation pauses. Example with m_ScaleTime 0.3: at timer 0.075, s
                // is 0.25, its square root is 0.5, and the factor is Lerp(0.01, 1, 0.5) = 0.505.
                // Growth is therefore fast at first and slows near the end.
                if (m_GuiFSM.GetCurrentState() == this)
                {
                    float s = Mathf.Clamp01(timer / m_ScaleTime);
                    float scl = Mathf.Lerp(startScale, endScale, Mathf.Sqrt(s));
                    scale = defaultScale * scl;
                    m_ScreenPrefab.transform.localScale = scale;

                    timer += Time.fixedDeltaTime;
                }
                yield return null;
            }
            // Sets the exact end scale, because the last loop step stops before the timer reaches
            // m_ScaleTime.
            m_ScreenPrefab.transform.localScale = defaultScale * endScale;
            OnShowEnd();
        }
        protected virtual void OnShowEnd()
        {
            m_IsShown = true;
        }
        protected void ActivatePreviousStateComponents(bool active)
        {
            if (PreviousState != null && PreviousState.ScreenPrefab != null)
            {
                MenuButton[] items = PreviousState.ScreenPrefab.GetComponentsInChildren<MenuButton>();
                foreach (MenuButton item in items)
                {
                    item.enabled = active;
                }
            }
        }
        #endregion

        public bool IsShown
        {
            get
            {
                return m_IsShown;
            }
        }
    }
    

}
