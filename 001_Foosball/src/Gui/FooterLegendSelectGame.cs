/*
 * Footer legend state named FooterLegendSelectGame, loaded from the FooterLegend folder at the
 * AnchorLowerCenter anchor and raised 1.23172 units when the prefab was created.
 */
using UnityEngine;
using Gui;
using JalbeVio;

namespace Gui
{
    public class FooterLegendSelectGame : FooterLegendBase
    {
        public FooterLegendSelectGame()
            : base("FooterLegendSelectGame")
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
                m_ScreenPrefab.transform.position += new Vector3(0.0f, 1.23172f, 0.0f);
            }
        }
    }

}
