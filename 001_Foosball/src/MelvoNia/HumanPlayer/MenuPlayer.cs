/*
 * A human player for menus that owns one MenuController and maps input commands to callbacks
 * instead of steering an avatar. The constructor creates that controller, registers it under id 0
 * and activates it through the base class, because this class's own ActivateController override
 * does nothing. LoadProfile reads the saved Xbox-controller flag, then fills m_ProfileFuncs
 * (command name to callback) and m_CommandKeys (label to InputManager command) according to the
 * controller type. Timer, side and pause properties pass straight through to the menu controller.
 */
using JalbeVio;
using JalbeVio.XKInput;
using Sports.Avatar;
using Sports.Team;
using System.Collections.Generic;

namespace MelvoNia.HumanPlayer
{
    using Constants = MelvoNia.Constants.Game;

    public class MenuPlayer : HumanPlayer<IAvatar, ITeam<IAvatar>>
    {
        private MenuController m_MenuCtrl;

        /// <summary>
        /// Labels here need not match command names: for keyboard 1, "ButtonStartK1" and
        /// "ButtonAK1" both hold the "ButtonStartSelectK1" command. LoadProfile only adds to this
        /// dictionary and never clears it, so it must run once per instance, since Dictionary.Add
        /// throws on an existing key.
        /// </summary>
        public Dictionary<string, InputCommand> m_CommandKeys = new Dictionary<string, InputCommand>();                                                                       

        /// <summary>
        /// Falls back to the first gamepad when no controller type is given.
        /// </summary>
        public MenuPlayer(Constants.EPlayerId playerId)
            : this(playerId, Constants.EController.GamePad1)
        { }

        public MenuPlayer(Constants.EPlayerId playerId, Constants.EController ctrlType)
            : base(playerId, null, ctrlType)
        {
            m_MenuCtrl = new MenuController(playerId, ctrlType, this);
            AddController(0, m_MenuCtrl);
            // Calls the base version directly, since this class overrides ActivateController with
            // an empty body.
            base.ActivateController(0);
        }

        #region IPlayer Methodos
        public override bool LoadProfile()
        {
            #region Xbox Controller Optional
            
            object TempValue;
            TempValue = JalbeVio.Singleton<JalbeVio.SaveManager>.Instance.GetValue("UseXboxController");

            // The saved value replaces m_UseXboxController only if it passes the IsValid check;
            // otherwise the earlier value stays, and the cast expects a bool.
            if (UnityEngineExtensions.IsValid(TempValue, "SaveManager.UseXboxController")) m_UseXboxController = (bool)TempValue;

            #endregion

            #region Profile Dependent On Menu
            m_ButtonBCount = 0;
            var devId = 0;

            switch (Controller)
            {
                case Constants.EController.Keyboard1:
                case Constants.EController.Keyboard2:
                case Constants.EController.Keyboard1Only:
                    // Keyboard1 yields 1; the other keyboard types yield their enum offset from
                    // Keyboard1 plus one, so the branches below depend on that enum order.
                    devId = (int)Controller - (int)Constants.EController.Keyboard1 + 1;
                    m_ProfileFuncs.Add("ArrowsK" + devId, MoveAxisCB);
                    m_CommandKeys.Add("ArrowsK" + devId, Singleton<InputManager>.Instance.GetCommand("ArrowsK" + devId));
                    m_ProfileFuncs.Add("ButtonStartSelectK" + devId, ButtonACB);
                    m_CommandKeys.Add("ButtonStartK" + devId, Singleton<InputManager>.Instance.GetCommand("ButtonStartSelectK" + devId));
                    // The same start/select command is stored under both the Start and the A
                    // label.
                    m_CommandKeys.Add("ButtonAK" + devId, Singleton<InputManager>.Instance.GetCommand("ButtonStartSelectK" + devId));
                    m_ProfileFuncs.Add("ButtonLBK" + devId, ButtonLBCB);
                    m_CommandKeys.Add("ButtonLBK" + devId, Singleton<InputManager>.Instance.GetCommand("ButtonLBK" + devId));
                    m_ProfileFuncs.Add("ButtonYK" + devId, ButtonRBCB);
                    // The RB label is bound to the Y-key command, and its callback is ButtonRBCB.
                    m_CommandKeys.Add("ButtonRBK" + devId, Singleton<InputManager>.Instance.GetCommand("ButtonYK" + devId));
                    
                    // Only device 1 gets its own B command plus Delete as X; any other device uses
                    // Escape as B and has no X binding.
                    if (devId == 1)
                    {
                        m_ProfileFuncs.Add("ButtonBK" + devId, ButtonBCB);
                        m_CommandKeys.Add("ButtonBK" + devId, Singleton<InputManager>.Instance.GetCommand("ButtonBK" + devId));

                        m_ProfileFuncs.Add("ButtonDeleteStdKB", ButtonXCB);
                        m_CommandKeys.Add("ButtonXK1", Singleton<InputManager>.Instance.GetCommand("ButtonDeleteStdKB"));
                    }
                    else
                    {
                        m_ProfileFuncs.Add("ButtonEscapeStdKB", ButtonBCB);
                        m_CommandKeys.Add("ButtonBK" + devId, Singleton<InputManager>.Instance.GetCommand("ButtonEscapeStdKB"));
                    }
                    
                    // Every keyboard device except number 2 gets F1 as help.
                    if(devId != 2)
                    {
                        m_ProfileFuncs.Add("ButtonF1StdKB", ButtonHelpCB);
                        m_CommandKeys.Add("ButtonF1K" + devId, Singleton<InputManager>.Instance.GetCommand("ButtonF1StdKB"));
                    }
                    // One B binding was added in either branch above.
                    m_ButtonBCount++;
                    break;
                case Constants.EController.KeyboardMenu:
                    // The menu keyboard reuses keyboard 1's arrows and start/select commands and
                    // device 2's shoulder commands, with every label ending in "Menu".
                    m_ProfileFuncs.Add("ArrowsK1", MoveAxisCB);
                    m_CommandKeys.Add("ArrowsKMenu", Singleton<InputManager>.Instance.GetCommand("ArrowsK1"));

                    m_ProfileFuncs.Add("ButtonStartSelectK1", ButtonACB);
                    m_CommandKeys.Add("ButtonAKMenu", Singleton<InputManager>.Instance.GetCommand("ButtonStartSelectK1"));

                    m_ProfileFuncs.Add("ButtonEscapeStdKB", ButtonBCB);
                    m_CommandKeys.Add("ButtonBKMenu", Singleton<InputManager>.Instance.GetCommand("ButtonEscapeStdKB"));

                    m_ProfileFuncs.Add("ButtonF1StdKB", ButtonHelpCB);
                    m_CommandKeys.Add("ButtonF1KMenu", Singleton<InputManager>.Instance.GetCommand("ButtonF1StdKB"));

                    m_ProfileFuncs.Add("ButtonDeleteStdKB", ButtonXCB);
                    m_CommandKeys.Add("ButtonXKMenu", Singleton<InputManager>.Instance.GetCommand("ButtonDeleteStdKB"));

                    m_ProfileFuncs.Add("ButtonLBK" + 2, ButtonLBCB);
                    m_CommandKeys.Add("ButtonLBKMenu", Singleton<InputManager>.Instance.GetCommand("ButtonLBK" + 2));

                    m_ProfileFuncs.Add("ButtonRBK" + 2, ButtonRBCB);
                    m_CommandKeys.Add("ButtonRBKMenu", Singleton<InputManager>.Instance.GetCommand("ButtonRBK" + 2));
                    m_ButtonBCount++;
                    break;
                case Constants.EController.GamePad1:
                case Constants.EController.GamePad2:
                case Constants.EController.GamePad3:
                case Constants.EController.GamePad4:
                    // With the saved flag true, nothing is bound here and m_ButtonBCount stays 0.
                    if (!m_UseXboxController)
                    {
                        // Built from m_ControllerType rather than Controller; a value of 0 gives
                        // names such as "ButtonA1".
                        devId = (int)m_ControllerType + 1;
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
                        // Assigned rather than incremented, so it reads 1 after this branch
                        // whatever it held before.
                        m_ButtonBCount = 1;
                    }
                    break;
                default: break;
            }
            #endregion

            return true;
        }

        /// <summary>
        /// Left empty so that activation happens only through the constructor's base call.
        /// </summary>
        public override void ActivateController(int controllerId)
        {
            // Nothing to do
        }

        /// <summary>
        /// Menu players control no avatar, so there is nothing to bind.
        /// </summary>
        public override void SetControllable(IAvatar controllable)
        {
            // Nothing to do
        }

        public override void Update()
        {
            base.Update();
        }

        public void ResetControllerTimers()
        {
            // Forwards to the menu controller created in the constructor.
            m_MenuCtrl.ResetTimers();
        }

        public void AllowControllerTimers()
        {
            m_MenuCtrl.AllowTimers();
        }

        /// <summary>
        /// A click on a footer hint: the button is pressed and released, as the menu acts on the
        /// release.
        /// </summary>
        public void ButtonA() { ButtonA(true, true); ButtonA(false, true); }
        /// <summary>
        /// Each helper sends a press followed by a release, as ButtonA does.
        /// </summary>
        public void ButtonB() { ButtonB(true, true); ButtonB(false, true); }
        public void ButtonX() { ButtonX(true, true); ButtonX(false, true); }
        public void ButtonY() { ButtonY(true, true); ButtonY(false, true); }
        public void ButtonBack() { ButtonBack(true, true); ButtonBack(false, true); }

        public MenuController GetMenuController { get { return m_MenuCtrl; } }

        /// <summary>
        /// A menu player belongs to no team; the setter discards its value.
        /// </summary>
        public override ITeam<IAvatar> Team { get { return null; } set { } }

        public override IAvatar Controllable
        {
            get
            {
                // Always null, matching SetControllable, which stores nothing.
                return null;
            }
        }

        public float TimeToWait { get { return m_MenuCtrl.TimeToWait; } }

        /// <summary>
        /// Reads and writes go to the menu controller, not to this player.
        /// </summary>
        public int ControllerSide { get { return m_MenuCtrl.ControllerSide; } set { m_MenuCtrl.ControllerSide = value; } }

        public bool GamePauseSecurity { get { return m_MenuCtrl.GamePauseSecurity; } set { m_MenuCtrl.GamePauseSecurity = value; } }
        #endregion
    }
}
