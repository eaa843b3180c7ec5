/*
 * Turns releases of controller buttons and stick movement into actions on the menu GUI state
 * machine, which is taken from the GuiManager singleton. Each handler checks the current popup
 * state from m_GuiFSM.GetCurrentState() first and falls back to the current view in ViewFSM when
 * no state is active. m_InputTimer grows in Update and is reset after several actions, so the time
 * since the last action limits how fast held sticks repeat and when pause and some buttons may
 * act. ButtonA and ButtonB can store a pending button and message name, which the next Update runs
 * once and clears. The team helpers read the TeamPlayerCount array from the exchange table and use
 * m_CtrlSide to choose which team's list this controller drives.
 */
using UnityEngine;
using Gui;
using MelvoNia.Constants;
using MelvoNia.View;
using Sports;
using Sports.Avatar;
using Sports.View;
using Sports.HumanPlayer;
using JalbeVio;

namespace MelvoNia.HumanPlayer
{
    using Game = MelvoNia.Constants.Game;

    /// <summary>
    /// Menu-side controller for one input device, with no avatar to drive; every button handler
    /// below acts only on a release, when pressed is false and transit is true.
    /// </summary>
    public class MenuController : IController<IAvatar>
    {

        /// <summary>
        /// Set only through HumanPlayerReference; MasterView, Forward, Left and Enabled read
        /// through it, so it must be assigned before any of them is used.
        /// </summary>
        private IHumanPlayer<IAvatar> m_HumanPlayer;

        /// <summary>
        /// Filled from the singleton in the constructor; every handler reaches the GUI through it
        /// or through the FSM cached from it.
        /// </summary>
        private GuiManager m_GuiManager;
        private GuiFSM m_GuiFSM;

        /// <summary>
        /// The device this controller reads; it is copied into s_LastPressedController on each
        /// handled release and passed to pause, player selection and main-menu binding.
        /// </summary>
        private Constants.Game.EController m_CtrlType;
        /// <summary>
        /// Team side: -1 drives team 0, any other non-zero value drives team 1, and 0 makes ButtonA
        /// skip the team-selection step.
        /// </summary>
        private int m_CtrlSide;
        private bool m_GamePauseSecurity = false;

        /// <summary>
        /// Full wait in seconds: it gates repeated stick moves and leaving pause; a quarter of it
        /// (0.0625 s) gates the A-button action, the B resume and the B return to the main menu.
        /// </summary>
        private float m_TimeToWait = 0.25f;

        /// <summary>
        /// Stick deflection beyond plus or minus 0.3 on x or z marks the previous reading as held,
        /// which is what makes the next move count as repetitive.
        /// </summary>
        private float m_EffectiveLimit = 0.3f;

        /// <summary>
        /// Seconds since the last ResetTimers; it starts at 0, so right after construction a
        /// repetitive stick move must wait 0.25 s.
        /// </summary>
        private float m_InputTimer = 0;

        /// <summary>
        /// Static, so it is shared by all instances; each handled release overwrites it with the
        /// int value of that controller's type.
        /// </summary>
        public static int s_LastPressedController = 0;

        /// <summary>
        /// The previous stick reading, compared with the new one to detect a held direction.
        /// </summary>
        private Vector3 lastAxis = Vector3.zero;

        /// <summary>
        /// Pending action for Update: ButtonA stores a button with its message name, ButtonB stores
        /// only the name "DeactivateCurrentState" with a null button.
        /// </summary>
        public MenuButton m_EventButton;
        public string m_EventName;

        // Use this for initialization
        public MenuController( Constants.Game.EPlayerId playerId, Constants.Game.EController ctrlType, MenuPlayer menuPlayer )
        {
            this.m_CtrlType = ctrlType;
            // Fills m_GuiManager by reference; it has to run before the next line, which reads the
            // FSM from it.
            Singleton<GuiManager>.GetInstance(ref this.m_GuiManager);
            this.m_GuiFSM = m_GuiManager.GetGuiFSM;
        }

        public virtual void Shutdown()
        {
        }

        /// <summary>
        /// Advances the input timer by the frame time, then runs at most one pending action stored
        /// by ButtonA or ButtonB.
        /// </summary>
        public virtual void Update()
        {
            float deltaTime = Time.deltaTime;
            m_InputTimer += deltaTime;

            // A stored name other than "DeactivateCurrentState" with no stored button is dropped
            // without any action.
            if( !string.IsNullOrEmpty( m_EventName ) )
            {
                if( m_EventName == "DeactivateCurrentState" )
                {
                    m_GuiFSM.DeactiveCurrentState();
                }
                else if( m_EventButton != null )
                {
                    // Runs the button's scale-and-send coroutine on the button itself, starting
                    // from its current local scale, with 1.0 and 1.1 as the remaining arguments.
                    m_EventButton.StartCoroutine( m_EventButton.coScaleAndSend( m_EventButton.transform.localScale, 1.0f, 1.1f ) );
                }
                
                // Clearing both fields makes each stored action run only once, on the first Update
                // after the press.
                m_EventName = null;
                m_EventButton = null;
            }
        }

        public void SetControllable( IAvatar avatar )
        {
            //Unused method
        }

        public void RestrictToPass()
        {
            //Unused method
        }

        /// <summary>
        /// Zeroing the timer makes the timed gates wait again: 0.25 s for repeated moves and
        /// unpausing, 0.0625 s for the quarter-wait actions.
        /// </summary>
        public void ResetTimers()
        {
            this.m_InputTimer = 0.0f;
        }

        /// <summary>
        /// Sets the timer to 0.35 s, just past m_TimeToWait, so the next gated input passes at
        /// once.
        /// </summary>
        public void AllowTimers()
        {
            this.m_InputTimer = m_TimeToWait + 0.1f;
        }
        
        /// <summary>
        /// Credits get every reading, zero included, for scrolling; a non-zero reading is then
        /// passed on only if it is not a held repeat or enough time has passed.
        /// </summary>
        public void MoveAxis( Vector3 axis )
        {
            GuiState currentState = m_GuiFSM.GetCurrentState();

            // Handle credits
            if( (currentState != null) && (currentState.GetType() == typeof( GuiCredits )) )
            {
                ((GuiCredits)currentState).ChangeScrollPosition( axis );
            }

            // Unity's Mathf.Sign returns 1 for zero, so an axis at rest matches any positive
            // previous value in this sign test.
            if( axis != Vector3.zero )
            {
                // Is the input repetitive?
                bool repetitive = (Mathf.Sign( axis.x ) == Mathf.Sign( this.lastAxis.x ) || Mathf.Sign( axis.z ) == Mathf.Sign( this.lastAxis.z ));
                // Repetition also needs the previous reading past the limit; for example a
                // previous (0.1, 0, 0.2) never counts as held, so the new move passes whatever the
                // timer shows.
                repetitive &= (this.lastAxis.x > m_EffectiveLimit || this.lastAxis.x < -m_EffectiveLimit) || (this.lastAxis.z > m_EffectiveLimit || this.lastAxis.z < -m_EffectiveLimit);

                // Validate move
                if( !repetitive || (this.m_InputTimer > m_TimeToWait) )
                {
                    // A popup state takes the move first; only when none is active does the
                    // current view, cast to GuiView, receive it.
                    if( currentState != null )
                    {
                        currentState.MoveAxis( axis, this );
                    }
                    else
                    {
                        GuiView currentView = (GuiView)this.m_GuiFSM.ViewFSM.CurrentState;
                        currentView.MoveAxis( axis, this );
                    }
                }
            }

            if( (lastAxis.x < (m_EffectiveLimit - 0.1f)) || (lastAxis.x > (-m_EffectiveLimit + 0.1f)) || (lastAxis.z < (m_EffectiveLimit - 0.1f)) || (lastAxis.z > (-m_EffectiveLimit + 0.1f)) )
            {
                // Keeps the reading the next call's repetition test compares against.
                this.lastAxis = axis;
            }
        }

        /// <summary>
        /// START on release: while paused it may unpause, otherwise it adds a player, leaves the
        /// splash screen or unlocks the main menu, and plays the Action sound once if any branch
        /// asked for it.
        /// </summary>
        public void ButtonStart( bool pressed, bool transit )
        {
            if( (pressed == false) && transit )
            {
                bool playSound = false;
                MenuController.s_LastPressedController = (int)m_CtrlType;

                // Ordre de priorit de boutons START
                if( m_GuiManager.IsPaused )
                {
                    // START en pause : dpause
                    GuiState currentState = m_GuiFSM.GetCurrentState();

                    // On ne peut pas dpauser avec un nouveau joy sur la slection des quipes
                    if( (currentState != null) &&
                        (currentState.GetType() != typeof( GuiSelectTeam )) &&
                        (this.m_CtrlType != Game.EController.KeyboardMenu) &&
                        (this.m_InputTimer > m_TimeToWait) )
                    {
                        // Unpause is credited to this controller; it needs an active state other
                        // than team selection, a non-keyboard-menu controller and more than 0.25 s
                        // since the last reset.
                        this.m_GuiManager.DeactivatePause( this.m_CtrlType );
                        // Restarts the wait so inputs right after unpausing are gated again.
                        ResetTimers();
                    }
                }
                else
                {
                    // Si on affiche un Gui de slection
                    GuiState currentState = m_GuiFSM.GetCurrentState();

                    if( currentState != null )
                    {
                        if( currentState.GetType() == typeof( GuiSelectPlayers ) )
                        {
                            // AddPlayer's return value decides whether the Action sound plays.
                            playSound = ((GuiSelectPlayers)currentState).AddPlayer( m_CtrlType );
                        }
                    }
                    else
                    {
                        GuiView currentView = (GuiView)this.m_GuiFSM.ViewFSM.CurrentState;

                        // Lancement du jeu depuis le bouton start sur Splash
                        if( (currentView.GetType() == typeof( Splash )) && ((Splash)currentView).CanPressStart() )
                        {
                            ((Splash)currentView).StartPressed = true;
                            // After the splash is marked as started, this controller type is
                            // registered as the main menu controller.
                            m_GuiManager.ValidMainMenuControllerAs( m_CtrlType );

                            playSound = true;
                        }

                        // Click on selected button
                        if( m_GuiFSM.CurrentButton != null )
                        {
                            MenuButton menuButton = m_GuiFSM.CurrentButton.GetComponent<MenuButton>();

                            // Both checks can apply on the same press: the splash check and then
                            // the locked-main-menu check, each able to request the sound.
                            if( (menuButton != null)
                               && !MenuButton.isAnyButtonPressed && (m_GuiFSM.ViewFSM.CurrentState != null)
                               && (m_GuiFSM.ViewFSM.CurrentState.GetType() == typeof( MainMenu ))
                               && menuButton.locked )
                            {
                                // Only a locked current button on MainMenu, with no button already
                                // pressed, asks the main menu to enable itself.
                                playSound = ((MainMenu)m_GuiFSM.ViewFSM.CurrentState).EnableMenuOnStartPressed();
                            }
                        }
                    }

                    if( playSound )
                    {
                        this.m_GuiManager.PlaySound( GuiAudio.EMenuSounds.Action );
                    }
                }
            }
        }

        /// <summary>
        /// Toggles a help popup: closes a shown help popup, opens one over any other state except
        /// GuiLoading, or, with no state, opens one with no parent over any view except Splash.
        /// </summary>
        public void ButtonBack( bool pressed, bool transit )
        {
            if( (pressed == false) && transit )
            {
                MenuController.s_LastPressedController = (int)m_CtrlType;

                GuiView currentView = (GuiView)this.m_GuiFSM.ViewFSM.CurrentState;
                GuiState currentState = m_GuiFSM.GetCurrentState();
                
                // State
                if( currentState != null )
                {
                    // pas LAUNCH !
                    if( currentState.GetType() != typeof( GuiLoading ) )
                    {
                        // if display is on help : close
                        if( currentState.GetType() == typeof( GuiHelpPopup ) )
                        {
                            // A help popup that is not shown is left as it is.
                            if( ((GuiHelpPopup)currentState).IsShown )
                            {
                                m_GuiFSM.DeactiveCurrentState();
                            }
                        }
                        else
                        {
                            // The help popup gets the GuiManager's keyboard mode and opens stacked
                            // over the current state.
                            m_GuiFSM.ActivateStateAsPopup( new GuiHelpPopup( this.m_GuiManager.GetKBMode(), string.Empty ), currentState );
                        }
                    }
                }
                else
                {
                    // View
                    if( currentView != null )
                    {
                        // pas SPLASH !
                        if( currentView.GetType() != typeof( Splash ) )
                        {
                            m_GuiFSM.ActivateStateAsPopup( new GuiHelpPopup( this.m_GuiManager.GetKBMode(), string.Empty ), null );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as ButtonBack: closes a shown help popup or opens one, skipping GuiLoading
        /// states and the Splash view.
        /// </summary>
        public void ButtonHelp( bool pressed, bool transit )
        {
            if( (pressed == false) && transit )
            {
                MenuController.s_LastPressedController = (int)m_CtrlType;

                GuiView currentView = (GuiView)this.m_GuiFSM.ViewFSM.CurrentState;
                GuiState currentState = m_GuiFSM.GetCurrentState();

                // State
                if( currentState != null )
                {
                    // pas LAUNCH !
                    if( currentState.GetType() != typeof( GuiLoading ) )
                    {
                        // if display is on help : close
                        if( currentState.GetType() == typeof( GuiHelpPopup ) )
                        {
                            if( ((GuiHelpPopup)currentState).IsShown )
                            {
                                m_GuiFSM.DeactiveCurrentState();
                            }
                        }
                        else
                        {
                            m_GuiFSM.ActivateStateAsPopup( new GuiHelpPopup( this.m_GuiManager.GetKBMode(), string.Empty ), currentState );
                        }
                    }
                }
                else
                {
                    // View
                    if( currentView != null )
                    {
                        // pas SPLASH !
                        if( currentView.GetType() != typeof( Splash ) )
                        {
                            m_GuiFSM.ActivateStateAsPopup( new GuiHelpPopup( this.m_GuiManager.GetKBMode(), string.Empty ), null );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A on release: validates the current state's selection, then each screen type decides
        /// whether a button action may follow and whether the fallback plays the Action sound.
        /// </summary>
        public void ButtonA( bool pressed, bool transit )
        {
            if( (pressed == false) && transit )
            {
                MenuController.s_LastPressedController = (int)m_CtrlType;

                GuiState currentState = m_GuiFSM.GetCurrentState();

                // PlaySound
                bool playSound = true;
                // Despite its name, this flag does not control the ResetTimers call at the end; it
                // only decides whether the fallback branch plays the Action sound.
                bool resetTimer = true;

                // State
                if( currentState != null )
                {
                    // Validation de l'lment slectionn
                    if( !currentState.GoSelectButton() )
                    {
                        // Returning here also skips ResetTimers, so the timer keeps running after
                        // a failed validation.
                        JalbeVio.Logger.Log( "Warning", currentState.Name + ".GoSelectButton() has return false!" );
                        return;
                    }

                    if( currentState.GetType() == typeof( GuiSelectPlayers ) )
                    {
                        // Player selection confirms with this controller's type; with both flags
                        // cleared the fallback plays no sound.
                        playSound = false;
                        ((GuiSelectPlayers)currentState).ValidPlayersSelection( m_CtrlType );
                        resetTimer = false;
                    }
                    else if( currentState.GetType() == typeof( GuiSelectTeam ) )
                    {
                        currentState.ValidParameters();

                        // Joueur contrlant la team deux
                        if( m_CtrlSide != 0 )
                        {
                            // Only a controller bound to a side runs its own team selection after
                            // the parameters are validated.
                            SelectTeamButtonA();
                        }

                        playSound = false;
                        
                        // While the screen is moving on or waiting after a selection, the fallback
                        // stays silent.
                        if( (((GuiSelectTeam)currentState).IsMovingNextState) || (((GuiSelectTeam)currentState).IsWaitingAfterSelection()) )
                        {
                            resetTimer = false;
                        }
                    }
                    else if( currentState.GetType() == typeof( GuiSavesList ) )
                    {
                        ((GuiSavesList)currentState).SelectSaveSlot();
                        playSound = false;
                        resetTimer = false;
                    }
                    else if( currentState.GetType() == typeof( GuiSelectField ) )
                    {
                        ((GuiSelectField)currentState).ValidParameters();
                        playSound = false;
                    }
                    else if( currentState.GetType() == typeof( GuiLoading ) )
                    {
                        // Example: loaded and not yet confirmed sets ButtonAPressed and clears
                        // only playSound, so the fallback still plays the Action sound; any later
                        // A is silent.
                        if( ((GuiLoading)currentState).IsLoaded && !((GuiLoading)currentState).ButtonAPressed )
                        {
                            ((GuiLoading)currentState).ButtonAPressed = true;
                            playSound = false;
                        }
                        else
                        {
                            playSound = false;
                            resetTimer = false;
                        }
                    }
                    else if( currentState.GetType() == typeof( GuiCredits ) )
                    {
                        ((GuiCredits)currentState).ResetCredits();
                        playSound = false;
                    }
                }
                else
                {
                    // View
                    GuiView currentView = (GuiView)this.m_GuiFSM.ViewFSM.CurrentState;

                    // The splash screen takes no action on A and plays no sound.
                    if( currentView.GetType() == typeof( Splash ) )
                    {
                        playSound = false;
                        resetTimer = false;
                    }
                    else if( currentView.GetType() == typeof( MainMenu ) )
                    {
                        if( m_GuiFSM.CurrentButton != null )
                        {
                            MenuButton menuButton = m_GuiFSM.CurrentButton.GetComponent<MenuButton>();

                            // Keyboard-menu A on a locked main menu button is handled as START
                            // instead.
                            if( !MenuButton.isAnyButtonPressed
                                && menuButton.locked && (m_CtrlType == Game.EController.KeyboardMenu) )
                            {
                                playSound = false;
                                resetTimer = false;

                                ButtonStart( pressed, transit );
                            }
                        }
                    }
                    else if( (currentView.GetType() == typeof( StoryModeView )) && !((StoryModeView)currentView).IsOnNextMatch() )
                    {
                        playSound = false;
                        ((StoryModeView)currentView).GoToNextMatch();
                    }
                }

                // Button
                if( playSound && (m_InputTimer > (m_TimeToWait * 0.25f)) )
                {
                    if( m_GuiFSM.CurrentButton != null )
                    {
                        // On action sur le bouton select : 
                        MenuButton menuButton = m_GuiFSM.CurrentButton.GetComponent<MenuButton>();

                        // targetObject uses Unity's object truth test, so a missing or destroyed
                        // target stops the action, as does a locked button.
                        if( (menuButton != null) && !MenuButton.isAnyButtonPressed && menuButton.targetObject && !menuButton.locked )
                        {
                            if( (currentState != null) && (currentState.GetType() == typeof( GuiTeamCustomization )) )
                            {
                                // Team customization sends the button's message to its target
                                // right away, without any animation.
                                menuButton.targetObject.SendMessage( menuButton.messageName );
                            }
                            else if( (currentState != null) && (currentState.GetType() == typeof( GuiInGamePause )) )
                            {
                                // In the in-game pause menu the animation runs on the
                                // CoroutineManager singleton through the state's own
                                // coScaleAndSend.
                                Singleton<CoroutineManager>.Instance.StartCoroutine( currentState.coScaleAndSend( menuButton, menuButton.transform.localScale, 1.0f, 1.1f ) );
                            }
                            else
                            {
                                // Stored in update
                                this.m_EventButton = menuButton;
                                // Every other state or view defers the button to the next Update,
                                // which starts its scale-and-send coroutine.
                                this.m_EventName = menuButton.messageName;
                            }
                        }
                    }
                }
                else
                {
                    // Reached when a branch cleared playSound or the quarter wait has not passed;
                    // the sound plays only if resetTimer was left set.
                    if( resetTimer )
                    {
                        this.m_GuiManager.PlaySound( GuiAudio.EMenuSounds.Action );
                    }

                    // Keyboard controllers also run START here, whatever the screen.
                    if( m_GuiManager.IsKbController( m_CtrlType ) ) // If keyboard, player already enables sound with START
                    {
                        ButtonStart( pressed, transit );
                    }
                }

                // Clear timer
                ResetTimers();
            }
        }

        /// <summary>
        /// B on release: leaves or undoes the current step, with a separate rule for each screen
        /// type, and returns any other view to the main menu.
        /// </summary>
        public void ButtonB( bool pressed, bool transit )
        {
            if( (pressed == false) && transit )
            {
                MenuController.s_LastPressedController = (int)m_CtrlType;

                GuiState currentState = m_GuiFSM.GetCurrentState();
                if( currentState != null )
                {
                    if( currentState.GetType() == typeof( GuiSelectPlayers ) )
                    {
                        // Player selection removes this controller's player if it was added,
                        // otherwise closes the screen.
                        SelectPlayerButtonB();
                    }
                    else if( currentState.GetType() == typeof( GuiSelectTeam ) )
                    {
                        // Team deselection through B runs only when the game is not paused.
                        if( !m_GuiManager.IsPaused ) // While pause : start select OR B select
                        {
                            SelectTeamButtonB();
                        }
                    }
                    else if( currentState.GetType() == typeof( GuiInGamePause ) )
                    {
                        // resume
                        if( (m_InputTimer > (m_TimeToWait * 0.25f)) && !MenuButton.isAnyButtonPressed )
                        {
                            // Resume is credited to the controller index the GuiManager stored for
                            // the pause, not to the one pressing B.
                            Game.EController playerId = (Constants.Game.EController)m_GuiManager.GetPauseControllerIndex();
                            this.m_GuiManager.DeactivatePause( playerId );
                            ResetTimers();
                        }
                    }
                    else if( (currentState.GetType() == typeof( GuiGameParameters )) ||
                             (currentState.GetType() == typeof( GuiLangageParameters )) ||
                             (currentState.GetType() == typeof( GuiSoundParameters )) ||
                             (currentState.GetType() == typeof( GuiGraphismParameters )) )
                    {
                        // On back, demand confirm after input settings if needed (Menu parameters input save)
                        if( currentState.StateValuesModified() )
                        {
                            // Changed settings open a "LeaveWithoutSave" confirm popup over the
                            // state instead of closing it.
                            m_GuiFSM.ActivateStateAsPopup( new GuiConfirmPopup( "LeaveWithoutSave", string.Empty ), currentState );
                        }
                        else
                        {
                            m_GuiFSM.DeactiveCurrentState();
                        }
                    }
                    else if( (currentState.GetType() != typeof( CutsceneSkip ))
                                && (currentState.GetType() != typeof( GuiEndOfRound))
                                && (currentState.GetType() != typeof( GuiLoading)) )
                    {
                        m_EventButton = null;
                        m_EventName = "DeactivateCurrentState";
                    }
                }
                else
                {
                    if( m_InputTimer > (m_TimeToWait * 0.25f) )
                    {
                        // View
                        GuiView currentView = (GuiView)this.m_GuiFSM.ViewFSM.CurrentState;

                        // pas SPLASH && pas MAINMENU
                        if( (currentView.GetType() != typeof( Splash )) && (currentView.GetType() != typeof( MainMenu )) )
                        {
                            // With no state and after the quarter wait, any view other than Splash
                            // and MainMenu is replaced by a new MainMenu as the master view.
                            this.m_GuiFSM.ChangeMasterView( new MainMenu() );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// X on release: deletes a save on the saves list unless fast-play loading is on, and on
        /// the controls screen swaps the attack and defense labels.
        /// </summary>
        public void ButtonX( bool pressed, bool transit )
        {
            if( (pressed == false) && transit )
            {
                MenuController.s_LastPressedController = (int)m_CtrlType;
                GuiState currentState = m_GuiFSM.GetCurrentState();

                if( currentState != null )
                {
                    if( (currentState.GetType() == typeof( GuiSavesList )) && !((GuiSavesList)currentState).FastPlayLoading )
                    {
                        ((GuiSavesList)currentState).DeleteSave();
                    }
                    if( currentState.GetType() == typeof( GuiControls ) )
                    {
                        // Bouton scroll_controles prfabriqu
                        GameObject goButtonControls = Finder.FindGameObject( currentState.ScreenPrefab, "Button_ScrollingControllers", false );

                        if( goButtonControls != null )
                        {
                            ScrollingListScript scrollingList = goButtonControls.GetComponent<ScrollingListScript>();

                            if( scrollingList != null )
                            {
                                // Recherche des textes
                                tk2dTextMesh[] texts = goButtonControls.GetComponentsInChildren<tk2dTextMesh>();

                                if( texts != null )
                                {
                                    // Renaming moves each text between the two groups:
                                    // "Text_Attack" becomes "Text_Defense" and a second X turns it
                                    // back; a name holding both words gets only Attack replaced.
                                    foreach( tk2dTextMesh text in texts )
                                    {
                                        // Switch names
                                        if( text.gameObject.name.Contains( "Attack" ) )
                                        {
                                            text.gameObject.name = text.gameObject.name.Replace( "Attack", "Defense" );
                                        }
                                        else if( text.gameObject.name.Contains( "Defense" ) )
                                        {
                                            text.gameObject.name = text.gameObject.name.Replace( "Defense", "Attack" );
                                        }
                                    }
                                }

                                ((GuiControls)currentState).RefreshUsefullButtons( scrollingList.RefreshItemsTexts() );
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Y is accepted but does nothing in menus.
        /// </summary>
        public void ButtonY( bool pressed, bool transit )
        {
            if( (pressed == false) && transit )
            {
            }
        }

        // bumpers :
        public void ButtonLB( bool pressed, bool transit )
        {
            if( (pressed == false) && transit )
            {
                MenuController.s_LastPressedController = (int)m_CtrlType;
                GuiState currentState = m_GuiFSM.GetCurrentState();
                 
                if( currentState != null )
                {
                    currentState.ButtonLB( pressed, transit, this );
                }
            }
        }

        /// <summary>
        /// RB on release is forwarded with this controller only to an active popup state, like LB.
        /// </summary>
        public void ButtonRB( bool pressed, bool transit )
        {
            if( (pressed == false) && transit )
            {
                MenuController.s_LastPressedController = (int)m_CtrlType;
                GuiState currentState = m_GuiFSM.GetCurrentState();

                if( currentState != null )
                {
                    currentState.ButtonRB( pressed, transit, this );
                }
            }
        }

        // triggers
        public void ButtonLT( float pressure )
        {
            // no need to manage Triggers in menu
        }

        public void ButtonRT( float pressure )
        {
            // no need to manage Triggers in menu
        }

        /// <summary>
        /// Stick clicks do nothing in menus.
        /// </summary>
        public void ButtonLS( bool pressed, bool transit )
        {
        }

        public void ButtonRS( bool pressed, bool transit )
        {
        }
        
        /// <summary>
        /// Confirms this controller's team: when either team has no player it uses the shared flow,
        /// otherwise it selects only its own side's team if not yet chosen.
        /// </summary>
        private void SelectTeamButtonA()
        {
            GuiSelectTeam currentState = (GuiSelectTeam)this.m_GuiFSM.GetCurrentState();

            object obj = null;
            int[] teamPlayerCount = new int[2];
            Sports.View.ExchangeTable exTable = Sports.View.View.GetExchangeTable;
            exTable.GetElement( Constants.ExchangeTable.ESelection_Key.TeamPlayerCount, ref obj );
            // The exchange table must hold an int[] with at least two entries under
            // TeamPlayerCount. Otherwise teamPlayerCount is null or too short and the index below
            // throws.
            teamPlayerCount = obj as int[];
            // -1 maps to team 0; any other value reaching here is non-zero and maps to team 1.
            int side = (m_CtrlSide == -1) ? 0 : 1;

            // Example: counts {2, 0} leave team 1 without a player, so the shared flow confirms
            // both teams in order.
            if( ((teamPlayerCount[0] < 1) || (teamPlayerCount[1] < 1)) )
            {
                SelectTeamSpecialButtonA();
            }
            // Validation "indpendante" de l'quipe du joueur
            else if( !currentState.IsTeamSelected(side) /* already selected */ )
            {
                MenuButton menuButton = null;

                if( m_CtrlSide == -1 ) // team0
                {
                    // Team 0 confirms the button the FSM has focused; team 1 uses the state's
                    // separate team-two button.
                    if( m_GuiFSM.CurrentButton != null )
                    {
                        menuButton = m_GuiFSM.CurrentButton.GetComponent<MenuButton>();
                    }

                    // Menu face bien un ScrollList
                    if( (menuButton != null) && menuButton.targetObject )
                    {
                        menuButton.StartCoroutine( menuButton.coScaleAndSend( menuButton.transform.localScale, 1.0f, 1.1f ) );

                        // Sprites update
                        currentState.UpdateTeamSprites();
                    }
                }
                else // team1
                {
                    if( currentState.TeamTwoButtonSelected != null )
                    {
                        menuButton = currentState.TeamTwoButtonSelected.GetComponent<MenuButton>();
                    }

                    // Menu face bien un ScrollList
                    if( (menuButton != null) && menuButton.targetObject )
                    {
                        // Before sending, team 1 sets CheatSelectTeam on the target's
                        // LaunchSetGameParameters component.
                        menuButton.targetObject.GetComponent<Gui.LaunchSetGameParameters>().CheatSelectTeam = true;
                        menuButton.StartCoroutine( menuButton.coScaleAndSend( menuButton.transform.localScale, 1.0f, 1.1f ) );

                        // Sprites update
                        currentState.UpdateTeamSprites();
                    }
                }
            }
        }

        /// <summary>
        /// Shared flow: confirms the first team, by the indexes from GetPlayer(0) and GetPlayer(1),
        /// that is not yet selected; when both are selected nothing happens.
        /// </summary>
        private void SelectTeamSpecialButtonA()
        {
            GuiSelectTeam currentState = (GuiSelectTeam)this.m_GuiFSM.GetCurrentState();
            int index0 = currentState.GetPlayer( 0 );
            int index1 = currentState.GetPlayer( 1 );

            MenuButton menuButton = null;

            if( !currentState.IsTeamSelected( index0 ) )
            {
                if( m_GuiFSM.CurrentButton != null )
                {
                    menuButton = m_GuiFSM.CurrentButton.GetComponent<MenuButton>();

                    // Menu face bien un ScrollList
                    if( (menuButton != null) )
                    {
                        // Marks the focused button as the selected item for the first team before
                        // the animation runs.
                        currentState.SetCurrentNavigableItemSelectedAs( menuButton.gameObject );
                    }
                }
            }
            else if( !currentState.IsTeamSelected( index1 ) )
            {
                if( currentState.TeamTwoButtonSelected != null )
                {
                    menuButton = currentState.TeamTwoButtonSelected.GetComponent<MenuButton>();

                    // Menu face bien un ScrollList
                    if( (menuButton != null) )
                    {
                        // Marks the team-two button as selected for the second team.
                        currentState.SetTeamTwoButtonSelectedAs( menuButton.gameObject );
                    }
                }
            }

            // Menu face bien un ScrollList
            if( (menuButton != null) && menuButton.targetObject )
            {
                // The same scale-and-send animation and sprite refresh close both branches.
                menuButton.StartCoroutine( menuButton.coScaleAndSend( menuButton.transform.localScale, 1.0f, 1.1f ) );

                // Sprites update
                currentState.UpdateTeamSprites();
            }
        }

        /// <summary>
        /// Removes this controller's player if it was added; otherwise B closes the player
        /// selection screen.
        /// </summary>
        private void SelectPlayerButtonB()
        {
            GuiSelectPlayers currentState = (GuiSelectPlayers)this.m_GuiFSM.GetCurrentState();
            if( currentState.IsAdded( this.m_CtrlType ) )
            {
                currentState.RemovePlayerOrBack( this.m_CtrlType );
            }
            else
            {
                m_GuiFSM.DeactiveCurrentState();
            }
        }

        /// <summary>
        /// Undoes a team choice: in the shared flow it undoes team 1 before team 0, and closes the
        /// screen once nothing is left to undo.
        /// </summary>
        private void SelectTeamButtonB()
        {
            GuiSelectTeam currentState = (GuiSelectTeam)this.m_GuiFSM.GetCurrentState();
            int index0 = currentState.GetPlayer( 0 );
            int index1 = currentState.GetPlayer( 1 );

            // Runs before any check, removing the focused button from the state's scroll lists.
            currentState.GetScrollLists().Remove( this.m_GuiFSM.CurrentButton ); // remove currentList for that side...

            object obj = null;
            int[] teamPlayerCount = new int[2];
            Sports.View.ExchangeTable exTable = Sports.View.View.GetExchangeTable;
            exTable.GetElement( Constants.ExchangeTable.ESelection_Key.TeamPlayerCount, ref obj );
            teamPlayerCount = obj as int[];
            // Same shared-flow test as in SelectTeamButtonA: true when either team count is below
            // 1.
            bool shouldUnselectTeam = ((teamPlayerCount[0] < 1) || (teamPlayerCount[1] < 1));
            int side = (m_CtrlSide == -1) ? 0 : 1;

            MenuButton menuButton = null;

            // Need unselect team
            if( shouldUnselectTeam )
            {
                if( currentState.IsTeamSelected( index1 ) )
                {
                    menuButton = currentState.TeamTwoButtonSelected.GetComponent<MenuButton>();

                    // Menu face bien un ScrollList
                    if( (menuButton != null) )
                    {
                        // Deselection plays coScaleUpDown rather than the scale-and-send animation
                        // used for confirming.
                        menuButton.StartCoroutine( menuButton.coScaleUpDown( menuButton.transform.localScale, 1.0f, 1.1f ) );
                    }

                    currentState.UnSetTeam1();  // second
                }
                else if( currentState.IsTeamSelected( index0 ) )
                {
                    menuButton = m_GuiFSM.CurrentButton.GetComponent<MenuButton>();

                    // Menu face bien un ScrollList
                    if( (menuButton != null) )
                    {
                        menuButton.StartCoroutine( menuButton.coScaleUpDown( menuButton.transform.localScale, 1.0f, 1.1f ) );
                    }

                    currentState.UnSetTeam0();                // first
                }
                else
                {
                    m_GuiFSM.DeactiveCurrentState();
                }
            }
            // No need to unselect team
            else
            {
                // Per-side flow: only this controller's own team is undone; if it was not
                // selected, B closes the screen.
                if( currentState.IsTeamSelected( side ) )
                {
                    if( m_CtrlSide == -1 ) // Team0
                    {
                        menuButton = m_GuiFSM.CurrentButton.GetComponent<MenuButton>();

                        // Menu face bien un ScrollList
                        if( (menuButton != null) )
                        {
                            menuButton.StartCoroutine( menuButton.coScaleUpDown( menuButton.transform.localScale, 1.0f, 1.1f ) );
                        }

                        currentState.UnSetTeam0();  // first
                    }
                    // Team1
                    else
                    {
                        menuButton = currentState.TeamTwoButtonSelected.GetComponent<MenuButton>();

                        // Menu face bien un ScrollList
                        if( (menuButton != null) )
                        {
                            menuButton.StartCoroutine( menuButton.coScaleUpDown( menuButton.transform.localScale, 1.0f,1.1f ) );
                        }

                        currentState.UnSetTeam1();  // second
                    }
                }
                else
                {
                    m_GuiFSM.DeactiveCurrentState();
                }
            }
        }

        /// <summary>
        /// Delegates to the human player, so HumanPlayerReference must be set first.
        /// </summary>
        public Sports.View.View MasterView
        {
            get
            {
                return m_HumanPlayer.MasterView;
            }
        }

        public IHumanPlayer<IAvatar> HumanPlayerReference
        {
            get
            {
                return m_HumanPlayer;
            }

            set
            {
                m_HumanPlayer = value;
            }
        }

        /// <summary>
        /// Always null: this controller has no avatar to drive.
        /// </summary>
        public IAvatar Controllable
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Forward and Left come from the human player and need HumanPlayerReference set first.
        /// </summary>
        public Vector3 Forward
        {
            get
            {
                return m_HumanPlayer.Forward;
            }
        }

        public Vector3 Left
        {
            get
            {
                return this.m_HumanPlayer.Left;
            }
        }

        public bool Enabled
        {
            get
            {
                return m_HumanPlayer.Enabled;
            }
        }

        /// <summary>
        /// Set from outside; -1 selects team 0, other non-zero values team 1, 0 no team.
        /// </summary>
        public int ControllerSide
        {
            get
            {
                return this.m_CtrlSide;
            }

            set
            {
                this.m_CtrlSide = value;
            }
        }

        /// <summary>
        /// Read-only access to the wait values and the running timer, so code handed this
        /// controller can apply the same timing.
        /// </summary>
        public float TimeToWait
        {
            get
            {
                return this.m_TimeToWait;
            }
        }

        public bool GamePauseSecurity
        {
            get
            {
                return m_GamePauseSecurity;
            }

            set
            {
                m_GamePauseSecurity = value;
            }
        }

        public float EffectiveLimit
        {
            get
            {
                return this.m_EffectiveLimit;
            }
        }

        public float InputTimer
        {
            get
            {
                return this.m_InputTimer;
            }
        }

        /// <summary>
        /// The controller type passed at construction; it cannot be changed afterwards.
        /// </summary>
        public Constants.Game.EController CtrlType
        {
            get
            {
                return this.m_CtrlType;
            }
        }
    }
}
