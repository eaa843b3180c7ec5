/*
 * Runs a stack of GUI overlay states, such as popups, headers and footers, on top of a separate
 * view state machine that holds the current full screen. Each frame it updates every state that
 * asks to be updated and, in Update, clears the whole set once none does. Activating a state
 * pushes the other screens back on z, disables their buttons and records which state to return to;
 * deactivating reverses that shift and reactivates the recorded previous state. States are found
 * by Name, so a name is unique within the set, and most methods read ViewFSM.CurrentState, so
 * ViewFSM must be assigned before they run.
 */
namespace Gui
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using JalbeVio;
    using JalbeVio.FSM;

    public class GuiFSM : FiniteStateBehaviour
    {
        /// <summary>
        /// Master view state machine; its CurrentState is cast to Sports.View.GuiView in several
        /// places and must be assigned before those paths run.
        /// </summary>
        private Sports.View.ViewFSM m_ViewFSM;
        /// <summary>
        /// Set when at least one state was updated this frame; when Update finishes a pass with it
        /// false, every state is cleared.
        /// </summary>
        private bool m_ShouldUpdate;

        private UnityEngine.GameObject m_CurrentButtonSelected;
        /// <summary>
        /// Header state created in Initialize; the header helpers cast it to HeaderBase.
        /// </summary>
        private GuiState m_Header;
        /// <summary>
        /// Most recent non-foreground state that was activated; GetCurrentState returns it only
        /// while it is still active.
        /// </summary>
        private GuiState m_LastCurrentState;
        private Vector3 m_UpperStatePosition = Vector3.zero;
        private GuiManager m_GuiManager;

        /// <summary>
        /// Latch for the key cheat, so that holding the keys down fires it once per press rather
        /// than on every frame.
        /// </summary>
        private bool m_CanUseCheat = true;

        public override void Initialize()
        {
            base.Initialize();

            m_Header = new HeaderBase(string.Empty);

            // Fills m_GuiManager, which the sound calls below use.
            Singleton<GuiManager>.GetInstance(ref m_GuiManager);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (this.States.Count != 0)
            {
                int count = this.States.Count;
                GuiState lastUpdatedState = null;
                m_ShouldUpdate = false;                
                // Iterates over a copy so that a state changing the set during its own update does
                // not break the enumeration of the live list.
                LinkedList<FSBState> states = new LinkedList<FSBState>(this.States);
                try
                {
                    foreach (GuiState state in states)
                    {
                        if (state.ShouldUpdate)
                        {
                            state.FixedUpdate();
                            m_ShouldUpdate = true;
                            lastUpdatedState = state;
                        }
                    }
                }
                catch
                {
                    // Forced true so that a failed pass does not count as idle and trigger the
                    // clear in Update.
                    m_ShouldUpdate = true;
                    Logger.Log("Gui", "FSM.FixedUpdate FAIL, did you skip some view? - states stack probably modified - initStateCount = " + count + " & actual = " + this.States.Count +
                               "  lastUpdatedState:" + lastUpdatedState);
                }
            }
        }

        public override void Update()
        {
            if (this.States.Count != 0)
            {
                int count = this.States.Count;
                GuiState lastUpdatedState = null;
                m_ShouldUpdate = false;
                LinkedList<FSBState> states = new LinkedList<FSBState>(this.States);
                try
                {
                    foreach (GuiState state in states)
                    {
                        if (state.ShouldUpdate)
                        {
                            state.Update();
                            m_ShouldUpdate = true;
                            lastUpdatedState = state;
                        }
                    }
                }
                catch
                {
                    m_ShouldUpdate = true;
                    Logger.Log("Gui", "FSM.Update FAIL, did you skip some view? - states stack probably modified - initStateCount = " + count + " & actual = " + this.States.Count +
                               "  lastUpdatedState:" + lastUpdatedState);
                }
            }

            // No state asked to update this frame, so the set is reset; preloaded states survive
            // the reset (see ClearAllStates).
            if (!m_ShouldUpdate)
            {
                this.ClearAllStates();
            }

            // CHEAT
            if (Input.GetKey(KeyCode.F2) && Input.GetKey(KeyCode.F5) && Input.GetKey(KeyCode.F8))
            {
                if (m_CanUseCheat)
                {
                    m_CanUseCheat = false;

                    if (ViewFSM.CurrentState.GetType() == typeof (MelvoNia.View.Game))
                    {
                        // A null current state also covers TempForceEndMatch itself, since it may
                        // not be the tracked current state.
                        if (GetCurrentState() == null || GetCurrentState().GetType() == typeof(TempForceEndMatch))
                        {
                            if (IsStateActive("TempForceEndMatch"))
                            {
                                DeactiveCurrentState();

                                MelvoNia.Main.ShowCursor(false);
                            }
                            else
                            {
                                ActivateState(new TempForceEndMatch());

                                MelvoNia.Main.ShowCursor(false);
                            }
                        }
                    }
                }
            }
            else
            {
                m_CanUseCheat = true;
            }
        }

        public override void ChangeState(FSBState newState, bool doesClearStack)
        {
            // The cast and the activation share one try block, so an exception thrown inside
            // ActivateState is logged with the same message.
            try
            {
                this.ActivateState((GuiState)newState, doesClearStack);
            }
            catch
            {
                Logger.Log("Gui", "Trying to change for other than GuiState");
            }
        }

        public override void ChangeState(FSBState newState)
        {
            // Leaves the stack in place, with no ExitAllStates first.
            this.ChangeState(newState, false);
        }

        public void AddState(GuiState guiState)
        {
            // A state whose Name is already registered is ignored, even if it is a different
            // instance.
            if (this.GetState(guiState.Name) == null)
            {
                this.States.AddLast(guiState);
            }

            return;
        }

        public void PreLoadState(GuiState guiState)
        {
            GuiState state = this.GetState(guiState.Name);

            if (state == null)
            {
                this.AddState(guiState);
            }

            // The state is registered by now, so PreLoad runs on the passed instance even when an
            // earlier instance with the same name is the one stored.
            state = this.GetState(guiState.Name);

            if (state != null)
            {
                guiState.PreLoad();
            }
        }

        public void RemoveState(GuiState guiState)
        {
            if (guiState != null)
            {
                this.RemoveState(guiState.Name);
            }
        }

        public void RemoveState(string name)
        {
            GuiState state = this.GetState(name);

            if (state != null)
            {
                // Exit runs first so a state never leaves the set while still entered.
                if (state.IsIn)
                {
                    state.Exit();
                }

                this.States.Remove(state);                
            }
        }

        /// <summary>
        /// Returns the first match in list order, or null when there is none, including on an empty
        /// set.
        /// </summary>
        public GuiState GetState(string name)
        {
            if (this.States.Count > 0)
            {
                LinkedList<FSBState> states = new LinkedList<FSBState>(this.States);

                foreach (GuiState state in states)
                {
                    if (state.Name == name)
                    {
                        return state;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Matches the given type or any subtype, so asking for a base class returns the first
        /// state derived from it.
        /// </summary>
        public GuiState GetState(System.Type guiType)
        {
            if (this.States.Count > 0)
            {
                LinkedList<FSBState> states = new LinkedList<FSBState>(this.States);
                foreach (GuiState state in states)
                {
                    if (guiType.IsAssignableFrom(state.GetType()))
                    {
                        return state;
                    }
                }
            }

            return null;
        }

        public bool IsStateActive(string name)
        {
            if (this.States.Count > 0)
            {
                LinkedList<FSBState> states = new LinkedList<FSBState>(this.States);

                foreach (GuiState state in states)
                {
                    // Both checks are needed because a state can stay registered after it stops
                    // being active.
                    if (state.Name == name && state.IsActive)
                    {                        
                        return true;
                    }
                }
            }

            return false;
        }

        public bool ActivateState(GuiState guiState)
        {
            return ActivateState(guiState, false);
        }

        /// <summary>
        /// When clearing, states are exited but stay registered. If another instance with the same
        /// name is already registered, that stored instance is the one activated, not guiState.
        /// Sound plays by default through the name overload.
        /// </summary>
        public bool ActivateState(GuiState guiState, bool doesClearStack)
        {
            if (doesClearStack)
            {
                ExitAllStates();
            }

            GuiState state = this.GetState(guiState.Name);

            if (state == null)
            {
                this.AddState(guiState);
            }

            return this.ActivateState(guiState.Name);
        }

        public bool ActivateState(GuiState guiState, bool doesClearStack, bool playSound)
        {
            if (doesClearStack)
            {
                ExitAllStates();
            }

            GuiState state = this.GetState(guiState.Name);

            if (state == null)
            {
                this.AddState(guiState);
            }

            return this.ActivateState(guiState.Name, playSound);
        }

        /// <summary>
        /// Like ActivateStateAsPopup, but renames the state first so it can be shown next to an
        /// existing copy of itself.
        /// </summary>
        public void ActivateStateAsDuplicatedPopup(GuiState guiState, GuiState previousState, string addOnName)
        {
            if (ActiveDuplicatedState(guiState, addOnName))
            {
                if (previousState != null)
                {
                    previousState.ForceShow();
                }
                else
                {
                    ((Sports.View.GuiView)this.ViewFSM.CurrentState).ForceShow();
                }
            }
        }

        public void ActivateStateAsPopup(GuiState guiState, GuiState previousState)
        {
            if (this.ActivateState(guiState))
            {
                if (previousState != null)
                {
                    previousState.ForceShow();
                }
                else
                {
                    ((Sports.View.GuiView)this.ViewFSM.CurrentState).ForceShow();
                }
            }
        }

        /// <summary>
        /// Counts states whose Name contains this state's Name as a substring, then renames it. For
        /// example, with "Msg" and "Msg_1_a" registered, activating "Msg" with addOnName "b" gives
        /// 2 matches and the name "Msg_2_b". With no match, the name stays as it is.
        /// </summary>
        public bool ActiveDuplicatedState(GuiState state, string addOnName)
        {
            int duplicates = 0;

            LinkedList<FSBState> states = new LinkedList<FSBState>(this.States);

            foreach (GuiState guiState in states)
            {
                if (guiState.Name.Contains(state.Name))
                {
                    duplicates++;                    
                }
            }

            if (duplicates != 0)
            {
                // This changes the caller's object, so the new name persists after the call.
                state.Name += "_" + duplicates + "_" + addOnName;
            }

            return this.ActivateState(state);
        }

        public bool ActivateState(string name)
        {
            return ActivateState(name, true);
        }

        /// <summary>
        /// Core activation. It returns false and logs when the name is unknown or the state is
        /// already active. Otherwise it marks the state active, enters it if needed, and pushes
        /// every other screen back by 2 on z. Foreground states, such as headers, stay active
        /// beside others. A non-foreground state becomes the tracked current state and deactivates
        /// the non-foreground states under it.
        /// </summary>
        public bool ActivateState(string name, bool playSound)
        {
            GuiState state = this.GetState(name);

            if (state != null)
            {
                if (!state.IsActive)
                {
                    if (!state.IsForeGround)
                    {
                        // Links a preloaded state back to the last current one, but not when that
                        // would make two states point at each other, and not when the last one is
                        // a popup.
                        if (state.IsPreloaded && m_LastCurrentState != null && m_LastCurrentState.PreviousState != state && !typeof(GuiPopupBase).IsAssignableFrom(m_LastCurrentState.GetType()))
                        {
                            state.PreviousState = m_LastCurrentState;
                        }
                        
                        m_LastCurrentState = state;
                    }

                    state.IsActive = true;
                    state.SetEnableButtons(true);

                    if (!state.IsIn)
                    {
                        if (!state.IsForeGround && playSound)
                        {
                            m_GuiManager.PlaySound(GuiAudio.EMenuSounds.Select);
                        }

                        state.Enter();
                    }

                    // This compares the direct base type exactly, so a view deriving from GuiView
                    // through a further subclass skips the button disabling and background shift.
                    Type viewFSMBaseType = ViewFSM.CurrentState != null ? ViewFSM.CurrentState.GetType().BaseType : null;
                    if (!state.IsForeGround && ViewFSM.CurrentState != null && viewFSMBaseType == typeof(Sports.View.GuiView))
                    {
                        Sports.View.GuiView view = (Sports.View.GuiView)this.ViewFSM.CurrentState;

                        view.SetEnableButtons(false);

                        if (view.BackGround != null)
                        {
                            // Each activation adds 2 on z, and DeactiveCurrentState subtracts it
                            // again; opening two overlays leaves the background 4 above its start.
                            view.BackGround.transform.position += new Vector3(0, 0, 2);
                        }
                    }

                    LinkedList<FSBState> states = new LinkedList<FSBState>(this.States);
                    foreach (GuiState guiState in states)
                    {
                        if (guiState.Name != name && guiState.ScreenPrefab != null)
                        {
                            // Activating a foreground state shifts every other screen; a
                            // non-foreground one shifts only the other non-foreground screens, so
                            // foreground overlays keep their z.
                            if(state.IsForeGround || !guiState.IsForeGround)
                            { 
                                guiState.ScreenPrefab.transform.position += new Vector3(0, 0, 2);
                            }

                            if (!state.IsForeGround)
                            {
                                // A popup leaves the buttons of the screens below it enabled.
                                if (!state.m_IsPopup)
                                {
                                    guiState.SetEnableButtons(false);
                                }

                                if (!guiState.IsForeGround && guiState.IsActive)
                                {
                                    // If several such states are active, the last one in list
                                    // order ends up as PreviousState, replacing any link set
                                    // above.
                                    state.PreviousState = guiState;
                                }

                                if (!guiState.IsForeGround)
                                {
                                    guiState.IsActive = false;
                                }
                            }
                        }
                    }

                    return true;
                }
                else
                {
                    Logger.Log("Gui", "Trying to active still activated GuiState:" + state.Name);
                }
            }
            else
            {
                Logger.Log("Gui", "Trying to active (by stringName) inexistant GuiState:" + name);
            }

            return false;
        }

        public void DeactiveCurrentState()
        {
            DeactiveCurrentState(true);
        }

        /// <summary>
        /// Closes the tracked current state, returning to its PreviousState when it has one and
        /// otherwise handing focus back to the master view. The z shifts undo those made by
        /// ActivateState. Nothing happens except a log entry when there is no current state or it
        /// is a foreground one.
        /// </summary>
        public void DeactiveCurrentState(bool playSound)
        {
            GuiState state = this.GetCurrentState();

            Type viewFSMBaseType = null;

            if (state != null && !state.IsForeGround)
            {
                if (playSound)
                {
                    m_GuiManager.PlaySound(GuiAudio.EMenuSounds.Cancel);
                }

                state.SetEnableButtons(false);
                state.Exit();

                float displaceBackOnZ = -2;
                GuiState stateToShow = null;

                if (state.PreviousState != null)
                {
                    // Reactivation goes through ActivateState, which itself pushes the other
                    // screens and the background +2. This is why the offsets below are doubled
                    // when stateToShow is set.
                    ActivateState(state.PreviousState);
                    state.PreviousState.ForceShow();
                    state.PreviousState.EnableAllowedControllers();

                    DeleteCurrentButton();
                    state.PreviousState.SetCurrentNavigableItemSelected();

                    stateToShow = state.PreviousState;

                    // The link is cleared so the same return cannot be replayed later.
                    state.PreviousState = null;
                }
                else
                {
                    if (ViewFSM.CurrentState != null)
                    {
                        viewFSMBaseType = ViewFSM.CurrentState.GetType().BaseType;

                        if (viewFSMBaseType == typeof(Sports.View.GuiView))
                        {
                            // Only when no overlay remains current does the header show the view's
                            // localized name and the view get its buttons back.
                            if (GetCurrentState() == null || GetCurrentState().IsForeGround)
                            {
                                SetHeaderTitle(Localization.GetLocalizedText(((FSMState)ViewFSM.CurrentState).TypeNameClean));

                                ((Sports.View.GuiView)ViewFSM.CurrentState).SetEnableButtons(true);
                            }
                        }
                    }

                    if (ViewFSM.CurrentState != null && viewFSMBaseType == typeof(Sports.View.GuiView))
                    {
                        ((Sports.View.GuiView)ViewFSM.CurrentState).SetCurrentButtonSelected();
                    }
                }

                if (ViewFSM.CurrentState != null && typeof(Sports.View.GuiView).IsAssignableFrom(ViewFSM.CurrentState.GetType()))
                {
                    Sports.View.GuiView view = (Sports.View.GuiView)ViewFSM.CurrentState;

                    if (view.BackGround != null)
                    {

                        // The background is -4 with a previous state, balancing the +2 of that
                        // reactivation. For example, after two overlays the background sits at 4;
                        // closing one moves it to 6 and then 2, matching one overlay open.
                        if (stateToShow == null)
                        {
                            view.BackGround.transform.position += new Vector3(0, 0, displaceBackOnZ);
                        }
                        else
                        {
                            view.BackGround.transform.position += new Vector3(0, 0, displaceBackOnZ * 2);
                        }
                    }
                }

                LinkedList<FSBState> states = new LinkedList<FSBState>(this.States);
                foreach (GuiState guiState in states)
                {
                    // The loop includes the state being closed. Without a footer foreground, the
                    // state being shown moves -2 and the others -4, so both end 2 lower once the
                    // +2 of reactivation is counted.
                    if (guiState.ScreenPrefab != null)
                    {
                        if (state.FooterForeground == null)
                        {
                            if (state.IsForeGround || !guiState.IsForeGround)
                            {
                                if (stateToShow == null || guiState == stateToShow)
                                {
                                    guiState.ScreenPrefab.transform.position += new Vector3(0, 0, displaceBackOnZ);
                                }
                                else
                                {
                                    guiState.ScreenPrefab.transform.position += new Vector3(0, 0, displaceBackOnZ * 2);
                                }
                            }
                        }
                        else
                        {
                            // With a footer foreground, foreground screens move -2, the state
                            // being shown moves -4 and every other screen moves -6.
                            if (guiState.IsForeGround)
                            {
                                guiState.ScreenPrefab.transform.position += new Vector3(0, 0, displaceBackOnZ);
                            }
                            else if (guiState == stateToShow)
                            {
                                guiState.ScreenPrefab.transform.position += new Vector3(0, 0, displaceBackOnZ * 2);
                            }
                            else
                            {
                                guiState.ScreenPrefab.transform.position += new Vector3(0, 0, displaceBackOnZ * 3);
                            }
                        }
                    }
                }
            }
            else
            {
                Logger.Log("Gui", "Trying to Deactive inexistant GuiState");
            }
        }

        /// <summary>
        /// Returns null when the tracked state has since been deactivated, even if other states are
        /// still active.
        /// </summary>
        public GuiState GetCurrentState()
        {
            GuiState state = null;

            if (m_LastCurrentState != null && m_LastCurrentState.IsActive)
            {
                state = m_LastCurrentState;
            }

            return state;
        }

        /// <summary>
        /// Scans the whole set; if several non-foreground states are active, the last one in list
        /// order wins.
        /// </summary>
        public GuiState GetActiveState()
        {
            GuiState state = null;

            LinkedList<FSBState> states = new LinkedList<FSBState>(this.States);
            foreach (GuiState guistate in states)
            {
                if (guistate.IsActive && !guistate.IsForeGround)
                {
                    state = guistate;
                }
            }
            return state;
        }

        /// <summary>
        /// Looks up the footer named "FooterLegend" plus the state's Name minus its first three
        /// characters, e.g. "AbcShop" gives "FooterLegendShop". If that is missing, it falls back
        /// to the view's name, with "Game" mapped to "InGamePause". With a null state it uses the
        /// view name directly. It logs and returns null when nothing matches. A state Name shorter
        /// than three characters makes Substring throw, and so does a current view that is not a
        /// GuiView.
        /// </summary>
        public GuiState GetCurrentFooter(GuiState state)
        {
            GuiState footerState = null;
            Sports.View.GuiView currentView = (Sports.View.GuiView)ViewFSM.CurrentState;

            string stateAddOn = string.Empty;

            if (state == null)
            {
                footerState = GetState("FooterLegend" + currentView.Name);
            }
            else
            {
                stateAddOn += state.Name.Substring(3);

                footerState = GetState("FooterLegend" + stateAddOn);

                if (footerState == null)
                {
                    string viewModified = currentView.Name;

                    if (currentView.Name == "Game")
                    {
                        viewModified = "InGamePause";
                    }

                    footerState = GetState("FooterLegend" + viewModified);

                    if (footerState == null)
                    {
                        Logger.Log("Error", "currentFooter will return null for:FooterLegend" + stateAddOn + " and:FooterLegend" + viewModified);
                    }
                }
            }

            if (footerState == null)
            {
                Logger.Log("Error", "CurrentFooter will return null. State:" + (state != null) + " - currentView:" + currentView.Name);
            }

            return footerState;
        }

        public void ExitAllNoForeGrounds()
        {
            // Time.deltaTime does not change within one call, so this caps the number of
            // iterations rather than measuring real time. At a delta of 0.02, for example, the
            // loop runs at most 100 times.
            float maxTime = 2f;
            float timer = 0;

            while (GetCurrentState() != null && timer < maxTime)
            {
                timer += Time.deltaTime;
                DeactiveCurrentState();
            }

            // Only when the cap is passed are the non-foreground states still entered exited
            // directly, without the z and focus handling of DeactiveCurrentState.
            if (timer > maxTime && this.States.Count > 0)
            {
                LinkedList<FSBState> states = new LinkedList<FSBState>(this.States);
                foreach (GuiState guistate in states)
                {
                    if (guistate.IsIn && !guistate.IsForeGround)
                    {
                        guistate.Exit();
                    }
                }
            }
        }

        public void ExitAllForeGrounds()
        {
            if (this.States.Count > 0)
            {
                LinkedList<FSBState> states = new LinkedList<FSBState>(this.States);
                foreach (GuiState guistate in states)
                {
                    if (guistate.IsIn && guistate.IsForeGround)
                    {
                        guistate.Exit();
                    }
                }
            }
        }

        public void ChangeMasterView(Sports.View.View newView)
        {
            ChangeMasterView(newView, false);
        }

        /// <summary>
        /// All overlay states are cleared before the master view changes, and the outgoing view's
        /// buttons are re-enabled first. The cast of the current view to GuiView throws if it is
        /// some other view.
        /// </summary>
        public void ChangeMasterView(Sports.View.View newView, bool doesClearStack)
        {
            ClearAllStates();

            ((Sports.View.GuiView)ViewFSM.CurrentState).SetEnableButtons(true);

            if (((Sports.View.GuiView)newView).Name != "Splash")
            {
                // The select sound is skipped for the Splash view and for the main menu's first
                // entry.
                if (newView.GetType() != typeof(MelvoNia.View.MainMenu) || (newView.GetType() == typeof(MelvoNia.View.MainMenu) && !MelvoNia.View.MainMenu.s_FirstEnter))
                {
                    m_GuiManager.PlaySound(GuiAudio.EMenuSounds.Select);
                }
            }

            ViewFSM.ChangeState(newView, doesClearStack);
        }

        /// <summary>
        /// Exits every entered state but keeps them all registered, so ActivateState can later find
        /// and re-enter them by name.
        /// </summary>
        public void ExitAllStates()
        {
            if (this.States.Count > 0)
            {
                LinkedList<FSBState> states = new LinkedList<FSBState>(this.States);
                foreach (GuiState guistate in states)
                {
                    if (guistate.IsIn)
                    {
                        guistate.Exit();
                    }
                }
            }
        }

        /// <summary>
        /// Exits everything, then rebuilds the set with only the preloaded states, in their
        /// previous order. Because AddState skips repeated names, only the first of any same-named
        /// preloaded states is kept.
        /// </summary>
        public void ClearAllStates()
        {
            ExitAllStates();

            ExitAllForeGrounds();

            List<GuiState> preloadStates = new List<GuiState>();

            LinkedList<FSBState> states = new LinkedList<FSBState>(this.States);
            foreach (GuiState guistate in states)
            {
                if (guistate.IsPreloaded)
                {
                    preloadStates.Add(guistate);
                }
            }

            this.States.Clear();

            foreach (GuiState state in preloadStates)
            {
                AddState(state);
            }
        }

        public void DeleteCurrentButton()
        {
            m_CurrentButtonSelected = null;
        }

        /// <summary>
        /// m_Header is set in Initialize, so the null check fails only if these helpers are called
        /// before Initialize.
        /// </summary>
        public void SetHeaderScrollingText(string text)
        {
            if (this.m_Header != null)
            {
                ((HeaderBase)this.m_Header).SetScrollingText(text);
            }
        }

        public void ActivateHeader()
        {
            // Goes through the normal activation path, so the header is registered on first use
            // and counts as a state.
            this.ActivateState(this.m_Header);
        }

        public void SetHeaderTitle(string text)
        {
            if (this.m_Header != null)
            {
                ((HeaderBase)this.m_Header).SetHeaderTitle(text);
            }
        }

        /// <summary>
        /// Refreshes the texts and cameras of every state, and drops popups from the set while
        /// doing so. Removal is done on the live list while the loop walks a copy. Afterwards the
        /// current view's buttons are refreshed if it is a GuiView; a null current view makes the
        /// type check throw.
        /// </summary>
        public void RefreshStatesTexts()
        {
            if (this.States.Count != 0)
            {
                LinkedList<FSBState> states = new LinkedList<FSBState>(this.States);
                foreach (GuiState state in states)
                {
                    state.SetNavigableItemsTextAndCam();

                    if (state.m_IsPopup)
                    {
                        this.States.Remove(state);
                    }
                }
            }

            if (typeof(Sports.View.GuiView).IsAssignableFrom(ViewFSM.CurrentState.GetType()))
            {
                ((Sports.View.GuiView)ViewFSM.CurrentState).SetButtonsTextAndCam();
            }
        }

        /// <summary>
        /// Stored and returned only; nothing in this class reads it.
        /// </summary>
        public Vector3 UpperPosition
        {
            get { return m_UpperStatePosition; }
            set { m_UpperStatePosition = value; }
        }

        public Sports.View.ViewFSM ViewFSM
        {
            get { return m_ViewFSM; }
            set { m_ViewFSM = value; }
        }

        public UnityEngine.GameObject CurrentButton
        {
            // Set from outside and cleared by DeleteCurrentButton when DeactiveCurrentState
            // returns to a previous state.
            get { return m_CurrentButtonSelected; }
            set { m_CurrentButtonSelected = value; }
        }
    }
}
