/*
 * Handles menu button actions by activating GUI states on the shared s_GuiFsm, swapping master
 * views, or quitting. Most handlers call OnButton first and then activate a freshly constructed
 * state. The game-mode launchers also write the chosen mode into the DebugComponent_Game on
 * m_CoreSystem, enable Bloom and DepthOfField34 on s_Camera3D, and move that camera to a per-mode
 * pose taken from the fields below. Only then do they activate GuiSelectPlayers followed by
 * FooterLegendSelectPlayers. Some handlers read or cast s_GuiFsm's current state and act only when
 * it is present or of the expected kind.
 */
using JalbeVio.FSM;
using MelvoNia.Constants;

namespace Gui
{
	/// <summary>
	/// tk2d button launching specifics actions which change around GUI or launch Zennetro's actions...
	/// </summary>
	public class LaunchScreenTransition : ButtonLauncher {
		// Camera positions for the different game modes.
		private UnityEngine.Vector3 m_FoosballCameraPosition		 = new UnityEngine.Vector3(0, 12, -18);
		/// <summary>
		/// The foosball and Pan y queso poses sit at (0, 12, -18), tilted 35 degrees about X.
		/// Futvolley, jokgu, pass-to-ten and metegol entra share (0, 11, -17) at 34 degrees.
		/// </summary>
		private UnityEngine.Quaternion m_FoosballCameraOrientation 	 = UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(35, 0, 0));
		private UnityEngine.Vector3 m_FutvolleyCameraPosition 		 = new UnityEngine.Vector3(0, 11, -17);
		private UnityEngine.Quaternion m_FutvolleyCameraOrientation  = UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(34, 0, 0));
		private UnityEngine.Vector3 m_JokguCameraPosition 			 = new UnityEngine.Vector3(0, 11, -17);
		private UnityEngine.Quaternion m_JokguCameraOrientation 	 = UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(34, 0, 0));
		private UnityEngine.Vector3 m_PassToTenCameraPosition 		 = new UnityEngine.Vector3(0, 11, -17);
		private UnityEngine.Quaternion m_PassToTenCameraOrientation  = UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(34, 0, 0));
		private UnityEngine.Vector3 m_MetegolEntraCameraPosition 	 = new UnityEngine.Vector3(0, 11, -17);
		private UnityEngine.Quaternion m_MetegolEntraCameraOrientation = UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(34, 0, 0));
		private UnityEngine.Vector3 m_PanYQuesoCameraPosition 		 = new UnityEngine.Vector3(0, 12, -18);
		private UnityEngine.Quaternion m_PanYQuesoCameraOrientation  = UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(35, 0, 0));


		/// <summary>
		/// Launches the options state activation.
		/// </summary>
		private void LaunchOptions()
		{
			// Each launcher down to LaunchSelectTeam follows one pattern: OnButton, then
			// ActivateState with a new state object, so every press constructs a fresh state
			// instance.
			OnButton();
			s_GuiFsm.ActivateState(new GuiOptions());
		}


		/// <summary>
		/// Launches the game parameters state activation.
		/// </summary>
		private void LaunchGameParameters()
		{
			OnButton();
			s_GuiFsm.ActivateState(new GuiGameParameters());
		}


		/// <summary>
		/// Launches the system parameters state activation.
		/// </summary>
		private void LaunchSystemParameters()
		{
			OnButton();
			s_GuiFsm.ActivateState(new GuiSystemParameters());
		}

		/// <summary>
		/// Launches the in-game system parameters state activation.
		/// </summary>
		private void LaunchInGameSystemParameters()
		{
			OnButton();
			s_GuiFsm.ActivateState(new GuiInGameSystemParameters());
		}
		
		/// <summary>
		/// Launches the sound parameters state activation.
		/// </summary>
		private void LaunchSoundParameters()
		{
			OnButton();
			s_GuiFsm.ActivateState(new GuiSoundParameters());
		}
		
		/// <summary>
		/// Launches the graphism parameters state activation.
		/// </summary>
		private void LaunchGraphismParameters()
		{
			OnButton();
			s_GuiFsm.ActivateState(new GuiGraphismParameters());
		}
		
		/// <summary>
		/// Launches Xbox controller parameters.
		/// </summary>
		private void LaunchUseXBoxControllerParameters()
		{
			OnButton();
			s_GuiFsm.ActivateState(new GuiUseXboxController());
		}
		
		/// <summary>
		/// Launches the langage parameters state activation.
		/// </summary>
		private void LaunchLangageParameters()
		{
			OnButton();
			s_GuiFsm.ActivateState(new GuiLangageParameters());
		}
		
		/// <summary>
		/// Launches the achievements infos state activation.
		/// </summary>
		private void LaunchAchievementsInfos()
		{
			OnButton();
			s_GuiFsm.ActivateState(new GuiInGameAchievementsInfos());
		}	

		/// <summary>
		/// Launches the keyboard layout.
		/// </summary>
		private void LaunchKeyboardLayout()
		{
			OnButton();
			s_GuiFsm.ActivateState(new GuiKeyboardLayout());
		}

		/// <summary>
		/// Launches the credits.
		/// </summary>
		private void LaunchCredits()
		{
			OnButton();
			s_GuiFsm.ActivateState(new GuiCredits());
		}
		
		/// <summary>
		/// Launches the select field state activation.
		/// </summary>
		private void LaunchSelectField()
		{
			OnButton();
			s_GuiFsm.ActivateState(new GuiSelectField());
		}
		
		/// <summary>
		/// Launches the select team state activation.
		/// </summary>
		private void LaunchSelectTeam()
		{
			OnButton();
			s_GuiFsm.ActivateState(new GuiSelectTeam(false));
		}


		/// <summary>
		/// Launches the futvolley.
		/// </summary>
		private void LaunchFutvolley()
		{
			OnButton();

			// The string form of GetComponent returns a plain Component, hence the cast. If the
			// component is missing the lookup yields null, and the next line throws.
			var debugComponent = (DebugComponent_Game)m_CoreSystem.GetComponent("DebugComponent_Game");
			// The mode is written before any camera work, so it is already set by the time the
			// player-selection states are activated below.
			debugComponent.m_GameMode = MelvoNia.Constants.Game.EGameMode.Futvolley;

			var depthOfField = (DepthOfField34)s_Camera3D.GetComponent("DepthOfField34");
			var bloom = (Bloom)s_Camera3D.GetComponent("Bloom");
			// Both post effects are switched on at each mode launch, whatever their previous
			// state.
			bloom.enabled = true;
			depthOfField.enabled = true;

			var cameraTransform = s_Camera3D.transform;

			// localPosition and localRotation are relative to the camera's parent, so these poses
			// are in the parent's space, not in world space.
			cameraTransform.localPosition = m_FutvolleyCameraPosition;
			cameraTransform.localRotation = m_FutvolleyCameraOrientation;

			// Player selection is activated first and its footer legend second. Both get false
			// here, while LaunchNextGame passes true to GuiSelectPlayers.
			s_GuiFsm.ActivateState(new GuiSelectPlayers(false));
			s_GuiFsm.ActivateState(new FooterLegendSelectPlayers());
		}


		/// <summary>
		/// Launches the Pan y queso game.
		/// </summary>
		private void LaunchPanYQueso()
		{
			OnButton();

			var debugComponent = (DebugComponent_Game)m_CoreSystem.GetComponent("DebugComponent_Game");
			// Same sequence as LaunchFutvolley, but with the PanYQueso mode and the higher (0, 12,
			// -18), 35 degree pose.
			debugComponent.m_GameMode = MelvoNia.Constants.Game.EGameMode.PanYQueso;

			var depthOfField = (DepthOfField34)s_Camera3D.GetComponent("DepthOfField34");
			var bloom = (Bloom)s_Camera3D.GetComponent("Bloom");
			bloom.enabled = true;
			depthOfField.enabled = true;

			var cameraTransform = s_Camera3D.transform;

			cameraTransform.localPosition = m_PanYQuesoCameraPosition;
			cameraTransform.localRotation = m_PanYQuesoCameraOrientation;

			s_GuiFsm.ActivateState(new GuiSelectPlayers(false));
			s_GuiFsm.ActivateState(new FooterLegendSelectPlayers());
		}


		/// <summary>
		/// Launches the jokgu.
		/// </summary>
		private void LaunchJokgu()
		{
			OnButton();

			var debugComponent = (DebugComponent_Game)m_CoreSystem.GetComponent("DebugComponent_Game");
			// Same sequence as LaunchFutvolley with the Jokgu mode; the pose values are identical.
			debugComponent.m_GameMode = MelvoNia.Constants.Game.EGameMode.Jokgu;

			var depthOfField = (DepthOfField34)s_Camera3D.GetComponent("DepthOfField34");
			var bloom = (Bloom)s_Camera3D.GetComponent("Bloom");
			bloom.enabled = true;
			depthOfField.enabled = true;

			var cameraTransform = s_Camera3D.transform;

			cameraTransform.localPosition = m_JokguCameraPosition;
			cameraTransform.localRotation = m_JokguCameraOrientation;

			s_GuiFsm.ActivateState(new GuiSelectPlayers(false));
			s_GuiFsm.ActivateState(new FooterLegendSelectPlayers());
		}


		/// <summary>
		/// Launches the pass to ten.
		/// </summary>
		private void LaunchPassToTen()
		{
			OnButton();

			var debugComponent = (DebugComponent_Game)m_CoreSystem.GetComponent("DebugComponent_Game");
			// Same sequence with the PassToTen mode and the shared 11/17/34 pose.
			debugComponent.m_GameMode = MelvoNia.Constants.Game.EGameMode.PassToTen;

			var depthOfField = (DepthOfField34)s_Camera3D.GetComponent("DepthOfField34");
			var bloom = (Bloom)s_Camera3D.GetComponent("Bloom");
			bloom.enabled = true;
			depthOfField.enabled = true;

			var cameraTransform = s_Camera3D.transform;

			cameraTransform.localPosition = m_PassToTenCameraPosition;
			cameraTransform.localRotation = m_PassToTenCameraOrientation;

			s_GuiFsm.ActivateState(new GuiSelectPlayers(false));
			s_GuiFsm.ActivateState(new FooterLegendSelectPlayers());
		}


		/// <summary>
		/// Launches the metegol entra.
		/// </summary>
		private void LaunchMetegolEntra()
		{
			OnButton();

			var debugComponent = (DebugComponent_Game)m_CoreSystem.GetComponent("DebugComponent_Game");
			// Same sequence with the MetegolEntra mode and the shared 11/17/34 pose.
			debugComponent.m_GameMode = MelvoNia.Constants.Game.EGameMode.MetegolEntra;

			var depthOfField = (DepthOfField34)s_Camera3D.GetComponent("DepthOfField34");
			var bloom = (Bloom)s_Camera3D.GetComponent("Bloom");
			bloom.enabled = true;
			depthOfField.enabled = true;
            
			var cameraTransform = s_Camera3D.transform;
            
            cameraTransform.localPosition = m_MetegolEntraCameraPosition;
			cameraTransform.localRotation = m_MetegolEntraCameraOrientation;
			
			s_GuiFsm.ActivateState(new GuiSelectPlayers(false));
			s_GuiFsm.ActivateState(new FooterLegendSelectPlayers());
		}

		
		/// <summary>
		/// Launches the fast play foosball.
		/// </summary>
		private void LaunchFastPlay()
		{
			OnButton();
		
			var debugComponent = (DebugComponent_Game)m_CoreSystem.GetComponent("DebugComponent_Game");
			// Fast play selects the Foosball mode and the foosball pose, then follows the same
			// path as the other mode launchers.
			debugComponent.m_GameMode = MelvoNia.Constants.Game.EGameMode.Foosball;

			var depthOfField = (DepthOfField34)s_Camera3D.GetComponent("DepthOfField34");
			var bloom = (Bloom)s_Camera3D.GetComponent("Bloom");
			bloom.enabled = true;
			depthOfField.enabled = true;
            
			var cameraTransform = s_Camera3D.transform;
            
            cameraTransform.localPosition = m_FoosballCameraPosition;
			cameraTransform.localRotation = m_FoosballCameraOrientation;
			
			s_GuiFsm.ActivateState(new GuiSelectPlayers(false));
			s_GuiFsm.ActivateState(new FooterLegendSelectPlayers());
		}


		/// <summary>
		/// Launches the player selection for the next foosball game.
		/// </summary>
		private void LaunchNextGame()
		{
			OnButton();

			// The generic GetComponent overloads return typed results without a cast, but they
			// look up the same components as the string form used elsewhere.
			DebugComponent_Game debugComponent = m_CoreSystem.GetComponent<DebugComponent_Game>();
			debugComponent.m_GameMode = MelvoNia.Constants.Game.EGameMode.Foosball;

			var depthOfField = s_Camera3D.GetComponent<DepthOfField34>();
			var bloom = s_Camera3D.GetComponent<Bloom>();
			bloom.enabled = true;
			depthOfField.enabled = true;

			UnityEngine.Transform cameraTransform = s_Camera3D.transform;
            
            cameraTransform.localPosition = m_FoosballCameraPosition;
			cameraTransform.localRotation = m_FoosballCameraOrientation;

			// The only difference from LaunchFastPlay is the true argument to GuiSelectPlayers.
			s_GuiFsm.ActivateState(new GuiSelectPlayers(true));
			s_GuiFsm.ActivateState(new FooterLegendSelectPlayers());
		}
		
		/// <summary>
		/// Raises the confirm exit event.
		/// </summary>
        public void OnConfirmExit()
        {
			// In the Unity editor this call does nothing; it only closes a built player.
			UnityEngine.Application.Quit();
        }
		
		/// <summary>
		/// Exits the game.
		/// </summary>
		private void ExitGame()
		{
            GuiConfirmPopup guiConfirmPopup = new GuiConfirmPopup(string.Empty, string.Empty);
            // The quit happens only through this handler, when the popup confirms. ExitGame itself
            // calls no OnButton and passes null as the popup's second argument, whereas
            // DeactivateProduct passes the current state.
            guiConfirmPopup.onConfirm += OnConfirmExit;
            s_GuiFsm.ActivateStateAsPopup(guiConfirmPopup, null);
		}

		/// <summary>
		/// Launches the back state.
		/// </summary>
		private void LaunchBackState()
		{
			OnButton();
			// This uses the argument-less overload, while ValidateCurrentOptions passes false.
			s_GuiFsm.DeactiveCurrentState();
		}

		/// <summary>
		/// Validates the current options.
		/// </summary>
		private void ValidateCurrentOptions()
		{
			OnButton();

			var currentState = s_GuiFsm.GetCurrentState();
			if(currentState != null)
			{
				if(currentState.ValidParameters())
				{
					// With valid parameters OnButton runs twice, once on entry and once here,
					// before the state closes. With invalid parameters or no current state, only
					// the first call happens and the state stays open.
					OnButton();
					s_GuiFsm.DeactiveCurrentState(false);
				}
			}
		}
		
		/// <summary>
		/// Launches the save slot selection.
		/// </summary>
		public void LaunchSelectSaveSlot()
		{
			var currentState = s_GuiFsm.GetCurrentState();

			// No OnButton is called here. A null current state does nothing, while a current state
			// of any type other than GuiSavesList makes the cast throw InvalidCastException.
			if(currentState != null)			
				((GuiSavesList)currentState).SelectSaveSlot();
		}
		
		/// <summary>
		/// Launches the customize team state activation.
		/// </summary>
		private void CustomizeTeam()
		{
			OnButton();

			// The current state is deactivated before ChangeState installs GuiTeamCustomization,
			// built with true.
			s_GuiFsm.DeactiveCurrentState();
			s_GuiFsm.ChangeState(new GuiTeamCustomization(true));
		}
		
		/// <summary>
		/// Connects to zennetro.
		/// </summary>
		private void ConnectToZennetro()
		{
            var currentState = s_GuiFsm.GetCurrentState();
            // IsAssignableFrom also accepts subclasses of GuiZennetro. Any other state only gets a
            // log line naming its type, or "null".
            if(currentState != null && typeof(GuiZennetro).IsAssignableFrom(currentState.GetType()))
            {
                ((GuiZennetro)currentState).ConnectToZennetro();
            }
            else
            {   
                JalbeVio.Logger.Log("Error", "ConnectToZennetro called out of GuiZennetro! - stateType=" + (currentState != null ? currentState.GetType().ToString() : "null"));
            }
		}


		/// <summary>
		/// Deactivates the product.
		/// </summary>
		private void DeactivateProduct()
		{
			var currentState = s_GuiFsm.GetCurrentState();

			// The current state is handed to the popup as its second argument. Non-demo builds get
			// a confirmation popup with empty texts; demo builds get a shop popup built with
			// "DemoGoToShop".
			if(!s_LockTableManager.IsDemoVersion)
				s_GuiFsm.ActivateStateAsPopup(new GuiConfirmPopup(string.Empty, string.Empty), currentState);
			else
				s_GuiFsm.ActivateStateAsPopup(new GuiGoToShopPopUp("DemoGoToShop", string.Empty), currentState);
		}



	    /// <summary>
	    /// Launches the story mode view.
	    /// </summary>
	    private void LaunchStoryModeView()
	    {
            OnButton();
			s_GuiFsm.ActivateState(new GuiSavesList());
	    }


        private void ValidStoryMode()
        {
            OnButton();
            var guiSetProfile = (GuiSetProfile)s_GuiFsm.GetState("GuiSetProfile");
            // The state is fetched by name and compared by reference, so TryCreateSave runs only
            // when that exact GuiSetProfile instance is current. Otherwise the handler logs an
            // error and falls back to the MainMenu master view.
            if(s_GuiFsm.GetCurrentState() == guiSetProfile)
            {
                guiSetProfile.TryCreateSave();
            }
            else
            {
                JalbeVio.Logger.Log("Error", "currentState isn't GuiSetProfile");
                s_GuiFsm.ChangeMasterView(new MelvoNia.View.MainMenu());
            }
            

        }
		
        private void LaunchPanYQuesoView()
        {

            OnButton();

		    // The master view is swapped first, and TempForegroundWIP is then activated on top of
		    // the new view.
		    s_GuiFsm.ChangeMasterView(new MelvoNia.View.PanYQuesoView());
            
			s_GuiFsm.ActivateState(new TempForegroundWIP());

        }

		private void LaunchBackToMain()
		{
			OnButton();

			var debugComponent = (DebugComponent_Game)m_CoreSystem.GetComponent("DebugComponent_Game");
			// Resets the mode and camera exactly like LaunchFastPlay, but ends by switching the
			// master view to MainMenu instead of activating player selection.
			debugComponent.m_GameMode = MelvoNia.Constants.Game.EGameMode.Foosball;

			var depthOfField = (DepthOfField34)s_Camera3D.GetComponent("DepthOfField34");
			depthOfField.enabled = true;

			var bloom = (Bloom)s_Camera3D.GetComponent("Bloom");
			bloom.enabled = true;

			var cameraTransform = s_Camera3D.transform;
            
            cameraTransform.localPosition = m_FoosballCameraPosition;
			cameraTransform.localRotation = m_FoosballCameraOrientation;

			s_GuiFsm.ChangeMasterView(new MelvoNia.View.MainMenu());

		}


		private void LaunchSelectGameView()
        {
            OnButton();

		    // Only the master view changes here. The game mode and camera are left as they were.
		    s_GuiFsm.ChangeMasterView(new MelvoNia.View.SelectGameView());
        }




	}
}
