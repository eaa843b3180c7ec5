using UnityEngine;
using Sports;
using Sports.HumanPlayer;
using Sports.Avatar;
using Sports.Team;
using System.Collections.Generic;
using XInputDotNetPure;
using JalbeVio;
using JalbeVio.XKInput;

namespace MelvoNia.HumanPlayer
{
    /// <summary>
    /// Human player.
    /// </summary>
    public class HumanPlayer<AvatarInterface, TeamInterface> : AHumanPlayer<HumanPlayer<AvatarInterface, TeamInterface>, IController<AvatarInterface>,
                                                                            AvatarInterface>, IController<AvatarInterface>
        where AvatarInterface : IAvatar where TeamInterface : ITeam<AvatarInterface>
    {
        private Color m_PlayerColor = Color.black;

        private Color m_CurrentColor = Color.black;

        /// <summary>
        /// Controller type.
        /// </summary>
        protected Constants.Game.EController m_ControllerType;

        /// <summary>
        /// The profile fun dictionary.
        /// </summary>
        protected Dictionary<string, InputCallbackParam> m_ProfileFuncs;

        private TeamInterface m_Team = default(TeamInterface);
        private HumanPlayer<AvatarInterface, TeamInterface>[] m_HumanPlayersInTeam;
        private int m_HumanPlayersInTeamCount;

        /// <summary>
        /// The input listener.
        /// </summary>
        protected InputListener m_InputListener;

        /// <summary>
        /// The current state.
        /// </summary>
        private GamePadState m_CurrentState = default(GamePadState);

        /// <summary>
        /// The previous state.
        /// </summary>
        private GamePadState m_PreviousState = default(GamePadState);

        /// <summary>
        /// The button B count.
        /// </summary>
        protected int m_ButtonBCount = 0;

        /// <summary>
        /// The button B current.
        /// </summary>
        private int m_ButtonBCurrent = 0;

        /// <summary>
        /// The button B arguments.
        /// </summary>
        private object m_ButtonBArgs = null;

        /// <summary>
        /// The button B last pressed.
        /// </summary>
        private bool m_ButtonBLastPressed = false;

        protected bool m_UseXboxController = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="MelvoNia.HumanPlayer.HumanPlayer`2"/> class.
        /// </summary>
        /// <param name="playerId">Player identifier.</param>
        /// <param name="dataTable">Data table.</param>
        public HumanPlayer(Constants.Game.EPlayerId playerId, ADataTable dataTable)
            : this(playerId, dataTable, Constants.Game.EController.GamePad1)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MelvoNia.HumanPlayer.HumanPlayer`2"/> class.
        /// </summary>
        /// <param name="playerId">Player identifier.</param>
        /// <param name="dataTable">Data table.</param>
        /// <param name="ctrlType">Ctrl type.</param>
        public HumanPlayer(Constants.Game.EPlayerId playerId, ADataTable dataTable, Constants.Game.EController ctrlType)
            : base(dataTable, 3)
        {
            m_PlayerName = "Player " + playerId.ToString();
            m_ControllerType = ctrlType;

            int count = 3;
            m_HumanPlayersInTeam = new HumanPlayer<AvatarInterface, TeamInterface>[count];

            

            m_ProfileFuncs = new Dictionary<string, InputCallbackParam>();

            // s_InputManager is static, and a static field in a generic class exists once per
            // closed type, so each HumanPlayer<A, T> combination fetches its own reference.
            if (null == HumanPlayer<AvatarInterface, TeamInterface>.s_InputManager)
            { 
                Singleton<InputManager>.GetInstance(ref HumanPlayer<AvatarInterface, TeamInterface>.s_InputManager);
            }

            switch (m_ControllerType)
            {
                case Constants.Game.EController.GamePad1:
                case Constants.Game.EController.GamePad2:
                case Constants.Game.EController.GamePad3:
                case Constants.Game.EController.GamePad4:
                    {
                        // Prime both states from the same read, so the first poll does not report
                        // buttons already held at creation as fresh presses.
                        m_PreviousState = m_CurrentState = GamePad.GetState((PlayerIndex)m_ControllerType);
                    }
                    break;
            }

            m_PlayerColor = Constants.Game.GetControllerColor(m_ControllerType);
            // The current color starts as the controller's color and can be changed later without
            // losing PlayerColor.
            m_CurrentColor = m_PlayerColor;
        }

        //Input Manager
        static InputManager s_InputManager = null;

        /// <summary>
        /// Loads the profile.
        /// </summary>
        /// <returns>true, if profile was loaded, false otherwise.</returns>
        public override bool LoadProfile()
        {
            // Call once per instance. Dictionary.Add throws on a key that is already present, and
            // a second keyboard run would also raise m_ButtonBCount again.
            int devId = 0;

            object obj = SaveManager.Instance.GetValue("UseXboxController");

            // The saved choice is applied only when the stored value passes the check; otherwise
            // the default of reading pads through the listener stays.
            if (obj.IsValid("SaveManager.UseXboxController"))
            {
                m_UseXboxController = (bool)obj;
            }

            switch (m_ControllerType)
            {
                case Constants.Game.EController.Keyboard1:
                case Constants.Game.EController.Keyboard2:
                case Constants.Game.EController.Keyboard1Only:
                    // Suffix is the enum offset from Keyboard1 plus one, so Keyboard1 gives 1. The
                    // 2 and 3 checks below therefore depend on the order of EController, and
                    // reordering it renames every keyboard key built here.
                    devId = (int)m_ControllerType - (int)Constants.Game.EController.Keyboard1 + 1;    ///< <see cref="MelvoNia.Constants.Game.EController"/>

                    m_ProfileFuncs.Add("ArrowsK" + devId, MoveAxisCB);
                    m_ProfileFuncs.Add("ButtonAK" + devId, ButtonACB);
                    m_ProfileFuncs.Add("ButtonBK" + devId, ButtonBCB);
                    ++m_ButtonBCount;
                    m_ProfileFuncs.Add("ButtonXK" + devId, ButtonXCB);
                    m_ProfileFuncs.Add("ButtonYK" + devId, ButtonYCB);
                    m_ProfileFuncs.Add("ButtonLBK" + devId, ButtonLBCB);
                    m_ProfileFuncs.Add("ButtonRBK" + devId, ButtonRBCB);
                    m_ProfileFuncs.Add("ButtonBackK" + devId, ButtonBackCB);
                    
                    if (2 != devId)
                    {
                        m_ProfileFuncs.Add("ButtonStartSelectK" + devId, ButtonStartCB);
                    }
                    else
                    {
                        // The second keyboard listens on set 1's start/select key, so Keyboard1
                        // and Keyboard2 share one start binding rather than having a "K2" one.
                        m_ProfileFuncs.Add("ButtonStartSelectK" + 1, ButtonStartCB);
                    }
                    // Escape opens start for every keyboard profile, whatever its suffix.
                    m_ProfileFuncs.Add("ButtonEscapeStdKB", ButtonStartCB);

                    // Only the third profile also binds space to B, which is why the B source
                    // count rises to 2 here.
                    if (3 == devId)
                    {
                        m_ProfileFuncs.Add("ButtonSpaceStdKB", ButtonBCB);
                        ++m_ButtonBCount;
                    }

                    break;
                case Constants.Game.EController.GamePad1:
                case Constants.Game.EController.GamePad2:
                case Constants.Game.EController.GamePad3:
                case Constants.Game.EController.GamePad4:
                    // When pads are read directly, no pad entries are added at all, and
                    // UpdateGamePad feeds every action instead of the listener.
                    if (false == m_UseXboxController)
                    {
                        // Pad suffix is the raw enum value plus one, and the same value is cast to
                        // PlayerIndex when pads are read directly. So GamePad1..GamePad4 must line
                        // up with PlayerIndex One..Four for the key names and the polled pad to
                        // match.
                        devId = (int)m_ControllerType + 1;  ///< <see cref="MelvoNia.Constants.Game.EController"/>

                        m_ProfileFuncs.Add("RunAxisPad" + devId, MoveAxisCB);
                        m_ProfileFuncs.Add("ButtonA" + devId, ButtonACB);
                        m_ProfileFuncs.Add("ButtonB" + devId, ButtonBCB);
                        m_ProfileFuncs.Add("ButtonX" + devId, ButtonXCB);
                        m_ProfileFuncs.Add("ButtonY" + devId, ButtonYCB);
                        m_ProfileFuncs.Add("ButtonLB" + devId, ButtonLBCB);
                        m_ProfileFuncs.Add("ButtonRB" + devId, ButtonRBCB);
                        m_ProfileFuncs.Add("ButtonLT" + devId, ButtonLTCB);
                        m_ProfileFuncs.Add("ButtonRT" + devId, ButtonRTCB);
                        m_ProfileFuncs.Add("ButtonBack" + devId, ButtonBackCB);
                        m_ProfileFuncs.Add("ButtonStart" + devId, ButtonStartCB);

                        // A pad has a single B source, so every B call goes straight through the
                        // merge in ButtonBCB.
                        m_ButtonBCount = 1;
                    }
                    break;

                default:
                    m_ButtonBCount = 1;
                    break;
            }

            return true;
        }

        /// <summary>
        /// Registers controls.
        /// </summary>
        /// <returns>true, if controls was registered, false otherwise.</returns>
        public override bool RegisterControls()
        {
            // The input manager loads bindings for the running platform before the listener is
            // built. LoadProfile must already have filled m_ProfileFuncs, since its entries are
            // copied here.
            s_InputManager.Load(Application.platform);

            m_InputListener = new InputListener();


            foreach (string key in m_ProfileFuncs.Keys)
            {
                m_InputListener.AddEntry(key, m_ProfileFuncs[key]);
            }

            return true;
        }

        /// <summary>
        /// Unregisters the controls.
        /// </summary>
        public override void UnregisterControls()
        {
            if (null != m_InputListener)
            {
                // Unregistering before any listener exists does nothing.
                s_InputManager.RemoveListener(m_InputListener);
            }
        }

        /// <summary>
        /// Adds the team player in team.
        /// </summary>
        public void AddPlayerInTeam(HumanPlayer<AvatarInterface, TeamInterface> humanPlayer)
        {
            // No bounds or duplicate check is done here, so each teammate must be added once and
            // at most three in total.
            m_HumanPlayersInTeam[m_HumanPlayersInTeamCount] = humanPlayer;
            ++m_HumanPlayersInTeamCount;
        }

        /// <summary>
        /// Check if player is controlling the same controllable.
        /// </summary>
        /// <returns>true if this controllable is already controller by this player or any of its team</returns>
        /// <param name="controllable">Controllable.</param>
        public virtual bool IsAlreadyControlled(AvatarInterface controllable)
        {
            // The object casts force a reference comparison, since == is not available on the
            // unconstrained generic parameter and any overridden equality must not count.
            if ((object)m_Controllable == (object)controllable)
                return true;

            for (int i = 0; i < m_HumanPlayersInTeamCount; ++i)
            {
                // Each stored teammate must be non-null, because its Controllable is read without
                // a check.
                if ((object)m_HumanPlayersInTeam[i].Controllable == (object)controllable)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        public override void Update()
        {
            base.Update();

            switch (m_ControllerType)
            {
                case Constants.Game.EController.Keyboard1:
                case Constants.Game.EController.Keyboard2:
                case Constants.Game.EController.Keyboard1Only:
                // Keyboard devices get their input through the listener callbacks, so the
                // per-frame keyboard update has nothing to poll.
                case Constants.Game.EController.KeyboardMenu:
                    UpdateKeyboard();
                    break;
                case Constants.Game.EController.GamePad1:
                case Constants.Game.EController.GamePad2:
                case Constants.Game.EController.GamePad3:
                case Constants.Game.EController.GamePad4:
                    UpdateGamePad();
                    break;
                default:
                    // Any other controller type is logged every frame and gets no input.
                    JalbeVio.Logger.Log("Error", "ControllerType is not yet considered: " + m_ControllerType);
                    break;
            }

        }

        /// <summary>
        /// Shutdown this instance.
        /// </summary>
        public override void Shutdown()
        {
            // Remove the listener before base shutdown, so no callback reaches a controller that
            // is being torn down.
            UnregisterControls();
            base.Shutdown();
        }

        /// <summary>
        /// Updates the gamepad.
        /// </summary>
        private void UpdateGamePad()
        {

            // Pads are polled only when direct reading is chosen; otherwise their input comes
            // through listener callbacks like the keyboards.
            if (m_UseXboxController)
            {

                m_CurrentState = GamePad.GetState((PlayerIndex)m_ControllerType);

                // While the pad is disconnected no actions are sent, so the last movement and
                // button state sent stay as they were.
                if (m_CurrentState.IsConnected)
                {
                    if (m_CurrentState.DPad.Left == ButtonState.Pressed || m_CurrentState.DPad.Right == ButtonState.Pressed ||
                        m_CurrentState.DPad.Down == ButtonState.Pressed || m_CurrentState.DPad.Up == ButtonState.Pressed)
                    {
                        Vector3 axis = Vector3.zero;
                        // XInputDotNetPure's ButtonState has Pressed as 0 and Released as 1, so
                        // holding only Left gives 0 - 1 = -1 on x. Holding only Up gives 1 - 0 =
                        // +1 on z.
                        axis.x = (int)m_CurrentState.DPad.Left - (int)m_CurrentState.DPad.Right;
                        axis.y = 0;
                        axis.z = (int)m_CurrentState.DPad.Down - (int)m_CurrentState.DPad.Up;
                        // Normalize so a diagonal such as (-1, 0, 1) has length 1 and is no faster
                        // than a single direction.
                        MoveAxis(axis.NormalizedSafe());
                    }
                    else
                    {
                        // The stick is passed unnormalized so its partial deflection keeps its
                        // analog strength. The D-pad above takes priority over it while any of its
                        // directions is held.
                        MoveAxis(new Vector3(m_CurrentState.ThumbSticks.Left.X, 0.0f, m_CurrentState.ThumbSticks.Left.Y));
                    }
                    // Transit is true on both press and release, meaning the state differs from
                    // the previous poll.
                    ButtonA(m_CurrentState.Buttons.A == ButtonState.Pressed, m_CurrentState.Buttons.A != m_PreviousState.Buttons.A);
                    ButtonB(m_CurrentState.Buttons.B == ButtonState.Pressed, m_CurrentState.Buttons.B != m_PreviousState.Buttons.B);
                    ButtonX(m_CurrentState.Buttons.X == ButtonState.Pressed, m_CurrentState.Buttons.X != m_PreviousState.Buttons.X);
                    ButtonY(m_CurrentState.Buttons.Y == ButtonState.Pressed, m_CurrentState.Buttons.Y != m_PreviousState.Buttons.Y);
                    ButtonLB(m_CurrentState.Buttons.LeftShoulder == ButtonState.Pressed, m_CurrentState.Buttons.LeftShoulder !=
                        m_PreviousState.Buttons.LeftShoulder);
                    ButtonRB(m_CurrentState.Buttons.RightShoulder == ButtonState.Pressed, m_CurrentState.Buttons.RightShoulder !=
                        m_PreviousState.Buttons.RightShoulder);
                    ButtonBack(m_CurrentState.Buttons.Back == ButtonState.Pressed, m_CurrentState.Buttons.Back != m_PreviousState.Buttons.Back);
                    ButtonStart(m_CurrentState.Buttons.Start == ButtonState.Pressed, m_CurrentState.Buttons.Start != m_PreviousState.Buttons.Start);
                    ButtonLT(m_CurrentState.Triggers.Left);
                    ButtonRT(m_CurrentState.Triggers.Right);
                    ButtonLS(m_CurrentState.Buttons.LeftStick == ButtonState.Pressed, m_CurrentState.Buttons.LeftStick != m_PreviousState.Buttons.LeftStick);
                    ButtonRS(m_CurrentState.Buttons.RightStick == ButtonState.Pressed, m_CurrentState.Buttons.RightStick != m_PreviousState.Buttons.RightStick);
                }

                // Stored every poll, even when the pad is disconnected, so the next transit
                // compares against the most recent read.
                m_PreviousState = m_CurrentState;
            }
        }

        /// <summary>
        /// Updates the keyboard.
        /// </summary>
        private void UpdateKeyboard()
        {

        }

        /// <summary>
        /// Move Axis horizontal/vertical
        /// Param:
        ///     float[]
        /// </summary>
        /// <param name="param">Parameter.</param>
        protected bool MoveAxisCB(object param)
        {
            float[] axes = (float[])param;

            // The first axis drives x and the second drives z; y stays 0 so movement keeps to the
            // ground plane.
            Vector3 axis = new Vector3(axes[0], 0.0f, axes[1]);
            MoveAxis(axis.NormalizedSafe());
            return false;
        }

        /// <summary>
        /// Button the start (back in unity means start on the controller)
        /// Param:
        ///     bool[] - pressed, transited
        /// </summary>
        /// <param name="pressed">Pressed.</param>
        protected bool ButtonStartCB(object pressed)
        {
            ButtonStart(((bool[])pressed)[0], ((bool[])pressed)[1]);
            return false;
        }

        /// <summary>
        /// Buttons the back.
        /// Param:
        ///     bool[] - pressed, transited
        /// </summary>
        /// <param name="pressed">Pressed.</param>
        protected bool ButtonBackCB(object pressed)
        {
            ButtonBack(((bool[])pressed)[0], ((bool[])pressed)[1]);
            return false;
        }

        /// <summary>
        /// Buttons the help.
        /// Param:
        ///     bool[] - pressed, transited
        /// </summary>
        /// <param name="pressed">Pressed.</param>
        protected bool ButtonHelpCB(object pressed)
        {
            ButtonHelp(((bool[])pressed)[0], ((bool[])pressed)[1]);
            return false;
        }

        /// <summary>
        /// Buttons the A.
        /// Param:
        ///     bool[] - pressed, transited
        /// </summary>
        /// <param name="pressed">Pressed.</param>
        protected bool ButtonACB(object pressed)
        {
            ButtonA(((bool[])pressed)[0], ((bool[])pressed)[1]);
            return false;
        }

        /// <summary>
        /// Buttons the B.
        /// Param:
        ///     bool[] - pressed, transited
        /// </summary>
        /// <param name="pressed">Pressed.</param>
        protected bool ButtonBCB(object pressed)
        {
            // B can reach this callback from more than one key (m_ButtonBCount sources, set in
            // LoadProfile), so calls are gathered until every source has reported in this cycle.
            // Only then is a single merged ButtonB sent. With Keyboard1Only, ButtonBK3 and
            // ButtonSpaceStdKB both map here, so the count is 2: the first call is parked and the
            // second one sends. This relies on each source firing exactly once per cycle, because
            // one shared counter pairs them up.
            if (++m_ButtonBCurrent == m_ButtonBCount)
            {
                bool buttonPressed = ((bool[])pressed)[0];
                if (null != m_ButtonBArgs)
                {
                    // OR the pending source into this one, so B reads as held while either key is
                    // down.
                    buttonPressed |= ((bool[])m_ButtonBArgs)[0];
                    m_ButtonBArgs = null;
                }

                // The transit passed in by the listener is ignored. The edge is worked out from
                // the merged state instead; otherwise releasing one of two held keys would report
                // a release while B still counts as pressed.
                bool transit = m_ButtonBLastPressed != buttonPressed;
                m_ButtonBLastPressed = buttonPressed;
                ButtonB(buttonPressed, transit);
                m_ButtonBCurrent = 0;
            }
            else
            {
                // Only one pending argument is kept, which is enough for the two sources the
                // profile registers at most.
                m_ButtonBArgs = pressed;
            }
            return false;
        }

        /// <summary>
        /// Buttons the X.
        /// Param:
        ///     bool[] - pressed, transited
        /// </summary>
        /// <param name="pressed">Pressed.</param>
        protected bool ButtonXCB(object pressed)
        {
            ButtonX(((bool[])pressed)[0], ((bool[])pressed)[1]);
            return false;
        }

        /// <summary>
        /// Buttons the Y.
        /// Param:
        ///     bool[] - pressed, transited
        /// </summary>
        /// <param name="pressed">Pressed.</param>
        protected bool ButtonYCB(object pressed)
        {
            ButtonY(((bool[])pressed)[0], ((bool[])pressed)[1]);
            return false;
        }

        /// <summary>
        /// Buttons the LB.
        /// Param:
        ///     bool[] - pressed, transited
        /// </summary>
        /// <param name="pressed">Pressed.</param>
        protected bool ButtonLBCB(object pressed)
        {
            ButtonLB(((bool[])pressed)[0], ((bool[])pressed)[1]);
            return false;
        }

        /// <summary>
        /// Buttons the RB.
        /// Param:
        ///     bool[] - pressed, transited
        /// </summary>
        /// <param name="pressed">Pressed.</param>
        protected bool ButtonRBCB(object pressed)
        {
            ButtonRB(((bool[])pressed)[0], ((bool[])pressed)[1]);
            return false;
        }

        /// <summary>
        /// Buttons the L.
        /// Param:
        ///     float[] - triggerPressure
        /// </summary>
        /// <param name="trigger">Trigger.</param>
        protected bool ButtonLTCB(object trigger)
        {
            // A null argument means the trigger is not reported and is sent as zero pressure.
            if (null != trigger)
            {
                if (false == m_UseXboxController)
                {
                    ButtonLT(((float[])trigger)[0]);
                }
            }
            else
            {
                ButtonLT(0);
            }
            return false;
        }

        /// <summary>
        /// Buttons the R.
        /// Param:
        ///     float[] - triggerPressure
        /// </summary>
        /// <param name="trigger">Trigger.</param>
        protected bool ButtonRTCB(object trigger)
        {
            // A null argument means the trigger is not reported and is sent as zero pressure.
            if (null != trigger)
            {
                if (false == m_UseXboxController)
                {
                    ButtonRT(((float[])trigger)[0]);
                }
            }
            else
            {
                ButtonRT(0.0f);
            }
            return false;
        }

        /// <summary>
        /// Buttons the left stick.
        /// </summary>
        /// <returns><c>true</c>, if LS was buttoned, <c>false</c> otherwise.</returns>
        /// <param name="pressed">Pressed.</param>
        protected bool ButtonLSCB(object pressed)
        {
            ButtonLS(((bool[])pressed)[0], ((bool[])pressed)[1]);
            return false;
        }

        /// <summary>
        /// Buttons the right stick.
        /// </summary>
        /// <returns><c>true</c>, if RS was buttoned, <c>false</c> otherwise.</returns>
        /// <param name="pressed">Pressed.</param>
        protected bool ButtonRSCB(object pressed)
        {
            ButtonRS(((bool[])pressed)[0], ((bool[])pressed)[1]);
            return false;
        }

        /// <summary>
        /// Move the axis.
        /// </summary>
        /// <param name="axis">Axis.</param>
        public void MoveAxis(Vector3 axis)
        {
            // Input that arrives while disabled is dropped, not queued, and always goes to the
            // controller at m_CurrentControllerActive.
            if (m_Enabled)
            {
                m_Controllers[m_CurrentControllerActive].MoveAxis(axis);
            }
        }

        /// <summary>
        /// Buttons the start.
        /// </summary>
        /// <param name="pressed">Pressed.</param>
        /// <param name="transit">Transit.</param>
        public void ButtonStart(bool pressed, bool transit)
        {
            if (m_Enabled)
            {
                m_Controllers[m_CurrentControllerActive].ButtonStart(pressed, transit);
            }
        }

        /// <summary>
        /// Buttons the back.
        /// </summary>
        /// <param name="pressed">Pressed.</param>
        /// <param name="transit">Transit.</param>
        public void ButtonBack(bool pressed, bool transit)
        {
            if (m_Enabled)
            {
                m_Controllers[m_CurrentControllerActive].ButtonBack(pressed, transit);
            }
        }

        /// <summary>
        /// Buttons the help.
        /// </summary>
        /// <param name="pressed">Pressed.</param>
        /// <param name="transit">Transit.</param>
        public void ButtonHelp(bool pressed, bool transit)
        {
            if (m_Enabled)
            {
                m_Controllers[m_CurrentControllerActive].ButtonHelp(pressed, transit);
            }
        }

        /// <summary>
        /// Buttons the A.
        /// </summary>
        /// <param name="pressed">Pressed.</param>
        /// <param name="transit">Transit.</param>
        public void ButtonA(bool pressed, bool transit)
        {
            if (m_Enabled)
            {
                m_Controllers[m_CurrentControllerActive].ButtonA(pressed, transit);
            }
        }

        /// <summary>
        /// Buttons the B.
        /// </summary>
        /// <param name="pressed">Pressed.</param>
        /// <param name="transit">Transit.</param>
        public void ButtonB(bool pressed, bool transit)
        {
            if (m_Enabled)
            {
                m_Controllers[m_CurrentControllerActive].ButtonB(pressed, transit);
            }
        }

        /// <summary>
        /// Buttons the X.
        /// </summary>
        /// <param name="pressed">Pressed.</param>
        /// <param name="transit">Transit.</param>
        public void ButtonX(bool pressed, bool transit)
        {
            if (m_Enabled)
            {
                m_Controllers[m_CurrentControllerActive].ButtonX(pressed, transit);
            }
        }

        /// <summary>
        /// Buttons the Y.
        /// </summary>
        /// <param name="pressed">Pressed.</param>
        /// <param name="transit">Transit.</param>
        public void ButtonY(bool pressed, bool transit)
        {
            if (m_Enabled)
            {
                m_Controllers[m_CurrentControllerActive].ButtonY(pressed, transit);
            }
        }

        /// <summary>
        /// Buttons the LB.
        /// </summary>
        /// <param name="pressed">Pressed.</param>
        /// <param name="transit">Transit.</param>
        public void ButtonLB(bool pressed, bool transit)
        {
            if (m_Enabled)
            {
                m_Controllers[m_CurrentControllerActive].ButtonLB(pressed, transit);
            }
        }

        /// <summary>
        /// Buttons the RB.
        /// </summary>
        /// <param name="pressed">Pressed.</param>
        /// <param name="transit">Transit.</param>
        public void ButtonRB(bool pressed, bool transit)
        {
            if (m_Enabled)
            {
                m_Controllers[m_CurrentControllerActive].ButtonRB(pressed, transit);
            }
        }

        /// <summary>
        /// Buttons the L.
        /// </summary>
        /// <param name="pressure">Pressure.</param>
        public void ButtonLT(float pressure)
        {
            if (m_Enabled)
            {
                m_Controllers[m_CurrentControllerActive].ButtonLT(pressure);
            }
        }

        /// <summary>
        /// Buttons the R.
        /// </summary>
        /// <param name="pressure">Pressure.</param>
        public void ButtonRT(float pressure)
        {
            if (m_Enabled)
            {
                m_Controllers[m_CurrentControllerActive].ButtonRT(pressure);
            }

        }

        /// <summary>
        /// Buttons the L.
        /// </summary>
        /// <param name="pressed">Pressed.</param>
        /// <param name="transit">Transit.</param>
        public void ButtonLS(bool pressed, bool transit)
        {
            if (m_Enabled)
            {
                m_Controllers[m_CurrentControllerActive].ButtonLS(pressed, transit);
            }
        }

        /// <summary>
        /// Buttons the R.
        /// </summary>
        /// <param name="pressed">Pressed.</param>
        /// <param name="transit">Transit.</param>
        public void ButtonRS(bool pressed, bool transit)
        {
            if (m_Enabled)
            {
                m_Controllers[m_CurrentControllerActive].ButtonRS(pressed, transit);
            }
        }

        /// <summary>
        /// Sets the controllable.
        /// </summary>
        /// <param name="controllable">Controllable.</param>
        public override void SetControllable(AvatarInterface controllable)
        {
            // Re-selecting the current avatar is a no-op, so base.SetControllable is not run again
            // for it.
            if ((object)m_Controllable == (object)controllable)
            {
                return;
            }

            // Null always goes to the base to release the avatar. A non-null avatar is taken only
            // if no teammate holds it, so two players on a team never drive the same athlete.
            if (null == controllable || false == IsAlreadyControlled(controllable))
            {
                base.SetControllable(controllable);
            }
        }

        /// <summary>
        /// Gets or sets the team.
        /// </summary>
        /// <value>The team.</value>
        public virtual TeamInterface Team
        {
            get
            {
                return m_Team;
            }
            set
            {
                m_Team = value;
            }
        }

        /// <summary>
        /// Gets the controller.
        /// </summary>
        /// <value>The controller.</value>
        public Constants.Game.EController Controller
        {
            get
            {
                return m_ControllerType;
            }
        }

        /// <summary>
        /// Gets the human players in team count.
        /// </summary>
        /// <value>The human players in team count.</value>
        public int HumanPlayersInTeamCount
        {
            get
            {
                return m_HumanPlayersInTeamCount;
            }
        }

        /// <summary>
        /// Gets the color of the player.
        /// </summary>
        /// <value>The color of the player.</value>
        public Color PlayerColor
        {
            get
            {
                return m_PlayerColor;
            }
        }

        /// <summary>
        /// Gets or sets the color of the current.
        /// </summary>
        /// <value>The color of the current.</value>
        public Color CurrentColor
        {
            get
            {
                return m_CurrentColor;
            }
            set
            {
                m_CurrentColor = value;
            }
        }
    }
}
