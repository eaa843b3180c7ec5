/*
 * Shows a confirmation popup whose text is an optional localized line with extra text, followed by
 * the localized Confirm prompt; confirming notifies the previous state, then a one-shot callback,
 * then deactivates the popup.
 */
using UnityEngine;
using JalbeVio;

namespace Gui
{
    public class GuiConfirmPopup : GuiPopupBase
    {
        public delegate void Callback();

        public Callback onConfirm;

        public GuiConfirmPopup(string localizedName, string addOnText)
            : base("GuiConfirmPopup")
        {

            // The first line appears only when both parts are non-empty; otherwise only the
            // Confirm text is shown.
            if (!string.IsNullOrEmpty(localizedName) && !string.IsNullOrEmpty(addOnText))
            {
                m_PopupText = Localization.GetLocalizedText(localizedName);
                m_PopupText += " " + addOnText + "\n";
            }

            m_PopupText += Localization.GetLocalizedText("Confirm");

            m_ScaleTime = 0.15f;
        }

        public override void Exit()
        {
            base.Exit();
            m_GuiFSM.RemoveState(this);
        }

        public override void ConfirmFunction()
        {
            if (PreviousState != null)
            {
                PreviousState.ConfirmFunction();
            }

            if (onConfirm != null)
            {
                onConfirm();
                // Cleared after the call so each assigned callback runs at most once.
                onConfirm = null;
            }

            m_GuiFSM.DeactiveCurrentState(false);
        }
    }
}
