/*
 * Turns one human player's button and stick input into actions on the avatar it currently
 * controls, and moves control between the team's avatars. The constructor subscribes to the
 * BallShot, PassDone and ShootZoneDetermined events and registers with the pause manager on the
 * Game layer. Shutdown undoes all four, so it has to run before the controller is dropped. Pause
 * and Resume flip the human player's Enabled flag, which IsControllerValid reads to gate movement
 * and manual switching. Button B runs a serve gauge kept in three fields that CleanState puts back
 * to their defaults.
 */
#region Using Directives

using UnityEngine;
using JalbeVio;
using JalbeVio.Pause;
using MelvoNia;
using MelvoNia.Constants;
using Sports.View;
using Sports.HumanPlayer;
using Futvolley.Ai;
using Futvolley.Avatar;
using Futvolley.Team;
using Futvolley.Field;
using Event = MelvoNia.Constants.Event;

#endregion // Using Directives

namespace Futvolley.HumanPlayer
{
    public class FutvolleyController : MelvoNia.HumanPlayer.IController<AvatarController>, IController<AvatarController>, IPausable
    {
        #region Private constants
        /// <summary>
        /// Gauge units gained or lost per second: each charging call adds or subtracts
        /// Time.deltaTime times this, so at 60 fps one call moves the gauge by about 0.0167 and a
        /// full sweep from 1 down to 0 takes one second.
        /// </summary>
        private const float c_GaugeChargingSpeed = 1.0f;
        #endregion // Private constants

        #region Private attributes

        /// <summary>
        /// Is we are using the heat jauge.
        /// </summary>
        private bool m_GaugeUsed = false;

        /// <summary>
        /// Is the heat jauge is risen.
        /// </summary>
        private bool m_IncreaseGauge = false;

        /// <summary>
        /// Gauge percentage with a default setting to 1f since there will be not jauge for normal shot
        /// </summary>
        private float m_GaugePercent = 1; 

        #endregion // Private attributes
        #region Protected attributes
        /// <summary>
        /// Owner of this controller; supplies the team, the data table, the enabled flag and the
        /// view directions.
        /// </summary>
        private MelvoNia.HumanPlayer.HumanPlayer<AvatarController, ITeam> m_HumanPlayer;
        /// <summary>
        /// Avatar whose AI is switched off while this controller drives it; null means no avatar is
        /// driven.
        /// </summary>
        private AvatarController m_Controllable;
        /// <summary>
        /// Index into the team's Avatars array. SwitchPlayer advances it and ShootZoneDetermined
        /// overwrites it, but SetControllable never updates it, so it can differ from
        /// m_Controllable.
        /// </summary>
        private int m_AvatarSelected = 0;
        /// <summary>
        /// Seconds of stick input that MoveAxis still discards; PassDone sets it, and only MoveAxis
        /// counts it down.
        /// </summary>
        private float m_TimeTillMove = 0f;
        /// <summary>
        /// Set to one second whenever control changes through ReleaseLastControllableAndSetNew;
        /// ButtonLB refuses a switch while it is positive.
        /// </summary>
        private float m_CooldownOnSwitch = 0.0f;
        private DataTable m_DataTable;
        private Gui.GuiManager m_GuiManager;
        #endregion // Protected attributes
        #region Constructors and Destructors

        /// <summary>
        /// Needs a human player whose DataTable is the Futvolley DataTable, because the cast is
        /// required to reach AiAgents.
        /// </summary>
        public FutvolleyController(MelvoNia.HumanPlayer.HumanPlayer<AvatarController, ITeam> humanPlayer)
        {
            m_HumanPlayer = humanPlayer;
            m_HumanPlayer.IsValid("FutvolleyController.HumanPlayer");
            m_DataTable = (DataTable)m_HumanPlayer.DataTable;
            // These three subscriptions stay live until Shutdown removes the same delegates.
            Singleton<NotifierManager>.Instance.RegisterDelegate(this.BallShot, Event.EEvent.BallShot);
            Singleton<NotifierManager>.Instance.RegisterDelegate(this.PassDone, Event.EEvent.PassDone);
            Singleton<NotifierManager>.Instance.RegisterDelegate(this.ShootZoneDetermined, Event.EEvent.ShootZoneDetermined);

            Register(PauseManager.ELayer.Game);

            JalbeVio.Singleton<Gui.GuiManager>.GetInstance(ref m_GuiManager);
        }

        #endregion // Constructors and Destructors
        #region Public Methods

        #region IController<AvatarController>

            #region IUAGameController

        /// <summary>
        /// Mirrors the constructor: removes the same three delegates and leaves the pause manager.
        /// </summary>
        public void Shutdown()
        {
            Singleton<NotifierManager>.Instance.UnregisterDelegate(this.BallShot, Event.EEvent.BallShot);
            Singleton<NotifierManager>.Instance.UnregisterDelegate(this.PassDone, Event.EEvent.PassDone);
            Singleton<NotifierManager>.Instance.UnregisterDelegate(this.ShootZoneDetermined, Event.EEvent.ShootZoneDetermined);
            Unregister();
        }

        #endregion // IUAGameController

            #region IMonoUpdate
        public void Update()
        {
        }

        #endregion // IMonoUpdate

        /// <summary>
        /// Hands control from the current avatar to the given one. The old avatar gets its AI back
        /// and loses the selection highlight; the new one loses its AI and gains the highlight.
        /// Null works on either side, so passing null gives every avatar back to AI. The AiAgents
        /// indexer throws if an avatar has no entry in the dictionary.
        /// </summary>
        public void SetControllable(AvatarController avatarController)
        {
            string oldControllableName = string.Empty;
            string newControllableName = string.Empty;

            if (m_Controllable != null)
            {
                AiAvatar aiAgent = m_DataTable.AiAgents[m_Controllable];
                aiAgent.Enabled = true;

                m_Controllable.SelectPlayer(false);
                oldControllableName = m_Controllable.GameObject.name;
            }

            m_Controllable = avatarController;

            if (m_Controllable != null)
            {
                AiAvatar aiAgent = m_DataTable.AiAgents[m_Controllable];
                aiAgent.Enabled = false;

                m_Controllable.SelectPlayer(true);
                newControllableName = m_Controllable.GameObject.name;
            }

            Logger.Log("Gameplay", "SetControllable from '" + oldControllableName + "' to '" + newControllableName + "'");
        }

        /// <summary>
        /// Stick input is dropped, and the delay shrinks, until m_TimeTillMove reaches zero. After
        /// that the same axis moves the avatar and is also streamed to its target system, for
        /// example to steer a CounterState marker. With the 0.2 s set by PassDone at 60 fps, about
        /// 12 calls are ignored.
        /// </summary>
        public void MoveAxis(Vector3 axis)
        {
            if (!IsControllerValid())
                return;

            if (m_TimeTillMove <= 0)
            {
                m_Controllable.Move(axis, false);
                m_Controllable.TargetSystem.StreamAxis(axis);
            }
            else
            {
                m_TimeTillMove -= Time.deltaTime;
            }
        }

        /// <summary>
        /// Opens the pause menu on the release edge only, and not while a menu is already up or a
        /// screen fade is running.
        /// </summary>
        public void ButtonStart(bool pressed, bool transit)
        {
            // Check if the pause isn't already activated to launch the gamePlay menu
            if (pressed == false && transit == true)
            {
                if (m_GuiManager.IsMenu == false)
                {
                    // Better to check for isFading to not activate the pause when changing screen.
                    if (ScreenFader.IsFading == false)
                    {
                        m_GuiManager.ActivatePause(m_HumanPlayer.Controller);
                    }
                }
            }
        }

        /// <summary>
        /// Called when the back button is hit.
        /// </summary>
        public void ButtonBack(bool pressed, bool transit)
        {
        }

        public virtual void ButtonHelp(bool pressed, bool transit)
        {
        }

        /// <summary>
        /// The press edge starts a pass and the release edge ends it; calls that are not edges do
        /// nothing.
        /// </summary>
        public void ButtonA(bool pressed, bool transit)
        {
            if (m_Controllable != null && pressed && transit)
            {
                m_Controllable.SignalPass();
            }

            if (m_Controllable != null && !pressed && transit)
            {
                m_Controllable.EndPass();
            }
        }

        /// <summary>
        /// On the press edge, an avatar holding the ball starts a serve and enables the gauge; any
        /// other avatar signals a shot.
        /// </summary>
        public void ButtonB(bool pressed, bool transit)
        {
            if (m_Controllable != null && pressed && transit)
            {
                // start charging
                if (m_Controllable.HasTheBall())
                {
                    m_GaugeUsed = true;
                    m_Controllable.StartService();
                }
                // signal shoot
                else
                {
                    m_Controllable.SignalShoot();
                }
            }

            // In charge mode
            if ((m_Controllable != null) && m_GaugeUsed)
            {
                // The gauge starts at 1 and falls first, because m_IncreaseGauge begins false.
                if (m_IncreaseGauge)
                {
                    m_GaugePercent = m_GaugePercent + Time.deltaTime * c_GaugeChargingSpeed;
                }
                else
                {
                    m_GaugePercent = m_GaugePercent - Time.deltaTime * c_GaugeChargingSpeed;
                }

                // Boundaries
                if (m_GaugePercent <= 0)
                {
                    // At 0 or below the direction reverses, so the gauge climbs back up. Its value
                    // can dip just under 0 by less than one step.
                    m_IncreaseGauge = !m_IncreaseGauge;
                }
                else if (m_GaugePercent >= 1 && m_Controllable.HasTheBall())
                {
                    // The gauge has climbed back to 1 while the ball is still held, so the serve
                    // fires by itself at full strength and charging stops.
                    m_GaugeUsed = false;
                    m_Controllable.EndService(m_GaugePercent);
                }

                // Update
                if (m_Controllable.HasTheBall())
                {
                    // Redraws the predicted serve path on every charging call, using the current
                    // gauge value.
                    m_Controllable.EstimateServiceTrajectory(m_GaugePercent);
                }
            }

            if (pressed == false && transit == true)
            {
                // only for serve
                if (m_Controllable != null && m_Controllable.HasTheBall())
                {
                    // On release the serve uses the gauge value at that moment; for example,
                    // letting go halfway through the first fall serves at about 0.5.
                    m_Controllable.EndService(m_GaugePercent);
                }
                else if (m_Controllable != null)
                {
                    m_Controllable.EndAction();
                }
                
                // Puts the gauge back to 1, falling and unused, so the next serve starts a fresh
                // sweep and a shot without a charge still reads a full gauge.
                CleanState();
            }
        }

        public void ButtonX(bool pressed, bool transit)
        {
        }

        public void ButtonY(bool pressed, bool transit)
        {
        }
        
        /// <summary>
        /// Switch the selected player.
        /// </summary>
        public void ButtonLB(bool pressed, bool transit)
        {
            // The cooldown only counts down during calls that pass this check, so it freezes while
            // the player is disabled.
            if (!IsControllerValid())
                return;

            if (m_CooldownOnSwitch > 0) m_CooldownOnSwitch -= Time.deltaTime;

            if (pressed && transit)
            {
                // Control cannot leave an avatar that holds the ball, for example while serving.
                if (m_Controllable.HasTheBall())
                    return;

                if (m_CooldownOnSwitch > 0)
                    return;

                SwitchPlayer();
                // SwitchPlayer just set the cooldown to one second; clearing it here means only
                // switches started by PassDone or ShootZoneDetermined leave a cooldown in place.
                m_CooldownOnSwitch = 0;
            }
        }

        public void ButtonRB(bool pressed, bool transit)
        {
        }

        public void ButtonLT(float pressure)
        {
        }

        public void ButtonRT(float pressure)
        {
        }

        public virtual void ButtonLS(bool pressed, bool transit)
        {
        }

        public virtual void ButtonRS(bool pressed, bool transit)
        {
        }

        /// <summary>
        /// Clean state on passes and service.
        /// </summary>
        public void CleanState()
        {
            // Default gauge state: unused, falling, full.
            m_IncreaseGauge = false;
            m_GaugeUsed = false;
            m_GaugePercent = 1;
        }
        #endregion // IController

        #region Private Methods
        /// <summary>
        /// Cycles through the team by index: with two avatars, 0 goes to 1 and 1 goes to 0. The
        /// next index comes from m_AvatarSelected, not from the current controllable.
        /// </summary>
        private void SwitchPlayer()
        {
            AvatarController avatarController = null;

            m_AvatarSelected = (m_AvatarSelected + 1) % m_HumanPlayer.Team.Avatars.Length;
            avatarController = m_HumanPlayer.Team.Avatars[m_AvatarSelected];

            if (avatarController != null)
            {
                ReleaseLastControllableAndSetNew(avatarController);
            }
        }

        /// <summary>
        /// The previous avatar gets a zero move so it does not keep running on its last input after
        /// losing control. This line needs m_Controllable to be set.
        /// </summary>
        private void ReleaseLastControllableAndSetNew(AvatarController avatarController)
        {
            m_CooldownOnSwitch = 1.0f;
            m_Controllable.Move(Vector3.zero, false);
            m_HumanPlayer.SetControllable(avatarController);
        }

        /// <summary>
        /// Only avatars 0 and 1 are compared. Avatar 0 wins only if it is strictly closer and is
        /// either already controlled or more than 0.5 units closer; every other case returns 1.
        /// Example: distances 3.0 and 3.3 while avatar 1 is controlled return 1, but 2.0 and 3.0
        /// return 0.
        /// </summary>
        private int GetTheClosestAvatarID(Vector3 target)
        {
            AvatarController[] avatars = m_HumanPlayer.Team.Avatars;

            float dist0 = (target - avatars[0].Position).magnitude;
            float dist1 = (target - avatars[1].Position).magnitude;

            if (dist0 < dist1)
            {
                if (avatars[0] == m_Controllable || Mathf.Abs(dist0 - dist1) > 0.5f)
                    return 0;
            }

            return 1;
        }

        /// <summary>
        /// False while the human player is disabled, which is the case during pause, or when no
        /// avatar is controlled.
        /// </summary>
        protected bool IsControllerValid()
        {
            return Enabled && m_Controllable != null;
        }
        #endregion // Private Methods
        #endregion // Public Methods
        #region Properties

        #region IController

        /// <summary>
        /// These properties read straight through to the owning human player; only Controllable is
        /// local.
        /// </summary>
        public View MasterView
        {
            get
            {
                return m_HumanPlayer.MasterView;
            }
        }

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
                return m_HumanPlayer.Left;
            }
        }

        public AvatarController Controllable
        {
            get
            {
                return m_Controllable;
            }
        }

        public bool Enabled
        {
            get
            {
                return m_HumanPlayer.Enabled;
            }
        }

        #endregion // IController

        #endregion // Properties

        #region NotificationReceiver
        /// <summary>
        /// Callback on shoot zone determined event.
        /// </summary>
        /// <param name="args">
        /// The zone chosen by the enemy and the team id.
        /// </param>
        public void ShootZoneDetermined(object[] args)
        {
            // Expects exactly two entries: the chosen zone as a Vector3 and a team id as an int.
            // Any other count is ignored, and wrong types make the casts throw.
            if (args == null || args.Length != 2)
                return;

            // Only the team that did not pick the zone moves control, to whichever avatar
            // GetTheClosestAvatarID picks for that zone.
            if (((int)args[1]) != m_HumanPlayer.Team.TeamIdentifier)
            {
                AvatarController avatarController = null;
                AvatarController partnerController = null;

                m_AvatarSelected = GetTheClosestAvatarID((Vector3)args[0]);
                avatarController = m_HumanPlayer.Team.Avatars[m_AvatarSelected];
                partnerController = m_HumanPlayer.Team.Avatars[(m_AvatarSelected + 1) % 2];

                if (avatarController != null && partnerController != null)
                {
                    ReleaseLastControllableAndSetNew(avatarController);
                }
            }
        }

        /// <summary>
        /// Callback on shoot done event.
        /// </summary>
        /// <param name="args">
        /// The target position and the team id of the one who shoot.
        /// </param>
        public void BallShot(object[] args)
        {
            // Needs exactly three entries, although only the target position and the shooter's
            // team id are read.
            if (args == null || args.Length != 3)
                return;

            if (((int)args[1]) != m_HumanPlayer.Team.TeamIdentifier)
            {
                AvatarController avatarController = null;
                AvatarController partnerController = null;

                int closestAvatar = GetTheClosestAvatarID((Vector3)args[0]);
                avatarController = m_HumanPlayer.Team.Avatars[closestAvatar];
                partnerController = m_HumanPlayer.Team.Avatars[(closestAvatar + 1) % 2];

                // The closest avatar is found, but control is not switched; only the
                // current avatar anticipates.
                if (avatarController != null && partnerController != null)
                {
                    // Force anticipation move
                    m_Controllable.AnticipateAction();
                }
            }
        }

        /// <summary>
        /// Callback on pass done event.
        /// </summary>
        /// <param name="args">
        /// The team id of the one who received the pass.
        /// </param>
        public void PassDone(object[] args)
        {
            // Expects two entries, with the receiving team's id first.
            if (args == null || args.Length != 2)
                return;

            if (((int)args[0]) == m_HumanPlayer.Team.TeamIdentifier)
            {
                // The receiving team passes control to the other avatar, stops it, makes it
                // anticipate, and holds off stick input for 0.2 s so the move does not follow
                // straight on from the pass.
                SwitchPlayer();
                m_Controllable.Move(Vector3.zero, false);
                m_Controllable.AnticipateAction();
                m_TimeTillMove = 0.2f;
            }
        }
        #endregion

        #region IPausable Members
        /// <summary>
        /// Register to the pause manager.
        /// </summary>
        public void Register(object layer)
        {
            Singleton<PauseManager>.Instance.RegisterObject(this, layer);
        }

        /// <summary>
        /// Unregister from the pause manager.
        /// </summary>
        public void Unregister()
        {
            Singleton<PauseManager>.Instance.UnregisterObject(this);
        }

        /// <summary>
        /// Called when the pause manager pauses the object.
        /// </summary>
        public object[] Pause(object layer)
        {
            // A disabled human player fails IsControllerValid, so MoveAxis and ButtonLB ignore
            // input; ButtonA and ButtonB check only m_Controllable.
            m_HumanPlayer.Enabled = false;
            return null;
        }

        /// <summary>
        /// Called when the pause manager resumes the object.
        /// </summary>
        public void Resume(object[] param, object layer)
        {
            // Re-enabling lets the gated input paths act again.
            m_HumanPlayer.Enabled = true;
        }
        #endregion // IPausable Members
    }
}
