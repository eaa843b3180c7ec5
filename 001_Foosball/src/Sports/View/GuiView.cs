namespace Sports.View {
	using MelvoNia;
	using MelvoNia.Constants;
	using MelvoNia.HumanPlayer;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// The GuiViews Clase.
	/// 
	/// Views Clase. Base of GuiView's class.
	/// </summary>
	/// @ingroup Gui
	public class GuiView : View {
		protected const char c_SplitParam = '_'; //!< Parameter splitter of button's names. ex: Button_OpenPhoto_OpenDummyMarket													
		//! Name of the view
		protected string m_Name;
		//! Previous gui page
		protected MelvoNia.Constants.ExchangeTable.EGuiPagesId m_PreviousView;
		//! Current gui view
		protected MelvoNia.Constants.ExchangeTable.EGuiPagesId m_PageView;
		//! Next gui view
		protected MelvoNia.Constants.ExchangeTable.EGuiPagesId m_NextView;
		//! Background GameObject
		protected GameObject m_BackGround;
		//! Last pressed button GameObject
		private GameObject m_LastButtonSelected;

		//! Layer used for the Gui
		protected int c_LayerGui = LayerMask.NameToLayer("GUI");
		//! Layer used when the Gui is hidden
		protected int c_LayerGuiInactive = LayerMask.NameToLayer("GUIInactive");
		//!The Sound Manager object
		protected JalbeVio.Sound.SoundManager m_SoundManager;
		//!The Music Manager
		protected MusicManager m_MusicManager;
		//!The Asset Manager object
		protected JalbeVio.Asset.AssetManager m_AssetManager;
		//!The Gui Manager object
		protected Gui.GuiManager m_GuiManager;
		//!The Gui Managert FSM object
		protected Gui.GuiFSM m_GuiFSM;
		//!The Camera Manager object
		protected JalbeVio.CameraManager m_CameraManager;
		//!The Save Manager object
		protected JalbeVio.SaveManager m_SaveManager;
		//!The Lock Manager object
		protected LockTableManager m_LockTableManager;
		//!The Config Manager object
		protected JalbeVio.ConfigManager m_ConfigManager;

		//!The Unlock table
		protected Gui.UnlockTable m_UnlockTable;
		//!Is in Story Mode
		protected bool m_IsStoryMode = false;

		protected bool m_Glowing;
		protected bool m_ChangeItemSound;
		protected bool m_IsFirstUpdate = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="Sports.View.GuiView"/> class.
		/// </summary>
		/// <param name="name">Name.</param>
		public GuiView(string name) {
			m_Name = name;
			m_IsStoryMode = false;
			Init();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Sports.View.GuiView"/> class.
		/// </summary>
		/// <param name="storyMode">If set to <c>true</c> story mode.</param>
		/// <param name="name">Name.</param>
		public GuiView(bool storyMode, string name) {
			m_Name = name;
			m_IsStoryMode = storyMode;
			Init();
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="Sports.View.GuiView"/> class.
        /// </summary>
        /// <param name="previousView">Previous view.</param>
        /// <param name="name">Name.</param>
        public GuiView(MelvoNia.Constants.ExchangeTable.EGuiPagesId previousView, string name) {
			// This constructor leaves m_IsStoryMode at its initial false.
			m_Name = name;
			m_PreviousView = previousView;
			Init();
		}

		/// <summary>
		/// Enter this instance.
		/// </summary>
		public override void Enter() {
			base.Enter();
			string resPath = "TempViews/TempStdView";
			LoadPrefab(resPath);
			// The selection must come after LoadPrefab, because the navigable items are read from
			// the loaded background.
			SetCurrentButtonSelected();
			m_GuiManager.EnabledMainControllerOnly();
		}

		/// <summary>
		/// Raises the delete event.
		/// </summary>
		public override void OnDelete() {
			base.OnDelete();
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		public override void Update() {
			// LockButtons runs once per Enter, on the first Update after the prefab exists.
			if(m_IsFirstUpdate) {
				OnFirstUpdate();
			}
			
			base.Update();
		}
		
		/// <summary>
		/// Handles the first update pass. One time only.
		/// </summary>
		public virtual void OnFirstUpdate() {
			m_IsFirstUpdate = false;
			LockButtons();
		}

		/// <summary>
        /// Exit this instance.
        /// </summary>
        public override void Exit() {
            base.Exit();

            if(m_BackGround != null) {
				m_BackGround.SetActive(false);
                // Destroy takes effect at the end of the frame. Deactivating first hides the
                // screen immediately.
                Object.Destroy(m_BackGround);
            }
			// This re-arms OnFirstUpdate so the next Enter locks buttons again.
			m_IsFirstUpdate = true;
        }

		/// <summary>
		/// Raises the shutdown event.
		/// </summary>
		public override void Shutdown() {
			base.Shutdown();
		}

		/// <summary>
		/// Raises the draw gizmos event.
		/// </summary>
		public override void OnDrawGizmos() {
			base.OnDrawGizmos();
		}

		/// <summary>
		/// This is a hook for subclasses. It is called once per Enter from OnFirstUpdate.
		/// </summary>
		protected virtual void LockButtons()
		{
		}

		/// <summary>
		/// Loads the prefab.
		/// </summary>
		/// <param name="resPath">Res path.</param>
		protected virtual void LoadPrefab(string resPath) {
			m_BackGround = m_AssetManager.InstantiateResource<GameObject>("Screen", resPath);
			if(null != m_BackGround) {
				Transform anchorTransform = JalbeVio.Finder.FindTransform(m_CameraManager.Camera2D.transform, Gui.GuiManager.Anchors.AnchorMiddleCenter.ToString(), false);
				Vector3 anchorPosition = Vector3.zero; //Default value, for if the needed Anchor is not found in the current scene as a Component for to not crash
				if(null != anchorTransform) {
					anchorPosition = anchorTransform.position;
				}

				// This keeps the anchor's x and y but fixes z at 200.
				m_BackGround.transform.position = new Vector3(anchorPosition.x, anchorPosition.y, 200.0f);
				// The view is parented under the GUI root after it is positioned. Assigning
				// Transform.parent keeps the world position just set.
				m_BackGround.transform.parent = m_GuiManager.GuiGoRoot.transform;

				// Mouse handlers, labels, camera and ratio are set up only when the prefab loaded.
				// Otherwise the view has no background and every item list is empty.
				ManageMouseEvents();
				SetButtonsTextAndCam();
				ReplaceScreenElementsToRatio();
			} else {
				JalbeVio.Logger.Log("Gui", "GuiView(" + GetType() + ").LoadPrefab(" + resPath + "): No Prefab loaded");
			}
		}

		/// <summary>
		/// Replaces the screen elements to the Aspect Ratio, if not the 4:3 ratio.
		/// </summary>
		protected virtual void ReplaceScreenElementsToRatio() {
			List<Transform> itemList = GetNavigableItems();
            List<Transform> movibleItems = GetMovibleItems();
            
            itemList.AddRange(movibleItems);

            foreach(Transform t in itemList) {
                if(t.gameObject != null) {
						GameObject camAnchors = JalbeVio.Finder.FindGameObject(m_CameraManager.Camera2D.transform, "CameraAnchors", false);
                        if(null != camAnchors) {
                            var cameraAnchors = (CameraAnchors)camAnchors.GetComponent("CameraAnchors");
                            if(null != cameraAnchors) {
                                // Only x is scaled, around the world origin. For example, x = 3
                                // with a modifier of 1.5 becomes 4.5, while y and z are kept.
                                // Calling this twice would scale x twice.
                                var newX = t.transform.position.x * cameraAnchors.m_ScreenModifier;
                                t.transform.position = new Vector3(newX, t.transform.position.y, t.transform.position.z);
                            }
                        }
                    }
                }
		}

		/// <summary>
		/// Sets the text of the mesh.
		/// </summary>
		/// <param name="mesh">Mesh.</param>
		/// <param name="text">Text.</param>
		protected void SetText(tk2dTextMesh mesh, string text) {
			if(null != mesh) {
				mesh.text = text;
				// text must not be null, since its Length is read. maxChars is set so the mesh can
				// hold the whole string.
				mesh.maxChars = text.Length;
				mesh.Commit();
			}
		}

		/// <summary>
		/// Sets the text, with a replaced text scale.
		/// </summary>
		/// <param name="mesh">Mesh.</param>
		/// <param name="text">Text.</param>
		/// <param name="textScale">Text scale.</param>
		protected void SetText(tk2dTextMesh mesh, string text, Vector3 textScale) {
			if(null != mesh) {
				// The scale is set before SetText so that its Commit applies it.
				mesh.scale = textScale;
				SetText(mesh, text);
			}
		}

		/// <summary>
		/// Sets the text, with a replaced text color.
		/// </summary>
		/// <param name="mesh">Mesh.</param>
		/// <param name="text">Text.</param>
		/// <param name="textColor">Text color.</param>
		protected void SetText(tk2dTextMesh mesh, string text, Color textColor) {
			if(null != mesh) {
				// The colour is set before SetText so that its Commit applies it.
				mesh.color = textColor;
				SetText(mesh, text);
			}
		}
		
		//Al presionar sobre los botones, haremos esto:
		/*
		 * Capturará estos eventos del interfaz. con los botones
		 * 
		 */
		
		/// <summary>
		/// Gui view button down event.
		/// </summary>
		/// <param name="source">Source.</param>
		protected void GuiView_ButtonDownEvent(MenuButton source) {
			// All controllers stay off while a button is held. The button-up handler re-enables
			// them only if no FSM state started meanwhile.
			m_GuiManager.DisableAllControllers();
			SetCurrentButtonSelectedAs(source.gameObject);
		}
		
		/// <summary>
		/// Gui view button up event.
		/// </summary>
		/// <param name="source">Source.</param>
		protected void GuiView_ButtonUpEvent(MenuButton source) {
			if(null == m_GuiFSM.GetCurrentState()) {
				m_GuiManager.EnabledMainControllerOnly();
				// The release reselects the same button without a sound.
				SetCurrentButtonSelectedAs(source.gameObject, false);
			}
		}
		
		/// <summary>
		/// Gui view button pressed event.
		/// </summary>
		/// <param name="source">Source.</param>
		protected void GuiView_ButtonPressedEvent(MenuButton source) {

		}

		/// <summary>
		/// Manages the mouse events.
		/// </summary>
		private void ManageMouseEvents() {
			List<Transform> lstNavItems = GetNavigableItems();
			
			foreach (Transform currentTransform in lstNavItems) {
				if(null != currentTransform.gameObject) {
					MenuButton menuButton = currentTransform.GetComponent<MenuButton>();
					if(null != menuButton) {
						//evitar llamo mas de 1 vez, por las dudas
						menuButton.ButtonDownEvent -= GuiView_ButtonDownEvent;
						menuButton.ButtonDownEvent += GuiView_ButtonDownEvent;
						
						menuButton.ButtonUpEvent -= GuiView_ButtonUpEvent;
						menuButton.ButtonUpEvent += GuiView_ButtonUpEvent;
						
						menuButton.ButtonPressedEvent -= GuiView_ButtonPressedEvent;
						menuButton.ButtonPressedEvent += GuiView_ButtonPressedEvent;
					}
				}
			}
		}

		/// <summary>
		/// Sets the buttons text.
		/// </summary>
		public void SetButtonsTextAndCam() {
			Camera cam = m_CameraManager.Camera2D;

			List<Transform> lstNavItems = GetNavigableItems();
			
			foreach (Transform currentTransform in lstNavItems) {
				if(null != currentTransform.gameObject) {
					MenuButton menuButton = currentTransform.GetComponent<MenuButton>();
					if(null != menuButton) {
						menuButton.viewCamera = cam;
					}
					
					foreach(Transform child in currentTransform) {
						if(null != child.gameObject && child.name == "ButtonText") {
							string buttonName = currentTransform.name;
							// For "Button_OpenPhoto_OpenDummyMarket" the localization key is
							// "OpenPhoto". A name with no '_' is used whole.
							string[] splitParams = buttonName.Split(c_SplitParam);
							if(splitParams.Length > 1) {
								buttonName = splitParams[1]; //First element is the string "Button", with index 0
							} else {
								buttonName = splitParams[0];
							}

							// Every "ButtonText" child must carry a tk2dTextMesh, or the next line
							// dereferences null.
							tk2dTextMesh mesh = (tk2dTextMesh)child.GetComponent("tk2dTextMesh");
							string textLocalized = JalbeVio.Localization.GetLocalizedText(buttonName);//Name of the Button;
							mesh.text = textLocalized;
							mesh.Commit();
						}
					}
				}
			}
		}

		/// <summary>
		/// Inits this instance.
		/// </summary>
		protected virtual void Init() {
			// Init runs from the base constructor. Overrides of it therefore run before a derived
			// constructor's body and its field assignments.
			JalbeVio.Singleton<JalbeVio.Sound.SoundManager>.GetInstance(ref m_SoundManager);
			JalbeVio.Singleton<MusicManager>.GetInstance(ref m_MusicManager);
			JalbeVio.Singleton<JalbeVio.Asset.AssetManager>.GetInstance(ref m_AssetManager);		
			JalbeVio.Singleton<Gui.GuiManager>.GetInstance(ref m_GuiManager);
			JalbeVio.Singleton<JalbeVio.CameraManager>.GetInstance(ref m_CameraManager);
			JalbeVio.Singleton<JalbeVio.SaveManager>.GetInstance(ref m_SaveManager);
			JalbeVio.Singleton<LockTableManager>.GetInstance(ref m_LockTableManager);
			JalbeVio.Singleton<JalbeVio.ConfigManager>.GetInstance(ref m_ConfigManager);
			// This is null if the config file is not a Gui.UnlockTable.
			m_UnlockTable = m_ConfigManager.GetConfigFile(Game.EConfigFile.UnlockTable) as Gui.UnlockTable;
			m_GuiFSM = m_GuiManager.GetGuiFSM;
		}

		/// <summary>
		/// Sets the current button selected in the leftmost or uppermost button.
		/// </summary>
		/// <returns><c>true</c>, if current button was selected, <c>false</c> otherwise.</returns>
		public bool SetCurrentButtonSelected() {
			return SetCurrentButtonSelected(true);
		}

		/// <summary>
		/// Sets the current button selected.
		/// </summary>
		/// <returns><c>true</c>, if current button was selected, <c>false</c> otherwise.</returns>
		/// <param name="selectUppermostButton">If set to <c>true</c> Selects the uppermost button, otherwise selects the lowermost button if <c>false</c>.</param>
		public bool SetCurrentButtonSelected(bool selectUppermostButton) {
			// This mutes the change sound while the default selection is made. It is turned back
			// on only when a button exists; after an empty list it stays off.
			m_ChangeItemSound = false;
			var lstNavItems = GetNavigableItems();

			if(lstNavItems.Count > 0) {
				//deselect current
				tk2dSprite tkSprite = null;
				if(null != m_GuiFSM.CurrentButton) {
					tkSprite = m_GuiFSM.CurrentButton.GetComponent<tk2dSprite>();
					if(tkSprite != null) {
						tkSprite.spriteId = tkSprite.GetSpriteIdByName("Button_Deselected");
					}
				}

				// Returning to the view restores the last button the user had, instead of
				// searching again.
				if(null != m_LastButtonSelected) {
					m_GuiFSM.CurrentButton = m_LastButtonSelected;
					tkSprite = m_GuiFSM.CurrentButton.GetComponent<tk2dSprite>();
					if(null != tkSprite) {
						tkSprite.spriteId = tkSprite.GetSpriteIdByName("Button_Selected");
					}					
				} else {
					//maybe empty the first time, so choose the first button in the list
					m_GuiFSM.CurrentButton = lstNavItems[0].gameObject;
					
					if(null != m_GuiFSM.CurrentButton) {
						tkSprite = m_GuiFSM.CurrentButton.GetComponent<tk2dSprite>();
						if(tkSprite != null) {
							tkSprite.spriteId = tkSprite.GetSpriteIdByName("Button_Selected");
						}
						m_LastButtonSelected = m_GuiFSM.CurrentButton;
					
						GameObject aux = m_GuiFSM.CurrentButton;
						// This picks the topmost button, or the bottommost when
						// selectUppermostButton is false. Each candidate is compared with the best
						// so far, not with the first button. On an exact y tie the smaller x wins
						// in both modes. With buttons at (0,2), (-1,5) and (3,5), uppermost
						// selection ends on (-1,5).
						foreach(Transform t in lstNavItems) {
							Vector3 posMovSimple = aux.transform.position;
							if(null != t.gameObject) {
								if(t.position.y > posMovSimple.y && selectUppermostButton) {
									aux = t.gameObject;
								} else if(t.position.y < posMovSimple.y && !selectUppermostButton) {
									aux = t.gameObject;
								} else if (t.position.y == posMovSimple.y){
									if(t.position.x < posMovSimple.x) {
										aux = t.gameObject;
									}
								}
							}
						}
						
						if(null != aux) {
							// m_ChangeItemSound is false at this point, so this initial selection
							// plays no sound.
							SetCurrentButtonSelectedAs(aux);
						}
					}
				}
				m_ChangeItemSound = true;
				return true;
			} else {
				JalbeVio.Logger.Log("Gui", "View(" + GetType() + "): SetCurrentButtonSelected: Trying to acces to none button");
				if(null != m_GuiFSM.CurrentButton) {
					tk2dSprite tkSprite = m_GuiFSM.CurrentButton.GetComponent<tk2dSprite>();
					if(tkSprite != null) {
						tkSprite.spriteId = tkSprite.GetSpriteIdByName("Button_Deselected");
					}
				}
				// With no buttons, the FSM's current button is cleared, so later moves try to
				// select again.
				m_GuiFSM.DeleteCurrentButton();
				return false;
			}
		}

		/// <summary>
		/// Sets a new current button selected with a play sound selection.
		/// </summary>
		/// <param name="buttonSelected">The button selected.</param>
		/// <param name="playSound">If set to <c>true</c> play sound.</param>
		public void SetCurrentButtonSelectedAs(GameObject buttonSelected, bool playSound) {
			// This temporarily overrides the sound flag for one selection and restores it
			// afterwards. Nested selections keep their own setting.
			bool tempSoundFlag = m_ChangeItemSound;
			m_ChangeItemSound = playSound;
			SetCurrentButtonSelectedAs(buttonSelected);
			m_ChangeItemSound = tempSoundFlag;
		}

		/// <summary>
		/// Sets a new current button selected.
		/// </summary>
		/// <param name="buttonSelected">The button selected.</param>
		public void SetCurrentButtonSelectedAs(GameObject buttonSelected) {
			tk2dSprite tkSprite = null;

			//deselect current
			if(null != m_GuiFSM.CurrentButton) {
				tkSprite = m_GuiFSM.CurrentButton.GetComponent<tk2dSprite>();
				if(tkSprite != null) {
					tkSprite.spriteId = tkSprite.GetSpriteIdByName("Button_Deselected");
				}
			}
			// buttonSelected must not be null, because .gameObject is read before any check.
			m_GuiFSM.CurrentButton = buttonSelected.gameObject;

			if(null != m_GuiFSM.CurrentButton) {
				tkSprite = m_GuiFSM.CurrentButton.GetComponent<tk2dSprite>();
				if(tkSprite != null) {
					tkSprite.spriteId = tkSprite.GetSpriteIdByName("Button_Selected");
				}

				m_LastButtonSelected = m_GuiFSM.CurrentButton;
				if(m_ChangeItemSound) {
					m_GuiManager.PlaySound(Gui.GuiAudio.EMenuSounds.ChangeSelection);
				}
			}
		}

		/// <summary>
		/// Checks the move authorization.
		/// </summary>
		/// <param name="currentButton">Button.</param>
		/// <returns><c>true</c>, if move authorization was checked, <c>false</c> otherwise.</returns>
		protected bool CheckMoveAuthorization(GameObject currentButton) {
			// This returns true while the button still waits for its scale animation. Callers
			// treat true as "do not move", so true means refusal.
			bool waitForScaleEnd = false;
			
			//update transition flag
			MenuButton currentMenuButton = currentButton.GetComponent<MenuButton>();
			if(null != currentMenuButton) {
				waitForScaleEnd = currentMenuButton.waitForScaleEnd;
			}
			
			return waitForScaleEnd;
		}

		/// <summary>
		/// Finds next item to select going "UP". 
		/// So, the next item is located in a higher place, next to the minimum predecessor.
		/// </summary>
		public void GetNextButtonUp() {
			if(null == m_GuiFSM.CurrentButton) {
				SetCurrentButtonSelected();
			}

            if(null == m_GuiFSM.CurrentButton) {
                JalbeVio.Logger.Log("Gui", "View(" + GetType() + "): GetNextButtonUp: Trying to acces to none button");
                return;
			}

			if(CheckMoveAuthorization(m_GuiFSM.CurrentButton)) {
				return;	//is anumated
			}
			
			//1- Get current GameObject
			Vector3 posActual = m_GuiFSM.CurrentButton.transform.position;
			
			//2- Get next button
			float shortestDistance = -1.0f;
			Transform nextButton = null;
			
			List<Transform> lstNavItems = GetNavigableItems();
			// The nearest button is chosen by straight-line distance among strictly higher
			// buttons. A close diagonal button therefore wins over a farther one directly above.
			foreach(Transform t in lstNavItems) { //! With this iteration, we get the next 'UP' button with the nearest position
				if(null != t.gameObject) {
					if(t.position.y > posActual.y) { //! Only checks for 'higher' buttons
						//! We get the shortest available distance
						float currentDistance = Vector3.Distance(t.position, posActual);
						if((shortestDistance < 0.0f) || (currentDistance < shortestDistance)) {
							shortestDistance = currentDistance;
							nextButton = t;
						}
					}
				}
			}
			
			//3- Change and Set the current local variables
			if(null != nextButton) {
				SetCurrentButtonSelectedAs(nextButton.gameObject);
			} else {
				m_LastButtonSelected = null;
				m_GuiManager.PlaySound(Gui.GuiAudio.EMenuSounds.ChangeSelection);
				SetCurrentButtonSelected(false);
			}
		}
		
		/// <summary>
		/// Finds next item to select going "DOWN". 
		/// So, the next item is located in a lower place, next to the minimum predecessor.
		/// </summary>
		public void GetNextButtonDown() {
			//0- Check parameter current Button
			if(null == m_GuiFSM.CurrentButton) {
				SetCurrentButtonSelected();
			}

            if(null == m_GuiFSM.CurrentButton) {
                JalbeVio.Logger.Log("Gui", "View(" + GetType() + "): GetNextButtonDown: Trying to acces to none button");
                return;
			}

			if(CheckMoveAuthorization(m_GuiFSM.CurrentButton)) {
				return;	//is anumated
			}

			//1- Get current GameObject
			Vector3 posActual = m_GuiFSM.CurrentButton.transform.position;
			
			//2- Get next button
			float shortestDistance = -1.0f;
			Transform nextButton = null;			
			
			List<Transform> lstNavItems = GetNavigableItems();
			foreach(Transform t in lstNavItems) { //! With this iteration, we get the next 'DOWN' button with the nearest position
				if(null != t.gameObject) {
					if(t.position.y < posActual.y) { //! Only checks for 'lower' buttons
						//! We get the shortest available distance
						float currentDistance = Vector3.Distance(t.position, posActual);
						if((shortestDistance < 0.0f) || (currentDistance < shortestDistance)) {
							shortestDistance = currentDistance;
							nextButton = t;
						}
					}
				}
			}
			
			//3- Change and Set the current local variables
			if(null != nextButton) {
				SetCurrentButtonSelectedAs(nextButton.gameObject);
			} else {
				m_LastButtonSelected = null;
				m_GuiManager.PlaySound(Gui.GuiAudio.EMenuSounds.ChangeSelection);
				SetCurrentButtonSelected();
			}
		}
		
		/// <summary>
		/// Finds next item to select going "LEFT". 
		/// So, the next item is located in a base further to the left.
		/// </summary>
		public void GetNextButtonLeft() {
			//0- Check parameter current Button
			if(null == m_GuiFSM.CurrentButton) {
				SetCurrentButtonSelected();
			}

            if(null == m_GuiFSM.CurrentButton) {
                JalbeVio.Logger.Log("Gui", "View(" + GetType() + "): GetNextButtonLeft: Trying to acces to none button");
                return;
			}

			if(CheckMoveAuthorization(m_GuiFSM.CurrentButton)) {
				return;	//is anumated
			}
			
			//1- Get current GameObject
			Vector3 posActual = m_GuiFSM.CurrentButton.transform.position;
			
			//2- Get next button
			float shortestDistance = -1.0f;
			float horzCoord = -1.0f;
			Transform nextButton = null;
			
			List<Transform> lstNavItems = GetNavigableItems();
			foreach(Transform t in lstNavItems) { //! With this iteration, we get the next 'LEFT' button with the nearest position
				if(null != t.gameObject) {
					Vector2 startPos = new Vector2(t.position.x, t.position.y);
					Vector2 endPos = new Vector2(posActual.x, posActual.y);
					// The dot product with Vector2.right is the cosine of the angle to the
					// candidate. Below -0.8 keeps buttons within about 37 degrees of straight
					// left. An offset of (-3, 1) gives -0.95 and qualifies; (-1, 2) gives -0.45
					// and is rejected.
					Vector2 dir = (startPos - endPos).NormalizedSafe();
					horzCoord = Vector2.Dot(dir, Vector2.right);
					
					if(horzCoord < -0.8f) {
						// The strict x test also rules out any button at the same x, so a button
						// never picks itself.
						if(t.position.x < posActual.x) { //! Only checks for 'left' buttons
							//! We get the shortest available distance
							float currentDistance = Vector3.Distance(t.position, posActual);
							if((shortestDistance < 0.0f) || (currentDistance < shortestDistance)) {
								shortestDistance = currentDistance;
								nextButton = t;
							}
						}
					}
				}
			}
			
			//3- Change and Set the current local variables
			if(null != nextButton) {
				// Left and right do not wrap. At the edge the selection stays put and no sound
				// plays.
				SetCurrentButtonSelectedAs(nextButton.gameObject);
			}
		}
		
		/// <summary>
		/// Finds next item to select going "RIGHT". 
		/// So, the next item is located in a base further to the right.
		/// </summary>
		public void GetNextButtonRight() {
			//0- Check parameter current Button
			if(null == m_GuiFSM.CurrentButton) {
				SetCurrentButtonSelected();
			}

            if(null == m_GuiFSM.CurrentButton) {
                JalbeVio.Logger.Log("Gui", "View(" + GetType() + "): GetNextButtonRight: Trying to acces to none button");
                return;
			}

			if(CheckMoveAuthorization(m_GuiFSM.CurrentButton)) {
				return;	//is anumated
			}

			//1- Get current GameObject
			Vector3 posActual = m_GuiFSM.CurrentButton.transform.position;
			
			//2- Get next button
			float shortestDistance = -1.0f;
			float horzCoord = -1.0f;
			Transform nextButton = null;
			
			List<Transform> lstNavItems = GetNavigableItems();
			foreach(Transform t in lstNavItems) { //! With this iteration, we get the next 'RIGHT' button with the nearest position
				if(null != t.gameObject) {
					Vector2 startPos = new Vector2(t.position.x, t.position.y);
					Vector2 endPos = new Vector2(posActual.x, posActual.y);
					// A dot product above 0.8 keeps buttons within about 37 degrees of straight
					// right. For example, an offset of (3, -1) gives 0.95.
					Vector2 dir = (startPos - endPos).NormalizedSafe();
					horzCoord = Vector2.Dot(dir, Vector2.right);
					
					if(horzCoord > 0.8f) {
						if(t.position.x > posActual.x) { //! Only checks for 'right' buttons
							//! We get the shortest available distance
							float currentDistance = Vector3.Distance(t.position, posActual);
							if((shortestDistance < 0.0f) || (currentDistance < shortestDistance)) {
								shortestDistance = currentDistance;
								nextButton = t;
							}
						}
					}
				}
			}
			
			//3- Change and Set the current local variables
			if(null != nextButton) {
				SetCurrentButtonSelectedAs(nextButton.gameObject);
			}
		}

		/// <summary>
		/// Gets the navigable items.
		/// </summary>
		/// <returns>The navigable items.</returns>
		public List<Transform> GetNavigableItems() {
			List<Transform> lstItems = new List<Transform>();
			if(null != m_BackGround) {
				// Only direct children of nodes named "Buttons" count, and several such nodes are
				// merged in hierarchy order. With no background the list is empty.
				foreach(Transform t in m_BackGround.transform) {
					if(null != t.gameObject && t.name == "Buttons") {
						foreach(Transform u in t) { //añadimos los hijos
							if(null != u.gameObject) {
								lstItems.Add(u);
							}
						}
					}
				}
			} else {
				JalbeVio.Logger.Log("Gui", "GuiView(" + GetType() + ").GetNavigableItems: No BackGround");
			}
			
			return lstItems;
		}

		/// <summary>
		/// Gets game object of movible items. Game Objects that move in the screen.
		/// </summary>
		/// <returns>List of Game Objects.</returns>
		public virtual List<Transform> GetMovibleItems() {
			List<Transform> lstItems = new List<Transform>();
			if(null != m_BackGround) {
				foreach(Transform t in m_BackGround.transform) {
					if(null != t.gameObject && t.name == "MovibleItems") {
						foreach(Transform u in t) { //añadimos los hijos
							if(null != u.gameObject) {
								lstItems.Add(u);
							}
						}
					}
				}
			} else {
				JalbeVio.Logger.Log("Gui", "GuiView(" + GetType() + ").GetItems: No BackGround");
			}
			
			return lstItems;
		}

		/// <summary>
		/// Sets the enable buttons.
		/// </summary>
		/// <param name="enableButtons">If set to <c>true</c> enable buttons.</param>
		public virtual void SetEnableButtons(bool enableButtons) {
			if(null != m_BackGround) {
				// GetComponentsInChildren without arguments skips inactive objects. Only a button
				// and its direct children change layer.
				foreach(MenuButton button in m_BackGround.GetComponentsInChildren<MenuButton>()) {
					button.enabled = enableButtons;

					if(enableButtons) {
						button.gameObject.layer = c_LayerGui;
					} else {
						button.gameObject.layer = c_LayerGuiInactive;
					}
					foreach(Transform child in button.transform) {
						if(enableButtons) {
							child.gameObject.layer = c_LayerGui;
						} else {
							child.gameObject.layer = c_LayerGuiInactive;
						}
					}
				}

				List<Transform> movibleItems = new List<Transform>(GetMovibleItems());
				foreach(Transform transform in movibleItems) {
					// Only movable items whose name contains "Buttons" change layer, and their
					// children keep theirs.
					if(transform.name.Contains("Buttons")) {
						if(enableButtons) {
							transform.gameObject.layer = c_LayerGui;
						}
						else {
							transform.transform.gameObject.layer = c_LayerGuiInactive;
						}
					}
				}
			}
		}

		/// <summary>
		/// Modifies the back ground position.
		/// </summary>
		/// <param name="posModifier">Position modifier.</param>
		public void ModifyBackGroundPosition(Vector3 posModifier) {
			if(null != m_BackGround) {
				m_BackGround.transform.position += posModifier;
			}
		}

		/// <summary>
		/// Forces the show of the View.
		/// </summary>
		public void ForceShow() {
			// The Unity object test is also false for a destroyed background.
			if(m_BackGround) {
				JalbeVio.Scene.SetLayerRecursively(m_BackGround.transform, c_LayerGui);
			}
		}

		/// <summary>
		/// Forces the hide of the View.
		/// </summary>
		public void ForceHide() {
			if(m_BackGround) {
				JalbeVio.Scene.SetLayerRecursively(m_BackGround.transform, c_LayerGuiInactive);
			}
		}

		/// <summary>
		/// Glowing animation.
		/// </summary>
		/// <returns>Coroutine.</returns>
		/// <param name="mesh">Mesh.</param>
		/// <param name="startAlpha">Start alpha.</param>
		/// <param name="endAlpha">End alpha.</param>
		/// <param name="fadeTime">Fade time.</param>
		protected IEnumerator coGlowOnOff(tk2dTextMesh mesh, float startAlpha, float endAlpha, float fadeTime) {
			// m_Glowing stays true for the fade-in, a 1.25 s pause and the fade-out. With fadeTime
			// 0.5 that is about 2.25 s.
			m_Glowing = true; // animation controller to not select another item

			yield return JalbeVio.Singleton<JalbeVio.CoroutineManager>.Instance.StartCoroutine(coGlow(mesh, startAlpha, endAlpha, fadeTime)); //comienza glow normal
			// WaitForSeconds counts scaled time, unlike the fades, which use real time.
			yield return new WaitForSeconds(1.25f); //delay de separacion entre glows
			yield return JalbeVio.Singleton<JalbeVio.CoroutineManager>.Instance.StartCoroutine(coGlow(mesh, endAlpha, startAlpha, fadeTime)); //comienza glow inverso

			m_Glowing = false;
		}

		/// <summary>
		/// Glowing in one direction with only.
		/// </summary>
		/// <returns>Coroutine.</returns>
		/// <param name="mesh">Mesh.</param>
		/// <param name="startAlpha">Start alpha.</param>
		/// <param name="endAlpha">End alpha.</param>
		/// <param name="fadeTime">Fade time.</param>
		protected IEnumerator coGlow(tk2dTextMesh mesh, float startAlpha, float endAlpha, float fadeTime){		
			if(null != mesh) {
				// realtimeSinceStartup ignores Time.timeScale, so the fade also runs while the
				// game is paused.
				float t0 = Time.realtimeSinceStartup;
				float s = 0;
				
				// A fadeTime of zero or less skips the loop and jumps straight to endAlpha.
				while(s < fadeTime) {
					float t = Mathf.Clamp01(s / fadeTime);
					//interpolate
					float fade = Mathf.Lerp(startAlpha,endAlpha,t);
					
					//modify
					if(null != mesh)
						SetText(mesh, mesh.text, new Color(mesh.color.r, mesh.color.g, mesh.color.b, fade));
					
					yield return new WaitForEndOfFrame();
					s = Time.realtimeSinceStartup - t0;
				}
				
				//set to target
				SetText(mesh, mesh.text, new Color(mesh.color.r, mesh.color.g, mesh.color.b, endAlpha));		
			}
			
			yield return new WaitForEndOfFrame();
		}

		/// <summary>
		/// Moves the axis.
		/// </summary>
		/// <param name="axis">Axis.</param>
		/// <param name="menuController">Menu controller.</param>
		public virtual void MoveAxis(Vector3 axis, MenuController menuController) {
			// Vertical input comes from z. A diagonal input can move once vertically and once
			// horizontally in the same call.
			if(axis.z > menuController.EffectiveLimit) {
				GetNextButtonUp();
				menuController.ResetTimers();
			} else if(axis.z < -menuController.EffectiveLimit) {
				GetNextButtonDown();
				menuController.ResetTimers();
			}

			if(axis.x > menuController.EffectiveLimit) {
				GetNextButtonRight();
				menuController.ResetTimers();
			} else if(axis.x < -menuController.EffectiveLimit) {
				GetNextButtonLeft();
				menuController.ResetTimers();
			}
		}

		#region Getters and Setters

		/// <summary>
		/// Gets the back ground.
		/// </summary>
		/// <value>The back ground.</value>
		public GameObject BackGround {
			get {
				return m_BackGround;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is in story mode.
		/// </summary>
		/// <value><c>true</c> if this instance is story mode; otherwise, <c>false</c>.</value>
		public bool IsStoryMode {
			get {
				return m_IsStoryMode;
			}
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name {
			get {
				return m_Name;
			}
		}
		#endregion
	}
}
