/*
 * Footer legend state named FooterLegendHelp: its prefab comes from the FooterLegend folder at the
 * lower-center anchor and is moved up 1.23172 units when loaded.
 */
using UnityEngine;
using JalbeVio;

namespace Gui
{
    public class FooterLegendHelp : FooterLegendBase
    {
        public FooterLegendHelp()
            : base("FooterLegendHelp")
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
