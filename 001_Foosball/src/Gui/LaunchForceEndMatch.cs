/*
 * Debug actions that force a round or match to end and fill special-skill bars. Start caches the
 * DataTable of the current view's Foosball rule for the energy-bar and full-unlock actions. The
 * win actions find the in-game HUD state and rewrite its scores so one side leads by 20. They then
 * call ForceEndRound, which deactivates the current GUI state and ends the round through the
 * matching game rule.
 */
namespace Gui
{
	using Foosball;
	using Sports;

	public class LaunchForceEndMatch : ButtonLauncher
	{
		/// <summary>
		/// Reference to DataTable associated
		/// </summary>
		private DataTable m_DataTable;

		protected override void Start()
		{
			base.Start();

			// Matches the exact Foosball GameRule type only, so subclasses are skipped. If several
			// match, the last one wins; with none, m_DataTable stays null.
			System.Collections.Generic.List<ARuler> rules = (ButtonLauncher.s_GuiFsm.ViewFSM.CurrentState as MelvoNia.View.Game).Rulers;
			
			foreach (ARuler rule in rules)
			{
				if (rule.GetType() == typeof(Foosball.Rules.GameRule))
				{
					this.m_DataTable = ((Foosball.Rules.GameRule)rule).DataTable;
				}
			}
		}

		private void ForceEndRound()
		{
			// For each rule of one of the four listed types, the current GUI state is deactivated
			// and that rule's round is ended. Rules of other types are passed over.
			System.Collections.Generic.List<ARuler> rules = (ButtonLauncher.s_GuiFsm.ViewFSM.CurrentState as MelvoNia.View.Game).Rulers;

			foreach (ARuler rule in rules)
			{
				if (rule.GetType() == typeof(Foosball.Rules.GameRule))
				{
					ButtonLauncher.s_GuiFsm.DeactiveCurrentState();
					((Foosball.Rules.GameRule)rule).ForceEndRound();
				}
				else if (rule.GetType() == typeof(Futvolley.Rules.GameRule))
				{
					ButtonLauncher.s_GuiFsm.DeactiveCurrentState();
					((Futvolley.Rules.GameRule)rule).ForceEndRound();
				}
				else if (rule.GetType() == typeof(Jokgu.Rules.GameRule))
				{
					ButtonLauncher.s_GuiFsm.DeactiveCurrentState();
					((Jokgu.Rules.GameRule)rule).ForceEndRound();
				}
				else if (rule.GetType() == typeof(PassToTen.Rules.GameRule))
				{
					ButtonLauncher.s_GuiFsm.DeactiveCurrentState();
					((PassToTen.Rules.GameRule)rule).ForceEndRound();
				}
			}
		}

		private void ForceHomeWin()
		{
			// HUD states are tried by name in this order, and the first one found is used.
			BaseGuiInGame guiHUD = (BaseGuiInGame)ButtonLauncher.s_GuiFsm.GetState("GuiInGameHUD");

			if (guiHUD == null)
			{
				guiHUD = (BaseGuiInGame)ButtonLauncher.s_GuiFsm.GetState("GuiInGameHUD_FootVolley");
			}
			if (guiHUD == null)
			{
				guiHUD = (BaseGuiInGame)ButtonLauncher.s_GuiFsm.GetState("GuiInGameHUD_Jokgu");
			}
			if (guiHUD == null)
			{
				guiHUD = (BaseGuiInGame)ButtonLauncher.s_GuiFsm.GetState("GuiInGameHUD_PassToTen");
			}

			int[] scores = guiHUD.GetScores();
			// Sets home to visitor plus 20 in the array GetScores returns, e.g. 2 to 5 becomes 25
			// to 5, before the round is forced to end.
			scores[0] = scores[1] + 20;

			this.ForceEndRound();
		}

		private void ForceHomeWinMatch()
		{
			BaseGuiInGame guiHUD = (BaseGuiInGame)ButtonLauncher.s_GuiFsm.GetState("GuiInGameHUD");

			if (guiHUD == null)
			{
				guiHUD = (BaseGuiInGame)ButtonLauncher.s_GuiFsm.GetState("GuiInGameHUD_FootVolley");
			}
			if (guiHUD == null)
			{
				guiHUD = (BaseGuiInGame)ButtonLauncher.s_GuiFsm.GetState("GuiInGameHUD_Jokgu");
			}
			if (guiHUD == null)
			{
				guiHUD = (BaseGuiInGame)ButtonLauncher.s_GuiFsm.GetState("GuiInGameHUD_PassToTen");
			}

			int[] scores = guiHUD.GetScores();
			scores[0] = scores[1] + 20;
			guiHUD.SetRounds(0, 3);//needed by buttons callbacks

			this.ForceEndRound();
		}

		private void ForceHomeWinMatchFullUnlock()
		{
			TempForceEndMatch state = (TempForceEndMatch)ButtonLauncher.s_GuiFsm.GetState("TempForceEndMatch");
			bool isStoryMode = state.IsStoryMode;

			// Only the plain GuiInGameHUD state is checked, so the unlock runs only with that HUD
			// in story mode; otherwise a warning is logged.
			BaseGuiInGame guiHUD = (BaseGuiInGame)ButtonLauncher.s_GuiFsm.GetState("GuiInGameHUD");

			if (guiHUD != null && isStoryMode)
			{
				int[] scores = guiHUD.GetScores();
				scores[0] = scores[1] + 20;
				guiHUD.SetRounds(0, 3);//needed by buttons callbacks
				this.m_DataTable.StatsTable.m_Fake = true;

				this.ForceEndRound();
			}
			else
			{
				JalbeVio.Logger.Log("Warning", "You aren't in Foosball -> StoryMode!");
			}
		}

		private void ForceVisitorWin()
		{
			BaseGuiInGame guiHUD = (BaseGuiInGame)ButtonLauncher.s_GuiFsm.GetState("GuiInGameHUD");

			if (guiHUD == null)
			{
				guiHUD = (BaseGuiInGame)ButtonLauncher.s_GuiFsm.GetState("GuiInGameHUD_FootVolley");
			}
			if (guiHUD == null)
			{
				guiHUD = (BaseGuiInGame)ButtonLauncher.s_GuiFsm.GetState("GuiInGameHUD_Jokgu");
			}
			if (guiHUD == null)
			{
				guiHUD = (BaseGuiInGame)ButtonLauncher.s_GuiFsm.GetState("GuiInGameHUD_PassToTen");
			}

			int[] scores = guiHUD.GetScores();
			// Mirror of ForceHomeWin: visitor becomes home plus 20, e.g. 4 to 1 becomes 4 to 24.
			scores[1] = scores[0] + 20;

			this.ForceEndRound();
		}
		
		/// <summary>
		/// The energy actions need the DataTable that Start found. Each casts a team to
		/// Foosball.Team.Team and passes 1.0 to the debug special-skill setter.
		/// </summary>
		private void ForceFullEnergyBarHome()
		{
			((Foosball.Team.Team)this.m_DataTable.Teams[0]).SetDebugSpecialSkillValue(1.0f);
		}

		private void ForceFullEnergyBarVisitor()
		{
			((Foosball.Team.Team)this.m_DataTable.Teams[1]).SetDebugSpecialSkillValue(1.0f);
		}

		private void ForceFullEnergyBarBoth()
		{
			((Foosball.Team.Team)this.m_DataTable.Teams[0]).SetDebugSpecialSkillValue(1.0f);
			((Foosball.Team.Team)this.m_DataTable.Teams[1]).SetDebugSpecialSkillValue(1.0f);
		}
	}
}
