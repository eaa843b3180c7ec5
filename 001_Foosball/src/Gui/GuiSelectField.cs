/*
 * Field selection screen built on a scrolling list of fields. The saved choice is restored into
 * the list on load, and locked fields are greyed with their lock icon shown. Validation either
 * commits the selected field, saving it as LastFieldSelected and writing it to the shared exchange
 * table under ESelection_Key.Field, or refuses a locked field and opens a shop or information
 * popup. On release, the LB and RB shoulder buttons trigger the on-screen scroll arrows.
 */
namespace Gui {
using UnityEngine;

using JalbeVio;

using static MelvoNia.Constants.Game;
using MelvoNia.Constants.ExchangeTable;
using MelvoNia.HumanPlayer;


#region options menu state

public class GuiSelectField : GuiState
{
	GameObject m_MainItem;
	
	/// <summary>
	/// Last committed field. SaveMainField overwrites it from the list on each successful
	/// validation, so a value set through SetField lasts only until then.
	/// </summary>
	ETeam m_Field = ETeam.Ultimate;

	public GuiSelectField() : base("GuiSelectField")
	{
		s_ExchangeTable = Sports.View.View.GetExchangeTable;
		// The view's exchange table is pointed at the ExchangeTable singleton, so this state and
		// the view use one table.
		s_ExchangeTable = Sports.View.ExchangeTable.Instance();
		Sports.View.View.GetExchangeTable = s_ExchangeTable;
	}
	
	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	public override void Exit()
	{
		base.Exit();
	}
	
	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	protected override void LockItems()
	{
		// Each object matched by _Field_ in the prefab is restyled by LockButtonField.
		GameObject[] items = Finder.FindGameObjectsC(m_ScreenPrefab, "_Field_", false);
		
		if(items != null) {
			foreach( GameObject item in items)
			{
				LockButtonField(item);
			}
		}
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	public override bool ValidParameters()
	{
		bool result = true;
		
		bool canBeCustomized;
		// GetMainField also refreshes m_MainItem, which the scale animation below uses.
		bool isFieldLocked = m_LockTableManager.IsFieldLocked(GetMainField(), out canBeCustomized);
		
		if(!isFieldLocked)
		{
			result = base.ValidParameters();
			SaveMainField();
			ApplyToExchangeTable();
			
			Singleton<CoroutineManager>.Instance.StartCoroutine(coScaleUpDown(m_MainItem, Vector3.one, 1f, 1.1f), this);
		}
		else
		{
			// A locked field that can be customized leads to the shop popup; otherwise only an
			// information popup appears. Either way, validation returns false.
			if(canBeCustomized)
			{
				m_GuiFSM.ActivateStateAsPopup(new GuiGoToShopPopUp("DemoGoToShop", string.Empty), this);
			}
			else
			{
				m_GuiFSM.ActivateStateAsPopup(new GuiInformationPopup("LockedItem", string.Empty), this);
			}
			
			result = false;
		}
		
		return result;
	}
	
	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	protected override void LoadItemsFromSave() 
	{
		LoadSelectedFieldFromSave();
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?

	bool LockButtonField(GameObject field)
	{
		bool retVal = false;
		
		string[] nameElements = field.name.Split('_');
		// The last underscore-separated part is parsed as an ETeam; Enum.Parse throws if it is not
		// a member name.
		string fieldName = nameElements[nameElements.Length-1];

		ETeam f = (ETeam)System.Enum.Parse(typeof(ETeam), fieldName);

		bool useCoins;
		
		if(m_LockTableManager.IsFieldLocked(f, out useCoins))
		{			
			retVal = true;
			
			tk2dSprite[] sprites = field.GetComponentsInChildren<tk2dSprite>();
			
			foreach(tk2dSprite sprite in sprites)
			{
				// When locked, every non-lock sprite is tinted to 35% grey and the lock sprites
				// are shown. When unlocked, the tint goes back to white and the lock sprites are
				// hidden.
				if(!sprite.name.Contains("Lock")) {
					sprite.color = new Color(0.35f, 0.35f, 0.35f, 1f); 
				}else {
					sprite.renderer.enabled = true;
				}
			}
		}
		else
		{
			retVal = false;
			
			tk2dSprite[] sprites = field.GetComponentsInChildren<tk2dSprite>();
			
			foreach(tk2dSprite sprite in sprites)
			{
				if(!sprite.name.Contains("Lock")) {
					sprite.color = Color.white; 
				}else {
					sprite.renderer.enabled = false;
				}
			}
		}
		
		return retVal;
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?

	void ApplyToExchangeTable() 
	{
		s_ExchangeTable = Sports.View.View.GetExchangeTable;
		
		// Removing before adding keeps a single Field entry in the table.
		s_ExchangeTable.RemoveElement(ESelection_Key.Field);
		s_ExchangeTable.AddElement(ESelection_Key.Field, m_Field);
		m_GuiFSM.ViewFSM.SaveExchangeTable(s_ExchangeTable);

		Sports.View.View.GetExchangeTable = s_ExchangeTable;
	}
	
	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?

	ETeam GetMainField() 
	{
		GameObject buttonField = Finder.FindGameObject(m_ScreenPrefab, "Button_ScrollingFields", false);
		if(buttonField != null) {
			m_MainItem = buttonField.GetComponent<ScrollingListScript>().MainItem;
			if(m_MainItem != null) {
				// The third underscore-separated part of the selected item's name must name an
				// ETeam; if any step fails, an error is logged and ETeam.Stripped is returned.
				string tmp = m_MainItem.name.Split('_')[2];
				if(System.Enum.IsDefined(typeof(ETeam),tmp))
				{
					return (ETeam)System.Enum.Parse(typeof(ETeam), tmp);
				}
			}
		}
		Logger.Log("Error","Main Item isn't field!!");
		return ETeam.Stripped;
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	void SaveMainField() 
	{
		m_Field = GetMainField();
		
		// Stored as the enum's int value; LoadSelectedFieldFromSave casts it back to ETeam.
		m_SaveManager.SetValue("LastFieldSelected", (int)m_Field);
		m_SaveManager.WriteSaves();
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	void LoadSelectedFieldFromSave() 
	{
		GameObject buttonField = Finder.FindGameObject(m_ScreenPrefab, "Button_ScrollingFields", false);
		if(buttonField != null) {
			ScrollingListScript scrollScript = buttonField.GetComponent<ScrollingListScript>();
			if(scrollScript != null) {
				ETeam value = (ETeam)m_SaveManager.GetValue("LastFieldSelected");
				// Passes Field_ plus the enum name, for example Field_Ultimate.
				scrollScript.InstantChangeMainItem("Field_" + value.ToString());
			}
		}
	}
	
	
	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	public override void ButtonRB (bool pressed, bool transit, MenuController menuController)
	{
		// action on release
		if(pressed == false && transit)
		{
			// Acts only on release during a transit, starting the right arrow's coScaleAndSend
			// coroutine on that button with scale factors 1 and 1.1.
			GameObject arrowRight = Finder.FindGameObject(ScreenPrefab, "Button_Arrow_ScrollRight", false);
			if(arrowRight != null) 
			{
				MenuButton mButton = arrowRight.GetComponent<MenuButton>();
				if(mButton != null ) 
				{	
					mButton.StartCoroutine(mButton.coScaleAndSend(mButton.transform.localScale, 1f, 1.1f));
				}
			}
		}
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	public override void ButtonLB (bool pressed, bool transit, MenuController menuController)
	{
		// action on release
		if(pressed == false && transit)
		{
			// Same as ButtonRB, but for the left scroll arrow.
			GameObject arrowRight = Finder.FindGameObject(ScreenPrefab, "Button_Arrow_ScrollLeft", false);
			if(arrowRight != null) 
			{
				MenuButton mButton = arrowRight.GetComponent<MenuButton>();
				if(mButton != null ) 
				{	
					mButton.StartCoroutine(mButton.coScaleAndSend(mButton.transform.localScale, 1f, 1.1f));
				}
			}
		}
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?

	public void SetField(ETeam field)
	{
		// Sets the field directly, without saving it or touching the exchange table.
		m_Field = field;
	}
}
#endregion
}
