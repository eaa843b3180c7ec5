/*
 * Popup that lets the player pick a dribble and a special skill for one player of the team. That
 * player is identified by the number before the first underscore in the name of the button that
 * opened it. Enter finds both scrolling lists, localizes their titles and item texts, marks the
 * items the lock table reports as locked, and selects the items stored under Dribble<id> and
 * Special<id>. ValidParameters saves the chosen items only when they are unlocked.
 * RestoreInitialParameters moves a list off a locked item back to the one shown on entry, and
 * stays registered as a callback from Enter until Exit.
 */
using System;
using System.Collections;
using static MelvoNia.Constants.Game;
using UnityEngine;

namespace Gui
{
    public class GuiTeamCustomDribbleAndSpecial : GuiPopupBase
    {
        /// <summary>
        /// Unlike the saved values, these hold list indices, one below the stored enum value.
        /// </summary>
        private int m_DribbleValue;
        private ScrollingListScript m_DribbleScrollList;
        private int m_SpecialValue;
        private ScrollingListScript m_SpecialScrollList;
        /// <summary>
        /// Names of the items selected on entry; RestoreInitialParameters uses their second
        /// underscore part to return to them.
        /// </summary>
        private string m_DribbleInitName;
        private string m_SpecialInitName;
        private int m_PlayerID;

        public GuiTeamCustomDribbleAndSpecial()
            : base("GuiTeamCustomDribbleAndSpecial")
        { }

        public override void Enter()
        {
            char[] splitter = { '_' };
            // A button named like 3_Something gives player ID 3; int.Parse throws if the first
            // part is not a number.
            string[] splitCurrentButtonName = m_GuiFSM.CurrentButton.name.Split(splitter);
            m_PlayerID = int.Parse(splitCurrentButtonName[0]);

            base.Enter();

            GameObject listSpecial = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, "ScrollingList_Special");
            if (listSpecial != null)
            {
                m_SpecialScrollList = listSpecial.GetComponent<ScrollingListScript>();
            }

            GameObject listDribble = JalbeVio.Finder.FindGameObject(m_ScreenPrefab, "ScrollingList_Dribble");
            if (listDribble != null)
            {
                m_DribbleScrollList = listDribble.GetComponent<ScrollingListScript>();
            }

            // Both lists are used without a null check from here on, so the screen prefab must
            // contain ScrollingList_Special and ScrollingList_Dribble.
            GameObject specialText = JalbeVio.Finder.FindGameObject(m_SpecialScrollList.gameObject, "ButtonText");
            if (specialText != null)
            {
                tk2dTextMesh titleTextMesh = specialText.GetComponent<tk2dTextMesh>();
                if (titleTextMesh != null)
                {
                    SetText(titleTextMesh, JalbeVio.Localization.GetLocalizedText("Special"));
                }
            }
            
            GameObject dribbleText = JalbeVio.Finder.FindGameObject(m_DribbleScrollList.gameObject, "ButtonText");
            if (dribbleText != null)
            {
                tk2dTextMesh titleTextMesh = dribbleText.GetComponent<tk2dTextMesh>();
                if (titleTextMesh != null)
                {
                    SetText(titleTextMesh, JalbeVio.Localization.GetLocalizedText("Dribble"));
                }
            }

            // Must run after both lists are found, since it dereferences them. It also enables the
            // lock sprites before the selection and the ReorganizeLockedItems calls below.
            InitScrollLists();

            //Init List Scroll with save value
            m_SpecialValue = (int)m_SaveManager.GetValue("Special" + m_PlayerID) - 1;
            m_DribbleValue = (int)m_SaveManager.GetValue("Dribble" + m_PlayerID) - 1;

            m_SpecialScrollList.InstantChangeMainItem(m_SpecialValue);
            m_DribbleScrollList.InstantChangeMainItem(m_DribbleValue);
            m_DribbleScrollList.ReorganizeLockedItems();
            m_SpecialScrollList.ReorganizeLockedItems();

            // Captured after the lists are positioned and reorganized, so they record the item
            // actually shown on entry.
            m_DribbleInitName = m_DribbleScrollList.MainItem.name;
            m_SpecialInitName = m_SpecialScrollList.MainItem.name; 

            // Registered once per Enter. Exit removes it, so opening the popup repeatedly does not
            // stack handlers.
            m_ValidParameterCallback += RestoreInitialParameters;
        }

        protected override void OnFirstUpdate()
        {
            base.OnFirstUpdate();
        }

        protected override void ShowScreen()
        {
            base.ShowScreen();
            // Keeps the screen behind this popup visible while the popup is shown.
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

        public override void SetCurrentNavigableItemSelectedAs(GameObject buttonSelected)
        {
            base.SetCurrentNavigableItemSelectedAs(buttonSelected);
        }
        
        protected override void ReplaceScreenElementsToRatio()
        { }
        
        /// <summary>
        /// Skips the scale animation. The screen is set straight to its end scale, and OnShowEnd is
        /// called before the single yield.
        /// </summary>
        protected override IEnumerator ShowMe(Vector3 defaultScale, float startScale, float endScale)
        {
            m_ScreenPrefab.transform.localScale = defaultScale * endScale;
            OnShowEnd();
            yield return null;
        }

        /// <summary>
        /// For each list, if the current item shows its lock sprite, the list jumps back to the
        /// item named by the second underscore part of the name captured in Enter. Unlocked
        /// selections are left as they are.
        /// </summary>
        protected void RestoreInitialParameters()
        {
            Transform lockSprite = m_SpecialScrollList.MainItem.transform.FindChild("LockSprite");
            if (lockSprite != null && lockSprite.renderer.enabled)
            {
                char[] splitter = { '_' };
                string[] splitInitialName = m_SpecialInitName.Split(splitter);
                m_SpecialScrollList.InstantChangeMainItem(splitInitialName[1]);
            }

            lockSprite = m_DribbleScrollList.MainItem.transform.FindChild("LockSprite");
            if (lockSprite != null && lockSprite.renderer.enabled)
            {
                char[] splitter = { '_' };
                string[] splitInitialName = m_DribbleInitName.Split(splitter);
                m_DribbleScrollList.InstantChangeMainItem(splitInitialName[1]);
            }
        }

        /// <summary>
        /// Returns true without saving when no button is current. Otherwise the base result is
        /// returned, and each list's item is saved only if its lock sprite exists and is hidden, so
        /// an item without a LockSprite child is never saved. WriteSaves runs even if neither value
        /// changed.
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
                    // The enum name is the last underscore part minus its first four characters,
                    // parsed case-insensitively. For a last part abcdRed, Red is parsed. Substring
                    // throws if that part is shorter than four characters.
                    string playerName = splitObjectName[splitObjectName.Length - 1];
                    playerName = playerName.Substring(4, playerName.Length - 4);
                    
                    MelvoNia.Constants.Game.ETeam specialEnum = (MelvoNia.Constants.Game.ETeam)Enum.Parse(typeof(MelvoNia.Constants.Game.ETeam), playerName, true);
                    
                    // Stores the enum value itself, which Enter later turns into an index by
                    // subtracting one.
                    m_SaveManager.SetValue("Special" + m_PlayerID, (int)specialEnum);
                }

                //Dribble
                lockSprite = m_DribbleScrollList.MainItem.transform.FindChild("LockSprite");
                if (lockSprite != null && !lockSprite.renderer.enabled)
                {
                    string[] splitObjectName = m_DribbleScrollList.MainItem.name.Split(splitter);
                    string playerName = splitObjectName[splitObjectName.Length - 1];
                    playerName = playerName.Substring(4, playerName.Length - 4);

                    MelvoNia.Constants.Game.ETeam dribbleEnum = (MelvoNia.Constants.Game.ETeam)Enum.Parse(typeof(MelvoNia.Constants.Game.ETeam), playerName, true);
                    m_SaveManager.SetValue("Dribble" + m_PlayerID, (int)dribbleEnum);
                }

                m_SaveManager.WriteSaves();
            }
            return ret;
        }
        /// <summary>
        /// Gives every item of both lists its localized text, using the key prefix Dribble_ or
        /// SpecialSkill_. It also enables the lock sprite of each item the lock table reports as
        /// locked. The enum parse here is case-sensitive, unlike the one in ValidParameters.
        /// Nothing is unlocked here: a sprite that is already enabled stays on.
        /// </summary>
        public void InitScrollLists()
        {
            Transform texts = m_DribbleScrollList.transform.FindChild("ItemsToScroll");

            //Dribble
            if (texts != null)
            {
                foreach (Transform t in texts.transform)
                {
                    //Init dribble Text
                    char[] splitter = { '_' };
                    string[] splitObjectName = t.name.Split(splitter);
                    string playerName = splitObjectName[splitObjectName.Length - 1];
                    playerName = playerName.Substring(4, playerName.Length - 4);

                    tk2dTextMesh tk2dtext = t.GetComponent<tk2dTextMesh>();
                    tk2dtext.text = JalbeVio.Localization.GetLocalizedText("Dribble_" + playerName);
                    // maxChars is set to the exact text length so the whole localized string fits
                    // the mesh.
                    tk2dtext.maxChars = tk2dtext.text.Length;
                    tk2dtext.Commit();

                    MelvoNia.Constants.Game.ETeam dribbleEnum = (MelvoNia.Constants.Game.ETeam)Enum.Parse(typeof(MelvoNia.Constants.Game.ETeam), playerName);
                    
                    bool activated = false;
                    // Only the returned locked flag is used; activated is ignored.
                    bool locked = m_LockTableManager.IsDribbleLocked(dribbleEnum, out activated);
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
            //Special
            texts = m_SpecialScrollList.transform.FindChild("ItemsToScroll");
            if (texts != null)
            {
                foreach (Transform t in texts.transform)
                {
                    //Init special Text
                    char[] splitter = { '_' };
                    string[] splitObjectName = t.name.Split(splitter);
                    string playerName = splitObjectName[splitObjectName.Length - 1];
                    playerName = playerName.Substring(4, playerName.Length - 4);

                    tk2dTextMesh tk2dtext = t.GetComponent<tk2dTextMesh>();
                    tk2dtext.text = JalbeVio.Localization.GetLocalizedText("SpecialSkill_" + playerName);
                    tk2dtext.maxChars = tk2dtext.text.Length;
                    tk2dtext.Commit();

                    MelvoNia.Constants.Game.ETeam specialEnum = (MelvoNia.Constants.Game.ETeam)Enum.Parse(typeof(MelvoNia.Constants.Game.ETeam), playerName);

                    bool activated = false;
                    bool locked = m_LockTableManager.IsSpecialSkillLocked(specialEnum, out activated);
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
