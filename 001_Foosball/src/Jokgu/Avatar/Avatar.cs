/*
 * Drives one player avatar in a jokgu match. It turns controller states and movement input into
 * Mecanim parameters, and reads the animator's current state back to decide when a serve or
 * pass/shot may release the ball and when it has finished. The controller reports state entries
 * and updates through the overridden controller callbacks; the stored state is what IsReadyToMove
 * consults. Root motion is applied in OnAnimatorMove, clamped to the service rectangle while the
 * avatar holds the ball and to its own half of the free zone otherwise. The avatar also pauses
 * with the pause manager on two layers and resolves sound names through team, common and
 * goalkeeper fallbacks before playing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalbeVio;
using JalbeVio.Anim;
using JalbeVio.Pause;
using JalbeVio.Steering;
using JalbeVio.Sound;
using UnityEngine;
using Sports.Avatar;
using Jokgu.Ball;
using Jokgu.Team;
using MelvoNia;
using Assert = UnityEngineExtensions;

namespace Jokgu.Avatar
{
    /// <summary>
    /// The generic base receives the avatar's own type, and the class implements the pause and
    /// sound callbacks so the pause manager can freeze it and callers can ask it for sounds
    /// attached to a transform.
    /// </summary>
    public class Avatar : AAvatarBase<Avatar>, IPausable, ISounds
    {
        /// <summary>
        /// Values are written as integers to the animator's state parameter, so their numbers must
        /// match the conditions in the animator controller; TurnOnPlace is pinned to 8, leaving 6
        /// and 7 unassigned.
        /// </summary>
        private enum EAnimatorState
        {
            None = -1,

            Idle = 0x00,
            IdleWithBall,
            WalkWithBall,
            Run,
            PassShoot,
			Service,
			TurnOnPlace = 0x08
        }

        /// <summary>
        /// Each value is both the integer sent to the passShootType parameter and, through
        /// ToString, the state tag that PassShootCanSendTheBall and IsPassShootOver look for, so
        /// renaming a member changes the tag the animator must carry. Count is the initial value of
        /// m_PassShootType.
        /// </summary>
        public enum EPassShootType
        {
            HeadLow = 0,
            FootLow = 1,
            FootSlide = 2,
            VolleyShoot = 3,
            SexyVolleyShoot = 4,
            HeadCrouch = 5,

            Count
        }

        /// <summary>
        /// Service timings are fractions of the service clip's normalized time: the ball may be
        /// released from 0.17 on, and the serve counts as over from 0.5.
        /// </summary>
        private const float c_ServiceReleaseTime = 0.17f;
        private const float c_ServiceEndTime = 0.5f;

        /// <summary>
        /// Each pass/shot type has a pair of timings, the normalized time from which the ball may
        /// be sent and the time from which the move counts as over; in every pair the send time is
        /// below the end time.
        /// </summary>
        private const float c_HLSendTime = 0.22f;
        private const float c_HLEnd = 0.59f;

        private const float c_FLSendTime = 0.29f;
        private const float c_FLEnd = 0.49f;

        private const float c_FSSendTime = 0.17f;
        private const float c_FSEnd = 0.55f;

        private const float c_VSSendTime = 0.36f;
        private const float c_VSEnd = 0.63f;

        private const float c_SSSendTime = 0.16f;
        private const float c_SSEnd = 0.55f;

        private const float c_HCSendTime = 0.27f;
        private const float c_HCEnd = 0.9f;

        /// <summary>
        /// All state queries read layer 0 of the animator.
        /// </summary>
        private const int c_AnimatorDefaultLayer = 0;

        private const float c_RunningSpeedMin = 0.1f;
        private const float c_RunningSpeedMax = 1.0f;

        private const float c_RunningAccel = 0.5f;

        /// <summary>
        /// Move writes the running-speed parameter only when the input magnitude exceeds this, so
        /// smaller inputs leave the previous speed value in the animator.
        /// </summary>
        private const float c_MoveThreshold = 0.2f;

        private bool m_EndAction = false;

        private EPassShootType m_PassShootType = EPassShootType.Count;

        /// <summary>
        /// Raised by PrepareService and cleared by Serve; it is only read through
        /// IsPreparingService.
        /// </summary>
        private bool m_PreparingService = false;
        /// <summary>
        /// When true, IsReadyToMove returns true whatever action is in progress.
        /// </summary>
        private bool m_CancelLastOperation = false;

        private Vehicle m_Vehicle = null;
        private Renderer m_BodyRenderer = null;
        /// <summary>
        /// Child transform named Ball_Node_Translate found in Awake; it stays null if the model
        /// lacks it.
        /// </summary>
        private Transform m_BallAnchor = null;

        private Mecanimator m_Animator = null;

        private HumanControllerFader m_HumanControllerFader = null;

        private ITeam m_Team = null;

        private Ball.Ball m_Ball = null;

        /// <summary>
        /// Mirrored into the animator's hasTheBall parameter by the HasTheBall setter, so assign
        /// through the property to keep both in step.
        /// </summary>
        private bool m_HasTheBall = false;

        private float m_InstantSpeed;
        /// <summary>
        /// Holds the last movement magnitude from Move or vehicle speed from
        /// OnControllerStateUpdate; Orient needs it above 0.5 to start a turn-back.
        /// </summary>
        private float m_RunningSpeed;
        /// <summary>
        /// m_TurnBack is raised by Orient on a sharp reversal and cleared by UpdateMove late in the
        /// RunTurnBack clip; m_CanTurnBack blocks another turn-back until UpdateMove sees the plain
        /// Run state again.
        /// </summary>
        private bool m_TurnBack = false;
        private bool m_CanTurnBack = true;

        /// <summary>
        /// Last state id handed over by OnControllerStateEnter; it is serialized, so it also shows
        /// in the inspector, and the readiness checks read it.
        /// </summary>
        [SerializeField]
        private AvatarController.EStatesId m_CurrentDirectorState = AvatarController.EStatesId.None;

        private int m_AvatarID = -1;

        /// <summary>
        /// These rects are used as bounds, not as position and size: x and y hold the minimum and
        /// maximum X, width and height the minimum and maximum Z, as read in OnAnimatorMove.
        /// </summary>
        private Rect m_ServiceLimits;
        private Rect m_FreeZoneLimits;

        /// <summary>
        /// When false, OnAnimatorMove ignores root motion and the transform stays where it is.
        /// </summary>
        [SerializeField]
        private bool m_CanMove = true;

        private SoundManager m_SoundManager = null;

        /// <summary>
        /// Parameter hashes filled in Awake; they stay -1 until then.
        /// </summary>
        private int animator_StateVar = -1;
        private int animator_RunningSpeedVar = -1;
        private int animator_PassShootType = -1;
        private int animator_HasTheBall = -1;

        public Avatar() : base()
        {
        }

        public bool IsPreparingService
        {
            get { return m_PreparingService; }
        }

        public EPassShootType PassShootType
        {
            get { return m_PassShootType; }
            set { m_PassShootType = value; }
        }

        public bool MustEndAction
        {
            get { return m_EndAction; }
            set { m_EndAction = value; }
        }

        /// <summary>
        /// Only raises the flag; the service animation starts in Serve, which also clears it.
        /// </summary>
        public void PrepareService()
        {
            m_PreparingService = true;
        }

        public void Serve()
        {
            m_PreparingService = false;
            SetAnimatorState(EAnimatorState.Service);
        }

        /// <summary>
        /// Unlike the pass/shot checks it does not test IsInTransition; during a transition Unity
        /// reports the source state, so the tag test alone keeps it false until the Service state
        /// is current. Example: at normalized time 0.2 it returns true, since 0.2 &gt;= 0.17.
        /// </summary>
        public bool ServiceCanReleaseBall()
        {
            AnimatorStateInfo info = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

            if (info.IsTag("Service") == false)
                return false;

            return (info.normalizedTime >= c_ServiceReleaseTime);
        }

        /// <summary>
        /// Same tag test with the 0.5 end time; once the animator has left the Service state it
        /// returns false again, so it has to be polled while that state is still current.
        /// </summary>
        public bool IsServiceOver()
        {
            AnimatorStateInfo info = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

            if (info.IsTag("Service") == false)
                return false;

            return (info.normalizedTime >= c_ServiceEndTime);
        }

        /// <summary>
        /// The type must be set beforehand through PassShootType, because this writes the stored
        /// value to the animator together with the PassShoot state.
        /// </summary>
        public void PassShoot()
        {
            SetAnimatorPassShoot();
        }

        /// <summary>
        /// Requires the current state's tag to equal the name of the chosen type and no transition
        /// in progress, then compares normalized time with that type's send time. Example: FootLow
        /// at 0.3 returns true (0.3 &gt;= 0.29); with Count still selected the switch reaches
        /// default and returns false.
        /// </summary>
        public bool PassShootCanSendTheBall()
        {
            AnimatorStateInfo info = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

            if (info.IsTag(m_PassShootType.ToString()) == false || m_Animator.IsInTransition(c_AnimatorDefaultLayer))
                return false;

            switch (m_PassShootType)
            {
                case EPassShootType.HeadLow:

                    return (info.normalizedTime >= c_HLSendTime);

                case EPassShootType.FootLow:

                    return (info.normalizedTime >= c_FLSendTime);

                case EPassShootType.FootSlide:

                    return (info.normalizedTime >= c_FSSendTime);

                case EPassShootType.VolleyShoot:

                    return (info.normalizedTime >= c_VSSendTime);

                case EPassShootType.SexyVolleyShoot:

                    return (info.normalizedTime >= c_SSSendTime);

                case EPassShootType.HeadCrouch:

                    return (info.normalizedTime >= c_HCSendTime);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Mirrors PassShootCanSendTheBall with the end times. Example: HeadCrouch at 0.85 is not
        /// over, being below 0.9. It also returns false during any transition, including the one
        /// leaving the action.
        /// </summary>
        public bool IsPassShootOver()
        {
            AnimatorStateInfo info = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

            if (info.IsTag(m_PassShootType.ToString()) == false || m_Animator.IsInTransition(c_AnimatorDefaultLayer))
                return false;

            switch (m_PassShootType)
            {
                case EPassShootType.HeadLow:

                    return (info.normalizedTime >= c_HLEnd);

                case EPassShootType.FootLow:

                    return (info.normalizedTime >= c_FLEnd);

                case EPassShootType.FootSlide:

                    return (info.normalizedTime >= c_FSEnd);

                case EPassShootType.VolleyShoot:

                    return (info.normalizedTime >= c_VSEnd);

                case EPassShootType.SexyVolleyShoot:

                    return (info.normalizedTime >= c_SSEnd);

                case EPassShootType.HeadCrouch:

                    return (info.normalizedTime >= c_HCEnd);

                default:
                    return false;
            }
        }

        protected override void Awake()
        {
            // The base class is set up first; every later lookup relies on this avatar's own
            // components and children.
            base.Awake();

            Singleton<SoundManager>.GetInstance(ref m_SoundManager);

            m_Animator = GetComponent<Mecanimator>();

            Assert.IsValid(m_Animator, "Mecanimator");

            // The selection fader is searched among the children and starts deactivated;
            // SelectPlayer switches it on and off.
            m_HumanControllerFader = gameObject.GetComponentInChildren<HumanControllerFader>();

            Assert.IsValid(m_HumanControllerFader, "HumanControllerFader");

            m_HumanControllerFader.Activate(false);

            m_Vehicle = GetComponent<Vehicle>();
            Assert.IsValid(m_Vehicle, "Avatar.Vehicle");

            // The body renderer matters for sound, since PlaySound plays only while the body is
            // visible.
            Transform tmp = Transform.FindChild("Man_Body");

            if (tmp.IsValid("Man/Man_Body"))
            {
                m_BodyRenderer = tmp.GetComponent<Renderer>();
                Assert.IsValid(m_BodyRenderer, "Man/Man_Body.renderer");
            }

            tmp = Finder.FindTransform(Transform, "Ball_Node_Translate", false);

            if (tmp.IsValid("Ball_Node_Translate"))
            {
                m_BallAnchor = tmp;
            }

            // A child named Ball inside the model is destroyed, so the model's own ball object is
            // removed and the match ball is reached through m_Ball.
            tmp = Finder.FindTransform(Transform, "Ball", false);

            if (tmp.IsValid("Ball"))
            {
                GameObject.Destroy(tmp.gameObject);
            }

            // Hashing the parameter names once spares the setters a string lookup on each call;
            // the names must match the animator controller's parameters.
            animator_StateVar = Mecanimator.StringToHash("animatorState");
            animator_RunningSpeedVar = Mecanimator.StringToHash("runningSpeed");
            animator_PassShootType = Mecanimator.StringToHash("passShootType");
            animator_HasTheBall = Mecanimator.StringToHash("hasTheBall");
        }

        protected void OnGUI()
        {
        }

        protected override void Start()
        {
            base.Start();

            // Registering on both the GUI and Game layers lets a pause on either layer freeze the
            // animation.
            Register(PauseManager.ELayer.GUI);
            Register(PauseManager.ELayer.Game);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Unregister();
        }

        public List<Vehicle> VehiclesToAvoid
        {
            get { return m_Vehicle.Neighbors; }
        }

        public Renderer BodyRenderer
        {
            get { return m_BodyRenderer; }
        }

        public Transform BallAnchor
        {
            get { return m_BallAnchor; }
        }

        public Ball.Ball Ball
        {
            get { return m_Ball; }
            set { m_Ball = value; }
        }

        public ITeam Team
        {
            get { return m_Team; }
            set { m_Team = value; }
        }

        /// <summary>
        /// Reads m_Team, so Team must be assigned before OnAnimatorMove runs while the avatar lacks
        /// the ball.
        /// </summary>
        public bool IsLeftSide
        {
            get { return m_Team.IsLeftSide; }
        }

        public int AvatarID
        {
            get { return m_AvatarID; }
            set { m_AvatarID = value; }
        }

        public Rect ServiceLimits
        {
            get { return m_ServiceLimits; }
            set { m_ServiceLimits = value; }
        }

        public Rect FreeZoneLimits
        {
            get { return m_FreeZoneLimits; }
            set { m_FreeZoneLimits = value; }
        }

        public bool CanMove
        {
            set { m_CanMove = value; }
        }

        public void SetHumanControllerCubeColor(Color color)
        {
            if (m_HumanControllerFader != null)
            {
                m_HumanControllerFader.SetColor(color);
            }
        }

        private void SetAnimatorState(EAnimatorState state)
        {
            // Every state change is logged on the Animation channel before the integer parameter
            // is written.
            Logger.Log("Animation", gameObject.name + " - Avatar::SetAnimatorState: " + state);
            m_Animator.SetInteger(animator_StateVar, (int)state);
        }

        private EAnimatorState GetAnimatorState()
        {
            return (EAnimatorState)m_Animator.GetInteger(animator_StateVar);
        }

        private void SetAnimatorRunningSpeed(float runningSpeed)
        {
            m_Animator.SetFloat(animator_RunningSpeedVar, runningSpeed);
        }

        private void SetAnimatorPassShootType(EPassShootType type)
        {
            m_Animator.SetInteger(animator_PassShootType, (int)type);
        }

        private void SetAnimatorHasTheBall(bool hasTheBall)
        {
            m_Animator.SetBool(animator_HasTheBall, hasTheBall);
        }

        private void SetAnimatorPassShoot()
        {
            SetAnimatorState(EAnimatorState.PassShoot);
            SetAnimatorPassShootType(m_PassShootType);
        }

        /// <summary>
        /// Also true when the current state does not carry the tag at all, so a clip that never
        /// started or was already left counts as over; false during any transition.
        /// </summary>
        public bool IsAnimationOver(string tag)
        {
            if (m_Animator.IsInTransition(c_AnimatorDefaultLayer))
                return false;

            AnimatorStateInfo info = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

            return (!info.IsTag(tag) || info.normalizedTime >= 1.0f);
        }

        /// <summary>
        /// Has no tag check: true once the current state reaches normalized time 1. A looping
        /// clip's normalized time keeps growing past 1, so this stays true after the first loop.
        /// </summary>
        public bool IsAnimationOver()
        {
            if (m_Animator.IsInTransition(c_AnimatorDefaultLayer))
                return false;

            AnimatorStateInfo info = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

            return (info.normalizedTime >= 1.0f);
        }

        /// <summary>
        /// Resolves a clip name in three steps: the name as given, then prefixed with the team enum
        /// name, then prefixed with Common_. Example: for sound S with no exact clip and team value
        /// T, it tries T_S and then Common_S. The last candidate is returned even if no clip exists
        /// for it; PlaySound checks again before playing.
        /// </summary>
        private string PlayExactSound(string sound)
        {
            string soundToPlay = sound;
            /*
             * ESPECÍFICO DE EQUIPO
             * Primero nos fijamos si el sonido es exacto
             * Si no lo es, miramos si hay uno específico para el equipo
             * Si tampoco lo hay, miramos si hay uno común
            */

            if (m_SoundManager.GetClipNoLog(soundToPlay) == null)
            {
                soundToPlay = m_Team.TeamEnum.ToString() + '_' + sound;
            }

            if (m_SoundManager.GetClipNoLog(soundToPlay) == null)
            {
                soundToPlay = "Common_" + sound;
            }

            return soundToPlay;
        }

        /// <summary>
        /// Integer Random.Range excludes its upper bound, so with a count of 3 soundNumber is 0 to
        /// 2 and becomes 1 to 3 after the increment, giving GoalKeeper_S_1 to GoalKeeper_S_3.
        /// Returns an empty string when the count is zero or the chosen clip is missing.
        /// </summary>
        private string PlayGoalKeeperSound(string sound)
        {
            string soundToPlay = string.Empty;
            int goalKeeperCount = SoundConfig.GetGoalKeeperSoundCount(sound);

            if (goalKeeperCount != 0)
            {
                int soundNumber = UnityEngine.Random.Range(0, goalKeeperCount);
                ++soundNumber; // El enum es all-zero based

                soundToPlay = "GoalKeeper_" + sound + '_' + soundNumber;

                if (m_SoundManager.GetClipNoLog(soundToPlay) == null)
                {
                    soundToPlay = string.Empty;
                }
            }

            return soundToPlay;
        }

        /// <summary>
        /// Uses the same random numbering per team, falling back to the Common_ clip with the same
        /// number; the result is empty when the team's count is zero or neither clip exists.
        /// </summary>
        private string PlayRandomActionSound(string sound)
        {
            string soundToPlay = string.Empty;
            int actionCount = SoundConfig.GetActionSoundCount(sound, m_Team.TeamEnum);

            if (actionCount != 0)
            {
                int soundNumber = UnityEngine.Random.Range(0, actionCount);
                ++soundNumber; // El enum es all-zero based

                soundToPlay = m_Team.TeamEnum.ToString() + '_' + sound + '_' + soundNumber;

                if (m_SoundManager.GetClipNoLog(soundToPlay) == null)
                {
                    /*
                     * Si el archivo de audio no existe, miramos si hay
                     * uno de los comunes. No es tolerancia a errores,
                     * los comunes son muy pocos y específicos para
                     * los casos que no nos interesa que se repitan.
                    */
                    soundToPlay = "Common" + '_' + sound + '_' + soundNumber;

                    if (m_SoundManager.GetClipNoLog(soundToPlay) == null)
                    {
                        soundToPlay = string.Empty;
                    }
                }
            }

            return soundToPlay;
        }

        public void NoAction()
        {
            SetAnimatorState(EAnimatorState.Idle);
        }

        /// <summary>
        /// When the team has the ball the avatar faces the world origin. Otherwise it faces the
        /// ball on the horizontal plane, but only if the ball is more than one unit away or moving
        /// faster than one unit per second, so a nearby resting ball does not keep turning it.
        /// </summary>
        public void UpdateIdle()
        {

            if (Team.HasTheBall)
            {
                Orient(Vector3.zero - Position);
            }
            else
            {
                Vector3 directionToBall = m_Ball.Position - Position;

                // The distance test uses the full 3D offset above, while only this flattened copy
                // is used for facing.
                Vector3 directionToBallXZ = (m_Ball.Position - Position);
                directionToBallXZ.y = 0.0f;
                directionToBallXZ = directionToBallXZ.NormalizedSafe();

                if (directionToBall.magnitude > 1.0f || m_Ball.Velocity.magnitude > 1.0f)
                {
                    Orient(directionToBallXZ);
                }
            }
        }

        public void IdleWithBall()
        {
            SetAnimatorState(EAnimatorState.IdleWithBall);
        }

        public bool HasTheBall
        {
            get { return m_HasTheBall; }
            set { m_HasTheBall = value; SetAnimatorHasTheBall(value); }
        }

        /// <summary>
        /// Starts true and ANDs in both action checks, then ORs the cancel flag, so that flag
        /// overrides an unfinished pass/shot or service. Example: in PassShoot with IsPassShootOver
        /// false the result is false unless m_CancelLastOperation is true.
        /// </summary>
        public bool IsReadyToMove()
        {
            bool conditions = true;

            conditions &= PassShootConditions();
            conditions &= ServiceConditions();
            conditions |= m_CancelLastOperation;

            return conditions;
        }

        /// <summary>
        /// Blocks movement throughout PrepareAction, and in PassShoot until the pass/shot is over;
        /// the &amp;&amp; inside the right operand means IsPassShootOver is only called while the
        /// state is PassShoot.
        /// </summary>
        private bool PassShootConditions()
        {
            bool cond = true;
            cond &= !(m_CurrentDirectorState == AvatarController.EStatesId.PrepareAction);
            cond &= !(m_CurrentDirectorState == AvatarController.EStatesId.PassShoot) | (m_CurrentDirectorState == AvatarController.EStatesId.PassShoot && IsPassShootOver());

            return cond;
        }

        /// <summary>
        /// True outside Service, and inside Service only once IsServiceOver reports the end time.
        /// </summary>
        private bool ServiceConditions()
        {
            return !(m_CurrentDirectorState == AvatarController.EStatesId.Service) | (m_CurrentDirectorState == AvatarController.EStatesId.Service && IsServiceOver());
        }

        /// <summary>
        /// Holding the ball always selects WalkWithBall whatever the speed; otherwise above 0.05
        /// runs and below idles. Example: magnitude 0.1 without the ball sets Run but, being under
        /// 0.2, leaves the speed parameter unchanged; magnitude 0.6 with backward set writes -0.6.
        /// </summary>
        public void Move(Vector3 direction, bool backward)
        {
            m_RunningSpeed = direction.magnitude;

            if (HasTheBall)
                SetAnimatorState(EAnimatorState.WalkWithBall);
            else if (m_RunningSpeed > 0.05f)
                SetAnimatorState(EAnimatorState.Run);
            else
                SetAnimatorState(EAnimatorState.Idle);

            if (m_RunningSpeed > c_MoveThreshold)
            {
                if (backward)
                    SetAnimatorRunningSpeed(-m_RunningSpeed);
                else
                    SetAnimatorRunningSpeed(m_RunningSpeed);
            }

            Orient(direction.NormalizedSafe());
        }

        /// <summary>
        /// Flattens the direction to the XZ plane, then raises the turn-back flag when it points
        /// more than 90 degrees away from the current forward (negative dot) while running faster
        /// than 0.5 and allowed. The forward vector is set immediately afterwards, and a zero
        /// direction leaves it unchanged.
        /// </summary>
        public void Orient(Vector3 direction)
        {
            direction.y = 0.0f;

            float dot = Vector3.Dot(direction.NormalizedSafe(), Transform.forward.NormalizedSafe());

            if (dot < 0f && !m_TurnBack && m_RunningSpeed > 0.5f && m_CanTurnBack)
            {
                m_TurnBack = true;
                m_CanTurnBack = false;
            }

            if (direction != Vector3.zero)
                Transform.forward = direction;
        }

        public void OrientWithBall(Vector3 direction)
        {
            SetAnimatorState(EAnimatorState.IdleWithBall);

            Orient(direction.NormalizedSafe());
        }

        public float ComputeSpeed()
        {
            return m_InstantSpeed;
        }

        private void EnterInMove()
        {
            m_CurrentDirectorState = AvatarController.EStatesId.Move;
        }

        /// <summary>
        /// Keeps m_TurnBack raised until the RunTurnBack state is current, out of transition and
        /// past 0.94 of its clip. Once it is cleared, m_CanTurnBack is true only while the plain
        /// Run state is current with no transition in progress.
        /// </summary>
        private void UpdateMove()
        {
            if (m_TurnBack)
            {
                if (!m_Animator.IsInTransition(c_AnimatorDefaultLayer))
                {
                    AnimatorStateInfo info = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

                    if (info.IsTag("RunTurnBack"))
                    {
                        m_TurnBack = info.normalizedTime < 0.94f;
                    }
                }
            }

            if (!m_TurnBack)
            {
                AnimatorStateInfo info = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

                m_CanTurnBack = (!m_Animator.IsInTransition(c_AnimatorDefaultLayer) && info.IsTag("Run"));
            }
        }

        public void SelectPlayer(bool select)
        {
            if (m_HumanControllerFader != null)
            {
                m_HumanControllerFader.Activate(select);
            }
        }

        /// <summary>
        /// Replaces default root motion: the animator's root position is clamped before it is
        /// assigned, and no root rotation is applied here.
        /// </summary>
        public override void OnAnimatorMove()
        {
            if (m_CanMove == false)
                return;

            Vector3 position = m_Animator.RootPosition;

            // With the ball the bounds come from ServiceLimits. Without it, X is held to the
            // team's half, leaving a 0.5 margin each side of X = 0: at most -0.5 on the left side
            // and at least 0.5 on the right.
            if (HasTheBall)
            {
                position.x = Mathf.Clamp(position.x, m_ServiceLimits.x, m_ServiceLimits.y);
                position.z = Mathf.Clamp(position.z, m_ServiceLimits.width, m_ServiceLimits.height);
            }
            else
            {
                if (IsLeftSide)
                    position.x = Mathf.Clamp(position.x, m_FreeZoneLimits.x, -0.5f);
                else
                    position.x = Mathf.Clamp(position.x, 0.5f, m_FreeZoneLimits.y);

                position.z = Mathf.Clamp(position.z, m_FreeZoneLimits.width, m_FreeZoneLimits.height);
            }

            Transform.position = position;
        }

        public override void OnControllerStateEnter(int stateIdentifier)
        {
            // The raw integer is cast to the controller's state enum, so both must share the same
            // numbering.
            m_CurrentDirectorState = (AvatarController.EStatesId)stateIdentifier;
        }

        /// <summary>
        /// Returns false for every state, so the avatar never asks the controller to leave one.
        /// </summary>
        public override bool ControllerShouldExitState(int stateIdentifier)
        {
            return false;
        }

        /// <summary>
        /// Only Move is handled: each update the steering vehicle's speed is written to the
        /// running-speed parameter, replacing whatever Move last wrote.
        /// </summary>
        public override void OnControllerStateUpdate(int stateIdentifier)
        {
            switch ((AvatarController.EStatesId)stateIdentifier)
            {
                case AvatarController.EStatesId.Move:
                    {
                        m_RunningSpeed = m_Vehicle.Speed;
                        SetAnimatorRunningSpeed(m_RunningSpeed);
                    } break;
            }
        }

        /// <summary>
        /// The current animation speed is saved as the only element of the returned array before it
        /// is set to zero; Resume expects this array back.
        /// </summary>
        public virtual object[] Pause(object layer)
        {
            List<object> ret = new List<object>();

            ret.Add(m_Animator.AnimSpeed);

            m_Animator.AnimSpeed = 0.0f;

            return ret.ToArray();
        }

        /// <summary>
        /// A null array is ignored; otherwise element 0 is cast back to float, so the array has to
        /// be the one Pause returned.
        /// </summary>
        public virtual void Resume(object[] param, object layer)
        {
            if (param == null)
                return;

            m_Animator.AnimSpeed = (float)param[0];
        }

        public virtual void Register(object layer)
        {
            PauseManager.Instance.RegisterObject(this, layer);
        }

        public virtual void Unregister()
        {
            PauseManager.Instance.UnregisterObject(this);
        }

        /// <summary>
        /// The sound argument is cast to a string name. Non-random requests go through the exact,
        /// team and common chain; random ones try a goalkeeper variant first and a team action
        /// variant second. Playback needs an existing clip and a visible body; otherwise null is
        /// returned.
        /// </summary>
        public AudioElement PlaySound(object sound, bool random, float pitch, Transform parent)
        {
            string soundToPlay = string.Empty;
            string baseSound = (string)sound;

            AudioElement element = null;

            if (!random)
            {
                soundToPlay = PlayExactSound(baseSound);
            }
            else
            {
                /*
                 * ALEATORIO
                 * Buscamos primero el sonido de Portero
                */
                soundToPlay = PlayGoalKeeperSound(baseSound);

                /*
                 * Si no lo encontró el de Portero, buscamos
                 * el sonido de las acciones random
                */
                if (soundToPlay == string.Empty)
                {
                    soundToPlay = PlayRandomActionSound(baseSound);
                }
            }

            if (m_SoundManager.GetClipNoLog(soundToPlay) != null 
                && BodyRenderer != null 
                && BodyRenderer.isVisible)
            {
                element = m_SoundManager.Play(soundToPlay,
                    SoundConfig.EAudioGroup.SFX,
                    PauseManager.ELayer.GUI,
                    pitch: pitch,
                    priority: 64,
                    destroySourceOnStop: true
                );

                // The new audio object is moved under the given transform and placed at its origin
                // so the sound follows it.
                if (element && element.GameObject)
                {
                    element.GameObject.transform.parent = parent;
                    element.GameObject.transform.localPosition = Vector3.zero;
                }
            }

            return element;
        }

        public void PlaySound(object sound, object group, bool random, Transform parent)
        {
        }
    }
}
