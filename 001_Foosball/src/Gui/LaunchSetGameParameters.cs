using System;
using System.Collections.Generic;
using JalbeVio.FSM;
using MelvoNia.Constants;

namespace Gui
{
	/// <summary>
	/// tk2d button launching specifics actions which set some game parameters.
	/// </summary>
	public class LaunchSetGameParameters : ButtonLauncher {
        /// <summary>
        /// When true, team buttons skip the team 0 step and only set team 1.
        /// </summary>
        private bool m_CheatSelectTeam = false;

		/// <summary>
		/// Sets the field.
		/// </summary>
		/// <param name="field">Field.</param>
		private void SetField(MelvoNia.Constants.Game.ETeam field)
		{
			// Fields reuse the team enum and are stored as its int value. The save is written to
			// disk before the screen closes.
			s_SaveManager.SetValue("LastFieldSelected", (int)field);
			s_SaveManager.WriteSaves();
			
			s_GuiFsm.DeactiveCurrentState();
		}
		
		/// <summary>
		/// Sets the field eastern ice cubes.
		/// </summary>
		private void SetFieldEasternIceCubes()
		{
			SetField(MelvoNia.Constants.Game.ETeam.EasternIceCubes);
		}
		
		/// <summary>
		/// Sets the field granates.
		/// </summary>
		private void SetFieldGranates()
		{
			SetField(MelvoNia.Constants.Game.ETeam.Granates);
		}

		/// <summary>
		/// Sets the field intentional foolers.
		/// </summary>
		private void SetFieldIntentionalFoolers()
		{
			SetField(MelvoNia.Constants.Game.ETeam.IntentionalFoolers);
		}
		
		/// <summary>
		/// Sets the field pink Gang.
		/// </summary>
		private void SetFieldPinkGang()
		{
			SetField(MelvoNia.Constants.Game.ETeam.PinkGang);
		}
		
		/// <summary>
		/// Sets the field rolling players.
		/// </summary>
		private void SetFieldRollingPlayers()
		{
			SetField(MelvoNia.Constants.Game.ETeam.RollingPlayers);
		}

		/// <summary>
		/// Sets the field tanneds.
		/// </summary>
		private void SetFieldTanneds()
		{
			SetField(MelvoNia.Constants.Game.ETeam.Tanneds);
		}

		/// <summary>
		/// Sets the field ultimate.
		/// </summary>
		private void SetFieldUltimate()
		{
			SetField(MelvoNia.Constants.Game.ETeam.Ultimate);
		}

		/// <summary>
		/// Sets the field unibrownies.
		/// </summary>
		private void SetFieldUnibrownies()
		{
			SetField(MelvoNia.Constants.Game.ETeam.Unibrownies);
		}

		/// <summary>
		/// Sets the team eastern ice cubes.
		/// </summary>
		private void SetTeamEasternIceCubes()
		{
			// The state registered as "GuiSelectTeam" must be a GuiSelectTeam, or the cast throws.
			var guiSelectTeam = (GuiSelectTeam)s_GuiFsm.GetState("GuiSelectTeam");

			// Picking is two-step. While TeamToSelect() isn't 1, a press sets team 0 and moves
			// focus to the second button. After that, it sets team 1 only while player 1 has no
			// team selected, so a later press changes nothing.
			if(guiSelectTeam.TeamToSelect() != 1 && !m_CheatSelectTeam)
			{
				guiSelectTeam.SetTeam0(MelvoNia.Constants.Game.ETeam.EasternIceCubes);
				guiSelectTeam.SetTeamTwoButtonSelected();
			}
			else if(!guiSelectTeam.IsTeamSelected(guiSelectTeam.GetPlayer(1)))
				guiSelectTeam.SetTeam1(MelvoNia.Constants.Game.ETeam.EasternIceCubes);
		}
		
		/// <summary>
		/// Sets the team granates.
		/// </summary>
		private void SetTeamGranates()
		{
			var guiSelectTeam = (GuiSelectTeam)s_GuiFsm.GetState("GuiSelectTeam");
			
			if(guiSelectTeam.TeamToSelect() != 1 && !m_CheatSelectTeam)
			{
				guiSelectTeam.SetTeam0(MelvoNia.Constants.Game.ETeam.Granates);
				guiSelectTeam.SetTeamTwoButtonSelected();
			}
			else if(!guiSelectTeam.IsTeamSelected(guiSelectTeam.GetPlayer(1)))
				guiSelectTeam.SetTeam1(MelvoNia.Constants.Game.ETeam.Granates);
		}
		
		/// <summary>
		/// Sets the team intentional foolers.
		/// </summary>
		private void SetTeamIntentionalFoolers()
		{
			var guiSelectTeam = (GuiSelectTeam)s_GuiFsm.GetState("GuiSelectTeam");
			
			if(guiSelectTeam.TeamToSelect() != 1 && !m_CheatSelectTeam)
			{
				guiSelectTeam.SetTeam0(MelvoNia.Constants.Game.ETeam.IntentionalFoolers);
				guiSelectTeam.SetTeamTwoButtonSelected();
			}
			else if(!guiSelectTeam.IsTeamSelected(guiSelectTeam.GetPlayer(1)))
				guiSelectTeam.SetTeam1(MelvoNia.Constants.Game.ETeam.IntentionalFoolers);
		}
		
		/// <summary>
		/// Sets the team pink Gang.
		/// </summary>
		private void SetTeamPinkGang()
		{
			var guiSelectTeam = (GuiSelectTeam)s_GuiFsm.GetState("GuiSelectTeam");
			
			if(guiSelectTeam.TeamToSelect() != 1 && !m_CheatSelectTeam)
			{
				guiSelectTeam.SetTeam0(MelvoNia.Constants.Game.ETeam.PinkGang);
				guiSelectTeam.SetTeamTwoButtonSelected();
			}
			else if(!guiSelectTeam.IsTeamSelected(guiSelectTeam.GetPlayer(1)))
				guiSelectTeam.SetTeam1(MelvoNia.Constants.Game.ETeam.PinkGang);
		}
		
		/// <summary>
		/// Sets the team rolling players.
		/// </summary>
		private void SetTeamRollingPlayers()
		{
			var guiSelectTeam = (GuiSelectTeam)s_GuiFsm.GetState("GuiSelectTeam");
			
			if(guiSelectTeam.TeamToSelect() != 1 && !m_CheatSelectTeam)
			{
				guiSelectTeam.SetTeam0(MelvoNia.Constants.Game.ETeam.RollingPlayers);
				guiSelectTeam.SetTeamTwoButtonSelected();
			}
			else if(!guiSelectTeam.IsTeamSelected(guiSelectTeam.GetPlayer(1)))
				guiSelectTeam.SetTeam1(MelvoNia.Constants.Game.ETeam.RollingPlayers);
		}

		/// <summary>
		/// Sets the team stripped.
		/// </summary>
		private void SetTeamStripped()
		{
			var guiSelectTeam = (GuiSelectTeam)s_GuiFsm.GetState("GuiSelectTeam");
			
			if(guiSelectTeam.TeamToSelect() != 1 && !m_CheatSelectTeam)
			{
				guiSelectTeam.SetTeam0(MelvoNia.Constants.Game.ETeam.Stripped);
				guiSelectTeam.SetTeamTwoButtonSelected();
			}
			else if(!guiSelectTeam.IsTeamSelected(guiSelectTeam.GetPlayer(1)))
				guiSelectTeam.SetTeam1(MelvoNia.Constants.Game.ETeam.Stripped);
		}

		/// <summary>
		/// Sets the team tanneds.
		/// </summary>
		private void SetTeamTanneds()
		{
			var guiSelectTeam = (GuiSelectTeam)s_GuiFsm.GetState("GuiSelectTeam");
			
			if(guiSelectTeam.TeamToSelect() != 1 && !m_CheatSelectTeam)
			{
				guiSelectTeam.SetTeam0(MelvoNia.Constants.Game.ETeam.Tanneds);
				guiSelectTeam.SetTeamTwoButtonSelected();
			}
			else if(!guiSelectTeam.IsTeamSelected(guiSelectTeam.GetPlayer(1)))
				guiSelectTeam.SetTeam1(MelvoNia.Constants.Game.ETeam.Tanneds);
		}

        /// <summary>
        /// Sets the team ultimate.
        /// </summary>
		private void SetTeamUltimate()
		{
			// In Pan y queso this button does nothing, and so do the random and from-save buttons.
			if(DebugComponent_Game.GameMode == MelvoNia.Constants.Game.EGameMode.PanYQueso)
			{
				return;
			}

			var guiSelectTeam = (GuiSelectTeam)s_GuiFsm.GetState("GuiSelectTeam");
			
			if(guiSelectTeam.TeamToSelect() != 1 && !m_CheatSelectTeam)
			{
				guiSelectTeam.SetTeam0(MelvoNia.Constants.Game.ETeam.Ultimate);
				guiSelectTeam.SetTeamTwoButtonSelected();
			}
			else if(!guiSelectTeam.IsTeamSelected(guiSelectTeam.GetPlayer(1)))
				guiSelectTeam.SetTeam1(MelvoNia.Constants.Game.ETeam.Ultimate);
		}

		/// <summary>
		/// Sets the team unibrownies.
		/// </summary>
		private void SetTeamUnibrownies()
		{
			var guiSelectTeam = (GuiSelectTeam)s_GuiFsm.GetState("GuiSelectTeam");
			
			if(guiSelectTeam.TeamToSelect() != 1 && !m_CheatSelectTeam)
			{
				guiSelectTeam.SetTeam0(MelvoNia.Constants.Game.ETeam.Unibrownies);
				guiSelectTeam.SetTeamTwoButtonSelected();
			}
			else if(!guiSelectTeam.IsTeamSelected(guiSelectTeam.GetPlayer(1)))
				guiSelectTeam.SetTeam1(MelvoNia.Constants.Game.ETeam.Unibrownies);
		}


		/// <summary>
		/// Sets a random team, exept for secrets teams.
		/// </summary>
		private void SetTeamRandom()
		{
			if(DebugComponent_Game.GameMode == MelvoNia.Constants.Game.EGameMode.PanYQueso)
			{
				return;
			}

			GuiSelectTeam guiSelectTeam = (GuiSelectTeam)s_GuiFsm.GetState("GuiSelectTeam");

			List<MelvoNia.Constants.Game.ETeam> availableTeams = new List<MelvoNia.Constants.Game.ETeam>();

            int randomNumber = 0;
            // Every value from DefaultTeam up to Count is checked. DefaultTeam and locked teams
            // are left out, so only unlocked regular teams can be drawn.
            for (MelvoNia.Constants.Game.ETeam team = MelvoNia.Constants.Game.ETeam.DefaultTeam; team < MelvoNia.Constants.Game.ETeam.Count; ++team)
            {
				// Check if it's not a locked team || a secret team!
				bool isSecretTeam;
				if(s_LockTableManager.IsTeamLocked(team, out isSecretTeam) == false && team != MelvoNia.Constants.Game.ETeam.DefaultTeam)
				{
					availableTeams.Add(team);
				}
			}
            // The integer Range excludes its upper bound. With 3 available teams it returns 0, 1
            // or 2. With an empty list it returns 0, and that value is never used as an index.
            randomNumber = UnityEngine.Random.Range(0, availableTeams.Count);
			
			if(availableTeams.Count != 0)
			{
			    if(guiSelectTeam.TeamToSelect() != 1 && !m_CheatSelectTeam)
			    {
			        guiSelectTeam.SetTeam0(availableTeams[randomNumber]);
			        guiSelectTeam.SetTeamTwoButtonSelected();
			    }
			    else if(!guiSelectTeam.IsTeamSelected(guiSelectTeam.GetPlayer(1)))
				    guiSelectTeam.SetTeam1(availableTeams[randomNumber]);
            }
            else
            {
                // When no team is unlocked, neither team changes and only this log line is
                // written.
                JalbeVio.Logger.LogRed("error", "No team avalaible!");
            }
		}



		/// <summary>
		/// Simulation de la selection des joueurs a partir de la sauvegarde.
		/// </summary>
		private void SetTeamFromSave()
		{
			if(DebugComponent_Game.GameMode == MelvoNia.Constants.Game.EGameMode.PanYQueso)
			{
				return;	
			}

			// On active le state avec la liste des saves
			s_GuiFsm.ActivateState(new GuiSavesList());
		}

		#region Launchers
		
		/// <summary>
		/// Goes to internet metegol.
		/// </summary>
		public void GoToInternetMetegol()
		{
			UnityEngine.Application.OpenURL("http://www.tablegame-online.example");
		}



		/// <summary>
		/// Use when the player confirm the design
		/// </summary>
		private void OnYes()
		{
			var currentState = s_GuiFsm.GetCurrentState();
			if(currentState != null)
			{
				// What confirming does is left to the current state.
				currentState.ConfirmFunction();
			}
			else
			{
				JalbeVio.Logger.Log("Error", "tk2dButton: OnYes function doesn't find any current state");			
			}
		}


		/// <summary>
		/// Use when the player refuse the design
		/// </summary>
		private void OnNo()
		{
			// close the state
			s_GuiFsm.DeactiveCurrentState();
		}
		#endregion




		#region Properties
        /// <summary>
        /// when we deactive the selectTeam for save test!
        /// </summary>
        public bool CheatSelectTeam
        {
            get
            {
                return m_CheatSelectTeam;
            }
            set
            {
                m_CheatSelectTeam = value;
            }
        }

		#endregion
	}
}
