/*
 * Popup for choosing the team spirit, stored as a single TeamSpirit value in the current save.
 * Enter finds the ScrollingList_Spirit list, localizes its title, marks locked items, selects the
 * saved item and records its name. ValidParameters saves the chosen item only when it is unlocked.
 * RestoreInitialParameters moves the list off a locked item back to the one shown on entry, and
 * stays registered as a callback from Enter until Exit.
 */
using System;
using System.Collections;
using static MelvoNia.Constants.Game;
using UnityEngine;

namespace Gui
{
    public class GuiTeamCustomSpirit : GuiPopupBase
    {
        private int m_SpecialValue;
        private ScrollingListScript m_SpecialScrollList;
        private string m_SpecialInitName;

        public GuiTeamCustomSpirit()
            : base("GuiTeamCustomSpirit")
        { }

        public override void Enter()
        {
            base.Enter();

            GameObject listSpecial = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, "ScrollingList_Spirit");
            if (listSpecial != null)
            {
                m_SpecialScrollList = listSpecial.GetComponent<ScrollingListScript>();
            }

            // m_SpecialScrollList is dereferenced without a check, so the prefab must contain
            // ScrollingList_Spirit.
            GameObject specialText = JalbeVio.Finder.FindGameObject(m_SpecialScrollList.gameObject, "ButtonText");
            if (specialText != null)
            {
                tk2dTextMesh titleTextMesh = specialText.GetComponent<tk2dTextMesh>();
                if (titleTextMesh != null)
                {
                    SetText(titleTextMesh, JalbeVio.Localization.GetLocalizedText("TeamSpirit"));
                }
            }

            InitScrollLists();
            //Init List Scroll with save value
            m_SpecialValue = (int)m_SaveManager.GetValue("TeamSpirit");

            m_SpecialScrollList.InstantChangeMainItem(m_SpecialValue);
            m_SpecialScrollList.ReorganizeLockedItems();
            // Captured after reorganizing, so it names the item actually shown on entry.
            m_SpecialInitName = m_SpecialScrollList.MainItem.name;

            m_ValidParameterCallback += RestoreInitialParameters;
        }

        protected override void OnFirstUpdate()
        {
            base.OnFirstUpdate();
        }

        protected override void ShowScreen()
        {
            base.ShowScreen();
            if (m_PreviousState != null)
            {
                m_PreviousState.ForceShow();
            }
        }

        public override void Exit()
        {
            base.Exit();
            m_ValidParameterCallback -= RestoreInitialParameters;
        }

        public override void OnDelete()
        {
            base.OnDelete();
        }

        public override void Update()
        {
            base.Update();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
        }

        public override void LateUpdate()
        {
            base.LateUpdate();
        }

        /// <summary>
        /// Rebuilds the target from the second and third underscore parts of the entry name, so an
        /// item named a_b_c is restored by the name b_c. It acts only when the current item shows
        /// its lock sprite.
        /// </summary>
        protected void RestoreInitialParameters()
        {
            Transform lockSprite = m_SpecialScrollList.MainItem.transform.FindChild("LockSprite");
            if (lockSprite != null && lockSprite.renderer.enabled)
            {
                char[] splitter = { '_' };
                string[] splitInitialName = m_SpecialInitName.Split(splitter);
                m_SpecialScrollList.InstantChangeMainItem(splitInitialName[1] + "_" + splitInitialName[2]);
            }
        }

        protected override IEnumerator ShowMe(Vector3 defaultScale, float startScale, float endScale)
        {
            m_ScreenPrefab.transform.localScale = defaultScale * endScale;
            OnShowEnd();
            yield return null;
        }

        public override void SetCurrentNavigableItemSelectedAs(GameObject buttonSelected)
        {
            base.SetCurrentNavigableItemSelectedAs(buttonSelected);
        }
        
        protected override void ReplaceScreenElementsToRatio()
        { }

        /// <summary>
        /// Saves nothing and returns true when no button is current. Otherwise it saves the spirit
        /// only for an unlocked item, parsing the last underscore part case-insensitively as an
        /// ESpirit, then writes the saves.
        /// </summary>
        public override bool ValidParameters()
        {
            bool ret = true;
            if (m_GuiFSM.CurrentButton != null)
            {
                ret = base.ValidParameters();

                char[] splitter = { '_' };
                //Special
                Transform lockSprite = m_SpecialScrollList.MainItem.transform.FindChild("LockSprite");
                if (lockSprite != null && !lockSprite.renderer.enabled)
                {
                    string[] splitObjectName = m_SpecialScrollList.MainItem.name.Split(splitter);
                    string playerName = splitObjectName[splitObjectName.Length - 1];
                    
                    MelvoNia.Constants.Game.ESpirit specialEnum = (MelvoNia.Constants.Game.ESpirit)Enum.Parse(typeof(MelvoNia.Constants.Game.ESpirit), playerName, true);
                    
                    m_SaveManager.SetValue("TeamSpirit", (int)specialEnum);
                }


                m_SaveManager.WriteSaves();
            }
            return ret;
        }

        public void InitScrollLists()
        {
            Transform texts = m_SpecialScrollList.transform.FindChild("ItemsToScroll");
            if (texts != null)
            {
                foreach (Transform t in texts.transform)
                {
                    char[] splitter = { '_' };
                    string[] splitObjectName = t.name.Split(splitter);
                    // The second underscore part is parsed case-sensitively as an ETeam to query
                    // the lock table; an item name with only one part throws.
                    string playerName = splitObjectName[1];

                    MelvoNia.Constants.Game.ETeam spirit = (MelvoNia.Constants.Game.ETeam)Enum.Parse(typeof(MelvoNia.Constants.Game.ETeam), playerName);
                    bool activated = true;
                    // Only the locked result matters here; the initial true in activated is
                    // overwritten by the out call.
                    bool locked = m_LockTableManager.IsSpiritLocked(spirit, out activated);
                    if (locked)
                    {
                        Transform lockSprite = t.FindChild("LockSprite");
                        if (lockSprite != null)
                        {
                            lockSprite.renderer.enabled = true;
                        }
                    }
                }
            }
        }
    }
}
