/*
 * Sets up the controls screen for one game mode. Entering it activates a footer legend, nudges the
 * screen left, hides the in-game state and hides scrolling-list buttons whose text is empty.
 * Exiting closes the legend and shows the in-game state again. On the first update, each key mask
 * is tinted with the color of the controller it shows.
 */
using static MelvoNia.Constants.Game;
using UnityEngine;
using JalbeVio;

namespace Gui
{
    public class GuiControls : GuiState
    {
        /// <summary>
        /// Set in the constructor; it is used only as the suffix of the prefab path.
        /// </summary>
        EGameMode m_GameMode = EGameMode.NONE;

        public GuiControls(EGameMode gameMode)
            : base("GuiControls")
        {
            m_GameMode = gameMode;
        }

        public override void Enter()
        {
            base.Enter();

            #region Legend
            // The legend state is created on the first entry and reused after that; Exit closes it
            // again.
            if (m_FooterForeground == null)
            {
                m_FooterForeground = new FooterLegendControls();
            }
            m_GuiFSM.ActivateState(m_FooterForeground);
            #endregion

            if (UnityEngineExtensions.IsValid(m_ScreenPrefab, "No screenPrefab" + m_Name))
            {
                m_ScreenPrefab.transform.position += new Vector3(-0.01f, 0f, 0f);
            }

            // The in-game state stays hidden while this screen is open and Exit shows it again, so
            // these two calls must stay paired.
            GuiState InGameState = m_GuiFSM.GetState(typeof(BaseGuiInGame));

            if (InGameState != null)
            {
                InGameState.ForceHide();
            }

            #region RefreshingButtons
            GameObject ScrollingList;

            foreach(GameObject i in GetScrollLists())
            {
                ScrollingList = i;
                if (ScrollingList != null)
                {
                    ScrollingListScript ScrollingListCmp = ScrollingList.GetComponent<ScrollingListScript>();
                    if (ScrollingListCmp != null)
                    {
                        // The text meshes returned by RefreshItemsTexts go straight into the
                        // show/hide pass.
                        RefreshUsefullButtons(ScrollingListCmp.RefreshItemsTexts());
                    }
                }
            }
            #endregion
        }

        protected override void OnFirstUpdate()
        {
            base.OnFirstUpdate();

            UpdateItemsColor();
        }

        public override void Exit()
        {
            // Exit assumes Enter has already created the footer legend.
            m_FooterForeground.Exit();

            base.Exit();

            GuiState InGameState = m_GuiFSM.GetState(typeof(BaseGuiInGame));

            if (InGameState != null)
            {
                InGameState.ForceShow();
            }
        }

            public override bool ValidParameters()
            {
                return true;
            }


            /// <summary>
            /// The resPath argument is ignored and the path is built from the mode name, so a mode
            /// passed as NONE loads GuiStates/GuiControlsNONE.
            /// </summary>
            protected override void LoadPrefab(string resPath)
            {
                LoadPrefab("GuiStates/GuiControls" + m_GameMode.ToString(), GuiManager.Anchors.AnchorMiddleCenter.ToString());
            }


        /// <summary>
        /// Hides all renderers under a text mesh whose text is null or empty, and shows them
        /// otherwise. GetComponentsInChildren also returns the object's own transform, so its
        /// renderer is set inside the loop and again after it.
        /// </summary>
        public void RefreshUsefullButtons(tk2dTextMesh[] texts)
        {
            foreach (tk2dTextMesh item in texts)
            {
                if(item.gameObject != null)
                {
                    bool show = (string.IsNullOrEmpty(item.text)) ? false : true;

                    Transform[] ts = item.gameObject.GetComponentsInChildren<Transform>();

                    foreach (Transform t in ts)
                    {
                        if (t.gameObject != null)
                        {
                            t.gameObject.renderer.enabled = show;
                        }
                    }
                    item.gameObject.renderer.enabled = show;
                }
            }
        }

        /// <summary>
        /// Each key mask that Finder returns gets a color by name: KeysMaskOnePlayer takes the
        /// single-keyboard color, KeysMaskTwoPlayers1 and KeysMaskTwoPlayers2 take the first and
        /// second keyboard colors, and any other name keeps the first gamepad color.
        /// </summary>
        public void UpdateItemsColor()
        {
            if (m_ScreenPrefab.IsValid("no screenprefab"))
            {
                GameObject[] keysArray = Finder.FindGameObjectsC(m_ScreenPrefab, "KeysMask");
                foreach (GameObject key in keysArray)
                {
                    if (key.IsValid("keyMask  invalid"))
                    {
                        Color c = EController.GamePad1.GetControllerColor();
                        if (key.name == "KeysMaskOnePlayer")
                        {
                            c = EController.Keyboard1Only.GetControllerColor();
                        }
                        else if (key.name == "KeysMaskTwoPlayers1")
                        {
                            c = EController.Keyboard1.GetControllerColor();
                        }
                        else if (key.name == "KeysMaskTwoPlayers2")
                        {
                            c = EController.Keyboard2.GetControllerColor();
                        }
                        // A mask whose final color equals the gamepad color, including any
                        // unmatched name, logs a warning but is still tinted.
                        if (c == EController.GamePad1.GetControllerColor())
                        {
                            JalbeVio.Logger.Log("Warning", "KeysMask color error -- initialized as GamePad");
                        }

                        tk2dSprite sprite = key.GetComponent<tk2dSprite>();
                        if (sprite != null)
                        {
                            sprite.color = c;
                        }
                        // The same color goes to the mask sprite and to every text mesh under it.
                        tk2dTextMesh[] texts = key.GetComponentsInChildren<tk2dTextMesh>();
                        foreach (tk2dTextMesh t in texts)
                        {
                            SetTextColor(t, c);
                        }
                    }
                }
            }
        }

    }
}
