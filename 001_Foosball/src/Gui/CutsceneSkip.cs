using UnityEngine;
using JalbeVio;

namespace Gui
{
    /**
    * A Gui state showing the buttons to skip a cutscene
    */
    public class CutsceneSkip : GuiState
    {
        /// <summary>
        /// Set in Enter. EnableAllSkipButtons dereferences it, so call it only after a CutsceneSkip
        /// has entered.
        /// </summary>
        public static CutsceneSkip m_Instance = null;

        public CutsceneSkip()
            : base("Cutscene_SkipButtons")
        {
            m_MovibleButtons = false;
        }

        public static void EnableAllSkipButtons()
        {
            m_Instance.SetEnableButtons(true);
        }

        /**
            * Callback function called before the state calls Start
         */
        public override void Enter()
        {
            base.Enter();
            m_GuiManager.EnablePlayingControllersOnly();
            m_Instance = this;
        }        

        /**
         * On first update, wait a frame to ensure all controllers are updated. Then we can set them up 
         */
        protected override void OnFirstUpdate()
        {
            base.OnFirstUpdate();
            // Buttons start disabled. EnableAllSkipButtons turns them on later.
            SetEnableButtons(false);
        }

        /**
         * Update
         */
        public override void Update()
        {
            base.Update();
        }

        /**
         * Callback function called before the state calls Stop
         */
        public override void Exit()
        {
            base.Exit();
            m_GuiManager.DisableAllControllers();
            // The state removes itself from the GUI FSM on exit.
            m_GuiFSM.RemoveState(this);
        }

        /**
         * Instantiation of the skip buttons
         */
        protected override void LoadPrefab()
        {
            // Loaded from the Cutscene resources and placed on the middle-center anchor instead of
            // going through the base loader.
            m_ScreenPrefab = m_AssetManager.InstantiateResource<GameObject>("Cutscene", "Cutscene_SkipButtons");
            if (m_ScreenPrefab != null)
            {
                if (m_CamAnchors != null)
                {
                    m_ScaleModifier = m_CamAnchors.m_ScreenModifier;
                }

                Vector3 anchorPos = Finder.FindTransform(m_CamAnchorsGO.transform, GuiManager.Anchors.AnchorMiddleCenter.ToString()).position;
                float depth = m_IsForeGround ? 120 : 150; // In foreground, depth must be lower (in front of)
                m_ScreenPrefab.transform.position = new Vector3(anchorPos.x, anchorPos.y, depth);
                m_ScreenPrefab.transform.parent = m_GuiManager.GuiGoRoot.transform;
                ManageMouseEvents();
                SetNavigableItemsTextAndCam();
                ReplaceScreenElementsToRatio();
            }
            else
            {
                Logger.Log("Gui", "GuiState.LoadPrefab(" + m_Name + "): No Prefab loaded");
            }
        }
    }
}
