/*
 * Shows the PanYQueso page: Init records its page id, LoadPrefab loads the fixed prefab
 * MasterViews/PanYQueso, and Enter sets the header scrolling text and title from localized
 * strings. On the first update it activates the FooterLegendPanYQueso state, and Exit puts back
 * the main-menu header text and title. The remaining overrides only call the base class.
 */
using UnityEngine;
using ExchangeTable = MelvoNia.Constants.ExchangeTable;
using Gui;
using MelvoNia.Constants;
using JalbeVio;
using Sports.View;

namespace MelvoNia.View
{
    public class PanYQuesoView : GuiView
    {
        public PanYQuesoView()
            : base("PanYQueso")
        {
        }

        public PanYQuesoView(ExchangeTable.EGuiPagesId previousView)
            : base(previousView, "PanYQueso")
        {
        }

        /// <summary>
        /// Base Enter runs first, then the header is overwritten with this page's own text.
        /// </summary>
        public override void Enter()
        {
            base.Enter();
            m_GuiFSM.SetHeaderScrollingText(Localization.GetLocalizedText("MelvoNia.View.PanYQuesoView_HeaderText"));
            m_GuiFSM.SetHeaderTitle(Localization.GetLocalizedText("PanYQueso"));
        }

        public override void OnFirstUpdate()
        {
            base.OnFirstUpdate();

            m_GuiFSM.ActivateState(new FooterLegendPanYQueso());
        }

        /// <summary>
        /// The header is reset after base Exit so the main-menu strings are what stays shown once
        /// this page is left.
        /// </summary>
        public override void Exit()
        {
            base.Exit();
            m_GuiFSM.SetHeaderScrollingText(Localization.GetLocalizedText("MelvoNia.View.MainMenu_HeaderText"));
            m_GuiFSM.SetHeaderTitle(Localization.GetLocalizedText("MainMenu"));
        }

        public override void OnDelete()
        {
            base.OnDelete();
        }

        public override void Update()
        {
            base.Update();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
        }

        public override void LateUpdate()
        {
            base.LateUpdate();
        }

        protected override void Init()
        {
            base.Init();

            m_PageView = ExchangeTable.EGuiPagesId.PanYQueso;
        }

        protected override void LoadPrefab(string resPath)
        {
            base.LoadPrefab("MasterViews/PanYQueso");
        }
    }
}
