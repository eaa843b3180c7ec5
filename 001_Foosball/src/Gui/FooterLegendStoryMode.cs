using UnityEngine;
using Gui;
using JalbeVio;

namespace Gui
{
    public class FooterLegendStoryMode : FooterLegendBase
    {
        public FooterLegendStoryMode()
            : base("FooterLegendStoryMode")
        {
        }

        /**
      * Load prefab
      */
        protected override void LoadPrefab()
        {
            LoadPrefab("FooterLegend/" + m_Name, GuiManager.Anchors.AnchorLowerCenter.ToString());
            if (m_ScreenPrefab != null)
            {
                // The shared 1.23172 offset keeps this bar level with the other legend footers.
                m_ScreenPrefab.transform.position += new Vector3(0.0f, 1.23172f, 0.0f);
            }
        }
    }

}
