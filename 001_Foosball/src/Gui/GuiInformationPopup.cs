/*
 * Localizes the message key, appends a space and the extra text, and sets a 0.15 scale time for
 * the popup.
 */
using UnityEngine;

namespace Gui
{
    public class GuiInformationPopup : GuiPopupBase
    {
        public GuiInformationPopup(string localizedName, string addOnText)
            : base("GuiInformationPopup")
        {
            m_PopupText = JalbeVio.Localization.GetLocalizedText(localizedName);
            m_PopupText = m_PopupText + " "+addOnText;

			m_ScaleTime = 0.15f;
        }

    }
}
