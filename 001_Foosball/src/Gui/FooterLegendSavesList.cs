/*
 * Footer legend state named FooterLegendSavesList: it loads its prefab from the FooterLegend
 * folder, using the AnchorLowerCenter enum name as anchor, then lifts it 1.23172 units.
 */
using UnityEngine;
using JalbeVio;

namespace Gui
{
    public class FooterLegendSavesList : FooterLegendBase
    {
        public FooterLegendSavesList()
            : base("FooterLegendSavesList")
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
