/*
 * Edits four match settings through scrolling lists: round time, keyboard mode, round count and
 * difficulty. LoadItemsFromSave reads each saved value into its list and keeps a copy as a
 * baseline. StateValuesModified reads the lists back through GetCurrentValues and compares them
 * with that baseline. When the base ValidParameters accepts, ApplyGameSettings writes the list
 * values to the save, updates the main-menu controller for keyboard mode, writes the saves and
 * refreshes the main-menu footer's keyboard sprite.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using MelvoNia.Constants;

namespace Gui
{
	//////////////////////////////////////////////////////////////////////////
	/// \class		GuiGameParameters
	/// \ingroup	GuiMgt
	/// \brief		Gui
	/// \date 		04/07/2011
	//////////////////////////////////////////////////////////////////////////
	public class GuiGameParameters : GuiState
	{
		#region Members
		/// <summary>
		/// Baselines in the form the lists show, so StateValuesModified can compare them directly
		/// with GetCurrentValues.
		/// </summary>
		private int m_ScrollTimeValue;
		private bool m_IsTwoKb;
		private int m_ScrollRoundsValue;
		private Game.EDifficulty m_Difficulty;
		#endregion

		#region Constructor
		public GuiGameParameters()
			: base("GuiGameParameters")
		{}
		#endregion

		#region Overridden GuiState Functions
		public override void Enter()
		{
			base.Enter();
		}

		public override void Exit()
		{
			base.Exit();
		}

		public override bool ValidParameters()
		{
			bool value = base.ValidParameters();
			if(value)
			{
				ApplyGameSettings();
			}
			return value;
		}

		protected override void LoadItemsFromSave()
		{
			LoadGameTimeFromSave();
			LoadKbCountFromSave();
			LoadGameRoundCountFromSave();
			LoadGameDifficulty();
		}
		#endregion

		#region Methods
		/// <summary>
		/// A ref value stays as the caller set it when its list, script or text mesh is missing.
		/// int.Parse throws if the text is not a number.
		/// </summary>
		private void GetCurrentValues(ref int scrollTimeValue, ref bool isTwoKb, ref int scrollRoundCountValue, ref Game.EDifficulty difficulty)
		{
			List<GameObject> lists = new List<GameObject>(GetScrollLists());
			foreach (GameObject item in lists) 
			{
				if(item.name == "Button_ScrollingRoundTime")
				{
					ScrollingListScript scrollingList = item.GetComponent<ScrollingListScript>();
					if(scrollingList != null)
					{
						tk2dTextMesh mainText = scrollingList.MainItem.GetComponent<tk2dTextMesh>();
						if(mainText != null)
						{
							scrollTimeValue = int.Parse(mainText.text);
						}
					}
				}
				else if(item.name == "Button_ScrollingKbMode")
				{
					ScrollingListScript scrollingList = item.GetComponent<ScrollingListScript>();
					if(scrollingList != null)
					{
						// Any name prefix before '_' other than "0" counts as two-keyboard mode.
						isTwoKb = scrollingList.MainItem.name.Split('_')[0] == (0.ToString()) ? false : true;
					}
				}
				else if(item.name == "Button_ScrollingRoundCount")
				{
					ScrollingListScript scrollingList = item.GetComponent<ScrollingListScript>();
					if(scrollingList != null)
					{
						tk2dTextMesh mainText = scrollingList.MainItem.GetComponent<tk2dTextMesh>();
						if(mainText != null)
						{
							scrollRoundCountValue = int.Parse(mainText.text);
						}
					}
				}
				else if(item.name == "Button_ScrollingDifficulty")
				{
					ScrollingListScript scrollingList = item.GetComponent<ScrollingListScript>();
					if(scrollingList != null)
					{
						tk2dTextMesh mainText = scrollingList.MainItem.GetComponent<tk2dTextMesh>();
						if(mainText != null)
						{
							// Checks that a text mesh exists, but parses the item's name rather
							// than the text: the part after the first '_' must name an EDifficulty
							// member, such as "Easy".
							difficulty = (Game.EDifficulty)Enum.Parse(typeof(Game.EDifficulty), scrollingList.MainItem.name.Split('_')[1]);
						}
					}
				}
			}
		}

		private void ApplyGameSettings()
		{
			int scrollTimeValue = 0;
			bool isTwoKb = false;
			int scrollRoundCountValue = 0;
			Game.EDifficulty difficulty = Game.EDifficulty.Easy;

			GetCurrentValues(ref scrollTimeValue, ref isTwoKb, ref scrollRoundCountValue, ref difficulty);

			// The list shows 8 where the save holds 0, so 8 is written back as 0;
			// LoadGameTimeFromSave makes the reverse change.
			scrollTimeValue = scrollTimeValue == 8 ? 0 : scrollTimeValue;

			m_SaveManager.SetValue("ValueToReach" + 0, scrollTimeValue);
			m_SaveManager.SetValue("ValueToReach" + 1, scrollRoundCountValue);
			m_SaveManager.SetValue("ModeTwoKeyboards", isTwoKb);

			// Only a keyboard controller is switched, to Keyboard1 or Keyboard1Only depending on
			// the chosen mode.
			if(m_GuiManager.IsKbController( m_GuiManager.CurrentController ))
			{
				if(isTwoKb)
				{
					m_GuiManager.ValidMainMenuControllerAs( Game.EController.Keyboard1 );
				}
				else
				{
					m_GuiManager.ValidMainMenuControllerAs( Game.EController.Keyboard1Only );
				}
			}

			m_SaveManager.SetValue("Difficulty", (int)difficulty);

			m_SaveManager.WriteSaves();

			// The cast assumes the state named "FooterLegendMainMenu" derives from
			// FooterLegendBase.
			FooterLegendBase footer = (FooterLegendBase)m_GuiFSM.GetState("FooterLegendMainMenu");
			footer.UpdateK1K2Sprite();
		}

		private void LoadKbCountFromSave()
		{
			List<GameObject> lists = new List<GameObject>(GetScrollLists());
			foreach (GameObject item in lists) 
			{
				if(item.name == "Button_ScrollingKbMode")
				{
					ScrollingListScript scrollingList = item.GetComponent<ScrollingListScript>();
					if(scrollingList != null)
					{
						bool isTwoKb = (bool)m_SaveManager.GetValue("ModeTwoKeyboards");
						// The list is set to "2" for two keyboards and "1" otherwise.
						string scrollValue = isTwoKb ? 2.ToString() : 1.ToString();
						m_IsTwoKb = isTwoKb;
						scrollingList.InstantChangeMainItem(scrollValue);
					}
				}
			}
		}

		private void LoadGameTimeFromSave()
		{
			List<GameObject> lists = new List<GameObject>(GetScrollLists());
			foreach (GameObject item in lists) 
			{
				if(item.name == "Button_ScrollingRoundTime")
				{
					ScrollingListScript scrollingList = item.GetComponent<ScrollingListScript>();
					if(scrollingList != null)
					{
						int time = (int)m_SaveManager.GetValue("ValueToReach" + 0);
						// A saved 0 is shown as 8, and the baseline keeps the shown value.
						time = time == 0 ? 8 : time;
						m_ScrollTimeValue = time;
						scrollingList.InstantChangeMainItem(time.ToString());
					}
				}
			}
		}

		private void LoadGameRoundCountFromSave()
		{
			List<GameObject> lists = new List<GameObject>(GetScrollLists());
			foreach (GameObject item in lists) 
			{
				if(item.name == "Button_ScrollingRoundCount")
				{
					ScrollingListScript scrollingList = item.GetComponent<ScrollingListScript>();
					if(scrollingList != null)
					{
						int rounds = (int)m_SaveManager.GetValue("ValueToReach" + 1);
						m_ScrollRoundsValue = rounds;
						scrollingList.InstantChangeMainItem(rounds.ToString());
					}
				}
			}
		}

		private void LoadGameDifficulty()
		{
			List<GameObject> lists = new List<GameObject>(GetScrollLists());
			foreach (GameObject item in lists) 
			{
				if(item.name == "Button_ScrollingDifficulty")
				{
					ScrollingListScript scrollingList = item.GetComponent<ScrollingListScript>();
					if(scrollingList != null)
					{
						int difficulty = (int)m_SaveManager.GetValue("Difficulty");
						m_Difficulty = (Game.EDifficulty)difficulty;
						// Passes the int, not a string, to InstantChangeMainItem.
						scrollingList.InstantChangeMainItem(difficulty);
					}
				}
			}
		}
		#endregion

		#region Overloaded Behaviour
		public override void ConfirmFunction()
		{
			base.ConfirmFunction();
			// Closes this screen after the base confirmation runs.
			m_GuiFSM.DeactiveCurrentState(false);
		}

		public override bool StateValuesModified()
		{
			int scrollTimeValue = 0;
			bool isTwoKb = false;
			int scrollRoundCountValue = 0;
			Game.EDifficulty difficulty = Game.EDifficulty.Easy;

			GetCurrentValues(ref scrollTimeValue, ref isTwoKb, ref scrollRoundCountValue, ref difficulty);

			// Any one of the four values differing from its baseline counts as a change.
			if
				(
					scrollTimeValue != m_ScrollTimeValue ||
					scrollRoundCountValue != m_ScrollRoundsValue ||
					isTwoKb != m_IsTwoKb ||
					difficulty != m_Difficulty
				)
			{
				return true;
			}
			return false;
		}
		#endregion
	}
}
