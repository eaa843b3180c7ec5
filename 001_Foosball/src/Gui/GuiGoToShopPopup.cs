using UnityEngine;
using Gui;
using JalbeVio;

namespace Gui
{
	public class GuiGoToShopPopUp : GuiPopupBase
	{
		 
		public GuiGoToShopPopUp(string localizedName, string addOnText)
			:base("GuiGoToShopPopUp")
		{
			m_PopupText = Localization.GetLocalizedText(localizedName);
			#if UNITY_IPHONE
			m_PopupText = m_PopupText + " " + addOnText + "\n";
			#elif UNITY_ANDROID
			m_PopupText = m_PopupText + " " + addOnText + "\n";
			#else
			m_PopupText = m_PopupText + " " + addOnText + "\n";
			#endif

			m_ScaleTime = 0.15f;
			m_MovibleButtons = false;
		}

		public override void ConfirmFunction()
		{
			Application.OpenURL("http://www.store.example");
			
			m_GuiFSM.DeactiveCurrentState(false);
		}
	}
}
