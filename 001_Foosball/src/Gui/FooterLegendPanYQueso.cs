/*
 * Footer legend state named FooterLegendPanYQueso, loaded from the FooterLegend folder at the
 * lower-center anchor and lifted 1.23172 units once the prefab exists.
 */
using UnityEngine;
using Gui;
using JalbeVio;

namespace Gui
{
    public class FooterLegendPanYQueso : FooterLegendBase
    {
        public FooterLegendPanYQueso()
            : base("FooterLegendPanYQueso")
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
