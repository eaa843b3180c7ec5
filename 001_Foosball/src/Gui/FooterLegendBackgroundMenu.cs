using UnityEngine;
using Gui;
using JalbeVio;

namespace Gui
{
    /// <summary>
    /// Background bar for the footer. It does not derive from FooterLegendBase, so it gets no
    /// button layout and no keyboard-mode sprite.
    /// </summary>
    public class FooterLegendBackgroundMenu : GuiState
    {
        public FooterLegendBackgroundMenu()
            : base("FooterLegendBackgroundMenu")
        {
            m_IsForeGround = true;
        }

        /**
      * Callback function called before the state calls Start
      */
        public override void Enter()
        {
            base.Enter();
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
            LoadPrefab("FooterLegend/" + m_Name, GuiManager.Anchors.AnchorLowerCenter.ToString());
            if (m_ScreenPrefab != null)
            {
                // Raised 1 unit above the lower-center anchor, slightly less than the 1.23172 that
                // the legend bars use.
                m_ScreenPrefab.transform.position += new Vector3(0.0f, 1.0f, 0.0f);
            }
        }
    }
}
