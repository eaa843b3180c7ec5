/*
 * Footer legend state named FooterLegendCredits, loaded from the FooterLegend folder at the
 * lower-center anchor and raised 1.23172 units once the prefab is present.
 */
using UnityEngine;
using Gui;
using JalbeVio;

namespace Gui
{
    public class FooterLegendCredits : FooterLegendBase
    {
        public FooterLegendCredits()
            : base("FooterLegendCredits")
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
