/*
 * Routes one human player's gamepad input to the PassToTen avatar it currently drives. Handlers
 * that act first check that the human player is enabled and an avatar is held, then test a bit in
 * m_AuthorizedAction, which RestrictToContext rebuilds from a context. The constructor registers
 * the controller with the pause manager and subscribes to Foul events, and Shutdown undoes both.
 * SetControllable passes avatars between AI and human control and records ownership in the data
 * table. Foul marking runs in three steps: UpdateMarkFoul keeps the args of a same-team foul,
 * ButtonLB snapshots them when marking starts, and Update sends Foul_Marked while the avatar is
 * marking.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Pause;
using Debug = JalbeVio.Logger;
using EPlayerId = MelvoNia.Constants.Game.EPlayerId;
namespace PassToTen.HumanPlayer
{
    //---------------------------------------------------------------------
    public class BaseController : TalreVia, IPausable, MelvoNia.HumanPlayer.IController<PassToTen.Avatar.IAvatar>, Sports.HumanPlayer.IController<PassToTen.Avatar.IAvatar>
    {
        /// <summary>
        /// Holds the axis from the previous MoveAxis call, after any reversal zeroing, so the next
        /// call can detect a direction flip; DefensiveController's ButtonB reads it for the tackle
        /// direction.
        /// </summary>
        protected Vector3 m_LastAxis = Vector3.zero;

        /// <summary>
        /// Count equals the number of real values, two, and None sits at -1, outside that range.
        /// </summary>
        protected enum EGaugeUsedBy
        {
            None = -1,
            Shoot,
            Pass,
            Count
        }
        protected MelvoNia.HumanPlayer.HumanPlayer< PassToTen.Avatar.IAvatar, PassToTen.Team.ITeam > m_HumanPlayer = null;
        protected PassToTen.Avatar.IAvatar m_Controllable = null;
        /// <summary>
        /// Bitmask of ECommand flags. It starts as All, so every command is allowed until
        /// RestrictToContext narrows it.
        /// </summary>
        protected int m_AuthorizedAction = (int)HumanPlayer.ECommand.All;
        /// <summary>
        /// Records the context most recently passed to RestrictToContext.
        /// </summary>
        protected HumanPlayer.EContext m_RestrictionContext = HumanPlayer.EContext.AllInput;
        public Sports.View.View MasterView { get { return m_HumanPlayer.MasterView; } }
        public Vector3 Forward { get { return m_HumanPlayer.Forward; } }
        public Vector3 Left { get { return m_HumanPlayer.Left; } }
        public PassToTen.Avatar.IAvatar Controllable { get { return m_Controllable; } }

        public bool Enabled { get { return m_HumanPlayer.Enabled; } }
        /// <summary>
        /// Always false, so IsControllerValid reduces to Enabled together with a non-null
        /// controllable.
        /// </summary>
        protected bool DebugMode { get { return false; } }
        /// <summary>
        /// Static, so one value is shared by every controller instance.
        /// </summary>
        static protected bool s_Pause = false;
        /// <summary>
        /// Follows the RB held state through Sprint. While true, MoveAxis stretches any non-trivial
        /// axis to length 1.4.
        /// </summary>
        private bool m_Sprint = false;

        private Gui.GuiManager m_GuiManager = null;

        protected NotifierManager m_NotifierManager = null;

        //---------------------------------------------------------------------
        public BaseController( MelvoNia.HumanPlayer.HumanPlayer< PassToTen.Avatar.IAvatar, PassToTen.Team.ITeam > humanPlayer )
        {
            m_HumanPlayer = humanPlayer;
            UnityEngineExtensions.IsValid(m_HumanPlayer, "BaseController.HumanPlayer");
            // Registering on both the Game and GUI layers lets a pause on either layer
            // disable input. Shutdown's Unregister removes the controller from every layer.
            Register(PauseManager.ELayer.Game);
            Register(PauseManager.ELayer.GUI);

            // Fills m_GuiManager, which ButtonStart uses to open the pause menu.
            Singleton<Gui.GuiManager>.GetInstance(ref m_GuiManager);

            m_NotifierManager = Singleton<NotifierManager>.Instance;

            // Shutdown unregisters this same delegate for the same event, so the two calls must
            // stay matched.
            m_NotifierManager.RegisterDelegate( UpdateMarkFoul, MelvoNia.Constants.Event.EEvent.Foul );
        }

        //---------------------------------------------------------------------
        public override void Shutdown()
        {
            base.Shutdown();

            Unregister();

            m_NotifierManager.UnregisterDelegate( UpdateMarkFoul, MelvoNia.Constants.Event.EEvent.Foul );
        }

        //---------------------------------------------------------------------
        public override void Update()
        {
            base.Update();

            // Runs every frame, easing the controller colour toward the player's colour.
            UpdatePlayerColor();

            // MarkFoul sends the pending args once and then clears them, so later frames of the
            // same marking send nothing more.
            if ((m_Controllable != null) && m_Controllable.IsMarkingTheFoul())
            {
                MarkFoul();
            }
        }

        //---------------------------------------------------------------------
        public virtual void SetControllable( PassToTen.Avatar.IAvatar avatar )
        {
            string from = string.Empty;
            string to = string.Empty;
            Ai.AiAvatar brain = null;
            DataTable dataTable = m_HumanPlayer.DataTable as DataTable;

            // Reselecting the avatar already held returns early, so its AI state and ownership
            // entry are not toggled.
            if (avatar == m_Controllable)
            {
                return;
            }

            if (m_Controllable != null)
            {
                m_Controllable.SelectPlayer(false);
                brain = m_Controllable.AiBrain;
                // The outgoing avatar's AI is re-enabled and reset unless its brain is locked.
                // When all actions are restricted it is re-enabled even if locked.
                if (!brain.Locked || AreActionsRestricted())
                {
                    brain.Enable = true;
                    brain.DefaultState();
                }
                if (m_Controllable.GameObject != null)
                {
                    from = m_Controllable.GameObject.name;
                }
                else
                {
                    Logger.Log("Error", "SetControllable -  m_Controllable has no gameObject");
                    // Debug.Break pauses the Unity editor. Execution then continues with an empty
                    // name in the log.
                    UnityEngine.Debug.Break();
                }
                // Only an entry that already exists is cleared. Avatars missing from the table are
                // left out rather than added.
                if (dataTable.HumanPlayers.ContainsKey(m_Controllable))
                {
                    dataTable.HumanPlayers[m_Controllable] = null;
                }
            }
            m_Controllable = avatar;
            if (m_Controllable != null)
            {
                m_Controllable.SelectPlayer(true);
                brain = m_Controllable.AiBrain;
                // The incoming avatar's AI is turned off only when some action is authorized.
                // Under a fully restricted mask, the AI keeps driving the avatar the human now
                // holds.
                if (!AreActionsRestricted())
                {
                    brain.TryDisable();
                }
                if (m_Controllable.GameObject != null)
                {
                    to = m_Controllable.GameObject.name;
                }
                else
                {
                    Logger.Log("Error", "SetControllable -  m_Controllable has no gameObject");
                    UnityEngine.Debug.Break();
                }
                if (dataTable.HumanPlayers.ContainsKey(m_Controllable))
                {
                    // Records this human player as the avatar's owner in the shared data table.
                    dataTable.HumanPlayers[m_Controllable] = m_HumanPlayer;
                }
            }
            // Either name stays empty when that side was null, for example on the first selection.
            Logger.Log("Gameplay", "SetControllable from '" + from + "' to '" + to + "'");
        }

        //---------------------------------------------------------------------
        public virtual void MoveAxis( Vector3 axis )
        {
            if (!IsControllerValid())
            {
                return;
            }

            // When both the new axis and the last axis are non-zero and point more than 90 degrees
            // apart, this call moves nothing. Example: last (1,0,0), new (-1,0,0) gives a dot of
            // -1, so the axis becomes zero. The next call sees a zero last axis and lets (-1,0,0)
            // through, so a stick flip costs one stopped frame.
            if (axis.sqrMagnitude > 1e-06f && m_LastAxis.sqrMagnitude > 1e-06f)
            {
                if ( Vector3.Dot(axis.NormalizedSafe(), m_LastAxis) < 0f )
                {
                    axis = Vector3.zero;
                }
            }
            // The axis is stored before the AI check, so the reversal test stays current even
            // while the AI drives.
            m_LastAxis = axis;

            // While the avatar's AI brain is enabled, human movement is dropped.
            if( IsAIEnabled() )
            {
                return;
            }

            // While the team AI is in phase and this avatar lacks the ball, the stick is
            // overridden. Within sqrt(12), about 3.46 units, of the ball the avatar is pushed
            // straight away from it. If it is outside the field it is pushed toward the world
            // origin. The field check runs second, so it wins when both apply.
            if (m_Controllable.Team.AiBrain.IsInPhase() && !m_Controllable.HasTheBall() )
            {
                if ( ( m_Controllable.Position - m_Controllable.AiBrain.Ball.Position ).sqrMagnitude < 12 )
                {
                    axis = ( m_Controllable.Position - m_Controllable.AiBrain.Ball.Position ).NormalizedSafe();
                }
                if( m_Controllable.AiBrain.Field.IsPositionOutField( m_Controllable.Position ) )
                {
                    axis = -m_Controllable.Position.NormalizedSafe();
                }
            }

            // Without Move permission the method ends here without moving the avatar, whether or
            // not Orient is authorized.
            if (!CanDo(HumanPlayer.ECommand.Move))
            {
                if (CanDo(HumanPlayer.ECommand.Orient)) { }
                else { return; }
            }
            else
            {
                // A diagonal stick longer than 1 is clamped to unit length. Sprint then sets the
                // length to exactly 1.4 whatever the deflection. Example: (0.3,0,0) while
                // sprinting becomes (1.4,0,0). An axis with squared length at or below 0.001 is
                // passed on unchanged.
                if ( axis.sqrMagnitude > 0.001f )
                {   
                    if( axis.sqrMagnitude > 1f )
                    {
                        axis = axis.NormalizedSafe();
                    }
                    if ( m_Sprint )
                    {
                        axis = axis.NormalizedSafe() * 1.4f;
                    }
                }
            
                // In goalkeeper debug mode the sign of z picks a strafe right or left along the
                // avatar's forward. A zero z passes the raw axis as a back-walk.
                if ( DebugComponent_Actor.DebugGoalKeeper && m_Controllable.Post == MelvoNia.Constants.Game.EPost.Goalkeeper )
                {   
                    if ( axis.z < 0.0f )
                    {
                        m_Controllable.Move( m_Controllable.Forward, MelvoNia.Constants.Game.EMoveType.StrafeRight );
                    }
                    else if ( axis.z > 0.0f )
                    {
                        m_Controllable.Move( m_Controllable.Forward, MelvoNia.Constants.Game.EMoveType.StrafeLeft );
                    }
                    else
                    {
                        m_Controllable.Move( axis, MelvoNia.Constants.Game.EMoveType.Backwalk );
                    }
                }
                else
                {
                    m_Controllable.Move( axis, MelvoNia.Constants.Game.EMoveType.Normal );
                }
            }
        }

        //---------------------------------------------------------------------
        public virtual void ButtonStart( bool pressed, bool transit )
        {
            // Acts on the release edge. The pause menu opens only when no menu is already shown
            // and no screen fade is running.
            if (!pressed && transit)
            {   
                if( !m_GuiManager.IsMenu && !ScreenFader.IsFading )
                {   
                    m_GuiManager.ActivatePause( m_HumanPlayer.Controller );
                }
            }
        }

        //---------------------------------------------------------------------
        public virtual void ButtonBack( bool pressed, bool transit )
        {
        }

        //---------------------------------------------------------------------
        public virtual void ButtonHelp( bool pressed, bool transit )
        {
            if (pressed && transit)
            {
                // NOOP
            }
        }

       //---------------------------------------------------------------------
       public virtual void ButtonA( bool pressed, bool transit )
        {   
            // NOOP
        }

       //---------------------------------------------------------------------
       public virtual void ButtonB( bool pressed, bool transit )
        {  
            // NOOP
        }

        //---------------------------------------------------------------------
        public virtual void ButtonX( bool pressed, bool transit )
        {
            if( !IsControllerValid() )
            {
                return;
            }    
        }

        //---------------------------------------------------------------------
        public virtual void ButtonY( bool pressed, bool transit )
        {
            if( !IsControllerValid() )
            {
                return;
            }
            // The special skill is gated inside SpecialSkill by the Special permission and the
            // avatar's state.
            SpecialSkill( pressed, transit );
        }

        //---------------------------------------------------------------------
        public virtual void ButtonLB( bool pressed, bool transit )
        {
            if( !IsControllerValid() )
            {
                return;
            }

            if (!CanDo(HumanPlayer.ECommand.MarkFoul))
            {
                return;
            }

            // On the press edge, if the avatar can mark and is not already marking, it starts
            // marking. The pending foul args are copied at that moment, so a later foul cannot
            // replace what Update will send.
            if( transit && pressed 
            &&  !Controllable.IsMarkingTheFoul() 
            &&  Controllable.CanMarkTheFoul )
            {
                Controllable.MarkTheFoul();

                if( m_FoulArgs != null )
                {
                    m_FoulArgsMarked = m_FoulArgs;
                }
            }
        }

        //---------------------------------------------------------------------
        public virtual void ButtonRB( bool pressed, bool transit )
        {
            if( !IsControllerValid() )
            {
                return;
            }
            // RB is a hold button. The sprint flag mirrors its pressed state rather than toggling.
            Sprint( pressed, transit );
        }

        //---------------------------------------------------------------------
        public virtual void ButtonLT( float pressure )
        {
            if( !IsControllerValid() )
            {
                return;
            }
        }

        //---------------------------------------------------------------------
        public virtual void ButtonRT( float pressure )
        {
        }

        //---------------------------------------------------------------------
        public virtual void ButtonLS( bool pressed, bool transit )
        {
            // NOOP
        }

        //---------------------------------------------------------------------
        public virtual void ButtonRS( bool pressed, bool transit )
        {
            // NOOP
        }

        //---------------------------------------------------------------------
        protected bool CanDo(HumanPlayer.ECommand command)
        {
            // True only when every bit of the command is set. Example: after FreeKick the mask is
            // Pass|Orient = 16|8 = 24. CanDo(Move = 4) gives 24 & 4 = 0, so it returns false.
            // CanDo(None) is always true.
            return (m_AuthorizedAction & (int)command) == (int)command;
        }

        //---------------------------------------------------------------------
        protected bool IsControllerValid()
        {
            // && binds tighter than ||, so this reads (Enabled && controllable held) || DebugMode.
            return Enabled && m_Controllable != null || DebugMode;
        }

        //---------------------------------------------------------------------
        protected bool IsAIEnabled()
        {
            // Dereferences m_Controllable. MoveAxis calls it only after IsControllerValid, which,
            // with DebugMode false, guarantees a controllable.
            return m_Controllable.AiBrain.Enable;
        }

        //---------------------------------------------------------------------
        protected void InflateAvatarBehaviour( MelvoNia.Constants.Game.ETeam specialSkill )
        {
            // Every avatar on the controlled avatar's team gets the decorator that matches the
            // given team value, each built by that decorator's singleton builder. A value with no
            // case leaves all avatars unchanged.
            PassToTen.Avatar.IAvatar[] team = m_Controllable.Team.Avatars;

            foreach( PassToTen.Avatar.IAvatar avatar in team )
            {
                switch( specialSkill )
                {
                    case MelvoNia.Constants.Game.ETeam.EasternIceCubes:
                        avatar.DecorateBehaviour< Avatar.AvatarDecoratorEasternIceCubesSS, Avatar.AvatarDecoratorEasternIceCubesSS.Builder >( Singleton< Avatar.AvatarDecoratorEasternIceCubesSS.Builder >.Instance );
                        break;
                    case MelvoNia.Constants.Game.ETeam.Granates:
                        avatar.DecorateBehaviour< Avatar.AvatarDecoratorGranatesSS,         Avatar.AvatarDecoratorGranatesSS.Builder         >( Singleton< Avatar.AvatarDecoratorGranatesSS.Builder        >.Instance );
                        break;
                    case MelvoNia.Constants.Game.ETeam.IntentionalFoolers:
                        avatar.DecorateBehaviour< Avatar.AvatarDecoratorIntentionalFoolersSS, Avatar.AvatarDecoratorIntentionalFoolersSS.Builder >( Singleton< Avatar.AvatarDecoratorIntentionalFoolersSS.Builder >.Instance );
                        break;
                    case MelvoNia.Constants.Game.ETeam.PinkGang:
                        avatar.DecorateBehaviour< Avatar.AvatarDecoratorPinkGangSS,         Avatar.AvatarDecoratorPinkGangSS.Builder         >( Singleton< Avatar.AvatarDecoratorPinkGangSS.Builder        >.Instance );
                        break;
                    case MelvoNia.Constants.Game.ETeam.RollingPlayers:
                        avatar.DecorateBehaviour< Avatar.AvatarDecoratorRollingPlayersSS,   Avatar.AvatarDecoratorRollingPlayersSS.Builder   >( Singleton< Avatar.AvatarDecoratorRollingPlayersSS.Builder  >.Instance );
                        break;
                    case MelvoNia.Constants.Game.ETeam.Stripped:
                        avatar.DecorateBehaviour< Avatar.AvatarDecoratorStrippedSS,         Avatar.AvatarDecoratorStrippedSS.Builder         >( Singleton< Avatar.AvatarDecoratorStrippedSS.Builder        >.Instance );
                        break;
                    case MelvoNia.Constants.Game.ETeam.Tanneds:
                        avatar.DecorateBehaviour< Avatar.AvatarDecoratorTannedsSS,          Avatar.AvatarDecoratorTannedsSS.Builder          >( Singleton< Avatar.AvatarDecoratorTannedsSS.Builder         >.Instance );
                        break;
                    case MelvoNia.Constants.Game.ETeam.Unibrownies:
                        avatar.DecorateBehaviour< Avatar.AvatarDecoratorUnibrowniesSS,      Avatar.AvatarDecoratorUnibrowniesSS.Builder      >( Singleton< Avatar.AvatarDecoratorUnibrowniesSS.Builder     >.Instance );
                        break;
                }
            }
        }

        //---------------------------------------------------------------------
        protected void UpdatePlayerColor()
        {
            // Used as the Lerp factor, so each call closes 5% of the remaining gap, per frame
            // rather than per second. Example: a channel going from 0 to 1 reads 0.05, then
            // 0.0975, then about 0.143.
            float restTime = 0.05f;
            if (m_HumanPlayer != null)
            {
                Color destiny = m_HumanPlayer.PlayerColor;
                m_HumanPlayer.CurrentColor = Color.Lerp(m_HumanPlayer.CurrentColor, destiny, restTime);
                if(m_Controllable != null )
                {
                    m_Controllable.SetControllerColor(m_HumanPlayer.CurrentColor);
                }
            }
        }

        //---------------------------------------------------------------------
        void Sprint( bool pressed, bool transit )
        {
            if (!CanDo(HumanPlayer.ECommand.Sprint))
            {
                return;
            }
            // Stores the held state without looking at transit, so sprint lasts as long as RB is
            // down.
            m_Sprint = pressed;
        }

        //---------------------------------------------------------------------
        void SpecialSkill( bool pressed, bool transit )
        {
            if (!CanDo(HumanPlayer.ECommand.Special))
            {
                return;
            }

            // Fires on the press edge only, when the team has a skill available and the avatar is
            // not vanished, stunned or the goalkeeper. The team is decorated first, then the skill
            // is marked active on the team, then the avatar prepares its action.
            if (transit && pressed 
            &&  m_Controllable.Team.SpecialSkillAvailable
            &&  !Controllable.IsVanished()
            &&  !Controllable.IsStunned()
            &&  !Controllable.IsGoalKeeper())
            {
                InflateAvatarBehaviour( m_Controllable.SpecialSkillAvailable() );

                m_Controllable.Team.ActiveSpecialSkill();

                m_Controllable.PrepareSpecialSkillAction();
            }
        }

        //---------------------------------------------------------------------
        protected void MarkFoul()
        {
            // Sends the snapshot taken by ButtonLB once and clears it, so nothing is sent until
            // another marking snapshots new args.
            if( m_FoulArgsMarked != null && m_NotifierManager != null )
            {
                m_NotifierManager.SendEvent( MelvoNia.Constants.Event.EEvent.Foul_Marked, m_FoulArgsMarked );
                m_FoulArgsMarked = null;
            }
        }

        //---------------------------------------------------------------------
        protected void UpdateMarkFoul( object[] args )
        {
            if( args == null )
            {
                return;
            }
            if( m_Controllable == null )
            {
                return;
            }

            // The first argument of a Foul event is taken as the marking avatar. Only fouls whose
            // marker is on this controller's team are kept.
            PassToTen.Avatar.IAvatar marker = args[ 0 ] as PassToTen.Avatar.IAvatar;

            if( ( marker ).Team.TeamIdentifier == m_Controllable.Team.TeamIdentifier )
            {
                m_FoulArgs = args;
            }
        }

        /// <summary>
        /// m_FoulArgs holds the latest same-team foul. m_FoulArgsMarked holds the copy taken when
        /// marking started and is cleared once sent.
        /// </summary>
        private object[] m_FoulArgs = null;
        private object[] m_FoulArgsMarked = null;

        //---------------------------------------------------------------------
        public void Register( object layer )
        {
            Singleton<PauseManager>.Instance.RegisterObject(this, layer);
        }

        //---------------------------------------------------------------------
        public void Unregister()
        {
            Singleton<PauseManager>.Instance.UnregisterObject(this);
        }

        //---------------------------------------------------------------------
        public object[] Pause( object layer ) 
        { 
            // Pausing disables the human player and returns null as the saved state. Resume
            // ignores that state and re-enables the player.
            m_HumanPlayer.Enabled = false;
            return null; 
        }

        //---------------------------------------------------------------------
        public void Resume( object[] param, object layer )
        {
            m_HumanPlayer.Enabled = true;
        }

        //---------------------------------------------------------------------
        public bool AreActionsRestricted()
        {
            // True only when the mask is exactly None. That is the case after NoInput, and also
            // after an unhandled context, since RestrictToContext starts from None.
            return m_AuthorizedAction == (int)HumanPlayer.ECommand.None;
        }

        //---------------------------------------------------------------------
        public bool AreAllActionsAuthorized()
        {
            return m_AuthorizedAction == (int)HumanPlayer.ECommand.All;
        }

        //---------------------------------------------------------------------
        public virtual void RestrictToContext( HumanPlayer.EContext context )
        {
            // The mask is reset to None before bits are ORed in, so contexts never accumulate.
            // Resulting masks: KickOff 16, FreeKick 24, FreeKickWait 4, ReceivePass 113, AllInput
            // 1023. An unhandled context logs an error and blocks every command.
            m_AuthorizedAction = (int)HumanPlayer.ECommand.None;
            m_RestrictionContext = context;

            switch ( context )
            {
                case HumanPlayer.EContext.KickOff:
                {
                    m_AuthorizedAction |= (int)HumanPlayer.ECommand.Pass;
                    break;
                }
                case HumanPlayer.EContext.FreeKick:
                {
                    m_AuthorizedAction |= (int)HumanPlayer.ECommand.Pass;
                    m_AuthorizedAction |= (int)HumanPlayer.ECommand.Orient;
                    break;
                }
                case HumanPlayer.EContext.FreeKickWait:
                {
                    m_AuthorizedAction |= (int)HumanPlayer.ECommand.Move;
                    break;
                }
                case HumanPlayer.EContext.ReceivePass:
                {
                    m_AuthorizedAction |= (int)HumanPlayer.ECommand.Pass;
                    m_AuthorizedAction |= (int)HumanPlayer.ECommand.Shoot;
                    m_AuthorizedAction |= (int)HumanPlayer.ECommand.Dribble;
                    m_AuthorizedAction |= (int)HumanPlayer.ECommand.Special;
                    break;
                }
                case HumanPlayer.EContext.NoInput:
                {
                    m_AuthorizedAction = (int)HumanPlayer.ECommand.None;
                    break;
                }
                case HumanPlayer.EContext.AllInput:
                {
                    m_AuthorizedAction = (int)HumanPlayer.ECommand.All;
                    break;
                }
                default:
                {
                    Debug.Log( "Error", "BaseController.RestrictToContext - Unhandeld case: " + context );
                    break;
                }
            }
        }
    }
}
