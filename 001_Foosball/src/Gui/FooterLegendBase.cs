/*
 * Provides shared behaviour for footer legend screens, which load a prefab from the FooterLegend
 * folder at the lower-center anchor and show a row of localized buttons. Button objects are named
 * in underscore-separated parts: a leading integer sets their order, and a later part gives the
 * localization key. After the texts are set, each item is placed to the left of the one before it
 * according to its text width. This happens both directly in ReplaceScreenElementsToRatio and in a
 * coroutine, started on the first update and whenever the texts are refreshed, that waits briefly
 * before each item. Entering the state also picks the one- or two-keyboard icon from the saved
 * setting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;
using Sports.View;

namespace Gui
{
    /**
     * Base class for the FooterLegend
     */
    public class FooterLegendBase : GuiState
    {
        /**
         * Base constructor
         * 
         * @param baseName State name.
         */
        public FooterLegendBase(string baseName)
            : base(baseName)
        {
            m_IsForeGround = true;
        }

        /**
         * Callback function called before the state calls Start
         */
        public override void Enter()
        {
            base.Enter();
            UpdateK1K2Sprite();
        }

        /**
         * Callback function called before the state calls Stop
         */
        public override void Exit()
        {
            base.Exit();
        }

        /**
         * Destroy all game objects in the scene
         */
        public override void OnDelete()
        {
            base.OnDelete();
        }

        /**
         * Update
         */
        public override void Update()
        {
            base.Update();
        }

        /**
         * FixedUpdate
         */
        public override void FixedUpdate()
        {
            base.FixedUpdate();
        }

        /**
         * LateUpdate
         */
        public override void LateUpdate()
        {
            base.LateUpdate();
        }

        /**
         * Load prefab
         */
        protected override void LoadPrefab()
        {
            LoadPrefab("FooterLegend/" + m_Name, "AnchorLowerCenter");
        }

        protected override void OnFirstUpdate()
        {
            base.OnFirstUpdate();
            Singleton<CoroutineManager>.Instance.StartCoroutine(coResizeButtonsCollider(), true);
        }

        /// <summary>
        /// Orders items by the integer before the first underscore, so 2_… sorts before 10_…; equal
        /// numbers compare equal. Names must start with digits, since int.Parse throws a
        /// FormatException otherwise.
        /// </summary>
        private static int SortList(Transform T1, Transform T2)
        {
            string s1 = T1.name;
            string s2 = T2.name;
            if (s1 == null || s2 == null)
            {
                return 0;
            }
            string[] e1 = s1.Split(new Char[] { '_' });
            string[] e2 = s2.Split(new Char[] { '_' });

            int order1 = int.Parse(e1[0]);
            int order2 = int.Parse(e2[0]);

            if (order1 == order2)
            {
                return 0;
            }
            else if (order1 > order2)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        /**
         * Set labels positions of the Test Callback Version items
         */
        protected override void ReplaceScreenElementsToRatio()
        {
            base.ReplaceScreenElementsToRatio();
            Camera screenCamera = m_CameraManager.Camera2D;

            // Sorting matters because each button is placed relative to the one before it.
            List<Transform> items = new List<Transform>(GetNavigableItems());
            items.Sort(SortList);

            tk2dTextMesh oldTextMesh = null;

            foreach (Transform item in items)
            {
                if (item.gameObject != null)
                {
                    // Expects every navigable item to carry a MenuButton, as the result is used
                    // without a null check.
                    item.GetComponent<MenuButton>().viewCamera = screenCamera;

                    foreach (Transform child in item)
                    {
                        if (child.gameObject != null)
                        {
                            if (child.name == "ButtonText")
                            {
                                tk2dTextMesh tMesh = child.GetComponent<tk2dTextMesh>();
                                string[] buttonData = item.name.Split(new Char[] { '_' });
                                // The localization key is the third underscore-separated part, so
                                // names here need at least three parts.
                                SetText(tMesh, Localization.GetLocalizedText(buttonData[2]));
                                // The first sorted item keeps its prefab position; each later
                                // item's x becomes the previous item's x minus its own text width
                                // minus 2, e.g. previous at 10 with text 3 wide gives 5.
                                if (oldTextMesh != null)
                                {
                                    Vector3 itemPos = item.transform.position;
                                    
                                    float textMeshWidth = tMesh.renderer.bounds.size.x;
                                    item.transform.position = new Vector3(oldTextMesh.transform.parent.position.x - textMeshWidth - 2.0f, itemPos.y, itemPos.z);              
                                }
                                oldTextMesh = tMesh;
                            }
                        }
                    }
                }
            }
        }

        /**
         * Set the button's camera
         */
        public override void SetNavigableItemsTextAndCam()
        {
            Camera screenCamera = m_CameraManager.Camera2D;
            List<Transform> items = new List<Transform>(GetNavigableItems());
            foreach (Transform item in items)
            {
                if (item.gameObject != null)
                {
                    MenuButton mButton = item.GetComponent<MenuButton>();
                    if (mButton != null)
                    {
                        mButton.viewCamera = screenCamera;
                    }
                    tk2dTextMesh[] tMeshInChild = item.GetComponentsInChildren<tk2dTextMesh>();
                    foreach (var tMesh in tMeshInChild)
                    {
                        if (tMesh.gameObject != null)
                        {
                            if (tMesh.gameObject.name == "ButtonText")
                            {
                                string itemName = item.name;
                                string[] buttonData = itemName.Split(new Char[] { '_' });               // parse names (2 parts) and (3 parts)
                                // More than two parts uses the third as the key; shorter names use
                                // the first part.
                                if (buttonData.Length > 2)
                                {
                                    itemName = buttonData[2];
                                }
                                else
                                {
                                    itemName = buttonData[0];
                                }
                                SetText(tMesh, Localization.GetLocalizedText(itemName));
                            }
                        }
                    }
                }
            }

            // New texts can change widths, so the button layout is redone by the coroutine.
            Singleton<CoroutineManager>.Instance.StartCoroutine(coResizeButtonsCollider(), true);
        }

        public void UpdateK1K2Sprite()
        {
            // The saved value is cast straight to bool, so ModeTwoKeyboards must hold a boolean.
            bool activatePlayerTwo = (bool)m_SaveManager.GetValue("ModeTwoKeyboards");
            
            GameObject K1K2GO = Finder.FindGameObject(m_ScreenPrefab, "KeyboardsMode");
            if (K1K2GO != null)
            {
                tk2dSprite k1k2Sprite = K1K2GO.GetComponent<tk2dSprite>();
                if (k1k2Sprite != null)
                {
                    if (!activatePlayerTwo)
                    {
                        k1k2Sprite.spriteId = k1k2Sprite.GetSpriteIdByName("Keyboard_OnePlayer");
                    }
                    else
                    {
                        k1k2Sprite.spriteId = k1k2Sprite.GetSpriteIdByName("Keyboard_TwoPlayer");
                    }
                }
                // The renderer is enabled even when no tk2dSprite is found, keeping whatever
                // sprite it had.
                K1K2GO.renderer.enabled = true;
            }
        }

        /**
         * Was selected the button ID.
         * Make the changes between States and Controlers, activate and desactivate 
         */
        protected override void GuiState_ButtonUpEvent(MenuButton source)
        {
            // With a current GUI state, the controllers in m_ControllersTable are enabled, and a
            // background footer also selects the clicked button if it belongs to that state's
            // screen. With no current state, control returns to the main menu controller and the
            // view's selected button.
            if (m_GuiFSM.GetCurrentState() != null)
            {
                m_GuiManager.EnableControllersFromTable(m_ControllersTable);
                if (!m_IsForeGround)        // Controllers in Footer
                {
                    // Set item selected from mouse to the gameobject that matches
                    if (Finder.FindGameObject(m_GuiFSM.GetCurrentState().ScreenPrefab, source.name) != null)
                    {
                        SetCurrentNavigableItemSelectedAs(source.gameObject);
                    }
                }
            }
            else
            {
                m_GuiManager.EnabledMainControllerOnly();
                m_GuiManager.GetMainMenuController().AllowControllerTimers();
                ((GuiView)m_GuiFSM.ViewFSM.CurrentState).SetCurrentButtonSelected();
            }
        }

        private System.Collections.IEnumerator coResizeButtonsCollider()
        {
            List<Transform> items = new List<Transform>(GetNavigableItems());
            items.Sort(SortList);
            Transform item;
            tk2dTextMesh oldTextMesh = null;
            foreach (Transform nextItem in items)
            {
                item = nextItem;
                tk2dTextMesh tMesh = null;
                BoxCollider bCol = null;

                // Needs a wait here directly dont update the Collider size.
                float updateTimer = 0.0f;
                // The wait repeats for each item, so with n items the last one is placed after at
                // least n × 0.1 s.
                const float maxUpdateTimer = 0.1f;
                while (updateTimer < maxUpdateTimer)
                {
                    updateTimer += Time.deltaTime;
                    yield return new WaitForEndOfFrame();
                }


                foreach (Transform child in item)
                {
                    if (child.gameObject != null)
                    {
                        if (child.name == "ButtonText")
                        {
                            tMesh = child.GetComponent<tk2dTextMesh>();

                            bCol = item.GetComponent<BoxCollider>();
                            // Items without a BoxCollider are not moved and do not become the
                            // reference for the next item's position.
                            if (bCol != null)
                            {
                                Transform itemTransform = item.transform;
                                if (oldTextMesh != null)
                                {
                                    Vector3 itemPos = itemTransform.position;

                                    float textMeshWidth = tMesh.renderer.bounds.size.x;

                                    itemTransform.position = new Vector3(oldTextMesh.transform.parent.position.x - textMeshWidth - 2.0f, itemPos.y, itemPos.z);
                                }
                                oldTextMesh = tMesh;
                            }
                        }
                    }
                }
            }
        }
    }

}
