/*
 * Footer legend state named FooterLegendSelectPlayers: it loads its own prefab from the
 * FooterLegend folder at the AnchorLowerCenter anchor and, if present, moves it up 1.23172 units.
 */
using UnityEngine;
using Gui;
using JalbeVio;

namespace Gui
{
    public class FooterLegendSelectPlayers : FooterLegendBase
    {
        public FooterLegendSelectPlayers()
            : base("FooterLegendSelectPlayers")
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
