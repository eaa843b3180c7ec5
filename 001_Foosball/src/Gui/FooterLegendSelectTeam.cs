/*
 * Footer legend state named FooterLegendSelectTeam, whose prefab comes from the FooterLegend
 * folder at the AnchorLowerCenter anchor and is raised 1.23172 units once loaded.
 */
using UnityEngine;
using JalbeVio;

namespace Gui
{
    public class FooterLegendSelectTeam : FooterLegendBase
    {
        public FooterLegendSelectTeam()
            : base("FooterLegendSelectTeam")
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
