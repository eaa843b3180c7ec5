/*
 * Turns a human player's gamepad input into actions for the one avatar it currently drives, gated
 * by a bitmask of authorized commands that RestrictToContext rebuilds for each game situation. The
 * constructor registers with the pause manager under both the Game and GUI layers, and pausing or
 * resuming just switches the human player's Enabled flag, which IsControllerValid reads before
 * most input is acted on. SetControllable moves control between avatars: the old avatar's AI brain
 * is re-enabled, the new one's is disabled, and the data table's avatar-to-human map is updated.
 * MoveAxis filters stick reversals, steers the avatar during team AI phases, and applies the dead
 * zone and sprint scaling before calling Move. When foul support is on, own-team foul events are
 * stored, ButtonLB copies them when marking starts, and Update sends them on as Foul_Marked while
 * the avatar is marking.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using MelvoNia.HumanPlayer;
using Metegol.Avatar;
using Metegol.Ball;
using Metegol.Team;
using JalbeVio.Pause;
using Sports.View;

namespace Metegol.HumanPlayer
{
    //================================================================================================//
    public class BaseController : JalbeVio.TalreVia, JalbeVio.Pause.IPausable, MelvoNia.HumanPlayer.IController<IAvatar>, Sports.HumanPlayer.IController<IAvatar>
    {
        //------------------------------------------------------------------------------------------------------------//
        public Sports.View.View MasterView {
            // The view, the facing vectors and the Enabled flag are all read through from the
            // wrapped human player on each access; no local copy is kept.
            get { return m_HumanPlayer.MasterView; }
        }

        public Vector3 Forward {
            get { return m_HumanPlayer.Forward; }
        }

        public Vector3 Left {
            get { return m_HumanPlayer.Left; }
        }

        public IAvatar Controllable {
            get { return m_Controllable; }
        }

        public bool Enabled {
            get { return m_HumanPlayer.Enabled; }
        }

        /// <summary>
        /// Always false, so IsControllerValid depends only on Enabled and on an avatar being
        /// assigned.
        /// </summary>
        protected bool DebugMode {
            get { return false; }
        }

        //------------------------------------------------------------------------------------------------------------//
        public void Register(object layer)
        {
            // Called once per layer from the constructor, so this controller is known to the pause
            // manager under each layer it must react to.
            JalbeVio.Singleton<JalbeVio.Pause.PauseManager>.Instance.RegisterObject(this, layer);
        }

        //------------------------------------------------------------------------------------------------------------//
        public void Unregister()
        {
            JalbeVio.Singleton<JalbeVio.Pause.PauseManager>.Instance.UnregisterObject(this);
        }

        //------------------------------------------------------------------------------------------------------------//
        public object[] Pause(object layer)
        {
            // Disabling the human player makes Enabled false, so every handler that checks
            // IsControllerValid ignores input until Resume; no state is handed back, hence null.
            m_HumanPlayer.Enabled = false;
            return null;
        }

        //------------------------------------------------------------------------------------------------------------//
        public void Resume(object[] param, object layer)
        {
            // Any layer's resume turns input back on; neither the layer nor the param array is
            // consulted.
            m_HumanPlayer.Enabled = true;
        }

        //------------------------------------------------------------------------------------------------------------//
        public bool AreActionsRestricted()
        {
            // Only an empty mask counts as restricted; a partial mask such as KickOff's Pass-only
            // (16) returns false here.
            return m_AuthorizedAction == 0;
        }

        //------------------------------------------------------------------------------------------------------------//
        public bool AreAllActionsAuthorized()
        {
            // All is 0x3FF, the ten command bits together, so any single missing bit makes this
            // false.
            return m_AuthorizedAction == (int)HumanPlayer.ECommand.All;
        }

        //------------------------------------------------------------------------------------------------------------//
        public virtual void RestrictToContext(HumanPlayer.EContext context)
        {
            // The mask is cleared first so each context's bits replace the previous context's
            // rather than adding to them; for example FreeKick ends as Pass | Orient = 16 | 8 =
            // 24.
            m_AuthorizedAction = (int)HumanPlayer.ECommand.None;
            m_RestrictionContext = context;

            switch (context) {
                case HumanPlayer.EContext.KickOff: {
                        m_AuthorizedAction |= (int)HumanPlayer.ECommand.Pass;
                    } break;
                case HumanPlayer.EContext.FreeKick: {
                        m_AuthorizedAction |= (int)HumanPlayer.ECommand.Pass;
                        m_AuthorizedAction |= (int)HumanPlayer.ECommand.Orient;
                    } break;
                case HumanPlayer.EContext.FreeKickWait: {
                        m_AuthorizedAction |= (int)HumanPlayer.ECommand.Move;
                    } break;
                case HumanPlayer.EContext.ReceivePass: {
                        m_AuthorizedAction |= (int)HumanPlayer.ECommand.Pass;
                        m_AuthorizedAction |= (int)HumanPlayer.ECommand.Shoot;
                        m_AuthorizedAction |= (int)HumanPlayer.ECommand.Dribble;
                        m_AuthorizedAction |= (int)HumanPlayer.ECommand.Special;
                    } break;
                case HumanPlayer.EContext.NoInput: {
                        m_AuthorizedAction = (int)HumanPlayer.ECommand.None;
                    } break;
                case HumanPlayer.EContext.AllInput: {
                        m_AuthorizedAction = (int)HumanPlayer.ECommand.All;
                    } break;
                default: {
                        // An unknown context is logged and leaves the mask at None from the reset
                        // above, so all input is blocked, while m_RestrictionContext still records
                        // the unknown value.
                        JalbeVio.Logger.Log("Error", "BaseController.RestrictToContext - Unhandeld case: " + context);
                    } break;
            }
        }

        //------------------------------------------------------------------------------------------------------------//
        protected enum EGaugeUsedBy
        {
            /// <summary>
            /// None sits at -1 so that Count lands right after Pass and equals 2, the number of
            /// real entries.
            /// </summary>
            None = -1,
            Shoot = 0,
            Pass = 1,

            Count
        }

        //------------------------------------------------------------------------------------------------------------//
        public BaseController(MelvoNia.HumanPlayer.HumanPlayer<IAvatar, Team.ITeam> humanPlayer)
        {
            m_HumanPlayer = humanPlayer;
            UnityEngineExtensions.IsValid(m_HumanPlayer, "BaseController.HumanPlayer");

            // Registered under both Game and GUI, so input is cut during either kind of pause.
            Register(JalbeVio.Pause.PauseManager.ELayer.Game);
            Register(JalbeVio.Pause.PauseManager.ELayer.GUI);

            // The GUI manager fetched here is what ButtonStart later uses to check for menus and
            // open the pause screen.
            JalbeVio.Singleton<Gui.GuiManager>.GetInstance(ref m_GuiManager);
            m_NotifierManager = JalbeVio.Singleton<JalbeVio.NotifierManager>.Instance;

            // Shutdown unregisters under the same flag, so registration and removal stay paired as
            // long as the flag does not change in between.
            if (DebugComponent_Metegol.FoulActive) {
                m_NotifierManager.RegisterDelegate(UpdateMarkFoul, MelvoNia.Constants.Event.EEvent.Foul);
            }
        }

        //------------------------------------------------------------------------------------------------------------//
        public override void Shutdown()
        {
            base.Shutdown();
            Unregister();

            if (DebugComponent_Metegol.FoulActive) {
                m_NotifierManager.UnregisterDelegate(UpdateMarkFoul, MelvoNia.Constants.Event.EEvent.Foul);
            }
        }

        //------------------------------------------------------------------------------------------------------------//
        public override void Update()
        {
            base.Update();
            // The color blend runs every frame whether or not input is enabled.
            UpdatePlayerColor();

            if (DebugComponent_Metegol.FoulActive) {
                // MarkFoul clears the stored foul after sending it, so holding the marking state
                // across frames sends each marked foul only once.
                if (m_Controllable != null && m_Controllable.IsMarkingTheFoul()) {
                    MarkFoul();
                }
            }
        }

        //------------------------------------------------------------------------------------------------------------//
        public virtual void SetControllable(IAvatar avatar)
        {
            string controlInitName = string.Empty;
            string controlDestName = string.Empty;
            Ai.AiAvatar aiBrain = null;
            DataTable dataTable = m_HumanPlayer.DataTable as DataTable;

            // Re-selecting the current avatar, or passing null while nothing is controlled,
            // changes nothing and logs nothing.
            if (avatar == m_Controllable) {
                return;
            }

            if (m_Controllable != null)
            {
                m_Controllable.SelectPlayer(false);
                aiBrain = m_Controllable.AiBrain;

                // A locked brain keeps its state when the avatar is released, unless actions are
                // fully restricted, in which case the brain is re-enabled and reset regardless of
                // the lock.
                if (!aiBrain.Locked || AreActionsRestricted())
                {
                    aiBrain.Enable = true;
                    aiBrain.DefaultState();
                }

                if (m_Controllable.GameObject != null)
                {
                    controlInitName = m_Controllable.GameObject.name;
                }
                else
                {
                    JalbeVio.Logger.Log("Error", "SetControllable -  m_Controllable has no gameObject");
                    // Debug.Break pauses the editor so the missing game object can be inspected;
                    // the method then carries on with an empty name.
                    Debug.Break();
                }

                // Only avatars already present as keys in the data table are updated; an avatar
                // missing from the map is not added.
                if (dataTable.HumanPlayers.ContainsKey(m_Controllable))
                {
                    dataTable.HumanPlayers[m_Controllable] = null;
                }
            }

            m_Controllable = avatar;

            if (m_Controllable != null)
            {
                m_Controllable.SelectPlayer(true);
                aiBrain = m_Controllable.AiBrain;
                
                // Under a fully restricted mask such as NoInput the new avatar's AI is left
                // running, so it keeps moving on its own while the human holds it.
                if (!AreActionsRestricted())
                {
                    aiBrain.TryDisable();
                }

                if (m_Controllable.GameObject != null)
                {
                    controlDestName = m_Controllable.GameObject.name;
                }
                else
                {
                    JalbeVio.Logger.Log("Error", "SetControllable -  m_Controllable has no gameObject");
                    Debug.Break();
                }

                if (dataTable.HumanPlayers.ContainsKey(m_Controllable))
                {
                    dataTable.HumanPlayers[m_Controllable] = m_HumanPlayer;
                }
            }

            // The log uses empty names for a null side, which is how releasing or first assigning
            // an avatar shows up.
            JalbeVio.Logger.Log("Gameplay", "SetControllable from '" + controlInitName + "' to '" + controlDestName + "'");
        }

        //------------------------------------------------------------------------------------------------------------//
        public virtual void MoveAxis(Vector3 axis)
        {
            if (!IsControllerValid()) {
                return;
            }

            // Reversal filter: when both the new and previous stick vectors are non-negligible and
            // point more than 90 degrees apart, this frame's input becomes zero. Example: previous
            // (1,0,0), new (-1,0,0), dot -1, so zero is sent and stored; next frame (-1,0,0) meets
            // a zero last axis and passes.
            if (axis.sqrMagnitude > 0.000001f && m_LastAxis.sqrMagnitude > 0.000001f)
            {
                if (Vector3.Dot(axis.NormalizedSafe(), m_LastAxis) < 0)
                {
                    axis = Vector3.zero;
                }
            }
            // Stored before the AI check so the reversal filter keeps tracking the stick even
            // while the AI drives; the defensive tackle also reads this value as its direction.
            m_LastAxis = axis;

            // Reached only after IsControllerValid, so m_Controllable is non-null when IsAIEnabled
            // dereferences it.
            if (IsAIEnabled()) {
                return;
            }

            // During a team AI phase an avatar without the ball is pushed away from the ball once
            // its squared distance is under 12 (about 3.46 units), and an out-of-field position
            // overrides that with a direction toward the world origin.
            if (m_Controllable.Team.AiBrain.IsInPhase() && !m_Controllable.HasTheBall())
            {
                if ((m_Controllable.Position - m_Controllable.AiBrain.Ball.Position).sqrMagnitude < 12.0f)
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
                // Inputs at or below the squared dead zone of 0.001 (about 0.032 long) are passed
                // to Move unchanged rather than zeroed; longer ones are clamped to unit length,
                // and sprint rescales any of them to exactly 1.4. Example: (0.3,0,0.4) has length
                // 0.5 and becomes length 1.4 while sprinting.
                if (axis.sqrMagnitude > 0.001f)
                {
                    if (axis.sqrMagnitude > 1.0f)
                    {
                        axis = axis.NormalizedSafe();
                    }

                    if (m_Sprint)
                    {
                        axis = axis.NormalizedSafe() * 1.4f;
                    }
                }

                // Goal Keeper debug mode
                if (DebugComponent_Actor.DebugGoalKeeper && m_Controllable.Post == EPost.Goalkeeper)
                {
                    // The sign of the stick's z picks the strafe side while the goalkeeper keeps
                    // its own forward; zero z backwalks along the raw axis.
                    if (axis.z < 0)
                    {
                        m_Controllable.Move(m_Controllable.Forward, EMoveType.StrafeRight);
                    }
                    else if (axis.z > 0)
                    {
                        m_Controllable.Move(m_Controllable.Forward, EMoveType.StrafeLeft);
                    }
                    else
                    {
                        m_Controllable.Move(axis, EMoveType.Backwalk);
                    }
                }
                else
                {
                    m_Controllable.Move(axis, EMoveType.Normal);
                }
            }
        }

        //------------------------------------------------------------------------------------------------------------//
        //
        // GAMEPAD INPUT - XBOX 360 CONTROLLER
        //
        public virtual void ButtonStart(bool pressed, bool transit)
        {
            // Fires on the release edge of Start, not the press, and only when no menu is open and
            // no screen fade is running.
            if (!pressed && transit && !m_GuiManager.IsMenu && !ScreenFader.IsFading) {
                m_GuiManager.ActivatePause(m_HumanPlayer.Controller);
            }
        }

        //------------------------------------------------------------------------------------------------------------//
        public virtual void ButtonBack(bool pressed, bool transit)
        {
        }

        //------------------------------------------------------------------------------------------------------------//
        public virtual void ButtonHelp(bool pressed, bool transit)
        {
            if (pressed && transit)
            {
            }
        }

        //------------------------------------------------------------------------------------------------------------//
        public virtual void ButtonA(bool pressed, bool transit)
        {
        }

        //------------------------------------------------------------------------------------------------------------//
        public virtual void ButtonB(bool pressed, bool transit)
        {
        }

        //------------------------------------------------------------------------------------------------------------//
        public virtual void ButtonX(bool pressed, bool transit)
        {
            if (!IsControllerValid()) {
                return;
            }
        }

        //------------------------------------------------------------------------------------------------------------//
        public virtual void ButtonY(bool pressed, bool transit)
        {
            if (!IsControllerValid()) {
                return;
            }
            // Permission and avatar-state checks live in SpecialSkill.
            SpecialSkill(pressed, transit);
        }

        //------------------------------------------------------------------------------------------------------------//
        public virtual void ButtonLB(bool pressed, bool transit)
        {
            if (!IsControllerValid()) {
                return;
            }

            // Checked after validity, so a disabled controller never reaches the MarkFoul
            // permission test.
            if (!CanDo(HumanPlayer.ECommand.MarkFoul)) {
                return;
            }

            // Acts on the press edge only; copying the pending foul here is what gives Update
            // something to send through MarkFoul while the avatar is marking.
            if (transit && pressed && !Controllable.IsMarkingTheFoul() && Controllable.CanMarkTheFoul) {
                Controllable.MarkTheFoul();

                if (m_FoulArgs != null) {
                    m_FoulArgsMarked = m_FoulArgs;
                }
            }
        }

        //------------------------------------------------------------------------------------------------------------//
        public virtual void ButtonRB(bool pressed, bool transit)
        {
            if (!IsControllerValid()) {
                return;
            }
            // The sprint flag only changes while Sprint is authorized, so it keeps its last value
            // when the permission is removed.
            Sprint(pressed, transit);
        }

        //------------------------------------------------------------------------------------------------------------//
        public virtual void ButtonLT(float pressure)
        {
            if (!IsControllerValid()) {
                return;
            }
        }

        //------------------------------------------------------------------------------------------------------------//
        public virtual void ButtonRT(float pressure)
        {
        }

        //------------------------------------------------------------------------------------------------------------//
        public virtual void ButtonLS(bool pressed, bool transit)
        {
        }

        //------------------------------------------------------------------------------------------------------------//
        public virtual void ButtonRS(bool pressed, bool transit)
        {
        }

        //------------------------------------------------------------------------------------------------------------//
        //
        // ATTRIBUTES
        //
        protected MelvoNia.HumanPlayer.HumanPlayer<IAvatar, Team.ITeam> m_HumanPlayer;
        /// <summary>
        /// Avatar currently driven; null when none is assigned, which IsControllerValid treats as
        /// invalid.
        /// </summary>
        protected IAvatar m_Controllable;
        /// <summary>
        /// Last stick vector after the reversal filter, before AI steering and sprint scaling.
        /// </summary>
        protected Vector3 m_LastAxis = Vector3.zero;
        /// <summary>
        /// Starts with every command allowed until RestrictToContext is called.
        /// </summary>
        protected int m_AuthorizedAction = (int)HumanPlayer.ECommand.All;
        protected HumanPlayer.EContext m_RestrictionContext = HumanPlayer.EContext.AllInput;
        protected static bool s_Pause = false;

        private bool m_Sprint;
        private Gui.GuiManager m_GuiManager;
        protected JalbeVio.NotifierManager m_NotifierManager;
        /// <summary>
        /// m_FoulArgs holds the latest own-team foul from UpdateMarkFoul and is overwritten by each
        /// new one; m_FoulArgsMarked is the copy taken when marking starts, cleared once sent.
        /// </summary>
        private object[] m_FoulArgs = null;
        private object[] m_FoulArgsMarked = null;

        //------------------------------------------------------------------------------------------------------------//
        protected void InflateAvatarBehaviour(ETeam specialSkill)
        {
            // Every non-goalkeeper on the controlled avatar's team is decorated, the controlled
            // avatar included, using the shared builder instance for the given team; an unlisted
            // team value decorates nothing.
            IAvatar[] avatars = m_Controllable.Team.Avatars;

            foreach (IAvatar avatar in avatars)
            {
                if(avatar.IsGoalKeeper())
                {
                    continue;
                }

                switch (specialSkill)
                {
                    case ETeam.EasternIceCubes:
                        avatar.DecorateBehaviour<AvatarDecoratorEasternIceCubesSS, AvatarDecoratorEasternIceCubesSS.Builder>(JalbeVio.Singleton<AvatarDecoratorEasternIceCubesSS.Builder>.Instance);
                        break;
                    case ETeam.Granates:
                        avatar.DecorateBehaviour<AvatarDecoratorGranatesSS, AvatarDecoratorGranatesSS.Builder>(JalbeVio.Singleton<AvatarDecoratorGranatesSS.Builder>.Instance);
                        break;
                    case ETeam.IntentionalFoolers:
                        avatar.DecorateBehaviour<AvatarDecoratorIntentionalFoolersSS, AvatarDecoratorIntentionalFoolersSS.Builder>(JalbeVio.Singleton<AvatarDecoratorIntentionalFoolersSS.Builder>.Instance);
                        break;
                    case ETeam.PinkGang:
                        avatar.DecorateBehaviour<AvatarDecoratorPinkGangSS, AvatarDecoratorPinkGangSS.Builder>(JalbeVio.Singleton<AvatarDecoratorPinkGangSS.Builder>.Instance);
                        break;
                    case ETeam.RollingPlayers:
                        avatar.DecorateBehaviour<AvatarDecoratorRollingPlayersSS, AvatarDecoratorRollingPlayersSS.Builder>(JalbeVio.Singleton<AvatarDecoratorRollingPlayersSS.Builder>.Instance);
                        break;
                    case ETeam.Stripped:
                        avatar.DecorateBehaviour<AvatarDecoratorStrippedSS, AvatarDecoratorStrippedSS.Builder>(JalbeVio.Singleton<AvatarDecoratorStrippedSS.Builder>.Instance);
                        break;
                    case ETeam.Tanneds:
                        avatar.DecorateBehaviour<AvatarDecoratorTannedsSS, AvatarDecoratorTannedsSS.Builder>(JalbeVio.Singleton<AvatarDecoratorTannedsSS.Builder>.Instance);
                        break;
                    case ETeam.Unibrownies:
                        avatar.DecorateBehaviour<AvatarDecoratorUnibrowniesSS, AvatarDecoratorUnibrowniesSS.Builder>(JalbeVio.Singleton<AvatarDecoratorUnibrowniesSS.Builder>.Instance);
                        break;
                    default:
                        break;
                }
            }
        }

        //------------------------------------------------------------------------------------------------------------//
        protected void UpdatePlayerColor()
        {
            // Moves 5% of the remaining gap per call, so the fade speed depends on frame rate.
            // Example: from 0 toward 1 the channel reads 0.05 after one call and 0.0975 after two.
            float percent = 0.05f;
            if (m_HumanPlayer != null)
            {
                Color target = m_HumanPlayer.PlayerColor;
                m_HumanPlayer.CurrentColor = Color.Lerp(m_HumanPlayer.CurrentColor, target, percent);

                if (m_Controllable != null)
                {
                    m_Controllable.SetControllerColor(m_HumanPlayer.CurrentColor);
                }
            }
        }

        //------------------------------------------------------------------------------------------------------------//
        protected bool CanDo(HumanPlayer.ECommand command)
        {
            // Every bit of the command must be set in the mask. Example: FreeKick mask 24 with
            // Pass 16 gives 24 & 16 = 16, allowed; with Move 4 it gives 0, refused. None (0)
            // always passes.
            return ((m_AuthorizedAction & (int)command) == (int)command);
        }

        //------------------------------------------------------------------------------------------------------------//
        protected bool IsControllerValid()
        {
            // && binds tighter than ||, so this reads (Enabled and an avatar assigned) or
            // DebugMode.
            return Enabled && (m_Controllable != null) || DebugMode;
        }

        //------------------------------------------------------------------------------------------------------------//
        protected bool IsAIEnabled()
        {
            // Assumes m_Controllable is non-null; callers check IsControllerValid first.
            return m_Controllable.AiBrain.Enable;
        }

        //------------------------------------------------------------------------------------------------------------//
        protected void MarkFoul() {
            // Sends only after a foul was captured at marking time, then clears it so the same
            // foul is not sent twice.
            if (m_FoulArgsMarked != null && m_NotifierManager != null) {
                m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Foul_Marked, m_FoulArgsMarked);
                m_FoulArgsMarked = null;
            }
        }

        //------------------------------------------------------------------------------------------------------------//
        protected void UpdateMarkFoul(object[] args) {
            if (args == null) {
                return;
            }

            if (m_Controllable == null) {
                return;
            }

            // The first argument is taken as the fouling avatar; goalkeeper fouls are ignored and
            // only fouls by the controlled avatar's own team are kept.
            IAvatar foulingAvatar = args[0] as IAvatar;
            if (foulingAvatar.IsGoalKeeper()) {
                return;
            }
            if (foulingAvatar.Team.TeamIdentifier == m_Controllable.Team.TeamIdentifier) {
                m_FoulArgs = args;
            }
        }

        //------------------------------------------------------------------------------------------------------------//
        private void Sprint(bool pressed, bool transit)
        {
            if (!CanDo(HumanPlayer.ECommand.Sprint))
            {
                return;
            }

            // Held state simply follows the button, so releasing RB stops sprinting on the next
            // MoveAxis call.
            m_Sprint = pressed;
        }

        //------------------------------------------------------------------------------------------------------------//
        private void SpecialSkill(bool pressed, bool transit)
        {
            if (!CanDo(HumanPlayer.ECommand.Special))
            {
                return;
            }

            // Press edge only, with the team's skill charge available and the avatar neither
            // vanished, stunned nor a goalkeeper; the team is decorated first, then the skill is
            // marked active on the team, then the avatar prepares its action.
            if (transit && pressed && m_Controllable.Team.SpecialSkillAvailable && !Controllable.IsVanished() && !Controllable.IsStunned() && !Controllable.IsGoalKeeper())
            {
                InflateAvatarBehaviour(m_Controllable.SpecialSkillAvailable());
                m_Controllable.Team.ActiveSpecialSkill();
                m_Controllable.PrepareSpecialSkillAction();
            }
        }
    }
}
