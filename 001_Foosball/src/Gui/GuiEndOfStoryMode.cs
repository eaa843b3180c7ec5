/*
 * Ending screen of story mode. Enter shows the localized ending text with maxChars set to its
 * length and raises the saved Difficulty by one, up to 2; the first update unlocks the StoryEnd
 * trophy when Steam is initialized.
 */
using UnityEngine;
using Gui;
using JalbeVio;

namespace Gui
{
	public class GuiEndOfStoryMode : GuiState
	{
				
		public GuiEndOfStoryMode() : base("GuiEndOfStoryMode")
		{

		}

		public override void Enter()
		{
			base.Enter ();

			if (m_ScreenPrefab != null) {
								var message = Finder.FindGameObject (m_ScreenPrefab, "EndingText", false);
								if (message != null) {
										var textMesh = message.GetComponent<tk2dTextMesh> ();
										textMesh.text = Localization.GetLocalizedText ("StoryEnd");
										textMesh.maxChars = textMesh.text.Length;
										textMesh.Commit ();
								}

								var value = (int)m_SaveManager.GetValue("Difficulty");
								// Difficulty 0 becomes 1, 1 becomes 2, and 2 stays 2.
								if (value < 2){
									value = value + 1;
								}

								m_SaveManager.SetValue("Difficulty", value);
						}

			
		}

		protected override void OnFirstUpdate()
		{
			base.OnFirstUpdate ();

			if (Steamworks.IsInitialized){
				Zennetro.Achievements.UnlockTrophy("StoryEnd");
			}
		}

		public override void Update()
		{
			base.Update();

		}

		public override void Exit()
		{
			base.Exit();
		}

	}
}
