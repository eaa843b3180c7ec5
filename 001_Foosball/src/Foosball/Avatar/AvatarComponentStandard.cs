/*
 * Drives one player avatar by turning controller state-machine callbacks (enter, update,
 * should-exit and exit, keyed by AvatarDirector.EStatesId) into Mecanim parameters and per-action
 * fields. Movement runs from Move through ManageSprint, the stat modifiers,
 * GetRunningSpeedForBlendTree and ManageAccelAndDecel into the animator's running speed.
 * OnAnimatorMove then writes the root motion back to the transform, clamped near the field bounds,
 * and measures the instant speed. The shoot, pass, ball-control, tackle and fall states share
 * flags such as m_HasTheBall, m_TurnBack, m_ShootType and m_PassDestination, and most exit tests
 * read animator state tags and normalized time. The constructor hashes the animator parameter
 * names and runs InitMecanim and InitGoal, so every other member depends on it having completed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MelvoNia;
using MelvoNia.Constants;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Debug;
using MelvoNia.Constants.Event;
using JalbeVio;
using JalbeVio.Anim;
using Foosball;
using Foosball.Ai.Avatar;
using Foosball.Ball;
using Foosball.Field;

namespace Foosball.Avatar
{
	/// <summary>
	/// Built through the nested Builder, with one instance per Avatar; every behaviour call reads
	/// or writes that avatar's Mecanimator.
	/// </summary>
	public class AvatarComponentStandard : AAvatarComponentBase<AvatarComponentStandard>
	{
		/// <summary>
		/// Speeds at or below 0.3 never switch the animator to Move, and idle or control snaps the
		/// speed to zero below it. GetRunningSpeedForBlendTree maps the range (0.3, 1] onto (0, 1],
		/// which is why InitGoal asserts this is not 1.
		/// </summary>
		private const float c_MoveThreshold = 0.3f;
		/// <summary>
		/// ShouldTurnBack compares the dot product of the wanted direction and the facing against
		/// this value. Below -0.7, roughly more than 134 degrees away, a turn-back animation is
		/// requested.
		/// </summary>
		private const float c_TurnBackThreshold = -0.7f;
		private const int c_AnimatorDefaultLayer = 0;
        private const int c_AnimatorLeftArmLayer = 1;
		private const float c_ShootRotateAngleMax = Mathf.PI * 0.5f;
		private const float c_PassDirAngle = 10.0f;
		/// <summary>
		/// InitMecanim copies this into Avatar.Height.
		/// </summary>
		private const float c_Height = 1.195f;
		/// <summary>
		/// Rotation speeds are in radians per second. OrientTo picks the faster one while holding
		/// the ball, then scales it by deltaTime and move easiness.
		/// </summary>
		private const float c_RotationSpeedWithoutBall = 360.0f * Mathf.Deg2Rad;
		private const float c_RotationSpeedWithBall = 540.0f * Mathf.Deg2Rad;
		/// <summary>
		/// Together with c_RotationSpeedBonusEnd this sets a bonus limit of 9.8 * 0.5 = 4.9 units
		/// per second. Below that speed Orient turns faster, up to 1 + 0.5 = 1.5 times at a
		/// standstill.
		/// </summary>
		private const float c_MaxInstantSpeed = 9.8f;
		private const float c_RotationSpeedBonusEnd = 0.5f;
		private const float c_RotationSpeedBonusFactor = 0.5f;
		/// <summary>
		/// Arrival-time windows in seconds: a control or volley animation starts only once the ball
		/// is due within this time. c_NormalControlTime also serves as the default normalized-time
		/// threshold in ShouldExitFinishShoot.
		/// </summary>
		private const float c_NormalControlTime = 0.4f;
		public const float c_HeadControlTime = 0.33f;
		public const float c_LowVolleyControlTime = 0.36f;
		public const float c_HighVolleyControlTime = 0.50f;
		/// <summary>
		/// UpdateMarkTheFoul ends the foul gesture after 1.5 seconds of accumulated deltaTime.
		/// </summary>
		private const float c_MarkTheFoulTime = 1.5f;
		/// <summary>
		/// ShootControlBall uses c_PassMinTime as the lower ball-height bound of the low-volley
		/// band. c_PassAngleTolerance is the 0.8 facing dot used by the pass checks, and it is also
		/// passed to the shoot zoom and used as the fall-exit time.
		/// </summary>
		private const float c_PassMinTime = 0.2f;
		private const float c_PassAngleTolerance = 0.8f;
        /// <summary>
        /// Target heights written into ballPosition.y by AirPassed for head and high-volley passes;
        /// the PinkGang team uses the same values.
        /// </summary>
        private const float c_NormalHeadHeight                      = 1.5f;
        private const float c_PinkGangHeadHeight                    = c_NormalHeadHeight;
        private const float c_NormalHighVolleyHeight                = 1.2f;
        private const float c_PinkGangHighVolleyHeight              = c_NormalHighVolleyHeight;


		/// <summary>
		/// Cleared on every state entry and read by IsReadyToMove.
		/// </summary>
		private bool m_CancelLastOperation = false;
		private Mecanimator m_Animator = null;
		private GoalFB m_OpponentGoal = null;
		private GoalFB m_OwnGoal = null;
		/// <summary>
		/// Root-motion displacement per second, measured in OnAnimatorMove. ComputeSpeed returns
		/// it, and Orient uses it for the rotation bonus.
		/// </summary>
		private float m_InstantSpeed = 0.0f;
		
		/// <summary>
		/// Blend-tree speed sent to the animator as runningSpeed, negated for backwalk. Accel
		/// clamps it to [0.2, speedMax] and Deccel to [speedMin, 1].
		/// </summary>
		private float m_RunningSpeed = 0.0f;
		/// <summary>
		/// Set when a turn-back animation is requested. While it is set, idle, shoot, pass, tackle
		/// and dribble readiness are blocked and Orient does not rotate. UpdateMove clears it 70%
		/// into the TurnBack clip.
		/// </summary>
		private bool m_TurnBack = false;
		/// <summary>
		/// Latched in the prepare-shoot and prepare-pass states so that their exit tests can detect
		/// the ball being lost in the middle of the preparation.
		/// </summary>
		private bool m_HadTheBall = false;
		private bool m_HasTheBall = false;
		private bool m_IsTackling = false;
		private bool m_IsDribbling = false;
		private bool m_IsReadyForShoot = false;
		/// <summary>
		/// m_ShootGaugePercent and m_ShootTargetDelta come from PrepareShoot. m_ShootVerticalTarget
		/// comes from ComputeShootCone. NormalShoot turns all three into the shot vector.
		/// </summary>
		private float m_ShootGaugePercent = 0.0f;
		private bool m_SlowShoot = false;
		private float m_ShootTargetDelta = 0.0f;
		private float m_ShootVerticalTarget = 0.0f;
        /// <summary>
        /// Caches the result of ComputeShootOrientation so ComputeShootCone does not recompute it
        /// within one shot. Shooted clears the cache afterwards.
        /// </summary>
        private bool m_ShootInTargetCapacityComputed = false;
        private Vector3 m_ShootOrientation = Vector3.zero;
        private bool m_CanShootInTarget = true;
        /// <summary>
        /// Chosen by ShootControlBall and read by Shooted and ShouldExitFinishShoot. It is reset to
        /// Normal on leaving FinishShoot and in CancelAllActions.
        /// </summary>
        private EShootType m_ShootType = EShootType.Normal;

        /// <summary>
        /// The receiver chosen in PreparePass, its gauge, and whether the pass is a center. Passed
        /// hands these on to the receiver's AskedForPass.
        /// </summary>
        private IAvatar m_PassDestination = null;
        private float m_PassGaugePercent = 0.0f;
		private bool m_PassIsCenter = false;

        /// <summary>
        /// Sprint state used by ManageSprint. m_SprintTimer holds the Time.time of the last sprint
        /// start or end, and drives both the sprint duration and the cooldown.
        /// </summary>
        private bool m_CanSprint = true;
        private bool m_Sprint = false;
        private float m_SprintTimer = 0.0f;
        /// <summary>
        /// Control-ball flags, reset on entering ControlBall and combined in ShouldExitControlBall.
        /// </summary>
        private bool m_IsControlled = false;
        private bool m_HasControlled = false;
        private bool m_CancelControlPass = false;

        /// <summary>
        /// Foul-gesture state. m_TimeFromMarkingTheFoul counts up in UpdateMarkTheFoul, and
        /// CanMarkTheFoul gates MarkTheFoul.
        /// </summary>
        private bool m_IsMarkingTheFoul = false;
        private bool m_CanMarkTheFoul = true;
        private float m_TimeFromMarkingTheFoul = 0.0f;

        /// <summary>
        /// Idle-ready blend state used by ManageIdle: the current value, the duration of the
        /// current random phase, the elapsed time in that phase, and its target.
        /// </summary>
        private float m_IdleReady = 0.0f;
        private float m_IdleReadyTime = 0.0f;
        private float m_IdleReadyTimer = 0.0f;
        private float m_IdleReadyWanted = 0.0f;

        /// <summary>
        /// Set by Pause and cleared by Resume; CanOrient refuses rotation while it is set.
        /// </summary>
        private bool m_IsPaused = false;

        /// <summary>
        /// Field bounds with x as the minimum and y as the maximum, taken from the field's
        /// BottomLeftBound and TopRightBound in the constructor.
        /// </summary>
        private Vector2 m_FieldLimitX = Vector2.zero;
        private Vector2 m_FieldLimitZ = Vector2.zero;

        private MelvoNia.HumanControllerFader m_HumanControllerFader = null;
        /// <summary>
        /// Rig dummies found by name in the constructor. CatchPosition and the hand positions read
        /// them, and CatchBallInto hands the ball constraint out as the attach point.
        /// </summary>
        private readonly Transform c_DummyBallConstraint  = null;
        private readonly Transform c_LeftHandDummy        = null;
        private readonly Transform c_RightHandDummy       = null;
		
		/// <summary>
		/// Starts at Count, so the first SetAnimatorState call with any real state writes to the
		/// animator.
		/// </summary>
		private EAnimatorState m_CurrentAnimatorState       = EAnimatorState.Count;

		/// <summary>
		/// Optional renderers whose shadows Vanish turns off and ExitFromVanish turns back on; each
		/// use is null-checked.
		/// </summary>
		private readonly Renderer c_BodyRenderer          = null;
		private readonly Renderer c_HeadRenderer          = null;
		private readonly Renderer c_HairRenderer          = null;
		
		/// <summary>
		/// Body collider, disabled in Passed and enabled again when FinishPass is entered.
		/// </summary>
		private readonly Collider c_ColliderOnBody        = null;
		
		// Goal Info
		private Vector3 m_GoalForwardDir = Vector3.zero;
		/// <summary>
		/// Horizontal unit vector from own goal to opponent goal, and its left perpendicular, set
		/// in InitGoal. ComputeShootCone uses the z of the left vector as a sign.
		/// </summary>
		private Vector3 m_GoalLeftDir = Vector3.zero;
		
		// Drop Info
		private float m_LastDropTime = -1.0f;
		
		// Animator Parameters
        private bool c_ContinuousSprint = true;
		/// <summary>
		/// Hashed parameter ids. They start at -1 and the constructor replaces them before any
		/// animator access.
		/// </summary>
		private readonly int c_Animator_StateVar          = -1;
		private readonly int c_Animator_RunningSpeedVar   = -1;
		private readonly int c_Animator_TurnBackVar       = -1;
		private readonly int c_Animator_HasBallVar        = -1;
		private readonly int c_Animator_SlowMotionVar     = -1;
		private readonly int c_Animator_ShootedVar        = -1;
        private readonly int c_Animator_PassedVar         = -1;
        private readonly int c_Animator_CenteredVar       = -1;
		private readonly int c_Animator_ShootTypeVar      = -1;
        private readonly int c_Animator_StrafeVar         = -1;
        private readonly int c_Animator_BallControlledVar = -1;
		private readonly int c_Animator_BallDirectionYVar = -1;
        private readonly int c_Animator_BallDirectionZVar = -1;
        private readonly int c_Animator_IdleTypeVar       = -1;
		private readonly int c_Animator_MarkTheFoulVar    = -1;
		private readonly int c_Animator_FallDirectionVar  = -1;
		private readonly int c_Animator_ProjectableVar    = -1;
        private readonly int c_Animator_ControlTypeVar    = -1;
        private readonly int c_Animator_IdleReadyVar      = -1;

		/// <summary>
		/// Factory that the base component system uses to create this component for a given Avatar.
		/// </summary>
		public class Builder : AAvatarComponentBase<AvatarComponentStandard>.Builder
		{
            public Builder()
			{
			}

            public override AAvatarComponentBase<AvatarComponentStandard> Build(Avatar avatar)
			{
				return new AvatarComponentStandard(avatar);
			}
		}
		
        /// <summary>
        /// The order matters: the animator reference and the hashed ids must exist before
        /// InitMecanim writes parameters, and InitGoal needs Avatar.Team to be set.
        /// </summary>
        public AvatarComponentStandard(Avatar avatar) : base (avatar)
		{
			//========== INIT TRANSFORMS ==========
			m_Animator = avatar.Animator;
			m_Animator.IsValid("Mecanimator");
			
			// Optional parts are looked up by node name under the avatar. The ball constraint and
			// hand dummies are dereferenced later without a null check.
			c_DummyBallConstraint = Finder.FindTransform(Avatar.Transform, "Ball_Node_Rotate");
            c_LeftHandDummy = Finder.FindTransform(Avatar.Transform, "BipedMan L Finger21");
            c_RightHandDummy = Finder.FindTransform(Avatar.Transform, "BipedMan R Finger21");

			Transform man_Body = Finder.FindTransform(Avatar.Transform, "Man_Body");
			if (man_Body != null)
			{
				c_ColliderOnBody = man_Body.collider;
				c_BodyRenderer = man_Body.renderer;
			}
			
			Transform man_Head = Finder.FindTransform(Avatar.Transform, "Man_Head");
			if (man_Head != null)
			{
				c_HeadRenderer = man_Head.renderer;
			}

            Transform man_Hair = Finder.FindTransform(Avatar.Transform, "Man_Hair");
            if (man_Hair != null)
            {
                c_HairRenderer = man_Hair.renderer;
            }
			
			//========== STATIC ANIMATOR PARAMETERS ==========
            c_Animator_StateVar				= Mecanimator.StringToHash("animatorState");
			c_Animator_RunningSpeedVar		= Mecanimator.StringToHash("runningSpeed");
			c_Animator_TurnBackVar			= Mecanimator.StringToHash("turnBack");
			c_Animator_HasBallVar			= Mecanimator.StringToHash("hasTheBall");
			c_Animator_SlowMotionVar		= Mecanimator.StringToHash("slowMotion");
			c_Animator_ShootedVar			= Mecanimator.StringToHash("shooted");
            c_Animator_PassedVar            = Mecanimator.StringToHash("passed");
            c_Animator_CenteredVar          = Mecanimator.StringToHash("centered");
			c_Animator_ShootTypeVar			= Mecanimator.StringToHash("shootType");
            c_Animator_StrafeVar            = Mecanimator.StringToHash("strafe");
            c_Animator_BallControlledVar    = Mecanimator.StringToHash("ballControlled");
            c_Animator_BallDirectionZVar    = Mecanimator.StringToHash("ballDirectionZ");
			c_Animator_BallDirectionYVar	= Mecanimator.StringToHash("ballDirectionY");
            c_Animator_IdleTypeVar          = Mecanimator.StringToHash("idleType");
			c_Animator_MarkTheFoulVar		= Mecanimator.StringToHash("markTheFoul");
			c_Animator_FallDirectionVar		= Mecanimator.StringToHash("fallDirection");
			c_Animator_ProjectableVar		= Mecanimator.StringToHash("projectable");
            c_Animator_ControlTypeVar       = Mecanimator.StringToHash("controlType");
            c_Animator_IdleReadyVar         = Mecanimator.StringToHash("idleReady");

			//========== INITIALIZE ==========
			InitMecanim();
			InitGoal();
			InitSpecialSkills();
			InitDribbles();

			// Controller Fader
			m_HumanControllerFader = Avatar.gameObject.GetComponentInChildren<MelvoNia.HumanControllerFader>();
			m_HumanControllerFader.IsValid("HumanControllerFader");

            // The field's 2D bounds use y for world z, so they are split into separate x and z
            // ranges.
            IField field = Avatar.DataTable.Field;
            m_FieldLimitX = new Vector2(field.BottomLeftBound.x, field.TopRightBound.x);
            m_FieldLimitZ = new Vector2(field.BottomLeftBound.y, field.TopRightBound.y);
		}

        #region AvatarComponentBase Implementation
        /// <summary>
        /// Applies the animator root motion. The position is clamped to the field bounds scaled by
        /// 1.1 on x and 1.3 on z. For example, x bounds of -20 and 20 allow -22 to 22. Instant
        /// speed is displacement over deltaTime, so 0.1 over 0.02 s gives 5.
        /// </summary>
        public override void OnAnimatorMove()
		{			
			Vector3 position = m_Animator.RootPosition;
            position.x = Mathf.Clamp(position.x, m_FieldLimitX.x * 1.10f, m_FieldLimitX.y * 1.10f);
            position.z = Mathf.Clamp(position.z, m_FieldLimitZ.x * 1.30f, m_FieldLimitZ.y * 1.30f);
			Avatar.Transform.position = position;
			
			Avatar.Transform.rotation = m_Animator.RootRotation;
			
			m_InstantSpeed = m_Animator.DeltaPosition.magnitude / Time.deltaTime;
		}

		/// <summary>
		/// Clears the cancel flag, then runs the entry hook of the state. Dribble just raises its
		/// flag, and states not listed do nothing.
		/// </summary>
		public override void OnControllerStateEnter(int stateIdentifier)
		{
			m_CancelLastOperation = false;
			
			switch((AvatarDirector.EStatesId)stateIdentifier)
			{
			case AvatarDirector.EStatesId.Idle: EnterInIdle(); break;
			case AvatarDirector.EStatesId.Move: EnterInMove(); break;
			case AvatarDirector.EStatesId.PrepareShoot: EnterInPrepareShoot(); break;
			case AvatarDirector.EStatesId.Shoot: EnterInShoot(); break;
			case AvatarDirector.EStatesId.FinishShoot: EnterInFinishShoot(); break;
			case AvatarDirector.EStatesId.PreparePass: EnterInPreparePass(); break;
			case AvatarDirector.EStatesId.Pass: EnterInPass(); break;
            case AvatarDirector.EStatesId.FinishPass: EnterInFinishPass(); break;
			case AvatarDirector.EStatesId.Tackle: EnterInTackle(); break;
			case AvatarDirector.EStatesId.Dribble: m_IsDribbling = true; break;
			case AvatarDirector.EStatesId.FallOnContact: EnterInFallOnContact(); break;
            case AvatarDirector.EStatesId.PrepareSpecialSkill: EnterInPrepareSpecialSkill(); break;
			case AvatarDirector.EStatesId.SpecialSkill: EnterInSpecialSkill(); break;
			case AvatarDirector.EStatesId.FinishSpecialSkill: EnterInFinishSpecialSkill(); break;
			case AvatarDirector.EStatesId.ControlBall: EnterInControlBall(); break;
			default: break;
			}
		}

		/// <summary>
		/// Leaving PrepareShoot restores normal animation speed after a possible slow shot at 0.1.
		/// The other exits clear the matching flags or restore visuals.
		/// </summary>
		public override void OnControllerStateExit(int stateIdentifier)
		{
			switch((AvatarDirector.EStatesId)stateIdentifier)
			{
			case AvatarDirector.EStatesId.PrepareShoot: m_Animator.AnimSpeed = 1.0f; break;
			case AvatarDirector.EStatesId.Tackle: m_IsTackling = false; break;
			case AvatarDirector.EStatesId.Dribble: m_IsDribbling = false; break;
            case AvatarDirector.EStatesId.ControlBall: ExitFromControlBall(); break;
			case AvatarDirector.EStatesId.Vanish: ExitFromVanish(); break;
            case AvatarDirector.EStatesId.FinishPass: ExitFromFinishPass(); break;
            case AvatarDirector.EStatesId.FinishShoot: ExitFromFinishShoot(); break;
            case AvatarDirector.EStatesId.Shoot: ExitFromShoot(); break;
			default: break;
			}
		}
		
		/// <summary>
		/// Idle, Move, Vanish, Stun and Curtsy do not end on their own here. States without a case
		/// report true at once, and the listed ones defer to their ShouldExit checks.
		/// </summary>
		public override bool ControllerShouldExitState(int stateIdentifier)
		{
			bool exit = true;
			
			switch((AvatarDirector.EStatesId)stateIdentifier)
			{
			case AvatarDirector.EStatesId.Idle: exit = false; break;
			case AvatarDirector.EStatesId.Move: exit = false; break;
			case AvatarDirector.EStatesId.PrepareShoot: exit &= ShouldExitPrepareShoot(); break;
            case AvatarDirector.EStatesId.Shoot: exit &= ShouldExitShoot(); break;
			case AvatarDirector.EStatesId.FinishShoot: exit &= ShouldExitFinishShoot(); break;
			case AvatarDirector.EStatesId.PreparePass: exit &= ShouldExitPreparePass(); break;
			case AvatarDirector.EStatesId.Pass: exit &= ShouldExitPass(); break;
            case AvatarDirector.EStatesId.FinishPass: exit &= ShouldExitFinishPass(); break;
            case AvatarDirector.EStatesId.Tackle: exit &= ShouldExitTackle(); break;
			case AvatarDirector.EStatesId.FallOnContact: exit &= ShouldExitFallOnContact(); break;
			case AvatarDirector.EStatesId.ControlBall: exit &= ShouldExitControlBall(); break;
			case AvatarDirector.EStatesId.Vanish: exit &= ShouldExitVanish(); break;
			case AvatarDirector.EStatesId.Stun: exit &= ShouldExitStun(); break;
			case AvatarDirector.EStatesId.Curtsy: exit &= ShouldExitCurtsy(); break;
			default: exit = true; break;
			}
			
			return exit;
		}
		
		public override void OnControllerStateUpdate(int stateIdentifier)
		{
			// Runs before the per-state dispatch so that the foul gesture keeps playing and fading
			// whatever state the avatar is in.
			UpdateMarkTheFoul();

			switch((AvatarDirector.EStatesId)stateIdentifier)
			{
			case AvatarDirector.EStatesId.Idle: UpdateIdle(); break;
			case AvatarDirector.EStatesId.Move: UpdateMove(); break;
			case AvatarDirector.EStatesId.PrepareShoot: UpdatePrepareShoot(); break;
			case AvatarDirector.EStatesId.PreparePass: UpdatePreparePass(); break;
			case AvatarDirector.EStatesId.Pass: UpdatePass(); break;
			case AvatarDirector.EStatesId.ControlBall: UpdateControlBall(); break;
			default     : break;
			}
		}

		public override void OnControllerStateFixedUpdate(int stateIdentifier)
		{
			base.OnControllerStateFixedUpdate(stateIdentifier);
		}
		
		/// <summary>
		/// Puts the movement and animator back to standing idle without the ball and turns gravity
		/// back on.
		/// </summary>
		public override void Reset()
		{
			m_RunningSpeed = 0.0f;
			m_TurnBack = false;

			Avatar.rigidbody.useGravity = true;
			
			SetAnimatorRunningSpeed(0.0f);
			SetAnimatorState(EAnimatorState.Idle);
			SetAnimatorTurnBack(false);
			SetAnimatorHasBall(false);
            SetAnimatorShootType(EShootType.Normal);
		}
		
		public override void CancelAllActions()
		{
			m_ShootType = EShootType.Normal;
		}
		
		/// <summary>
		/// Idle is refused while a turn-back animation is still running.
		/// </summary>
		public override bool IsReadyToIdle()
		{
			bool isReady = true;
			isReady &= !m_TurnBack;
			
			return isReady;
		}
		
		public override void Idle()
		{
			m_TurnBack = false;
			SetAnimatorTurnBack(m_TurnBack);
		}

		/// <summary>
		/// Switches the idle variant back to Normal and turns off the move and shoot debug markers.
		/// </summary>
		private void EnterInIdle()
		{
			SetAnimatorIdleType(EIdleType.Normal);
			Avatar.DebugAvatar(EAvatarCapacity.Move, false);
			Avatar.DebugAvatar(EAvatarCapacity.PrepareShoot, false);
		}
		
		private void UpdateIdle()
		{
			// A negative animator speed means backwalk, so that move type is kept while
			// decelerating and the blend tree does not flip direction. DeccelInTime aims to reach
			// zero in 0.1 s.
			if (m_Animator.GetFloat(c_Animator_RunningSpeedVar) < 0)
			{
				DeccelInTime(0.0f, 0.1f, EMoveType.Backwalk);
			}
			else
			{
				DeccelInTime(0.0f, 0.1f, EMoveType.NormalWithoutTurnBack);
			}
			
			// Once below the move threshold the speed snaps to zero and the animator goes to Idle.
			if (m_RunningSpeed <= c_MoveThreshold)
			{
				m_RunningSpeed = 0.0f;
				SetAnimatorRunningSpeed(m_RunningSpeed);
				SetAnimatorState(EAnimatorState.Idle);
			}

			ManageIdle();
		}
		
		public override bool IsReadyToMove()
		{
			bool isReady = true;
			isReady |= m_CancelLastOperation;
			return isReady;
		}
		
		/// <summary>
		/// Reports a turn-back in progress either from the flag or from the animator already
		/// playing a clip tagged TurnBack.
		/// </summary>
		public override bool IsTurningBack()
		{
            if(!m_TurnBack)
            {
                AnimatorStateInfo animatorStateInfo = m_Animator.GetCurrentAnimatorStateInfo(0);
                return animatorStateInfo.IsTag("TurnBack");
            }
			
            return true;
		}

        /// <summary>
        /// Strict test against the raw bounds, whereas OnAnimatorMove lets the avatar go beyond
        /// them by 10% on x and 30% on z.
        /// </summary>
        public override bool IsInField()
        {
            if (Avatar.Transform.position.x > m_FieldLimitX.x &&
                Avatar.Transform.position.x < m_FieldLimitX.y &&
                Avatar.Transform.position.z > m_FieldLimitZ.x &&
                Avatar.Transform.position.z < m_FieldLimitZ.y)
            {
                return true;
            }

            return false;
        }
		
		/// <summary>
		/// Example: a magnitude of 1.2 is kept, because the clamp is 1.4. If a sprint starts this
		/// frame ManageSprint still caps it at 1.0, with the bonus added on later frames. With a
		/// factor of 1 and a ball malus of 0.2 the result is 0.8, which the blend remap turns into
		/// (0.8-0.3)/0.7 ≈ 0.71.
		/// </summary>
		public override void Move(Vector3 direction, EMoveType moveType)
		{
            float wantedSpeed = Mathf.Clamp(direction.magnitude, 0.0f, 1.4f);
			
			// Modifier
            ManageSprint(ref wantedSpeed);
            // The product of easiness and its coefficient is computed first, then MoveMalus is
            // subtracted.
            wantedSpeed *= Avatar.Stats.MoveEasiness * Avatar.MoveEasinessCoef - Avatar.MoveMalus;
			if (m_HasTheBall)
			{
                // A ball holder loses BallHolderSpeedMalus as a fraction of the current wanted
                // speed.
                wantedSpeed -= Avatar.Stats.BallHolderSpeedMalus * wantedSpeed;
			}

			direction = direction.NormalizedSafe();
			
            // The malus also slows the whole animation, so root motion shrinks with it.
            m_Animator.AnimSpeed = 1f - Avatar.MoveMalus;
            SetAnimatorStrafe(moveType);

            switch (moveType)
            {
                case EMoveType.StrafeLeft:
                case EMoveType.StrafeRight:
                case EMoveType.NormalWithoutTurnBack:
                    {
                        // Forward
                        break;
                    }
                // Backwalk negates the direction, so OrientTo turns the avatar to face away from
                // where it travels while the animator plays the negative speed.
                case EMoveType.Backwalk:
                    {
                        direction = -direction;
                        break;
                    }
            }
			
			// Below the threshold the animator state and speed are left alone; only the
			// orientation and idle blending below still update.
			if (wantedSpeed > c_MoveThreshold)
			{
				if (moveType == EMoveType.Normal)
				{
					// A turn-back is considered only for Normal moves coming from Idle, Move or
					// Tackle, and only when the animator clip allows it.
					if (m_CurrentAnimatorState == EAnimatorState.Idle ||
					    m_CurrentAnimatorState == EAnimatorState.Move ||
					    m_CurrentAnimatorState == EAnimatorState.Tackle)
					{
						if (CouldTurnBack() && ShouldTurnBack(direction))
						{
							SetAnimatorTurnBack(true);
							m_TurnBack = true;
						}
					}
				}
				
				SetAnimatorState(EAnimatorState.Move);
				
				// Remaps the speed for the blend tree before smoothing, so the smoothing works in
				// blend-tree units.
				wantedSpeed = GetRunningSpeedForBlendTree(wantedSpeed);
				ManageAccelAndDecel(ref wantedSpeed, moveType);
			}

            // Orientation runs on every call, even below the move threshold, so the avatar can
            // still turn in place.
            OrientTo(direction);

			ManageIdle();
		}
		
		/// <summary>
		/// Refuses a turn-back while one is running, for goalkeepers, and during an animator
		/// transition. Otherwise it allows one only from run, idle or tackle clips, identified by
		/// tag.
		/// </summary>
		public bool CouldTurnBack()
		{
			if (m_TurnBack)
			{
				return false;
			}
			
			if (Avatar.Post == EPost.Goalkeeper)
			{
				return false;
			}
			
			if (m_Animator.IsInTransition(0))
			{
				return false;
			}
			
			AnimatorStateInfo animatorStateInfo = m_Animator.GetCurrentAnimatorStateInfo(0);
			bool bCouldTurnBack = false;
			bCouldTurnBack |= animatorStateInfo.IsTag("Run");
			bCouldTurnBack |= animatorStateInfo.IsTag("Idle");
			bCouldTurnBack |= animatorStateInfo.IsTag("IdleHand");
			bCouldTurnBack |= animatorStateInfo.IsTag("RunWithBall");
			bCouldTurnBack |= animatorStateInfo.IsTag("RunWithBallHand");
			bCouldTurnBack |= animatorStateInfo.IsTag("Tackle");
			
			return bCouldTurnBack;
		}
		
		public bool ShouldTurnBack(Vector3 direction)
		{
			float dot = Vector3.Dot(direction, Avatar.Forward.NormalizedSafe());
			return dot < c_TurnBackThreshold;
		}
		
		/// <summary>
		/// Vertical components are dropped so the avatar only yaws. CanOrient is checked here and
		/// again inside the overload that OrientTo calls.
		/// </summary>
		public override void Orient(Vector3 direction)
		{
			if (!CanOrient())
			{
				return;
			}
			
			direction.y = 0.0f;
			OrientTo(direction);
		}

		public override void Orient(Vector3 direction, float rotationSpeed)
		{
			if (!CanOrient())
			{
				return;
			}

            direction.y = 0.0f;
            // No rotation happens during a turn-back or for a zero direction, because the
            // turn-back clip supplies its own rotation.
            if (!m_TurnBack && direction != Vector3.zero)
			{
				// Example: at an instant speed of 2.45 against the 4.9 limit, the coefficient is
				// (4.9-2.45)/4.9 = 0.5. Times 0.5 that gives 0.25, so the avatar turns 1.25 times
				// faster.
				float rotationSpeedBonus = 1.0f;
				float bonusSpeedLimit = c_MaxInstantSpeed * c_RotationSpeedBonusEnd;
				if (m_InstantSpeed < bonusSpeedLimit)
				{
					// Calcul du coefficient de bonus
					rotationSpeedBonus = ((bonusSpeedLimit - m_InstantSpeed) / bonusSpeedLimit);
					// Bonus en plus
					rotationSpeedBonus *= c_RotationSpeedBonusFactor;
					rotationSpeedBonus += 1.0f;
				}
				Avatar.Transform.SmoothLookAt(Avatar.Position + direction, rotationSpeed * rotationSpeedBonus);
			}
		}
		
		public override float ComputeSpeed()
		{
			return m_InstantSpeed;
		}
		
		private void EnterInMove()
		{
			Avatar.DebugAvatar(EAvatarCapacity.Move, true);
		}
		
		/// <summary>
		/// While a turn-back runs, the flag is cleared once the TurnBack clip passes 70% of its
		/// normalized time. This releases orientation and the blocked actions before the clip
		/// finishes.
		/// </summary>
		private void UpdateMove()
		{
			if (m_TurnBack &&
			    !m_Animator.IsInTransition(0))
			{
				AnimatorStateInfo animatorStateInfo = m_Animator.GetCurrentAnimatorStateInfo(0);
				if (animatorStateInfo.IsTag("TurnBack"))
				{
					m_TurnBack = animatorStateInfo.normalizedTime < 0.7f;
					SetAnimatorTurnBack(m_TurnBack);
				}
			}
		}
		
		/// <summary>
		/// Keeps the team's AvatarWithBall in step with this avatar. On losing the ball it clears
		/// the team entry only if it still points here. On gaining it, it sets the entry, or clears
		/// it on both teams when the avatar has no team.
		/// </summary>
		public override void SetHasBall(bool hasBall)
		{
            if(!hasBall && m_HasTheBall)
            {
                if (Avatar.Team != null && Avatar.Team.AvatarWithBall == Avatar)
                {
                    Avatar.Team.AvatarWithBall = null;
                }
            }
            else if (hasBall)
            {
                if (Avatar.Team != null)
                {
                    Avatar.Team.AvatarWithBall = Avatar;
                }
                else
                {
                    Avatar.AiBrain.DataTable.Teams[0].AvatarWithBall = null;
                    Avatar.AiBrain.DataTable.Teams[1].AvatarWithBall = null;
                }
            }

			m_HasTheBall = hasBall;
			SetAnimatorHasBall(hasBall);
		}

		public override bool HasTheBall()
		{
			return m_HasTheBall;
		}

		/// <summary>
		/// Gives the ball attach point and the current clip's normalized time to the caller, and
		/// resets the animator shoot type to Normal.
		/// </summary>
		public override void CatchBallInto(ref Transform inTransform, ref float animationTime, ref bool canRotate)
		{
			canRotate = true;
			SetAnimatorShootType(EShootType.Normal);
			inTransform = c_DummyBallConstraint;
			animationTime = m_Animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
		}

		/// <summary>
		/// Records the drop in unscaled real time; IsAbleToCatchBall then refuses a new catch for
		/// 0.15 s.
		/// </summary>
		public override void DropBall(IBall ball)
		{
			base.DropBall(ball);
			m_LastDropTime = Time.realtimeSinceStartup;
		}

		public override bool IsAbleToCatchBall()
		{
			return (Time.realtimeSinceStartup - m_LastDropTime) > 0.15f;
		}
		
		public override bool IsBallControlled()
		{
			return IsAnimatorBallControlled();
		}
		
		/// <summary>
		/// True while layer 0 plays a clip tagged ControlBall, which is a different check from
		/// IsBallControlled and its animator curve.
		/// </summary>
		public override bool IsControllingBall()
		{
			return m_Animator.GetCurrentAnimatorStateInfo(0).IsTag("ControlBall");
		}
		
		private void EnterInControlBall()
        {
			m_IsControlled = false;
			m_CancelControlPass = false;
			m_HasControlled = false;
		}
		
		/// <summary>
		/// Brakes toward a standstill in 0.1 s and snaps to Idle below the threshold. It then picks
		/// the control style from the action planned after the catch; other actions count as
		/// controlled at once.
		/// </summary>
		public override void ControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, EAction nextAction)
		{
			DeccelInTime(0.0f, 0.1f, EMoveType.NormalWithoutTurnBack);
			
			if (m_RunningSpeed <= c_MoveThreshold)
			{
				m_RunningSpeed = 0.0f;
				SetAnimatorRunningSpeed(m_RunningSpeed);
				SetAnimatorState(EAnimatorState.Idle);
			}
			
			switch(nextAction)
			{
			case EAction.None: SimpleControlBall(ballPosition, ballFinalPosition, arrivalTime); break;
			case EAction.Pass: PassControlBall(ballPosition, ballFinalPosition, arrivalTime); break;
			case EAction.Shoot: ShootControlBall(ballPosition, ballFinalPosition, arrivalTime); break;
			default: m_IsControlled = true; break;
			}
		}
		
		public override void MissControlPass()
		{
			m_CancelControlPass = true;
		}

		/// <summary>
		/// Latches both flags so that a single frame of the curve or tag is enough for
		/// ShouldExitControlBall.
		/// </summary>
		private void UpdateControlBall()
		{
			m_IsControlled |= IsAnimatorBallControlled();
			AnimatorStateInfo animatorStateInfo = m_Animator.GetCurrentAnimatorStateInfo(0);
			m_HasControlled |= animatorStateInfo.IsTag("ControlBall");
		}
		
		private void ExitFromControlBall()
		{
			m_IsControlled = false;
		}

		/// <summary>
		/// Exits on a successful control or a missed pass. It also exits once the ControlBall clip
		/// has played and ended, or while that clip plays if the ball is already held.
		/// </summary>
		private bool ShouldExitControlBall()
		{
			bool shouldExit = true;
			AnimatorStateInfo animatorStateInfo = m_Animator.GetCurrentAnimatorStateInfo(0);

			// Successful control
			shouldExit &= m_IsControlled;
			// Missing pass
			shouldExit |= m_CancelControlPass;
			if (!animatorStateInfo.IsTag("ControlBall"))
			{
				shouldExit |= m_HasControlled;
			}
			else
			{
				shouldExit |= HasTheBall();
			}

			return shouldExit;
		}

		/// <summary>
		/// The choice depends on the final ball height and arrival time. A low ball due within 0.4
		/// s at a speed of 1 or less starts the control clip when it is at least 0.1 s away. A
		/// later low ball only makes a slow avatar face it. A high ball due within 0.33 s triggers
		/// a header.
		/// </summary>
		private void SimpleControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime)
		{
			Vector3 dirToBall = (ballFinalPosition - Avatar.Position).NormalizedSafe();
			dirToBall.y = 0.0f;
			
			if (ballFinalPosition.y <= 1.0f)
			{
				if (arrivalTime <= c_NormalControlTime)
				{
					if (Avatar.CurrentSpeed <= 1.0f)
					{
						if (arrivalTime >= 0.1f)
						{
							SetAnimatorState(EAnimatorState.ControlBall);
						}
						else
						{
                            // May happened in the way the avatar will pass the ball while chasing...
							m_IsControlled = HasTheBall() || arrivalTime <= -0.5f;
						}
					}
					else
					{
						m_IsControlled = HasTheBall() || arrivalTime <= -0.5f;
					}
				}
				else
				{
					if (Avatar.CurrentSpeed <= 1.0f)
					{
						OrientTo(dirToBall);
					}
				}
			}
			else if (ballFinalPosition.y > 1.0f)
			{
				if (arrivalTime <= c_HeadControlTime)
				{
					SetAnimatorShootType(EShootType.Head);
					SetAnimatorState(EAnimatorState.Shoot);
				}
				else
				{
					OrientTo(dirToBall);
				}

				// For high balls, control is judged only by actually holding the ball.
				m_IsControlled = HasTheBall();
			}
			else
			{
				m_IsControlled = true;
			}
		}

		/// <summary>
		/// Only ground balls, with a final height of 0.1 or less, start a pass straight from the
		/// control; otherwise this call changes nothing.
		/// </summary>
		private void PassControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime)
		{
			Vector3 dirToGoal = (m_OpponentGoal.Position - Avatar.Position).NormalizedSafe();
			dirToGoal = dirToGoal.NoY();
			
			if (ballFinalPosition.y <= 0.1f)
			{
				SetAnimatorState(EAnimatorState.Pass);
				// Authorize the last frame, return isControlled = false at the end of the frame
				// To avoid a lost of variable after the dialogue
				m_IsControlled = m_HasTheBall;
				return;
			}
		}
		
		private void ShootControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime)
		{
			Vector3 dirToGoal = (m_OpponentGoal.Position - Avatar.Position).NormalizedSafe();
			dirToGoal = dirToGoal.NoY();
			
			// Takes two frames off the arrival time so the shot clip starts slightly ahead of the
			// ball.
			arrivalTime -= Time.deltaTime * 2.0f;

			if (ballFinalPosition.y <= 0.1f)
			{
				Orient(dirToGoal, 0.1f);
				m_ShootType = EShootType.Normal;
				SetAnimatorShootType(m_ShootType);
				SetAnimatorState(EAnimatorState.Shoot);
				// Authorize the last frame, return isControlled = false at the end of the frame
				// To avoid a lost of variable after the dialogue
				m_IsControlled = m_HasTheBall;
                return;
			}
			// Height bands: 0.2 to 0.67 for a low volley within 0.36 s, above 0.67 up to 1.3 for a
			// high volley within 0.5 s, and above 1.3 for a header within 0.33 s. Heights between
			// 0.1 and 0.2 match no band.
			if (ballFinalPosition.y >= c_PassMinTime && ballFinalPosition.y <= 0.67f && arrivalTime <= c_LowVolleyControlTime)
			{
				float rand = UnityEngine.Random.Range(0.0f, 1.0f);
				// Picks the foot at random. With UseOfRightFootPercent at 0.7, about 70% of
				// volleys use the right foot.
				m_ShootType = rand <= Avatar.Stats.UseOfRightFootPercent ? EShootType.VolleyRight : EShootType.VolleyLeft;
				SetAnimatorShootType(m_ShootType);
				SetAnimatorState(EAnimatorState.Shoot);
				SetAnimatorBallDirectionY(ballFinalPosition.y);
				m_IsControlled = m_HasTheBall;
                return;
			}
			if (ballFinalPosition.y > 0.67f && ballFinalPosition.y <= 1.3f && arrivalTime <= c_HighVolleyControlTime)
			{
				float rand = UnityEngine.Random.Range(0.0f, 1.0f);
				m_ShootType = rand <= Avatar.Stats.UseOfRightFootPercent ? EShootType.HighVolleyRight : EShootType.HighVolleyLeft;
				SetAnimatorShootType(m_ShootType);
				SetAnimatorBallDirectionY(ballFinalPosition.y);
				SetAnimatorState(EAnimatorState.Shoot);
				m_IsControlled = m_HasTheBall;
                return;
			}
			if (ballFinalPosition.y > 1.3f && arrivalTime <= c_HeadControlTime)
			{
				m_ShootType = EShootType.Head;
				SetAnimatorState(EAnimatorState.Shoot);
				SetAnimatorShootType(EShootType.Head);
				m_IsControlled = m_HasTheBall;
                return;
			}
		}
		
		public override bool IsReadyToPrepareShoot()
		{
			bool isReady = true;
			isReady &= m_HasTheBall;
			isReady &= !m_TurnBack;
			return isReady;
		}
		
		/// <summary>
		/// The gauge and the angle offset from the goal center are stored for NormalShoot. Once
		/// UpdatePrepareShoot has seen the slow-motion curve, the animation slows to 0.1.
		/// </summary>
		public override void PrepareShoot(float angleBetweenDirAndGoalCenter, float gaugePercent)
		{
			SetAnimatorState(EAnimatorState.Shoot);
			m_ShootGaugePercent = gaugePercent;
			m_ShootTargetDelta = angleBetweenDirAndGoalCenter;
			
			if (m_SlowShoot)
			{
				m_Animator.AnimSpeed = 0.1f;
			}
		}
		
		/// <summary>
		/// Clears the previous shot's values and decides, from the current facing, whether the shot
		/// can target the goal.
		/// </summary>
		private void EnterInPrepareShoot()
		{
			Avatar.DebugAvatar(EAvatarCapacity.PrepareShoot, true);

			m_IsReadyForShoot = false;
			m_SlowShoot = false;
			m_ShootTargetDelta = 0;
			m_ShootVerticalTarget = 0;
			m_ShootGaugePercent = 0;
		
		    m_CanShootInTarget = ComputeShootOrientation();
		    m_HadTheBall = m_HasTheBall;
		}
		
		/// <summary>
		/// Keeps turning toward the shot orientation. Readiness needs a horizontal facing dot of at
		/// least 0.9, about 26 degrees. The slow-motion curve switches on the slow shot and the
		/// zoom event.
		/// </summary>
		private void UpdatePrepareShoot()
		{
			m_HadTheBall |= m_HasTheBall;
            OrientTo(m_ShootOrientation);
			Vector3 forwardNormalized = Avatar.Forward.NormalizedSafe();
            forwardNormalized.y = 0.0f;
			Vector3 shootOrientation = m_ShootOrientation;
			shootOrientation.y = 0.0f;
            m_IsReadyForShoot = Vector3.Dot(forwardNormalized, shootOrientation) >= 0.9f;

			if (IsAnimatorSlowMotion())
			{
				m_SlowShoot = true;
				Avatar.SendZoomAtEvent(EZoomAction.Shoot, 3.0f, c_PassAngleTolerance);
			}
		}

		/// <summary>
		/// Exits when aimed, when a pass is incoming, or when the ball held on entry has since been
		/// lost.
		/// </summary>
		private bool ShouldExitPrepareShoot()
		{
			bool shouldExit = true;
			shouldExit &= m_IsReadyForShoot;
            shouldExit |= Avatar.AiBrain.IsReceivingPass();
			shouldExit |= m_HadTheBall && !m_HasTheBall;
			return shouldExit;
		}

        /// <summary>
        /// Facing at least partly toward the goal (positive dot) aims straight at it and returns
        /// true. Otherwise the avatar turns 90 degrees toward the goal's side, using the sign of
        /// the cross product's y, and returns false so the shot is not aimed.
        /// </summary>
        private bool ComputeShootOrientation()
        {
            m_ShootInTargetCapacityComputed = true;
            Vector3 dirToGoal = Avatar.Team.OpponentGoal.Position - Avatar.Position;
            float goalProgression = Vector3.Dot(Avatar.Forward.NormalizedSafe(), dirToGoal.NormalizedSafe());
            if (goalProgression > 0)
            {
                m_ShootOrientation = dirToGoal.NormalizedSafe();
                return true;
            }
            else
            {
                float dirRight = Vector3.Cross(Avatar.Forward.NormalizedSafe(), dirToGoal.NormalizedSafe()).y;
                if (dirRight < 0)
                {
                    m_ShootOrientation = Quaternion.AngleAxis(-90, Vector3.up) * Avatar.Forward;
                    m_ShootOrientation = m_ShootOrientation.NormalizedSafe();
                }
                else
                {
                    m_ShootOrientation = Quaternion.AngleAxis(90, Vector3.up) * Avatar.Forward;
                    m_ShootOrientation = m_ShootOrientation.NormalizedSafe();
                }
            }

            return false;
        }

		/// <summary>
		/// Builds a cone around the line to the goal center. Example: posts 20 degrees apart with
		/// Attack 2 give a half-angle of 20/2/2 = 5 degrees, and a top post at 2.44 gives a
		/// vertical target of 1.22. The return value is the full 20-degree post angle.
		/// </summary>
		public override float ComputeShootCone(out Vector3 leftPos, out Vector3 rightPos, out Vector3 topPos, out float accuracy)
		{
            if (!m_ShootInTargetCapacityComputed)
            {
                m_CanShootInTarget = ComputeShootOrientation();
            }

            if (!m_CanShootInTarget)
            {
                return base.ComputeShootCone(out leftPos, out rightPos, out topPos, out accuracy);
            }

			// Attack is floored at 0.1, so the divisions that narrow the cone and lower the
			// vertical target cannot divide by zero.
			float attackCoef		    = Mathf.Max(0.1f, Avatar.Stats.Attack);
			Vector3 position		    = new Vector3(Avatar.Position.x, 0.0f, Avatar.Position.z);
			Vector3 goalCenter			= new Vector3(m_OpponentGoal.Position.x, 0.0f, m_OpponentGoal.Position.z);
			Vector3 goalLeft	        = new Vector3(m_OpponentGoal.LeftPost.x, 0.0f, m_OpponentGoal.LeftPost.z);
			Vector3 goalRight	        = new Vector3(m_OpponentGoal.RightPost.x, 0.0f, m_OpponentGoal.RightPost.z);
			Vector3 topGoal				= new Vector3(goalCenter.x, m_OpponentGoal.TopPost.y, goalCenter.z);
			float verticalTarget		= m_OpponentGoal.TopPost.y / attackCoef;

			Vector3 posToLeft			= goalLeft - position;
			Vector3 posToRight		    = goalRight - position;
			Vector3 posTogoalTarget	    = goalCenter - position;
			float leftRightAngle		= Mathf.Acos(Vector3.Dot(posToLeft.NormalizedSafe(), posToRight.NormalizedSafe())) * Mathf.Rad2Deg;
			float angleForAccurcy	    = leftRightAngle / attackCoef;
			// Accuracy grows with the frame time and the cone half-angle, and shrinks as the
			// Accuracy stat rises.
			float accuracyCoeff		    = Time.deltaTime * (1f/Avatar.Stats.Accuracy) * (angleForAccurcy * 0.5f); 

			m_ShootVerticalTarget	    = verticalTarget;
			// The z of the left goal direction is ±1 when the goals lie along the x axis. It
			// mirrors the rotation sign so the left and right edges stay on the correct sides for
			// either end of the field.
			leftPos					    = Quaternion.AngleAxis(-angleForAccurcy * 0.5f * m_GoalLeftDir.z, Vector3.up) * posTogoalTarget;
			rightPos				    = Quaternion.AngleAxis(angleForAccurcy * 0.5f * m_GoalLeftDir.z, Vector3.up) * posTogoalTarget;
			topPos					    = topGoal;
			topPos.y				    = verticalTarget;
			accuracy				    = accuracyCoeff;

			return leftRightAngle;
		}
		
		public override void Shoot()
		{
			m_Animator.AnimSpeed = 1.0f;
			m_SlowShoot = false;
			Avatar.DebugAvatar(EAvatarCapacity.PrepareShoot, false);
		}
		
		/// <summary>
		/// Fills the shot vector, power and type for the caller, using the shoot type picked during
		/// control or preparation. The aim cache is then cleared so the next shot recomputes it.
		/// </summary>
		public override void Shooted(ref Vector3 shootDirection, ref float gaugePercent, ref float time, ref EShootType shootType)
		{
			if (m_ShootType == EShootType.Normal)
			{
				NormalShoot(ref shootDirection, ref gaugePercent, ref time);
			}
			else if (m_ShootType == EShootType.Head)
			{
				HeadShoot(ref shootDirection, ref gaugePercent, ref time);
			}
			else if (m_ShootType == EShootType.VolleyLeft ||
			         m_ShootType == EShootType.VolleyRight ||
			         m_ShootType == EShootType.HighVolleyLeft ||
			         m_ShootType == EShootType.HighVolleyRight)
			{
				VolleyShoot(ref shootDirection, ref gaugePercent, ref time);
			}

			shootType = m_ShootType;
            m_ShootInTargetCapacityComputed = false;
		}
		
		/// <summary>
		/// The shot ends once the animator's shooted curve reaches 0.05.
		/// </summary>
		private bool ShouldExitShoot()
		{
			bool shouldExit = true;
			shouldExit &= IsAnimatorShooted();
			
			return shouldExit;
		}
		
		private void EnterInShoot()
		{
		}
		
		private void ExitFromShoot()
		{
			Avatar.SendZoomCancelEvent(EZoomAction.Shoot);
		}
		
		/// <summary>
		/// The aimed case rotates the flat line to the goal by m_ShootTargetDelta degrees. A 0.001
		/// nudge keeps the vector from being zero, and its length becomes distance × gauge ×
		/// ShootStrength.
		/// </summary>
		private void NormalShoot(ref Vector3 shootDirection, ref float gaugePercent, ref float time)
		{
			Vector3 wantedDirection = Vector3.zero;
			gaugePercent = m_ShootGaugePercent * Avatar.Stats.ShootStrength;

			if (m_CanShootInTarget)
			{
				Vector3 position				= new Vector3(Avatar.Position.x, 0.0f, Avatar.Position.z);
				Vector3 goalCenter				= new Vector3(m_OpponentGoal.Position.x, 0.0f, m_OpponentGoal.Position.z);
				Vector3 posToGoalCenter			= goalCenter - position;
				shootDirection					= Quaternion.AngleAxis(m_ShootTargetDelta, Vector3.up) * posToGoalCenter ;
				wantedDirection					= new Vector3 (shootDirection.x+0.001f, 0f, shootDirection.z+0.001f);
				float length					= wantedDirection.magnitude * gaugePercent;
				shootDirection					= wantedDirection.normalized * length;
			}
			else
			{
				// Without a goal-facing aim the shot goes forward with a random strength between
				// 10 and 20.
				shootDirection = Avatar.Forward * UnityEngine.Random.Range(10f, 20f);
			}

			// The lift factor is (g² + g) / 2: a gauge of 0.5 gives 0.375 of the vertical target,
			// and a gauge of 1 gives all of it.
			float gaugePercentShootVertical 	= (m_ShootGaugePercent * m_ShootGaugePercent + m_ShootGaugePercent ) * 0.5f;
			shootDirection.y					= gaugePercentShootVertical * m_ShootVerticalTarget;
			
			time								= Avatar.Stats.ShootStrength;
		}

		/// <summary>
		/// Aims flat at the goal center with a height 0.2 below the top post, and uses full
		/// head-shot strength; time is left unchanged.
		/// </summary>
		private void HeadShoot(ref Vector3 shootDirection, ref float gaugePercent, ref float time)
		{
			Vector3 position		= new Vector3(Avatar.Position.x, 0.0f, Avatar.Position.z);
			Vector3 goalCenter		= new Vector3(m_OpponentGoal.Position.x, 0.0f, m_OpponentGoal.Position.z);
			Vector3 posToGoalCenter	= goalCenter - position;
			shootDirection			= Quaternion.AngleAxis(0, Vector3.up) * posToGoalCenter;
			shootDirection			= shootDirection.NormalizedSafe() * posToGoalCenter.magnitude;
			shootDirection.y		= m_OpponentGoal.TopPost.y - 0.2f;

			gaugePercent			= 1.0f * Avatar.Stats.HeadShootStrength;
		}

		/// <summary>
		/// Aims flat at the goal center at full shoot strength; time is left unchanged.
		/// </summary>
		private void VolleyShoot(ref Vector3 shootDirection, ref float gaugePercent, ref float time)
		{
			Vector3 position		= new Vector3(Avatar.Position.x, 0.0f, Avatar.Position.z);
			Vector3 goalCenter		= new Vector3(m_OpponentGoal.Position.x, 0.0f, m_OpponentGoal.Position.z);
			Vector3 posToGoalCenter	= goalCenter - position;
			shootDirection			= Quaternion.AngleAxis(0, Vector3.up) * posToGoalCenter;
			shootDirection			= shootDirection.NormalizedSafe() * posToGoalCenter.magnitude;
			shootDirection.y		= 0.0f;

			gaugePercent			= 1.0f * Avatar.Stats.ShootStrength;
		}
		
		/// <summary>
		/// Outside a clip tagged Shoot this exits at once. Inside one, the exit time depends on the
		/// shoot type: 0.66 for a header, 0.61 for a volley, 0.70 for a high volley, 0.4 otherwise.
		/// A header or normal shot that is falling exits immediately.
		/// </summary>
		private bool ShouldExitFinishShoot()
		{
			bool shouldExit = true;
			AnimatorStateInfo animatorStateInfo = m_Animator.GetCurrentAnimatorStateInfo(0);
			
			float shootEndTreshold = c_NormalControlTime;
			if (animatorStateInfo.IsTag("Shoot"))
			{
				switch (m_ShootType)
				{
				case EShootType.Head: 
					shootEndTreshold = 0.66f;
					if (IsFalling())
					{
						shootEndTreshold = 0.0f;
					}
					break;
				case EShootType.VolleyLeft:
				case EShootType.VolleyRight:
					shootEndTreshold = 0.61f;
					break;
				case EShootType.HighVolleyLeft:
				case EShootType.HighVolleyRight:
					shootEndTreshold = 0.70f;
					break;
				case EShootType.Normal:
					if (IsFalling())
					{
						shootEndTreshold = 0.0f;
					}
					break;
				}

				shouldExit &= animatorStateInfo.normalizedTime >= shootEndTreshold;
			}

			return shouldExit;
		}

		private void EnterInFinishShoot()
		{
		}

		private void ExitFromFinishShoot()
		{
			m_ShootType = EShootType.Normal;
		}
		
		public override bool IsReadyToPreparePass()
		{
			bool isReady = true;
			isReady &= m_HasTheBall;
			isReady &= !m_TurnBack;
			return isReady;
		}
		
		/// <summary>
		/// Moves the debug marker from the previous receiver to the new one, then stores the gauge,
		/// the receiver and the center flag.
		/// </summary>
		public override void PreparePass(IAvatar passDestination, float gaugePercent, bool center)
		{
			if (m_PassDestination != null)
			{
				m_PassDestination.DebugAvatar(EAvatarCapacity.PreparePass, false);
			}
			m_PassGaugePercent = gaugePercent;
			m_PassDestination = passDestination;
			m_PassIsCenter = center;
			if (m_PassDestination != null)
			{
				m_PassDestination.DebugAvatar(EAvatarCapacity.PreparePass, true);
			}
		}
		
		/// <summary>
		/// Clears any previous receiver and latches ball possession for ShouldExitPreparePass.
		/// </summary>
		private void EnterInPreparePass()
		{
			m_PassDestination = null;
			m_PassGaugePercent = 0.0f;
			m_HadTheBall = m_HasTheBall;
		}
		
		/// <summary>
		/// A running avatar keeps moving forward while slowing toward the move threshold over 0.9
		/// s. It turns toward a non-center receiver only while it is not yet facing them within the
		/// 0.8 dot.
		/// </summary>
		private void UpdatePreparePass()
		{
			m_HadTheBall |= m_HasTheBall;

			if (m_RunningSpeed > c_MoveThreshold)
			{
				Move(Avatar.Forward, EMoveType.NormalWithoutTurnBack);
				DeccelInTime(c_MoveThreshold, 0.9f, EMoveType.NormalWithoutTurnBack);
				SetAnimatorRunningSpeed(m_RunningSpeed);
			}
			
			if (m_PassDestination != null &&
			    !m_PassIsCenter)
			{
				Vector3 dirToPassDest = m_PassDestination.Position - Avatar.Position;
				dirToPassDest.y = 0.0f;
				
				float passVisibility = ComputePassVisibility();
				if (passVisibility <= c_PassAngleTolerance)
				{
					OrientTo(dirToPassDest.NormalizedSafe());
				}
			}
		}
		
		/// <summary>
		/// Exits once facing the receiver within a dot of 0.8 (about 37 degrees), on an incoming
		/// pass, for a center, or on losing the ball. With no receiver the facing test is skipped.
		/// </summary>
		private bool ShouldExitPreparePass()
		{
			bool shouldExit = true;

			if (m_PassDestination != null)
			{
				shouldExit &= ComputePassVisibility() >= c_PassAngleTolerance;
			}

            shouldExit |= Avatar.AiBrain.IsReceivingPass();
			shouldExit |= m_PassIsCenter;
			shouldExit |= m_HadTheBall && !m_HasTheBall;

			return shouldExit;
		}

		/// <summary>
		/// Returns the dot of the flat, normalized direction to the receiver and Forward with its y
		/// zeroed; this equals a cosine when Forward is horizontal.
		/// </summary>
		private float ComputePassVisibility()
		{
			Vector3 dirToPassDest = m_PassDestination.Position - Avatar.Position;
			dirToPassDest.y = 0.0f;
			dirToPassDest = dirToPassDest.NormalizedSafe();
			Vector3 dir = Avatar.Forward;
			dir.y = 0.0f;
			return Vector3.Dot(dirToPassDest, dir);
		}
		
		public override void Pass()
		{
			if (m_PassDestination != null)
			{
				m_PassDestination.DebugAvatar(EAvatarCapacity.PreparePass, false);
			}
		}

        /// <summary>
        /// Called on the receiver. Normal passes, and any pass while the team has the shoot special
        /// skill, become ground passes; other types go through AirPassed, which can downgrade them.
        /// </summary>
        public override void AskedForPass(IAvatar passSender, float gaugePercent, ref float time, ref Vector3 position, ref Vector3 ballPosition, ref EPassType passType)
        {
            if (passType == EPassType.Normal || 
                (Avatar.Team.SpecialSkillEnabled && Avatar.HasSpecialSkill(EAction.Shoot)))
			{
                GroundPassed(passSender, ref time, ref position, ref ballPosition);
			}
			else
			{
                AirPassed(passSender, gaugePercent, ref time, ref position, ref ballPosition, ref passType);
			}
        }

        /// <summary>
        /// Called on the sender. It fills the pass out-parameters and disables the body collider
        /// until FinishPass is entered. It then asks the receiver for timing and positions, or
        /// builds a missed pass when there is no receiver.
        /// </summary>
        public override void Passed(ref IAvatar passDestination, ref Vector3 ballDestination, ref Vector3 receiverPosition, ref float time, ref float gaugePercent, ref EPassType passType)
		{
			if (Avatar.Team.SpecialSkillEnabled && Avatar.HasSpecialSkill(EAction.Shoot))
			{
				// With the shoot special skill active, the pass is forced to a weak, non-center
				// pass.
				m_PassGaugePercent = 0.1f;
				m_PassIsCenter = false;
			}

			gaugePercent = m_PassGaugePercent;
			passType = m_PassIsCenter ? EPassType.Center : EPassType.Normal;
			receiverPosition = Avatar.Position;
			passDestination = m_PassDestination;

			if (c_ColliderOnBody != null)
			{
				c_ColliderOnBody.enabled = false;
			}
			if (passDestination != null)
			{
				passDestination.AskedForPass(Avatar, gaugePercent, ref time, ref receiverPosition, ref ballDestination, ref passType);
			}
			else
			{
				passDestination = null;
				receiverPosition = Vector3.zero;
				passType = EPassType.Missed;
                MissedPassed(ref ballDestination, ref time);
			}
		}
		
        /// <summary>
        /// Flight time is 2 / speed when moving faster than 0.4, so a speed of 4 gives 0.5 s;
        /// otherwise 0.5 s. The ball lands 3 units ahead of the catch point.
        /// </summary>
        private void MissedPassed(ref Vector3 ballDestination, ref float time)
        {
            if (Avatar.CurrentSpeed > 0.4f)
            {
                time = 2.0f / Avatar.CurrentSpeed;
            }
            else
            {
                time = 0.5f;
            }

            ballDestination = Avatar.CatchPosition + Avatar.Forward * 3.0f;
        }
			
		/// <summary>
		/// Example: a distance of 10 to the receiver's position 0.2 s ahead, with a sender moving
		/// at 5 and PassStrength 15, gives 10/(5+15) = 0.5 s. A receiver running at 4 then advances
		/// min(4 × 0.5, 3) = 2 units.
		/// </summary>
		private void GroundPassed (IAvatar passSender, ref float time, ref Vector3 position, ref Vector3 ballPosition)
		{
			Vector3 passSenderPosition = passSender.Position;
			position = Avatar.Position;
			float distance = 0.0f;
			if (Avatar.AiBrain.AvatarControlled.IsMoving() && 
                Avatar.CurrentSpeed > 1.0f)
			{
				distance = (Avatar.Position + Avatar.Forward * Avatar.CurrentSpeed * 0.2f - passSenderPosition).magnitude;
			}
			else
			{
				distance = (Avatar.Position - passSenderPosition).magnitude;
			}

			if (passSender.AiBrain.AvatarControlled.IsMoving() && 
                passSender.CurrentSpeed > 1.0f)
			{
				time = distance / (passSender.CurrentSpeed + passSender.Stats.PassStrength);
			}
			else
			{
                time = distance / (passSender.Stats.PassStrength);
			}
			
			if (Avatar.AiBrain.AvatarControlled.IsMoving() && 
                Avatar.CurrentSpeed > 1.0f)
			{
                position = Avatar.Position + Avatar.Forward * (Mathf.Min(Avatar.CurrentSpeed * time, 3.0f));
			}
			else
			{
				position = Avatar.Position;
			}

            // The receiver spot is kept 1 unit inside the field, then the ball target adds the
            // pass offset and is clamped again.
            position = Avatar.AiBrain.Field.ClampPositionInField(position, 1.0f);
			ballPosition = position + ReceivePass.GetPassOffset(Avatar, passSender);
            ballPosition = Avatar.AiBrain.Field.ClampPositionInField(ballPosition);
		}
		
		/// <summary>
		/// The pass band is chosen by the gauge: tiny gauges become ground passes, up to 0.3 a
		/// header near the receiver, up to 0.6 a low volley, and above that a high volley. Each
		/// band sets a minimum flight time equal to its control window.
		/// </summary>
		private void AirPassed (IAvatar passSender, float gaugePercent, ref float time, ref Vector3 position, ref Vector3 ballPosition, ref EPassType passType)
		{
			Vector3 offset = Vector3.zero;
			Vector3 ballDestination = Vector3.zero;
			float calculatedHeight = 0.0f;

			position = Avatar.Position;
            if (Avatar.AiBrain.AvatarControlled.IsMoving() &&
                Avatar.CurrentSpeed > 1.0f)
			{
                time = 0.35f;
			}
			else
			{
				time = 1.0f;
			}
			
			// Scales the gauge by the frame time against a 0.016 s frame. At 0.033 s a gauge of
			// 0.03 counts as about 0.062 and leaves the ground-pass band.
			float gaugePercentFrameRate = Time.deltaTime / 0.016f;
			
			if (gaugePercent * gaugePercentFrameRate <= 0.06f)
			{
				passType = EPassType.Normal;
				GroundPassed(passSender, ref time, ref position, ref ballPosition);
				return;
			}
			else if (gaugePercent <= 0.3f)
			{
				// For the header band the ball sits 0.24 from the receiver toward the opponent
				// goal. A moving receiver is led by speed × time.
				ballDestination = Avatar.Team.OpponentGoal.Position - Avatar.Position;
                ballDestination = ballDestination.NoY();
				ballDestination = ballDestination.NormalizedSafe();
				ballDestination *= 0.24f;

                if (Avatar.AiBrain.AvatarControlled.IsMoving() &&
                    Avatar.CurrentSpeed > 1.0f)
				{
                    offset = Avatar.Forward * Avatar.CurrentSpeed * time;
				}

				time = Mathf.Max(time, c_HeadControlTime);

                calculatedHeight = Avatar.Team.TeamEnum == ETeam.PinkGang ? c_PinkGangHeadHeight : c_NormalHeadHeight;//the height of the barr is 1.6375f
			}
			else if (gaugePercent <= 0.6f)
			{
				ballDestination = passSender.Position - Avatar.Position;
                ballDestination = ballDestination.NoY();
				ballDestination = ballDestination.NormalizedSafe();
				ballDestination *= 0.35f;

                if (Avatar.AiBrain.AvatarControlled.IsMoving() &&
                    Avatar.CurrentSpeed > 1.0f)
                {
					offset = Avatar.Forward * Avatar.CurrentSpeed * time;
				}

				time = Mathf.Max(time, c_LowVolleyControlTime);

				// The random height of 0.3 to 0.67 lies inside the low-volley band that
				// ShootControlBall checks.
				calculatedHeight = UnityEngine.Random.Range(0.3f, 0.67f);
			}
			else
			{
				// For the high-volley band the ball sits 1.5 toward the sender at a height of 1.2,
				// which falls in the high-volley band of ShootControlBall.
				ballDestination = passSender.Position - Avatar.Position;
                ballDestination = ballDestination.NoY();
				ballDestination = ballDestination.NormalizedSafe();
				ballDestination *= 1.5f;

                if (Avatar.AiBrain.AvatarControlled.IsMoving() &&
                    Avatar.CurrentSpeed > 1.0f)
                {
					offset = Avatar.Forward * Avatar.CurrentSpeed * time;
				}

				time = Mathf.Max(time, c_HighVolleyControlTime);

				calculatedHeight = Avatar.Team.TeamEnum == ETeam.PinkGang ? c_PinkGangHighVolleyHeight : c_NormalHighVolleyHeight;
			}

			position = Avatar.Position + offset;
            if (Avatar.AiBrain.Field.IsOutOfField(position))
            {
                position = Avatar.AiBrain.Field.ClampPositionInField(position, 1.0f);
            }
			// The ball target starts from the possibly clamped receiver spot; its height replaces
			// y and the result is clamped to the field.
			ballPosition = position + ballDestination;
			ballPosition.y = calculatedHeight;
            ballPosition = Avatar.AiBrain.Field.ClampPositionInField(ballPosition);
		}

        /// <summary>
        /// A normal pass ends on the passed curve and a center on the centered curve.
        /// </summary>
        private bool ShouldExitPass()
        {
            bool shouldExit = true;
            shouldExit &= !m_PassIsCenter && IsAnimatorPassed();
            shouldExit |= m_PassIsCenter && IsAnimatorCentered();
            return shouldExit;
        }

		private void EnterInPass()
		{
		}
		
		/// <summary>
		/// Faces the receiver, or keeps the current facing when there is none, and keeps asking the
		/// animator for Pass each frame.
		/// </summary>
		private void UpdatePass()
		{
			Vector3 direction = Avatar.Forward;
			if (m_PassDestination != null)
			{
				direction = (m_PassDestination.Position - Avatar.Position).NormalizedSafe();
			}
			OrientTo(direction);
			SetAnimatorState(EAnimatorState.Pass);
		}

        /// <summary>
        /// Ends as soon as the matching follow-through clip reaches its exit point: almost at once
        /// for PassRun, at 0.43 for PassIdle and at 0.27 for PassHand.
        /// </summary>
        private bool ShouldExitFinishPass()
        {
			bool shouldExit = false;
			
			AnimatorStateInfo animatorStateInfo = m_Animator.GetCurrentAnimatorStateInfo(0);
            shouldExit |= animatorStateInfo.IsTag("PassRun") && animatorStateInfo.normalizedTime >= 0.0001f;
            shouldExit |= animatorStateInfo.IsTag("PassIdle") && animatorStateInfo.normalizedTime >= 0.43f;
            shouldExit |= animatorStateInfo.IsTag("PassHand") && animatorStateInfo.normalizedTime >= 0.27f;
			
			return shouldExit;
        }

        /// <summary>
        /// Re-enables the body collider that Passed disabled.
        /// </summary>
        private void EnterInFinishPass()
        {
			if (c_ColliderOnBody != null)
			{
                c_ColliderOnBody.enabled = true;
			}
        }

        private void ExitFromFinishPass()
        {
        }

		public override bool IsReadyToTackle()
		{
			bool isReady = true;
			isReady &= !m_TurnBack;
			isReady &= !m_HasTheBall;
			return isReady;
		}
		
		public override bool IsTackling()
		{
			return m_IsTackling;
		}
		
		/// <summary>
		/// A tackle is dangerous during any layer-0 transition and during the first 30% of a clip
		/// tagged Tackle.
		/// </summary>
		public override bool IsTackleDangerous()
		{
			if (m_IsTackling)
			{
				if (m_Animator.IsInTransition(0))
				{
					return true;
				}
				AnimatorStateInfo animatorStateInfo = m_Animator.GetCurrentAnimatorStateInfo(0);
				if (IsAnimatorRunning())
				{
					return animatorStateInfo.IsTag("Tackle") &&
						   animatorStateInfo.normalizedTime >= 0.0f &&
						   animatorStateInfo.normalizedTime <= 0.3f;
				}
				else
				{
					return animatorStateInfo.IsTag("Tackle") &&
						   animatorStateInfo.normalizedTime >= 0.0f &&
						   animatorStateInfo.normalizedTime <= 0.3f;
				}
			}
			return false;
		}
		
		/// <summary>
		/// A running tackle (animator speed above 0.5) reaches 0.2 forward and 0.2 to the right of
		/// the body.
		/// </summary>
		public override Vector3 GetTacklePositionOffest()
		{
			Vector3 posOffset = Vector3.zero;
			if (IsAnimatorRunning())
			{
				posOffset += Avatar.Forward * 0.2f;
				posOffset += Avatar.Transform.right * 0.2f;
			}
			
			return posOffset;
		}
		
		/// <summary>
		/// Snaps the facing to the flat tackle direction instead of smoothing the turn.
		/// </summary>
		public override void Tackle(Vector3 direction)
		{
			direction.y = 0.0f;
			direction = direction.NormalizedSafe();
			Avatar.Transform.forward = direction;
		}
		
		/// <summary>
		/// Raises the tackling flag, starts the tackle animation, and marks the interception type
		/// for the animator.
		/// </summary>
		private void EnterInTackle()
		{
			m_IsTackling = true;
            SetAnimatorState(EAnimatorState.Tackle);
			SetControlType(EInterceptionType.Tackle);
		}
		
		/// <summary>
		/// Normally ends at 50% of the Tackle clip. If the ball was won and the animator has
		/// settled outside that clip, it ends at once.
		/// </summary>
		private bool ShouldExitTackle()
		{
			bool shouldExit = true;
			AnimatorStateInfo animatorStateInfo = m_Animator.GetCurrentAnimatorStateInfo(0);
			float tackleEndTreshold = 0.5f;

			shouldExit &= animatorStateInfo.IsTag("Tackle") &&
				animatorStateInfo.normalizedTime >= tackleEndTreshold;
			
			if (m_HasTheBall &&
			    !m_Animator.IsInTransition(0) &&
			    !animatorStateInfo.IsTag("Tackle"))
			{
				shouldExit = true;
			}
			
			return shouldExit;
		}
		
		public override bool IsReadyToDribble()
		{
			bool isReady = true;
			isReady &= !m_TurnBack;
			isReady &= m_HasTheBall;
			return isReady;
		}
		
		public override bool IsDribbling()
		{
			return m_IsDribbling;
		}

		/// <summary>
		/// Mathf.Sign gives 1 for a dot of zero or more, so only a hit from behind the facing gives
		/// -1.
		/// </summary>
		public override void FallOnContact(Vector3 direction)
		{
			SetAnimatorState(EAnimatorState.FallOnContact);
			
			float sign = Vector3.Dot(direction.NormalizedSafe(), Avatar.Forward);
			SetAnimatorFallDirection((int)Mathf.Sign(sign));
		}
		
		private void EnterInFallOnContact()
		{
		}
		
		/// <summary>
		/// Requires both 80% of a FallOnContact-tagged clip and one of the named fall clips playing
		/// on layer 0.
		/// </summary>
		private bool ShouldExitFallOnContact()
		{
			bool shouldExit = true;
			AnimatorStateInfo animatorStateInfo = m_Animator.GetCurrentAnimatorStateInfo(0);
			shouldExit &= animatorStateInfo.IsTag("FallOnContact") && 
                          animatorStateInfo.normalizedTime >= c_PassAngleTolerance;
			shouldExit &= IsPlayingAnimation("FallBackCrushing", 0) ||
				IsPlayingAnimation("FallBackCrushing_Woman", 0) ||
				IsPlayingAnimation("FallBack", 0) ||
				IsPlayingAnimation("FallBack_Woman", 0) ||
				IsPlayingAnimation("FallFront", 0) ||
				IsPlayingAnimation("FallFront_Woman", 0);

			return shouldExit;
		}
		
		public override bool IsFalling()
		{
			AnimatorStateInfo animatorStateInfo = m_Animator.GetCurrentAnimatorStateInfo(0);
			return animatorStateInfo.IsTag("FallOnContact") ||
				   animatorStateInfo.IsTag("FallOnContactEnd");
		}

		/// <summary>
		/// During a transition only one named toFall counts. Otherwise the animator's projectable
		/// curve decides.
		/// </summary>
		public override bool IsProjectable()
		{
			bool projectable = false;

			// Should not check immediatly because all projectable animations are in transition of transition...
			// But other animation should not be projectable
			if (m_Animator.IsInTransition(0))
			{
				projectable = m_Animator.animator.GetAnimatorTransitionInfo(0).IsUserName("toFall");
			}

			return projectable || IsAnimatorProjectable();
		}
		
		/// <summary>
		/// Starts the one-arm foul gesture and restarts its timer; nothing happens when
		/// CanMarkTheFoul is false.
		/// </summary>
		public override void MarkTheFoul()
		{
			if (CanMarkTheFoul)
			{
				m_IsMarkingTheFoul = true;
				SetAnimatorMarkTheFoul(true);
				m_TimeFromMarkingTheFoul = 0.0f;
			}
		}
		
		public override bool IsMarkingTheFoul()
		{
			if(m_IsMarkingTheFoul)
            {
			    // The gesture counts only once the left-arm layer has reached its cycle clip.
			    return m_Animator.GetCurrentAnimatorStateInfo(AvatarComponentStandard.c_AnimatorLeftArmLayer).IsTag("MarkTheFoulCycle");
            }

            return false;
		}

        /// <summary>
        /// Holds layer 1 at full weight while the gesture runs, then ends it after 1.5 s. During
        /// the named exit transition the weight fades over the first quarter, so a normalized time
        /// of 0.125 gives 0.5.
        /// </summary>
        private void UpdateMarkTheFoul()
        {
			if (m_IsMarkingTheFoul)
			{
                m_Animator.AnimatorCpmt.SetLayerWeight(1, 1.0f);
				m_TimeFromMarkingTheFoul += Time.deltaTime;
				if (m_TimeFromMarkingTheFoul > c_MarkTheFoulTime)
				{
					m_IsMarkingTheFoul = false;
					SetAnimatorMarkTheFoul(false);
				}
			}

            // Weight transition
            if (m_Animator.animator.IsInTransition(AvatarComponentStandard.c_AnimatorLeftArmLayer) && !m_IsMarkingTheFoul)
            {
                AnimatorTransitionInfo animatorTransitionInfo = m_Animator.animator.GetAnimatorTransitionInfo(AvatarComponentStandard.c_AnimatorLeftArmLayer);
                if (animatorTransitionInfo.IsUserName("markTheFoulToIdle"))
                {
                    m_Animator.AnimatorCpmt.SetLayerWeight(1, 1.0f - animatorTransitionInfo.normalizedTime / 0.25f);
                }
            }

        }
        private void EnterInPrepareSpecialSkill()
		{
		}
		
		private void EnterInSpecialSkill()
		{
		}
		
		private void EnterInFinishSpecialSkill()
		{
		}

		/// <summary>
		/// Hides the blob shadow and mesh shadows, plays the transfer idle and turns gravity off.
		/// ExitFromVanish reverses every one of these except the idle type.
		/// </summary>
		public override void Vanish()
		{
			BlobShadow blobShadow = Avatar.GameObject.GetComponent<BlobShadow>();
			if (blobShadow != null)
			{
				blobShadow.m_IsVisible = false;
			}

			SetAnimatorIdleType(EIdleType.Transfert);
			SetAnimatorState(EAnimatorState.Idle);

            Avatar.rigidbody.useGravity = false;

			if (c_BodyRenderer != null)
			{
				c_BodyRenderer.castShadows = false;
			}
			if (c_HeadRenderer != null)
			{
				c_HeadRenderer.castShadows = false;
			}
            if (c_HairRenderer != null)
            {
                c_HairRenderer.castShadows = false;
            }
		}
		
		private bool ShouldExitVanish()
		{
			return false;
		}
		
		private void ExitFromVanish()
		{
			BlobShadow blobShadow = Avatar.GameObject.GetComponent<BlobShadow>();
			if (blobShadow != null)
			{
				blobShadow.m_IsVisible = true;
			}

            Avatar.rigidbody.useGravity = true;

			if (c_BodyRenderer != null)
			{
				c_BodyRenderer.castShadows = true;
			}
			if (c_HeadRenderer != null)
			{
				c_HeadRenderer.castShadows = true;
			}
            if (c_HairRenderer != null)
            {
                c_HairRenderer.castShadows = true;
            }
		}

        /// <summary>
        /// Stun, like Curtsy, sets an idle variant. The matching exit checks return false, so only
        /// the director moves the avatar out of those states.
        /// </summary>
        public override void Stun()
        {
            SetAnimatorIdleType(EIdleType.Tired);
            SetAnimatorState(EAnimatorState.Idle);
        }
        
        private bool ShouldExitStun()
		{
			return false;
		}
		
		public override void Curtsy()
		{
			SetAnimatorIdleType(EIdleType.Curtsy);
			SetAnimatorState(EAnimatorState.Idle);
		}
		
		private bool ShouldExitCurtsy()
		{
			return false;
		}
		
		public override void PlayAnimation(EAnimatorState animState)
		{
			SetAnimatorState(animState);
		}
		
		/// <summary>
		/// Scans the clips currently playing on the given layer for an exact name match.
		/// </summary>
		public override bool IsPlayingAnimation(string animationClipName, int indexLayer)
		{
			AnimationInfo[] animationInfo = m_Animator.GetCurrentAnimationClipState(indexLayer);
			for (int i = 0; i < animationInfo.Length; i++)
			{
				if (animationInfo[i].clip.name == animationClipName)
				{
					return true;
				}
			}
			return false;
		}

		public override void SelectPlayer(bool select)
        {
			if (m_HumanControllerFader != null)
			{
				m_HumanControllerFader.Activate(select);
			}
		}

		public override void SetControllerColor(Color controllerColor)
		{
			if (m_HumanControllerFader != null)
			{
				m_HumanControllerFader.SetColor(controllerColor);
			}
		}
		
		/// <summary>
		/// Reports a human-controlled avatar by whether the fader object is active.
		/// </summary>
		public override bool IsHuman()
		{
			if (m_HumanControllerFader != null)
			{
				return m_HumanControllerFader.gameObject.activeSelf;
			}
			return false;
		}

		/// <summary>
		/// Adds the pause check to the base rule. During FallOnContactEnd, rotation is allowed only
		/// after 53% of the clip.
		/// </summary>
		public override bool CanOrient()
		{
			bool orient = base.CanOrient();
            orient &= !m_IsPaused;

            // Patch de rotation pour faire plus naturel
            // Empeche l'orientation sur la fin de l'entrée en animation de falling
            // Pas forcément pertinent pour toutes les situation de falling :/
            if (orient && IsFalling())
            {
                AnimatorStateInfo animationStateInfo = m_Animator.GetCurrentAnimatorStateInfo(AvatarComponentStandard.c_AnimatorDefaultLayer);
                if (animationStateInfo.IsTag("FallOnContactEnd"))
                {
                    orient = animationStateInfo.normalizedTime > 0.53f;
                }
            }
			
			return orient;
		}

		public override void ResetGoal()
		{
			base.ResetGoal();
			InitGoal();
		}

        /// <summary>
        /// Saves the animation speed as the first element, then freezes the animator. Resume
        /// expects that same array and casts its first element back to float.
        /// </summary>
        public override object[] Pause(object layer)
        {
            List<object> backupParameters = new List<object>();
            backupParameters.Add(m_Animator.AnimSpeed);
            m_Animator.AnimSpeed = 0.0f;
            m_IsPaused = true;

            return backupParameters.ToArray();
        }

        public override void Resume(object[] param, object layer)
        {
            if (param == null) return;

            m_IsPaused = false;
            m_Animator.AnimSpeed = (float)param[0];
        }
		#endregion

		#region Movement Management
		/// <summary>
		/// Example: holding the ball at 60 fps with easiness 1 turns up to 540° × 0.0167 ≈ 9
		/// degrees per frame, before the low-speed bonus.
		/// </summary>
		private void OrientTo(Vector3 direction)
		{
			float rotationSpeed = m_HasTheBall ? c_RotationSpeedWithBall : c_RotationSpeedWithoutBall;
            Orient(direction, rotationSpeed * Time.deltaTime * Avatar.Stats.MoveEasiness * Avatar.MoveEasinessCoef);
		}
		
		/// <summary>
		/// Adds acceleration × deltaTime, capped at speedMax. A floor just above 0.2 keeps a
		/// freshly started move off the bottom of the blend tree.
		/// </summary>
		private void Accel(float acceleration, float speedMax, EMoveType moveType)
		{
			m_RunningSpeed = Mathf.Clamp(m_RunningSpeed + acceleration * Time.deltaTime, 0.0f, speedMax);
			if (m_RunningSpeed < 0.20000002f)
			{
				m_RunningSpeed = 0.20000002f;
			}
			
			if(moveType == EMoveType.Backwalk)
			{
				SetAnimatorRunningSpeed(-m_RunningSpeed);
			}
			else
			{
				SetAnimatorRunningSpeed(m_RunningSpeed);
			}
		}
		
		/// <summary>
		/// Subtracts acceleration × deltaTime and keeps the result between speedMin and 1.
		/// </summary>
		private void Deccel(float acceleration, float speedMin, EMoveType moveType)
		{
			m_RunningSpeed = Mathf.Clamp(m_RunningSpeed - acceleration * Time.deltaTime, speedMin, 1.0f);
			
			if(moveType == EMoveType.Backwalk)
			{
				SetAnimatorRunningSpeed(-m_RunningSpeed);
			}
			else
			{
				SetAnimatorRunningSpeed(m_RunningSpeed);
			}
		}
		
		/// <summary>
		/// Derives the deceleration that would close the gap in deltaTime seconds. Because it is
		/// recomputed every frame, each frame removes frame/deltaTime of what remains: 0.8 with a
		/// 0.1 s target at 0.02 s frames falls to 0.64.
		/// </summary>
		private void DeccelInTime(float speedMin, float deltaTime, EMoveType moveType)
		{
			float acceleration = (m_RunningSpeed - speedMin) / deltaTime;
			Deccel(acceleration, speedMin, moveType);
		}

		/// <summary>
		/// Without the ball, the target alternates between calm phases (0 to 0.45 for 1 to 3 s) and
		/// ready phases (0.55 to 1 for 3 to 7 s). With the ball it is 0. The value eases 8% toward
		/// the target per call.
		/// </summary>
		private void ManageIdle()
		{

			float wantedIdleReady = 0.0f;
			if (!HasTheBall())
			{
				m_IdleReadyTimer += Time.deltaTime;
				if (m_IdleReadyTimer > m_IdleReadyTime)
				{
					m_IdleReadyTimer = 0.0f;
					if (m_IdleReadyWanted > 0.5f)
					{
						m_IdleReadyTime = UnityEngine.Random.Range(1.0f, 3.0f);
						m_IdleReadyWanted = UnityEngine.Random.Range(0.0f, 0.45f);
					}
					else 
					{
						m_IdleReadyTime = UnityEngine.Random.Range(3.0f, 7.0f);
						m_IdleReadyWanted = UnityEngine.Random.Range(0.55f, 1.0f);
					}
				}

                wantedIdleReady = m_IdleReadyWanted;
			}
			else
			{
                wantedIdleReady = 0.0f;
			}

			m_IdleReady += (wantedIdleReady - m_IdleReady) * 0.08f;
			SetAnimatorIdleReady(m_IdleReady);
	}
		
        /// <summary>
        /// An active sprint adds SprintSpeedBonus until SprintMaxTime has passed, then stops and
        /// restarts the cooldown clock. Otherwise a request above 1.05 starts one once the cooldown
        /// has passed, and the speed stays capped at 1.
        /// </summary>
        private void ManageSprint(ref float wantedSpeed)
        {
            if (m_Sprint)
            {
                if ((Time.time - m_SprintTimer) > Avatar.Stats.SprintMaxTime)
                {
                    m_Sprint = false;
                    m_SprintTimer = Time.time;
                }
                else
                {
                    wantedSpeed += Avatar.Stats.SprintSpeedBonus;
                }
            }
            else
            {
                if (wantedSpeed > 1.05f)
                {
                    if ((Time.time - m_SprintTimer > Avatar.Stats.SprintCooldownTime) && m_CanSprint)
                    {
                        m_Sprint = true;
                        if (!c_ContinuousSprint)
                        {
                            m_CanSprint = false;
                        }
                        else
                        {
                            m_CanSprint = true;
                        }
                        m_SprintTimer = Time.time;
                    }
                }
                else
                {
                    m_CanSprint = true;
                }

                wantedSpeed = Mathf.Min(wantedSpeed, 1.0f);
            }
        }

		/// <summary>
		/// Example: acceleration 5 at 0.02 s gives a step of 0.1. A Normal move from 0.8 to 0.75
		/// snaps straight there, while 0.8 to 0.5 decelerates; speed-ups for Normal moves always
		/// snap. Other move types accelerate or decelerate step by step.
		/// </summary>
		private void ManageAccelAndDecel(ref float wantedSpeed, EMoveType moveType)
		{
			float acceleration = Avatar.Acceleration;

			// Direct speed for normal move
            if (moveType == EMoveType.Normal && m_RunningSpeed - wantedSpeed < acceleration * Time.deltaTime)
			{
				m_RunningSpeed = wantedSpeed;
				SetAnimatorRunningSpeed(m_RunningSpeed);
			}
			else if (m_RunningSpeed < wantedSpeed)
			{
				Accel(acceleration, wantedSpeed, moveType);
			}
			else
			{
				Deccel(acceleration, 0.0f, moveType);
			}
		}
		
		/// <summary>
		/// Example: 0.65 becomes (0.65-0.3)/0.7 = 0.5, and anything at or below 0.3 becomes 0.
		/// </summary>
		private float GetRunningSpeedForBlendTree(float runningSpeed)
		{
			runningSpeed -= c_MoveThreshold;
			runningSpeed /= (1 - c_MoveThreshold);
			runningSpeed = Mathf.Max(runningSpeed, 0.0f);
			return runningSpeed;
		}
		#endregion
		
		#region Animator Management
		/// <summary>
		/// Logs every request but writes the integer parameter only when the state changes, so
		/// repeated per-frame calls do not retrigger it.
		/// </summary>
		public override void SetAnimatorState(EAnimatorState state)
		{
            Logger.Log("Animation", Avatar.GameObject.name + " - Avatar::SetAnimatorState: " + state);
			if (m_CurrentAnimatorState != state)
			{
				m_CurrentAnimatorState = state;
				m_Animator.SetInteger(c_Animator_StateVar, (int)m_CurrentAnimatorState);
			}
		}
		
		/// <summary>
		/// Counts as running once the animator's blend speed exceeds 0.5.
		/// </summary>
		private bool IsAnimatorRunning()
		{
			return m_Animator.GetFloat(c_Animator_RunningSpeedVar) > 0.5f;
		}
		
		private void SetAnimatorRunningSpeed(float runningSpeed)
		{
			m_Animator.SetFloat(c_Animator_RunningSpeedVar, runningSpeed);
		}
		
		private void SetAnimatorTurnBack(bool turnBack)
		{
			m_Animator.SetBool(c_Animator_TurnBackVar, turnBack);
		}
		
		private void SetAnimatorHasBall(bool hasBall)
		{
			m_Animator.SetBool(c_Animator_HasBallVar, hasBall);
		}
		
		private void SetAnimatorShootType(EShootType shootType)
		{
			m_Animator.SetInteger(c_Animator_ShootTypeVar, (int)shootType);
		}
		
		private void SetAnimatorStrafe(EMoveType moveType)
		{
			if(moveType == EMoveType.StrafeLeft)
			{
				m_Animator.SetInteger(c_Animator_StrafeVar, -1);
			}
			else if(moveType == EMoveType.StrafeRight)
			{
				m_Animator.SetInteger(c_Animator_StrafeVar, 1);
			}
			else
			{
				m_Animator.SetInteger(c_Animator_StrafeVar, 0);
			}
		}
		
        private void SetAnimatorIdleType(EIdleType idleType)
        {
            m_Animator.SetInteger(c_Animator_IdleTypeVar, (int)idleType);
        }

		/// <summary>
		/// These predicates read animator float curves and treat 0.05 or more as raised.
		/// </summary>
		private bool IsAnimatorSlowMotion()
		{
			return m_Animator.GetFloat(c_Animator_SlowMotionVar) >= 0.05f;
		}

        private bool IsAnimatorShooted()
        {
            return m_Animator.GetFloat(c_Animator_ShootedVar) >= 0.05f;
        }

        private bool IsAnimatorPassed()
        {
            return m_Animator.GetFloat(c_Animator_PassedVar) >= 0.05f;
        }

        private bool IsAnimatorCentered()
        {
            return m_Animator.GetFloat(c_Animator_CenteredVar) >= 0.05f;
        }

		private bool IsAnimatorBallControlled()
		{
			return m_Animator.GetFloat(c_Animator_BallControlledVar) >= 0.05f;
		}
		
		private bool IsAnimatorProjectable()
		{
			return m_Animator.GetFloat(c_Animator_ProjectableVar) >= 0.05f;
		}
		
		private void SetAnimatorBallDirectionY(float ballDirectionY)
		{
			m_Animator.SetFloat(c_Animator_BallDirectionYVar, ballDirectionY);
		}

        private void SetAnimatorBallDirectionZ(float ballDirectionZ)
        {
            m_Animator.SetFloat(c_Animator_BallDirectionZVar, ballDirectionZ);
        }

		private void SetAnimatorMarkTheFoul(bool markTheFoul)
		{
			m_Animator.SetBool(c_Animator_MarkTheFoulVar, markTheFoul);
		}

		private void SetAnimatorIdleReady(float idleReady)
		{
			m_Animator.SetFloat(c_Animator_IdleReadyVar, idleReady);
		}

		private void SetAnimatorFallDirection(int fallDirection)
		{
			m_Animator.SetInteger(c_Animator_FallDirectionVar, fallDirection);
		}

		private void SetControlType(EInterceptionType interceptionType)
		{
			m_Animator.SetInteger(c_Animator_ControlTypeVar, (int)interceptionType);
        }
        #endregion

		#region Init
		/// <summary>
		/// Also links the state parameter to a previous-state parameter, and starts the animator
		/// from state None rather than Idle.
		/// </summary>
		private void InitMecanim()
		{
			m_Animator  = Avatar.Animator;
			
			m_RunningSpeed = 0.0f;
			m_TurnBack = false;

			Avatar.Height = c_Height;

            m_Animator.SetStateReference("animatorState", "animatorPreviousState");

			SetAnimatorRunningSpeed(0.0f);
			SetAnimatorState(EAnimatorState.None);
			SetAnimatorTurnBack(false);
			SetAnimatorHasBall(false);
		}
		
		/// <summary>
		/// Caches both goals and the flat direction from own goal to opponent goal. ResetGoal calls
		/// this again after the base reset.
		/// </summary>
		private void InitGoal()
		{
			m_OpponentGoal = Avatar.Team.OpponentGoal;
			m_OwnGoal = Avatar.Team.OwnGoal;

			m_GoalForwardDir = (new Vector3(m_OpponentGoal.Position.x, 0.0f, m_OpponentGoal.Position.z) -
				new Vector3(m_OwnGoal.Position.x, 0.0f, m_OwnGoal.Position.z)).NormalizedSafe();
			m_GoalLeftDir = Vector3.Cross(Vector3.up, m_GoalForwardDir).NormalizedSafe();

			Scene.CheckAssertion(c_MoveThreshold != 1.0f, "c_MoveThreshold equals 1.0f, this will highly risk a 'divide by 0' exception");
		}
		
		/// <summary>
		/// Every child of the SpecialSkills node starts inactive; nothing happens when the node is
		/// absent.
		/// </summary>
		private void InitSpecialSkills()
		{
			Transform specialSkills = Finder.FindTransform(Avatar.Transform, "SpecialSkills");
			if(specialSkills != null)
			{
				foreach(Transform specialSkill in specialSkills)
				{
					specialSkill.gameObject.SetActive(false);
				}
			}
		}
		
		/// <summary>
		/// Every child of the Dribbles node starts inactive; nothing happens when the node is
		/// absent.
		/// </summary>
		private void InitDribbles()
		{
			Transform dribbles = Finder.FindTransform(Avatar.Transform, "Dribbles");
			if(dribbles != null)
			{
				foreach(Transform dribble in dribbles)
				{
					dribble.gameObject.SetActive(false);
				}
			}
		}
		#endregion

		#region Misc
		/// <summary>
		/// These read the rig dummies found in the constructor and assume they exist.
		/// </summary>
		public override Vector3 CatchPosition      { get { return c_DummyBallConstraint.position; } }
		public override Vector3 LeftHandPosition   { get { return c_LeftHandDummy.position; } }
		public override Vector3 RightHandPosition  { get { return c_RightHandDummy.position; } }

		public override EAnimatorState AnimatorState  { get { return m_CurrentAnimatorState; } }

        public override bool CanMarkTheFoul { get { return m_CanMarkTheFoul; } set { m_CanMarkTheFoul = value; } }
		#endregion
	}
}
