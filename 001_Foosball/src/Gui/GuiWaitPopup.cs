/*
 * Popup whose text is the localized name followed by a space and the extra text, shown with a
 * scale time of 0.15.
 */
using UnityEngine;

namespace Gui
{
    public class GuiWaitPopup : GuiPopupBase
    {
        public GuiWaitPopup(string localizedName, string addOnText)
            : base("GuiWaitPopup")
        {
            m_PopupText = JalbeVio.Localization.GetLocalizedText(localizedName);
            m_PopupText = m_PopupText + " " + addOnText;
            m_ScaleTime = 0.15f;
        }
    }
}
