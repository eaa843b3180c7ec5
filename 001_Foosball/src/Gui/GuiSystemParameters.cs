/*
 * System settings screen. When Steamworks is enabled, it removes the product deactivation button
 * on entry. Confirming replaces the master view with a new ZennetroView.
 */
using JalbeVio;
using System.Collections.Generic;
using UnityEngine;
using MelvoNia;
using Sports;
using MelvoNia.View;

namespace Gui
{
    public class GuiSystemParameters : GuiState
    {
        #region Attributes
        #endregion

        #region Constructeurs
        public GuiSystemParameters()
            : base("GuiSystemParameters")
        {
        }
        #endregion

        public override void Enter()
        {
            base.Enter();

            if (Steamworks.IsEnabled)
            {
                List<GameObject> buttons = GetButtons();
                foreach (GameObject go in buttons)
                {
                    if (go.name == "Button_DeactivateProduct")
                    {
                        // Destroy is deferred to the end of the frame, so the button stays in the
                        // hierarchy for the rest of this one.
                        GameObject.Destroy(go);
                    }
                }
            }
        }

        #region Validation/Back/Forward
        public override void ConfirmFunction()
        {
            base.ConfirmFunction();
            
            // The view is rebuilt only after the base confirm has run.
            m_GuiFSM.ChangeMasterView(new ZennetroView(true), true);
        }
        #endregion

    }
}
