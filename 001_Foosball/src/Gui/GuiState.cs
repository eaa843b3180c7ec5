/*
 * Runs one menu screen of a GUI finite-state machine. Each state instantiates a screen prefab, or
 * preloads it and parks it out of place. It caches the buttons, sliders, scroll lists and text
 * inputs found under the prefab's "Buttons" child, and drives selection and directional navigation
 * over them. Enter places or loads the prefab and leaves it hidden on the GUIInactive layer; the
 * first Update while active runs LockItems and LoadItemsFromSave and then shows it on the GUI
 * layer; Exit parks or destroys it and restores the header texts of the screen underneath. The
 * selected item is held in the GuiFSM's CurrentButton rather than in the state, and
 * m_LastButtonSelected brings it back on re-entry. Controller input arrives through MoveAxis and
 * the GetNextButton methods, while coroutine helpers animate scale, position and alpha in real
 * time.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MelvoNia;
using JalbeVio;
using JalbeVio.Asset;
using JalbeVio.FSM;
using JalbeVio.Sound;

namespace Gui
{
	/// <summary>
	/// Subclasses customise a screen through the empty virtual hooks (OnActive, LockItems,
	/// LoadItemsFromSave, EnableAllowedControllers, ConfirmFunction, ButtonRB/LB and the GuiState_*
	/// event handlers) and by overriding OnFirstUpdate, ShowScreen, HideScreen, the LoadPrefab
	/// overloads or the navigation methods.
	/// </summary>
	public class GuiState : FSBState
	{
		/// <summary>
		/// Set back to true on every Exit, so OnFirstUpdate runs once per visit to the state, not
		/// once per object lifetime.
		/// </summary>
		protected bool m_IsFirstUpdate = true;
		
		/// <summary>
		/// Taken from the GuiManager in InitState and again whenever the FSM property is assigned;
		/// it becomes null if the assigned FSM is not a GuiFSM.
		/// </summary>
		protected GuiFSM m_GuiFSM = null;
		                       
		/// <summary>
		/// Separator inside state, button and slider names: the part before the first '_' names the
		/// prefab, and the part after it gives the localization or save key.
		/// </summary>
		protected const char c_SplitParam = '_';
		
		// State Variables
		protected string m_Name;

		/// <summary>
		/// Root of the instantiated screen; its layer (GUI or GUIInactive) is what Update checks to
		/// tell whether the screen is currently shown.
		/// </summary>
		protected GameObject m_ScreenPrefab = null;

		protected bool m_IsIn;
		protected bool m_ShouldUpdate;
		protected bool m_IsActive;
		protected bool m_IsForeGround;
		public bool m_IsPopup = false;
		/// <summary>
		/// Once PreLoad sets this, Enter and Exit move the existing prefab 25 units up or down
		/// instead of instantiating and destroying it.
		/// </summary>
		protected bool m_IsPreLoaded = false;
		protected bool m_IsStoryMode = false;
		/// <summary>
		/// When false, ReplaceScreenElementsToRatio leaves buttons at their authored x positions
		/// and rescales only the other items.
		/// </summary>
		protected bool m_MovibleButtons = true;
		/// <summary>
		/// When set, Enter copies its story-mode flag for preloaded screens, and Exit restores its
		/// header texts and shows its screen again.
		/// </summary>
		protected GuiState m_PreviousState = null;

		/// <summary>
		/// Item reselected by SetCurrentNavigableItemSelected on the next Enter; the vertical
		/// wrap-around clears it so that the top or bottom item is chosen instead.
		/// </summary>
		protected GameObject m_LastButtonSelected = null;
		/// <summary>
		/// Lazy caches: RefreshNavigableItems creates them empty, and each getter fills its list
		/// from the prefab's "Buttons" child while the list is empty.
		/// </summary>
		private List<Transform> m_NavigableItemList = null;
		private List<GameObject> m_ButtonsList = null;
		private List<GameObject> m_SliderList = null;
		private List<GameObject> m_ScrollLists = null;
		private List<GameObject> m_TextInputList = null;
		
		/// <summary>
		/// Value of m_IsActive at the end of the previous Update, used to detect the
		/// inactive-to-active edge that triggers OnActive.
		/// </summary>
		private bool m_LastActive = false;
		/// <summary>
		/// Snapshot of each controller's Enabled flag, taken on button down and restored on button
		/// up. InitState sizes it at 8, so the copy loop assumes GetControllers returns at most 8
		/// entries.
		/// </summary>
		protected bool[] m_ControllersTable = null;

		/// <summary>
		/// Copied from CameraAnchors.m_ScreenModifier when a prefab loads and exposed as
		/// ScreenModifier; it stays at 1 if no anchors were found.
		/// </summary>
		protected float m_ScaleModifier = 1.0f;
		
		protected GuiState m_FooterForeground = null;
		
		/// <summary>
		/// Gates the ChangeSelection sound in SetCurrentNavigableItemSelectedAs.
		/// SetCurrentNavigableItemSelected clears it while choosing the first item, so that choice
		/// is silent, and sets it to true afterwards.
		/// </summary>
		protected bool m_ChangeItemSound = false;
		
		/// <summary>
		/// Layer indices are resolved by name when the object is built; LayerMask.NameToLayer
		/// returns -1 if the project has no layer of that name.
		/// </summary>
		protected int c_LayerGui = LayerMask.NameToLayer("GUI");
		protected int c_LayerGuiInactive = LayerMask.NameToLayer("GUIInactive");
		
		/// <summary>
		/// Depths given to screens: foreground screens sit at z 120 and other states at 150, so the
		/// two kinds never share a depth.
		/// </summary>
		private float m_ForegroundPosZ = 120.0f;
		private float m_StatePosZ = 150.0f;

		/// <summary>
		/// Invoked whenever a plain button becomes selected, and by GoSelectButton before it moves
		/// focus to Button_Select.
		/// </summary>
		protected delegate void ValidParameterCallback();
		protected ValidParameterCallback m_ValidParameterCallback = null;
		
		protected delegate void DelegateFunction(string a, string b);
		protected DelegateFunction m_StateFunction = null;
		
		/// <summary>
		/// Filled from the singletons in InitState; the methods below use them without null checks.
		/// </summary>
		protected AssetManager    				m_AssetManager = null;
		protected SoundManager    				m_SoundManager = null;
		protected MusicManager    				m_MusicManager = null;     
		protected SaveManager	  				m_SaveManager = null;
		protected GuiManager      				m_GuiManager = null;
		protected CameraManager      			m_CameraManager = null;
		protected ConfigManager      			m_ConfigManager = null;	
		protected LockTableManager				m_LockTableManager = null;
		
		/// <summary>
		/// Found by name under the 2D camera in InitState. It supplies the anchor transforms used
		/// to place prefabs and the x scale modifier.
		/// </summary>
		protected GameObject					m_CamAnchorsGO = null;
		protected CameraAnchors					m_CamAnchors = null;

		protected static Sports.View.ExchangeTable s_ExchangeTable = null;

		public GuiState(string name)
		{
			m_Name = name;
			InitState();
			
			// InitState runs first so that m_GuiFSM is set before the fallback reads ViewFSM; that
			// fallback's cast requires the view state to be a Sports.View.GuiView.
			if (PreviousState != null)
			{
				m_IsStoryMode = PreviousState.IsStoryMode;
			}
			else
			{
				//Si no tiene un estado anterior miramos directamente a la fsm
				m_IsStoryMode = ((Sports.View.GuiView)m_GuiFSM.ViewFSM.CurrentState).IsStoryMode; 
			}
		}
		
		/// <summary>
		/// Unlike the other constructor, this one takes story mode as given and sets it before
		/// InitState runs.
		/// </summary>
		public GuiState(string name,bool storyMode)
		{
			m_Name = name;
			m_IsStoryMode = storyMode;
			InitState();
		}

		/// <summary>
		/// Must run before any other member is used. It binds the manager singletons, takes the
		/// GuiFSM from the GuiManager, looks up CameraAnchors, and creates the 8-slot controller
		/// table and empty item caches. When called from a constructor no prefab exists yet, so the
		/// ManageMouseEvents call inside RefreshNavigableItems has nothing to hook.
		/// </summary>
		public virtual void InitState()
		{
			Singleton<GuiManager>.GetInstance( ref m_GuiManager );
			Singleton<SaveManager>.GetInstance( ref m_SaveManager );
			Singleton<AssetManager>.GetInstance( ref m_AssetManager );
			Singleton<SoundManager>.GetInstance( ref m_SoundManager );
			Singleton<MusicManager>.GetInstance( ref m_MusicManager );
			Singleton<CameraManager>.GetInstance( ref m_CameraManager );
			Singleton<ConfigManager>.GetInstance( ref m_ConfigManager );
			Singleton<LockTableManager>.GetInstance( ref m_LockTableManager );
			
			m_GuiFSM = m_GuiManager.GetGuiFSM;
			
			m_CamAnchorsGO = Finder.FindGameObject( m_CameraManager.Camera2D.transform, "CameraAnchors", false );
			if (m_CamAnchorsGO != null)
				m_CamAnchors = m_CamAnchorsGO.GetComponent<CameraAnchors>();

			m_ControllersTable = new bool[8];
			
			RefreshNavigableItems();
		}

		/// <summary>
		/// Called by Update on the first frame m_IsActive is true after having been false, which
		/// includes the frame after ForceShow.
		/// </summary>
		protected virtual void OnActive()
		{

		}
				
		/// <summary>
		/// Order matters here. The screen is placed or loaded first, then hidden on GUIInactive, so
		/// it becomes visible only after OnFirstUpdate has applied locks and saved values.
		/// Selection and slider and scroll list positions are set while the screen is hidden.
		/// </summary>
		public override void Enter()
		{
			base.Enter();
			
			RefreshNavigableItems();
			
			if (m_IsPreLoaded == true)
			{
				if (m_PreviousState != null)
				{
					m_IsStoryMode = m_PreviousState.IsStoryMode;
				}
				
				if (m_ScreenPrefab != null)
				{
					// Lifts the parked prefab by 25 units and sets z to the target depth. Adding
					// the target minus the current z lands exactly on the target: a current z of
					// 150 with a target of 120 adds -30.
					float posZ = m_IsForeGround ? m_ForegroundPosZ : m_StatePosZ;
					posZ -= m_ScreenPrefab.transform.position.z;
					m_ScreenPrefab.transform.position += new Vector3(0.0f, 25.0f, posZ);
				}
				
				// The footer's z is always forced to the foreground depth, whatever kind of state
				// this is.
				if (FooterForeground != null && FooterForeground.ScreenPrefab != null)
				{
					FooterForeground.ScreenPrefab.transform.position += new Vector3(0.0f, 25.0f, m_ForegroundPosZ - FooterForeground.ScreenPrefab.transform.position.z);
				}
			}
			else
			{
				// A screen that is not preloaded is rebuilt on every Enter, so runtime changes to
				// the previous instance are lost.
				if (m_ScreenPrefab != null)
					GameObject.Destroy(m_ScreenPrefab);
				
				LoadPrefab();
			}
			
			if (!m_IsForeGround)
			{
				EnableAllowedControllers();
			}
			
			HideScreen();
			
			SetCurrentNavigableItemSelected();
			
			LoadSlidersToPosition();
			LoadScrollListsToPosition();
			
			m_IsActive = true;
			m_ShouldUpdate = true;
			m_IsIn = true;
			
			if (!IsForeGround)
			{
				// The scrolling header text is looked up under the state's TypeName plus
				// "_HeaderText"; a TypeName of "GuiOptions" gives the key "GuiOptions_HeaderText".
				m_GuiFSM.SetHeaderScrollingText(Localization.GetLocalizedText(TypeName + "_HeaderText"));
				
				// Drops the first three characters of TypeNameClean, so "GuiOptions" becomes
				// "Options". TypeNameClean must be at least three characters long, or Substring
				// throws.
				string headerTitle = TypeNameClean.Substring(3, TypeNameClean.Length - 3);
				
				// Help and confirmation popups keep the title of the screen beneath them.
				if (headerTitle != "HelpPopup" &&
				    headerTitle != "ConfirmPopup")
				{
					m_GuiFSM.SetHeaderTitle(Localization.GetLocalizedText(headerTitle));
				}
			}

			Logger.Log("GuiFSM", "Enter: " + TypeName);
		}
		
		/// <summary>
		/// Runs once per visit, from the first Update while active. Subclass locks are applied
		/// first, then saved values, and then the screen is shown if Enter left it hidden.
		/// </summary>
		protected virtual void OnFirstUpdate()
		{
			m_IsFirstUpdate = false;
			
			LockItems();
			
			LoadItemsFromSave();
			
			if (m_ScreenPrefab != null && m_ScreenPrefab.layer == c_LayerGuiInactive)
			{
				ShowScreen();
			}
		}

		/// <summary>
		/// Shows the screen on every frame it is active but hidden, and hides an inactive
		/// non-foreground screen that is still on the GUI layer; inactive foreground screens are
		/// left as they are.
		/// </summary>
		public override void Update()
		{
			if (m_IsActive && !m_LastActive)
			{
				OnActive();
			}

			if (m_IsActive)
			{
				if (m_IsFirstUpdate)
				{
					OnFirstUpdate();
				}

				if (m_ScreenPrefab != null && m_ScreenPrefab.layer == c_LayerGuiInactive)
				{
					ShowScreen();
				}
			}
			else if (m_ScreenPrefab != null && m_ScreenPrefab.layer == c_LayerGui && !m_IsForeGround)
			{
				HideScreen();
			}
			
			m_LastActive = m_IsActive;
		}

		public override void Exit()
		{
			// Clears the active flags and re-arms OnFirstUpdate. RefreshNavigableItems then
			// empties the item caches, and its ManageMouseEvents call refills the button, slider,
			// scroll list and text input caches from the prefab, which still exists at this point.
			base.Exit();
			
			m_IsActive = false;
			m_ShouldUpdate = false;
			m_IsIn = false;

			m_IsFirstUpdate = true;

			RefreshNavigableItems();
			
			// A non-foreground state hands the header back to the previous state's texts and shows
			// that state's screen again. Without a previous state, the view FSM's current state
			// supplies the keys, using the same three-character trim as Enter.
			if (!m_IsForeGround)
			{
				if (m_PreviousState != null)
				{
					m_GuiFSM.SetHeaderScrollingText(Localization.GetLocalizedText(m_PreviousState.TypeName + "_HeaderText"));
					
					// Unlike Enter, no popup names are excluded when the title is restored.
					string headerTitle = m_PreviousState.TypeNameClean.Substring(3, m_PreviousState.TypeNameClean.Length - 3);
					m_GuiFSM.SetHeaderTitle(Localization.GetLocalizedText(headerTitle));
					
					m_PreviousState.ShowScreen();
				}
				else
				{
					m_GuiFSM.SetHeaderScrollingText(Localization.GetLocalizedText(((FSMState)m_GuiFSM.ViewFSM.CurrentState).TypeName + "_HeaderText"));
					
					string headerTitle = ((FSMState)m_GuiFSM.ViewFSM.CurrentState).TypeNameClean.Substring(3, ((FSMState)m_GuiFSM.ViewFSM.CurrentState).TypeNameClean.Length - 3);
					m_GuiFSM.SetHeaderTitle(Localization.GetLocalizedText(headerTitle));
				}
			}
			
			// A preloaded screen is parked 25 units down at its target depth instead of being
			// destroyed, which undoes the lift made by Enter.
			if (m_IsPreLoaded == true)
			{
				if (m_ScreenPrefab != null)
				{
					float posZ = m_IsForeGround ? m_ForegroundPosZ : m_StatePosZ;
					posZ -= m_ScreenPrefab.transform.position.z;
					m_ScreenPrefab.transform.position += new Vector3(0.0f, -25.0f, posZ);
				}
				
				if (FooterForeground != null && FooterForeground.ScreenPrefab != null)
				{
					FooterForeground.ScreenPrefab.transform.position += new Vector3(0.0f, -25.0f, m_ForegroundPosZ - FooterForeground.ScreenPrefab.transform.position.z);
				}
			}
			else if (m_ScreenPrefab != null)
			{
				GameObject.Destroy(m_ScreenPrefab);	
			}
			
			Logger.Log("GuiFSM", "Exit: " + TypeName);
		}
		
		/// <summary>
		/// Drops the prefab reference without destroying the GameObject.
		/// </summary>
		public override void OnDelete()
		{
			base.OnDelete();
			
			m_ScreenPrefab = null;
			
			Logger.Log("GuiFSM", "OnDelete: " + TypeName);
		}
		
		/// <summary>
		/// Empty hooks for subclasses. LockItems and LoadItemsFromSave both run from OnFirstUpdate,
		/// with locks applied before saved values.
		/// </summary>
		public virtual void ConfirmFunction()
		{
		}
		
		protected virtual void LoadItemsFromSave()
		{
		}
		
		protected virtual void LockItems()
		{
		}
		
		/// <summary>
		/// Sets maxChars to the string's length so the mesh has room for exactly this text, then
		/// Commit rebuilds it; text must not be null.
		/// </summary>
		protected void SetText(tk2dTextMesh mesh, string text)
		{
			if (mesh != null)
			{
				mesh.text = text;
				mesh.maxChars = text.Length;
				mesh.Commit();
			}
		}
		
		/// <summary>
		/// The scale and colour overloads set their property first and then delegate, so a single
		/// Commit covers every change.
		/// </summary>
		protected void SetText(tk2dTextMesh mesh, string text, Vector3 textScale)
		{
			if (mesh != null)
			{
				mesh.scale = textScale;
				
				SetText(mesh, text);
			}
		}
		
		protected void SetText(tk2dTextMesh mesh, string text, Color textColor)
		{
			if (mesh != null)
			{
				mesh.color = textColor;
				
				SetText(mesh, text);
			}
		}
		
		/// <summary>
		/// Changes only the alpha and leaves the text and maxChars untouched.
		/// </summary>
		protected void SetTextAlpha(tk2dTextMesh mesh, float alpha)
		{
			if (mesh != null)
			{
				mesh.color = new Color(mesh.color.r, mesh.color.g, mesh.color.b, alpha);
				
				mesh.Commit();
			}
		}
		
		protected void SetText(tk2dTextMesh mesh, string text, Vector3 textScale, Color textColor)
		{
			if (mesh != null)
			{
				mesh.color = textColor;
				
				SetText(mesh, text, textScale);
			}
		}
		
		protected void SetTextColor(tk2dTextMesh text, Color color)
		{
			if (text != null)
			{
				text.color = color;
				text.Commit();
			}
		}

		/// <summary>
		/// Returns null when the child is not found, when it fails the IsValid check, or when it
		/// has no T component.
		/// </summary>
		protected T GetComponentInGameObject<T>(string gOName, GameObject root) where T : Component
		{
			T component = null;

			GameObject child = Finder.FindGameObject(root, gOName);
			if (child.IsValid(gOName))
			{
				component = child.GetComponent<T>();
			}

			return component;
		}

		/// <summary>
		/// Visibility works by layer only. Every object under the prefab moves to GUI, and then
		/// each scroll list's script re-layers its own arrows after that blanket change. When the
		/// scroll list cache is empty, the objects found by Finder.FindGameObjectsC with
		/// "Scrolling" are used instead.
		/// </summary>
		protected virtual void ShowScreen()
		{
			if (m_ScreenPrefab)
			{
				Scene.SetLayerRecursively(m_ScreenPrefab.transform, c_LayerGui);
				
				GameObject[] scrollingLists = GetScrollLists().Count > 0 ? GetScrollLists().ToArray() : Finder.FindGameObjectsC(m_ScreenPrefab, "Scrolling");
				foreach (GameObject scrollingList in scrollingLists)
				{
					ScrollingListScript script = scrollingList.GetComponent<ScrollingListScript>();
					if (script)
					{
						script.UpdateArrowsLayers();
					}
				}
			}
		}
		
		/// <summary>
		/// Moves the whole prefab to GUIInactive; the objects themselves stay in the scene.
		/// </summary>
		protected virtual void HideScreen()
		{
			if (m_ScreenPrefab)
			{
				int layer = c_LayerGuiInactive;
				Scene.SetLayerRecursively(m_ScreenPrefab.transform, layer);
			}
		}
		
		/// <summary>
		/// Instantiates GuiStates/&lt;fakeName&gt; and centres it in x and y on the
		/// AnchorMiddleCenter anchor at this state's depth. It then parents it to the GUI root,
		/// hooks input events, sets cameras and texts, and rescales x positions. The anchor lookup
		/// requires m_CamAnchorsGO to have been found in InitState.
		/// </summary>
		protected virtual void LoadPrefab(string fakeName)
		{
			m_ScreenPrefab = m_AssetManager.InstantiateResource<GameObject>("Screen", "GuiStates/" + fakeName);
			
			if (m_ScreenPrefab != null)
			{
				if (m_CamAnchors != null)
				{
					m_ScaleModifier = m_CamAnchors.m_ScreenModifier;
				}
				
				Vector3 anchorSetPieces = Finder.FindTransform(m_CamAnchorsGO.transform, GuiManager.Anchors.AnchorMiddleCenter.ToString()).position;
				
				float posZ = m_IsForeGround ? m_ForegroundPosZ : m_StatePosZ;
				m_ScreenPrefab.transform.position = new Vector3(anchorSetPieces.x, anchorSetPieces.y, posZ);

				m_ScreenPrefab.transform.parent = m_GuiManager.GuiGoRoot.transform;
				
				ManageMouseEvents();

				SetNavigableItemsTextAndCam();	

				ReplaceScreenElementsToRatio();
			}
			else
			{
				Logger.Log("Gui", "GuiState.LoadPrefab(" + m_Name + "): No Prefab loaded");
			}
		}
		
		/// <summary>
		/// The prefab is named by the state name up to the first '_', so "Options_Pause" loads
		/// "GuiStates/Options". m_Name is put back afterwards, undoing any change made during
		/// loading.
		/// </summary>
		protected virtual void LoadPrefab()
		{	
			string temp = m_Name;
			string prefabName = temp.Split(c_SplitParam)[0];
			LoadPrefab(prefabName);
			m_Name = temp;
		}		
				
		/// <summary>
		/// Same steps as the one-argument overload, except that the path is used as given and the
		/// anchor is chosen by name.
		/// </summary>
		protected virtual void LoadPrefab(string prefabPath, string anchor)
		{
			m_ScreenPrefab = m_AssetManager.InstantiateResource<GameObject>("Screen", prefabPath);
			if (m_ScreenPrefab != null)
			{
				
				if (m_CamAnchors != null)
				{
					m_ScaleModifier = m_CamAnchors.m_ScreenModifier;
				}
				
				Vector3 anchorSetPieces = Finder.FindTransform(m_CamAnchorsGO.transform, anchor).position;
				
				float posZ = m_IsForeGround ? m_ForegroundPosZ : m_StatePosZ;
				m_ScreenPrefab.transform.position = new Vector3(anchorSetPieces.x, anchorSetPieces.y, posZ);

				m_ScreenPrefab.transform.parent = m_GuiManager.GuiGoRoot.transform;
				
				ManageMouseEvents();

				SetNavigableItemsTextAndCam();	

				ReplaceScreenElementsToRatio();
			}
			else
			{
				Logger.Log("Gui", "GuiState(" + m_Name + ").LoadPrefab(" + prefabPath + ", " + anchor + "): No Prefab loaded");
			}
		}
		
		/// <summary>
		/// Scales the world x of every navigable and movable item by the screen modifier: x 4 with
		/// a modifier of 1.25 becomes 5, while y and z are kept. A second call would scale again,
		/// so it belongs right after a fresh instantiation, which is where LoadPrefab calls it.
		/// </summary>
		protected virtual void ReplaceScreenElementsToRatio()
		{
			List<Transform> itemsToRelocate = new List<Transform>(this.GetNavigableItems());
			itemsToRelocate.AddRange(this.GetMovibleItems());
			
			// Buttons are removed by their transform, and a button that is not in the list is
			// simply not found.
			if (!m_MovibleButtons)
			{
				List<GameObject> buttons = new List<GameObject>(this.GetButtons());
				
				foreach (GameObject button in buttons)
				{
					itemsToRelocate.Remove(button.transform);
				}
			}
			
			foreach (Transform button in itemsToRelocate)
			{
				if (button.gameObject != null && m_CamAnchors != null)
				{
					float xMod = button.transform.position.x * m_CamAnchors.m_ScreenModifier;
					button.transform.position = new Vector3(xMod, button.transform.position.y, button.transform.position.z);
				}
			}
		}
		
		public virtual bool StateValuesModified()
		{
			return true;
		}
		
		/// <summary>
		/// Highlights the current item's first tk2dTextMesh: green and scale ×1.2 when selected,
		/// white and ×0.833333 (about 1/1.2) when not. The colour check stops repeated calls from
		/// compounding the scale, so 1 becomes 1.2 and then about 1.0 again.
		/// </summary>
		protected void SetSliderText(bool isSelected)
		{	
			if (m_GuiFSM.CurrentButton != null)
			{
				tk2dTextMesh ButtonText = m_GuiFSM.CurrentButton.GetComponentInChildren<tk2dTextMesh>();
				Color textColor = isSelected ? new Color(127.0f / 255.0f, 223.0f / 255.0f, 24.0f / 255.0f) : Color.white;
				float textScale = isSelected ? 1.2f : 0.833333f; 

				if (ButtonText != null && ButtonText.color != textColor)
				{
					SetText(ButtonText, ButtonText.text, ButtonText.scale * textScale, textColor);
				}
			}
		}

		/// <summary>
		/// While a button is held, records which controllers were enabled and disables all of them.
		/// A non-foreground state also moves the selection to the pressed button, using the current
		/// sound setting.
		/// </summary>
		protected virtual void GuiState_ButtonDownEvent(MenuButton source)
		{
			for (int i = 0; i < m_GuiManager.GetControllers().Length; i++)
			{
				m_ControllersTable[i] = m_GuiManager.GetControllers()[i].Enabled;
			}
			
			m_GuiManager.DisableAllControllers();
			
			if (!m_IsForeGround)
			{
				SetCurrentNavigableItemSelectedAs(source.gameObject);
			}
		}
		
		/// <summary>
		/// Restores controllers from the snapshot. A non-foreground state moves the selection to
		/// the released button only if it belongs to the screen of the GuiFSM's current state, and
		/// does so without the change sound. With no current state, only the main controller is
		/// enabled and the view state reselects its own button.
		/// </summary>
		protected virtual void GuiState_ButtonUpEvent(MenuButton source)
		{
			GuiState currentState = m_GuiFSM.GetCurrentState();
			if (currentState != null)
			{
				m_GuiManager.EnableControllersFromTable(m_ControllersTable);
				
				//Pues es bastante coñazo, jugando 2 o 3 se ve que no se cierran todas las pop ups
				//entonces por eso, lo que hacemos es comprobar que el botón seleccionado sea de la fsm en curso
				//es decir que no sea una pop up o no lo estoy entendiendo bien... no se
				if (!m_IsForeGround && Finder.FindGameObject(currentState.ScreenPrefab, source.name) != null)
				{
					SetCurrentNavigableItemSelectedAs(source.gameObject, false);
				}
			}
			else
			{
				m_GuiManager.EnabledMainControllerOnly();
				((Sports.View.GuiView)m_GuiFSM.ViewFSM.CurrentState).SetCurrentButtonSelected();
			}
		}

		protected virtual void GuiState_ButtonPressedEvent(MenuButton source)
		{
			
		}

		protected virtual void GuiState_ScrollBar_OnScroll(MenuScrollbar obj)
		{
		}

		protected virtual void GuiState_ScrollBar_OnScrollRelease(tk2dUIItem uiItem)
		{

		}

		/// <summary>
		/// Each handler is removed before it is added, so repeated calls from RefreshNavigableItems
		/// and every LoadPrefab leave exactly one subscription per event. Sliders get both the
		/// scroll handler and the bar-click handler.
		/// </summary>
		protected void ManageMouseEvents()
		{
			if (m_ScreenPrefab != null)
			{
				List<GameObject> buttons = new List<GameObject>(this.GetButtons());
				foreach (GameObject button in buttons)
				{
					MenuButton foo = button.GetComponent<MenuButton>();
					if (foo != null)
					{
						foo.ButtonDownEvent -= GuiState_ButtonDownEvent;
						foo.ButtonDownEvent += GuiState_ButtonDownEvent;

						foo.ButtonUpEvent -= GuiState_ButtonUpEvent;
						foo.ButtonUpEvent += GuiState_ButtonUpEvent;

						foo.ButtonPressedEvent -= GuiState_ButtonPressedEvent;
						foo.ButtonPressedEvent += GuiState_ButtonPressedEvent;
					}
				}

				List<GameObject> scrolllists = new List<GameObject>(this.GetScrollLists());
				foreach (GameObject scrolllist in scrolllists)
				{
					MenuScrollbar foo = scrolllist.GetComponent<MenuScrollbar>();
					if (foo != null)
					{
					}
				}

				List<GameObject> sliders = new List<GameObject>(this.GetSliders());
				foreach (GameObject slider in sliders)
				{
					MenuScrollbar foo = slider.GetComponent<MenuScrollbar>();
					if (foo != null)
					{
						foo.OnScroll -= GuiState_ScrollBar_OnScroll;
						foo.OnScroll += GuiState_ScrollBar_OnScroll;
						foo.barUIItem.OnClickUIItem -= GuiState_ScrollBar_OnScrollRelease;
						foo.barUIItem.OnClickUIItem += GuiState_ScrollBar_OnScrollRelease;
					}
				}

				List<GameObject> textinputs = new List<GameObject>(this.GetTextInputs());
				foreach (GameObject label in textinputs)
				{
					tk2dUITextInput foo = label.GetComponent<tk2dUITextInput>();
					if (foo != null)
					{

					}
				}
			}
		}
		
		public virtual void SetNavigableItemsTextAndCam()
		{
			SetNavigableItemsTextAndCam(true);
		}
		
		/// <summary>
		/// Gives each navigable item's MenuButton the 2D camera and sets each "ButtonText" mesh to
		/// the localization of the name segment after the first '_'. If the result is empty and
		/// showKeyForEmptyLocTexts is true, the last segment is shown instead.
		/// "Button_Sound_Volume" looks up "Sound" and falls back to "Volume"; a name without '_'
		/// uses the whole name in both cases.
		/// </summary>
		public virtual void SetNavigableItemsTextAndCam(bool showKeyForEmptyLocTexts)
		{
			Camera cam = m_CameraManager.Camera2D;
			
			List<Transform> navigableItems = new List<Transform>(this.GetNavigableItems());
			foreach (Transform button in navigableItems)
			{
				if (button.gameObject != null)
				{
					MenuButton foo = button.GetComponent<MenuButton>();
					if (foo != null)
					{
						foo.viewCamera = cam;
					}
					
					tk2dTextMesh[] tms = button.GetComponentsInChildren<tk2dTextMesh>();
					foreach (tk2dTextMesh text in tms)
					{
						if (text.gameObject != null && text.gameObject.name == "ButtonText")
						{	
							string name = button.name;
							string[] tempName = name.Split(c_SplitParam);
							if (tempName.Length > 1)
							{
								name = tempName[1];
							}
							else
							{
								name = tempName[0];
							}
							SetText(text, Localization.GetLocalizedText(name));
							if (string.IsNullOrEmpty(text.text) && showKeyForEmptyLocTexts)
							{
								tempName = button.name.Split(c_SplitParam);
								name = tempName[tempName.Length-1];
								SetText(text, name);
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Lets each cached scroll list script place itself through PreInitialize; Enter calls this
		/// after the selection is set.
		/// </summary>
		protected virtual void LoadScrollListsToPosition()
		{
			List<GameObject> scrollLists = new List<GameObject>(this.GetScrollLists());
			foreach (GameObject scrollList in scrollLists)
			{
				ScrollingListScript script = scrollList.GetComponent<ScrollingListScript>();
				if (script != null)
				{
					script.PreInitialize();
				}
			}
		}
		
		/// <summary>
		/// Sets each slider from the save key named by the segment after the first '_', or by the
		/// whole name if there is none, so "Slider_Music" reads "Music". The OnScroll handler is
		/// detached while the value is written, so this state does not react to its own restore. A
		/// tk2dTextMesh on the slider gets the same key localized.
		/// </summary>
		protected virtual void LoadSlidersToPosition()
		{
			List<GameObject> sliders = new List<GameObject>(this.GetSliders());
			foreach (GameObject slider in sliders)
			{
				string[] sliderNameType = slider.name.Split(c_SplitParam);
				
				MenuScrollbar script = slider.GetComponent<MenuScrollbar>();
				if (script != null)
				{
					script.OnScroll -= this.GuiState_ScrollBar_OnScroll;
					
					string valueName = sliderNameType.Length > 1 ? sliderNameType[1] : sliderNameType[0];
					var value = (float) m_SaveManager.GetValue(valueName);
					script.Value = value;
					
					script.OnScroll += this.GuiState_ScrollBar_OnScroll;
				}
				
				tk2dTextMesh sliderText = slider.GetComponent<tk2dTextMesh>();
				if (sliderText != null)
				{
					string locName = sliderNameType.Length > 1 ? sliderNameType[1] : sliderNameType[0];
					SetText(sliderText, Localization.GetLocalizedText(locName));
				}
			}
		}

		/// <summary>
		/// Sets the preloaded flag before loading, so that later Enters move this prefab instead of
		/// destroying it. It parks the screen and the footer 25 units below their place; Enter
		/// lifts them by 25 and Exit parks them again.
		/// </summary>
		public void PreLoad()
		{
			m_IsPreLoaded = true;
			
			LoadPrefab();

			if (m_ScreenPrefab)
			{
				m_ScreenPrefab.transform.position += new Vector3(0.0f, -25.0f, 0.0f);
			}
			
			if (FooterForeground != null && FooterForeground.ScreenPrefab != null)
			{
				FooterForeground.ScreenPrefab.transform.position += new Vector3(0.0f, -25.0f, 0.0f);
			}
		}
		
		public virtual void EnableAllowedControllers()
		{
		}
		
		/// <summary>
		/// ForceHide and ForceShow set visibility and the active flag directly; after ForceShow on
		/// an inactive state, Update's edge check fires OnActive.
		/// </summary>
		public void ForceHide()
		{
			IsActive = false;
			HideScreen();
		}
		
		public void ForceShow()
		{
			IsActive = true;
			ShowScreen();
		}

		/// <summary>
		/// Enables or disables every MenuButton and moves it and its direct children, but not
		/// deeper descendants, between GUI and GUIInactive. Movable items whose name contains
		/// "Buttons" get only the layer change. Foreground screens are skipped.
		/// </summary>
		public void SetEnableButtons(bool enableButtons)
		{
			if (m_ScreenPrefab != null && !IsForeGround)
			{
				foreach (MenuButton foo in m_ScreenPrefab.GetComponentsInChildren<MenuButton>())
				{
					foo.enabled = enableButtons;
					
					if (enableButtons)
					{
						foo.transform.gameObject.layer = c_LayerGui;
					}
					else
					{
						foo.transform.gameObject.layer = c_LayerGuiInactive;
					}
					
					foreach (Transform t in foo.transform)
					{
						if (enableButtons)
						{
							t.transform.gameObject.layer = c_LayerGui; 
						}
						else
						{
							t.transform.gameObject.layer = c_LayerGuiInactive;
						}
					}
				}
				
				List<Transform> navigableItems = new List<Transform>(this.GetMovibleItems());
				foreach (Transform foo in navigableItems)
				{
					if (foo.name.Contains("Buttons"))
					{
						if (enableButtons)
						{
							foo.gameObject.layer = c_LayerGui;
						}
						else
						{
							foo.transform.gameObject.layer = c_LayerGuiInactive;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Does the same for buttons with exactly this name, without the foreground check and
		/// without touching movable items.
		/// </summary>
		public void SetEnableButtons(string buttonName, bool enableButtons)
		{
			if (m_ScreenPrefab != null)
			{
				foreach (MenuButton foo in m_ScreenPrefab.GetComponentsInChildren<MenuButton>())
				{
					if (foo.name == buttonName)
					{
						foo.enabled = enableButtons;
						
						if (enableButtons)
						{
							foo.transform.gameObject.layer = c_LayerGui;
						}
						else
						{
							foo.transform.gameObject.layer = c_LayerGuiInactive;
						}
						
						foreach (Transform t in foo.transform)
						{
							if (enableButtons)
							{
								t.transform.gameObject.layer = c_LayerGui; 
							}
							else
							{
								t.transform.gameObject.layer = c_LayerGuiInactive;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the direct children of the prefab's "Buttons" object, scanned only while the
		/// cache is empty. A screen with no items therefore rescans on every call, and logs when no
		/// prefab exists.
		/// </summary>
		public virtual List<Transform> GetNavigableItems()
		{
			if (m_NavigableItemList != null && m_NavigableItemList.Count == 0)
			{
				if (m_ScreenPrefab != null)
				{
					GameObject go = Finder.FindGameObject(m_ScreenPrefab, "Buttons");
					if (go != null)
					{
						foreach (Transform t in go.transform)
						{
							if (t.gameObject != null)
							{
								m_NavigableItemList.Add(t);
							}
						}
					}
				}
				else
				{
					Logger.Log("Gui", "GuiState(" + m_Name + ").GetNavigableItems: NoScreenPrefab");
				}
			}

			return m_NavigableItemList;
		}
		
		/// <summary>
		/// Replaces all five caches with empty lists and then rehooks events; that rehooking
		/// refills the button, slider, scroll list and text input caches whenever a prefab is
		/// present.
		/// </summary>
		public virtual void RefreshNavigableItems()
		{
			m_NavigableItemList = null;
			m_NavigableItemList = new List<Transform>();
			
			m_ButtonsList = null;
			m_ButtonsList = new List<GameObject>();
			
			m_SliderList = null;
			m_SliderList = new List<GameObject>();
			
			m_ScrollLists = null;
			m_ScrollLists = new List<GameObject>();
			
			m_TextInputList = null;
			m_TextInputList = new List<GameObject>();
			
			ManageMouseEvents();
		}

		/// <summary>
		/// GetButtons, GetSliders, GetScrollLists and GetTextInputs search every descendant of
		/// "Buttons" for their component, so nested items are included; GetNavigableItems takes
		/// direct children only.
		/// </summary>
		public virtual List<GameObject> GetButtons()
		{
			if (m_ButtonsList.Count == 0)
			{
				if (m_ScreenPrefab != null)
				{
					GameObject go = Finder.FindGameObject(m_ScreenPrefab, "Buttons");
					if (go != null)
					{
						MenuButton[] buttons = go.GetComponentsInChildren<MenuButton>();
						for (int i = 0; i < buttons.Length; i++)
						{
							if (buttons[i].gameObject != null)
							{
								m_ButtonsList.Add(buttons[i].gameObject);
							}
						}
					}
				}
				else
				{
					Logger.Log("Gui", "GuiState(" + m_Name + ").GetButtons: No ScreenPrefab");
				}
			}

			return m_ButtonsList;
		}

		/// <summary>
		/// The Get*Script lookups return the component only for objects in the matching cache;
		/// otherwise they log an error and return null.
		/// </summary>
		public virtual MenuButton GetButtonScript(GameObject goSource)
		{
			MenuButton foo = null;

			if (GetButtons().Contains(goSource))
			{
				foo = goSource.GetComponent<MenuButton>();
			}

			if (foo == null)
			{
				Logger.Log("Error", "GetButtonScript: goSource isn't in buttonList! - so shouldn't be used");
			}

			return foo;	
		}

		public virtual List<GameObject> GetSliders()
		{
			if (m_SliderList.Count == 0)
			{
				if (m_ScreenPrefab != null)
				{
					GameObject go = Finder.FindGameObject(m_ScreenPrefab, "Buttons");
					if (go != null)
					{
						MenuScrollbar[] scrollbars = go.GetComponentsInChildren<MenuScrollbar>();
						for (int i = 0; i < scrollbars.Length; i++)
						{
							if (scrollbars[i].gameObject != null)
							{
								m_SliderList.Add(scrollbars[i].gameObject);
							}
						}
					}
				}
				else
				{
					Logger.Log("Gui", "GuiState(" + m_Name + ").GetSliders: No ScreenPrefab");
				}
			}

			return m_SliderList;
		}

		public virtual tk2dUIScrollbar GetSliderScript(GameObject goSource)
		{
			MenuScrollbar foo = null;

			if (GetSliders().Contains(goSource))
			{
				foo = goSource.GetComponent<MenuScrollbar>();
			}

			if (foo == null)
			{
				Logger.Log("Error", "GetSliders: goSource isn't in sliderList! - so shouldn't be used");
			}

			return foo;
		}

		public virtual List<GameObject> GetScrollLists()
		{
			if (m_ScrollLists.Count == 0)
			{
				if (m_ScreenPrefab != null)
				{
					GameObject go = Finder.FindGameObject(m_ScreenPrefab, "Buttons");
					if (go != null)
					{
						ScrollingListScript[] scrollLists = go.GetComponentsInChildren<ScrollingListScript>();
						for (int i = 0; i < scrollLists.Length; i++)
						{
							if (scrollLists[i].gameObject != null)
							{
								m_ScrollLists.Add(scrollLists[i].gameObject);
							}
						}
					}
				}
				else
				{
					Logger.Log("Gui", "GuiState(" + m_Name + ").GetScrollLists: No ScreenPrefab");
				}
			}

			return m_ScrollLists;
		}

		public virtual ScrollingListScript GetScrollListScript(GameObject goSource)
		{
			ScrollingListScript foo = null;

			if (GetScrollLists().Contains(goSource))
			{
				foo = goSource.GetComponent<ScrollingListScript>();
			}

			if (foo == null)
			{
				Logger.Log("Error", m_Name + "GetScrollListScript: goSource isn't in scrollList! - so shouldn't be used");
			}

			return foo;
		}

		public virtual List<GameObject> GetTextInputs()
		{
			if (m_TextInputList.Count == 0)
			{
				if (m_ScreenPrefab != null)
				{
					GameObject go = Finder.FindGameObject(m_ScreenPrefab, "Buttons");
					if (go != null)
					{
						tk2dUITextInput[] textInputs = go.GetComponentsInChildren<tk2dUITextInput>();
						for (int i = 0; i < textInputs.Length; i++)
						{
							if (textInputs[i].gameObject != null)
							{
								m_TextInputList.Add(textInputs[i].gameObject);
							}
						}
					}
				}
				else
				{
					Logger.Log("Gui", "GuiState(" + m_Name + ").GetTextInputs: No ScreenPrefab");
				}
			}

			return m_TextInputList;
		}

		public virtual tk2dUITextInput GetTextInputScript(GameObject goSource)
		{
			tk2dUITextInput foo = null;

			if (GetTextInputs().Contains(goSource))
			{
				foo = goSource.GetComponent<tk2dUITextInput>();
			}

			if (foo == null)
			{
				Logger.Log("Error", "GetTextInputScript: goSource isn't in textInputList! - so shouldn't be used");
			}

			return foo;
		}

		/// <summary>
		/// Collects the children of every direct child of the prefab named "MovibleItems"; nothing
		/// is cached, so each call builds a new list.
		/// </summary>
		public virtual List<Transform> GetMovibleItems()
		{
			List<Transform> navigableItemList = new List<Transform>();
			if (m_ScreenPrefab != null)
			{
				foreach (Transform foo in m_ScreenPrefab.transform)
				{
					if (foo.gameObject != null && foo.name == "MovibleItems")
					{
						foreach (Transform t in foo)
						{
							if (t.gameObject != null)
							{
								navigableItemList.Add(t);
							}
						}
					}
				}
			}
			else
			{
				Logger.Log("Gui", "GuiState(" + m_Name + ").GetItems: No BackGround");
			}

			return navigableItemList;
		}

		/// <summary>
		/// Applies the selected or unselected look to the FSM's current item according to its kind:
		/// a sprite swap for buttons, a text highlight for sliders, Select or UnSelect for scroll
		/// lists, and ForceSelect or ForceUnSelect for text inputs.
		/// </summary>
		private void SetCurrentnavigableItemSelected_SubFunction(bool unselected)
		{
			if (m_GuiFSM.CurrentButton == null)
			{
				return;
			}
			
			if (GetButtons().Contains(m_GuiFSM.CurrentButton))
			{
				tk2dSprite curButton = m_GuiFSM.CurrentButton.GetComponent<tk2dSprite>();
				MenuButton scriptButton = m_GuiFSM.CurrentButton.GetComponent<MenuButton>();
				if (scriptButton != null && curButton != null)
				{
					string spriteToSet = unselected ? scriptButton.buttonUpSprite : scriptButton.buttonDownSprite;
					curButton.spriteId = curButton.GetSpriteIdByName(spriteToSet);
				}
			}
			else if (GetSliders().Contains(m_GuiFSM.CurrentButton))
			{
				if (unselected)
				{
					SetSliderText(false);
				}
				else
				{
					SetSliderText(true);
				}
			}
			else if (GetScrollLists().Contains(m_GuiFSM.CurrentButton))
			{
				if (unselected)
				{
					GetScrollListScript(m_GuiFSM.CurrentButton).UnSelect();
				}
				else
				{
					GetScrollListScript(m_GuiFSM.CurrentButton).Select();
				}
			}
			else if (GetTextInputs().Contains(m_GuiFSM.CurrentButton))
			{
				if (unselected)
				{
					GetTextInputScript(m_GuiFSM.CurrentButton).ForceUnSelect();
				}
				else
				{
					GetTextInputScript(m_GuiFSM.CurrentButton).ForceSelect();
				}
			}
		}

		public virtual bool SetCurrentNavigableItemSelected()
		{
			return SetCurrentNavigableItemSelected(true);
		}

		/// <summary>
		/// Chooses the starting item: the remembered one if set, otherwise the first navigable
		/// item, then the topmost (or bottommost when selectUppermostButton is false), with ties in
		/// y going to the smaller x. Items at (0,2), (3,5) and (1,5) give (1,5) when the flag is
		/// true. Returns false for foreground states, and when there are no items, after
		/// unselecting and deleting the FSM's current button.
		/// </summary>
		public virtual bool SetCurrentNavigableItemSelected(bool selectUppermostButton)
		{
			if (m_IsForeGround == false)
			{
				m_ChangeItemSound = false;
				
				List<Transform> navigableItems = new List<Transform>(this.GetNavigableItems());
				if (navigableItems.Count > 0)
				{
					SetCurrentnavigableItemSelected_SubFunction(true);
					
					if (m_LastButtonSelected != null)
					{
						m_GuiFSM.CurrentButton = m_LastButtonSelected;
						SetCurrentnavigableItemSelected_SubFunction(false);
					}
					else
					{
						SetCurrentNavigableItemSelectedAs(navigableItems[0].gameObject);
						
						if (m_GuiFSM.CurrentButton != null)
						{
							SetCurrentnavigableItemSelected_SubFunction(false);
							m_LastButtonSelected = m_GuiFSM.CurrentButton;
							
							GameObject uppermostButton = m_GuiFSM.CurrentButton;
							
							foreach (Transform t in navigableItems)
							{
								// pos is re-read from the running best on each pass, so the loop
								// keeps an extremum instead of comparing every item with the first
								// one.
								Vector3 pos = uppermostButton.transform.position;
								if (t != null && t.gameObject != null)
								{
									if (t.position.y > pos.y && selectUppermostButton)
									{
										uppermostButton = t.gameObject;
									}
									else if (t.position.y < pos.y && !selectUppermostButton)
									{
										uppermostButton = t.gameObject;
									}
									else if (t.position.y == pos.y)
									{
										if (t.position.x < pos.x)
										{
											uppermostButton = t.gameObject;
										}
									}
								}
								
							}
							
							if (uppermostButton != null)
							{
								SetCurrentNavigableItemSelectedAs(uppermostButton);
							}
						}
					}
					
					m_ChangeItemSound = true;
					
					return true;
				}
				else
				{
					Logger.Log("Gui", "State(" + m_Name + "): SetCurrentButtonSelected: Trying to acces to none button");
					if (m_GuiFSM.CurrentButton != null)
					{
						SetCurrentnavigableItemSelected_SubFunction(true);
					}
					m_GuiFSM.DeleteCurrentButton();
				}
			}
			
			return false;
		}
		
		public void ResetCurrentButtonSelected()
		{
			m_GuiFSM.DeleteCurrentButton();
			SetCurrentNavigableItemSelected();
		}
		
		/// <summary>
		/// Overrides the change-sound flag for this one call and restores its old value afterwards.
		/// </summary>
		public void SetCurrentNavigableItemSelectedAs(GameObject buttonSelected, bool playSound)
		{
			bool temp = m_ChangeItemSound;
			m_ChangeItemSound = playSound;
			SetCurrentNavigableItemSelectedAs(buttonSelected);
			m_ChangeItemSound = temp;
		}

		/// <summary>
		/// Removes the old item's selected look, then sets the new one. If the new object is not
		/// itself a navigable item, the last object from Finder.FindParents that is navigable
		/// replaces it, so pressing a child selects its item. The sound then plays if enabled, the
		/// item is remembered and its look is applied, and a plain button also triggers
		/// m_ValidParameterCallback. Foreground states ignore the call.
		/// </summary>
		public virtual void SetCurrentNavigableItemSelectedAs(GameObject buttonSelected)
		{
			if (m_IsForeGround == false)
			{
				if (m_GuiFSM.CurrentButton != null)
				{
					if (GetButtons().Contains(m_GuiFSM.CurrentButton))
					{
						tk2dSprite curButton = m_GuiFSM.CurrentButton.GetComponent<tk2dSprite>();
						MenuButton scriptButton = m_GuiFSM.CurrentButton.GetComponent<MenuButton>();
						if (scriptButton != null && curButton != null)
						{
							curButton.spriteId = curButton.GetSpriteIdByName(scriptButton.buttonUpSprite);
						}
					}
					else if (GetSliders().Contains(m_GuiFSM.CurrentButton))
					{
						SetSliderText(false);
					}
					else if (GetScrollLists().Contains(m_GuiFSM.CurrentButton))
					{
						GetScrollListScript(m_GuiFSM.CurrentButton).UnSelect();
					}
					else if (GetTextInputs().Contains(m_GuiFSM.CurrentButton))
					{
						GetTextInputScript(m_GuiFSM.CurrentButton).ForceUnSelect();
					}
				}

				m_GuiFSM.CurrentButton = buttonSelected;
				if (m_GuiFSM.CurrentButton != null)
				{
					if (!GetNavigableItems().Contains(m_GuiFSM.CurrentButton.transform))
					{
						GameObject[] parents = Finder.FindParents(m_GuiFSM.CurrentButton);
						
						foreach (GameObject go in parents)
						{
							if (GetNavigableItems().Contains(go.transform))
							{
								m_GuiFSM.CurrentButton = go;
							}
						}
					}
					
					if (m_ChangeItemSound)
					{
						m_GuiManager.PlaySound(GuiAudio.EMenuSounds.ChangeSelection);
					}
					
					m_LastButtonSelected = m_GuiFSM.CurrentButton;

					if (GetButtons().Contains(m_GuiFSM.CurrentButton))
					{
						tk2dSprite curButton = m_GuiFSM.CurrentButton.GetComponent<tk2dSprite>();
						MenuButton scriptButton = m_GuiFSM.CurrentButton.GetComponent<MenuButton>();
						if (scriptButton != null && curButton != null)
						{
							curButton.spriteId = curButton.GetSpriteIdByName(scriptButton.buttonDownSprite);
						}

						if (m_ValidParameterCallback != null)
						{
							m_ValidParameterCallback();
						}
					}
					else if (GetSliders().Contains(m_GuiFSM.CurrentButton))
					{
						SetSliderText(true);
					}
					else if (GetScrollLists().Contains(m_GuiFSM.CurrentButton))
					{
						GetScrollListScript(m_GuiFSM.CurrentButton).Select();
					}
					else if (GetTextInputs().Contains(m_GuiFSM.CurrentButton))
					{
						GetTextInputScript(m_GuiFSM.CurrentButton).ForceSelect();
					}
				}
			}
		}
		
		/// <summary>
		/// Returns true, which blocks the move, while the button's waitForScaleEnd flag is set
		/// during its press animation.
		/// </summary>
		protected bool CheckMoveAuthorization(GameObject currentButton)
		{
			bool waitForScaleEnd = false;
			
			//ESTO ES PARA CUANDO LA ESCALA ESTA HACIENDO LA ANIMACION NO PODER NAVEGAR POR EL MENU Y ARREGLA ALGUNOS RAROS
			MenuButton buttonScript = currentButton.GetComponent<MenuButton>();
			if (buttonScript != null)
			{
				waitForScaleEnd = buttonScript.waitForScaleEnd;
			}
			
			return waitForScaleEnd;
		}

		/// <summary>
		/// Moves to the nearest item, by 3D distance, whose direction is within about 45.6° of
		/// straight up (dot with up above 0.7) and which lies strictly higher. From (0,0), an item
		/// at (1,2) has dot 0.894 and qualifies, while (2,1) has 0.447 and does not. If there is no
		/// candidate, the selection wraps to the bottommost item with a sound, except on
		/// GuiSelectTeam and GuiControls screens.
		/// </summary>
		public virtual void GetNextButtonUp()
		{
			if (m_GuiFSM.CurrentButton == null)
			{
				// With no current item, one is picked first so that the move has a reference
				// point.
				SetCurrentNavigableItemSelected();
			}
	
			if (m_GuiFSM.CurrentButton != null)
			{	
				if (CheckMoveAuthorization(m_GuiFSM.CurrentButton))
					return;
				
				Vector3 pos = m_GuiFSM.CurrentButton.transform.position;
				float prevDistance = -1.0f;
				float prevDot = -1.0f;
				float errorDot = 0.7f; //45.0f

				List<Transform> navigableItems = new List<Transform>(this.GetNavigableItems());
				GameObject closest = null;
				foreach (Transform t in navigableItems)
				{
					if (t != null && t.gameObject != null)
					{
						Vector2 direction = new Vector2(t.position.x, t.position.y) - new Vector2(pos.x, pos.y);
						direction = direction.NormalizedSafe();

						prevDot = Vector2.Dot(direction, Vector2.up);

						{
							if (prevDot > errorDot)
							{
								if (t.position.y > pos.y)
								{	
									float distance = Vector3.Distance(t.position, pos);
									if (prevDistance < 0 || (distance < prevDistance))
									{
										prevDistance = distance;
										closest = t.gameObject;
									}
								}
							}
						}
					}
				}

				if (closest != null)
				{
					SetCurrentNavigableItemSelectedAs(closest);
				}
				else if (GetType() != typeof(GuiSelectTeam) && GetType() != typeof(GuiControls))
				{
					m_LastButtonSelected = null;
					m_GuiManager.PlaySound(GuiAudio.EMenuSounds.ChangeSelection);
					
					// Clearing m_LastButtonSelected makes this call pick the bottommost item
					// rather than the remembered one.
					SetCurrentNavigableItemSelected(false);
				}
			}
			else
			{
				Logger.Log("Gui", "State(" + m_Name + "): GetNextButtonUp: Trying to acces to none button");
			}
		}

		/// <summary>
		/// Mirror of GetNextButtonUp: the dot with up must be below -0.7 and the item strictly
		/// lower, and wrapping goes to the topmost item.
		/// </summary>
		public virtual void GetNextButtonDown()
		{
			if (m_GuiFSM.CurrentButton == null)
			{
				SetCurrentNavigableItemSelected();
			}

			if (m_GuiFSM.CurrentButton != null)
			{
				if (CheckMoveAuthorization(m_GuiFSM.CurrentButton))
					return;
				
				Vector3 pos = m_GuiFSM.CurrentButton.transform.position;
				float prevDistance = -1.0f;
				float prevDot = -1.0f;
				float errorDot = 0.7f; //45.0f

				List<Transform> navigableItems = new List<Transform>(this.GetNavigableItems());
				GameObject closest = null;
				foreach (Transform t in navigableItems)
				{
					if (t != null && t.gameObject != null)
					{
						Vector2 direction = new Vector2(t.position.x, t.position.y) - new Vector2(pos.x, pos.y);
						direction = direction.NormalizedSafe();

						prevDot = Vector2.Dot(direction, Vector2.up);
						{
							if (prevDot < -errorDot)
							{
								if (t.position.y < pos.y)
								{	
									float distance = Vector3.Distance(t.position, pos);
									if (prevDistance < 0 || (distance < prevDistance))
									{
										prevDistance = distance;
										closest = t.gameObject;
									}
								}
							}
						}
					}
				}

				if (closest != null)
				{
					SetCurrentNavigableItemSelectedAs(closest);
				}
				else if (GetType() != typeof(GuiSelectTeam) && GetType() != typeof(GuiControls))
				{
					m_LastButtonSelected = null;
					m_GuiManager.PlaySound(GuiAudio.EMenuSounds.ChangeSelection);
					
					SetCurrentNavigableItemSelected();
				}
			}
			else
			{
				Logger.Log("Gui", "State(" + m_Name + "): GetNextButtonDown: Trying to acces to none button");
			}
		}

		/// <summary>
		/// On a scroll arrow, the current item is first retargeted to the arrow's targetObject.
		/// Sliders then step with ScrollDirection(1) and scroll lists run LeftArrowFunction. Any
		/// other item moves to the nearest item within about 36.9° of straight left (dot below
		/// -0.8) that lies strictly further left, with no wrap-around.
		/// </summary>
		public virtual void GetNextButtonLeft()
		{
			if (m_GuiFSM.CurrentButton == null)
			{
				SetCurrentNavigableItemSelected();
			}

			if (m_GuiFSM.CurrentButton != null)
			{
				if (CheckMoveAuthorization(m_GuiFSM.CurrentButton))
					return;
				
				MenuButton scriptButton = m_GuiFSM.CurrentButton.GetComponent<MenuButton>();
				//Si estamos en unas arrows..
				if (m_GuiFSM.CurrentButton.name == "Button_ScrollLeft" || m_GuiFSM.CurrentButton.name == "Button_ScrollRight")
				{
					//Seleccionas el padre.
					if (scriptButton != null && scriptButton.targetObject != null)
					{
						m_GuiFSM.CurrentButton = scriptButton.targetObject;
					}
				}
				
				if (GetSliders().Contains(m_GuiFSM.CurrentButton))
				{
					MenuScrollbar script = m_GuiFSM.CurrentButton.GetComponent<MenuScrollbar>();
					if (script != null)
					{
						script.ScrollDirection(1);
					}
					else
					{
						Logger.Log("Warning", "State(" + m_Name + "): GetNextButtonLeft: Slider Error");
					}
				}
				else if (GetScrollLists().Contains(m_GuiFSM.CurrentButton))
				{
					ScrollingListScript script = m_GuiFSM.CurrentButton.GetComponent<ScrollingListScript>();
					if (script != null)
					{
						script.LeftArrowFunction();
					}
					else
					{
						Logger.Log("Warning", "State(" + m_Name + "): GetNextButtonLeft: Scrolling Error");
					}
				}
				else
				{
					Vector3 pos = m_GuiFSM.CurrentButton.transform.position;
					float prevDistance = -1.0f;
					float prevDot = -1.0f;
					float errorDot = 0.8f;

					List<Transform> navigableItems = new List<Transform>(this.GetNavigableItems());
					GameObject closest = null;
					foreach (Transform t in navigableItems)
					{
						if (t != null && t.gameObject != null)
						{
							Vector2 direction = new Vector2(t.position.x, t.position.y) - new Vector2(pos.x, pos.y);
							direction = direction.NormalizedSafe();

							prevDot = Vector2.Dot(direction, Vector2.right);
							{
								if (prevDot < -errorDot)
								{
									if (t.position.x < pos.x)
									{
										float distance = Vector3.Distance(t.position, pos);
										if (prevDistance < 0 || (distance < prevDistance))
										{
											prevDistance = distance;
											closest = t.gameObject;
										}
									}
								}
							}
						}
					}

					if (closest != null)
					{
						SetCurrentNavigableItemSelectedAs(closest);
					}
				}
			}
			else
			{
				Logger.Log("Gui", "State(" + m_Name + "): GetNextButtonLeft: Trying to acces to none button");
			}
		}

		/// <summary>
		/// Mirror of GetNextButtonLeft: sliders step with ScrollDirection(-1), scroll lists run
		/// RightArrowFunction, and candidate items must lie in the cone to the right.
		/// </summary>
		public virtual void GetNextButtonRight()
		{
			if (m_GuiFSM.CurrentButton == null)
			{
				SetCurrentNavigableItemSelected();
			}

			if (m_GuiFSM.CurrentButton != null)
			{
				if (CheckMoveAuthorization(m_GuiFSM.CurrentButton))
					return;
				
				MenuButton scriptButton = m_GuiFSM.CurrentButton.GetComponent<MenuButton>();
				//Si estamos en unas arrows..
				if (m_GuiFSM.CurrentButton.name == "Button_ScrollLeft" || m_GuiFSM.CurrentButton.name == "Button_ScrollRight")
				{
					//Seleccionas el padre.
					if (scriptButton != null && scriptButton.targetObject != null)
					{
						m_GuiFSM.CurrentButton = scriptButton.targetObject;
					}
				}
				
				if (GetSliders().Contains(m_GuiFSM.CurrentButton))
				{
					MenuScrollbar script = m_GuiFSM.CurrentButton.GetComponent<MenuScrollbar>();
					if (script != null)
					{
						script.ScrollDirection(-1);
					}
					else
					{
						Logger.Log("Warning", "State(" + m_Name + "): GetNextButtonRight: Slider Error");
					}
				}
				else if (GetScrollLists().Contains(m_GuiFSM.CurrentButton))
				{
					ScrollingListScript script = m_GuiFSM.CurrentButton.GetComponent<ScrollingListScript>();
					if (script != null)
					{
						script.RightArrowFunction();
					}
					else
					{
						Logger.Log("Warning", "State(" + m_Name + "): GetNextButtonRight: Slider Error");
					}
				}
				else
				{
					Vector3 pos = m_GuiFSM.CurrentButton.transform.position;
					float prevDistance = -1.0f;
					float prevDot = -1.0f;
					float errorDot = 0.8f;

					List<Transform> navigableItems = new List<Transform>(this.GetNavigableItems());
					GameObject closest = null;
					foreach (Transform t in navigableItems)
					{
						if (t != null && t.gameObject != null)
						{
							Vector2 direction = new Vector2(t.position.x, t.position.y) - new Vector2(pos.x, pos.y);
							direction = direction.NormalizedSafe();

							prevDot = Vector2.Dot(direction, Vector2.right);
							{
								if (prevDot > errorDot)
								{
									if (t.position.x > pos.x)
									{
										float distance = Vector3.Distance(t.position, pos);
										if (prevDistance < 0 || (distance < prevDistance))
										{
											prevDistance = distance;
											closest = t.gameObject;
										}
									}
								}
							}
						}
					}

					if (closest != null)
					{
						SetCurrentNavigableItemSelectedAs(closest);
					}
				}
			}
			else
			{
				Logger.Log("Gui", "State(" + m_Name + "): GetNextButtonRight: Trying to acces to none button");
			}
		}

		/// <summary>
		/// A foreground screen saves the sliders of the GuiFSM's current state rather than its own.
		/// Each value is stored under the key after the first '_', and the saves are written after
		/// every slider.
		/// </summary>
		public virtual void SaveSlidersPos()
		{
			GuiState guiState = IsForeGround ? m_GuiFSM.GetCurrentState() : this;
			if (guiState != null)
			{
				List<GameObject> sliders = new List<GameObject>(guiState.GetSliders());
				foreach (GameObject foo in sliders)
				{
					string[] sliderNameType = foo.name.Split(c_SplitParam);

					MenuScrollbar script = foo.GetComponent<MenuScrollbar>();
					if (script != null)
					{
						string valueName = sliderNameType.Length > 1 ? sliderNameType[1] : sliderNameType[0];

						m_SaveManager.SetValue(valueName, script.Value);
						m_SaveManager.WriteSaves();
					}
				}
			}
			else
			{
				Logger.Log("Warning", "GuiState(" + m_Name + ").SaveSliderPos(): noState");
			}
		}

		/// <summary>
		/// Two-step confirm. If the current item is not Button_Select, this calls the validation
		/// callback, moves focus there with the sound and returns false; if it already is, it
		/// reselects it silently and returns true. It also returns true when there is no prefab, no
		/// current item or no Button_Select.
		/// </summary>
		public bool GoSelectButton()
		{
			if (m_ScreenPrefab != null && m_GuiFSM.CurrentButton != null)
			{
				bool bIsSelectButton = m_GuiFSM.CurrentButton.name == "Button_Select";
				{
					GameObject selectButton = Finder.FindGameObject(m_ScreenPrefab, "Button_Select");
					if (selectButton != null)
					{
						if (!bIsSelectButton && m_ValidParameterCallback != null)
						{
							m_ValidParameterCallback();
						}
						
						SetCurrentNavigableItemSelectedAs(selectButton, !bIsSelectButton);
						return bIsSelectButton;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Plays the Select sound only when Button_Select is current and logs a warning otherwise;
		/// it always returns true, so overrides must carry any real check.
		/// </summary>
		public virtual bool ValidParameters()
		{
			if (m_ScreenPrefab != null && m_GuiFSM.CurrentButton != null)
			{
				bool bIsSelectButton = m_GuiFSM.CurrentButton.name == "Button_Select";
				if (bIsSelectButton)
				{
					m_GuiManager.PlaySound(GuiAudio.EMenuSounds.Select);
				}
				else
				{
					Logger.Log("Warning", "Valid param called out of ButtonSelected");
				}
			}
			return true;
		}
		
		/// <summary>
		/// Keeps m_GuiFSM in step with the base FSM, so it becomes null when a non-GuiFSM is
		/// assigned.
		/// </summary>
		public override IFiniteStateMachine FSM
		{
			get
			{
				return base.FSM;
			}
			set
			{
				base.FSM = value;
				
				m_GuiFSM = value as GuiFSM;
			}
		}
		
		/// <summary>
		/// Pulse with defaults: 0.05 s up and 0.05 s back down, with controllers paused throughout.
		/// </summary>
		public IEnumerator coScaleUpDown(GameObject gO, Vector3 defaultScale, float startScale, float endScale)
		{
			yield return Singleton<CoroutineManager>.Instance.StartCoroutine(coScaleUpDown(gO, null, defaultScale, startScale, endScale, 0.05f, true));
		}
		
		/// <summary>
		/// Scales from start to end and back, spending scaleTime on each leg, run through the
		/// CoroutineManager singleton; when asked, controllers stay paused for the whole pulse.
		/// </summary>
		public IEnumerator coScaleUpDown(GameObject gO, GameObject gO2, Vector3 defaultScale, float startScale, float endScale, float scaleTime, bool pauseControllers)
		{
			if (pauseControllers)
			{
				m_GuiManager.PauseController(this);
			}

			yield return Singleton<CoroutineManager>.Instance.StartCoroutine(coScale(gO, gO2, defaultScale, startScale, endScale, scaleTime));
			yield return Singleton<CoroutineManager>.Instance.StartCoroutine(coScale(gO, gO2, defaultScale, endScale, startScale, scaleTime));
			if (pauseControllers)
			{
				m_GuiManager.ResumeController(this);
			}
		}

		/// <summary>
		/// Lerps localScale from defaultScale×startScale to defaultScale×endScale using real time,
		/// so Time.timeScale does not slow it, and finishes exactly on the end scale. Halfway
		/// through with start 1 and end 1.2, the scale is 1.1×defaultScale. With a scaleTime of 0
		/// or less, only the final scale is set.
		/// </summary>
		public IEnumerator coScale(GameObject gO, GameObject gO2, Vector3 defaultScale, float startScale, float endScale, float scaleTime)
		{
			float t0 = Time.realtimeSinceStartup;
			Vector3 scale = defaultScale;
			float seconds = 0.0f;
			while (seconds < scaleTime)
			{
				float p = Mathf.Clamp01(seconds / scaleTime);
				float scl = Mathf.Lerp(startScale, endScale, p);
				scale = defaultScale * scl;

				if (gO != null)
				{
					gO.transform.localScale = scale;
				}

				if (gO2 != null)
				{
					gO2.transform.localScale = scale;
				}

				yield return null;
				seconds = Time.realtimeSinceStartup - t0;
			}
			
			if (gO != null)
			{
				gO.transform.localScale = defaultScale * endScale;
			}
			
			if (gO2 != null)
			{
				gO2.transform.localScale = defaultScale * endScale;
			}
		}
		
		/// <summary>
		/// Keeps waitForScaleEnd true for the given number of real-time seconds, so
		/// CheckMoveAuthorization blocks navigation for that long.
		/// </summary>
		private IEnumerator LocalWaitForSeconds(MenuButton button, float seconds)
		{
			button.waitForScaleEnd = true;
			
			float t0 = Time.realtimeSinceStartup;
			float s = 0.0f;
			while (s < seconds)
			{
				yield return null;
				s = Time.realtimeSinceStartup - t0;
			}
			
			button.waitForScaleEnd = false;
		}
		
		/// <summary>
		/// Press animation for a button, ignored while it is locked or already animating. It marks
		/// a press globally and pauses controllers, then scales up and back over button.scaleTime
		/// each way. It then sends messageName to targetObject and holds for pressedWaitTime before
		/// resuming controllers and clearing both flags. CheatSelectTeam is read before the message
		/// and reset afterwards only if it was set then.
		/// </summary>
		public IEnumerator coScaleAndSend(MenuButton button, Vector3 defaultScale, float startScale, float endScale)
		{
			if (button.locked == true || button.waitForScaleEnd == true)
				yield break;
			
			MenuButton.isAnyButtonPressed = true;
			
			button.waitForScaleEnd = true;
			
			
			GuiManager guiManager = null;
			Singleton<GuiManager>.GetInstance( ref guiManager );
			guiManager.PauseController(this);
			
			// targetObject must be set, because its component is read here before any other check.
			LaunchSetGameParameters launchParam = button.targetObject.GetComponent<LaunchSetGameParameters>();
			bool bIsSelectTeam = false;
			if (launchParam != null)
			{
				bIsSelectTeam = launchParam.CheatSelectTeam;
			}
			
			float t0 = Time.realtimeSinceStartup;
			Vector3 scale = defaultScale;
			float seconds = 0.0f;
			while (seconds < button.scaleTime)
			{
				float p = Mathf.Clamp01(seconds / button.scaleTime);
				float scl = Mathf.Lerp(startScale, endScale, p);
				scale = defaultScale * scl;

				button.transform.localScale = scale;

				yield return null;
				seconds = Time.realtimeSinceStartup - t0;
			}
			
			button.transform.localScale = defaultScale * endScale;

			t0 = Time.realtimeSinceStartup;
			seconds = 0.0f;
			while (seconds < button.scaleTime)
			{
				float p = Mathf.Clamp01(seconds / button.scaleTime);
				float scl = Mathf.Lerp(endScale, startScale, p);
				scale = defaultScale * scl;

				button.transform.localScale = scale;

				yield return null;
				seconds = Time.realtimeSinceStartup - t0;
			}

			button.transform.localScale = defaultScale * startScale;

			if (!string.IsNullOrEmpty(button.messageName))
			{
				button.targetObject.SendMessage(button.messageName);
			}
			
			if (bIsSelectTeam && launchParam != null)
			{
				launchParam.CheatSelectTeam = false;
			}
			
			yield return Singleton<CoroutineManager>.Instance.StartCoroutine(LocalWaitForSeconds(button, button.pressedWaitTime));

			
			guiManager.ResumeController(this);
			
			button.waitForScaleEnd = false;
			
			//RESET ISANYBUTTONPRESSED PARA CLICK EN EL SLIDER
			MenuButton.isAnyButtonPressed = false;
		}

		/// <summary>
		/// Like coScale, but only the y component of localScale changes; x and z keep their current
		/// values on each frame.
		/// </summary>
		public IEnumerator coScaleY(GameObject gO, Vector3 defaultScale_Y, float startScale, float endScale, float scaleTime)
		{
			float t0 = Time.realtimeSinceStartup;
			Vector3 scale = defaultScale_Y;
			
			float seconds = 0.0f;
			while (seconds < scaleTime)
			{
				float p = Mathf.Clamp01(seconds / scaleTime);
				float scl = Mathf.Lerp(startScale, endScale, p);
				scale = defaultScale_Y * scl;

				if (gO != null)
				{
					gO.transform.localScale = new Vector3(gO.transform.localScale.x, scale.y, gO.transform.localScale.z);
				}

				yield return null;
				seconds = Time.realtimeSinceStartup - t0;
			}

			scale = defaultScale_Y;
			if (gO != null)
			{
				gO.transform.localScale = new Vector3(gO.transform.localScale.x, scale.y * endScale, gO.transform.localScale.z);
			}
		}
		
		/// <summary>
		/// Lerps localPosition in real time and finishes exactly on endPos.
		/// </summary>
		public IEnumerator coGoPos(GameObject gO, Vector3 startPos, Vector3 endPos, float scaleTime)
		{
			float t0 = Time.realtimeSinceStartup;
			Vector3 position = startPos;
			
			float seconds = 0.0f;
			while (seconds < scaleTime)
			{
				float p = Mathf.Clamp01(seconds / scaleTime);
				position = Vector3.Lerp(startPos, endPos, p);
				
				if (gO != null)
				{
					gO.transform.localPosition = position;
				}
				
				yield return null;
				seconds = Time.realtimeSinceStartup - t0;
			}
			
			position = endPos;
			if (gO != null)
			{
				gO.transform.localPosition = position;
			}
		}

		/// <summary>
		/// Fades the mesh's alpha in real time, waiting for the end of frame between steps, and
		/// finishes on endAlpha. Each step goes through SetText, so the text and maxChars are
		/// reapplied as well.
		/// </summary>
		protected IEnumerator coGlow(tk2dTextMesh mesh, float startAlpha, float endAlpha, float fadeTime)
		{
			if (mesh != null)
			{
				float t0 = Time.realtimeSinceStartup;
				
				float seconds = 0.0f;
				while (seconds < fadeTime)
				{
					float p = Mathf.Clamp01(seconds / fadeTime);
					float fade = Mathf.Lerp(startAlpha, endAlpha, p);

					if (mesh != null)
					{
						SetText(mesh, mesh.text, new Color(mesh.color.r, mesh.color.g, mesh.color.b, fade));
					}

					yield return new WaitForEndOfFrame();
					seconds = Time.realtimeSinceStartup - t0;
				}

				SetText(mesh, mesh.text, new Color(mesh.color.r, mesh.color.g, mesh.color.b, endAlpha));
			}

			yield return new WaitForEndOfFrame();
		}
		
		/// <summary>
		/// Same fade for a sprite's colour alpha, also finishing on endAlpha.
		/// </summary>
		protected IEnumerator coGlow(tk2dSprite sprite, float startAlpha, float endAlpha, float fadeTime)
		{
			if (sprite != null)
			{
				float t0 = Time.realtimeSinceStartup;
				
				float seconds = 0.0f;
				while (seconds < fadeTime)
				{
					float p = Mathf.Clamp01(seconds / fadeTime);
					float fade = Mathf.Lerp(startAlpha, endAlpha, p);
					
					if (sprite != null)
					{
						sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, fade);
					}
					
					yield return new WaitForEndOfFrame();
					seconds = Time.realtimeSinceStartup - t0;
				}
				
				sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, endAlpha);
			}
			
			yield return new WaitForEndOfFrame();
		}

		/// <summary>
		/// axis.z drives up and down and axis.x drives right and left, each only beyond the
		/// controller's EffectiveLimit. Both can fire in one call, vertical first, and each move
		/// resets the controller's timers.
		/// </summary>
		public virtual void MoveAxis(Vector3 axis, MelvoNia.HumanPlayer.MenuController menuController)
		{
			if (axis.z > menuController.EffectiveLimit)
			{
				GetNextButtonUp();
				menuController.ResetTimers();
			}
			else if (axis.z < -menuController.EffectiveLimit)
			{
				GetNextButtonDown();
				menuController.ResetTimers();
			}
			
			if (axis.x > menuController.EffectiveLimit)
			{
				GetNextButtonRight();
				menuController.ResetTimers();
			}
			else if (axis.x < -menuController.EffectiveLimit)
			{
				GetNextButtonLeft();
				menuController.ResetTimers();
			}
		}

		/// <summary>
		/// Empty shoulder-button hooks for subclasses.
		/// </summary>
		public virtual void ButtonRB(bool pressed, bool transit, MelvoNia.HumanPlayer.MenuController menuController)
		{
			
		}
		
		public virtual void ButtonLB(bool pressed, bool transit, MelvoNia.HumanPlayer.MenuController menuController)
		{
			
		}
		
		/// <summary>
		/// There is no setter: subclasses assign m_FooterForeground, and Enter, Exit and PreLoad
		/// then move the footer's prefab along with this state's.
		/// </summary>
		public GuiState FooterForeground
		{
			get { return m_FooterForeground; }
		}

		// Properties
		public GuiFSM GetGuiFSM
		{
			get { return this.m_GuiFSM; }
		}

		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public GameObject ScreenPrefab
		{
			get { return m_ScreenPrefab; }
		}

		public bool ShouldUpdate
		{
			get { return m_ShouldUpdate; }
			set { m_ShouldUpdate = value; }
		}

		public bool IsActive
		{
			get { return m_IsActive; }
			set { m_IsActive = value; }
		}

		public bool IsIn
		{
			get { return m_IsIn; }
			set { m_IsIn = value; }
		}

		public bool IsForeGround
		{
			get { return m_IsForeGround; }
			set { m_IsForeGround = value; }
		}

		public GuiState PreviousState
		{
			get { return m_PreviousState; }
			set { m_PreviousState = value; }
		}
		
		/// <summary>
		/// Read-only; it is set by the constructors, and by Enter for a preloaded state that has a
		/// previous state.
		/// </summary>
		public bool IsStoryMode
		{
			get { return m_IsStoryMode; }
		}
		
		public bool IsPreloaded
		{
			get { return m_IsPreLoaded; }
		}
		
		/// <summary>
		/// Returns the camera-anchor modifier captured when the prefab loaded, or 1 if none was.
		/// </summary>
		public float ScreenModifier
		{
			get { return m_ScaleModifier; }
		}
	}
}
