/*
 * Drives one player avatar by translating controller requests (move, control the ball, pass,
 * tackle, fall, mark a foul, vanish) into Mecanim parameters, and by reading animator tags,
 * normalized times and curve values back to decide when each controller state may end. An external
 * state controller calls the OnControllerState* methods with a state id, and the switches there
 * dispatch to private EnterIn*, Update*, ShouldExit* and ExitFrom* helpers that share a set of
 * private flags for turn-back, ball possession, control, pass type and sprint timing. Position and
 * rotation come from root motion in OnAnimatorMove, while Move and the Accel/Deccel helpers only
 * steer the runningSpeed blend parameter. A pass spans two avatars: the sender's Passed calls the
 * receiver's AskedForPass, which fills in flight time, receiver point and ball point. The
 * constructor must hash every parameter name before InitMecanim writes to the animator.
 */
using System.Collections.Generic;
using System;
using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Debug;
using MelvoNia;
using PassToTen.Ai.Avatar;
using PassToTen.Field;
using PassToTen.Ball;
using UnityEngine;
using XInputDotNetPure;

namespace PassToTen.Avatar
{
	/// <summary>
	/// Animation-backed avatar component; the nested Builder is the factory that creates one per
	/// Avatar, and every animator access goes through the Mecanimator taken from that avatar.
	/// </summary>
	public class AvatarComponentStandard : AAvatarComponentBase<AvatarComponentStandard>
	{
		/// <summary>
		/// Shared threshold on the normalized speed scale: stick input at or below it does not
		/// start the move branch, running speed at or below it snaps to idle, and it is the zero
		/// point when remapping speed for the blend tree.
		/// </summary>
		private const float c_MoveThreshold		  = 0.3f;
		/// <summary>
		/// Dot product limit for a turn-back: the move direction must point more than about 134
		/// degrees away from the avatar's forward.
		/// </summary>
		private const float c_TurnBackThreshold	      = -0.7f;

		/// <summary>
		/// Animator layer indices: layer 0 carries locomotion and actions, layer 1 carries the
		/// left-arm foul-marking overlay whose weight UpdateMarkTheFoul drives.
		/// </summary>
		private const int c_AnimatorDefaultLayer     = 0;
		private const int c_AnimatorLeftArmLayer     = 1;

		private const float c_ShootRotateAngleMax	   = 90f * Mathf.Deg2Rad;
		private const float c_PassDirAngle		   = 10f;
		/// <summary>
		/// Copied into Avatar.Height by InitMecanim.
		/// </summary>
		private const float c_Height			   = 1.195f;

		/// <summary>
		/// Turn rates in radians per second; OrientTo multiplies them by Time.deltaTime and the
		/// avatar's move easiness before handing them to Orient.
		/// </summary>
		private const float c_RotationSpeedWithoutBall = 360f * Mathf.Deg2Rad;
		private const float c_RotationSpeedWithBall    = 540f * Mathf.Deg2Rad;
		/// <summary>
		/// Below c_MaxInstantSpeed * c_RotationSpeedBonusEnd (4.9 units per second) Orient adds up
		/// to c_RotationSpeedBonusFactor (50%) extra turn speed, scaled linearly down to nothing at
		/// 4.9.
		/// </summary>
		private const float c_MaxInstantSpeed          = 9.8f;
		private const float c_RotationSpeedBonusEnd    = 0.5f;
		private const float c_RotationSpeedBonusFactor = 0.5f;

		/// <summary>
		/// Arrival-time windows in seconds: a ball that will reach the avatar within the matching
		/// window triggers the matching control or one-touch animation; AirPassed also uses them as
		/// minimum flight times.
		/// </summary>
		private const float c_NormalControlTime		= 0.4f;
		public const float c_HeadControlTime			= 0.33f;
		public const float c_LowVolleyControlTime		= 0.36f;
		public const float c_HighVolleyControlTime		= 0.5f;

		/// <summary>
		/// Seconds the foul-marking arm pose is held before UpdateMarkTheFoul clears it.
		/// </summary>
		private const float c_MarkTheFoulTime = 1.5f;

		/// <summary>
		/// 0.2 seconds of look-ahead used by GroundPassed to predict where a moving receiver will
		/// be.
		/// </summary>
		private const float c_PassMinTime			= 0.2f;
		/// <summary>
		/// Minimum dot product (about 37 degrees) between the avatar's forward and the pass target
		/// for PreparePass to count the receiver as visible.
		/// </summary>
		private const float c_PassAngleTolerance	= 0.8f;

		/// <summary>
		/// Ball heights used by AirPassed; the team check picks between the pairs even though their
		/// values are currently equal.
		/// </summary>
		private const float c_NormalHeadHeight			= 1.5f;
		private const float c_PinkGangHeadHeight		= 1.5f;
		private const float c_NormalHighVolleyHeight    = 1.2f;
		private const float c_PinkGangHighVolleyHeight  = 1.2f;

		/// <summary>
		/// Cached copy of the animatorState integer; it starts at Count so the first
		/// SetAnimatorState call always writes to the animator.
		/// </summary>
		private EAnimatorState m_CurrentAnimatorState = EAnimatorState.Count;
		/// <summary>
		/// Cleared on every state enter; IsReadyToMove reads it.
		/// </summary>
		private bool m_CancelLastOperation = false;

		/// <summary>
		/// Real-time stamp of the last DropBall; -1 means the catch cooldown has already expired at
		/// startup.
		/// </summary>
		private float m_LastDropTime = -1f;

		private JalbeVio.Anim.Mecanimator m_Animator;

		/// <summary>
		/// Root-motion speed in units per second, measured in OnAnimatorMove and returned by
		/// ComputeSpeed.
		/// </summary>
		private float m_InstantSpeed;
		/// <summary>
		/// Speed on the normalized scale that feeds the runningSpeed blend parameter; Accel keeps
		/// it between 0 and the target, Deccel between its minimum and 1, and it is sent negated
		/// for backwalk.
		/// </summary>
		private float m_RunningSpeed;
		/// <summary>
		/// Set when a turn-back animation is triggered and held until UpdateMove sees that
		/// animation past 70%; while it is set, idle, pass, tackle, dribble and orientation are
		/// blocked.
		/// </summary>
		private bool m_TurnBack;
		/// <summary>
		/// Latches whether the avatar held the ball at any point during PreparePass, so losing it
		/// mid-preparation ends that state.
		/// </summary>
		private bool m_HadTheBall;
		private bool m_HasTheBall;
		private bool m_IsTackling;
		private bool m_IsDribbling;

		/// <summary>
		/// Receiver picked in PreparePass; it is reset on entering PreparePass and handed out by
		/// Passed.
		/// </summary>
		private IAvatar m_PassDestination;
		private float m_PassGaugePercent;
		private EPassType m_PassType;
		/// <summary>
		/// Set by PassControlBall when the incoming ball is to be played first time; it forces an
		/// air pass and direction filtering in PreparePass and is cleared when the Pass state
		/// starts.
		/// </summary>
		private bool m_ShootPassed;
		private EShootType m_ShootType;

		/// <summary>
		/// Sprint state: m_SprintTimer holds the Time.time when the current sprint started or the
		/// last one ended, and ManageSprint compares it with SprintMaxTime or SprintCooldownTime.
		/// </summary>
		private bool m_Sprint;
		private float m_SprintTimer;
		private bool c_ContinuousSprint = true;

		/// <summary>
		/// ControlBall state flags: m_IsControlled means control is done, m_HasControlled latches
		/// that the ControlBall animation was reached, m_CancelControlPass is set by
		/// MissControlPass; EnterInControlBall clears all three.
		/// </summary>
		private bool m_IsControlled;
		private bool m_HasControlled;
		private bool m_CancelControlPass;
		private bool m_IsMarkingTheFoul;
		private float m_TimeFromMarkingTheFoul;

		/// <summary>
		/// Idle-readiness blend: m_IdleReady eases toward m_IdleReadyWanted, which ManageIdle
		/// re-rolls each time m_IdleReadyTimer passes m_IdleReadyTime.
		/// </summary>
		private float m_IdleReady;
		private float m_IdleReadyTime;
		private float m_IdleReadyTimer;
		private float m_IdleReadyWanted;

		private bool m_IsPaused;

		/// <summary>
		/// Hashed animator parameter ids; the -1 initialisers are replaced in the constructor
		/// before any setter runs.
		/// </summary>
		private readonly int c_Animator_StateVar             = -1;
		private readonly int c_Animator_RunningSpeedVar      = -1;
		private readonly int c_Animator_TurnBackVar          = -1;
		private readonly int c_Animator_HasBallVar           = -1;
		private readonly int c_Animator_SlowMotionVar        = -1;
		private readonly int c_Animator_ShootedVar           = -1;
		private readonly int c_Animator_PassedVar            = -1;
		private readonly int c_Animator_CenteredVar          = -1;
		private readonly int c_Animator_ShootTypeVar         = -1;
		private readonly int c_Animator_StrafeVar            = -1;
		private readonly int c_Animator_BallControlledVar    = -1;
		private readonly int c_Animator_BallDirectionYVar    = -1;
		private readonly int c_Animator_BallDirectionZVar    = -1;
		private readonly int c_Animator_IdleTypeVar          = -1;
		private readonly int c_Animator_MarkTheFoulVar       = -1;
		private readonly int c_Animator_FallDirectionVar     = -1;
		private readonly int c_Animator_ProjectableVar       = -1;
		private readonly int c_Animator_ControlTypeVar       = -1;
		private readonly int c_Animator_IdleReadyVar         = -1;

		private MelvoNia.HumanControllerFader m_HumanControllerFader;

		/// <summary>
		/// Bones and parts looked up by name in the constructor; each stays null when not found,
		/// and only the renderer and collider uses check for that.
		/// </summary>
		private readonly Transform c_DummyBallConstraint   = null;
		private readonly Transform c_LeftHandDummy         = null;
		private readonly Transform c_RightHandDummy        = null;

		private readonly Renderer  c_BodyRenderer          = null;
		private readonly Renderer  c_HeadRenderer          = null;
		private readonly Renderer  c_HairRenderer          = null;

		private readonly Collider c_ColliderOnBody         = null;

		private bool m_CanSprint = true;
		private bool m_CanMarkTheFoul = true;

		/// <summary>
		/// Field box as (min, max) pairs in world X and Z, taken from the field's 2D bounds, where
		/// the bound's y maps to world z.
		/// </summary>
		private Vector2 m_FieldLimitX = Vector2.zero;
		private Vector2 m_FieldLimitZ = Vector2.zero;

		/// <summary>
		/// Factory that lets the avatar framework create this component without knowing its
		/// concrete type.
		/// </summary>
		public class Builder : AAvatarComponentBase<AvatarComponentStandard>.Builder
		{
			public Builder() {}

			public override AAvatarComponentBase<AvatarComponentStandard> Build(Avatar avatar)
			{
				return new AvatarComponentStandard(avatar);
			}
		}

		/// <summary>
		/// Wires the component to its avatar: finds bones and parts, hashes the animator parameter
		/// names, then runs InitMecanim, which needs those hashes for its setter calls, hides
		/// special-skill and dribble children, finds the controller fader and caches the field
		/// bounds.
		/// </summary>
		public AvatarComponentStandard(Avatar avatar)
			:	base(avatar)
		{

			m_Animator	= avatar.Animator;

			m_Animator.IsValid("Mecanimator");

			// Bone used as the ball attach point by CatchBallInto and CatchPosition, plus the
			// finger bones exposed as hand positions.
			c_DummyBallConstraint	= JalbeVio.Finder.FindTransform(this.Avatar.Transform, "Ball_Node_Rotate", false);
			c_LeftHandDummy			= JalbeVio.Finder.FindTransform(this.Avatar.Transform, "BipedMan L Finger21", false);
			c_RightHandDummy		= JalbeVio.Finder.FindTransform(this.Avatar.Transform, "BipedMan R Finger21", false);

			Transform bodyTransform =  JalbeVio.Finder.FindTransform(this.Avatar.Transform, "Man_Body", false);
			if (bodyTransform != null)
			{
				c_ColliderOnBody	= bodyTransform.collider;				
				c_BodyRenderer		= bodyTransform.renderer;
			}

			Transform headTransform =  JalbeVio.Finder.FindTransform(this.Avatar.Transform, "Man_Head", false);
			if (headTransform != null)
			{
				c_HeadRenderer = headTransform.renderer;
			}

			Transform hairTransform =  JalbeVio.Finder.FindTransform(this.Avatar.Transform, "Man_Hair", false);
			if (hairTransform != null)
			{
				c_HairRenderer = hairTransform.renderer;
			}

			// The hash for each parameter name must match the animator controller's own parameter
			// name; a renamed parameter makes the matching setter write to a parameter that does
			// not exist.
			c_Animator_StateVar				= JalbeVio.Anim.Mecanimator.StringToHash("animatorState");
			c_Animator_RunningSpeedVar		= JalbeVio.Anim.Mecanimator.StringToHash("runningSpeed");
			c_Animator_TurnBackVar			= JalbeVio.Anim.Mecanimator.StringToHash("turnBack");
			c_Animator_HasBallVar			= JalbeVio.Anim.Mecanimator.StringToHash("hasTheBall");
			c_Animator_SlowMotionVar		= JalbeVio.Anim.Mecanimator.StringToHash("slowMotion");
			c_Animator_ShootedVar			= JalbeVio.Anim.Mecanimator.StringToHash("shooted");
			c_Animator_PassedVar			= JalbeVio.Anim.Mecanimator.StringToHash("passed");
			c_Animator_CenteredVar			= JalbeVio.Anim.Mecanimator.StringToHash("centered");
			c_Animator_ShootTypeVar			= JalbeVio.Anim.Mecanimator.StringToHash("shootType");
			c_Animator_StrafeVar			= JalbeVio.Anim.Mecanimator.StringToHash("strafe");
			c_Animator_BallControlledVar    = JalbeVio.Anim.Mecanimator.StringToHash("ballControlled");
			c_Animator_BallDirectionZVar    = JalbeVio.Anim.Mecanimator.StringToHash("ballDirectionZ");
			c_Animator_BallDirectionYVar    = JalbeVio.Anim.Mecanimator.StringToHash("ballDirectionY");
			c_Animator_IdleTypeVar			= JalbeVio.Anim.Mecanimator.StringToHash("idleType");
			c_Animator_MarkTheFoulVar		= JalbeVio.Anim.Mecanimator.StringToHash("markTheFoul");
			c_Animator_FallDirectionVar		= JalbeVio.Anim.Mecanimator.StringToHash("fallDirection");
			c_Animator_ProjectableVar		= JalbeVio.Anim.Mecanimator.StringToHash("projectable");
			c_Animator_ControlTypeVar		= JalbeVio.Anim.Mecanimator.StringToHash("controlType");
			c_Animator_IdleReadyVar			= JalbeVio.Anim.Mecanimator.StringToHash("idleReady");

			InitMecanim ();

			InitSpecialSkills ();

			InitDribbles ();

			// Searches child objects for the fader that SelectPlayer and SetControllerColor drive.
			m_HumanControllerFader = (this.Avatar as Component).gameObject.GetComponentInChildren<MelvoNia.HumanControllerFader>();
			m_HumanControllerFader.IsValid("HumanControllerFader");

			var field = this.Avatar.DataTable.Field;

			m_FieldLimitX = new Vector2 (field.BottomLeftBound.x, field.TopRightBound.x);
			m_FieldLimitZ = new Vector2 (field.BottomLeftBound.y, field.TopRightBound.y);
		}

		#region Unity Callbacks

		/// <summary>
		/// Applies root motion by hand: the animator's root position and rotation are copied to the
		/// transform, then the frame's displacement is turned into m_InstantSpeed.
		/// </summary>
		public override void OnAnimatorMove()
        {
			var pos = m_Animator.RootPosition;

			// Each bound is scaled by 1.1 on X and 1.3 on Z; with bounds of -50 and 50 on X the
			// avatar may move between -55 and 55, so it can stand a little beyond what IsInField
			// accepts.
			pos.x = Mathf.Clamp(pos.x, m_FieldLimitX.x*1.1f, m_FieldLimitX.y * 1.1f);
			pos.z = Mathf.Clamp(pos.z, m_FieldLimitZ.x*1.3f, m_FieldLimitZ.y * 1.3f);

			this.Avatar.Transform.position = pos; 

			this.Avatar.Transform.rotation = m_Animator.RootRotation;

			// Uses the unclamped animator delta, so a clamped avatar pushing against the limit
			// still reports its animation speed.
			m_InstantSpeed = m_Animator.DeltaPosition.magnitude / Time.deltaTime;
        }

		#endregion

		#region AvatarComponent

		/// <summary>
		/// Runs once as a controller state starts; m_CancelLastOperation is cleared first so
		/// nothing from the previous state carries over.
		/// </summary>
		public override void OnControllerStateEnter(int stateIdentifier)
		{
			m_CancelLastOperation = false;

			switch ((AvatarDirector.EStatesId)stateIdentifier)
			{
				case AvatarDirector.EStatesId.Idle:				
					EnterInIdle();
					break;
				case AvatarDirector.EStatesId.Move:
					EnterInMove();
					break;
				case AvatarDirector.EStatesId.PreparePass:				
					EnterInPreparePass();
					break;
				case AvatarDirector.EStatesId.Pass:
					EnterInPass();
					break;
				case AvatarDirector.EStatesId.FinishPass:					
					EnterInFinishPass();					
					break;
				case AvatarDirector.EStatesId.Tackle:
					EnterInTackle();
					break;

				case AvatarDirector.EStatesId.Dribble:
					m_IsDribbling = true;
					break;
				case AvatarDirector.EStatesId.FallOnContact:
					EnterInFallOnContact();
					break;
				case AvatarDirector.EStatesId.PrepareSpecialSkill:
					EnterInPrepareSpecialSkill();
					break;
				case AvatarDirector.EStatesId.SpecialSkill:
					EnterInSpecialSkill();
					break;
				case AvatarDirector.EStatesId.FinishSpecialSkill:					
					EnterInFinishSpecialSkill();					
					break;
				case AvatarDirector.EStatesId.ControlBall:
					EnterInControlBall ();
					break;
			} 
		}

		/// <summary>
		/// Cleanup for states that changed shared data: PrepareShoot restores animation speed,
		/// Tackle and Dribble drop their flags, ControlBall clears m_IsControlled, Vanish restores
		/// gravity and shadows.
		/// </summary>
		public override void OnControllerStateExit(int stateIdentifier)
		{            
			switch ((AvatarDirector.EStatesId)stateIdentifier)
			{
				case AvatarDirector.EStatesId.PrepareShoot:
					m_Animator.AnimSpeed = 1f;
					break;
				case AvatarDirector.EStatesId.Tackle:
					m_IsTackling = false;
					break;
				case AvatarDirector.EStatesId.Dribble:
					m_IsDribbling = false;			
					break;
				case AvatarDirector.EStatesId.ControlBall:			
					ExitFromControlBall ();		
					break;				
				case AvatarDirector.EStatesId.Vanish:
					ExitFromVanish();
					break;
				case AvatarDirector.EStatesId.FinishPass:					
					ExitFromFinishPass();					
					break;
			}
		}

		/// <summary>
		/// Polled by the controller to ask whether the current state may end.
		/// </summary>
		public override bool ControllerShouldExitState(int stateIdentifier)
		{
			bool shouldExitState = true;

			switch ((AvatarDirector.EStatesId)stateIdentifier)
			{
				// Idle and Move never end on their own request; Vanish, Stun and Curtsy likewise
				// answer false, so the controller must leave them by other means; states not
				// listed may end at once.
				case AvatarDirector.EStatesId.Idle:
					shouldExitState = false;
					break;
				case AvatarDirector.EStatesId.Move:
					shouldExitState = false;
					break;
				case AvatarDirector.EStatesId.PreparePass:
					shouldExitState &= ShouldExitPreparePass();
					break;
				case AvatarDirector.EStatesId.Pass:
					shouldExitState &= ShouldExitPass();
					break;
				case AvatarDirector.EStatesId.FinishPass:					
					shouldExitState &= ShouldExitFinishPass();					
					break;
				case AvatarDirector.EStatesId.Tackle:
					shouldExitState &= ShouldExitTackle();
					break;				
				case AvatarDirector.EStatesId.FallOnContact:
					shouldExitState &= ShouldExitFallOnContact();
					break;
				case AvatarDirector.EStatesId.ControlBall:
					shouldExitState &= ShouldExitControlBall();
					break;
				case AvatarDirector.EStatesId.Vanish:
					shouldExitState &= ShouldExitVanish();
					break;
				case AvatarDirector.EStatesId.Stun:
					shouldExitState &= ShouldExitStun();
					break;
				case AvatarDirector.EStatesId.Curtsy:
					shouldExitState &= ShouldExitCurtsy();
					break;
				default:
					shouldExitState = true;
					break;
			}

			return shouldExitState;
		}

		/// <summary>
		/// Per-frame work for the current state; foul marking runs first on every frame whatever
		/// the state, since the arm overlay can play over any state.
		/// </summary>
		public override void OnControllerStateUpdate(int stateIdentifier)
		{       
			UpdateMarkTheFoul ();

			switch ((AvatarDirector.EStatesId)stateIdentifier)
			{
				case AvatarDirector.EStatesId.Idle:	
					UpdateIdle();									
					break;
				case AvatarDirector.EStatesId.Move:	
					UpdateMove();			
					break;						
				case AvatarDirector.EStatesId.PreparePass:
					UpdatePreparePass();
					break;
				case AvatarDirector.EStatesId.Pass:
					UpdatePass();
					break;
				case AvatarDirector.EStatesId.ControlBall:
					UpdateControlBall ();
					break;
			} 			
		}

		public override void OnControllerStateFixedUpdate(int stateIdentifier)
		{
			base.OnControllerStateFixedUpdate(stateIdentifier);
		}
		
		/// <summary>
		/// Returns the animator to standing idle with no turn-back, no ball and the Normal shoot
		/// type; m_HasTheBall and the team's ball holder are left as they are.
		/// </summary>
		public override void Reset()
		{
			m_RunningSpeed			= 0f;
			m_TurnBack				= false;

			SetAnimatorRunningSpeed(0f);
			SetAnimatorState(EAnimatorState.Idle);
			SetAnimatorTurnBack(false);
			SetAnimatorHasBall(false);
			SetAnimatorShootType(EShootType.Normal);
		}

		public override void CancelAllActions()
		{
		}

		/// <summary>
		/// Idle is refused while a turn-back is still playing.
		/// </summary>
		public override bool IsReadyToIdle()
		{
			bool ready = true;

			ready &= !m_TurnBack;

			return ready;
		}

		public override void Idle()
		{
			m_TurnBack  = false;

			SetAnimatorTurnBack(m_TurnBack);
		}

		/// <summary>
		/// Marks the avatar as no longer moving or preparing a shot for the debug display.
		/// </summary>
		private void EnterInIdle()
		{
			SetAnimatorIdleType(EIdleType.Normal);

			this.Avatar.DebugAvatar(EAvatarCapacity.Move, false);
			this.Avatar.DebugAvatar(EAvatarCapacity.PrepareShoot, false);
		}

		/// <summary>
		/// Brings the avatar to rest: running speed decays quickly toward 0, and once at or below
		/// 0.3 it snaps to 0 and the animator state becomes Idle.
		/// </summary>
		private void UpdateIdle()
		{
			// A negative blend value means the avatar was walking backwards, so the backwalk mode
			// keeps the parameter's sign while it decays.
			if (m_Animator.GetFloat(c_Animator_RunningSpeedVar) < 0f)
			{
				DeccelInTime(0f, 0.1f, EMoveType.Backwalk);
			}
			else
			{
				DeccelInTime(0f, 0.1f, EMoveType.NormalWithoutTurnBack);
			}

			if (m_RunningSpeed <= c_MoveThreshold)
			{
				m_RunningSpeed = 0f;

				SetAnimatorRunningSpeed(m_RunningSpeed);
				SetAnimatorState(EAnimatorState.Idle);
			}

			ManageIdle ();
		}

		public override bool IsReadyToMove()
		{
			bool ready = true;

			ready |= m_CancelLastOperation;

			return ready;
		}

		/// <summary>
		/// True while the flag is set or while the animator is still in a TurnBack-tagged state
		/// after the flag was cleared.
		/// </summary>
		public override bool IsTurningBack()
		{
			if (!m_TurnBack)
			{
				return m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer).IsTag("TurnBack");
			}
			return true;
		}

		/// <summary>
		/// Strict test against the unscaled field box, so a position exactly on a bound counts as
		/// outside.
		/// </summary>
		public override bool IsInField()
		{
			if (this.Avatar.Transform.position.x > m_FieldLimitX.x)
			{
				if (this.Avatar.Transform.position.x < m_FieldLimitX.y)
				{
					if (this.Avatar.Transform.position.z > m_FieldLimitZ.x)
					{
						if (this.Avatar.Transform.position.z < m_FieldLimitZ.y)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Turns a stick vector into animation: it works out a target speed, sets the move
		/// animation and blend speed when that target exceeds 0.3, triggers a turn-back when
		/// needed, then turns toward the direction and updates the idle blend.
		/// </summary>
		public override void Move(Vector3 direction, EMoveType moveType)
		{
			// Input magnitude is capped at 1.4; a full diagonal input of (1, 1) with magnitude
			// 1.414 becomes 1.4.
			float moveNormalized = Mathf.Clamp(direction.magnitude, 0f, 1.4f);			

			// Sprint may add its bonus or cap the value before the stat factors apply.
			ManageSprint (ref moveNormalized);

			// Multiplication binds first, so the factor is MoveEasiness * MoveEasinessCoef minus
			// MoveMalus; with 1, 1 and 0.2 an input of 1.0 becomes 0.8.
			moveNormalized *= this.Avatar.Stats.MoveEasiness * this.Avatar.MoveEasinessCoef - this.Avatar.MoveMalus;

			// The ball holder loses a fraction of speed; with BallHolderSpeedMalus 0.25, 0.8
			// becomes 0.6.
			if (m_HasTheBall)
			{
				moveNormalized -= this.Avatar.Stats.BallHolderSpeedMalus * moveNormalized;
			}

			// Direction is normalized after the speed was read from its magnitude, so
			// ShouldTurnBack and orientation see a unit vector.
			direction = direction.NormalizedSafe();

			// The move malus also slows animation playback, so a malus of 0.2 plays every clip at
			// 80% speed.
			m_Animator.AnimSpeed = 1f - this.Avatar.MoveMalus;

			// Strafe input only sets the strafe parameter; the direction itself is left unchanged.
			SetAnimatorStrafe(moveType);

			switch (moveType)
			{
				//Strafing is not allowed.
				case EMoveType.StrafeLeft:
				case EMoveType.StrafeRight:
					// Not taken into account
					break;
				// Backwalk faces the avatar away from the input so that the backwards clip, driven
				// by a negative blend value, moves it along the input.
				case EMoveType.Backwalk:
					direction = -direction;
					break;
				case EMoveType.NormalWithoutTurnBack:				
					break;
			}

			// At or below 0.3 the move animation, turn-back and running speed are not touched
			// here, but the avatar still turns toward the input.
			if (moveNormalized > c_MoveThreshold)
			{
				// A turn-back is only considered for plain moves started from Idle, Move or
				// Tackle, and only when CouldTurnBack and ShouldTurnBack both agree.
				if (moveType == EMoveType.Normal)
				{
					if(m_CurrentAnimatorState == EAnimatorState.Idle ||
					   m_CurrentAnimatorState == EAnimatorState.Move ||
					   m_CurrentAnimatorState == EAnimatorState.Tackle)
					{
						if (CouldTurnBack () && ShouldTurnBack (direction)) 
						{
							SetAnimatorTurnBack (true);
							m_TurnBack = true;
						}
					}
				}

				// The remapped speed is what the blend tree and the accel/decel logic work with,
				// so 0.3 input means 0 and 1.0 input means 1.
				SetAnimatorState(EAnimatorState.Move);								
				moveNormalized = GetRunningSpeedForBlendTree(moveNormalized);			
				ManageAccelAndDecel(ref moveNormalized, moveType);				
			}

			// Orientation runs for every input, including weak ones, unless CanOrient forbids it.
			OrientTo (direction);

			ManageIdle();
		}

		/// <summary>
		/// A turn-back may start only when none is running, the avatar is not a goalkeeper, layer 0
		/// is not blending, and the current state carries one of the run, idle or tackle tags.
		/// </summary>
		public bool CouldTurnBack()
		{
			if (m_TurnBack)
			{
				return false;
			}

			if (this.Avatar.Post == EPost.Goalkeeper)
			{
				return false;
			}

			if (m_Animator.IsInTransition (c_AnimatorDefaultLayer))
			{
				return false;
			}

			AnimatorStateInfo stateInfo = m_Animator.GetCurrentAnimatorStateInfo (c_AnimatorDefaultLayer);

			bool canDo = false;
			canDo |= stateInfo.IsTag ("Run");
			canDo |= stateInfo.IsTag ("Idle");
			canDo |= stateInfo.IsTag ("IdleHand");
			canDo |= stateInfo.IsTag ("RunWithBall");
			canDo |= stateInfo.IsTag ("RunWithBallHand");
		
			canDo |= stateInfo.IsTag ("Tackle");

			return canDo;
		}

		/// <summary>
		/// With unit vectors, a move aimed straight behind gives a dot of -1 and triggers, while
		/// one at 120 degrees gives -0.5 and does not.
		/// </summary>
		public bool ShouldTurnBack(Vector3 direction)
		{
			float dot = Vector3.Dot (direction, this.Avatar.Forward.NormalizedSafe ());
			return dot < c_TurnBackThreshold;
		}

		public override void Orient(Vector3 direction)
		{
			if (!CanOrient()) 
			{
				return;
			}

			direction.y = 0f;			

			OrientTo (direction);
		}

		/// <summary>
		/// Rotates toward a flattened direction by at most rotationSpeed per call, with a bonus at
		/// low speed; it does nothing during a turn-back or for a zero direction, since the
		/// turn-back animation rotates the avatar itself.
		/// </summary>
		public override void Orient(Vector3 direction, float rotationSpeed)
		{
			if (!CanOrient()) 
			{
				return;
			}
			direction.y = 0f;

			// The turn-back animation rotates the avatar itself, so scripted turning is skipped
			// while it plays.
			if(!m_TurnBack && direction != Vector3.zero)
			{
				float speedMultiplier = 1f;

				// Example: standing still gives (4.9 - 0) / 4.9 * 0.5 + 1 = 1.5 times the turn
				// speed, at 2.45 units per second it is 1.25, and at 4.9 or faster it is 1.
				if(m_InstantSpeed < c_MaxInstantSpeed * c_RotationSpeedBonusEnd)
				{
					speedMultiplier = (c_MaxInstantSpeed * c_RotationSpeedBonusEnd - m_InstantSpeed) / (c_MaxInstantSpeed * c_RotationSpeedBonusEnd);
					speedMultiplier *= c_RotationSpeedBonusFactor;
					speedMultiplier += 1f;
				}
				
				this.Avatar.Transform.SmoothLookAt(this.Avatar.Position + direction, rotationSpeed * speedMultiplier);    
			}
		}

		public override float ComputeSpeed()
		{
			return m_InstantSpeed;
		}

		private void EnterInMove()
		{
			this.Avatar.DebugAvatar(EAvatarCapacity.Move, true);
		}

		/// <summary>
		/// Ends the turn-back: once layer 0 is out of any transition and the TurnBack clip has
		/// passed 70% of its length, the flag and animator bool are cleared so movement and
		/// orientation resume.
		/// </summary>
		private void UpdateMove()
		{
			if (m_TurnBack && !m_Animator.IsInTransition(c_AnimatorDefaultLayer))
			{
				AnimatorStateInfo stateInfo = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

				if (stateInfo.IsTag ("TurnBack"))
				{
					// Normalized time below 0.7 keeps the flag set; it is re-evaluated every frame
					// until it drops.
					m_TurnBack = stateInfo.normalizedTime < 0.7f;
					SetAnimatorTurnBack (m_TurnBack);
				}
			}
		}

		/// <summary>
		/// Keeps the team's ball-holder record in step with possession before storing the flag and
		/// the animator bool.
		/// </summary>
		public override void SetHasBall(bool hasBall)
		{
			// On losing the ball the team record is cleared only if it still names this avatar, so
			// a teammate who has already taken over is not wiped.
			if (!hasBall && m_HasTheBall)
			{
				if(this.Avatar.Team != null && this.Avatar.Team.AvatarWithBall == this.Avatar)
				{
					this.Avatar.Team.AvatarWithBall = null;
				}
			}
			else if (hasBall)
			{
				// When the avatar has no team, both teams' ball-holder records are cleared
				// instead.
				if(this.Avatar.Team != null)
				{
					this.Avatar.Team.AvatarWithBall = this.Avatar;
				}
				else
				{
					this.Avatar.AiBrain.DataTable.Teams[0].AvatarWithBall = null;
					this.Avatar.AiBrain.DataTable.Teams[1].AvatarWithBall = null;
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
		/// Reports where and how the ball should attach: the ball bone, rotation allowed, and the
		/// current layer-0 normalized time as the animation phase; the shoot type is reset to
		/// Normal.
		/// </summary>
		public override void CatchBallInto(ref Transform inTransform, ref float animationTime, ref bool canRotate)
		{
			canRotate			= true;

			SetAnimatorShootType(EShootType.Normal);

			inTransform			= c_DummyBallConstraint;
			animationTime		= m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer).normalizedTime;
		}

		/// <summary>
		/// Records the real time of the drop so IsAbleToCatchBall can refuse an immediate re-catch.
		/// </summary>
		public override void DropBall(IBall ball)
		{
			base.DropBall(ball);

			m_LastDropTime = Time.realtimeSinceStartup;
		}

		/// <summary>
		/// Catching is refused for 0.15 seconds of real time after a drop; realtimeSinceStartup is
		/// not affected by time scale, so slow motion does not stretch this delay.
		/// </summary>
		public override bool IsAbleToCatchBall()
		{
			return Time.realtimeSinceStartup - m_LastDropTime > 0.15f;
		}

		public override bool IsBallControlled()
		{
			return IsAnimatorBallControlled();
		}

		public override bool IsControllingBall()
		{
			return m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer).IsTag("ControlBall");
		}

		/// <summary>
		/// Prepares to receive: running speed decays and may snap to idle as in UpdateIdle, then a
		/// plain control, a first-time pass, or, for any other next action, immediate completion is
		/// chosen.
		/// </summary>
		public override void ControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, EAction nextAction)
		{
			DeccelInTime(0f, 0.1f, EMoveType.NormalWithoutTurnBack);

			if (m_RunningSpeed <= c_MoveThreshold)
			{
				m_RunningSpeed = 0f;

				SetAnimatorRunningSpeed(m_RunningSpeed);
				SetAnimatorState(EAnimatorState.Idle);
			}

			switch (nextAction)
			{
				case EAction.None:
					SimpleControlBall(ballPosition, ballFinalPosition, arrivalTime);
					break;
				case EAction.Pass:
					PassControlBall(ballPosition, ballFinalPosition, arrivalTime);
					break;
				default:
					m_IsControlled = true;
					break;
			}
		}



		/// <summary>
		/// Clears the control flags so a previous reception cannot end this one early.
		/// </summary>
		private void EnterInControlBall()
		{
			m_IsControlled = false;
			m_CancelControlPass = false;
			m_HasControlled = false;
		}

		private void ExitFromControlBall()
		{
			m_IsControlled = false;
		}

		/// <summary>
		/// Latches success signals each frame: the animator's ballControlled curve, and having
		/// reached the ControlBall-tagged state.
		/// </summary>
		private void UpdateControlBall()
		{
			m_IsControlled |= IsAnimatorBallControlled();

			AnimatorStateInfo stateIndex = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

			m_HasControlled |= stateIndex.IsTag ("ControlBall");
		}

		/// <summary>
		/// Control ends when the ball is controlled or the pass was missed; failing both, it ends
		/// once the ControlBall animation was reached and has been left, or, while it still plays,
		/// once the avatar holds the ball.
		/// </summary>
		private bool ShouldExitControlBall()
		{
			bool returnValue = true;

			AnimatorStateInfo stateIndex = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

			returnValue &= m_IsControlled;
			returnValue |= m_CancelControlPass;

			if (!stateIndex.IsTag ("ControlBall")) 
			{
				returnValue |= m_HasControlled;
			} 
			else 
			{
				returnValue |= this.HasTheBall ();
			}

			return returnValue;
		}

		/// <summary>
		/// Chooses how to receive a ball heading for ballFinalPosition in arrivalTime seconds: low
		/// balls (at most 0.75 high) get a control animation or an immediate result, higher balls
		/// get a header, and a ball still far off only makes the avatar turn toward it.
		/// </summary>
		private void SimpleControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime)
		{
			// Direction to the ball's landing point, used only for turning; Orient flattens it
			// again anyway.
			Vector3 finalPosition = (ballFinalPosition - this.Avatar.Position).NormalizedSafe();
			finalPosition.y = 0f;

			if (ballFinalPosition.y <= 0.75f)
			{
				// Within 0.4 seconds the reception is resolved; a slow avatar arriving 0.1 seconds
				// or more ahead plays the ControlBall animation.
				if (arrivalTime <= c_NormalControlTime)
				{
					if (this.Avatar.CurrentSpeed <= MelvoNia.Constants.Game.Effects.c_MaximumDisplacementThreshold)
					{	
						// Under 0.1 seconds there is no time to play the animation, so control is
						// granted once the ball is held or once the ball is half a second late
						// (arrivalTime at or below -0.5).
						if (arrivalTime >= 0.1f)
						{	
							SetAnimatorState(EAnimatorState.ControlBall);							
						}
						else 
						{
							m_IsControlled = HasTheBall() || arrivalTime <= -0.5f;
						}
					}
					else 
					{
						m_IsControlled = HasTheBall() || arrivalTime <= -0.5f;
					}
				}
				else if (this.Avatar.CurrentSpeed <= MelvoNia.Constants.Game.Effects.c_MaximumDisplacementThreshold)
				{   					
					OrientTo (finalPosition);
				}
			}
			else if (ballFinalPosition.y > 0.75f)
			{
				// A ball above 0.75 reaching the avatar within 0.33 seconds is taken with the head
				// through the Shoot state; control is complete once the ball is held.
				if (arrivalTime <= c_HeadControlTime)
				{
					SetAnimatorShootType(EShootType.Head);
					SetAnimatorState(EAnimatorState.Shoot);
				}
				else
				{					
					OrientTo (finalPosition);
				}
				m_IsControlled = HasTheBall();
			}
			else
			{
				m_IsControlled = true;
			}
		}

		/// <summary>
		/// First-time pass on reception: the ball's height at arrival and the time left select the
		/// ground, volley, high volley or header animation, and m_ShootPassed makes the next
		/// PreparePass treat it as an air pass.
		/// </summary>
		private void PassControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime)
		{          
			m_ShootPassed = true;
            // The remaining time is shortened by two frame durations before the windows are
            // checked, so a ball at 0.37 seconds in a 60 fps frame (0.37 - 0.033 = 0.337) already
            // falls inside the 0.36 volley window.
            arrivalTime -= Time.deltaTime * 2f;

			// Heights of 0.1 or less are a ground ball and play the normal pass; balls outside
			// every height and time window set nothing, leaving the animator and m_IsControlled as
			// they were.
			if (ballFinalPosition.y <= 0.1f)
			{				
				m_ShootType = EShootType.Normal;

				SetAnimatorShootType(m_ShootType);
				SetAnimatorState(EAnimatorState.Shoot);

				//Should be false but the animations are not exactly with the times engine wants
				m_IsControlled =  m_HasTheBall;
			}
			else if(ballFinalPosition.y >= c_PassMinTime && 
					ballFinalPosition.y <= 0.67f && arrivalTime <= c_LowVolleyControlTime)
			{
				// A random draw against the avatar's foot-use stat picks between the left and
				// right variants, and the ball height is passed to the animator for the blend.
				float rnd = UnityEngine.Random.Range(0f, 1f);
				m_ShootType = rnd <= this.Avatar.Stats.UseOfRightFootPercent ? EShootType.VolleyLeft : EShootType.VolleyRight;

				SetAnimatorShootType(m_ShootType);
				SetAnimatorState(EAnimatorState.Shoot);
				SetAnimatorBallDirectionY(ballFinalPosition.y);

				//Should be false but the animations are not exactly with the times engine wants
				m_IsControlled = m_HasTheBall;
			}
			else if (ballFinalPosition.y > 0.67f && 
					 ballFinalPosition.y <= 1.3f && arrivalTime <= c_HighVolleyControlTime)
			{
				float rnd = UnityEngine.Random.Range(0f, 1f);
				m_ShootType = rnd <= this.Avatar.Stats.UseOfRightFootPercent ? EShootType.HighVolleyLeft : EShootType.HighVolleyRight;

				SetAnimatorShootType(m_ShootType);
				SetAnimatorBallDirectionY(ballFinalPosition.y);
				SetAnimatorState(EAnimatorState.Shoot);

				//Should be false but the animations are not exactly with the times engine wants
				m_IsControlled = m_HasTheBall;
			}
			else if (ballFinalPosition.y > 1.3f && 
					 arrivalTime <= c_HeadControlTime)
			{				
				SetAnimatorState(EAnimatorState.Shoot);
				m_ShootType = EShootType.Head;

				SetAnimatorShootType(m_ShootType);

				//Should be false but the animations are not exactly with the times engine wants
				m_IsControlled = m_HasTheBall;
			}
		}

		/// <summary>
		/// Preparing a pass needs the ball and no turn-back, unless the brain says a pass is being
		/// received, which allows it regardless.
		/// </summary>
		public override bool IsReadyToPreparePass()
		{
			bool ready = true;

			ready &= m_HasTheBall;
			ready &= !m_TurnBack;
			ready |= this.Avatar.AiBrain.IsReceivingPass();

			return ready;
		}

		/// <summary>
		/// Stores the gauge and pass type and picks the destination, moving the debug highlight
		/// from the previous receiver to the new one; passDestination is by reference, so a
		/// receiver rejected here is also nulled for the caller.
		/// </summary>
		public override void PreparePass(ref IAvatar passDestination, float gaugePercent, EPassType passType)
		{
			if (m_PassDestination != null)
			{
				m_PassDestination.DebugAvatar(EAvatarCapacity.PreparePass, false);
			}
			
			m_PassGaugePercent = gaugePercent;

			// After a first-time reception the pass is always Air, and the receiver must lie in a
			// direction the chosen strike can reach.
			if (m_ShootPassed)
			{
				m_PassType = EPassType.Air;

                if (passDestination != null)
                {
                    switch (m_ShootType)
                    {
                        case EShootType.HighVolleyLeft:
                        case EShootType.HighVolleyRight:

                            // High volleys keep the receiver only if isAhead accepts it with
                            // c_MoveThreshold as the second argument, normal and header strikes
                            // use 0, and volleys only reject receivers reported behind.
                            if (!this.Avatar.Vehicle.isAhead(passDestination.Position, c_MoveThreshold))
                            {
                                passDestination = null;
                            }
                            break;
                        case EShootType.Normal:
                        case EShootType.Head:

                            if (!this.Avatar.Vehicle.isAhead(passDestination.Position, 0f))
                            {
                                passDestination = null;
                            }
                            break;
                        case EShootType.VolleyLeft:
                        case EShootType.VolleyRight:

                            if (this.Avatar.Vehicle.isBehind(passDestination.Position))
                            {
                                passDestination = null;
                            }
                            break;
                    }
                }
			} 
			else 
			{
				// An ordinary pass keeps the caller's pass type.
				m_PassType = passType;
			}

			m_PassDestination = passDestination;

			if (m_PassDestination != null)
			{
				m_PassDestination.DebugAvatar(EAvatarCapacity.PreparePass, true);
			}            			
		}

		/// <summary>
		/// Starts preparation from a clean state, and remembers whether the ball was held at entry
		/// so ShouldExitPreparePass can detect losing it.
		/// </summary>
		private void EnterInPreparePass()
		{
			m_PassDestination = null;
			m_PassGaugePercent = 0f;
			m_HadTheBall = m_HasTheBall;
		}

		/// <summary>
		/// Each frame the avatar keeps drifting forward while slowing toward walking pace, and for
		/// a normal pass turns toward the receiver until it is within the visibility cone.
		/// </summary>
		private void UpdatePreparePass()
		{
			m_HadTheBall |= m_HasTheBall;
			// Moves along the current forward without turn-back, then pulls running speed toward
			// 0.3, removing about 1.8% of the gap per 60 fps frame.
			if (m_RunningSpeed > c_MoveThreshold)
			{
				Move (this.Avatar.Forward, MelvoNia.Constants.Game.EMoveType.NormalWithoutTurnBack);
				DeccelInTime (c_MoveThreshold, 0.9f, EMoveType.NormalWithoutTurnBack);

				SetAnimatorRunningSpeed(m_RunningSpeed);
			}

			// Only normal passes turn the passer; other pass types leave its orientation alone.
			if (m_PassDestination != null && m_PassType == MelvoNia.Constants.Game.EPassType.Normal)
			{
				Vector3 direction = m_PassDestination.Position - this.Avatar.Position;
				direction.y = 0f;
				float dot = ComputePassVisibility ();

				if (dot <= c_PassAngleTolerance) 
				{
					OrientTo (direction.NormalizedSafe ());
				} 
			}
		}

		/// <summary>
		/// Preparation ends once the receiver is within the visibility cone (or there is none), or
		/// when a pass is being received, the pass is not Normal, or the ball was lost after being
		/// held.
		/// </summary>
		private bool ShouldExitPreparePass()
		{
			bool returnValue = true;

			if(m_PassDestination != null)
			{
				returnValue &= ComputePassVisibility() >= c_PassAngleTolerance;
			}
			returnValue |= this.Avatar.AiBrain.IsReceivingPass();
			returnValue |= m_PassType != EPassType.Normal;

			returnValue |= m_HadTheBall && !m_HasTheBall;

			return returnValue;
		}

		/// <summary>
		/// Cosine between the flattened direction to the receiver and the forward vector: 1
		/// straight ahead, 0 at right angles; forward is flattened but not renormalised, so the
		/// result only equals the cosine when forward is horizontal.
		/// </summary>
		private float ComputePassVisibility()
		{
			Vector3 direction = m_PassDestination.Position - this.Avatar.Position;
			direction.y = 0f;
			direction = direction.NormalizedSafe ();

			Vector3 normal = this.Avatar.Forward;
			normal.y = 0f;

			return Vector3.Dot(direction, normal);
		}

		public override void Pass()
		{
			if(m_PassDestination != null)
			{
				m_PassDestination.DebugAvatar(EAvatarCapacity.PreparePass, false);
			}
		}

		/// <summary>
		/// Runs on the receiver, called from the sender's Passed, to compute flight time, receiver
		/// point and ball point; Normal and Air passes, and any pass when the receiver has an
		/// enabled Shoot special skill, use the ground rules, any other type the air rules.
		/// </summary>
		public override void AskedForPass(IAvatar passSender, float gaugePercent, ref float time, ref Vector3 position, ref Vector3 ballPosition, ref EPassType passType)
		{        
			if (passType == EPassType.Normal || passType == EPassType.Air ||
				((this.Avatar.Team.SpecialSkillEnabled && this.Avatar.HasSpecialSkill(EAction.Shoot))))
			{
				GroundPassed (passSender, ref time, ref position, ref ballPosition);
			} 
			else 
			{
				AirPassed (passSender, gaugePercent, ref time, ref position, ref ballPosition, ref passType);
			}
		}

		/// <summary>
		/// Runs on the sender when the ball leaves: it fills in the gauge, pass type, receiver and
		/// its point, then lets the receiver compute time and ball destination, or builds a missed
		/// pass when there is no receiver.
		/// </summary>
		public override void Passed(ref IAvatar passDestination, ref Vector3 ballDestination, ref Vector3 receiverPosition, ref float time, ref float gaugePercent, ref EPassType passType)
		{			
            // With an enabled Shoot special skill the pass is forced to a short normal one with
            // gauge 0.1.
            if (this.Avatar.Team.SpecialSkillEnabled && this.Avatar.HasSpecialSkill(EAction.Shoot))
			{
				m_PassGaugePercent	= 0.1f;
				m_PassType			= EPassType.Normal;
			}            

			gaugePercent		= m_PassGaugePercent;
			passType			= m_PassType;

			// The sender's own position is the default receiver point; AskedForPass replaces it.
			receiverPosition	= this.Avatar.Position;
			passDestination	    = m_PassDestination;

			// The body collider stays off until EnterInFinishPass turns it back on.
			if (c_ColliderOnBody != null)
			{
				c_ColliderOnBody.enabled = false;
			}

			// The receiver may change passType as well, for example AirPassed turning a weak air
			// pass into Normal.
			if (passDestination != null)
			{
				passDestination.AskedForPass(this.Avatar, gaugePercent, ref time, ref receiverPosition, ref ballDestination, ref passType);
			}
			else
			{
				passDestination	= null;
				receiverPosition	= Vector3.zero;
				passType			= EPassType.Missed;

				MissedPassed(ref ballDestination, ref time);
			}
		}

		/// <summary>
		/// A missed pass rolls 3 units ahead of the catch point; a sender moving faster than 0.4
		/// gets time = 2 / speed (0.4 seconds at 5 units per second), otherwise 0.5 seconds.
		/// </summary>
		private void MissedPassed(ref Vector3 ballDestination, ref float time)
		{
			if (this.Avatar.CurrentSpeed > c_NormalControlTime)
			{
				time = 2f / this.Avatar.CurrentSpeed;
			} 
			else 
			{
				time = c_HighVolleyControlTime;
			}

			ballDestination = this.Avatar.CatchPosition	+ this.Avatar.Forward * 3f;
		}

		/// <summary>
		/// Ground pass: distance divided by pass strength gives the flight time, and the receiver
		/// point is projected along the receiver's run, capped at 3 units and kept inside the
		/// field.
		/// </summary>
		private void GroundPassed(IAvatar passSender, ref float time, ref Vector3 position, ref Vector3 ballPosition)
		{
			Vector3 passSenderPos = passSender.Position;

			position = this.Avatar.Position;

			float distance = 0f;

			// When the brain's controlled avatar is moving and this avatar is above the
			// displacement threshold, the distance is taken to where the receiver will be 0.2
			// seconds ahead.
			if (this.Avatar.AiBrain.AvatarControlled.IsMoving() && this.Avatar.CurrentSpeed > MelvoNia.Constants.Game.Effects.c_MaximumDisplacementThreshold)
			{
				distance = (this.Avatar.Position + (this.Avatar.Forward * this.Avatar.CurrentSpeed * c_PassMinTime) - passSenderPos).magnitude;
			} 
			else 
			{
				distance = (this.Avatar.Position - passSenderPos).magnitude;				
			}

			// A moving sender adds its speed to pass strength; for example a standing sender with
			// strength 20 needs 10 / 20 = 0.5 seconds over 10 units.
			if (passSender.AiBrain.AvatarControlled.IsMoving() && passSender.CurrentSpeed > MelvoNia.Constants.Game.Effects.c_MaximumDisplacementThreshold)
			{
				time = distance / (passSender.CurrentSpeed + passSender.Stats.PassStrength);
			} 
			else 
			{
				time = distance / passSender.Stats.PassStrength;
			}

			// Running at 8 units per second with a 0.5 second flight would carry the receiver 4
			// units; the cap keeps it at 3.
			if (this.Avatar.AiBrain.AvatarControlled.IsMoving() && this.Avatar.CurrentSpeed > MelvoNia.Constants.Game.Effects.c_MaximumDisplacementThreshold)
			{
				position = this.Avatar.Position + (this.Avatar.Forward * Mathf.Min (this.Avatar.CurrentSpeed * time, 3f));
			} 
			else 
			{
				position = this.Avatar.Position;
			}

			position = this.Avatar.AiBrain.Field.ClampPositionInField (position, 1f);

			// The ball target is offset from the receiver point by ReceivePass.GetPassOffset, then
			// clamped into the field separately.
			ballPosition = position + ReceivePass.GetPassOffset (this.Avatar, passSender);
			ballPosition = this.Avatar.AiBrain.Field.ClampPositionInField (ballPosition);
		}

		/// <summary>
		/// Air pass: the gauge picks a ground pass, a header, a low volley or a high volley, each
		/// with its own minimum flight time, ball offset and ball height; the receiver point is
		/// pushed along its run when moving.
		/// </summary>
		private void AirPassed(IAvatar passSender, float gaugePercent, ref float time, ref Vector3 position, ref Vector3 ballPosition, ref EPassType passType)
		{
			Vector3 movement		= Vector3.zero;			
			Vector3 directionBall	= Vector3.zero;
			
			float ballHeigth		= 0f;
			
			position = this.Avatar.Position;

			// Base flight time: 0.35 seconds toward a moving receiver, 1 second toward a standing
			// one; the header and volley branches may raise it to their window.
			if (this.Avatar.AiBrain.AvatarControlled.IsMoving() && this.Avatar.CurrentSpeed > MelvoNia.Constants.Game.Effects.c_MaximumDisplacementThreshold)
			{
				time = 0.35f;
			} 
			else 
			{
				time = 1f;
			}			

			// The gauge is scaled by the ratio of the frame time to 0.016 seconds: a 0.05 gauge
			// gives about 0.052 at 60 fps and stays a ground pass, but 0.104 at 30 fps and becomes
			// a header.
			float deltaMultipler = Time.deltaTime / 0.016f;
			if (gaugePercent * deltaMultipler <= 0.06f)
			{				
				passType = EPassType.Normal;
				GroundPassed (passSender, ref time, ref position, ref ballPosition);
			}
			else if (gaugePercent <= 0.3f)
			{
				// Header: the ball lands 0.24 units off the receiver along the pass offset, at
				// head height, and the flight takes at least 0.33 seconds.
				directionBall = ReceivePass.GetPassOffset(this.Avatar, passSender).NormalizedSafe () * 0.24f;

				if (this.Avatar.AiBrain.AvatarControlled.IsMoving() && this.Avatar.CurrentSpeed > MelvoNia.Constants.Game.Effects.c_MaximumDisplacementThreshold)
				{
					movement = this.Avatar.Forward * this.Avatar.CurrentSpeed * time;
				}

				time = Mathf.Max(time, c_HeadControlTime);

				ballHeigth = this.Avatar.Team.TeamEnum == ETeam.PinkGang ? c_PinkGangHeadHeight : c_NormalHeadHeight;
			}
			else if (gaugePercent <= 0.6f)
			{
				// Low volley: the ball lands 0.35 units from the receiver toward the sender, at a
				// random height between 0.3 and 0.67, and the flight takes at least 0.36 seconds.
				directionBall = UnityEngineExtensions.NormalizedSafe((passSender.Position - this.Avatar.Position).NoY()) * 0.35f;
				if (this.Avatar.AiBrain.AvatarControlled.IsMoving() && this.Avatar.CurrentSpeed > MelvoNia.Constants.Game.Effects.c_MaximumDisplacementThreshold)
				{
					movement = this.Avatar.Forward * this.Avatar.CurrentSpeed * time;
				}

				time = Mathf.Max(time, c_LowVolleyControlTime);
				ballHeigth = UnityEngine.Random.Range(0.3f, 0.67f);
			}
			else
			{
				// High volley: the ball lands 1.5 units toward the sender at 1.2 height, and the
				// flight takes at least 0.5 seconds.
				directionBall = UnityEngineExtensions.NormalizedSafe((passSender.Position - this.Avatar.Position).NoY()) * 1.5f;

				if (this.Avatar.AiBrain.AvatarControlled.IsMoving() && this.Avatar.CurrentSpeed > MelvoNia.Constants.Game.Effects.c_MaximumDisplacementThreshold)
				{
					movement = this.Avatar.Forward * this.Avatar.CurrentSpeed * time;
				}

				time = Mathf.Max(time, c_HighVolleyControlTime);

				ballHeigth = this.Avatar.Team.TeamEnum == ETeam.PinkGang ? c_PinkGangHighVolleyHeight : c_NormalHighVolleyHeight;
			}
			
			// The receiver point is its current position plus the predicted run, which uses the
			// base time before the minimum was applied; at 6 units per second with 0.35 seconds
			// that is 2.1 units ahead.
			position = this.Avatar.Position + movement;
			
			if(this.Avatar.AiBrain.Field.IsPositionOutField(position)) 
			{
				position = this.Avatar.AiBrain.Field.ClampPositionInField(position, 1f);
			}
			
			ballPosition	 = position + directionBall;
			ballPosition.y	 = ballHeigth;
			ballPosition 	 = this.Avatar.AiBrain.Field.ClampPositionInField(ballPosition);
		}

		/// <summary>
		/// The pass ends when the animator raises the curve for its type: passed for any non-center
		/// pass, centered for a center pass, and shooted also for an air pass.
		/// </summary>
		private bool ShouldExitPass()
		{
			bool returnValue = true;
			
			returnValue &= (m_PassType != EPassType.Center && IsAnimatorPassed());
			returnValue |= (m_PassType == EPassType.Center && IsAnimatorCentered());
			returnValue |= m_PassType == EPassType.Air && IsAnimatorShooted();

			return returnValue;
		}		

		/// <summary>
		/// The first-time flag only lasts until the pass starts, so the next reception begins
		/// without it.
		/// </summary>
		private void EnterInPass()
		{
			m_ShootPassed = false;
		}		

		/// <summary>
		/// Keeps facing the receiver (or straight ahead without one) and requests the Pass animator
		/// state each frame; SetAnimatorState only writes on change.
		/// </summary>
		private void UpdatePass()
		{
			Vector3 direction = this.Avatar.Forward;
			if(m_PassDestination != null)
			{
				direction = (m_PassDestination.Position - this.Avatar.Position).NormalizedSafe();
			}
			OrientTo(direction);

			SetAnimatorState(EAnimatorState.Pass);
		}

		/// <summary>
		/// Follow-through ends at a per-clip point: just after the start of PassRun, at 43% of
		/// PassIdle, at 27% of PassHand; any other tag keeps the state running.
		/// </summary>
		private bool ShouldExitFinishPass()
		{
			bool returnValue = false;

			AnimatorStateInfo stateIndex = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

			returnValue |= stateIndex.IsTag ("PassRun") && stateIndex.normalizedTime >= 0.0001f;
			returnValue |= stateIndex.IsTag ("PassIdle") && stateIndex.normalizedTime >= 0.43f;
			returnValue |= stateIndex.IsTag ("PassHand") && stateIndex.normalizedTime >= 0.27f;

			return returnValue;
		}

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

		/// <summary>
		/// Raises the flag ShouldExitControlBall reads to end the ControlBall state immediately.
		/// </summary>
		public override void MissControlPass()
		{
			m_CancelControlPass = true;
		}
		
		public override bool IsReadyToTackle()
		{
			bool ready = true;
			
			ready &= !m_TurnBack;			
			ready &= !m_HasTheBall;
			
			return ready;
		}

		public override bool IsTackling()
		{
			return m_IsTackling;
		}
		
		/// <summary>
		/// A tackle counts as dangerous while layer 0 is in a transition and during the first 30%
		/// of the Tackle-tagged state.
		/// </summary>
		public override bool IsTackleDangerous()
		{
			if (m_IsTackling)
			{
				if (m_Animator.IsInTransition (c_AnimatorDefaultLayer)) 
				{					
					return true;
				}

				AnimatorStateInfo stateIndex = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

				if (IsAnimatorRunning ()) 
				{
					return stateIndex.IsTag ("Tackle") && stateIndex.normalizedTime >= 0f && 
						stateIndex.normalizedTime <= 0.3f;
				} 
				else 
				{
					return stateIndex.IsTag ("Tackle") && stateIndex.normalizedTime >= 0f && 
						stateIndex.normalizedTime <= 0.3f;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// When running (blend above 0.5), the tackle contact point lies 0.2 units forward and 0.2
		/// units to the right, about 0.28 units away; otherwise it is the avatar's own position.
		/// </summary>
		public override Vector3 GetTacklePositionOffest()
		{
			Vector3 forwardOffset = Vector3.zero;
			
			if( IsAnimatorRunning() )
			{
				forwardOffset +=  this.Avatar.Forward * c_PassMinTime;
				forwardOffset +=  this.Avatar.Transform.right * c_PassMinTime;
			}
			else
			{
			}
			
			return forwardOffset;
		}

		/// <summary>
		/// Snaps the avatar to face the flattened tackle direction at once, with no smoothing.
		/// </summary>
		public override void Tackle(Vector3 direction)
		{
			direction.y = 0f;
			direction = direction.NormalizedSafe();

			this.Avatar.Transform.forward = direction;
		}
		
		/// <summary>
		/// Starts the tackle animation and sets the control type to Tackle; the flag is cleared in
		/// OnControllerStateExit.
		/// </summary>
		private void EnterInTackle()
		{
			m_IsTackling = true;
			
			SetAnimatorState(EAnimatorState.Tackle);
			SetControlType(EInterceptionType.Tackle);
		}

		/// <summary>
		/// A tackle ends after half of the Tackle clip, or as soon as the avatar has won the ball
		/// and layer 0 has settled in a state other than Tackle.
		/// </summary>
		private bool ShouldExitTackle()
		{
			bool returnValue = true;

			AnimatorStateInfo stateIndex = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
			float timeToAdvance = 0.5f;
			returnValue &= stateIndex.IsTag ("Tackle") && stateIndex.normalizedTime >= timeToAdvance;

			if(m_HasTheBall)
			{
				if (!m_Animator.IsInTransition (c_AnimatorDefaultLayer)) 
				{ 
					if (!stateIndex.IsTag ("Tackle"))
					{
						returnValue = true;
					}
				} 
			}

			return returnValue;
		}

		public override bool IsReadyToDribble()
		{
			bool ready = true;
			
			ready &= !m_TurnBack;			
			ready &= m_HasTheBall;
			
			return ready;
		}

		public override bool IsDribbling()
		{
			return m_IsDribbling;
		}

		public override void FallOnContact(Vector3 direction)
		{
			SetAnimatorState(EAnimatorState.FallOnContact);
			// Mathf.Sign returns 1 for zero, so a push exactly perpendicular to the avatar's
			// forward plays the same fall as one from the front.
			float dot = Vector3.Dot (direction.NormalizedSafe (), this.Avatar.Forward);
			SetAnimatorFallDirection ((int)Mathf.Sign (dot)); // Return 1 or -1
		}

		private void EnterInFallOnContact()
		{
		}

		/// <summary>
		/// The fall state ends at 80% of the FallOnContact clip; the FallOnContactEnd clip that
		/// follows still counts for IsFalling.
		/// </summary>
		private bool ShouldExitFallOnContact()
		{
			bool returnValue = true;

			AnimatorStateInfo stateIndex = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
			
			returnValue &= stateIndex.IsTag ("FallOnContact") && 
						   stateIndex.normalizedTime >= 0.8f;

			return returnValue;
		}

		public override bool IsFalling()
		{
			AnimatorStateInfo stateIndex = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

			return stateIndex.IsTag ("FallOnContact") || stateIndex.IsTag ("FallOnContactEnd");
		}

		/// <summary>
		/// Projectable while layer 0 is in the transition named toFall, or while the projectable
		/// curve is raised.
		/// </summary>
		public override bool IsProjectable()
		{
			bool ready = false;
			if (m_Animator.IsInTransition (c_AnimatorDefaultLayer)) 
			{
				ready = m_Animator.animator.GetAnimatorTransitionInfo (c_AnimatorDefaultLayer).IsUserName("toFall");
			}
			return ready || IsAnimatorProjectable();
		}
		
		/// <summary>
		/// Starts or restarts the 1.5 second arm pose when permitted; calling it again while
		/// marking resets the timer.
		/// </summary>
		public override void MarkTheFoul()
		{
			if (CanMarkTheFoul)
			{
				m_IsMarkingTheFoul = true;
			
				SetAnimatorMarkTheFoul(true);

				m_TimeFromMarkingTheFoul = 0f;
			}
		}

		/// <summary>
		/// Only reports marking once the left-arm layer has reached its cycle clip, not during the
		/// transition into it.
		/// </summary>
		public override bool IsMarkingTheFoul()
		{
			if (m_IsMarkingTheFoul)
			{
				return m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorLeftArmLayer).IsTag("MarkTheFoulCycle");
			}

			return false;
		}

		/// <summary>
		/// Holds the left-arm layer at full weight while marking, ends marking after 1.5 seconds,
		/// then fades the layer out during the markTheFoulToIdle transition.
		/// </summary>
		private void UpdateMarkTheFoul()
		{
			if (m_IsMarkingTheFoul)
			{
                m_Animator.AnimatorCpmt.SetLayerWeight(c_AnimatorLeftArmLayer, 1f);

				m_TimeFromMarkingTheFoul += Time.deltaTime;

				if (m_TimeFromMarkingTheFoul > c_MarkTheFoulTime)
				{
					m_IsMarkingTheFoul = false;
					SetAnimatorMarkTheFoul(false);
				}
			}
			// The weight falls linearly over the first quarter of the transition: at normalized
			// time 0.1 it is 1 - 0.1 / 0.25 = 0.6, and at 0.25 it reaches 0.
			if (m_Animator.animator.IsInTransition(c_AnimatorLeftArmLayer) && !m_IsMarkingTheFoul)
			{				
				AnimatorTransitionInfo transition = m_Animator.animator.GetAnimatorTransitionInfo(c_AnimatorLeftArmLayer);

				if (transition.IsUserName ("markTheFoulToIdle"))
				{
					m_Animator.AnimatorCpmt.SetLayerWeight (c_AnimatorLeftArmLayer, 1.0f - (transition.normalizedTime / 0.25f));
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
		/// Plays the transfer idle, turns off gravity and shadow casting; ExitFromVanish restores
		/// both when the controller leaves the Vanish state.
		/// </summary>
		public override void Vanish()
		{ 
			SetAnimatorIdleType(EIdleType.Transfert);
			SetAnimatorState(EAnimatorState.Idle);

			Avatar.rigidbody.useGravity = false;

			if(c_BodyRenderer != null)
				c_BodyRenderer.castShadows = false;
			if(c_HeadRenderer != null)
				c_HeadRenderer.castShadows = false;
			if(c_HairRenderer != null)
				c_HairRenderer.castShadows = false;
		}

		private bool ShouldExitVanish()
		{
			return false;
		}

		private void ExitFromVanish()
		{
			Avatar.rigidbody.useGravity = true;

			if(c_BodyRenderer != null)
				c_BodyRenderer.castShadows = true;
			if(c_HeadRenderer != null)
				c_HeadRenderer.castShadows = true;
			if(c_HairRenderer != null)
				c_HairRenderer.castShadows = true;
		}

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
		/// Checks by exact clip name whether any clip playing on the given layer matches.
		/// </summary>
		public override bool IsPlayingAnimation(string animationClipName, int indexLayer)
		{
			AnimationInfo[] clips = m_Animator.GetCurrentAnimationClipState (indexLayer);

			int result = 0;
			for (result = 0; result < clips.Length; ++result) 
			{
				if (clips [result].clip.name == animationClipName) 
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
				m_HumanControllerFader.Activate (select);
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
		/// These return bone positions found in the constructor; a bone that was not found leaves
		/// the getter dereferencing null.
		/// </summary>
		public override Vector3 CatchPosition
		{
			get
			{
				return c_DummyBallConstraint.position;
			}
		}

		public override Vector3 LeftHandPosition
		{
			get
			{
				return c_LeftHandDummy.position;
			}
		}

		public override Vector3 RightHandPosition
		{
			get
			{
				return c_RightHandDummy.position;
			}
		}

		public override EAnimatorState AnimatorState
		{
			get
			{
				return m_CurrentAnimatorState;
			}
		}

		/// <summary>
		/// Orientation needs the base permission and no pause; while falling it stays allowed in
		/// FallOnContact, but in FallOnContactEnd only after 53% of the clip.
		/// </summary>
		public override bool CanOrient()
		{
			bool result = base.CanOrient();

			result &= !m_IsPaused;

			if (result && IsFalling ())
			{
				AnimatorStateInfo stateIndex = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
                if (stateIndex.IsTag ("FallOnContactEnd"))
                {
                	result = stateIndex.normalizedTime > 0.53f;
                }                
           } 

			return result;
		}            

		public override bool CanMarkTheFoul
		{
			get
			{
				return m_CanMarkTheFoul;
			}

			set
			{
				m_CanMarkTheFoul = value;
			}
		}

		/// <summary>
		/// Freezes the animator and scripted orientation, returning the previous animation speed as
		/// the first element so Resume can restore it.
		/// </summary>
		public override object[] Pause(object layer)
		{
			List<object> oldSpeed = new List<object>();
			oldSpeed.Add(m_Animator.AnimSpeed);
			m_Animator.AnimSpeed = 0.0f;

			m_IsPaused = true;
			return oldSpeed.ToArray();
		}

		/// <summary>
		/// The param array must be the one returned by Pause, with a float first; a null array
		/// returns early and leaves the avatar paused.
		/// </summary>
		public override void Resume(object[] param, object layer)
		{
			if (param == null)
            {
                return;
            }

			m_IsPaused = false;
			m_Animator.AnimSpeed = (float)param[0];
		}

		/// <summary>
		/// Turn budget for this frame: with the ball at 60 fps and easiness 1, 540 degrees per
		/// second times 0.0167 is about 9 degrees.
		/// </summary>
		private void OrientTo(Vector3 direction)
		{
			float rotationSpeed = m_HasTheBall ? c_RotationSpeedWithBall : c_RotationSpeedWithoutBall;

			Orient(direction, rotationSpeed * Time.deltaTime * this.Avatar.Stats.MoveEasiness * this.Avatar.MoveEasinessCoef);
		}

		/// <summary>
		/// Raises running speed by acceleration times frame time, capped at speedMax, and never
		/// lets it fall below 0.2 so a moving avatar stays in the move animation.
		/// </summary>
		private void Accel(float acceleration, float speedMax, EMoveType moveType)
		{
			m_RunningSpeed = Mathf.Clamp(m_RunningSpeed + acceleration * Time.deltaTime, 0f, speedMax);
			if (m_RunningSpeed < c_MoveThreshold - 0.1f) 
			{
				m_RunningSpeed = c_MoveThreshold - 0.1f;
			}

			// Backwalk sends the value negated so the blend tree picks the backwards clips.
			if (moveType == EMoveType.Backwalk)
			{
				SetAnimatorRunningSpeed(-m_RunningSpeed);
			}
			else
			{
				SetAnimatorRunningSpeed(m_RunningSpeed);
			}
		}

		/// <summary>
		/// Lowers running speed by acceleration times frame time, kept between speedMin and 1, so
		/// any blend value above 1 is brought down to 1 on the first call.
		/// </summary>
		private void Deccel(float acceleration, float speedMin, EMoveType moveType)
		{
			m_RunningSpeed = Mathf.Clamp(m_RunningSpeed - acceleration * Time.deltaTime, speedMin, 1f);
			if (moveType == EMoveType.Backwalk)
			{
				SetAnimatorRunningSpeed(-m_RunningSpeed);
			}
			else
			{
				SetAnimatorRunningSpeed(m_RunningSpeed);
			}
		}

		/// <summary>
		/// Rate that would cover the gap to speedMin in deltaTime seconds; since it is recomputed
		/// each call, each frame removes the fraction frameTime / deltaTime of the remaining gap:
		/// from 1 toward 0 over 0.1 seconds at 0.016 seconds a frame, the speed goes to 0.84.
		/// </summary>
		private void DeccelInTime(float speedMin, float deltaTime, EMoveType moveType)
		{
			float deceleration = (m_RunningSpeed - speedMin) / deltaTime;

			Deccel (deceleration, speedMin, moveType);
		}

		/// <summary>
		/// Drives the idleReady blend: holding the ball eases it to 0; otherwise it alternates
		/// between a relaxed target (0 to 0.45 for 1 to 3 seconds) and an alert one (0.55 to 1 for
		/// 3 to 7 seconds).
		/// </summary>
		private void ManageIdle()
		{
			float wanted = 0f;

			if (HasTheBall ()) 
			{
				wanted = 0f;
			} 
			else 
			{
				// The timer and duration start at 0, so the first call without the ball re-rolls
				// right away and picks the alert range.
				m_IdleReadyTimer += Time.deltaTime;
				if (m_IdleReadyTimer > m_IdleReadyTime) 
				{
					m_IdleReadyTimer = 0f;
					if (m_IdleReadyWanted > 0.5f) 
					{
						m_IdleReadyTime = UnityEngine.Random.Range (1.0f, 3.0f);
						m_IdleReadyWanted = UnityEngine.Random.Range (0.0f, 0.45f);
					} 
					else 
					{
						m_IdleReadyTime = UnityEngine.Random.Range (3.0f, 7.0f);
						m_IdleReadyWanted = UnityEngine.Random.Range (0.55f, 1.0f);
					}
				}
				wanted = m_IdleReadyWanted;
			}

			// Eases 8% of the remaining gap per call, so from 0 toward 1 it reaches 0.08 after one
			// call and about 0.57 after ten.
			m_IdleReady += (wanted - m_IdleReady) * 0.08f;

			SetAnimatorIdleReady(m_IdleReady);
		}

		/// <summary>
		/// Sprint gate for Move: a sprint adds SprintSpeedBonus until SprintMaxTime has passed;
		/// otherwise the speed is capped at the displacement threshold, and a new sprint needs
		/// input above that threshold plus 0.05 once SprintCooldownTime has elapsed.
		/// </summary>
		private void ManageSprint(ref float wantedSpeed)
		{
			if (m_Sprint)
			{
				// When the sprint runs out, the timer is reset so the cooldown counts from this
				// moment.
				if (Time.time - m_SprintTimer > this.Avatar.Stats.SprintMaxTime)
				{
					m_Sprint			= false;
					m_SprintTimer		= Time.time;
				} 
				else 
				{
					wantedSpeed			= wantedSpeed + this.Avatar.Stats.SprintSpeedBonus;					
				}				
			}
			else
			{
				// A strong input after the cooldown starts a sprint, but this call is still capped
				// below; the bonus applies from the next call.
				if (wantedSpeed > MelvoNia.Constants.Game.Effects.c_MaximumDisplacementThreshold + 0.05f)
				{
					if ((Time.time - m_SprintTimer > this.Avatar.Stats.SprintCooldownTime) && m_CanSprint)
					{
						m_Sprint = true;
						// With continuous sprint turned off, m_CanSprint is cleared and only
						// returns once input drops to the threshold plus 0.05 or below, so the
						// stick must be eased off before the next sprint.
						if (!c_ContinuousSprint)
						{
							m_CanSprint = false;
						}

						m_SprintTimer = Time.time;
					}
				}
				else
				{
					m_CanSprint = true;
				}
				wantedSpeed = Mathf.Min(wantedSpeed, MelvoNia.Constants.Game.Effects.c_MaximumDisplacementThreshold);
			}         
		}

		/// <summary>
		/// For Normal moves any increase, or a decrease smaller than one frame's acceleration, is
		/// applied at once; other cases accelerate or decelerate at the avatar's acceleration.
		/// </summary>
		private void ManageAccelAndDecel(ref float wantedSpeed, EMoveType moveType)
		{
			float acceleration = this.Avatar.Acceleration;
			// Example: at 0.2 with target 0.8 the difference is -0.6, so speed jumps to 0.8; at
			// 1.0 with target 0.5, acceleration 2 and 0.016 second frames, 0.5 exceeds 0.032, so
			// Deccel lowers it to 0.968.
			if (moveType == EMoveType.Normal && (m_RunningSpeed - wantedSpeed) < (acceleration * Time.deltaTime))
			{
				m_RunningSpeed = wantedSpeed;
				SetAnimatorRunningSpeed(m_RunningSpeed);
			}
			else if (m_RunningSpeed < wantedSpeed)
			{
				Accel (acceleration, wantedSpeed, moveType);
			} 
			else 
			{
				Deccel (acceleration, 0f, moveType);
			}
		}

		/// <summary>
		/// Maps normalized input to the blend scale: (s - 0.3) / 0.7, floored at 0, so 0.3 gives 0,
		/// 1.0 gives 1, and 1.4 gives about 1.57.
		/// </summary>
		private float GetRunningSpeedForBlendTree(float runningSpeed)
		{
			runningSpeed -= c_MoveThreshold;
			runningSpeed /= 0.7f;
			runningSpeed = Mathf.Max (runningSpeed, 0f);

			return runningSpeed;
		}

		/// <summary>
		/// Logs every request but writes the animator integer only when the state changes, so
		/// m_CurrentAnimatorState must stay in step with what was last written.
		/// </summary>
		public override void SetAnimatorState(EAnimatorState state)
		{			
			JalbeVio.Logger.Log("Animation", ((this.Avatar.GameObject as UnityEngine.Object).name + " - Avatar::SetAnimatorState: " + state));

			if(m_CurrentAnimatorState != state)
			{
				m_CurrentAnimatorState = state;

        		m_Animator.SetInteger(c_Animator_StateVar, (int)m_CurrentAnimatorState);
			}
		}

		/// <summary>
		/// Reads the blend parameter as set by the speed setters; values above 0.5 count as
		/// running, and a negative backwalk value never does.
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

		private bool IsAnimatorSlowMotion()
		{
			bool returnValue = m_Animator.GetFloat(c_Animator_SlowMotionVar) >= 0.05f;

			return returnValue;
		}

		/// <summary>
		/// Animator curves raise these values during marked parts of a clip; 0.05 or more counts as
		/// the event having happened.
		/// </summary>
		private bool IsAnimatorShooted()
		{
			bool returnValue = m_Animator.GetFloat(c_Animator_ShootedVar) >= 0.05f;

			return returnValue;
		}

		private bool IsAnimatorPassed()
		{
			bool returnValue = m_Animator.GetFloat(c_Animator_PassedVar) >= 0.05f;

			return returnValue;
		}

		private bool IsAnimatorCentered()
		{
			bool returnValue = m_Animator.GetFloat(c_Animator_CenteredVar) >= 0.05f;

			return returnValue;
		}

		private bool IsAnimatorBallControlled()
		{
			bool returnValue = m_Animator.GetFloat(c_Animator_BallControlledVar) >= 0.05f;

			return returnValue;
		}

		private bool IsAnimatorProjectable()
		{
			bool returnValue = m_Animator.GetFloat(c_Animator_ProjectableVar) >= 0.05f;

			return returnValue;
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

		/// <summary>
		/// Sets up starting values and links animatorState to animatorPreviousState in the
		/// Mecanimator; writing None here differs from the initial Count, so the state integer is
		/// written.
		/// </summary>
		private void InitMecanim()
		{
			m_Animator					= this.Avatar.Animator;
			m_RunningSpeed				= 0f;
			m_TurnBack					= false;
            this.Avatar.Height          = c_Height;
			m_ShootPassed				= false;

			m_Animator.SetStateReference("animatorState", "animatorPreviousState");

			SetAnimatorRunningSpeed(0f);
			SetAnimatorState(EAnimatorState.None);
			SetAnimatorTurnBack(false);
			SetAnimatorHasBall(false);
		}

		/// <summary>
		/// Deactivates each direct child of the SpecialSkills node, if there is one, so none start
		/// active; InitDribbles does the same for Dribbles.
		/// </summary>
		private void InitSpecialSkills()
		{
			Transform specialSkills = JalbeVio.Finder.FindTransform(this.Avatar.Transform, "SpecialSkills", false);
			if (specialSkills != null) 
			{
				foreach (Transform specialSkillGO in specialSkills) 
				{
					specialSkillGO.gameObject.SetActive(false);
				}
			}
		}

		private void InitDribbles()
		{
			Transform dribbles = JalbeVio.Finder.FindTransform(this.Avatar.Transform, "Dribbles", false);
			if (dribbles != null) 
			{
				foreach (Transform dribbleGO in dribbles) 
				{
					dribbleGO.gameObject.SetActive(false);
				}
			}
		}
		#endregion
	}
}
