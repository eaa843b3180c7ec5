/*
 * Footer legend state named FooterLegendInGamePause, which loads its prefab from the FooterLegend
 * folder at the lower-center anchor and then shifts it up 1.23172 units.
 */
using UnityEngine;
using Gui;
using JalbeVio;

namespace Gui
{
    public class FooterLegendInGamePause : FooterLegendBase
    {
        public FooterLegendInGamePause()
            : base("FooterLegendInGamePause")
        {
        }

        /**
       * Load prefab
       */
        protected override void LoadPrefab()
        {
            LoadPrefab("FooterLegend/" + m_Name, "AnchorLowerCenter");
            if (m_ScreenPrefab != null)
            {
                m_ScreenPrefab.transform.position += new Vector3(0.0f, 1.23172f, 0.0f);
            }
        }
    }

}
