/*
 * Footer legend state named FooterLegendMainMenu: it loads its own prefab from the FooterLegend
 * folder at the lower-center anchor and, if loading succeeds, raises it by 1.23172 units.
 */
using UnityEngine;
using Gui;
using JalbeVio;

namespace Gui
{
    public class FooterLegendMainMenu : FooterLegendBase
    {
        public FooterLegendMainMenu()
            : base("FooterLegendMainMenu")
        {
        }

        /**
       * Load prefab
       */
        protected override void LoadPrefab()
        {
            // Set anchor to where it has to show
            LoadPrefab("FooterLegend/" + m_Name, "AnchorLowerCenter");

            if (m_ScreenPrefab != null)
            {
                m_ScreenPrefab.transform.position += new Vector3(0.0f, 1.23172f, 0.0f);
            }
        }
    }

}
