/*
 * Footer legend state named FooterLegendSettingsControls: it inherits the button layout and
 * keyboard icon handling of FooterLegendBase, loads its prefab from the FooterLegend folder at the
 * lower-center anchor, and lifts it 1.23172 units.
 */
using UnityEngine;
using Gui;
using JalbeVio;

namespace Gui
{
    /**
     * FooterLegend for the controls settings
     */
    public class FooterLegendSettingsControls : FooterLegendBase
    {
        /**
         * Constructor
         */
        public FooterLegendSettingsControls()
            : base("FooterLegendSettingsControls")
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
