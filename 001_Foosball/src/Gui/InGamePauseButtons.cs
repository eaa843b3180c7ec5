/*
 * Handles pause-menu and end-of-round buttons. Retry and Quit ask through a confirm popup, then
 * pause this launcher's input and start a fade; the fade callback lifts the pause, resumes input
 * and then retries or returns to the main menu. End-of-round handlers read the GuiEndOfRound
 * state's round results to pick the next round, the story mode view or the end-of-story screen.
 */
namespace Gui
{
	using MelvoNia.View;

	public class InGamePauseButtons : ButtonLauncher
	{
		#region PauseCallbacksButtons
		private void Button_Continue()
		{
			// The index of the controller that opened the pause is cast to EController so that
			// controller's pause is lifted.
			MelvoNia.Constants.Game.EController pauseControllerIndex = (MelvoNia.Constants.Game.EController)ButtonLauncher.s_GuiManager.GetPauseControllerIndex();
			ButtonLauncher.s_GuiManager.DeactivatePause(pauseControllerIndex);
		}

		private void RetryAfterFade()
		{
			MelvoNia.Constants.Game.EController pauseControllerIndex = (MelvoNia.Constants.Game.EController)ButtonLauncher.s_GuiManager.GetPauseControllerIndex();
			ButtonLauncher.s_GuiManager.DeactivatePause(pauseControllerIndex);
			// Undoes the PauseController call that LaunchRetry made before the fade started.
			ButtonLauncher.s_GuiManager.ResumeController(this);
			(ButtonLauncher.s_GuiFsm.ViewFSM.CurrentState as MelvoNia.View.Game).Retry();
		}

		private void LaunchRetry()
		{
			ButtonLauncher.s_GuiManager.PauseController(this);
			JalbeVio.MonoBehaviourPersistantSingleton<ScreenFader>.Instance.StartFade(ScreenFader.EFade.FadeIn, RetryAfterFade);
		}

		private void Button_Retry()
		{
			ButtonLauncher.s_GuiManager.EnableAllControllersTimers();
			GuiEndOfRound state = (GuiEndOfRound)ButtonLauncher.s_GuiFsm.GetState("GuiEndOfRound");
			// With no end-of-round state the count is 0, which sends the retry through the popup.
			int cnt = (state != null)? state.GetButtons().Count: 0;

			// Exactly two end-of-round buttons retry at once; any other count, including a retry
			// from the pause menu, asks first.
			if (cnt == 2)
			{
				this.LaunchRetry();
			}
			else
			{
				GuiConfirmPopup popup = new GuiConfirmPopup(string.Empty, string.Empty);
				// The retry starts only when the popup raises onConfirm.
				popup.onConfirm += this.LaunchRetry;

				// Activation Popup
				ButtonLauncher.s_GuiFsm.ActivateStateAsPopup(popup, null);
				if (popup.ScreenPrefab.IsValid("Popup " + popup.Name + " screenPrefab"))
				{
					// Places the popup screen at depth 21 on the z axis when its prefab is valid;
					// the quit popup uses the same offset.
					popup.ScreenPrefab.transform.localPosition = new UnityEngine.Vector3(0.0f, 0, 21.0f);
				}
			}
		}

		private void QuitAfterFade()
		{
			MelvoNia.Constants.Game.EController pauseControllerIndex = (MelvoNia.Constants.Game.EController)ButtonLauncher.s_GuiManager.GetPauseControllerIndex();
			ButtonLauncher.s_GuiManager.DeactivatePause(pauseControllerIndex);
			ButtonLauncher.s_GuiManager.ResumeController(this);
			MelvoNia.View.Game gameState = (MelvoNia.View.Game)ButtonLauncher.s_GuiFsm.ViewFSM.CurrentState;
			gameState.ReturnToMainMenu();
			MelvoNia.Main.ShowCursor(true);
		}

		private void LaunchQuit()
		{
			ButtonLauncher.s_GuiManager.PauseController(this);
			JalbeVio.MonoBehaviourPersistantSingleton<ScreenFader>.Instance.StartFade(ScreenFader.EFade.FadeIn, QuitAfterFade);
		}

		private void Button_Quit()
		{
			ButtonLauncher.s_GuiManager.EnableAllControllersTimers();
			GuiConfirmPopup popup = new GuiConfirmPopup(string.Empty, string.Empty);
			popup.onConfirm += this.LaunchQuit;

			// Activation Popup
			ButtonLauncher.s_GuiFsm.ActivateStateAsPopup(popup, null);
			if (popup.ScreenPrefab.IsValid("Popup " + popup.Name + " screenPrefab"))
			{
				popup.ScreenPrefab.transform.localPosition = new UnityEngine.Vector3(0.0f, 0, 21.0f);
			}
		}
		#endregion PauseCallbacksButtons

		#region RoundFinishedCallbacksButtons
		/// <summary>
		/// Closes the end-of-round screen and unpauses play, then removes the GuiEndOfRound state
		/// from the GUI FSM.
		/// </summary>
		private void LaunchNextRound()
		{
			ButtonLauncher.s_GuiFsm.DeactiveCurrentState(false);
			ButtonLauncher.s_GuiManager.JustUnPauseGame();
			ButtonLauncher.s_GuiFsm.RemoveState("GuiEndOfRound");
		}

		private void ReturnToStoryMode()
		{
			GuiEndOfRound stateEoR = (GuiEndOfRound)ButtonLauncher.s_GuiFsm.GetState("GuiEndOfRound");
			bool isStoryMode = stateEoR.IsStoryMode;
			// Victory means the first side won more rounds, e.g. 3 to 1 is a victory while 2 to 2
			// is not.
			bool isVictory = stateEoR.Rounds[0] > stateEoR.Rounds[1];

			this.ReturnToStoryMode(isStoryMode, isVictory, stateEoR);
		}

		private void ReturnToStoryMode(bool isStoryMode, bool isVictory, GuiEndOfRound stateEoR)
		{
			// Quits to the main menu first, using values read before this call. The story view is
			// then made the master view, and the cast below relies on it having become the current
			// view state.
			this.QuitAfterFade();

			if (isStoryMode)
			{
				ButtonLauncher.s_GuiFsm.ChangeMasterView(new MelvoNia.View.StoryModeView());
				if (isVictory)
				{
					bool[] achievementsDone = stateEoR.AchievementsDone;
					MelvoNia.View.StoryModeView anotherView = (MelvoNia.View.StoryModeView)ButtonLauncher.s_GuiFsm.ViewFSM.CurrentState;
					anotherView.HasWon(stateEoR.Rounds[1], achievementsDone);
				}
			}
		}

		private void LaunchEndGameAfterFade()
		{
			GuiEndOfRound stateEoR = (GuiEndOfRound)ButtonLauncher.s_GuiFsm.GetState("GuiEndOfRound");
			bool isStoryMode = stateEoR.IsStoryMode;
			bool isVictory = stateEoR.Rounds[0] > stateEoR.Rounds[1];
			// Team data comes from the shared GameFactory singleton, and Teams[1] is the side
			// checked for Ultimate.
			Foosball.Game.GameFactory gameFactory = JalbeVio.Singleton<Foosball.Game.GameFactory>.Instance;
			Foosball.DataTable dataTable = gameFactory.DataTable;

			// Only a story-mode win against the Ultimate team opens the end-of-story screen. Any
			// other result fades back to story mode, and without team data the game goes straight
			// to the main menu.
			if (dataTable != null && dataTable.Teams != null)
			{
				if (dataTable.Teams[1].TeamEnum == MelvoNia.Constants.Game.ETeam.Ultimate)
				{
					if (isStoryMode && isVictory)
					{
						ButtonLauncher.s_GuiFsm.ActivateState(new GuiEndOfStoryMode());
					}
					else
					{
						JalbeVio.MonoBehaviourPersistantSingleton<ScreenFader>.Instance.StartFade(ScreenFader.EFade.FadeIn, this.ReturnToStoryMode);
					}
				}
				else
				{
					JalbeVio.MonoBehaviourPersistantSingleton<ScreenFader>.Instance.StartFade(ScreenFader.EFade.FadeIn, this.ReturnToStoryMode);
				}
			}
			else
			{
				MelvoNia.View.Game gameState = (MelvoNia.View.Game)ButtonLauncher.s_GuiFsm.ViewFSM.CurrentState;
				gameState.ReturnToMainMenu();
			}
		}

		private void LaunchEndGame()
		{
			// Runs the end-game choice at once; any fade is started inside it.
			this.LaunchEndGameAfterFade();
		}
		#endregion
	}
}
