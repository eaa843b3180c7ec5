/*
 * Shows the profile slots, loads or deletes profile saves, and copies the global settings into a
 * profile when it is loaded. ShowExistingSaves reads each Player key from the global save and
 * swaps each slot object for an existing-save or a new-slot prefab. SetNavigableItemsTextAndCam
 * then fills the texts by switching the save manager to each profile save in turn. The save
 * manager has one current save, so most methods switch to a profile, read or write, and switch
 * back to SolleriaGlobalParameters. m_SaveName and m_ExistingSaveSlotName are shared between
 * steps, and whichever method set them last decides what ConfirmFunction deletes.
 */
using JalbeVio;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using Sports;
using MelvoNia;
using Hashtable = System.Collections.Hashtable;
using MelvoNia.Config;
using static MelvoNia.Constants.Game;

namespace Gui
{
    /// <summary>
    /// Eight profile slots. Each slot object is named "{index}_ExistingSave" or
    /// "{index}_NewSaveSlot". The global save "SolleriaGlobalParameters" maps key "Player{index}" to
    /// a profile save name, with "NoPlayer" for an empty slot. When opened from team selection it
    /// only loads a saved team.
    /// </summary>
    public class GuiSavesList : GuiState
    {
        #region Attributes
        /// <summary>
        /// True when the team selection state was active on Enter. The list then only loads a saved
        /// team into that state and never opens profile creation or the story view.
        /// </summary>
        private bool m_fastPlayLoading;
        private string m_ExistingSaveSlotName;
        private string m_SaveName;
        private MoviePlayer m_Movie;
        private string m_UserName = "Your name here";
        /// <summary>
        /// Popup for deleting all saves. It is left null for a single delete, which is how
        /// ConfirmFunction tells the two cases apart.
        /// </summary>
        private GuiConfirmPopup m_Popup;
        #endregion

        #region Constructeurs
        public GuiSavesList()
            : base("GuiSavesList")
        {
			// BackGroundMovie
			GameObject obj = GameObject.Find("BackGroundMovie") ;
			if(obj!=null)
			{
				m_Movie = (MoviePlayer) obj.GetComponent(typeof(MoviePlayer));
			}
        }
        #endregion

        #region GuiState specific behaviours
        public override void Enter()
        {
            GuiState teamSelection = m_GuiFSM.GetState("GuiSelectTeam");
            // Computed before base.Enter is called. m_PreviousState points back at team selection
            // only in this fast-play case.
            m_fastPlayLoading = (teamSelection != null && teamSelection.IsActive);
            m_PreviousState = m_fastPlayLoading ? teamSelection : null;

            base.Enter();
        }
        public override void Exit()
        {
            base.Exit();

            if (m_FooterForeground != null)
            {
                m_FooterForeground.Exit();
            }

            if (m_Movie != null)
			{
                // The background movie resumes only when this list was not opened from team
                // selection. OnFirstUpdate stopped and hid it.
                if (m_PreviousState == null)
                {
                    m_Movie.PlayMovie();
                    m_Movie.renderer.enabled = true;
                }
			}
        }
        public override void OnDelete()
        {
            base.OnDelete();
        }
        public override void Update()
        {    
            base.Update();
        }
        protected override void OnFirstUpdate()
        {
            base.OnFirstUpdate();

			if(m_Movie!=null)
            {
                m_Movie.StopMovie();
                m_Movie.renderer.enabled = false;
            }
        }
        #endregion

        #region MoveTo states
        protected void MoveToNextState()
        {
        }
        #endregion

        #region Initialisation
        #region Inputs
        #endregion
        #region Parameters
        protected override void LoadPrefab()
        {
            base.LoadPrefab();
            if (m_FooterForeground == null)
            {
                m_FooterForeground = new FooterLegendSavesList();
            }

            // Outside fast play the footer legend is activated as its own state. In fast play it
            // is created but not activated.
            if (!m_fastPlayLoading)
            {
                m_GuiFSM.ActivateState(m_FooterForeground);
            }

            if (m_fastPlayLoading)
            {
                m_GuiFSM.SetHeaderScrollingText("CHOOSE YOUR TEAM - Think to localize this text");
                m_GuiFSM.SetHeaderTitle(Localization.GetLocalizedText("ChooseTeam"));
            }
            else
            {
                m_GuiFSM.SetHeaderScrollingText(Localization.GetLocalizedText("HeaderSaveList"));
                m_GuiFSM.SetHeaderTitle(Localization.GetLocalizedText("SavesList"));
            }

            // Builds all eight slot objects as soon as the prefab is loaded.
            ShowExistingSaves();
        }
        #endregion
        #region Gui elements
        protected override void ReplaceScreenElementsToRatio()
        {
        }
        public override void SetNavigableItemsTextAndCam()
        {
			Camera     cam   = m_CameraManager.Camera2D;

            if (m_ScreenPrefab != null)
            {
                List<Transform> items = new List<Transform>(GetNavigableItems());
                foreach (Transform t in items)
                {
                    // Only items whose names contain Save are slot buttons; every other item is
                    // left untouched.
                    if ((t.gameObject != null) && t.name.Contains("Save"))
                    {
                        MenuButton menuButton = t.GetComponent<MenuButton>();
                        if (menuButton != null)
                        {
                            menuButton.viewCamera = cam;
                        }
						
						tk2dTextMesh 	objText = t.GetComponentInChildren<tk2dTextMesh>();
						if(   (objText != null))
						{
							if(t.name.Contains("ExistingSave"))
							{
	                            m_ExistingSaveSlotName = t.name;

                                // The slot index is the part before the first underscore:
                                // 3_ExistingSave reads the key Player3 from the global save.
                                string slotName = m_ExistingSaveSlotName;
                                string[] splitter = slotName.Split(new char[] { '_' });
                                slotName = splitter[0];

	                            m_SaveName = (string)m_SaveManager.GetValue("Player" + slotName);
		
							    string nextMatch = Localization.GetLocalizedText("NextMatch");
							    string progression = String.Empty;

                                // Switches the current save to the profile to read its match index
                                // and progression. It switches back to the global save a few lines
                                // below, and later Player lookups depend on that switch back.
                                m_SaveManager.SetCurrentSave(m_SaveName);

                                ETeam userTeam = ETeam.Stripped;
                                int matchIndex = (int)m_SaveManager.GetValue("StoryMatchIndex");
							    ConfigCampaigns config  = (ConfigCampaigns)m_ConfigManager.GetConfigFile(EConfigFile.Campaigns);
                                // The next opponent is looked up with the fixed team
                                // ETeam.Stripped and the match index wrapped to 0..7: index 11
                                // reads match 3. The third entry of the returned array fills the
                                // NextMatch format string.
                                ETeam[] match = config.GetMatch(userTeam.ToString(), matchIndex % 8);
                                nextMatch = String.Format(nextMatch, match[2].ToString());
                                // The stored value is a boxed float, cast first to float and then
                                // truncated to int: 73.9 shows as 73%.
                                progression = ((int)(float)m_SaveManager.GetValue("ProgressionPercent")).ToString() + "%";

                                m_SaveManager.SetCurrentSave("SolleriaGlobalParameters");

								SetText(objText, m_SaveName);

	                            GameObject nextMatchItem = JalbeVio.Finder.FindGameObject(t, "NextMatch", false);
	                            if (nextMatchItem != null)
	                            {
		                            objText = nextMatchItem.GetComponentInChildren<tk2dTextMesh>();
		                            SetText(objText, nextMatch);
	                            }

	                            GameObject playerPosition = JalbeVio.Finder.FindGameObject(t, "Progression", false);
	                            if (playerPosition != null)
	                            {
		                            objText = playerPosition.GetComponentInChildren<tk2dTextMesh>();
		                            SetText(objText, progression);
	                            }
                            }
                            else
                            {
                                // New slots take their text from the localization key after the
                                // first underscore: 5_NewSaveSlot uses NewSaveSlot.
                                string id = t.name;
                                string[] splitter = id.Split(new char[] { '_' });
                                id = (splitter.Length > 1) ? splitter[1] : splitter[0];

	                            SetText(objText, Localization.GetLocalizedText(id));
                            }
						}
                    }
                }
            }				
        }
        #endregion
        #endregion

        #region Enter/Exit
        #endregion

        #region PlayBehaviours
        #endregion

        #region Validation/Back/Forward
        public override void ConfirmFunction()
        {
            base.ConfirmFunction();
            // Single-delete path. It runs when no delete-all popup is pending: either m_Popup is
            // null, as DeleteSave leaves it, or the popup's onConfirm has no handler left.
            if(m_Popup == null || (m_Popup!=null && m_Popup.onConfirm==null))
            {
                //Delete CurrentSave
                m_SaveManager.DeleteSave(m_SaveName);
                Logger.Log("Gui", m_SaveName + " deleted!");

                string slotName = m_ExistingSaveSlotName;
                string[] splitter = slotName.Split(new char[] { '_' });
                slotName = splitter[0];
                // Marks the slot empty in the global save, so ShowExistingSaves then swaps it for
                // a new-slot prefab.
                m_SaveManager.SetValue("Player" + slotName, "NoPlayer");

                ShowExistingSaves();
                SetCurrentNavigableItemSelected();

                // Saves are written to disk only after the slot list has been rebuilt.
                m_SaveManager.WriteSaves();
            }
        }

        public void ConfirmDeleteAllSaves()
        {
            // Checks all eight Player keys and skips null, empty and NoPlayer entries. Each
            // deleted profile rebuilds the slot list right away.
            for (int i = 0; i < 8; ++i)
            {
                string userName = (string)m_SaveManager.GetValue("Player" + i);
                if (!string.IsNullOrEmpty(userName) && userName != "NoPlayer" && userName != string.Empty)
                {
                    m_SaveManager.DeleteSave(userName);
                    m_SaveManager.SetValue("Player" + i, "NoPlayer");
                    ShowExistingSaves();
                    SetCurrentNavigableItemSelected();
                }
            }

            // The global save itself is deleted once every profile is gone, and m_SaveName is then
            // left at NoPlayer.
            m_SaveManager.DeleteSave("SolleriaGlobalParameters", false);
            m_SaveManager.WriteSaves();
            m_SaveName = "NoPlayer";
            // Unsubscribing leaves onConfirm empty, so this handler does not run again on a later
            // confirm.
            m_Popup.onConfirm -= ConfirmDeleteAllSaves;
        }
        #endregion

        private void LoadSaveSlot(int saveSlotIndex)
        {
            if (m_ScreenPrefab != null)
            {
                // Whichever slot object exists for the index is replaced by a fresh
                // ExistingSaveSlot at the same position and parent, so calling this on an existing
                // slot rebuilds it.
                GameObject obj = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, saveSlotIndex + "_NewSaveSlot", false);
                if (obj == null)
                {
                    obj = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, saveSlotIndex + "_ExistingSave", false);
                }

                if (obj != null)
                {
                    Vector3 pos = obj.transform.position;
                    GameObject go = m_AssetManager.InstantiateResource<GameObject>("Screen", "Others/ExistingSaveSlot");
                    if (go != null)
                    {
                        go.name = saveSlotIndex + "_ExistingSave";
                        go.transform.position = pos;
                        go.transform.parent = obj.transform.parent;
                    }
                    else
                    {
                        Logger.Log("Gui", "GuiSavesList.LoadSave(" + saveSlotIndex + "): No Prefab loaded");
                    }

                    // DestroyImmediate removes the old object at once, so RefreshNavigableItems
                    // does not pick it up. Destroy would wait until the end of the frame.
                    GameObject.DestroyImmediate(obj);
                    RefreshNavigableItems();
                }
                else
                {
                    Logger.Log("Gui", "GuiSavesList.LoadSave(" + saveSlotIndex + "): No SaveSlot");
                }
            }
            else
            {
                Logger.Log("error", "SaveList.LoadSaveSlot: no screenPrefab");
            }
        }
        private void NewSaveSlot(int saveSlotIndex)
        {
            if (m_ScreenPrefab != null)
            {
                GameObject obj = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, saveSlotIndex + "_ExistingSave", false);
                if (obj != null)
                {
                    Vector3 pos = obj.transform.position;
                    GameObject go = m_AssetManager.InstantiateResource<GameObject>("Screen", "Others/NewSaveSlot");
                    if (go != null)
                    {
                        go.name = saveSlotIndex + "_NewSaveSlot";
                        go.transform.position = pos;
                        // In fast play the new slot is parented directly under the screen prefab
                        // instead of under the old slot's parent.
                        if (m_fastPlayLoading)
                        {
                            go.transform.parent = m_ScreenPrefab.transform;
                        }
                        else
                        {
                            go.transform.parent = obj.transform.parent;
                        }
                    }
                    else
                    {
                        Logger.Log("Gui", "GuiSavesList.LoadSave(" + saveSlotIndex + "): No Prefab loaded");
                    }

                    GameObject.DestroyImmediate(obj);
                    RefreshNavigableItems();
                }
                else if (m_fastPlayLoading)
                {
                    GameObject toAdd = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, saveSlotIndex + "_NewSaveSlot", false);
                    if (toAdd != null)
                    {
                        toAdd.transform.parent = m_ScreenPrefab.transform;
                    }
                }
            }
            else
            {
                Logger.Log("error", "SaveList.LoadSaveSlot: no screenPrefab");
            }
        }
        private void SetNewSave()
        {
            m_GuiFSM.ActivateState(new GuiSetProfile());
        }
        /// <summary>
        /// Reads the settings from whichever save is current, so callers must switch to the global
        /// save first, as LoadSave does. The settings are copied into the profile only if switching
        /// to it succeeds. In both cases the global save is current when this returns.
        /// </summary>
        private void SetGlobalSavesValuesToLoadedSave(string loadingSaveName)
        {
			float volGeneral 			= (float)m_SaveManager.GetValue("GeneralVolume");
            float volMusic 				= (float)m_SaveManager.GetValue("MusicVolume");
			float volFx 				= (float)m_SaveManager.GetValue("FxVolume");
            int lastFieldSelected 		= (int)m_SaveManager.GetValue("LastFieldSelected");
            bool modeTwoKeyboards 		= (bool)m_SaveManager.GetValue("ModeTwoKeyboards");	
            bool isPostProcessActive 	= (bool)m_SaveManager.GetValue("PostProcess");
            String langage 				= (String)m_SaveManager.GetValue("Langage");

            if (m_SaveManager.SetCurrentSave(loadingSaveName))
            {
                m_SaveManager.SetValue("GeneralVolume", volGeneral);
                m_SaveManager.SetValue("MusicVolume", volMusic);
				m_SaveManager.SetValue("FxVolume", volFx);
                m_SaveManager.SetValue("LastFieldSelected", lastFieldSelected);
                m_SaveManager.SetValue("ModeTwoKeyboards", modeTwoKeyboards);
                m_SaveManager.SetValue("PostProcess", isPostProcessActive);
                m_SaveManager.SetValue("Langage", langage);

                m_SaveManager.WriteSaves();
            }
            m_SaveManager.SetCurrentSave("SolleriaGlobalParameters");
        }
        private void LoadSave()
        {
            m_SaveManager.SetCurrentSave("SolleriaGlobalParameters");

            m_ExistingSaveSlotName = "m_ExistingSaveSlotName";
            if (UnityEngineExtensions.IsValid(m_GuiFSM.CurrentButton))
            {
                m_ExistingSaveSlotName = m_GuiFSM.CurrentButton.name;
            }

            m_SaveName = "m_SaveName";
            string slotName = m_ExistingSaveSlotName;
            string[] splitter = slotName.Split(new char[] { '_' });
            slotName = splitter[0];
            // The profile name comes from the Player key matching the selected button's slot
            // index.
            m_SaveName = (string)m_SaveManager.GetValue("Player" + slotName);

            SetGlobalSavesValuesToLoadedSave(m_SaveName);
            // From here on the profile save stays current for the rest of the load.
            m_SaveManager.SetCurrentSave(m_SaveName);

            Logger.Log("Gui", m_SaveName + " loaded!" + "  - (m_ExistingSaveSlotName: " + m_ExistingSaveSlotName + ")");
			
			if(m_fastPlayLoading)
            {
				GuiSelectTeam teamSelectionState = (GuiSelectTeam) m_GuiFSM.GetState("GuiSelectTeam");
				if(teamSelectionState != null)
				{
                    // Team spirit, five dribble entries and five special entries are read from the
                    // profile. They are handed to team selection as raw objects.
                    object teamSpirit = m_SaveManager.GetValue("TeamSpirit");
                    object[] dribbles = new object[5];
                    object[] specials = new object[5];
                    for (int i = 0; i < 5; ++i)
                    {
                        dribbles[i] = m_SaveManager.GetValue("Dribble" + i);
                        specials[i] = m_SaveManager.GetValue("Special" + i);
                    }
					teamSelectionState.SetTeamFromSave(teamSpirit, dribbles, specials);

                    // Switches back to the global save before closing this list, which hands
                    // control back to team selection.
                    m_SaveManager.SetCurrentSave("SolleriaGlobalParameters");
                    m_GuiFSM.DeactiveCurrentState();
				}
				else
				{
					Logger.LogRed("Error", "invalid fastPlay team loading");
				}
			}
			else
            {
                // Outside fast play, loading a profile replaces the master view with story mode
                // for that save name.
                m_GuiFSM.ChangeMasterView(new MelvoNia.View.StoryModeView(m_SaveName));
            }
        }
        public void ShowExistingSaves()
        {
            int i = 0;

            for (i = 0; i < 8; ++i)
            {
                // Set on every pass so that each Player key is read from the global save.
                m_SaveManager.SetCurrentSave("SolleriaGlobalParameters");
                string key = "Player" + i;
                string saveName = (string)m_SaveManager.GetValue(key);
                if (saveName != "NoPlayer")
                {
                    LoadSaveSlot(i);

                    // A name listed in the global save but unknown to the save manager is
                    // registered as a new XML save filled with pattern entries from Main. This
                    // gives later reads of its values a save to use.
                    if (!m_SaveManager.ContainsSave(saveName))
                    {
                        // Set non existing savePath as a parameter in the GAME_INTERNALS
                        // save file
                        SaveFile save = new SaveFile(saveName, SaveFile.EOutputMode.Xml);      
                        Main.AddPatternEntries(save);
                        m_SaveManager.RegisterSave(saveName, save);
                    }
                }
                else
                {
                    NewSaveSlot(i);
                }
            }

            // Slot texts are filled only after all eight slots exist.
            SetNavigableItemsTextAndCam();
        }
        public void SelectSaveSlot()
        {
            if (m_GuiFSM.CurrentButton != null)
            {
                // A button without a text mesh is ignored.
                tk2dTextMesh objText = m_GuiFSM.CurrentButton.GetComponentInChildren<tk2dTextMesh>();
                if (objText != null)
                {
                    if (m_GuiFSM.CurrentButton.name.Contains("ExistingSave"))
                    {
                        LoadSave();
                    }
                    else if (!m_fastPlayLoading)
                    {
                        SetNewSave();
                    }
                }
            }
        }
        public void DeleteSave()
        {  
            m_SaveManager.SetCurrentSave("SolleriaGlobalParameters");
            m_ExistingSaveSlotName = "m_ExistingSaveSlotName";
            if (UnityEngineExtensions.IsValid(m_GuiFSM.CurrentButton))
            {
                m_ExistingSaveSlotName = m_GuiFSM.CurrentButton.name;
            }

            m_SaveName = "m_SaveName";
            string slotName = m_ExistingSaveSlotName;
            string[] splitter = slotName.Split(new char[] { '_' });
            slotName = splitter[0];
            
            m_SaveName = (string)m_SaveManager.GetValue("Player" + slotName);
            // Empty slots open no popup. m_Popup is cleared so that ConfirmFunction takes the
            // single-delete path.
            if (m_SaveName != "NoPlayer")
            {
                m_Popup = null;
                m_GuiFSM.ActivateStateAsPopup(new GuiConfirmPopup("DeleteSave", m_SaveName), this);
            }
        }

        public void DeleteAllSaves()
        {
            // The popup gets empty strings; the delete-all work runs only through the onConfirm
            // handler.
            m_Popup = new GuiConfirmPopup(String.Empty, String.Empty);
            m_Popup.onConfirm += ConfirmDeleteAllSaves;
            m_GuiFSM.ActivateStateAsPopup(m_Popup, this);
        }

        public bool FastPlayLoading
        {
            get
            {
                return m_fastPlayLoading;
            }
        }
        public string UserName
        {
            get
            {
                return m_UserName;
            }
        }
    }
}
