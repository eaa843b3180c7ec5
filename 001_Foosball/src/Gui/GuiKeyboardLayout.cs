#define QWERTY

namespace Gui {
using UnityEngine;
using System.Collections.Generic;


using static MelvoNia.Constants.Game;

using JalbeVio;

#region parameters states

public class GuiKeyboardLayout : GuiState
{
	bool m_Qwerty = true;
	
	public GuiKeyboardLayout() : base("GuiKeyboardLayout")
	{
	}
	
	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	public override bool ValidParameters() {
		bool result = base.ValidParameters();
		if (result) {
			ApplyGameSettings();
		}

		return result;
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	protected override void LoadItemsFromSave() 
	{
		LoadKeyboardLayoutFromSave();
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	void ApplyGameSettings() 
	{
		// general settings
		SaveAndApplyKeyboardLayout();
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?

	void SaveAndApplyKeyboardLayout() 
	{
		bool qwerty = true;
		
		List<GameObject> buttons = new List<GameObject>(GetScrollLists());
		foreach(GameObject button in buttons) 
		{
			if(button.name == "Button_ScrollingKeyboardLayout") 
			{
				ScrollingListScript script = button.GetComponent<ScrollingListScript>();
				if(script != null) {
					qwerty = script.MainItem.name.Split('_')[1] == "Qwerty";
#if QWERTY
					qwerty=true;// Option interdite
#endif
					m_SaveManager.SetValue("KeyboardLayout", qwerty);
					m_SaveManager.WriteSaves();
				}
			}
		}
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?

	void LoadKeyboardLayoutFromSave() 
	{
		List<GameObject> buttons = new List<GameObject>(GetScrollLists());
		foreach(GameObject button in buttons) 
		{
			if(button.name == "Button_ScrollingKeyboardLayout") 
			{
				ScrollingListScript script = button.GetComponent<ScrollingListScript>();
				if(script != null) 
				{
					bool value = (bool)m_SaveManager.GetValue("KeyboardLayout");
#if QWERTY
					value=true;// Option interdite
#endif	
					m_Qwerty = value;

					int index = value ? 0 : 1;
					script.InstantChangeMainItem(index);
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
		bool qwerty = true;

		List<GameObject> buttons = new List<GameObject>(GetScrollLists());
		foreach(GameObject button in buttons) 
		{
			if(button.name == "Button_ScrollingKeyboardLayout") 
			{
				ScrollingListScript script = button.GetComponent<ScrollingListScript>();
				if(script != null) {
					qwerty = script.MainItem.name.Split('_')[1] == "Qwerty";
				}
			}
		}

		if(qwerty != m_Qwerty) {
			return true;				
		}

		return false;
	}
}
	
#endregion
}
