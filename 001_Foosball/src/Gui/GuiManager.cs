/*
 * Manages the menu and pause GUI. It owns one MenuPlayer per controller slot, eight in all,
 * indexed by EController, and turns them on and off as the game moves between menus, play and
 * pause. Initialize loads the GUI root and builds every controller. Each Update then runs the
 * GuiFSM and feeds input to the menu controllers only while in menu mode with no pausing objects
 * registered. ActivatePause and DeactivatePause form a pair: the first records which controller
 * paused and pushes the pause states onto the FSM, and the second accepts only that controller (or
 * the menu keyboard standing in for a keyboard) before resuming.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sports;
using JalbeVio;
using JalbeVio.Asset;
using JalbeVio.XKInput;
using JalbeVio.Pause;
using JalbeVio.Sound;
using MelvoNia.HumanPlayer;
using static MelvoNia.Constants.Game;



namespace Gui
{
public class GuiManager : ManagerBase<GuiManager>
{
    public enum Anchors
    {
        CameraAnchors,
        AnchorLowerLeft, AnchorLowerCenter, AnchorLowerRight,
        AnchorMiddleLeft, AnchorMiddleCenter, AnchorMiddleRight,
        AnchorUpperLeft,  AnchorUpperCenter,  AnchorUpperRight
    }

    ////////////////////////////////////////////////////////////////////////////
    // DEF

    // variable
   private GuiFSM       m_GuiFSM;            // current FSM state
   private GameObject   m_GuiGoRoot;         // root for all gui
   private GuiAudio     m_GuiAudio;          // the audio component of the root
   /// <summary>
   /// Eight slots, one per EController value. They stay null until CreateAllControllers fills them,
   /// and DeleteController sets a slot back to null.
   /// </summary>
   private MenuPlayer[] m_MenuControllers;   // all gui controllers
   /// <summary>
   /// True while menu input is processed. Update only ticks the controllers when this is set and
   /// m_PausedControllers is empty.
   /// </summary>
   private bool         m_IsMenu = true;
   private bool         m_IsPaused;
   private bool         m_ModeTwoKeyboards;
   private int          m_MainMenuControllerIndex;
   /// <summary>
   /// Set by ActivatePause and reset to -1 by DeactivatePause. It is only a valid index into
   /// m_MenuControllers while a pause is active.
   /// </summary>
   private int          m_PauseControllerIndex;
   /// <summary>
   /// Tokens registered by PauseController. A token added twice needs two ResumeController calls to
   /// leave the list, because Remove takes out one occurrence only.
   /// </summary>
   public List<object> m_PausedControllers = new List<object>();
   /// <summary>
   /// Set back to true at the end of every Update and set to false by a successful DeactivatePause,
   /// so a pause request in the rest of that frame is ignored.
   /// </summary>
   private bool         m_AllowPause = true;

   private GuiInGamePause m_PauseForeground;
   private FooterLegendInGamePause m_PauseFooterForeground;

   private SaveManager  m_SaveManager;
   private PauseManager m_PauseManager;
   private SoundManager m_SoundManager;

   /// <summary>
   /// Human player counts for team 0 and team 1, stored by SaveHumanPlayerCount.
   /// </summary>
   private int[]        m_HumanPlayerCount = new int[] {0, 0};

    private EController m_CurrentController;

    /// <summary>
    /// One-shot flag: when set, the next Clear skips base.Clear, then resets it.
    /// </summary>
    private bool m_LimitClearMode = false;
    private bool m_IsAnyControllerValidated;   // dirty fix: OnEnable of Screen &controller deactivation

    ////////////////////////////////////////////////////////////////////////////
    // NEW FUNC

    // Constructor
    // private function
    private GuiManager()
    {
        // GUI
        m_GuiFSM = new GuiFSM();

        // GuiControls
        m_MenuControllers = new MenuPlayer[8];

        // Save manager
        Singleton<SaveManager>.GetInstance(ref m_SaveManager);
        Singleton<PauseManager>.GetInstance(ref m_PauseManager);
        Singleton<SoundManager>.GetInstance(ref m_SoundManager);
    }


    // public static function
    public static TalreVia CreateInstance()
    {
        // IA64 bugfix
        if (SingletonConstructor.ContainsInstance(typeof(GuiManager)))
        {
            // An instance already exists, so it is returned rather than building a second one.
            return SingletonConstructor.GetInstanceTable( typeof(GuiManager) );
        }

        if (SingletonConstructor.ContainsConstructor(typeof(GuiManager)) == false)
        {
            Logger.Log("Warning", "LockTableManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
            // Registers this method as the constructor so later lookups find it, then falls
            // through to build the instance anyway.
            SingletonConstructor.PushCreatorTable( typeof(GuiManager), new SingletonConstructor.Construct(CreateInstance) );
        }
        return new GuiManager();
    }

    ////////////////////////////////////////////////////////////////////////////
    // Public API

    // MANAGER FUNCTION
    // Initialisation de l'Etat de FSM 
    public override void Initialize()
    {
        base.Initialize();

        // Instantiate Gui root
        m_GuiGoRoot = Singleton<AssetManager>.Instance.InstantiateResource<GameObject>("Screen", "Others/GuiRoot");
        // GuiAudio is only looked up when the root instantiated. Otherwise m_GuiAudio stays null.
        if (m_GuiGoRoot.IsValid("GuiRoot") == true)
        {
            m_GuiAudio = m_GuiGoRoot.GetComponent<GuiAudio>();
            m_GuiAudio.IsValid("GuiAudio");
        }

        // Controllers
        CreateAllControllers();
    }


    // Update
    public override void Update()
    {
        base.Update();

        m_GuiFSM.Update();

        // Update Controllers
        if (true == m_IsMenu && 0 == m_PausedControllers.Count)
        {
            // Input is unlocked here each frame and relocked in the else branch. This is how
            // PauseController's lock stays in force even after a ResumeController call that leaves
            // tokens in the list.
            Singleton<InputManager>.Instance.InputLocked = false;
            // Slots that DeleteController emptied are skipped.
            foreach (MenuPlayer menuController in m_MenuControllers)
            {
                if (menuController != null)
                {
                    menuController.Update();
                }
            }
        }
        else
        {
            Singleton<InputManager>.Instance.InputLocked = true;
        }

        // lock/unlock pause
        m_AllowPause = true;
    }


    // FixedUpdate
    public override void FixedUpdate()
    {
        base.FixedUpdate();

        m_GuiFSM.FixedUpdate();
    }


    // LateUpdate
    public override void LateUpdate()
    {
        base.LateUpdate();

        m_GuiFSM.LateUpdate();
    }


    // Clear
    override public void Clear()
    {
        // Example: with LimitClearMode set to true, one Clear keeps the base state, and the
        // following Clear runs base.Clear again because the flag is reset below.
        if (false == m_LimitClearMode)
        {
            base.Clear();
        }

        m_LimitClearMode = false;
        m_IsMenu = true;
        m_IsPaused = false;

        // Menu and pause flags and all pause tokens are always reset, whatever the mode.
        m_PausedControllers.Clear();
    }

    // FONCTIONNALITE
    public void SaveHumanPlayerCount(int[] humanPlayerCount)
    {
        int t1Size = humanPlayerCount[0];
        int t2Size = humanPlayerCount[1];

        // A new array is built, so later changes to the caller's array do not reach this manager.
        // The input must have at least two entries.
        m_HumanPlayerCount = new int[] {t1Size, t2Size};
    }

    public bool IsAnyPlayerInTeam(int teamId)
    {
        // teamId must be 0 or 1, the two entries of m_HumanPlayerCount.
        return m_HumanPlayerCount[teamId] > 0;
    }

    public void PlaySound(GuiAudio.EMenuSounds soundType)
    {
         m_SoundManager.Play(
             soundType,
             SoundConfig.EAudioGroup.SFX,
             (PauseManager.ELayer)4,
             0f, 0f, 1f, 64, false, false, true);
    }


    public void ValidMainMenuControllerAs(EController ctrl)
    {
        m_IsAnyControllerValidated = true;
        m_CurrentController = ctrl;
        // Every keyboard variant is folded into the shared KeyboardMenu slot, so the menu listens
        // on that one slot. Example: validating with Keyboard2 stores KeyboardMenu as the main
        // index, while m_CurrentController keeps Keyboard2.
        if (false == IsKbController(ctrl))
        {
            m_MainMenuControllerIndex = (int)ctrl;
        }
        else
        {
            m_MainMenuControllerIndex = (int)EController.KeyboardMenu;
        }

        EnableOnlyController(m_MainMenuControllerIndex);
    }


    // Mode Menu
    public void EnableAllControllers()
    {
        // Expects all eight slots to be filled, as CreateAllControllers leaves them.
        for (int i = 0; i < 8; i++)
        {
            m_MenuControllers[i].Enabled = true;

            m_MenuControllers[i].ResetControllerTimers();
        }

        // read in save
        m_ModeTwoKeyboards = (bool)m_SaveManager.GetValue("ModeTwoKeyboards");
        // The saved value must be a boxed bool. In two-keyboard mode Keyboard1 and Keyboard2 stay
        // enabled and Keyboard1Only is turned off; otherwise only Keyboard1Only stays on among the
        // keyboards.
        if (m_ModeTwoKeyboards == true)
        {
            DisableController((int)EController.Keyboard1Only);   // keep 1 & 2 only
        }
        else
        {
            DisableController((int)EController.Keyboard1);       // keep multi only
            DisableController((int)EController.Keyboard2);
        }

        // KeyboardMenu is turned off in both modes, because the keyboards enabled above already
        // receive the keyboard input.
        DisableController((int)EController.KeyboardMenu);          // menu kb processed others device
    }


    // Disable all
    public void DisableAllControllers()
    {
        for (int i = 0; i < 8; i++)
        {
            m_MenuControllers[i].Enabled = false;
        }
    }

    public void DisableController(int ctrl)
    {
        m_MenuControllers[ctrl].Enabled = false;
    }


    public void EnabledMainControllerOnly()
    {
        // An out-of-range index, such as the -1 style values used for the pause index, falls back
        // to slot 0 after logging.
        if ((m_MainMenuControllerIndex < 0) || (m_MainMenuControllerIndex >= 8))
        {
            Logger.Log("Error", "No main menu controller");
            m_MainMenuControllerIndex = 0;
        }
        EnableOnlyController(m_MainMenuControllerIndex);
    }


    public void EnableControllersFromTable(bool[] controllersTable)
    {
        // A table of any length other than the slot count is rejected and no slot is changed.
        if (controllersTable.Length == m_MenuControllers.Length)
        {
            for (int i = 0; i < m_MenuControllers.Length; i++)
            {
                    m_MenuControllers[i].Enabled = controllersTable[i];
            }
        }
        else
        {
            Logger.Log("Error", "Invalid controllerTable");
        }
    }

    public void RestoreControllersFromTable(MenuPlayer[] controllersTable)
    {
        // Only matching slots are enabled, compared by their Controller value. Slots without a
        // match in the table keep their current state.
        foreach (MenuPlayer players in m_MenuControllers)
        {
            foreach (MenuPlayer paused in controllersTable)
            {
                 if (players.Controller == paused.Controller)
                {
                     players.Enabled = true;
                }
            }
        }
    }


    public void EnablePlayingControllersOnly()
    { 
        

        // Playing controllers are those with a nonzero ControllerSide. Every other slot is
        // disabled.
        List<MenuPlayer> playersInGame = this.GetPlayingControllers();
        foreach (MenuPlayer ctrl in m_MenuControllers)
        { 
            if (playersInGame.Contains(ctrl))
            {
                ctrl.Enabled = true;
            }
            else
            {
                ctrl.Enabled = false;
            }
        }
    }


    // enable controller
    public void EnableOnlyController(int ctrlToEnable)
    {
         DisableAllControllers();

         // As in ValidMainMenuControllerAs, a keyboard index enables the KeyboardMenu slot instead
         // of its own slot. The enabled slot's timers are reset.
         if (false == IsKbController((EController)ctrlToEnable))
         {
             m_MenuControllers[ctrlToEnable].Enabled = true;
             m_MenuControllers[ctrlToEnable].ResetControllerTimers();
         }
         else
         {
             m_MenuControllers[(int)EController.KeyboardMenu].Enabled = true;
             m_MenuControllers[(int)EController.KeyboardMenu].ResetControllerTimers();
         }
    }


    // enable all keyboards
    public void EnableMultiplesKeyboards() 
    { 
        // Leaves exactly Keyboard1 and Keyboard2 enabled, which is the two-keyboard layout.
        DisableAllControllers();

        m_MenuControllers[(int)EController.Keyboard1].Enabled = true;
        m_MenuControllers[(int)EController.Keyboard1].ResetControllerTimers();

        m_MenuControllers[(int)EController.Keyboard2].Enabled = true;
        m_MenuControllers[(int)EController.Keyboard2].ResetControllerTimers();
    }


    // exit menu
    public void ExitMenu()
    {
        m_IsMenu = false;
        DisableAllControllers();
        // Menu mode is cleared first, so Update locks input from the next frame on.
        m_GuiFSM.ExitAllStates();
        m_GuiFSM.DeleteCurrentButton();
    }


    // Controller activation
    public void DeleteController(EController ctrl)
    {
        if (m_MenuControllers != null)
        {
            // Out-of-range values are logged and ignored. An already empty slot is skipped
            // silently.
            if ((int)ctrl >= 0 && (int)ctrl < 8)
            {
                if (m_MenuControllers[(int)ctrl] != null)
                {
                    // Controls are unregistered before Shutdown, and the slot is then nulled so
                    // later loops skip it.
                    m_MenuControllers[(int)ctrl].UnregisterControls();
                    m_MenuControllers[(int)ctrl].Shutdown();
                    m_MenuControllers[(int)ctrl] = null;
                }
            }
            else
            {
                Logger.Log("Gui", "DeactivateController: Invalid index: " + ctrl);
            }
        }
        else
        {
            Logger.Log("Gui", "DeactivateController: No MenuController");
        }
    }

    public void DeleteAllControllers()
    {
        for (int i = 0; i < 8; i++)
        {
            DeleteController((EController)i);
        }
    }

    public void CreateAllControllers()
    {
        // Existing controllers are deleted first, so calling this again unregisters the old
        // controls before registering new ones.
        DeleteAllControllers();

        for (int i = 0; i < 8; i++)
        {
            // Player ids are one-based. Example: slot 0 gets player id 1 and slot 7 gets id 8.
            m_MenuControllers[i] = new MenuPlayer((EPlayerId)(i + 1), (EController)i);
            m_MenuControllers[i].SetControllable(null);
            m_MenuControllers[i].LoadProfile();
            m_MenuControllers[i].RegisterControls();
        }

        m_IsMenu = true;
    }


    // pause Controller
    public void PauseController(object pausingObject)
    {
        m_IsPaused = true;

        // from InputTestScreen
        Singleton<InputManager>.Instance.InputLocked = true;

        // Any object can act as a token. m_IsPaused stays set until every token has been removed.
        m_PausedControllers.Add(pausingObject);
    }


    public void ResumeController(object pausingObject)
    {
        // The lock is lifted below even when tokens remain, but Update relocks input on the next
        // frame while the list is not empty.
        m_PausedControllers.Remove(pausingObject);
        if (0 == m_PausedControllers.Count)
        {
            m_IsPaused = false;
        }

        // from InputTestScreen
        Singleton<InputManager>.Instance.InputLocked = false;
    }


    // pause game
    public void JustPauseGame()
    {
        // Pauses gameplay and opens every controller for menu input, without pushing any pause
        // screen states.
        m_IsMenu = true;
        m_IsPaused = true;
        m_PauseManager.Pause((PauseManager.ELayer)3, -2);

        EnableAllControllers();
    }


    public void JustUnPauseGame()
    {
        m_IsMenu = false;

        m_GuiFSM.DeleteCurrentButton();
        m_IsPaused = false;

        DisableAllControllers();

        // Resumes the same pause layer and argument that JustPauseGame and ActivatePause pause
        // with.
        m_PauseManager.Resume((PauseManager.ELayer)3, -2);
    }


    // Activate
    public void ActivatePause(EController pausingCtrl)
    {
        if (m_AllowPause)
        {
            m_IsMenu = true;
            m_IsPaused = true;
            // Controllers are enabled in two steps. First only the pausing controller is enabled,
            // which maps keyboards to KeyboardMenu. Then, in two-keyboard mode with a keyboard as
            // the pauser, that is replaced by Keyboard1 plus Keyboard2, so either player can drive
            // the pause menu.
            m_PauseControllerIndex = (int)pausingCtrl;

            bool keyboardMulti = (bool)m_SaveManager.GetValue("ModeTwoKeyboards");
        
            EnableOnlyController(m_PauseControllerIndex);

            if (true == keyboardMulti && true == IsKbController((EController)m_PauseControllerIndex))
            {
                EnableMultiplesKeyboards();
            }

            // The pause states are created on the first pause and reused afterwards.
            if (m_PauseForeground == null)
            {
                m_PauseForeground = new GuiInGamePause();
            }

            if (m_PauseFooterForeground == null)
            {
                m_PauseFooterForeground = new FooterLegendInGamePause();
            }


            // Main pause
            m_PauseForeground.IsForeGround = false;

            m_PauseManager.Pause((PauseManager.ELayer)3, -2);     // pause gameplay

            m_GuiFSM.ActivateState(m_PauseForeground);
            m_GuiFSM.ActivateState(m_PauseFooterForeground);

            MelvoNia.Main.ShowCursor(true);
            // Sets GamePauseSecurity on all eight players for the duration of the pause.
            // DeactivatePause clears it.
            LockPauseSecurity(true);
        }
    }


    // Desactivate
    public void DeactivatePause(EController unpausingCtrl)
    {
        bool isControllerValid = false;

        // both cbontroller can unpause
        isControllerValid |= ((int)unpausingCtrl == m_PauseControllerIndex);

        // keyboard has two controllers
        if (unpausingCtrl == EController.KeyboardMenu)
        {
            // Example: the game was paused from Keyboard2, and KeyboardMenu now asks to unpause.
            // KeyboardMenu differs from the stored index, but the stored index is a keyboard, so
            // the request is accepted.
            isControllerValid |= IsKbController((EController)m_PauseControllerIndex);
        }

        if (isControllerValid == true)
        {
            // Stops a further pause request in this frame. Update allows pausing again on its next
            // run.
            m_AllowPause = false;

            m_PauseControllerIndex = -1;
            m_GuiFSM.DeleteCurrentButton();
            m_IsPaused = false;

            DisableAllControllers();

            // The main pause state was marked IsForeGround = false in ActivatePause, while the
            // footer is removed explicitly by name below.
            m_GuiFSM.ExitAllNoForeGrounds();

            // sound
            PlaySound(GuiAudio.EMenuSounds.Cancel);

            // Footer
            if (m_PauseFooterForeground != null)
            {
                m_GuiFSM.RemoveState(m_PauseFooterForeground.Name);
            }

            m_PauseManager.Resume((PauseManager.ELayer)3, -2);     // resume gameplay

            LockPauseSecurity(false);
            m_IsMenu = false;
        }

        // The cursor is hidden even when the request came from another controller and the pause
        // stays open.
        MelvoNia.Main.ShowCursor(false);
    }

    public int GetKBMode()
    {
        // Slots are checked in priority order. Keyboard1 gives 1 (two-keyboard layout),
        // KeyboardMenu gives 2, and Keyboard1Only gives 3. When none of them is enabled, the
        // result is also 2.
        int ret = 0;

        if (m_MenuControllers[(int)EController.Keyboard1].Enabled == true)
        {
            ret = 1;
        }
        else if (m_MenuControllers[(int)EController.KeyboardMenu].Enabled == true)
        {
            ret = 2;
        }
        else if (m_MenuControllers[(int)EController.Keyboard1Only].Enabled == true)
        {
            ret = 3;
        }
        else
        {
            ret = 2;
        }
    
        return ret;
    }

    // is a kb
    public bool IsKbController(EController ctrl)
    {
        // KeyboardMenu is not counted as a keyboard here, so it is never redirected to itself by
        // the keyboard mapping.
        return (ctrl == EController.Keyboard1 ||
                ctrl == EController.Keyboard2 ||
                ctrl == EController.Keyboard1Only );
    }


    // reset all controllers timers 
    public void ResetAllControllersTimers()
    { 
        // Like the other all-slot loops, this expects every slot to be filled.
        foreach (MelvoNia.HumanPlayer.MenuPlayer player in m_MenuControllers)
        {
            player.ResetControllerTimers();
        }
    }


    // alllow all controller timers 
    public void EnableAllControllersTimers()
    { 
        foreach (MelvoNia.HumanPlayer.MenuPlayer player in m_MenuControllers)
        {
            player.AllowControllerTimers();
        }
    }


    private void LockPauseSecurity(bool shouldLock)
    {
        foreach (MelvoNia.HumanPlayer.MenuPlayer player in m_MenuControllers)
        {
            player.GamePauseSecurity = shouldLock;
        }
    }


    ////////////////////////////////////////////////////////////////////////////
    // Get/Set
    #region accessors


    // get Current Controller
    public EController CurrentController
    {
        get { return m_CurrentController; }
    }

    // get MenuController
    public MenuPlayer Controller(EController ctrl)
    {
        MenuPlayer controller = m_MenuControllers[(int)ctrl];
        // An empty slot is logged but still returned as null. An out-of-range value throws
        // instead.
        if (null != controller)
        {
            return controller;
        }

        JalbeVio.Logger.Log("Gui", "GuiManager.Controller: no controller" + ctrl);

        return controller;
    }


    // Get GUI FSM
    public GuiFSM GetGuiFSM
    {
        get { return m_GuiFSM; }
    }


    // get GuiGoRoot
    public GameObject GuiGoRoot
    {
        get { return m_GuiGoRoot; }
    }


    // get/set IsPaused
    public bool IsPaused
    {
        get { return m_IsPaused; }
        set { m_IsPaused = value; }
    }


    // get PauseController
    public MelvoNia.HumanPlayer.MenuPlayer GetPauseController()
    {
        // Indexes with m_PauseControllerIndex, so it is only usable between ActivatePause and
        // DeactivatePause, which sets the index to -1.
        MelvoNia.HumanPlayer.MenuPlayer playerPauseController = m_MenuControllers[m_PauseControllerIndex];
        return playerPauseController;
    }

    public int GetPauseControllerIndex()
    { 
    return m_PauseControllerIndex;
    }


    // get MainMenuController
    public MenuPlayer GetMainMenuController()
    {
        // m_MainMenuControllerIndex starts at 0, so this returns slot 0 until a controller is
        // validated.
        return m_MenuControllers[m_MainMenuControllerIndex];
    }


    // get Controllers
    public MenuPlayer[] GetControllers()
    {
        // Returns the live array, so changes made by the caller affect the manager's slots.
        return m_MenuControllers;
    }


    // get Controllers
    public MenuPlayer[] GetActiveControllers()
    {
        List<MenuPlayer> controllers = new List<MenuPlayer>();
        for (int i = 0; i < 8; i++)
        {
            if (m_MenuControllers[i].Enabled == true)
            {
                // Each enabled controller is written to the Unity log as it is collected.
                UnityEngine.Debug.Log("GetActiveControllers" + m_MenuControllers[i].Controller + " is enable");
                controllers.Add(m_MenuControllers[i]);
            }
        }
        return controllers.ToArray();
    }


    public List<MenuPlayer> GetPlayingControllers()
    {
        List<MenuPlayer> activeControllers = new List<MenuPlayer>();
        for (int i = 0; i < 8; i++)
        {
            // Only controllers with a nonzero ControllerSide are returned. Enabled state does not
            // matter here.
            if (m_MenuControllers[i].ControllerSide != 0)
            {
                activeControllers.Add(m_MenuControllers[i]);
            }
        }

        return activeControllers;
    }


    // Get Is Menu
    public bool IsMenu
    {
        get { return m_IsMenu; }
        set { m_IsMenu = value; }
    }

    public bool LimitClearMode
    {
        // Write-only. Clear reads the flag and resets it.
        set { m_LimitClearMode = value; }
    }

    public bool IsAnyControllerValidated
    {
        // Set by ValidMainMenuControllerAs. Nothing in this class resets it, Clear included.
        get { return m_IsAnyControllerValidated; }
    }
    #endregion    //ACCESSOR
}
}
