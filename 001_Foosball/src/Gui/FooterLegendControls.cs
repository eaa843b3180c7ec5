/*
 * Footer legend state named FooterLegendControls: it loads its prefab from the FooterLegend folder
 * at the lower-center anchor and, when the prefab exists, lifts it 1.23172 units.
 */
using UnityEngine;
using Gui;
using JalbeVio;

namespace Gui
{
    public class FooterLegendControls : FooterLegendBase
    {
        public FooterLegendControls()
            : base("FooterLegendControls")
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
