/*
 * Drives one avatar of a two-sided ball game through a small state machine and decides when and
 * where it can strike an incoming ball. On entering preparation it predicts the ball's flight down
 * to the floor and the bounce after it. For each strike animation it then finds the frame at which
 * the ball reaches that animation's contact height and the floor spot to stand on, keeping the
 * first usable choice in m_BestPos. Each prepare update counts frames in m_BallOnFloorFrame and
 * fires a strike animation when the avatar stands close enough to a launch point at the matching
 * frame. Pass and shoot signals check timing and state, and Pass, Shoot and Serve compute launch
 * directions, raising the arc until the predicted path clears the OverNetPos height where it
 * crosses x = 0. All prediction arrays are shared fields, so EnterInPrepareAction must run before
 * the update, launch and best-position methods read them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XInputDotNetPure;
using JalbeVio;
using JalbeVio.FSM;
using JalbeVio.Physics;
using EEvent = MelvoNia.Constants.Event.EEvent;
using Sports.Avatar;

using Jokgu.Ball;
using Jokgu.Field;
using Jokgu.TargetSystem;

namespace Jokgu.Avatar
{
	/// <summary>
	/// Couples an Avatar actor with the inherited internal state machine. The states' own objects
	/// (States.*) call back into the Enter/Update/Exit methods here, and several methods write
	/// values into those state objects before switching to them.
	/// </summary>
	public class AvatarController : AAvatarControllerBase<AvatarController, Avatar>
	{
		#region Enumerations

		/// <summary>
		/// Quality grade of a strike, chosen from the animation type in PassShootAnim. Together
		/// with m_Late it scales pass height in Pass and picks the arc search in ComputeVelocity.
		/// Count is the "none chosen yet" value held before the first strike.
		/// </summary>
		public enum EPassShootSuccess
		{
			High,
			Medium,
			Low,
			Count,
		}	// enum EPassShootSuccess

		/// <summary>
		/// Values are indices into m_InternalStates, and Count sizes that table in the base
		/// constructor. None is -1 and has no entry, so it must never be passed to SetCurrentState
		/// or IsCurrentState.
		/// </summary>
		public enum EStatesId
		{
			None = -1,
			NoAction,
			Idle,
			IdleWithBall,
			Move,
			Service,
			PrepareAction,
			PassShoot,
			Count,
		}
		#endregion // Enumerations
		#region Constants

		/// <summary>
		/// Half-width of the band around x = 0 that IsInCounterPos accepts, for example x = 1.2
		/// counts and x = 1.6 does not.
		/// </summary>
		private const float c_AvatarNetDistance = 1.5f;
		/// <summary>
		/// Vertical component of the service direction is 0.15 + 0.25 * f + gauge * 0.2 * f, where
		/// f = c_ServiceBaseDistance / target distance. Nearer targets therefore get a steeper
		/// serve.
		/// </summary>
		private const float c_ServiceBaseYVelocity = 0.15f;
		private const float c_ServiceBaseAddYVelocity = 0.25f;
		private const float c_ServiceGaugeCoefficient = 0.2f;
		private const float c_ServiceBaseDistance = 3.0f;

		/// <summary>
		/// Horizontal distance within which the avatar counts as standing on a launch point;
		/// GetAnimDistTolerance picks the CPU or human value.
		/// </summary>
		private const float c_AnimDistTolerance = 0.75f;
		private const float c_AnimDistToleranceCPU = 0.75f;
		private const float c_AnimHeightTolerance = 0.225f;

		/// <summary>
		/// Per-animation tables. The contact frame is how many frames the animation runs before it
		/// touches the ball, the height is the ball height at contact, and the distance shifts the
		/// stand point along the ball's travel. The constructor copies each group into the c_
		/// arrays indexed by Avatar.EPassShootType.
		/// </summary>
		private const int c_HLContactFrame = 7;
		private const float c_HLHeigh = 1.176f;
		private const float c_HLDistToContact = 0.2f;

		private const int c_FLContactFrame = 6;
		private const float c_FLHeigh = 0.309f;
		private const float c_FLDistToContact = 0.0f;

		private const int c_FSContactFrame = 8;
		private const float c_FSHeigh = 0.105f;
		private const float c_FSDistToContact = 0.5f;

		private const int c_VSContactFrame = 12;
		private const float c_VSHeigh = 0.659f;
		private const float c_VSDistToContact = 0.0f;

		private const int c_SSContactFrame = 9;
		private const float c_SSHeigh = 1.177f;
		private const float c_SSDistToContact = 0.0f;

		private const int c_HCContactFrame = 9;
		private const float c_HCHeigh = 0.463f;
		private const float c_HCDistToContact = 0.0f;

		/// <summary>
		/// Reused as the maximum number of upward retries in GetVelocityForBallsThatDontTouch, not
		/// as a frame window.
		/// </summary>
		private const int c_ContactFrameTolerance = 10;

		/// <summary>
		/// Timing windows in seconds, checked in CanEndPassShoot. Acting more than 1.5 s before
		/// contact is refused, and acting between 0.5 s and 1.5 s before contact marks the strike
		/// as late.
		/// </summary>
		private const float c_PassShootTolerance = 1.5f;
		private const float c_BestPassShootTolerance = 0.5f;
		#endregion // Constants
		#region Fields

		private bool m_CanMove = true;

		/// <summary>
		/// Read by the prepare state through ShouldExitPrepareAction. It is set when no launch
		/// point exists, the ball will not clear the net height, the predicted frames run out, or a
		/// strike begins.
		/// </summary>
		private bool m_ShouldExitPrepare = false;

		/// <summary>
		/// True when the current preparation was started from a pass. LaunchAnimation then lets a
		/// human player skip the foot animations if the ball's target lies on the court.
		/// </summary>
		private bool m_ReceiveFromPass = false;

		/// <summary>
		/// Shot type id of the first launch point accepted during DetermineWhereToRunTo, or -1.
		/// GetBestPos and GetBestPosForBounce use it as an index into their filtered arrays.
		/// </summary>
		private int m_BestPos = -1;

		/// <summary>
		/// Per shot type: the prediction frame at which the animation must start (contact frame
		/// minus c_ContactFrames) and the frame of contact itself.
		/// </summary>
		private int[] m_LaunchAnimBallFrame = new int[(int)Avatar.EPassShootType.Count];
		private int[] m_ContactWithBallFrame = new int[(int)Avatar.EPassShootType.Count];
		/// <summary>
		/// False when a shot type cannot reach the ball on its direct flight. A value of (0,1,0) in
		/// m_AnimLaunchPoints marks an unused slot, because valid stand points always have y = 0.
		/// </summary>
		private bool[] m_IsThereContactWithBall = new bool[(int)Avatar.EPassShootType.Count];
		/// <summary>
		/// Floor stand point per shot type for the direct flight, rebuilt by DetermineWhereToRunTo.
		/// </summary>
		private Vector3[] m_AnimLaunchPoints = new Vector3[(int)Avatar.EPassShootType.Count];
		/// <summary>
		/// Gates both launch routines. The parameterless AnticipateAction and the LaunchAnim
		/// property are the only places that set it.
		/// </summary>
		private bool m_LaunchAnim = false;

		/// <summary>
		/// Bounce-phase data. Indices 0..Count-1 hold the first run of frames where the bounced
		/// ball is in an animation's height band, and Count..2*Count-1 hold the last such run. Any
		/// resize must therefore keep at least 2 * EPassShootType.Count entries. Frame values are
		/// relative to the start of m_BounceTrajectory.
		/// </summary>
		private Pair<int, int>[] m_LaunchAnimBounceFrame = new Pair<int, int>[c_VSContactFrame];
		private Pair<int, int>[] m_ContactWithBounceFrame = new Pair<int, int>[c_VSContactFrame];
		private bool[] m_IsThereContactWithBounce = new bool[c_VSContactFrame];
		private Pair<Vector3, Vector3>[] m_AnimLaunchPointsForBounce = new Pair<Vector3, Vector3>[c_VSContactFrame];
		/// <summary>
		/// Remembers the last InPlaceForAction value sent, so the event fires only when the
		/// in-place result changes.
		/// </summary>
		private bool m_GUIEventSent = false;

		/// <summary>
		/// Written as a side effect of YUnderZeroCondition during the direct-flight prediction,
		/// then fed into the bounce prediction. The order of the two PredictPhysic calls matters.
		/// </summary>
		private Vector3 m_VelocityBeforeBounce = Vector3.zero;
		/// <summary>
		/// Count of prepare updates since the prediction. The first m_BallTrajectory.Length values
		/// address the direct flight, and later values address the bounce (offset by that length).
		/// </summary>
		private int m_BallOnFloorFrame = 0;

		/// <summary>
		/// Predicted positions, one per physics step, for the direct flight and for the flight
		/// after the first bounce.
		/// </summary>
		private Vector3[] m_BallTrajectory = null;
		private Vector3[] m_BounceTrajectory = null;

		private NotifierManager m_NotifierManager = null;
		#region Individual data

		/*** Targetting ***/
		private Jokgu.TargetSystem.TargetSystem m_TargetSystem = null;

		/*** Remaining ***/
		private Color m_GGIColor = Color.white;

		/// <summary>
		/// Whether the avatar is CPU-driven. This selects the distance tolerance and disables the
		/// foot-animation skip in LaunchAnimation.
		/// </summary>
		private bool m_CPU = false;
		/*** Passing/shooting ***/
		private EPassShootSuccess m_SuccessLevel = EPassShootSuccess.Count;

		/// <summary>
		/// Set by CanEndPassShoot when the player acts too early for the best window. It lowers
		/// pass height and shot quality, and Pass, Shoot and ExitPassShoot clear it.
		/// </summary>
		private bool m_Late = false;

		/// <summary>
		/// Allows one switch between pass and shoot once the PassShoot state reports EndAction.
		/// ExitPassShoot resets it.
		/// </summary>
		private bool m_ChangedAction = false;

		/// <summary>
		/// Instance tables indexed by Avatar.EPassShootType, filled once in the constructor from
		/// the constants above.
		/// </summary>
		private int[] c_ContactFrames = null;
		private float[] c_Heights = null;
		private float[] c_HeightTolerances = null;
		private float[] c_DistToContact = null;
		#endregion

		#endregion // Fields
		
		#region Actions

		/// <summary>
		/// Builds the state table, starts in NoAction, subscribes to net hits and fills the
		/// per-animation tables. The subscription means BallHitTheNet can run whenever that event
		/// is sent, even outside preparation.
		/// </summary>
		public AvatarController(Avatar actor)
			: base(actor, (int)EStatesId.Count)
		{
			m_InternalStates[(int)EStatesId.Idle] = new States.AvatarControllerIdle();
			m_InternalStates[(int)EStatesId.IdleWithBall] = new States.AvatarControllerIdleWithBall();
			m_InternalStates[(int)EStatesId.Move] = new States.AvatarControllerMove();
			m_InternalStates[(int)EStatesId.PrepareAction] = new States.AvatarControllerPrepareAction();
			m_InternalStates[(int)EStatesId.PassShoot] = new States.AvatarControllerPassShoot();
			m_InternalStates[(int)EStatesId.Service] = new States.AvatarControllerService();
			m_InternalStates[(int)EStatesId.NoAction] = new States.AvatarControllerNoAction();
			// Uses ChangeState rather than assigning CurrentState, so the state machine starts in
			// NoAction from its very first update.
			m_InternalFSM.ChangeState(m_InternalStates[(int)EStatesId.NoAction]);

			// Fetches the shared notifier into the field before registering, because both the
			// registration and every later SendEvent go through m_NotifierManager.
			NotifierManager.GetInstance(ref m_NotifierManager);
			m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(BallHitTheNet), EEvent.BallHitTheNet);

			// Sizing every table by EPassShootType.Count lets each animation type's id index all
			// four tables directly.
			c_Heights = new float[(int)Avatar.EPassShootType.Count];
			c_HeightTolerances = new float[(int)Avatar.EPassShootType.Count];
			c_DistToContact = new float[(int)Avatar.EPassShootType.Count];
			c_ContactFrames = new int[(int)Avatar.EPassShootType.Count];

			c_ContactFrames[(int)Avatar.EPassShootType.HeadLow] = c_HLContactFrame;
			c_Heights[(int)Avatar.EPassShootType.HeadLow] = c_HLHeigh;
			c_DistToContact[(int)Avatar.EPassShootType.HeadLow] = c_HLDistToContact;

			c_ContactFrames[(int)Avatar.EPassShootType.FootLow] = c_FLContactFrame;
			c_Heights[(int)Avatar.EPassShootType.FootLow] = c_FLHeigh;
			c_DistToContact[(int)Avatar.EPassShootType.FootLow] = c_FLDistToContact;

			c_ContactFrames[(int)Avatar.EPassShootType.FootSlide] = c_FSContactFrame;
			c_Heights[(int)Avatar.EPassShootType.FootSlide] = c_FSHeigh;
			c_DistToContact[(int)Avatar.EPassShootType.FootSlide] = c_FSDistToContact;

			c_ContactFrames[(int)Avatar.EPassShootType.VolleyShoot] = c_VSContactFrame;
			c_Heights[(int)Avatar.EPassShootType.VolleyShoot] = c_VSHeigh;
			c_DistToContact[(int)Avatar.EPassShootType.VolleyShoot] = c_VSDistToContact;

			c_ContactFrames[(int)Avatar.EPassShootType.SexyVolleyShoot] = c_SSContactFrame;
			c_Heights[(int)Avatar.EPassShootType.SexyVolleyShoot] = c_SSHeigh;
			c_DistToContact[(int)Avatar.EPassShootType.SexyVolleyShoot] = c_SSDistToContact;

			c_ContactFrames[(int)Avatar.EPassShootType.HeadCrouch] = c_HCContactFrame;
			c_Heights[(int)Avatar.EPassShootType.HeadCrouch] = c_HCHeigh;
			c_DistToContact[(int)Avatar.EPassShootType.HeadCrouch] = c_HCDistToContact;

			// Each tolerance (except HeadLow) is the gap up to the next taller contact height, so
			// the height bands of different animations do not overlap. For example, FootLow gets
			// 0.463 - 0.309 = 0.154, which gives a band of 0.309 to 0.463.
			// DeterminePossibleContactsWithBall later caps every tolerance at
			// c_AnimHeightTolerance (0.225).
			c_HeightTolerances[(int)Avatar.EPassShootType.HeadLow] = c_AnimHeightTolerance;
			c_HeightTolerances[(int)Avatar.EPassShootType.FootLow] = c_Heights[(int)Avatar.EPassShootType.HeadCrouch] - c_Heights[(int)Avatar.EPassShootType.FootLow];
			c_HeightTolerances[(int)Avatar.EPassShootType.FootSlide] = c_Heights[(int)Avatar.EPassShootType.FootLow] - c_Heights[(int)Avatar.EPassShootType.FootSlide];
			c_HeightTolerances[(int)Avatar.EPassShootType.VolleyShoot] = c_Heights[(int)Avatar.EPassShootType.SexyVolleyShoot] - c_Heights[(int)Avatar.EPassShootType.VolleyShoot];
			c_HeightTolerances[(int)Avatar.EPassShootType.SexyVolleyShoot] = c_Heights[(int)Avatar.EPassShootType.HeadLow] - c_Heights[(int)Avatar.EPassShootType.SexyVolleyShoot];
			c_HeightTolerances[(int)Avatar.EPassShootType.HeadCrouch] = c_Heights[(int)Avatar.EPassShootType.VolleyShoot] - c_Heights[(int)Avatar.EPassShootType.HeadCrouch];
		}	// constructor

		/// <summary>
		/// When the avatar is already busy, a reanticipate request only recomputes the prediction
		/// and launch points in place, without a state change. Otherwise it records whether the
		/// ball comes from a pass and switches to PrepareAction.
		/// </summary>
		public void AnticipateAction(bool fromPass, bool reanticipate)
		{
			if (!CanDoAction())
			{
				if (reanticipate)
					EnterInPrepareAction();

				return;
			}

			m_ReceiveFromPass = fromPass;
			PrepareAction();
		}	// AnticipateAction

		/// <summary>
		/// Entry point that also arms automatic strike animations, then anticipates as a fresh,
		/// non-pass preparation.
		/// </summary>
		public void AnticipateAction()
		{
			m_LaunchAnim = true;

			AnticipateAction(false, false);
		}	// AnticipateAction

		/// <summary>
		/// Only idle, moving or no-action states may start a new action. PrepareAction, PassShoot
		/// and Service block it.
		/// </summary>
		private bool CanDoAction()
		{
			return IsCurrentState(EStatesId.Idle) || IsCurrentState(EStatesId.IdleWithBall)
					 || IsCurrentState(EStatesId.Move) || IsCurrentState(EStatesId.NoAction);
		}	// CanDoAction

		/// <summary>
		/// Unlike CanDoAction, this also reports the actor's service preparation as busy.
		/// </summary>
		private bool IsInAction()
		{
			return IsCurrentState(EStatesId.PrepareAction) || IsCurrentState(EStatesId.PassShoot)
					 || IsCurrentState(EStatesId.Service) || m_Actor.IsPreparingService;
		}	// IsInAction

		public void DetermineAction()
		{
			StartPassShoot();
		}	// DetermineAction

		public void PrepareAction()
		{
			SetCurrentState(EStatesId.PrepareAction);
		}	// PrepareAction

		/// <summary>
		/// Recomputes the whole prediction, tells listeners whether a shot or a pass-or-shot is
		/// expected, and either gives up early or picks launch points. Running it again from
		/// BallHitTheNet or AnticipateAction overwrites every prediction field.
		/// </summary>
		public void EnterInPrepareAction()
		{
			DeterminePossibleContactsWithBall();

			// TeamTouch above 1 means this team already touched the ball, so the event tag becomes
			// "Shoot" rather than "PassShoot".
			if (Ball.TeamTouch > 1)
				m_NotifierManager.SendEvent(EEvent.ActionTime, "Shoot", Team.TeamIdentifier);
			else
				m_NotifierManager.SendEvent(EEvent.ActionTime, "PassShoot", Team.TeamIdentifier);

			// Returns -1 when the predicted flight never crosses x = 0, so the check below only
			// applies to balls that do cross.
			float fVal = GetYOfTrajectoryPointForX(0.0f, m_BallTrajectory);
			// A ball from the other team that crosses x = 0 below the OverNetPos height will not
			// reach this side. Preparation ends at once and no launch points are computed.
			if (Ball.LastTouchingTeam != Team.TeamIdentifier && fVal >= 0.0f)
			{
				if (fVal < m_TargetSystem.DataTable.Field.OverNetPos.y)
				{
					m_ShouldExitPrepare = true;
					return;
				}
			}

			// The frame counter is reset only on this path, because prediction frames restart from
			// the ball's current position.
			DetermineWhereToRunTo();

			m_BallOnFloorFrame = 0;
		}	// EnterInPrepareAction

		/// <summary>
		/// Runs once per prepare update. Frame comparisons in the launch routines depend on this
		/// counter increasing by exactly one each call.
		/// </summary>
		public void UpdatePrepareAction()
		{
			m_BallOnFloorFrame++;

			// Past the end of both predicted flights there is nothing left to strike. For example,
			// with 40 direct and 30 bounce frames, preparation ends on the 70th update.
			if (m_BallOnFloorFrame >= m_BounceTrajectory.Length + m_BallTrajectory.Length)
			{
				m_ShouldExitPrepare = true;
				return;
			}

			// Sends InPlaceForAction true or false only when the in-place result flips, not on
			// every update.
			if (!m_GUIEventSent && IsInPlaceForAnyPassShoot())
			{
				m_GUIEventSent = true;
				m_NotifierManager.SendEvent(EEvent.InPlaceForAction, true, Team.TeamIdentifier);
			}
			else if (m_GUIEventSent && !IsInPlaceForAnyPassShoot())
			{
				m_GUIEventSent = false;
				m_NotifierManager.SendEvent(EEvent.InPlaceForAction, false, Team.TeamIdentifier);
			}

			// Direct-flight animations are tried before bounce animations. Each call to
			// PassShootAnim switches to PassShoot, so one that fires first may stop the state from
			// running further updates.
			LaunchAnimation();
			LaunchBounceAnimation();
		}	// UpdatePrepareAction

		/// <summary>
		/// Restores movement and clears every preparation flag so that the next preparation starts
		/// from a clean state.
		/// </summary>
		public void ExitPrepareAction()
		{
			m_Actor.MustEndAction = false;
			m_ShouldExitPrepare = false;
			m_BallOnFloorFrame = 0;

			CanMove = true;
			m_ReceiveFromPass = false;
		}	// ExitPrepareAction

		/*** Serving ***/
		public void StartService()
		{
			// Service may only start while holding the ball and not already acting.
			if (HasTheBall() && CanDoAction())
				PrepareService();
		}	// StartService

		/// <summary>
		/// Serves only if the actor is already preparing the service, so StartService must come
		/// first.
		/// </summary>
		public void EndService(float gaugePercent)
		{
			if (HasTheBall() && CanDoAction() && m_Actor.IsPreparingService)
				Serve(gaugePercent);
		}	// EndService

		/// <summary>
		/// Same direction formula as Serve, but it only asks the ball to display the predicted
		/// service path in GGIColor.
		/// </summary>
		public void EstimateServiceTrajectory(float gaugePercent)
		{
			Vector3 targetPos = m_TargetSystem.Position;
			// Zeroing z makes the distance depend only on the target's x and y. For example, a
			// target at x = 6, y = 0 gives 6.
			targetPos.z = 0.0f;

			float fTargetDist = (Vector3.zero - targetPos).magnitude;

			// Example: for a distance of 6, f = 3 / 6 = 0.5, so the vertical part is 0.15 + 0.125
			// + gauge * 0.1. That is 0.275 at an empty gauge and 0.375 at a full one.
			float fDistFactor = c_ServiceBaseDistance / fTargetDist;

			Vector3 servDir = m_TargetSystem.Position - Position;
			servDir = servDir.NormalizedSafe();
			// The direction is normalized before y is replaced, so the result is not a unit
			// vector. Its horizontal part has length at most 1.
			servDir.y = c_ServiceBaseYVelocity + c_ServiceBaseAddYVelocity * fDistFactor + gaugePercent * (c_ServiceGaugeCoefficient * fDistFactor);
			
			Ball.EstimateService(m_TargetSystem.Position, servDir, GGIColor);
		}	// EstimateServiceTrajectory

		public void PrepareService()
		{
			m_TargetSystem.SetState(Jokgu.TargetSystem.TargetSystem.EState.Service);

			if (m_Actor.HasTheBall)
			{
				m_Actor.PrepareService();
			}
		}	// PrepareService

		/// <summary>
		/// Computes the service direction, hands it and the target to the Service state object,
		/// switches to that state, and lets the target marker fade.
		/// </summary>
		public void Serve(float gaugePercent)
		{
			Vector3 targetPos = m_TargetSystem.Position;
			targetPos.z = 0.0f;

			float fTargetDist = (Vector3.zero - targetPos).magnitude;

			float fDistFactor = c_ServiceBaseDistance / fTargetDist;

			Vector3 servDir = m_TargetSystem.Position - Position;
			servDir = servDir.NormalizedSafe();
			servDir.y = c_ServiceBaseYVelocity + c_ServiceBaseAddYVelocity * fDistFactor + gaugePercent * (c_ServiceGaugeCoefficient * fDistFactor);

			(m_InternalStates[(int)EStatesId.Service] as States.AvatarControllerService).ServiceDirection = servDir;
			(m_InternalStates[(int)EStatesId.Service] as States.AvatarControllerService).ServiceTarget = m_TargetSystem.Position;
			// The Service state object must receive its direction and target before the switch,
			// since they are read from it afterwards.
			SetCurrentState(EStatesId.Service);

			m_TargetSystem.SetState(Jokgu.TargetSystem.TargetSystem.EState.DisplayAndFade);
		}	// Serve

		public void EnterInService()
		{
			Actor.Serve();
		}	// EnterInService

		public bool ServiceCanReleaseBall()
		{
			return Actor.ServiceCanReleaseBall();
		}	// ServiceCanReleaseBall

		public bool IsServiceOver()
		{
			return Actor.IsServiceOver();
		}	// IsServiceOver

		/// <summary>
		/// Clears the ownership flag only; detaching the ball itself is left to other code.
		/// </summary>
		public void ReleaseBall()
		{
			Actor.HasTheBall = false;
		}	// ReleaseBall

		/*** Pass shoot ***/
		public bool PassShootCanSendTheBall()
		{
			return Actor.PassShootCanSendTheBall();
		}	// PassShootCanSendTheBall

		public bool IsPassShootOver()
		{
			return Actor.IsPassShootOver();
		}	// IsPassShootOver

		/// <summary>
		/// Polled by the PrepareAction state to decide when to leave.
		/// </summary>
		public bool ShouldExitPrepareAction()
		{
			return m_ShouldExitPrepare;
		}	// ShouldExitPrepareAction
		#endregion // Actions
		
		#region Internals

		/// <summary>
		/// Both constants are currently 0.75, so CPU and human players get the same tolerance
		/// unless one of them is changed.
		/// </summary>
		private float GetAnimDistTolerance()
		{
			if (m_CPU)
				return c_AnimDistToleranceCPU;
			else
			{
				return c_AnimDistTolerance;
			}
		}	// GetAnimDistTolerance

		/// <summary>
		/// Fires a direct-flight strike only on the exact frame where that animation must begin,
		/// and only if the avatar is within tolerance of its stand point. A single missed update
		/// loses that animation.
		/// </summary>
		private void LaunchAnimation()
		{
			if (!m_LaunchAnim)
				return;

			int i = 0;
			float fDist = 0.0f;
			for (i = 0; i < (int)Avatar.EPassShootType.Count; ++i)
			{
				// A human player receiving a pass whose target lands on the court never gets the
				// foot slide or low foot animations from the direct flight.
				if (!m_CPU && m_ReceiveFromPass && WillHitTheCourt(Ball.Target) &&
					(i == (int)Avatar.EPassShootType.FootSlide || i == (int)Avatar.EPassShootType.FootLow))
					continue;

				if (!m_IsThereContactWithBall[i])
					continue;

				fDist = (Position - m_AnimLaunchPoints[i]).magnitude;

				// Example: with launch frame 20, the check passes only on the 20th prepare update,
				// and only if the avatar is under 0.75 units from the point.
				if (m_BallOnFloorFrame == m_LaunchAnimBallFrame[i] && fDist < GetAnimDistTolerance())
				{
					PassShootAnim(i);
				}
			}
		}	// LaunchAnimation

		/// <summary>
		/// Tries, for each shot type, the first and then the last height-band segment of the
		/// bounce.
		/// </summary>
		private void LaunchBounceAnimation()
		{
			if (!m_LaunchAnim)
				return;

			int i = 0;
			// The backward bands live at offset Count in the bounce arrays, matching how
			// DeterminePossibleContactsWithBall stores them.
			int iBounceCount = (int)Avatar.EPassShootType.Count;
			int index = 0;
			int ballTrajectoryLength = m_BallTrajectory.Length;

			for (i = 0; i < (int)Avatar.EPassShootType.Count; ++i)
			{
				index = i;
				LaunchBounceForth(i, index, ballTrajectoryLength);
				// The same shot type id i still selects the animation, while index selects the
				// backward slot.
				index = i + iBounceCount;
				LaunchBounceBack(i, index, ballTrajectoryLength);
			}
		}	// LaunchBounceAnimation

		/// <summary>
		/// Measures how far the avatar is from the floor segment the bounced ball sweeps through
		/// the height band. Inside the segment's x range it uses the point on the line at the
		/// avatar's x; outside that range it uses the nearer end point. It fires the animation
		/// anywhere within the band's frame window, shifted past the direct flight.
		/// </summary>
		private void LaunchBounceBack(int i, int index, int ballTrajectoryLength)
		{
			float fDist = 0.0f;
			
			if (m_AnimLaunchPointsForBounce[index] == null)
				return;

			Vector2 first = new Vector2(m_AnimLaunchPointsForBounce[index].A.x, m_AnimLaunchPointsForBounce[index].A.z);
			Vector2 second = new Vector2(m_AnimLaunchPointsForBounce[index].B.x, m_AnimLaunchPointsForBounce[index].B.z);

			float a, b;
			// The coefficients are used as z = a * x + b in the x-z plane.
			Matht.GetLineEquationCoef(first, second, out a, out b);

			float fMaxX = Math.Max(first.x, second.x);
			float fMinX = Math.Min(first.x, second.x);

			if (Position.x >= fMinX && Position.x <= fMaxX)
			{
				Vector3 projPos = new Vector3(Position.x, 0.0f, a * Position.x + b);

				fDist = (Position - projPos).magnitude;
			}	// if (Position.x >= fMinX && Position.x <= fMaxX)
			else
			{
				fDist = Mathf.Min((Position - m_AnimLaunchPointsForBounce[index].A).magnitude, (Position - m_AnimLaunchPointsForBounce[index].B).magnitude);
			}	// else

			// Unlike the direct case, any frame from A to B (inclusive, plus the direct flight
			// length) qualifies. This lets the strike start while the bounced ball stays inside
			// the height band.
			if (m_IsThereContactWithBounce[index] && m_BallOnFloorFrame >= m_LaunchAnimBounceFrame[index].A + ballTrajectoryLength
					&& m_BallOnFloorFrame <= m_LaunchAnimBounceFrame[index].B + ballTrajectoryLength && fDist < GetAnimDistTolerance())
			{
				PassShootAnim(i);
			}
		}	// LaunchBounceBack

		/// <summary>
		/// Same test as LaunchBounceBack, applied to the first height-band segment after the
		/// bounce.
		/// </summary>
		private void LaunchBounceForth(int i, int index, int ballTrajectoryLength)
		{
			float fDist = 0.0f;

			if (m_AnimLaunchPointsForBounce[index] == null)
				return;

			Vector2 first = new Vector2(m_AnimLaunchPointsForBounce[index].A.x, m_AnimLaunchPointsForBounce[index].A.z);
			Vector2 second = new Vector2(m_AnimLaunchPointsForBounce[index].B.x, m_AnimLaunchPointsForBounce[index].B.z);

			float a, b;
			Matht.GetLineEquationCoef(first, second, out a, out b);

			float fMaxX = Math.Max(first.x, second.x);
			float fMinX = Math.Min(first.x, second.x);

			if (Position.x >= fMinX && Position.x <= fMaxX)
			{
				Vector3 projPos = new Vector3(Position.x, 0.0f, a * Position.x + b);

				fDist = (Position - projPos).magnitude;
			}	// if (Position.x >= fMinX && Position.x <= fMaxX)
			else
			{
				fDist = Mathf.Min((Position - m_AnimLaunchPointsForBounce[index].A).magnitude, (Position - m_AnimLaunchPointsForBounce[index].B).magnitude);
			}	// else

			if (m_IsThereContactWithBounce[index] && m_BallOnFloorFrame >= m_LaunchAnimBounceFrame[index].A + ballTrajectoryLength
					&& m_BallOnFloorFrame <= m_LaunchAnimBounceFrame[index].B + ballTrajectoryLength && fDist < GetAnimDistTolerance())
			{
				PassShootAnim(i);
			}
		}	// LaunchBounceForth

		/// <summary>
		/// Fills every per-animation prediction field. The ball's current flight is predicted to
		/// the floor, then the bounce after it. For each animation it records the contact frame on
		/// the direct flight and the first and last frame runs where the bounced ball is inside the
		/// animation's height band.
		/// </summary>
		private void DeterminePossibleContactsWithBall()
		{
			int fContactCount = (int)Avatar.EPassShootType.Count;
			Pair<int, int> contactWithBounce = new Pair<int, int>(-1, -1);
			float fYTolerance = 0.0f;

			// YUnderZeroCondition stops the prediction once the ball is at or below 0.1 after at
			// least 0.5 s, and stores the velocity used for the bounce below.
			m_BallTrajectory = PhysicPrediction.PredictPhysic(Ball.Position, Ball.rigidbody.velocity, YUnderZeroCondition);

			int i = 0;
			int frameCount = 0;

			for (; i < fContactCount; ++i)
			{
				// The last frame at or above the contact height is where the descending ball drops
				// to that height. -1 means it never gets that high.
				frameCount = WhichFrameBallAtYBackToStart(c_Heights[i], m_BallTrajectory);
				m_ContactWithBallFrame[i] = frameCount;
				// Example: contact at frame 30 with a 7-frame HeadLow lead gives a launch at frame
				// 23. A contact before frame 7, or -1, gives a negative value and no direct
				// contact.
				m_LaunchAnimBallFrame[i] = frameCount - c_ContactFrames[i];
				if (m_LaunchAnimBallFrame[i] < 0)
				{
					m_IsThereContactWithBall[i] = false;
				}	// if (m_LaunchAnimBallFrame[i] < 0)
				else
				{
					m_IsThereContactWithBall[i] = true;
				}	// else
			}

			Vector3 velAfterBounce
				= PhysicPrediction.PredictBounceVelocity(m_VelocityBeforeBounce, Vector3.up, Ball.FrictionCoef, Ball.ReflectionCoef);
			// The bounce flight starts at the last direct-flight point. BounceCondition ends it
			// when the ball is back at 0.1 after at least 0.3 s.
			m_BounceTrajectory = PhysicPrediction.PredictPhysic(m_BallTrajectory[m_BallTrajectory.Length - 1], velAfterBounce, BounceCondition);

			i = 0;

			for (; i < fContactCount; ++i)
			{
				// Caps each band at 0.225 above the contact height.
				fYTolerance = Mathf.Min(c_HeightTolerances[i], c_AnimHeightTolerance);
				contactWithBounce
					 = WhichFramesBallBetweenYs(c_Heights[i], c_Heights[i] + fYTolerance, m_BounceTrajectory);

				// A band that runs into the end of the bounce flight leaves B at -1, so it counts
				// as no contact.
				if (contactWithBounce.A == -1 || contactWithBounce.B == -1)
				{
					m_IsThereContactWithBounce[i] = false;
				}	// if (contactWithBounce.A == -1 || contactWithBounce.B == -1)
				else
				{
					m_IsThereContactWithBounce[i] = true;
				}	// else

				m_ContactWithBounceFrame[i] = contactWithBounce;

				// Bounce launch frames are relative to the bounce flight; LaunchBounce* and
				// CanEndPassShoot add the direct flight length later.
				m_LaunchAnimBounceFrame[i] = new Pair<int, int>(contactWithBounce.A - c_ContactFrames[i],
					contactWithBounce.B - c_ContactFrames[i]);
			}	// for (; i < fContactCount; ++i)

			i = 0;
			int index = 0;

			for (; i < fContactCount; ++i)
			{
				// Backward slots sit Count entries after the forward ones, but the contact frame
				// lead is still looked up by the shot type i.
				index = i + fContactCount;
				fYTolerance = Mathf.Min(c_HeightTolerances[i], c_AnimHeightTolerance);
				// Scanning from the end finds the last band run. A run that reaches frame 0 leaves
				// A at -1 and counts as no contact.
				contactWithBounce
					 = WhichFramesBallBetweenYsBackToStart(c_Heights[i], c_Heights[i] + fYTolerance, m_BounceTrajectory);

				if (contactWithBounce.A == -1 || contactWithBounce.B == -1)
				{
					m_IsThereContactWithBounce[index] = false;
				}	// if (contactWithBounce.A == -1 || contactWithBounce.B == -1)
				else
				{
					m_IsThereContactWithBounce[index] = true;
				}	// else

				m_ContactWithBounceFrame[index] = contactWithBounce;

				m_LaunchAnimBounceFrame[index] = new Pair<int, int>(contactWithBounce.A - c_ContactFrames[i],
					contactWithBounce.B - c_ContactFrames[i]);
			}	// for (; i < fContactCount; ++i)
		}	// DeterminePossibleContactsWithBall

		/// <summary>
		/// Resets all launch points and then tries, in fixed priority order, the direct flight, the
		/// first bounce band and the last bounce band. The first launch point that passes sets
		/// m_BestPos. If none passes, preparation is flagged to end.
		/// </summary>
		private void DetermineWhereToRunTo()
		{
			bool canDoVolley = false;
			bool canDoSexyVolley = false;
			bool canDoHeadCrouch = false;
			bool alreadySet = false;

			for (int i = 0; i < m_AnimLaunchPoints.Length; ++i)
			{
				// (0,1,0) marks an unused slot, since GetAnimLaunchPoints and GetBestPos skip any
				// point with y >= 1. The loop also clears bounce slot i + Count, which covers all
				// 2 * Count bounce entries.
				m_AnimLaunchPoints[i] = new Vector3(0.0f, 1.0f, 0.0f);
				m_AnimLaunchPointsForBounce[i] = new Pair<Vector3, Vector3>(
					new Vector3(0.0f, 1.0f, 0.0f), new Vector3(0.0f, 1.0f, 0.0f));
				m_AnimLaunchPointsForBounce[i + m_AnimLaunchPoints.Length] = new Pair<Vector3, Vector3>(
					new Vector3(0.0f, 1.0f, 0.0f), new Vector3(0.0f, 1.0f, 0.0f));
			}
			
			// Exactly one of the three restricted animations is allowed: the volley on the team's
			// first touch, the other volley on the second, and the crouching header on any other
			// count.
			if (Ball.TeamTouch == 1)
				canDoVolley = true;
			else if (Ball.TeamTouch == 2)
				canDoSexyVolley = true;
			else
				canDoHeadCrouch = true;

			// alreadySet is shared across the three calls, so a direct-flight point always takes
			// priority over bounce points for m_BestPos.
			ComputeLaunchPos(canDoVolley, canDoSexyVolley, canDoHeadCrouch, ref alreadySet);
			ComputeLaunchPosForBounceForth(canDoVolley, canDoSexyVolley, canDoHeadCrouch, ref alreadySet);
			ComputeLaunchPosForBounceBack(canDoVolley, canDoSexyVolley, canDoHeadCrouch, ref alreadySet);

			// No usable launch point anywhere means the avatar cannot strike, so the prepare state
			// is told to leave.
			m_ShouldExitPrepare = !alreadySet;
		}	// DetermineWhereToRunTo

		/// <summary>
		/// Checks shot types in the order sexy volley, volley, head low, head crouch, foot low,
		/// foot slide. That order decides which one becomes m_BestPos. Types that are not allowed,
		/// or whose launch frame is not above 0, lose their contact flag.
		/// </summary>
		private void ComputeLaunchPos(bool canDoVolley, bool canDoSexyVolley, bool canDoHeadCrouch, ref bool alreadySet)
		{
			int id = (int)Avatar.EPassShootType.SexyVolleyShoot;
			int iFrameBeforeContact = m_LaunchAnimBallFrame[id];
			// Requires a launch frame above 0, so an animation that would have to start on the
			// current frame is also dropped here.
			if (iFrameBeforeContact > 0 && canDoSexyVolley)
			{
				ComputeLaunchAnimPos(ref alreadySet, iFrameBeforeContact, id);
			}
			else
				m_IsThereContactWithBall[id] = false;

			id = (int)Avatar.EPassShootType.VolleyShoot;
			iFrameBeforeContact = m_LaunchAnimBallFrame[id];
			if (iFrameBeforeContact > 0 && canDoVolley)
			{
				ComputeLaunchAnimPos(ref alreadySet, iFrameBeforeContact, id);
			}
			else
				m_IsThereContactWithBall[id] = false;

			id = (int)Avatar.EPassShootType.HeadLow;
			iFrameBeforeContact = m_LaunchAnimBallFrame[id];
			if (iFrameBeforeContact > 0)
			{
				ComputeLaunchAnimPos(ref alreadySet, iFrameBeforeContact, id);
			}
			else
				m_IsThereContactWithBall[id] = false;

			id = (int)Avatar.EPassShootType.HeadCrouch;
			iFrameBeforeContact = m_LaunchAnimBallFrame[id];
			if (iFrameBeforeContact > 0 && canDoHeadCrouch)
			{
				ComputeLaunchAnimPos(ref alreadySet, iFrameBeforeContact, id);
			}
			else
				m_IsThereContactWithBall[id] = false;

			id = (int)Avatar.EPassShootType.FootLow;
			iFrameBeforeContact = m_LaunchAnimBallFrame[id];
			if (iFrameBeforeContact > 0)
			{
				ComputeLaunchAnimPos(ref alreadySet, iFrameBeforeContact, id);
			}
			else
				m_IsThereContactWithBall[id] = false;

			id = (int)Avatar.EPassShootType.FootSlide;
			iFrameBeforeContact = m_LaunchAnimBallFrame[id];
			if (iFrameBeforeContact > 0)
			{
				ComputeLaunchAnimPos(ref alreadySet, iFrameBeforeContact, id);
			}
			else
				m_IsThereContactWithBall[id] = false;
		}	// ComputeLaunchPos

		/// <summary>
		/// Same priority order for the first bounce band. For head low and both foot animations, a
		/// missing contact already leaves the flag false, so no else branch is needed to clear it.
		/// </summary>
		private void ComputeLaunchPosForBounceForth(bool canDoVolley, bool canDoSexyVolley, bool canDoHeadCrouch, ref bool alreadySet)
		{
			int id = (int)Avatar.EPassShootType.SexyVolleyShoot;
			if (m_IsThereContactWithBounce[id] && canDoSexyVolley)
			{
				ComputeLaunchAnimPosForBounce(ref alreadySet, id, id);
			}
			else
				m_IsThereContactWithBounce[id] = false;

			id = (int)Avatar.EPassShootType.VolleyShoot;
			if (m_IsThereContactWithBounce[id] && canDoVolley)
			{
				ComputeLaunchAnimPosForBounce(ref alreadySet, id, id);
			}
			else
				m_IsThereContactWithBounce[id] = false;

			id = (int)Avatar.EPassShootType.HeadLow;
			if (m_IsThereContactWithBounce[id])
			{
				ComputeLaunchAnimPosForBounce(ref alreadySet, id, id);
			}

			id = (int)Avatar.EPassShootType.HeadCrouch;
			if (m_IsThereContactWithBounce[id] && canDoHeadCrouch)
			{
				ComputeLaunchAnimPosForBounce(ref alreadySet, id, id);
			}
			else
				m_IsThereContactWithBounce[id] = false;

			id = (int)Avatar.EPassShootType.FootLow;
			if (m_IsThereContactWithBounce[id])
			{
				ComputeLaunchAnimPosForBounce(ref alreadySet, id, id);
			}

			id = (int)Avatar.EPassShootType.FootSlide;
			if (m_IsThereContactWithBounce[id])
			{
				ComputeLaunchAnimPosForBounce(ref alreadySet, id, id);
			}
		}	// ComputeLaunchPosForBounceForth

		/// <summary>
		/// Same as the forward pass, but it reads and writes the backward slots at Count + id while
		/// taking contact distances from id.
		/// </summary>
		private void ComputeLaunchPosForBounceBack(bool canDoVolley, bool canDoSexyVolley, bool canDoHeadCrouch, ref bool alreadySet)
		{
			int id = (int)Avatar.EPassShootType.SexyVolleyShoot;
			int idLaunchPoint = (int)Avatar.EPassShootType.Count + id;
			if (m_IsThereContactWithBounce[idLaunchPoint] && canDoSexyVolley)
			{
				ComputeLaunchAnimPosForBounce(ref alreadySet, id, idLaunchPoint);
			}
			else
				m_IsThereContactWithBounce[idLaunchPoint] = false;

			id = (int)Avatar.EPassShootType.VolleyShoot;
			idLaunchPoint = (int)Avatar.EPassShootType.Count + id;
			if (m_IsThereContactWithBounce[idLaunchPoint] && canDoVolley)
			{
				ComputeLaunchAnimPosForBounce(ref alreadySet, id, idLaunchPoint);
			}
			else
				m_IsThereContactWithBounce[idLaunchPoint] = false;

			id = (int)Avatar.EPassShootType.HeadLow;
			idLaunchPoint = (int)Avatar.EPassShootType.Count + id;
			if (m_IsThereContactWithBounce[idLaunchPoint])
			{
				ComputeLaunchAnimPosForBounce(ref alreadySet, id, idLaunchPoint);
			}

			id = (int)Avatar.EPassShootType.HeadCrouch;
			idLaunchPoint = (int)Avatar.EPassShootType.Count + id;
			if (m_IsThereContactWithBounce[idLaunchPoint] && canDoHeadCrouch)
			{
				ComputeLaunchAnimPosForBounce(ref alreadySet, id, idLaunchPoint);
			}
			else
				m_IsThereContactWithBounce[idLaunchPoint] = false;

			id = (int)Avatar.EPassShootType.FootLow;
			idLaunchPoint = (int)Avatar.EPassShootType.Count + id;
			if (m_IsThereContactWithBounce[idLaunchPoint])
			{
				ComputeLaunchAnimPosForBounce(ref alreadySet, id, idLaunchPoint);
			}

			id = (int)Avatar.EPassShootType.FootSlide;
			idLaunchPoint = (int)Avatar.EPassShootType.Count + id;
			if (m_IsThereContactWithBounce[idLaunchPoint])
			{
				ComputeLaunchAnimPosForBounce(ref alreadySet, id, idLaunchPoint);
			}
		}	// ComputeLaunchPosForBounceBack

		/// <summary>
		/// Stand point is the ball's position at the contact frame, pushed along the ball's
		/// horizontal travel toward its target by the animation's contact distance, then dropped to
		/// the floor.
		/// </summary>
		private void ComputeLaunchAnimPos(ref bool alreadySet, int frameCountBeforeContact, int animId)
		{
			// The launch frame plus the animation lead equals the contact frame found in
			// DeterminePossibleContactsWithBall.
			Vector3 nextBallPos = m_BallTrajectory[frameCountBeforeContact + c_ContactFrames[animId]];
			Vector3 ballDir = Ball.Target - Ball.Position;
			ballDir.y = 0.0f;
			ballDir = ballDir.NormalizedSafe();

			m_AnimLaunchPoints[animId] = nextBallPos + ballDir * c_DistToContact[animId];
			m_AnimLaunchPoints[animId].y = 0.0f;

			// A stand point on the far side of x = 0 from the avatar's own side is discarded.
			// Example: a left-side avatar with a point at x = 0.3 gets the sentinel back and no
			// contact.
			if ((IsLeftSide && m_AnimLaunchPoints[animId].x >= 0.0f) || (!IsLeftSide && m_AnimLaunchPoints[animId].x <= 0.0f))
			{
				m_AnimLaunchPoints[animId] = new Vector3(0.0f, 1.0f, 0.0f);
				m_IsThereContactWithBall[animId] = false;
				return;
			}	// if ((IsLeftSide && m_AnimLaunchPoints[animId].x >= 0.0f) || (!IsLeftSide && m_AnimLaunchPoints[animId].x <= 0.0f))

			// Only the first accepted call in a DetermineWhereToRunTo pass sets m_BestPos, so
			// callers' order defines priority.
			if (!alreadySet)
			{
				m_BestPos = animId;
				alreadySet = true;
			}	// if (!alreadySet)
		}	// ComputeLaunchAnimPos

		/// <summary>
		/// Builds the two floor points at the start and end of a bounce height-band run, each
		/// shifted by the contact distance along the ball's travel. Only the first point is checked
		/// against the avatar's side.
		/// </summary>
		private void ComputeLaunchAnimPosForBounce(ref bool alreadySet, int animId, int idLaunchPoint)
		{
			Vector3 result;
			Pair<Vector3, Vector3> nextBallPos = new Pair<Vector3, Vector3>(new Vector3(0.0f, 1.0f, 0.0f), new Vector3(0.0f, 1.0f, 0.0f));

			// These frame indices came from the same run, so they are valid only when the contact
			// flag for idLaunchPoint is set. Callers check that flag first.
			result = m_BounceTrajectory[m_ContactWithBounceFrame[idLaunchPoint].A];
			result.y = 0.0f;
			nextBallPos.A = result;

			result = m_BounceTrajectory[m_ContactWithBounceFrame[idLaunchPoint].B];
			result.y = 0.0f;
			nextBallPos.B = result;

			Vector3 ballDir = Ball.Target - Ball.Position;
			ballDir.y = 0.0f;
			ballDir = ballDir.NormalizedSafe();

			m_AnimLaunchPointsForBounce[idLaunchPoint].A = nextBallPos.A + ballDir * c_DistToContact[animId];
			m_AnimLaunchPointsForBounce[idLaunchPoint].B = nextBallPos.B + ballDir * c_DistToContact[animId];

			if ((IsLeftSide && m_AnimLaunchPointsForBounce[idLaunchPoint].A.x >= 0.0f)
				|| (!IsLeftSide && m_AnimLaunchPointsForBounce[idLaunchPoint].A.x <= 0.0f))
			{
				m_IsThereContactWithBounce[idLaunchPoint] = false;
				return;
			}

			if (!alreadySet)
			{
				m_BestPos = animId;
				alreadySet = true;
			}	// if (!alreadySet)
		}	// ComputeLaunchAnimPosForBounce

		/// <summary>
		/// Stop test for the direct-flight prediction. It also captures the velocity at that moment
		/// for the bounce prediction.
		/// </summary>
		private bool YUnderZeroCondition(Vector3 position, Vector3 velocity, float time)
		{
			// The 0.5 s minimum keeps a ball that starts low, for example right after a strike,
			// from ending the prediction at once.
			if (position.y <= 0.1f && time >= 0.5f)
			{
				m_VelocityBeforeBounce = velocity;
				return true;
			}

			return false;
		}	// YUnderZeroCondition

		/// <summary>
		/// Stop test for the bounce flight, with a shorter 0.3 s minimum since the ball starts at
		/// floor level.
		/// </summary>
		private bool BounceCondition(Vector3 position, Vector3 velocity, float time)
		{
			if (position.y <= 0.1f && time >= 0.3f)
			{
				return true;
			}	// if (position.y <= 0.1f)

			return false;
		}	// BounceCondition

		/// <summary>
		/// Scans from the end, so it returns the last frame at or above y. For a
		/// rising-then-falling arc, that is where the ball comes back down through y.
		/// </summary>
		private int WhichFrameBallAtYBackToStart(float y, Vector3[] trajectory)
		{
			for (int i = trajectory.Length - 1; i >= 0; --i)
			{
				if (trajectory[i].y >= y)
					return i;
			}

			return -1;
		}	// WhichFrameBallAtYBackToStart

		/// <summary>
		/// Returns the last contiguous run of frames inside [yStart, yEnd] as (first, last inside).
		/// A is the frame just before the run, because it is set on the first outside frame met
		/// while scanning backward. Either end stays -1 if the run is not closed.
		/// </summary>
		private Pair<int, int> WhichFramesBallBetweenYsBackToStart(float yStart, float yEnd, Vector3[] trajectory)
		{
			Pair<int, int> result = new Pair<int, int>(-1, -1);

			int i = trajectory.Length - 1;
			bool markSet = false;
			
			for (; i >= 0; --i)
			{
				if (trajectory[i].y >= yStart && trajectory[i].y <= yEnd)
				{
					if (!markSet)
					{
						result.B = i;
						markSet = true;
					}	// if (!markSet)
				}	// if (trajectory[i].y >= yStart && trajectory[i].y <= yEnd)
				else
				{
					// A stays -1 if the run continues to frame 0.
					if (markSet)
					{
						result.A = i;
						return result;
					}	// if (markSet)
				}	// else
			}	// for (; i >= 0; --i)

			return result;
		}	// WhichFramesBallBetweenYsBackToStart

		/// <summary>
		/// Forward mirror of the backward search. A is the first frame inside the band and B is the
		/// first frame after it leaves. B stays -1 if the band lasts to the end of the trajectory.
		/// </summary>
		private Pair<int, int> WhichFramesBallBetweenYs(float yStart, float yEnd, Vector3[] trajectory)
		{
			Pair<int, int> result = new Pair<int, int>(-1, -1);

			bool markSet = false;

			for (int i = 0; i < trajectory.Length; ++i)
			{
				if (trajectory[i].y >= yStart && trajectory[i].y <= yEnd)
				{
					if (!markSet)
					{
						result.A = i;
						markSet = true;
					}	// if (!markSet)
				}	// if (trajectory[i].y >= yStart && trajectory[i].y <= yEnd)
				else
				{
					if (markSet)
					{
						result.B = i;
						return result;
					}	// if (markSet)
				}	// else
			}	// for (int i = 0; i < trajectory.Length; ++i)

			return result;
		}	// WhichFramesBallBetweenYs

		/// <summary>
		/// Scans the direct flight backward for the last pair of points straddling x and returns
		/// the later index. It returns -1 when the flight never crosses x or has fewer than two
		/// points.
		/// </summary>
		private int HowManyFrameBeforeBallAtX(float x)
		{
			for (int i = m_BallTrajectory.Length - 1; i > 0; --i)
			{
				if ((m_BallTrajectory[i - 1].x <= x && m_BallTrajectory[i].x >= x)
					|| (m_BallTrajectory[i - 1].x >= x && m_BallTrajectory[i].x <= x))
				{
					return i;
				}
			}

			return -1;
		}	// HowManyFrameBeforeBallAtX

		/// <summary>
		/// Finds the first pair of consecutive points straddling x and returns the later point's
		/// height, without interpolation. -1 means no crossing, which is below any positive minimum
		/// height.
		/// </summary>
		public float GetYOfTrajectoryPointForX(float x, Vector3[] trajectory)
		{
			for (int i = 1; i < trajectory.Length; ++i)
			{
				if ((trajectory[i - 1].x <= x && trajectory[i].x >= x)
					|| (trajectory[i - 1].x >= x && trajectory[i].x <= x))
				{
					return trajectory[i].y;
				}
			}

			return -1.0f;
		}	// GetYOfTrajectoryPointForX
		#endregion // Internals

		/// <summary>
		/// Filters the direct launch points, then tries the entry at position m_BestPos of that
		/// filtered list before scanning all of them. It returns the first point whose time to
		/// launch exceeds distance / 6 * 1.15. Example: a point 3 units away needs more than 0.575
		/// s. If none qualifies it returns the ball's target.
		/// </summary>
		public Vector3 GetBestPos()
		{
			Pair<Vector3, float>[] animPoints = GetAnimLaunchPoints();

			float fDist = 0.0f;

			// The bounds check matters because the filtered array can be shorter than the number
			// of shot types.
			if (m_BestPos != -1 && m_BestPos < animPoints.Length)
			{
				fDist = (animPoints[m_BestPos].A - Position).magnitude;
				if (animPoints[m_BestPos].A.y < 1.0f && animPoints[m_BestPos].B > fDist / 6.0f * 1.15f)
				{
					return animPoints[m_BestPos].A;
				}
			}	// if (m_BestPos != -1 && m_BestPos < animPoints.Length)

			for (int i = 0; i < animPoints.Length; ++i)
			{
				fDist = (animPoints[i].A - Position).magnitude;
				if (animPoints[i].A.y < 1.0f && animPoints[i].B > fDist / 6.0f * 1.15f)
				{
					return animPoints[i].A;
				}
			}	// for (int i = 0; i < animPoints.Length; ++i)

			return Ball.Target;
		}	// GetBestPos

		/// <summary>
		/// Same selection as GetBestPos, but over the bounce launch points and their times measured
		/// from the start of the direct flight.
		/// </summary>
		public Vector3 GetBestPosForBounce()
		{
			Pair<Vector3, float>[] animPoints = GetAnimLaunchPointsForBounce();

			float fDist = 0.0f;

			if (m_BestPos != -1 && m_BestPos < animPoints.Length)
			{
				fDist = (animPoints[m_BestPos].A - Position).magnitude;
				if (animPoints[m_BestPos].A.y < 1.0f && animPoints[m_BestPos].B > fDist / 6.0f * 1.15f)
				{
					return animPoints[m_BestPos].A;
				}
			}	// if (m_BestPos != -1)

			for (int i = 0; i < animPoints.Length; ++i)
			{
				fDist = (animPoints[i].A - Position).magnitude;
				if (animPoints[i].A.y < 1.0f && animPoints[i].B > fDist / 6.0f * 1.15f)
				{
					return animPoints[i].A;
				}
			}	// for (int i = 0; i < animPoints.Length; ++i)

			return Ball.Target;
		}	// GetBestPosForBounce

		/// <summary>
		/// index refers to the filtered array from GetAnimLaunchPoints, not to a shot type. The
		/// point is accepted without the 1.15 margin used in GetBestPos, so here a point 3 units
		/// away needs only 0.5 s. Otherwise it falls back to GetBestPos.
		/// </summary>
		public Vector3 GetAnimLaunchPos(int index)
		{
			Pair<Vector3, float>[] animPoints = GetAnimLaunchPoints();

			float fDist = (animPoints[index].A - Position).magnitude;
			if (animPoints[index].A.y < 1.0f && animPoints[index].B > fDist / 6.0f)
			{
				int i = 0;
				bool found = true;

				while (i < m_AnimLaunchPointsForBounce.Length && found)
				{
					if (animPoints[index].A == m_AnimLaunchPoints[i])
						found = false;
					else
						++i;
				}

				return animPoints[index].A;
			}
			else
				return GetBestPos();
		}	// GetAnimLaunchPos

		/// <summary>
		/// Same test over the filtered bounce points. A rejected point falls back to GetBestPos,
		/// the direct-flight choice.
		/// </summary>
		public Vector3 GetAnimLaunchPosForBounce(int index)
		{
			Pair<Vector3, float>[] animPoints = GetAnimLaunchPointsForBounce();

			float fDist = (animPoints[index].A - Position).magnitude;
			if (animPoints[index].A.y < 1.0f && animPoints[index].B > fDist / 6.0f)
			{
				int i = 0;
				bool found = true;

				while (i < m_AnimLaunchPointsForBounce.Length && found)
				{
					if (animPoints[index].A == m_AnimLaunchPointsForBounce[i].A)
						found = false;
					else
						++i;
				}

				return animPoints[index].A;
			}
			else
				return GetBestPos();
		}	// GetAnimLaunchPosForBounce

		/// <summary>
		/// Returns each used direct stand point paired with seconds until its animation must start:
		/// the launch frame times the physics step. Example: launch frame 25 at a 0.02 s step gives
		/// 0.5 s.
		/// </summary>
		public Pair<Vector3, float>[] GetAnimLaunchPoints()
		{
			List<Pair<Vector3, float>> result = new List<Pair<Vector3, float>>();

			for (int i = 0; i < m_AnimLaunchPoints.Length; ++i)
			{
				if (m_AnimLaunchPoints[i].y < 1.0f)
				{
					// m_LaunchAnimBallFrame is indexed by i here, so this stays aligned with
					// m_AnimLaunchPoints only because both share shot type order.
					result.Add(new Pair<Vector3, float>(m_AnimLaunchPoints[i], m_LaunchAnimBallFrame[i] * Time.fixedDeltaTime));
				}
			}	// for (int i = 0; i < m_AnimLaunchPoints.Length; ++i)

			return result.ToArray();
		}	// GetAnimLaunchPoints

		/// <summary>
		/// Lists the first point of every bounce band with contact, timed from the start of the
		/// direct flight by adding its length to the bounce launch frame.
		/// </summary>
		public Pair<Vector3, float>[] GetAnimLaunchPointsForBounce()
		{
			List<Pair<Vector3, float>> result = new List<Pair<Vector3, float>>();

			for (int i = 0; i < m_AnimLaunchPointsForBounce.Length; ++i)
			{
				if (m_IsThereContactWithBounce[i])
				{
					// Any exception while reading an entry is logged and that entry is skipped, so
					// the returned array may be shorter.
					try
					{
						result.Add(new Pair<Vector3, float>(m_AnimLaunchPointsForBounce[i].A, (m_LaunchAnimBounceFrame[i].A + m_BallTrajectory.Length) * Time.fixedDeltaTime));
					}	// try
					catch (Exception e)
					{
						Logger.Log("Error", string.Empty + e);
						Logger.Log("Error", "m_AnimLaunchPointsForBounce : " + m_AnimLaunchPointsForBounce);
						Logger.Log("Error", "m_AnimLaunchPointsForBounce[" + i + "] : " + m_AnimLaunchPointsForBounce[i]);
						Logger.Log("Error", "m_BallTrajectory : " + m_BallTrajectory);
					}	// catch
				}	// if (m_IsThereContactWithBounce[i])
			}	// for (int i = 0; i < m_AnimLaunchPointsForBounce.Length; ++i)

			return result.ToArray();
		}	// GetAnimLaunchPointsForBounce

		/// <summary>
		/// Checks that the target's z lies within the field's length limits and its x within the
		/// width limits on either side of 0. The field bounds' y components are used as the z
		/// limits.
		/// </summary>
		public bool WillHitTheCourt(Vector3 target)
		{
			IField field = m_TargetSystem.DataTable.Field;
			Vector2 fieldWidthLimits = new Vector2(field.BottomLeftBound.x, field.TopRightBound.x);
			Vector2 fieldLenghtLimits = new Vector2(field.BottomLeftBound.y, field.TopRightBound.y);

			if (target.z >= fieldLenghtLimits.x && target.z <= fieldLenghtLimits.y)
			{
				if ((target.x >= 0.0f && target.x <= fieldWidthLimits.y)
					|| (target.x <= 0.0f && target.x >= fieldWidthLimits.x))
					return true;
			}

			return false;
		}	// WillHitTheCourt

		#region AAvatarController implementation

		/// <summary>
		/// Only a NoAction request is acted on; every other state id is just logged.
		/// </summary>
		public override void CheckNextState(AAvatarControllerBase<AvatarController, Avatar>.ActorControllerState state)
		{
			Scene.CheckAssertion(state, "FoosballAvatar: Try to go to NULL state.");

			EStatesId iStateId = (EStatesId) state.StateIdentifier;

			switch (iStateId)
			{
				case EStatesId.NoAction:
				{
					NoAction();
				}	// case EStatesId.NoAction
				break;

				default:
					Logger.Log("FoosballAvatar", "State not handled : " + state.StateIdentifier);
				break;
			}	// switch (iStateId)
		}	// CheckNextState

		/// <summary>
		/// Assigns CurrentState directly, so unlike SetCurrentState it reassigns even when NoAction
		/// is already current.
		/// </summary>
		public void NoAction()
		{
			m_Actor.NoAction();
			m_InternalFSM.CurrentState = m_InternalStates[(int) EStatesId.NoAction];
		}	// NoAction

		public void UpdateIdle()
		{
			m_Actor.UpdateIdle();
		}	// UpdateIdle

		/// <summary>
		/// Marks ownership, attaches the ball to the actor's anchor, turns the actor toward the
		/// world origin (the negated position) and switches to idle with ball.
		/// </summary>
		public void TakeTheBall(Jokgu.Ball.Ball ball)
		{
			m_Actor.HasTheBall = true;
				ball.AttachBall(m_Actor.BallAnchor);
				m_Actor.Orient(- Position);
				IdleWithBall();
		}	// TakeTheBall

		public void IdleWithBall()
		{
			m_Actor.IdleWithBall();
			m_InternalFSM.CurrentState = m_InternalStates[(int)EStatesId.IdleWithBall];
		}	// IdleWithBall

		public bool HasTheBall()
		{
			return m_Actor.HasTheBall;
		}	// HasTheBall

		/// <summary>
		/// While preparing the service, keeps the ball holder turned toward the given target each
		/// update.
		/// </summary>
		public void UpdateWithBall(Vector3 target)
		{
			if (m_Actor.IsPreparingService)
			{
				Vector3 lookAt = target - Position;
				m_Actor.OrientWithBall(lookAt);
			}	// if (m_Actor.IsPreparingService)
		}	// UpdateWithBall

		public void SelectPlayer(bool select)
		{
			m_Actor.SelectPlayer(select);
		}	// SelectPlayer

		public void SetHumanControllerCubeColor(Color color)
		{
			m_Actor.SetHumanControllerCubeColor(color);
		}	// SetHumanControllerCubeColor
		#endregion // AAvatarController implementation

		/// <summary>
		/// Moves with no target, so idling with the ball resets the idle target to zero.
		/// </summary>
		public void Move(Vector3 direction, bool backward)
		{
			Move(direction, Vector3.zero, backward);
		}	// Move

		/// <summary>
		/// Direction and backward flag are stored in the Move and PrepareAction state objects even
		/// when the actor is not ready. Those states therefore always see the latest input.
		/// </summary>
		public void Move(Vector3 direction, Vector3 target, bool backward)
		{
			(m_InternalStates[(int)EStatesId.PrepareAction] as States.AvatarControllerPrepareAction).MoveDirection = direction;
			(m_InternalStates[(int)EStatesId.Move] as States.AvatarControllerMove).MoveDirection = direction;
			(m_InternalStates[(int)EStatesId.Move] as States.AvatarControllerMove).MoveBackward = backward;

			// Not ready means no state change, but the stored direction above still updates.
			if (!m_Actor.IsReadyToMove())
				return;

			// No direction means we want to idle
			if (direction == Vector3.zero || m_Actor.IsPreparingService)
			{
				// We actually want to idle WITH the ball
				if (m_Actor.HasTheBall)
				{
					(m_InternalStates[(int)EStatesId.IdleWithBall] as States.AvatarControllerIdleWithBall).Target = target;
					IdleWithBall();
				}
				else
					NoAction();
			}
			else
			{
				// SetCurrentState skips the assignment when Move is already current, so repeated
				// input does not restart the state.
				SetCurrentState(EStatesId.Move);
			}
		}	// Move

		public bool IsMoving()
		{
			return IsCurrentState(EStatesId.Move);
		}	// IsMoving

		/// <summary>
		/// Always false.
		/// </summary>
		public bool IsTurningBack()
		{
			return false;
		}	// IsTurningBack

		public void UpdateMove(Vector3 direction, bool backward)
		{
			if (m_Actor.IsPreparingService)
			{
				m_Actor.OrientWithBall(direction);
			}	// if (m_Actor.IsPreparingService)
			else
			{
				m_Actor.Move(direction, backward);
			}	// else
		}	// UpdateMove

		/// <summary>
		/// Replays the last direction stored in the Move state, with a zero target.
		/// </summary>
		private void RestoreMove()
		{
			Vector3 direction = (m_InternalStates[(int)EStatesId.Move] as States.AvatarControllerMove).MoveDirection;
			bool backward = (m_InternalStates[(int)EStatesId.Move] as States.AvatarControllerMove).MoveBackward;

			Move(direction, backward);
		}	// RestoreMove

		/// <summary>
		/// Net-hit handler. For a ball from the other team during preparation, it recomputes the
		/// prediction. If no stand point is within reach now, it keeps the avatar in preparation,
		/// free to move, with the target marker off.
		/// </summary>
		private void BallHitTheNet(params object[] args)
		{
			if (Ball.LastTouchingTeam != Team.TeamIdentifier && IsCurrentState(EStatesId.PrepareAction))
			{
				EnterInPrepareAction();

				// Clearing m_ShouldExitPrepare here overrides the exit that EnterInPrepareAction
				// may just have requested.
				if (!IsInPlaceForAnyPassShoot())
				{
					m_Actor.MustEndAction = false;
					m_ShouldExitPrepare = false;
					CanMove = true;
					m_TargetSystem.SetState(Jokgu.TargetSystem.TargetSystem.EState.NoAction);
				}
			}
		}	// BallHitTheNet

		/// <summary>
		/// Compares by state object identity and assigns only on change.
		/// </summary>
		private void SetCurrentState(EStatesId stateId)
		{
			if (!IsCurrentState(stateId))
			{
				m_InternalFSM.CurrentState = m_InternalStates[(int)stateId];
			}	// if (!IsCurrentState(stateId))
		}	// SetCurrentState

		private void SetCurrentState(ActorControllerState state)
		{
			if (m_InternalFSM.CurrentState != state)
			{
				m_InternalFSM.CurrentState = state;
			}	// if (m_InternalFSM.CurrentState != state)
		}	// SetCurrentState

		private bool IsPreviousState(EStatesId stateId)
		{
			return (m_InternalFSM.LastState == m_InternalStates[(int)stateId]);
		}	// IsPreviousState

		private bool IsCurrentState(EStatesId stateId)
		{
			return (m_InternalFSM.CurrentState == m_InternalStates[(int)stateId]);
		}	// IsCurrentState

		private FSBState GetCurrentState()
		{
			return m_InternalFSM.CurrentState;
		}	// GetCurrentState

		private bool IsNextState(EStatesId stateId)
		{
			return (m_InternalFSM.NextState == m_InternalStates[(int)stateId]);
		}	// IsNextState

		/// <summary>
		/// True when none of the action states is queued as the next state.
		/// </summary>
		private bool CanIdleOrMoveAgainstNextState()
		{
			return !IsNextState(EStatesId.PrepareAction) && !IsNextState(EStatesId.PassShoot)
					&& !IsNextState(EStatesId.Service);
		}	// CanIdleOrMoveAgainstNextState

		/// <summary>
		/// True when no action state is currently running.
		/// </summary>
		private bool CanIdleOrMoveLaterAgainstCurrentState()
		{
			return !IsCurrentState(EStatesId.PrepareAction) && !IsCurrentState(EStatesId.PassShoot)
					&& !IsCurrentState(EStatesId.Service);
		}	// CanIdleOrMoveLaterAgainstCurrentState

		public JalbeVio.Sound.AudioElement PlaySound(object sound, bool random, float pitch, Transform parent)
		{
			return Actor.PlaySound(sound, random, pitch, parent);
		}	// PlaySound

		#region Properties

		public JalbeVio.Steering.Vehicle Vehicle
		{
			get
			{
				return m_Actor.Vehicle;
			}
		}	// Vehicle

		public List<JalbeVio.Steering.Vehicle> VehiclesToAvoid
		{
			get
			{
				return m_Actor.VehiclesToAvoid;
			}
		}	// VehiclesToAvoid

		public Renderer BodyRenderer
		{
			get
			{
				return m_Actor.BodyRenderer;
			}
		}	// BodyRenderer
		
		public Rigidbody Rigidbody
		{
			get
			{
				return m_Actor.RigidbodyCpmt;
			}
		}	// Rigidbody

		public Jokgu.TargetSystem.TargetSystem TargetSystem
		{
			get
			{
				return m_TargetSystem;
			}
			set
			{
				m_TargetSystem = value;
			}
		}	// TargetSystem

		public Jokgu.Team.ITeam Team
		{
			get { return m_Actor.Team; }
			set { m_Actor.Team = value; }
		}	// Team

		public bool IsLeftSide
		{
			get { return m_Actor.IsLeftSide; }
		}	// IsLeftSide

		public Jokgu.Ball.Ball Ball
		{
			get { return m_Actor.Ball; }
		}	// Ball

		public Vector3 BallAnchorPos
		{
			get { return m_Actor.BallAnchor.position; }
		}	// BallAnchorPos

		/*** Data ***/
		public int AvatarID
		{
			get
			{
				return m_Actor.AvatarID;
			}
			set
			{
				m_Actor.AvatarID = value;
			}
		}	// AvatarID

		public bool CanMove
		{
			get
			{
				return m_CanMove;
			}
			set
			{
				// Also pushed to the actor so movement is blocked on both sides.
				m_CanMove = value;
				m_Actor.CanMove = value;
			}
		}	// CanMove

		public bool LaunchAnim
		{
			get
			{
				return m_LaunchAnim;
			}
			set
			{
				m_LaunchAnim = value;
			}
		}	// LaunchAnim

		/// <summary>
		/// True only when the avatar's x is within ±1.5 of 0; the direction vectors play no part in
		/// the result.
		/// </summary>
		public bool IsInCounterPos()
		{
			Vector3 ballToTargetDir = Ball.Target - Ball.Position;
			ballToTargetDir = ballToTargetDir.NormalizedSafe();

			Vector3 ballToMeDir = Position - Ball.Position;
			ballToMeDir = ballToMeDir.NormalizedSafe();

			// Example: x = -1.5 passes and x = -1.6 fails.
			if (Position.x >= -c_AvatarNetDistance && Position.x <= c_AvatarNetDistance)
				return true;

			return false;
		}	// IsInCounterPos

		public Color GGIColor
		{
			get
			{
				return m_GGIColor;
			}
			set
			{
				m_GGIColor = value;
			}
		}	// GGIColor

		public bool CPUControlled
		{
			get
			{
				return m_CPU;
			}
			set 
			{
				m_CPU = value;
			}
		}	// CPUControlled

		/*** Remaining ***/
		public bool IsAnimationOver()
		{
			return m_Actor.IsAnimationOver();
		}	// IsAnimationOver

		public float TargetDist()
		{
			return (Position - Ball.Target).magnitude;
		}	// TargetDist

		/// <summary>
		/// 1 minus the absolute cosine between the ball's travel and the ball-to-avatar direction.
		/// It is 0 when the avatar lies on the ball's line (ahead or behind) and 1 when it is off
		/// to the side at a right angle.
		/// </summary>
		public float DotDiff()
		{
			return 1.0f - Mathf.Abs(Vector3.Dot((Ball.Target - Ball.Position).NormalizedSafe(), (Position - Ball.Position).NormalizedSafe()));
		}	// DotDiff

		/*** Passing ***/
		public void EndPass()
		{
			// Only clears the gauge flag if CanEndPassShoot allows it. That call may also mark the
			// strike as late.
			if (!CanEndPassShoot())
			{
				return;
			}

			m_TargetSystem.GaugeUsed = false;
		}	// EndPass

		/// <summary>
		/// Accepts a pass request only during preparation or a PassShoot that can still strike, and
		/// only when standing on a launch point. Once EndAction is set, one switch from shoot to
		/// pass is allowed, while repeating pass or switching twice is refused.
		/// </summary>
		public bool SignalPass()
		{
			if (!IsCurrentState(EStatesId.PrepareAction) && !IsCurrentState(EStatesId.PassShoot))
				return false;

			// CanStillPassShoot lives in the PassShoot state; a false result rejects late
			// requests.
			if (IsCurrentState(EStatesId.PassShoot) && !(m_InternalStates[(int)EStatesId.PassShoot] as States.AvatarControllerPassShoot).CanStillPassShoot())
				return false;

			if (!IsInPlaceForAnyPassShoot())
				return false;

			// ShootOrPass true means shoot; SignalShoot and this method set it to true and false
			// respectively.
			if ((m_InternalStates[(int)EStatesId.PassShoot] as States.AvatarControllerPassShoot).EndAction)
			{
				// -> If the player has already changed his action, then it means it pressed the Pass key 2 times
				// after the red color appeared. => Fail the shoot				
				if (!m_ChangedAction)
				{
					// The avatar wants to pass, and has changed its mind.
					if (!(m_InternalStates[(int)EStatesId.PassShoot] as States.AvatarControllerPassShoot).ShootOrPass)
					{
						return false;
					}
					m_ChangedAction = true;
				}	// if (!m_ChangedAction)
				else
				{
					return false;
				}	// else
			}	// if ((m_InternalStates[EStatesId.PassShoot] as States.AvatarControllerPassShoot).EndAction)

			// The pass marker is shown only before the team's second touch.
			if (Ball.TeamTouch < 2)
			{
				m_TargetSystem.SetState(Jokgu.TargetSystem.TargetSystem.EState.Pass);
			}	// if (Ball.TeamTouch < 2)

			// The avatar stays still from the accepted signal until ExitPassShoot restores
			// movement.
			CanMove = false;
			(m_InternalStates[(int)EStatesId.PassShoot] as States.AvatarControllerPassShoot).ShootOrPass = false;

			return true;
		}	// SignalPass
		
		/// <summary>
		/// Builds the pass direction from the horizontal ball-to-target direction with a vertical
		/// part set by grade, lateness and angle. It then hands it, with the PassShoot state's
		/// initial velocity, to the ball.
		/// </summary>
		public void Pass()
		{
			float fRatio = 1.0f;
			float fMaxLateSpeed = 1.0f;
			// Lateness scales every grade to 65%. Example: Medium and late gives 0.9 * 0.65 =
			// 0.585.
			if (m_Late)
			{
				fMaxLateSpeed = 0.65f;
			}

			m_Late = false;

			// With no grade chosen (Count), fRatio stays 1.0 even when late.
			switch (m_SuccessLevel)
			{
				case EPassShootSuccess.High:
				fRatio = 1.0f * fMaxLateSpeed;
				break;

				case EPassShootSuccess.Medium:
				fRatio = 0.9f * fMaxLateSpeed;
				break;

				case EPassShootSuccess.Low:
				fRatio = 0.75f * fMaxLateSpeed;
				break;
			}	// switch (m_SuccessLevel)

			// Normalized before y is zeroed, so its length can be below 1; only its sign with the
			// dot product below is used.
			Vector3 passDir = Ball.Position - Position;
			passDir = passDir.NormalizedSafe();
			passDir.y = 0.0f;

			Vector3 passToDir = m_TargetSystem.Position - Ball.Position;
			passToDir = passToDir.NormalizedSafe();
			passToDir.y = 0.0f;

			// A dot of -0.65 or less means the target lies roughly back the way from ball to
			// avatar. That case uses a fixed steep y of 4.
			float fDot = Vector3.Dot(passDir, passToDir);

			// Otherwise y = 3 * ratio. Example: 0.585 gives 1.755, and normalizing below turns
			// that into the pass's elevation.
			if (fDot <= -0.65f)
				passToDir.y = 4.0f;
			else
				passToDir.y = 3.0f * fRatio;
			passToDir = passToDir.NormalizedSafe();

			Vector3 initialVelocity = (m_InternalStates[(int)EStatesId.PassShoot] as States.AvatarControllerPassShoot).InitialVelocity;
			Ball.Pass(m_TargetSystem.Position, passToDir, Team.TeamIdentifier, AvatarID, initialVelocity, GGIColor, IsLeftSide);

			m_TargetSystem.SetState(Jokgu.TargetSystem.TargetSystem.EState.DisplayAndFade);
		}	// Pass
		
		public EPassShootSuccess SuccessLevel
		{
			get
			{
				return m_SuccessLevel;
			}
		}	// SuccessLevel
		
		/// <summary>
		/// Only an avatar free to act and not holding the ball starts preparing.
		/// </summary>
		public void StartPassShoot()
		{
			if (!CanDoAction() || HasTheBall())
			{
				return;
			}

			PrepareAction();
		}	// StartPassShoot
		
		/// <summary>
		/// Allowed from free states or from preparation. It flags preparation to end, faces the
		/// ball horizontally and switches to PassShoot. The target marker is switched off unless a
		/// pass or shoot was already signalled.
		/// </summary>
		public void PassShoot()
		{
			if (!CanDoAction() && !IsCurrentState(EStatesId.PrepareAction))
			{
				return;
			}

			m_ShouldExitPrepare = true;
			Vector3 toBall = Ball.Position - Position;
			toBall.y = 0.0f;

			// The vector has y = 0, so the actor turns only about the vertical axis.
			Actor.Transform.forward = toBall;

			if (!(m_InternalStates[(int)EStatesId.PassShoot] as States.AvatarControllerPassShoot).EndAction)
				m_TargetSystem.SetState(Jokgu.TargetSystem.TargetSystem.EState.NoAction);
			SetCurrentState(EStatesId.PassShoot);
		}	// PassShoot

		public void EnterInPassShoot()
		{
			Actor.PassShoot();
		}	// EnterInPassShoot

		/// <summary>
		/// Clears every per-strike flag and restores movement, so the next preparation starts
		/// fresh.
		/// </summary>
		public void ExitPassShoot()
		{
			m_ChangedAction = false;
			m_Late = false;
			m_TargetSystem.GaugeUsed = false;
			CanMove = true;
		}	// ExitPassShoot

		/// <summary>
		/// Records which animation to play and its grade, tells the PassShoot state how many frames
		/// remain before contact, then starts the strike.
		/// </summary>
		private void PassShootAnim(int id)
		{
			(this.Actor as Avatar).PassShootType = (Avatar.EPassShootType)id;
			switch ((this.Actor as Avatar).PassShootType)
			{
				case Avatar.EPassShootType.SexyVolleyShoot:
					PlaySound("Jump", true, 1.0f, this.Transform);
					m_SuccessLevel = EPassShootSuccess.High;
					break;
				case Avatar.EPassShootType.HeadLow:
				case Avatar.EPassShootType.VolleyShoot:
					m_SuccessLevel = EPassShootSuccess.High;
					break;

				case Avatar.EPassShootType.FootLow:
				case Avatar.EPassShootType.HeadCrouch:
					m_SuccessLevel = EPassShootSuccess.Medium;
					break;

				case Avatar.EPassShootType.FootSlide:
					m_SuccessLevel = EPassShootSuccess.Low;
					break;
			}	// switch ((this.Actor as Avatar).PassShootType)
			(m_InternalStates[(int)EStatesId.PassShoot] as States.AvatarControllerPassShoot).FrameBeforeSnap = c_ContactFrames[id];
			// PassShoot leaves preparation even though the animation was launched from within it.
			PassShoot();
		}	// PassShootAnim

		/// <summary>
		/// Rejects requests outside preparation or a still-active PassShoot. In preparation it
		/// compares the current frame with the chosen animation's contact frame and refuses
		/// requests more than 1.5 s early. Requests between 0.5 s and 1.5 s early are marked late.
		/// </summary>
		private bool CanEndPassShoot()
		{
			if (!IsCurrentState(EStatesId.PrepareAction) && !IsCurrentState(EStatesId.PassShoot))
				return false;

			if (IsCurrentState(EStatesId.PassShoot) && !(m_InternalStates[(int)EStatesId.PassShoot] as States.AvatarControllerPassShoot).CanStillPassShoot())
				return false;

			if (IsCurrentState(EStatesId.PrepareAction))
			{
				int ballLaunchFrame = 0;
				// With no shot type chosen, the target frame stays 0, so the time difference is
				// negative and the request is accepted on time.
				if (m_Actor.PassShootType != Avatar.EPassShootType.Count)
				{
					// During the direct flight the target is the contact frame itself. After it,
					// the target is the first bounce band contact, shifted past the direct flight
					// length.
					if (m_BallOnFloorFrame < m_BallTrajectory.Length)
						ballLaunchFrame = m_LaunchAnimBallFrame[(int)m_Actor.PassShootType] + c_ContactFrames[(int)m_Actor.PassShootType];
					else
						ballLaunchFrame = m_LaunchAnimBounceFrame[(int)m_Actor.PassShootType].A + c_ContactFrames[(int)m_Actor.PassShootType] + m_BallTrajectory.Length;
				}	// if (m_Actor.PassShootType != Avatar.EPassShootType.Count)

				// Example: 40 frames early at a 0.02 s step is 0.8 s, which is accepted but marked
				// late.
				int frameDiff = ballLaunchFrame - m_BallOnFloorFrame;
				float timeDiffSecond = frameDiff * Time.fixedDeltaTime;

				if (timeDiffSecond > c_PassShootTolerance)
				{
					return false;
				}
				else if (timeDiffSecond > c_BestPassShootTolerance)
				{
					m_Late = true;
				}	// else if (timeDiffSecond > c_BestPassShootTolerance)
			}

			return true;
		}	// CanEndPassShoot

		/// <summary>
		/// True if the avatar is within tolerance of any direct stand point with contact, or of any
		/// bounce band segment with contact, measured as in LaunchBounceBack.
		/// </summary>
		private bool IsInPlaceForAnyPassShoot()
		{
			float fDist = 0.0f;

			for (int i = 0; i < m_AnimLaunchPoints.Length; ++i)
			{
				fDist = (Position - m_AnimLaunchPoints[i]).magnitude;
				if (fDist < GetAnimDistTolerance() && m_IsThereContactWithBall[i])
				{
					return true;
				}
			}	// for (int i = 0; i < m_AnimLaunchPoints.Length; ++i)

			float a, b;
			Vector2 first, second;
			// Scans all 2 * Count bounce slots, both forward and backward bands.
			for (int i = 0; i < m_AnimLaunchPointsForBounce.Length; ++i)
			{
				if (m_AnimLaunchPointsForBounce[i] == null)
					continue;

				first = new Vector2(m_AnimLaunchPointsForBounce[i].A.x, m_AnimLaunchPointsForBounce[i].A.z);
				second = new Vector2(m_AnimLaunchPointsForBounce[i].B.x, m_AnimLaunchPointsForBounce[i].B.z);

				Matht.GetLineEquationCoef(first, second, out a, out b);

				float fMaxX = Mathf.Max(first.x, second.x);
				float fMinX = Mathf.Min(first.x, second.x);

				if (Position.x >= fMinX && Position.x <= fMaxX)
				{
					Vector3 projPos = new Vector3(Position.x, 0.0f, a * Position.x + b);

					fDist = (Position - projPos).magnitude;
				}	// if (Position.x >= fMinX && Position.x <= fMaxX)
				else
				{
					fDist = Mathf.Min((Position - m_AnimLaunchPointsForBounce[i].A).magnitude, (Position - m_AnimLaunchPointsForBounce[i].B).magnitude);
				}	// else

				if (fDist < GetAnimDistTolerance() && m_IsThereContactWithBounce[i])
				{
					return true;
				}
			}	// for (int i = 0; i < m_AnimLaunchPointsForBounce.Length; ++i)

			return false;
		}	// IsInPlaceForAnyPassShoot

		/*** Shooting ***/
		public void EndShoot()
		{
			// Same timing gate as EndPass.
			if (!CanEndPassShoot())
			{
				return;
			}

			m_TargetSystem.GaugeUsed = false;
		}	// EndShoot
		
		/// <summary>
		/// Mirror of SignalPass. Once EndAction is set, one switch from pass to shoot is allowed.
		/// The shoot marker is always shown and ShootOrPass is set to true.
		/// </summary>
		public bool SignalShoot()
		{
			if (!IsCurrentState(EStatesId.PrepareAction) && !IsCurrentState(EStatesId.PassShoot))
				return false;

			if (IsCurrentState(EStatesId.PassShoot) && !(m_InternalStates[(int)EStatesId.PassShoot] as States.AvatarControllerPassShoot).CanStillPassShoot())
				return false;

			if (!IsInPlaceForAnyPassShoot())
				return false;

			// Repeating shoot or switching a second time is refused.
			if ((m_InternalStates[(int)EStatesId.PassShoot] as States.AvatarControllerPassShoot).EndAction)
			{
				// -> If the player has already changed his action, then it means it pressed the Pass key 2 times
				// after the red color appeared. => Fail the shoot
				if (!m_ChangedAction)
				{
					// The avatar wants to shoot, and has changed its mind.
					if ((m_InternalStates[(int)EStatesId.PassShoot] as States.AvatarControllerPassShoot).ShootOrPass)
					{
						return false;
					}
					m_ChangedAction = true;
				}	// if (!m_ChangedAction)
				else
				{
					return false;
				}	// else
			}	// if ((m_InternalStates[EStatesId.PassShoot] as States.AvatarControllerPassShoot).EndAction)

			m_TargetSystem.SetState(Jokgu.TargetSystem.TargetSystem.EState.Shoot);

			CanMove = false;
			(m_InternalStates[(int)EStatesId.PassShoot] as States.AvatarControllerPassShoot).ShootOrPass = true;

			return true;
		}	// SignalShoot
		
		/// <summary>
		/// The stats event is sent only for on-time shots.
		/// </summary>
		public void Shoot()
		{
			if (!m_Late)
			{
				m_NotifierManager.SendEvent(EEvent.Stats_BestShootJGFV, Team.TeamIdentifier);
			}

			// ComputeVelocity reads m_Late, so it must run before the flag is cleared on the next
			// line.
			Vector3 toTarget = ComputeVelocity();

			m_Late = false;

			Vector3 initialVelocity = (m_InternalStates[(int)EStatesId.PassShoot] as States.AvatarControllerPassShoot).InitialVelocity;
			Ball.Shoot(m_TargetSystem.Position, toTarget, Team.TeamIdentifier, AvatarID, initialVelocity, GGIColor);

			m_TargetSystem.SetState(Jokgu.TargetSystem.TargetSystem.EState.DisplayAndFade);
		}	// Shoot

		/// <summary>
		/// Picks one of three arc searches from the grade and lateness, each aiming at the target
		/// and raising the arc until the path clears the OverNetPos height plus the ball collider's
		/// full height where it crosses x = 0. With no grade chosen (Count), it returns the raw
		/// target-minus-ball vector.
		/// </summary>
		private Vector3 ComputeVelocity()
		{
			Vector3 overNetTarget = m_TargetSystem.DataTable.Field.OverNetPos;

			Vector3 fToTarget = m_TargetSystem.Position - Ball.Position;
			Vector3 fToOverNet = overNetTarget - Ball.Position;
			Vector3 overNetDir = fToTarget;

			// The collider's full height is used as the clearance margin.
			float ballRadius = Ball.ColliderCpmt.bounds.size.y;
			float minimumPosY = overNetTarget.y + ballRadius;

			fToTarget = fToTarget.NormalizedSafe();
			fToOverNet = fToOverNet.NormalizedSafe();

			// Only an on-time High shot gets the lowest arc search; late High and on-time Medium
			// share the next arc, and late Medium and Low the highest.
			if (m_SuccessLevel == EPassShootSuccess.High && !m_Late)
			{
				overNetDir = GetHighestVelocityPossible(ref fToTarget, fToOverNet, ballRadius, minimumPosY);
			}	// if (m_SuccessLevel == EPassShootSuccess.High && !m_Late)
			else if ((m_SuccessLevel == EPassShootSuccess.High && m_Late) || (m_SuccessLevel == EPassShootSuccess.Medium && !m_Late))
			{
				overNetDir = GetMediumVelocity(ref fToTarget, fToOverNet, ballRadius * 2, minimumPosY);
			}	// else if ((m_SuccessLevel == EPassShootSuccess.High && m_Late) || (m_SuccessLevel == EPassShootSuccess.Medium && !m_Late))
			else if ((m_SuccessLevel == EPassShootSuccess.Medium && m_Late) || m_SuccessLevel == EPassShootSuccess.Low)
			{
				overNetDir = GetLowerVelocity(ref fToTarget, fToOverNet, ballRadius * 2, minimumPosY);
			}	// else if ((m_SuccessLevel == EPassShootSuccess.Medium && m_Late) || m_SuccessLevel == EPassShootSuccess.Low)

			return overNetDir;
		}	// ComputeVelocity

		/// <summary>
		/// Starts from the steeper of the target and net-top directions plus half the margin. For
		/// targets within 1 unit of x = 0, it starts 0.4 higher, searches in 0.2 steps and moves
		/// the required height by 0.2 minus half the margin.
		/// </summary>
		private Vector3 GetHighestVelocityPossible(ref Vector3 direction, Vector3 overNetDirection, float ballRadius, float minimumPosY)
		{
			// Example: target direction y 0.1 and net-top y 0.3 start at 0.3 plus half the margin.
			float maxY = direction.y;
			float ySteps = 0.05f;
			int tryCountMax = c_ContactFrameTolerance;

			if (direction.y < overNetDirection.y)
				maxY = overNetDirection.y;

			direction.y = maxY + ballRadius / 2;
			if (Mathf.Abs(m_TargetSystem.Position.x) <= 1.0f)
			{
				minimumPosY += 0.2f - ballRadius/2; 
				direction.y += 0.4f;
				ySteps = 0.2f;
			}

			return GetVelocityForBallsThatDontTouch(ref direction, ySteps, minimumPosY, tryCountMax);
		}	// GetHighestVelocityPossible

		/// <summary>
		/// Starts 0.8 above the net-top direction and searches in 0.2 steps. Targets within 1 unit
		/// of x = 0 start 0.4 higher and need 0.2 more clearance.
		/// </summary>
		private Vector3 GetMediumVelocity(ref Vector3 direction, Vector3 overNetDirection, float ballRadius, float minimumPosY)
		{
			float ySteps = 0.2f;
			int tryCountMax = c_ContactFrameTolerance;

			direction.y = overNetDirection.y + 0.8f;
			if (Mathf.Abs(m_TargetSystem.Position.x) <= 1.0f)
			{
				minimumPosY += 0.2f;
				direction.y += 0.4f;
			}
			return GetVelocityForBallsThatDontTouch(ref direction, ySteps, minimumPosY, tryCountMax);
		}	// GetMediumVelocity

		/// <summary>
		/// One time in three (Range(0, 100) returns 0 to 99, so 33 of 100 values), it aims 0.0 to
		/// 0.5 above the net-top direction, chosen in 0.1 steps, and skips the clearance check.
		/// Otherwise it starts 1.0 above and searches in 0.3 steps.
		/// </summary>
		private Vector3 GetLowerVelocity(ref Vector3 direction, Vector3 overNetDirection, float ballRadius, float minimumPosY)
		{
			float ySteps = 0.3f;
			int tryCountMax = c_ContactFrameTolerance;

			if (UnityEngine.Random.Range(0, 100) < 33)
			{
				direction.y = overNetDirection.y + UnityEngine.Random.Range(0, 6) / 10.0f;
				// This branch returns a velocity whose path may pass below the required height at
				// x = 0.
				return PhysicPrediction.PredictVelocityNeeded(Ball.Position, direction, m_TargetSystem.Position, PhysicPrediction.YUnderZero, 25, 0.075f);
			}	// if (UnityEngine.Random.Range(0, 100) < 33)

			direction.y = overNetDirection.y + 1.0f;
			return GetVelocityForBallsThatDontTouch(ref direction, ySteps, minimumPosY, tryCountMax);
		}	// GetLowerVelocity

		/// <summary>
		/// Predicts the velocity that reaches the target along the given direction and checks the
		/// path's height where it crosses x = 0. While that height is below the minimum, it raises
		/// direction.y by ySteps, for up to tries retries. Example: y 0.5 with 0.2 steps and 10
		/// tries ends at most at 2.5.
		/// </summary>
		private Vector3 GetVelocityForBallsThatDontTouch(ref Vector3 direction, float ySteps, float minimumPosY, int tries)
		{
			Vector3[] trajectory;
			Vector3 velocity
				 = PhysicPrediction.PredictVelocityNeeded(Ball.Position, direction, m_TargetSystem.Position,
					 PhysicPrediction.YUnderZero, 25, 0.075f, out trajectory);

			// A path that never crosses x = 0 gives -1, which keeps the loop raising until tries
			// run out.
			float fFloorPosY = GetYOfTrajectoryPointForX(0.0f, trajectory);
			while (tries > 0 && fFloorPosY < minimumPosY)
			{
				direction.y += ySteps;

				velocity
					 = PhysicPrediction.PredictVelocityNeeded(Ball.Position, direction, m_TargetSystem.Position,
					 PhysicPrediction.YUnderZero, 25, 0.075f, out trajectory);

				fFloorPosY = GetYOfTrajectoryPointForX(0.0f, trajectory);
				--tries;
			}	// while (tries > 0 && fFloorPosY < minimumPosY)

			// Returns the last prediction even if it still falls short of the minimum height;
			// direction holds the final y through the ref parameter.
			return velocity;
		}	// GetVelocityForBallsThatDontTouch

		#endregion // Properties
	}	// class AvatarController
}	// namespace Jokgu.Avatar
