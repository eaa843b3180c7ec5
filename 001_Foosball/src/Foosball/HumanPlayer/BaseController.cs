/*
 * Turns gamepad input for one human player into actions on the avatar it currently controls, gated
 * by a bit mask of authorized commands. The constructor keeps the owning human player, registers
 * with the pause manager so Pause and Resume toggle that player's Enabled flag, and subscribes
 * UpdateMarkFoul to Foul events; Shutdown undoes both. SetControllable swaps the selected avatar,
 * handing control back to or taking it from the AI brain and updating the data table's
 * avatar-to-player map. Each Update blends the player colour toward its target and, while the
 * avatar is marking a foul, sends the foul data remembered at the LB press as a Foul_Marked event.
 * RestrictToContext rebuilds the mask that CanDo checks.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Pause;
using Foosball.Avatar;
using Foosball.Team;
using Foosball.Ball;
using Foosball.Ai;
using MelvoNia.Constants;
using Game = MelvoNia.Constants.Game;
using Event = MelvoNia.Constants.Event;

namespace Foosball.HumanPlayer
{
    using Game = MelvoNia.Constants.Game;
    /// <summary>
    /// Most button handlers here are empty virtual hooks for derived controllers; Start, Y, LB and
    /// RB carry the shared behaviour.
    /// </summary>
    public class BaseController : TalreVia, IPausable, MelvoNia.HumanPlayer.IController<IAvatar>, Sports.HumanPlayer.IController<IAvatar>
    {
        public BaseController(MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam> humanPlayer)
        {
            // Stored first because the validity check, Enabled, Pause and Resume all go through
            // this reference.
            m_HumanPlayer = humanPlayer;
            m_HumanPlayer.IsValid(typeof(BaseController), "HumanPlayer");

            // Registered on the Game layer (its former Foreground and HumanPlayer layers are both
            // Game), so pausing it disables the human player through Pause().
            Register(PauseManager.ELayer.Game);
            Register(PauseManager.ELayer.Game);

            // Fills m_GuiManager by reference; ButtonStart reads IsMenu from it and opens the
            // pause menu through it.
            Singleton<Gui.GuiManager>.GetInstance(ref m_GuiManager);

            m_NotifierManager = NotifierManager.Instance;
            // Every Foul event reaches UpdateMarkFoul, which caches its arguments so a later LB
            // press can mark that foul; Shutdown removes this same delegate.
            m_NotifierManager.RegisterDelegate(UpdateMarkFoul, MelvoNia.Constants.Event.EEvent.Foul);
        }
        protected MelvoNia.HumanPlayer.HumanPlayer<IAvatar, ITeam> m_HumanPlayer;/* HumanPlayer that access this controller */
        /// <summary>
        /// Avatar currently driven by this controller; null until SetControllable picks one, and
        /// the validity check makes most handlers return early while it is null.
        /// </summary>
        protected IAvatar m_Controllable;
        /// <summary>
        /// Mirrors RB while Sprint is authorized; MoveAxis scales the direction to length 1.4 while
        /// it is true.
        /// </summary>
        private bool m_Sprint;
        private Gui.GuiManager m_GuiManager;
        protected NotifierManager m_NotifierManager;
        protected enum EGaugeUsedBy
        {
            None = -1,
            Shoot = 0,
            Pass,
            Count
        }
        /// <summary>
        /// Arguments of the latest Foul event received while an avatar was controlled; ButtonLB
        /// copies them into m_FoulArgsMarked, and MarkFoul sends and then clears that copy so each
        /// marked foul is sent once.
        /// </summary>
        private object[] m_FoulArgs;
        private object[] m_FoulArgsMarked;

        /// <summary>
        /// Last stick input after the reversal filter in MoveAxis; DefensiveController uses it as
        /// the tackle direction.
        /// </summary>
        protected Vector3 m_LastAxis = Vector3.zero;
        /// <summary>
        /// Bit mask of ECommand flags; it starts with every command allowed and is rebuilt by
        /// RestrictToContext.
        /// </summary>
        protected int m_AuthorizedAction = (int)HumanPlayer.ECommand.All;
        protected HumanPlayer.EContext m_RestrictionContext = HumanPlayer.EContext.AllInput;
        static protected bool s_Pause = false;

        public override void Shutdown()
        {
            base.Shutdown();
            // Leaves the pause manager and then drops the Foul delegate, undoing the constructor's
            // registrations.
            Unregister();
            m_NotifierManager.UnregisterDelegate(UpdateMarkFoul, MelvoNia.Constants.Event.EEvent.Foul);
        }
        public override void Update()
        {
            base.Update();

            // Runs even when no avatar is selected; UpdatePlayerColor checks both references
            // itself.
            UpdatePlayerColor();

            // Polled every frame while the avatar is in its foul-marking state, but MarkFoul
            // clears its data after one send, so the event fires once per marking press.
            if (m_Controllable != null && m_Controllable.IsMarkingTheFoul())
            {
                MarkFoul();
            }
        }
        public virtual void SetControllable(IAvatar avatar)
        {
            // Object names of the released and newly selected avatars, left empty for a null side,
            // used only by the log line at the end.
            string previous = string.Empty;
            string current = string.Empty;
            AiAvatar aiAvatar = null;
            DataTable dataTable = m_HumanPlayer.DataTable as DataTable;

            // Selecting the same avatar again, including null twice, returns at once, leaving AI
            // state and data table entries untouched.
            if (avatar == m_Controllable)
            {
                return;
            }

            if (m_Controllable != null)
            {
                m_Controllable.SelectPlayer(false);
                
                aiAvatar = m_Controllable.AiBrain;
                // The released avatar's AI resumes unless its brain is locked; when all commands
                // are restricted it is re-enabled and reset even if locked.
                if (!aiAvatar.Locked || AreActionsRestricted())
                {
                    aiAvatar.Enable = true;
                    aiAvatar.DefaultState();
                }
                if (m_Controllable.GameObject != null)
                {
                    previous = m_Controllable.GameObject.name;
                }
                else
                {
                    Logger.Log("Error", "SetControllable -  m_Controllable has no gameObject");
                    Debug.Break();
                }

                // Only existing keys are written, so an avatar missing from the map is never
                // added; the released avatar's entry is set to null.
                if (dataTable.HumanPlayers.ContainsKey(m_Controllable))
                {
                    dataTable.HumanPlayers[m_Controllable] = null;
                }
            }

            m_Controllable = avatar;

            if (m_Controllable != null)
            {
                m_Controllable.SelectPlayer(true);

                aiAvatar = m_Controllable.AiBrain;
                // The new avatar's AI is asked to disable only when some command is allowed; under
                // NoInput the AI keeps driving it while it shows as selected.
                if (!AreActionsRestricted())
                {
                    aiAvatar.TryDisable();
                }
                if (m_Controllable.GameObject != null)
                {
                    current = m_Controllable.GameObject.name;
                }
                else
                {
                    Logger.Log("Error", "SetControllable -  m_Controllable has no gameObject");
                    Debug.Break();
                }

                if (dataTable.HumanPlayers.ContainsKey(m_Controllable))
                {
                    // Records this human player as the new avatar's owner in the shared map.
                    dataTable.HumanPlayers[m_Controllable] = m_HumanPlayer;
                }
            }
            Logger.Log("Gameplay", "SetControllable from '" + previous + "' to '" + current + "'");
        }
        public virtual void MoveAxis(Vector3 axis)
        {
            if (!IsControllerValid())
            {
                return;
            }

            // Input pointing against the previous input (negative dot product, e.g. (1,0,0) then
            // (-1,0,0)) is zeroed for one call so the avatar stops before turning; the stored axis
            // is then zero, so the next call passes unchanged. Both vectors must exceed a tiny
            // length to count.
            if (axis.sqrMagnitude > 0.000001f && m_LastAxis.sqrMagnitude > 0.000001f && Vector3.Dot(axis.NormalizedSafe(), m_LastAxis) < 0f)
            {
                axis = Vector3.zero;
            }

            m_LastAxis = axis;

            // The filtered axis is already stored above, so it stays current for tackling even
            // while the AI drives the avatar.
            if (IsAIEnabled())
            {
                return;
            }

            // During a team AI phase an avatar without the ball is pushed away from the ball when
            // within sqrt(12), about 3.46 units, and toward the world origin when outside the
            // field; the out-of-field rule runs second and so wins.
            if (m_Controllable.Team.AiBrain.IsInPhase() && !m_Controllable.HasTheBall())
            {
                if ((m_Controllable.Position - m_Controllable.AiBrain.Ball.Position).sqrMagnitude < 12f)
                {
                    axis = (m_Controllable.Position - m_Controllable.AiBrain.Ball.Position).NormalizedSafe();
                }
                if (m_Controllable.AiBrain.Field.IsOutOfField(m_Controllable.Position))
                {
                    axis = -m_Controllable.Position.NormalizedSafe();
                }
            }

            if (CanDo(HumanPlayer.ECommand.Move))
            {
                // Inputs under 0.001 squared length pass as they are; longer ones are clamped to
                // unit length, and sprinting sets the length to 1.4, e.g. (0.3,0,0.4) of length
                // 0.5 becomes length 1.4 in the same direction.
                if (axis.sqrMagnitude > 0.001f)
                {
                    if (axis.sqrMagnitude > 1f)
                    {
                        axis = axis.NormalizedSafe();
                    }
                    if (m_Sprint)
                    {
                        axis = axis.NormalizedSafe() * 1.4f;
                    }
                }
                // Debug goalkeeper mode maps the sign of the stick's z to strafing along the
                // avatar's facing and otherwise walks backwards along the axis.
                if (DebugComponent_Actor.DebugGoalKeeper && m_Controllable.Post == Game.EPost.Goalkeeper)
                {
                    if (axis.z < 0)
                        m_Controllable.Move(m_Controllable.Forward, Game.EMoveType.StrafeRight);
                    else if (axis.z > 0)
                        m_Controllable.Move(m_Controllable.Forward, Game.EMoveType.StrafeLeft);
                    else
                        m_Controllable.Move(axis, Game.EMoveType.Backwalk);
                }
                else
                {
                    // No Move call is made at all when Move is not authorized.
                    m_Controllable.Move(axis, Game.EMoveType.Normal);
                }
            }
        }
        public virtual void ButtonStart(bool pressed, bool transit)
        {
            // Opens the pause menu on button release (pressed false, transit true), but not while
            // a menu is open or the screen is fading.
            if (!pressed && transit && !m_GuiManager.IsMenu && !ScreenFader.IsFading)
            {
                m_GuiManager.ActivatePause(m_HumanPlayer.Controller);
            }
        }
        public virtual void ButtonBack(bool pressed, bool transit)
        {
        }
        public virtual void ButtonHelp(bool pressed, bool transit)
        {
        }
        public virtual void ButtonA(bool pressed, bool transit)
        {
        }
        public virtual void ButtonB(bool pressed, bool transit)
        {
        }
        public virtual void ButtonX(bool pressed, bool transit)
        {
        }
        public virtual void ButtonY(bool pressed, bool transit)
        {
            if (!IsControllerValid())
            {
                return;
            }
            SpecialSkill(pressed, transit);
        }
        public virtual void ButtonLB(bool pressed, bool transit)
        {
            if (!IsControllerValid())
            {
                return;
            }

            if (!CanDo(HumanPlayer.ECommand.MarkFoul))
            {
                return;
            }

            // Acts only on the press edge, when the avatar is not already marking and is allowed
            // to; the cached foul is copied so a later Foul event cannot replace what this press
            // marks.
            if (transit && pressed && !Controllable.IsMarkingTheFoul() && Controllable.CanMarkTheFoul)
            {
                Controllable.MarkTheFoul();
                if (m_FoulArgs != null)
                {
                    m_FoulArgsMarked = m_FoulArgs;
                }
            }
        }
        public virtual void ButtonRB(bool pressed, bool transit)
        {
            if (!IsControllerValid())
            {
                return;
            }
            Sprint(pressed, transit);
        }
        public virtual void ButtonLT(float pressure)
        {
        }
        public virtual void ButtonRT(float pressure)
        {
        }
        public virtual void ButtonLS(bool pressed, bool transit)
        {
        }
        public virtual void ButtonRS(bool pressed, bool transit)
        {
        }

        /// <summary>
        /// Applies the decorator for the given team to every avatar of the controlled avatar's team
        /// except goalkeepers, each builder coming from a shared singleton; a team value with no
        /// case leaves all avatars unchanged.
        /// </summary>
        protected void InflateAvatarBehaviour(MelvoNia.Constants.Game.ETeam specialSkill)
        {
            IAvatar[] avatars = m_Controllable.Team.Avatars;
            for (int i = 0; i < avatars.Length; i++)
            {
                if (avatars[i].IsGoalKeeper())
                {
                    continue;
                }

                switch (specialSkill)
                {
                    case MelvoNia.Constants.Game.ETeam.EasternIceCubes:
                        avatars[i].DecorateBehaviour<AvatarDecoratorEasternIceCubesSS, AvatarDecoratorEasternIceCubesSS.Builder>(Singleton<AvatarDecoratorEasternIceCubesSS.Builder>.Instance);
                        break;

                    case MelvoNia.Constants.Game.ETeam.Granates:
                        avatars[i].DecorateBehaviour<AvatarDecoratorGranatesSS, AvatarDecoratorGranatesSS.Builder>(Singleton<AvatarDecoratorGranatesSS.Builder>.Instance);
                        break;

                    case MelvoNia.Constants.Game.ETeam.IntentionalFoolers:
                        avatars[i].DecorateBehaviour<AvatarDecoratorIntentionalFoolersSS, AvatarDecoratorIntentionalFoolersSS.Builder>(Singleton<AvatarDecoratorIntentionalFoolersSS.Builder>.Instance);
                        break;

                    case MelvoNia.Constants.Game.ETeam.PinkGang:
                        avatars[i].DecorateBehaviour<AvatarDecoratorPinkGangSS, AvatarDecoratorPinkGangSS.Builder>(Singleton<AvatarDecoratorPinkGangSS.Builder>.Instance);
                        break;

                    case MelvoNia.Constants.Game.ETeam.RollingPlayers:
                        avatars[i].DecorateBehaviour<AvatarDecoratorRollingPlayersSS, AvatarDecoratorRollingPlayersSS.Builder>(Singleton<AvatarDecoratorRollingPlayersSS.Builder>.Instance);
                        break;

                    case MelvoNia.Constants.Game.ETeam.Stripped:
                        avatars[i].DecorateBehaviour<AvatarDecoratorStrippedSS, AvatarDecoratorStrippedSS.Builder>(Singleton<AvatarDecoratorStrippedSS.Builder>.Instance);
                        break;

                    case MelvoNia.Constants.Game.ETeam.Tanneds:
                        avatars[i].DecorateBehaviour<AvatarDecoratorTannedsSS, AvatarDecoratorTannedsSS.Builder>(Singleton<AvatarDecoratorTannedsSS.Builder>.Instance);
                        break;

                    case MelvoNia.Constants.Game.ETeam.Unibrownies:
                        avatars[i].DecorateBehaviour<AvatarDecoratorUnibrowniesSS, AvatarDecoratorUnibrowniesSS.Builder>(Singleton<AvatarDecoratorUnibrowniesSS.Builder>.Instance);
                        break;
                }
            }
        }

        protected void UpdatePlayerColor()
        {
            // Moves 5% of the remaining distance per call, so the gap shrinks to 0.95^n of its
            // start; after 14 calls about half of it remains.
            const float factor = 0.05f;
            if (m_HumanPlayer != null)
            {
                Color expected = m_HumanPlayer.PlayerColor;
                m_HumanPlayer.CurrentColor = Color.Lerp(m_HumanPlayer.CurrentColor, expected, factor);
                if (m_Controllable != null)
                {
                    m_Controllable.SetControllerColor(m_HumanPlayer.CurrentColor);
                }
            }
        }
        /* Check if we can perform this command */
        protected bool CanDo(HumanPlayer.ECommand command)
        {
            // True only when every bit of command is set in the mask; None (0) always passes, and
            // a combined value such as All needs all ten flags.
            return (m_AuthorizedAction & (int)command) == (int)command;
        }
        /* IsControllerValid: Check if we can perform a controller actions */
        protected bool IsControllerValid()
        {
            // Parsed as (Enabled && m_Controllable != null) || DebugMode; DebugMode is constant
            // false, so both conditions must hold.
            return Enabled && m_Controllable != null || DebugMode;
        }
        protected bool IsAIEnabled()
        {
            // Dereferences m_Controllable without a check; MoveAxis calls it only after
            // IsControllerValid.
            return m_Controllable.AiBrain.Enable;
        }
        /* Mark the foul */
        protected void MarkFoul()
        {
            // Sends the cached foul at most once; it needs both the copied arguments and the
            // notifier.
            if (m_FoulArgsMarked != null && m_NotifierManager != null)
            {
                m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Foul_Marked, m_FoulArgsMarked);
                m_FoulArgsMarked = null;
            }
        }
        protected void UpdateMarkFoul(object[] args)
        {
            // Foul events arriving while no avatar is controlled are ignored, keeping the
            // arguments cached before.
            if (args == null)
                return;
            if (m_Controllable == null)
                return;

            m_FoulArgs = args;
        }

        #region Accessor
        public Sports.View.View MasterView
        {
            get { return m_HumanPlayer.MasterView; }
        }
        public Vector3 Forward
        {
            get { return m_HumanPlayer.Forward; }
        }
        public Vector3 Left
        {
            get { return m_HumanPlayer.Left; }
        }
        public IAvatar Controllable
        {
            get { return m_Controllable; }
        }
        public bool Enabled
        {
            get { return m_HumanPlayer.Enabled; }
        }
        protected bool DebugMode
        {
            get { return false; }
        }
        #endregion

        #region IPausable
        public void Register(object layer)
        {
            PauseManager.Instance.RegisterObject(this, layer);
        }
        public void Unregister()
        {
            PauseManager.Instance.UnregisterObject(this);
        }
        public object[] Pause(object layer)
        {
            // Pause saves no state, and Resume ignores param and re-enables the player regardless
            // of layer.
            m_HumanPlayer.Enabled = false;
            return null;
        }
        public void Resume(object[] param, object layer)
        {
            m_HumanPlayer.Enabled = true;
        }
        #endregion

        #region Sequence
        public bool AreActionsRestricted()
        {
            // Equal only to None, so a context granting even one command counts as not restricted.
            return m_AuthorizedAction == (int)HumanPlayer.ECommand.None;
        }
        public bool AreAllActionsAuthorized()
        {
            return m_AuthorizedAction == (int)HumanPlayer.ECommand.All;
        }
        public virtual void RestrictToContext(HumanPlayer.EContext context)
        {
            // Cleared first so each context grants exactly its own commands, e.g. FreeKick gives
            // Pass|Orient = 16|8 = 24; NoInput and AllInput overwrite the mask outright.
            m_AuthorizedAction = (int)HumanPlayer.ECommand.None;
            m_RestrictionContext = context;

            switch (context)
            {
                case HumanPlayer.EContext.KickOff:
                    m_AuthorizedAction |= (int)HumanPlayer.ECommand.Pass;
                    break;

                case HumanPlayer.EContext.FreeKick:
                    m_AuthorizedAction |= (int)HumanPlayer.ECommand.Pass;
                    m_AuthorizedAction |= (int)HumanPlayer.ECommand.Orient;
                    break;

                case HumanPlayer.EContext.FreeKickWait:
                    m_AuthorizedAction |= (int)HumanPlayer.ECommand.Move;
                    m_AuthorizedAction |= (int)HumanPlayer.ECommand.Swap;
                    m_AuthorizedAction |= (int)HumanPlayer.ECommand.Sprint;
                    break;

                case HumanPlayer.EContext.ReceivePass:
                    m_AuthorizedAction |= (int)HumanPlayer.ECommand.Pass;
                    m_AuthorizedAction |= (int)HumanPlayer.ECommand.Shoot;
                    m_AuthorizedAction |= (int)HumanPlayer.ECommand.Dribble;
                    m_AuthorizedAction |= (int)HumanPlayer.ECommand.Special;
                    break;

                case HumanPlayer.EContext.NoInput:
                    m_AuthorizedAction = (int)HumanPlayer.ECommand.None;
                    break;

                case HumanPlayer.EContext.AllInput:
                    m_AuthorizedAction = (int)HumanPlayer.ECommand.All;
                    break;

                default:
                    // An unlisted context leaves the mask at None, blocking every command.
                    Logger.Log("Error", "BaseController.RestrictToContext - Unhandeld case: " + context);
                    break;
            }
        }
        #endregion

        #region Private
        private void Sprint(bool pressed, bool transit)
        {
            if (!CanDo(HumanPlayer.ECommand.Sprint))
            {
                return;
            }

            // Follows the button state directly, so sprint lasts only while RB is held.
            m_Sprint = pressed;
        }
        private void SpecialSkill(bool pressed, bool transit)
        {
            if (!CanDo(HumanPlayer.ECommand.Special))
            {
                return;
            }

            // Fires on the press edge when the team's skill is available and the avatar is neither
            // vanished, stunned nor the goalkeeper; decorators are applied first, then the team
            // skill is marked active and the avatar prepares its action.
            if (transit && pressed && m_Controllable.Team.SpecialSkillAvailable && !Controllable.IsVanished() && !Controllable.IsStunned() && !Controllable.IsGoalKeeper())
            {
                InflateAvatarBehaviour(m_Controllable.SpecialSkillAvailable());
                m_Controllable.Team.ActiveSpecialSkill();
                m_Controllable.PrepareSpecialSkillAction();
            }
        }
        #endregion
    }
}
