/*
 * Forwards footer button callbacks to the menu controllers as pad presses (A, B, X, Y and Back).
 * Most handlers take any enabled controller, clear the static MenuButton.isAnyButtonPressed flag
 * and call the matching button method, and they do nothing when no controller is enabled. The
 * player-selection handlers pick their controller another way, the help handler opens a controls
 * screen for the current game mode, and the loading-screen handler only sets a flag on the loading
 * state.
 */
namespace Gui
{
	using MelvoNia.HumanPlayer;

	public class FooterLegendButtons : ButtonLauncher
	{
		#region BaseFooterCallbacksButtons
		private void FooterButton_Back()
		{
			// Back is skipped only when the view FSM is in MainMenu and the GUI FSM has no active
			// state. Any open GUI state, or any other view, lets the B press through.
			if (((JalbeVio.FSM.FSMState)ButtonLauncher.s_GuiFsm.ViewFSM.CurrentState).TypeNameClean != "MainMenu" || ButtonLauncher.s_GuiFsm.GetCurrentState() != null)
			{
				MenuPlayer controller = GetAnyEnabledController();

				if (controller != null)
				{
					MenuButton.isAnyButtonPressed = false;
					controller.ButtonB();
				}
			}
		}

		private void FooterButton_Select()
		{
			MenuPlayer controller = GetAnyEnabledController();

			if (controller != null)
			{
				MenuButton.isAnyButtonPressed = false;
				controller.AllowControllerTimers();
				controller.ButtonA();
			}
		}

		private void FooterButton_Help()
		{
			MenuPlayer controller = GetAnyEnabledController();

			if (controller != null)
			{
				MenuButton.isAnyButtonPressed = false;
				// The Help footer maps to the controller's Back button, not to Button_Help below.
				controller.ButtonBack();
			}
		}

		private void Button_Help()
		{
			// The mode stays Foosball unless an in-game HUD state is registered. Each test is true
			// when the named HUD type is the state's runtime type or derives from it, and the
			// first match wins. With no HUD state, the controls screen opens for Foosball.
			GuiState BaseGui = ButtonLauncher.s_GuiFsm.GetState(typeof(BaseGuiInGame));
			MelvoNia.Constants.Game.EGameMode GameMode = MelvoNia.Constants.Game.EGameMode.Foosball;

			if (BaseGui != null)
			{
				if (BaseGui.GetType().IsAssignableFrom(typeof(GuiInGameHUD_FootVolley)))
				{
					GameMode = MelvoNia.Constants.Game.EGameMode.Futvolley;
				}
				else if (BaseGui.GetType().IsAssignableFrom(typeof(GuiInGameHUD_Jokgu)))
				{
					GameMode = MelvoNia.Constants.Game.EGameMode.Jokgu;
				}
				else if (BaseGui.GetType().IsAssignableFrom(typeof(GuiInGameHUD_PassToTen)))
				{
					GameMode = MelvoNia.Constants.Game.EGameMode.PassToTen;
				}
				else if (BaseGui.GetType().IsAssignableFrom(typeof(GuiInGameHUD_Metegol)))
				{
					GameMode = MelvoNia.Constants.Game.EGameMode.MetegolEntra;
				}
			}

			ButtonLauncher.s_GuiFsm.ActivateState(new GuiControls(GameMode));
		}

		private void FooterButton_Choose()
		{
		}

		private void FooterButton_X()
		{
			MenuPlayer controller = GetAnyEnabledController();

			if (controller != null)
			{
				MenuButton.isAnyButtonPressed = false;
				controller.ButtonX();
			}
		}

		private void FooterButton_Delete()
		{
			MenuPlayer controller = GetAnyEnabledController();

			if (controller != null)
			{
				MenuButton.isAnyButtonPressed = false;
				controller.ButtonX();
			}
		}

		private void FooterButton_DeleteAll()
		{
			MenuPlayer controller = GetAnyEnabledController();

			if (controller != null)
			{
				MenuButton.isAnyButtonPressed = false;
				controller.ButtonY();
			}
		}

		private void FooterButton_ChooseColor()
		{
			MenuPlayer controller = GetAnyEnabledController();

			if (controller != null)
			{
				MenuButton.isAnyButtonPressed = false;
				controller.ButtonY();
			}
		}

		private void FooterButton_DefaultKeys()
		{
		}

		private void FooterButton_Validate()
		{
		}
		#endregion BaseFooterCallbacksButtons

		#region CustomFooterCallbacksButtons
		private void FooterButton_SelectTeamAndSelectPlayer_Select()
		{
			MenuPlayer[] playerControllers = ButtonLauncher.s_GuiManager.GetControllers();
			GuiSelectPlayers gsp = ButtonLauncher.s_GuiFsm.GetState("GuiSelectPlayers") as GuiSelectPlayers;

			// Presses A only for the first controller index the player-selection state accepts as
			// a valid position, then stops. If no index is valid, nothing is pressed.
			for (int i = 0; i < playerControllers.Length; i++)
			{
				if (gsp.IsControllerValidPosition(i))
				{
					MenuButton.isAnyButtonPressed = false;
					bool enabled = playerControllers[i].Enabled;
					// Enabled is forced on only for this press and then set back, so the press is
					// sent even through a disabled controller without leaving it enabled.
					playerControllers[i].Enabled = true;
					playerControllers[i].AllowControllerTimers();
					playerControllers[i].ButtonA();
					playerControllers[i].Enabled = enabled;

					break;
				}
			}
		}

		private void FooterButton_SelectTeamAndSelectPlayer_Back()
		{
			int lastUsedController = MenuController.s_LastPressedController;

			// Uses the last pressed controller only when its index is strictly between 0 and the
			// controller count and that controller is enabled. Index 0, an out-of-range index or a
			// disabled controller falls back to any enabled controller.
			if (lastUsedController < ButtonLauncher.s_GuiManager.GetControllers().Length && lastUsedController > 0 && ButtonLauncher.s_GuiManager.GetControllers()[lastUsedController].Enabled)
			{
				MenuButton.isAnyButtonPressed = false;
				ButtonLauncher.s_GuiManager.GetControllers()[lastUsedController].ButtonB();
			}
			else
			{
				MenuPlayer controller = GetAnyEnabledController();

				if (controller != null)
				{
					MenuButton.isAnyButtonPressed = false;
					GetAnyEnabledController().ButtonB();
				}
			}
		}
		#endregion CustomFooterCallbacksButtons

		#region CustomSpecialButtons
		private void FooterButton_A_LoadingScreen()
		{
			GuiLoading gl = ButtonLauncher.s_GuiFsm.GetState("GuiLoading") as GuiLoading;

			// Sets the flag once, and only after loading has finished; presses during loading or
			// after the first one change nothing.
			if (gl != null && gl.IsLoaded && gl.ButtonAPressed == false)
			{
				gl.ButtonAPressed = true;
			}
		}
		#endregion CustomSpecialButtons
	}
}
