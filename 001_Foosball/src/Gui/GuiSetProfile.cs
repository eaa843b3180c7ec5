/*
 * Drives the profile creation screen. TryCreateSave reads the typed name and rejects an empty or
 * already used one with a popup. Otherwise it builds a new XML save, registers it and makes it
 * current, copies settings from the global parameters save into it, stores the difficulty picked
 * in the scrolling list, and switches the master view to the story mode view of that save.
 * OnFirstUpdate resets the difficulty list to its first item. All reads and writes go through the
 * shared save manager, whose current save changes several times during creation.
 */
using System;
using System.Collections.Generic;
using static MelvoNia.Constants.Game;
using MelvoNia.View;
using UnityEngine;

namespace Gui
{
    public class GuiSetProfile : GuiState
    {
        public GuiSetProfile()
            : base("GuiSetProfile")
        { }

        public override void Enter()
        {
            base.Enter();
        }

        protected override void OnFirstUpdate()
        {
            base.OnFirstUpdate();
            LoadGameDifficulty();
        }

        public override void Exit()
        {
            base.Exit();
        }

        /// <summary>
        /// Order matters here. The name is validated before any save exists. The difficulty is
        /// written only after the new save has been made current, so it lands in the new file
        /// rather than in the global one.
        /// </summary>
        public void TryCreateSave()
        {
            object saveName = null;

            //Get text entered in the TextInput
            List<GameObject> inputs = new List<GameObject>(GetTextInputs());
            // Every input whose name contains TypeName is read; if several match, the last
            // non-empty one wins. The name is lowercased, so typing Bob and bob yields the same
            // save.
            foreach (GameObject input in inputs)
            {
                if (input.name.Contains("TypeName"))
                {
                    tk2dUITextInput textInput = input.GetComponent<tk2dUITextInput>();
                    if (textInput != null && textInput.Text.Length > 0)
                    {
                        saveName = textInput.Text.ToLower();
                    }
                }
            }

            //Create the save if a name as been entered
            if (saveName != null)
            {
                // The duplicate check runs on the lowercased name.
                if (!m_SaveManager.ContainsSave(saveName))
                {
                    //Register the first empty player
                    for (int i = 0; i < 8; ++i)
                    {
                        string playerVar = "Player" + i;
                        string playerName = (string)m_SaveManager.GetValue(playerVar);

                        if (playerName == "NoPlayer")
                        {
                            m_SaveManager.SetValue(playerVar, saveName);
                            break;
                        }
                    }

                    //Create new save
                    JalbeVio.SaveFile save = new JalbeVio.SaveFile((string)saveName, JalbeVio.SaveFile.EOutputMode.Xml);
                    MelvoNia.Main.AddPatternEntries(save);
                    m_SaveManager.RegisterSave(saveName, save);
                    m_SaveManager.SetCurrentSave(saveName);
                    // Called after SetCurrentSave on the new save. It switches saves internally
                    // and leaves the new one current again.
                    SetGlobalSavesValuesToNewSave(saveName.ToString());
                    
                    //Write New save on disk
                    m_SaveManager.WriteSaves();
                    //Refresh the main Story Mode View
                    m_GuiFSM.ChangeMasterView(new StoryModeView(saveName));
                }
                else //Name already used
                {
                    JalbeVio.Logger.Log("Gui", "SaveName already used!");
                    m_GuiFSM.ActivateStateAsPopup(new GuiInformationPopup("NameAlreadyUsed", string.Empty), this);
                    return;
                }
            }
            else //No name entered
            {
                m_GuiFSM.ActivateStateAsPopup(new GuiInformationPopup("NoNameEntered", string.Empty), this);
                return;
            }
           
            //Init Save Difficulty Value
            MelvoNia.Constants.Game.EDifficulty difficulty = MelvoNia.Constants.Game.EDifficulty.Medium;
            if (m_ScreenPrefab != null && saveName != null)
            {
                //Look for scrolling list
                GameObject list = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, "ScrollingList_Difficulty");
                if (list != null && m_SaveManager.SetCurrentSave(saveName))
                {
                    ScrollingListScript scroll = list.GetComponent<ScrollingListScript>();
                    string[] splittedObjectName = scroll.MainItem.name.Split('_');
                    // The list item name is split on underscores and its second part is parsed as
                    // a difficulty name. Enum.Parse throws if that part is missing or is not a
                    // member.
                    difficulty = (MelvoNia.Constants.Game.EDifficulty)Enum.Parse(typeof(MelvoNia.Constants.Game.EDifficulty), splittedObjectName[1]);
                    m_SaveManager.SetValue("Difficulty", (int)difficulty);
                    m_SaveManager.WriteSaves();
                }
                
            }
        }

        /// <summary>
        /// Reads seven settings from the SolleriaGlobalParameters save and writes them into the new
        /// one. Each cast unboxes, so a stored value of another type throws. If the global save
        /// cannot be made current, nothing is copied, but the final call still makes the new save
        /// current.
        /// </summary>
        private void SetGlobalSavesValuesToNewSave(string newSaveName)
        {
            if (m_SaveManager.SetCurrentSave("SolleriaGlobalParameters"))
            {
                float generalVolume = (float)m_SaveManager.GetValue("GeneralVolume");
                float musicVolume = (float)m_SaveManager.GetValue("MusicVolume");
                float fxVolume = (float)m_SaveManager.GetValue("FxVolume");
                int lastFieldSelected = (int)m_SaveManager.GetValue("LastFieldSelected");
                bool modeTwoKeyboards = (bool)m_SaveManager.GetValue("ModeTwoKeyboards");
                bool postProcess = (bool)m_SaveManager.GetValue("PostProcess");
                string langage = (string)m_SaveManager.GetValue("Langage");

                m_SaveManager.SetCurrentSave(newSaveName);
                m_SaveManager.SetValue("GeneralVolume", generalVolume);
                m_SaveManager.SetValue("MusicVolume", musicVolume);
                m_SaveManager.SetValue("FxVolume", fxVolume);
                m_SaveManager.SetValue("LastFieldSelected", lastFieldSelected);
                m_SaveManager.SetValue("ModeTwoKeyboards", modeTwoKeyboards);
                m_SaveManager.SetValue("PostProcess", postProcess);
                m_SaveManager.SetValue("Langage", langage);

                //Write up global parameters
                m_SaveManager.WriteSaves();
            }
            m_SaveManager.SetCurrentSave(newSaveName);
        }

        /// <summary>
        /// Runs once on the first update and puts every list named ScrollingList_Difficulty back on
        /// item 0, whatever was shown before.
        /// </summary>
        private void LoadGameDifficulty()
        {
            //Look for scrolling lists
            List<GameObject> lists = new List<GameObject>(GetScrollLists());
            foreach (GameObject go in lists)
            {
                if (go.name == "ScrollingList_Difficulty")
                {
                    ScrollingListScript scroll = go.GetComponent<ScrollingListScript>();
                    if (scroll != null)
                    {
                        int index = 0;

                        scroll.InstantChangeMainItem(index);
                    }
                }
            }
        }

        public override bool ValidParameters()
        {
            return base.ValidParameters();
        }   
    }
}
