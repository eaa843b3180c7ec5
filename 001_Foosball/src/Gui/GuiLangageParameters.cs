/*
 * Language settings page built around the Button_ScrollingLangage scrolling list. Loading points
 * the list at the saved language and records it in m_Langage, and StateValuesModified compares the
 * list's current item against that value. Validation loads and saves the chosen language, then
 * refreshes every state's texts only when the saved value changed. Confirming returns to the
 * previous menu.
 */
namespace Gui {
using UnityEngine;
using System.Collections.Generic;



using JalbeVio;

#region parameters states

public class GuiLangageParameters : GuiState
{
	/// <summary>
	/// Language as loaded from the save; StateValuesModified compares against it.
	/// </summary>
	string m_Langage = "English";
	
	public GuiLangageParameters() : base("GuiLangageParameters")
	{
	}
	
	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	public override bool ValidParameters() 
	{
		bool result = base.ValidParameters();

		if (result) 
		{
			// Read before applying so it can be compared afterwards; if the language is unchanged,
			// RefreshStatesTexts is skipped.
			string currentLang = (string)m_SaveManager.GetValue("Langage");
			ApplyGameSettings();
			if(currentLang != (string)m_SaveManager.GetValue("Langage"))
			{
				m_GuiFSM.RefreshStatesTexts();
			}
		}
		
		return result;
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	protected override void LoadItemsFromSave() 
	{
		LoadLangageFromSave();
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	void ApplyGameSettings() 
	{
		// general settings
		SaveAndApplyLangage();
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	void SaveAndApplyLangage() 
	{
		// Stays at this placeholder, and nothing is loaded or saved, when no matching list with a
		// ScrollingListScript is found.
		string lang = "no langage set";

		List<GameObject> buttons = new List<GameObject>(GetScrollLists());
		foreach(GameObject button in buttons) 
		{
			if(button.name == "Button_ScrollingLangage") 
			{
				ScrollingListScript script = button.GetComponent<ScrollingListScript>();
				if(script != null) {
					// The language is the second underscore-separated part of the selected item's
					// name; for example, an item named Item_French gives French.
					lang = script.MainItem.name.Split('_')[1];
					
					Localization.LoadLanguage(lang);

					m_SaveManager.SetValue("Langage", lang);
					m_SaveManager.WriteSaves();
				}
			}
		}
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	void LoadLangageFromSave() 
	{
		List<GameObject> buttons = new List<GameObject>(GetScrollLists());
		foreach(GameObject button in buttons) 
		{
			if(button.name == "Button_ScrollingLangage") 
			{
				ScrollingListScript script = button.GetComponent<ScrollingListScript>();
				if(script != null) {
					string value = (string)m_SaveManager.GetValue("Langage");
					m_Langage = value;

					// Selects the list item by the saved language string instead of by index.
					script.InstantChangeMainItem(value);
				}
			}
		}
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	public override void ConfirmFunction ()
	{
		base.ConfirmFunction ();

		// Back to options
		m_GuiFSM.DeactiveCurrentState(false);
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	public override bool StateValuesModified()
	{
		// Used when the list is missing; the result then only says whether the saved language
		// differs from English.
		string lang = "English";
		List<GameObject> buttons = new List<GameObject>(GetScrollLists());
		foreach(GameObject button in buttons) 
		{
			if(button.name == "Button_ScrollingLangage") 
			{
				ScrollingListScript script = button.GetComponent<ScrollingListScript>();
				if(script != null) {
					lang = script.MainItem.name.Split('_')[1];	
				}
			}
		}

		if(lang != m_Langage) {
			return true;				
		}

		return false;
	}
}
	
#endregion
}
