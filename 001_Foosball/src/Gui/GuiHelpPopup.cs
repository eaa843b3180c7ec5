/*
 * Shows a help panel listing, for each button in the previous state's footer legend, its label and
 * the keyboard key bound to it. The constructor merges key names from the keyboard controllers
 * into m_KBMapping and picks a mode string (K1, K3 or KMenu) from kbMode and whether an in-game
 * state exists. Enter fills the titles, activates a help footer and chooses the panel sprite. The
 * first update then runs DisplayMapping, which copies sprites and labels into the arrows row and
 * Line1, Line2 and so on, using GetButKey and SetKeySprite to turn each button into key text. Exit
 * removes the footer and the popup itself.
 */
#define MULTILANGUAGE
#define USEMULTILANGUAGE

namespace Gui {
using UnityEngine;

using System.Collections.Generic;

using JalbeVio;

using MelvoNia.HumanPlayer;
using static MelvoNia.Constants.Game;

public class GuiHelpPopup : GuiPopupBase
{
	/// <summary>
	/// Maps command name to displayed key name, filled by InitDictionnary; DisplayMapping looks up
	/// keys of the form "Button" plus the GetButKey result.
	/// </summary>
	Dictionary<string, string> m_KBMapping = new Dictionary<string, string>();
	bool m_InGame = false;
	/// <summary>
	/// One of K1, K3 or KMenu. K1 is the only mode that fills the second keyboard column; the other
	/// modes shift the layout and hide that column.
	/// </summary>
	string m_KbMode = "K1";
	/// <summary>
	/// Header text read before the popup is shown; Enter re-applies it as scrolling header text and
	/// copies it into the panel.
	/// </summary>
	string m_TextFromHeader = string.Empty;
	
	public GuiHelpPopup(int kbMode, string textToDisplay) : base("GuiHelpPopup")
	{
		m_PopupText = " " + textToDisplay;
		
		HeaderBase header = (HeaderBase)m_GuiFSM.GetState("Header");
		if(header != null)
		{
			m_TextFromHeader = header.GetHeaderText();
		}

		m_ScaleTime = 0.1f;
		
		// Only keyboard controllers and the keyboard menu controller add bindings; any other
		// controller is skipped.
		foreach (MenuPlayer mp in m_GuiManager.GetControllers()) {
			if (m_GuiManager.IsKbController(mp.Controller) || mp.Controller == EController.KeyboardMenu) 
			{
				InitDictionnary(mp, ref m_KBMapping);
			}
		}

		GuiState inGameState = m_GuiFSM.GetState(typeof(BaseGuiInGame));
		if(inGameState != null)
			m_InGame = true;
		
		// In game or kbMode 2 gives KMenu, 1 gives K1, 3 gives K3, and any other value keeps the
		// default K1. Example: kbMode 3 while an in-game state exists still yields KMenu, because
		// the first test wins.
		if(m_InGame || kbMode == 2)
		{
			m_KbMode = "KMenu";
		}
		else if (kbMode == 1)
		{
			m_KbMode = "K1";
		}
		else if(kbMode == 3)
		{
			m_KbMode = "K3";
		}
				
	}
	
	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	public override void Enter()
	{
		base.Enter();

		m_GuiFSM.SetHeaderScrollingText(m_TextFromHeader);

		// A help legend replaces the footer while the popup is up; Exit removes it again.
		m_FooterForeground = new FooterLegendHelp();	
		m_GuiFSM.ActivateState(m_FooterForeground);
		
		// Set The title text
		GameObject title = Finder.FindGameObject(m_ScreenPrefab, "Title", false);
		if (title != null) {
			SetText(
				title.GetComponent<tk2dTextMesh>(), 
				JalbeVio.Localization.GetLocalizedText("HelpText")
				);
		}
		
		// Set The Action title
		title = Finder.FindGameObject(m_ScreenPrefab, "ActionTitle", false);
		if (title != null) {
			SetText(
				title.GetComponent<tk2dTextMesh>(), 
				JalbeVio.Localization.GetLocalizedText("ActionText")
				);
		}
		
		// Set The tile from header state text
		title = Finder.FindGameObject(m_ScreenPrefab, "TextMeshFromHeader", false);
		if (title != null) {
			SetText(
				title.GetComponent<tk2dTextMesh>(),
				m_TextFromHeader
				);
		}

		// KMenu and K3 share Panel_Help1; only K1, the mode with a second keyboard column, uses
		// Panel_Help2.
		if(m_KbMode == "KMenu")
		{
			m_ScreenPrefab.GetComponent<tk2dSprite>().SetSprite("Panel_Help1");
		}
		else if(m_KbMode == "K3")
		{
			m_ScreenPrefab.GetComponent<tk2dSprite>().SetSprite("Panel_Help1");
		}
		else if(m_KbMode == "K1")
		{
			m_ScreenPrefab.GetComponent<tk2dSprite>().SetSprite("Panel_Help2");
		}
		
		// When shown over the game, the whole panel is moved 30 units along negative z.
		if(m_InGame && m_ScreenPrefab != null)
			m_ScreenPrefab.transform.localPosition+=new Vector3(0, 0, -30);
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	public override void Exit()
	{
		base.Exit();

		// The footer is exited before both it and this popup are removed from the state machine.
		m_FooterForeground.Exit();
		m_GuiFSM.RemoveState(m_FooterForeground);
		m_GuiFSM.RemoveState(this);
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	protected override void OnFirstUpdate() 
	{
		base.OnFirstUpdate();

		// Runs once, after Enter, so the footer buttons of m_PreviousState are read only on the
		// popup's first update.
		DisplayMapping();
	}
	
	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	void InitDictionnary(MenuPlayer menuPlayer, ref Dictionary<string, string> dico) 
	{
		// Each command name yields one entry. CommandKey gives its KeyCode name, and
		// CommandKeyAxis gives Arrows when its first axis is the horizontal arrows and ZQSD
		// otherwise. Any other type gives an empty string, and because the type checks are exact,
		// subclasses get the empty string too.
		foreach(string key in menuPlayer.m_CommandKeys.Keys)
		{
			string tmpKey = string.Empty;
			
			if(menuPlayer.m_CommandKeys[key].GetType() == typeof(JalbeVio.XKInput.CommandKey))
			{
				tmpKey = ((JalbeVio.XKInput.CommandKey)menuPlayer.m_CommandKeys[key]).KeyCode.ToString();
			}
			else if(menuPlayer.m_CommandKeys[key].GetType() == typeof(JalbeVio.XKInput.CommandKeyAxis))
			{
				if(((JalbeVio.XKInput.CommandKeyAxis)menuPlayer.m_CommandKeys[key]).AxisName[0]
				   ==
				   JalbeVio.XKInput.EKeyAxis.ArrowsHorizontal)
				{
					tmpKey = "Arrows";
				}
				else
				{
					tmpKey = "ZQSD";
				}
			}
			
			// Dictionary.Add throws on a name already present, so each command name may come from
			// only one controller.
			dico.Add(key, tmpKey);
			
			Logger.Log("Gui", menuPlayer.Controller + ":  " + key + " <=> " + tmpKey);
		}
	}

	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	void DisplayMapping() 
	{
		// The buttons come from the footer of the state under the popup, so the panel describes
		// that state's controls.
		GuiState helpFooter 	= m_GuiFSM.GetCurrentFooter(m_PreviousState);
		
		int lineCount = 0;
		GameObject headersObj = Finder.FindGameObject(m_ScreenPrefab, "Rows", false);
		// Buttons are handled in footer order; each button other than L takes the next numbered
		// row, so the third such button fills Line3.
		List<GameObject> buttons = new List<GameObject>(helpFooter.GetButtons());
		
		foreach (GameObject but in buttons) 
		{
			// Find the Button sprite
			tk2dSprite buttonSprite = but.GetComponentInChildren<tk2dSprite>();
			
			if(buttonSprite != null) 
			{
				string buttonName = buttonSprite.GetCurrentSpriteDef().name;
				
				// The L legend button goes into the LineArrows row and does not use up a numbered
				// row.
				if(buttonName == "Footer_Legend_L")
				{
					//find the line Arrows
					GameObject arrowsLine = Finder.FindGameObject(headersObj, "LineArrows", false);
					
					if(arrowsLine.IsValid("LineArrows"))
					{
						// find and set the sprite arrows
						tk2dSprite sprite = arrowsLine.GetComponent<tk2dSprite>();
						
						if(sprite != null) 
						{
							sprite.SetSprite(buttonName);
							sprite.scale = buttonSprite.scale;
						}
						
						// find and set the text
						tk2dTextMesh tmp = this.GetComponentInGameObject<tk2dTextMesh>("TextArrows", arrowsLine);
						if (tmp != null) 
						{
							string mapping = string.Empty;
							
							//find the text but
							tk2dTextMesh tm = but.GetComponentInChildren<tk2dTextMesh>();
							if(tm != null)
							{
								mapping = tm.text;
							}
							
							SetText(tmp, mapping);
						}
						
						// Outside K1 only one keyboard column is shown. The headers and arrows row
						// move right by 1, the KB1 icon by a further 1.7, the action title and
						// text move left by 1.5, and every KB2 element is hidden.
						if(m_KbMode != "K1")
						{
							// position the different elements
							
							GameObject keyboardHeader = Finder.FindGameObject(m_ScreenPrefab, "Headers", false);
							if(keyboardHeader.IsValid("helpPopup prefab: headers"))
							{
								keyboardHeader.transform.localPosition += new Vector3(1,0,0);
								arrowsLine.transform.localPosition += new Vector3(1,0,0);
								
								GameObject keyboardIcon = Finder.FindGameObject(keyboardHeader, "KB1Icon", false);
								if(keyboardIcon != null)
								{
									tk2dSprite iconSprite = keyboardIcon.GetComponent<tk2dSprite>();
									if(iconSprite != null)
									{
										// The keyboard icon shows one or two players according to
										// the saved ModeTwoKeyboards flag.
										bool DoubleKeyboard = (bool)m_SaveManager.GetValue("ModeTwoKeyboards");
										
										string keyboardIconName = DoubleKeyboard ? "Keyboard_TwoPlayer" : "Keyboard_OnePlayer";
										iconSprite.SetSprite(keyboardIconName);
									}
								}
								
								
								TranslateItemX(keyboardHeader, "KB1Icon", 1.7f);
								TranslateItemX(arrowsLine, "KB1KeyIcon", 1.7f);
								
								HideItemRec(keyboardHeader, "KB2Icon");
								HideItemRec(arrowsLine, "KB2KeyIconDown");
								HideItemRec(arrowsLine, "KB2KeyIconLeft");
								HideItemRec(arrowsLine, "KB2KeyIconRight");
								HideItemRec(arrowsLine, "KB2KeyIconUp");
								
								TranslateItemX(keyboardHeader, "ActionTitle", -1.5f);
								TranslateItemX(arrowsLine, "TextArrows", -1.5f);
							} 
						}
					}
				}
				else
				{
					// Incremented before the lookup, so numbered rows start at Line1.
					lineCount++;

					GameObject line = Finder.FindGameObject(headersObj, "Line" + lineCount, false);
					
					if(line.IsValid("Line" + lineCount))
					{	
						// find and set the sprite arrows
						tk2dSprite sprite = line.GetComponent<tk2dSprite>();
						
						if(sprite != null) 
						{
							sprite.SetSprite(buttonName);
							sprite.scale = buttonSprite.scale;
						}
						
						// find and set the text
						tk2dTextMesh tmp = this.GetComponentInGameObject<tk2dTextMesh>("Text" + lineCount, line);
						
						if (tmp != null) {
							string mapping = string.Empty;
							
							//find the text but
							tk2dTextMesh tm = but.GetComponentInChildren<tk2dTextMesh>();
							if(tm != null)
							{
								mapping = tm.text;
							}
							
							SetText(tmp, mapping);
						}
						
						
						// KB 1 : set mapping
						tmp = this.GetComponentInGameObject<tk2dTextMesh>("TextKB1", line);
						if (tmp != null) {
							// Example: a sprite named like Footer_Legend_B in K1 mode gives BK1,
							// so the text comes from m_KBMapping["ButtonBK1"]. The composed key
							// must exist, or the indexer throws KeyNotFoundException.
							string mapping = GetButKey(buttonSprite, 1);
							
							string tmpTex = m_KBMapping["Button" + mapping];
							// SetKeySprite may rewrite tmpTex (emptied for Return or Space,
							// shortened for Escape or Delete), so the text is set only after that
							// call.
							SetKeySprite(this.GetComponentInGameObject<tk2dSprite>("KB1KeyIcon", line), ref tmpTex);
							
							SetText(tmp, tmpTex);
						}
						
						// KB 2 : set mapping
						if(m_KbMode == "K1")
						{
							tmp = this.GetComponentInGameObject<tk2dTextMesh>("TextKB2", line);
							if (tmp != null) {
								string mapping = GetButKey(buttonSprite, 2);
								
								string tmpTex = m_KBMapping["Button" + mapping];
								SetKeySprite(this.GetComponentInGameObject<tk2dSprite>("KB2KeyIcon", line), ref tmpTex);
								
								SetText(tmp, tmpTex);
							}
						}
						else
						{
							// position the different elements
							line.transform.localPosition += new Vector3(1,0,0);
							TranslateItemX(line, "KB1KeyIcon", 1.7f);
							HideItemRec(line, "KB2KeyIcon");
							TranslateItemX(line, "Text" + lineCount, -1.5f);
						}
					}
				}
			}
		}
		
		// Rows past the last one filled go to the GUIInactive layer. Example: with 3 numbered
		// buttons, i = 4 and 5 hide Line4 and Line5; with none, Line1 to Line5 are hidden. Line0
		// is never hidden, because i > lineCount cannot hold at i = 0.
		for(int i = 0; i < 6; i++) 
		{
			if(i > lineCount) 
			{
				GameObject line = Finder.FindGameObject(headersObj, "Line" + i, false);
				Scene.SetLayerRecursively(line.transform, LayerMask.NameToLayer("GUIInactive"));
			}
		}
	}
	
	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	string GetButKey(tk2dSprite buttonSprite, int kbIdx)
	{
		string buttonName = buttonSprite.GetCurrentSpriteDef().name;
		
		// The suffix is built from the third underscore-separated part of the sprite name, so the
		// name needs at least three parts.
		string tmp = buttonName.Split('_')[2];
		string res = tmp;
		
		switch(tmp)
		{
		case "Select":
			// A mirrored Select sprite (negative x scale) gives F1 plus the mode, for example
			// F1KMenu. An unmirrored one uses A as its base, for example AK2 for keyboard 2 in K1.
			if(buttonSprite.scale.x < 0) 
			{
				res = "F1" + m_KbMode;
			} 
			else 
			{
				res = "A";
				res += (m_KbMode == "K1") ? "K" + kbIdx : m_KbMode;
			}
			break;
		default:
			// K1 appends K and the keyboard index (B becomes BK1 or BK2); other modes append the
			// mode itself (BK3, BKMenu) and ignore kbIdx.
			res += (m_KbMode == "K1") ? "K" + kbIdx : m_KbMode;
			
			break;
		}
		
		return res;
	}
	
	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	void TranslateItemX(GameObject root, string itemName, float xDecal)
	{
		GameObject item = Finder.FindGameObject(root, itemName, false);
		
		if(item != null)
		{
			item.transform.localPosition += new Vector3(xDecal,0,0);
		}
	}
	
	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	void HideItemRec(GameObject root, string itemName)
	{
		GameObject item = Finder.FindGameObject(root, itemName, false);
		
		if(item != null)
		{
			// Hides the item by moving it and its children to the GUIInactive layer instead of
			// deactivating them; a missing item is ignored.
			Scene.SetLayerRecursively(item.transform, LayerMask.NameToLayer("GUIInactive"));
		}
	}
	
	//***************************************************************************
	// ////////////////////////////////////////////////////////////////////////?
	
	void SetKeySprite(tk2dSprite item, ref string text)
	{
		if(item != null)
		{
			// Turns a raw key name into display form. Return and Space become icon-only with the
			// text emptied, and Keypad0 shows 0 with its own sprite. Escape and Delete are
			// abbreviated and their icon widened by 1.25 on x; any other name is left unchanged.
			switch (text)
			{
			case "Return":
				text = string.Empty;
				item.SetSprite("Key_Enter");
				break;
			case "Space":
				text = string.Empty;
				item.SetSprite("Key_Spacebar");
				break;
			case "Keypad0":
				text = "0";
				item.SetSprite("Key_0");
				break;
				
			case "Escape":
				text = "Esc";
				item.scale = new Vector3(item.scale.x * 1.25f, item.scale.y, item.scale.z);
				break;
			case "Delete":
				text = "Del";
				item.scale = new Vector3(item.scale.x * 1.25f, item.scale.y, item.scale.z);
				break;
			default:
				break;
			}
		}
		else
		{
			// With no icon, the text stays unchanged and only an error is logged.
			Logger.Log("Error", "item is null");
		}
	}
}

}
