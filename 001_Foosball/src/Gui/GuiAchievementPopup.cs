/*
 * Shows a popup for an unlocked achievement: the constructor stores the text with a leading space,
 * Enter sets the prefab's "Title" text to the localized "UnlockText" string, and the achievement
 * sound plays once showing ends.
 */
using JalbeVio;
using XInputDotNetPure;
using UnityEngine;

namespace Gui
{
public class GuiAchievementPopup : GuiPopupBase
{
	public GuiAchievementPopup(string textToDisplay)
: base("GuiAchievementPopup")
{
		m_PopupText = " " + textToDisplay;
}
	
	public override void Enter()
	{
		base.Enter();
		
		GameObject go = Finder.FindGameObject(m_ScreenPrefab, "Title");
		
		if(go != null)
		{
			SetText(go.GetComponent<tk2dTextMesh>(), Localization.GetLocalizedText("UnlockText"));
		}
	}
	
	protected override void OnShowEnd()
	{
		m_GuiManager.PlaySound(GuiAudio.EMenuSounds.Achievement);
	}
}
};//namespace Gui
