/*
 * Holds the sound settings screen: volume sliders whose object names carry a save key after the
 * first underscore. Values are read from the save into m_SlidersValue on load. While a slider
 * moves, every slider's value is cached and pushed to the music manager at once. Confirming
 * reapplies each cached key from the save and closes the state.
 */
using JalbeVio;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using MelvoNia;
using Sports;

namespace Gui
{
    public class GuiSoundParameters : GuiState
    {
        #region Attributes
        #endregion

        /// <summary>
        /// Maps each slider's save key to its latest value: a slider named X_MusicVolume maps to
        /// MusicVolume.
        /// </summary>
        private System.Collections.Hashtable m_SlidersValue = new System.Collections.Hashtable();

        #region Constructeurs
        public GuiSoundParameters()
            : base("GuiSoundParameters")
        {
        }
        #endregion

        protected override void LoadItemsFromSave()
        {
            List<GameObject> sliders = new List<GameObject>(GetSliders());
            foreach (GameObject obj in sliders)
            {
                string[] splitter = ((UnityEngine.GameObject)(obj)).name.Split(new char[] { '_' });
                MenuScrollbar scroll = obj.GetComponent<MenuScrollbar>();
                if (scroll != null)
                {
                    string id = (splitter.Length > 1) ? splitter[1] : splitter[0];

                    // The save value must be a boxed float or the cast throws. Hashtable.Add
                    // throws when the key is already present, so slider keys must differ.
                    float currentSoundValue = (float)m_SaveManager.GetValue(id);
                    m_SlidersValue.Add(id, currentSoundValue);
                }
            }
        }

        #region Validation/Back/Forward
        public override bool ValidParameters()
        {
            bool res = base.ValidParameters();
            if (res)
            {
                // Slider positions are saved only when the base validation succeeds; the base
                // result is returned unchanged.
                SaveSlidersPos();
            }

            return res;
        }
        public override void ConfirmFunction()
        {
            base.ConfirmFunction();

            // Applies the value stored in the save for each known key, not the cached slider
            // value.
            foreach (String key in m_SlidersValue.Keys)
            {
                m_MusicManager.SetSoundParameter(key, (float)m_SaveManager.GetValue(key));
            }
            m_GuiFSM.DeactiveCurrentState(false);
        }
        public override bool StateValuesModified()
        {
            // Sliders are read from the state machine's current state when this one is in the
            // foreground, and from this state otherwise.
            GuiState currentState = IsForeGround ? m_GuiFSM.GetCurrentState() : this;
            if (currentState != null)
            {
                List<GameObject> sliders = new List<GameObject>(currentState.GetSliders());

                foreach (GameObject obj in sliders)
                {
                    string[] splitter = ((UnityEngine.GameObject)(obj)).name.Split(new char[] { '_' });
                    MenuScrollbar scroll = obj.GetComponent<MenuScrollbar>();
                    if (scroll != null)
                    {
                        System.String idName = m_GuiFSM.CurrentButton.name;
                        idName = (splitter.Length > 1) ? splitter[1] : splitter[0];

                        float currentSoundValue = (float)m_SaveManager.GetValue(idName);
                        // Any slider whose value differs from the saved one makes the state count
                        // as modified, using exact float comparison.
                        if (currentSoundValue != scroll.Value)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        #endregion

        #region CallBacks
        protected override void GuiState_ScrollBar_OnScroll(MenuScrollbar scrollbar)
        {
            GuiState currentState = IsForeGround ? m_GuiFSM.GetCurrentState() : this;
            if (currentState != null)
            {
                List<GameObject> sliders = new List<GameObject>(currentState.GetSliders());

                foreach (GameObject obj in sliders)
                {
                    string[] splitter = ((UnityEngine.GameObject)(obj)).name.Split(new char[] { '_' });
                    MenuScrollbar scroll = obj.GetComponent<MenuScrollbar>();
                    if (scroll != null)
                    {
                        System.String idName = m_GuiFSM.CurrentButton.name;
                        idName = (splitter.Length > 1) ? splitter[1] : splitter[0];

                        // Every slider is recorded and sent to the music manager, not only the one
                        // passed in.
                        m_SlidersValue[idName] = scroll.Value;
                        m_MusicManager.SetSoundParameter(idName, scroll.Value);
                    }
                }
            }
            else
            {
                Logger.Log("Warning", "GuiState(" + m_Name + ").SaveSliderPos(): noState");
            }
        }
        #endregion

    }



}
