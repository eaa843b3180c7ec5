/*
 * Drives one futvolley avatar through an internal state machine (idle, move, serve, prepare,
 * pass/shoot, counter, smash) and turns ball predictions into timed animations and ball launches.
 * When preparation starts, the ball's path is predicted once and stored in m_BallTrajectory. Each
 * animation then gets a start frame in m_ContactWithBallFrame and a standing spot in
 * m_AnimLaunchPoints. Each update counts m_BallOnFloorFrame down and launches an animation whose
 * start frame is reached while the avatar stands close enough to its spot. The Signal and End
 * methods set the target system's state and the flags the PassShoot state reads. Pass and Shoot
 * then build a launch vector graded by m_SuccessLevel and m_Late, so the prediction step must run
 * before any of these readers.
 */
using System;
using JalbeVio.Physics;
using System.Collections.Generic;
using Sports.Actor;
using Sports.Avatar;
using UnityEngine;
using JalbeVio.Steering;
using JalbeVio;
using JalbeVio.Sound;
using JalbeVio.FSM;
using Futvolley.Avatar.States;
using Futvolley.Team;
using Futvolley.Constants;
using Futvolley.Ball;
using Futvolley.Game;
using Futvolley.TargetSystem;

namespace Futvolley.Avatar
{
    public class AvatarController : AAvatarControllerBase<AvatarController, Avatar>
    {
        #region Definitions
        /// <summary>
        /// Grades a pass or shoot from best to worst. Each PassShoot animation method assigns one
        /// grade, and Pass and ComputeVelocity read it. Count means no grade: AnticipateAction
        /// writes it, Pass keeps a coefficient of 1.0 for it, and ComputeVelocity matches no branch
        /// for it.
        /// </summary>
        public enum EPassShootSuccess
        {
            Highest,
            High, 
            Medium,
            Low,
            Lowest,
            Count
        }
        #endregion

        #region Private attributes and methods
        #region State identifiers
        /// <summary>
        /// Each value except None indexes m_InternalStates. Count sizes that array through the base
        /// constructor, and None (-1) has no slot.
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
            Counter,
            Smash,
            Count
        }
        #endregion

        #region Constants
        // Net distance
        const float c_AvatarNetDistance = 1.5f;

        // Animation distance tolerance
        const float c_AnimDistTolerance = 1.0f;

        // Service parameters
        const float c_ServiceBaseYVelocity = 0.35f;
        /// <summary>
        /// Service vertical component is 0.35 + gauge × 0.6, for example 0.65 at gauge 0.5 and 0.95
        /// at gauge 1. UpdateMove also uses this constant as an x threshold.
        /// </summary>
        const float c_ServiceGaugeCoefficient = 0.6f;

        // Action parameters
        const int c_HHContactFrame = 12;
        /// <summary>
        /// Each animation has three constants. ContactFrame is the number of animation frames from
        /// launch to ball contact. Heigh is the ball height searched for in the trajectory.
        /// DistToContact is how far the launch spot sits from the contact point, measured
        /// horizontally toward the ball target. The HH group is used with EPassShootType.HeadHigh,
        /// HL with HeadLow, FH with FootHigh, FL with FootLow, FS with FootSlide, C with Counter,
        /// SH with Smash and SF with SmashFeet.
        /// </summary>
        const float c_HHHeigh = 1.93f;
        const float c_HHDistToContact = 0.0f;
        const int c_HLContactFrame = 5;
        const float c_HLHeigh = 1.176f;
        const float c_HLDistToContact = 0.2f;
        const int c_FHContactFrame = 20;
        const float c_FHHeigh = 1.93f;
        const float c_FHDistToContact = 1.5f;
        const int c_FLContactFrame = 6;
        const float c_FLHeigh = 0.309f;
        const float c_FLDistToContact = 0.0f;
        const int c_FSContactFrame = 8;
        const float c_FSHeigh = 0.105f;
        const float c_FSDistToContact = 0.5f;
        /// <summary>
        /// The B group is declared alongside the others, but no method here reads it.
        /// </summary>
        const int c_BContactFrame = 7;
        const float c_BHeigh = 0.105f;
        const float c_BDistToContact = 0.5f;
        const int c_CContactFrame = 18;
        const float c_CHeigh = 1.505f;
        const float c_CDistToContact = 0.0f;
        const int c_SHContactFrame = 7;
        const float c_SHHeigh = 1.726f;
        const float c_SHDistToContact = 0.0f;
        const int c_SFContactFrame = 7;
        const float c_SFHeigh = 1.805f;
        const float c_SFDistToContact = 0.0f;
        /// <summary>
        /// Used as the number of height-raising tries in GetVelocityForBallsThatDontTouch and as a
        /// percent chance in GetLowVelocity.
        /// </summary>
        const int c_ContactFrameTolerance = 10;
        /// <summary>
        /// These are seconds before contact, checked in CanEndPassShoot. Above 1.5 s the end
        /// request is refused; above 0.5 s it is accepted but marked late.
        /// </summary>
        const float c_PassShootTolerance = 1.5f;
        const float c_BestPassShootTolerance = 0.5f;
        #endregion

        #region Members
        /// <summary>
        /// Cleared by SignalPass and SignalShoot, and restored by ExitPassShoot and
        /// ExitPrepareAction.
        /// </summary>
        bool                    m_CanMove = true;
        /// <summary>
        /// Index into m_AnimLaunchPoints of the first in-field launch spot found by
        /// DetermineWhereToRunTo, or -1 when none has been found.
        /// </summary>
        int                     m_BestPos = -1;        
        /// <summary>
        /// Predicted ball position per frame from the moment of prediction. Index n is n frames
        /// ahead.
        /// </summary>
        Vector3[]               m_BallTrajectory;
        bool                    m_ShouldExitPrepare;
        /// <summary>
        /// Starts at the trajectory length and drops by one per prepare update, so length minus
        /// this value gives the frames elapsed since the prediction.
        /// </summary>
        int                     m_BallOnFloorFrame;
        /// <summary>
        /// Largest start frame among the first five entries of m_ContactWithBallFrame. Preparation
        /// ends once the elapsed frames go past it.
        /// </summary>
        int                     m_LastContactFrame;
        /// <summary>
        /// Indexed by EPassShootType. Each value is the trajectory frame at which that animation
        /// must start, which is the contact index minus the animation's contact frame. A value of
        /// zero or below means there is no usable start.
        /// </summary>
        int[]                   m_ContactWithBallFrame = new int[(int)EPassShootType.Count];
        /// <summary>
        /// Launch spot per animation. Valid spots have y = 0. The sentinel (0, 1, 0) marks a spot
        /// as unusable, and every reader tests for it with y &lt; 1.
        /// </summary>
        Vector3[]               m_AnimLaunchPoints     = new Vector3[(int)EPassShootType.Count];
        /// <summary>
        /// Remembers the last InPlaceForAction value sent, so the event fires only when it changes.
        /// </summary>
        bool                    m_GUIEventSent;
        JalbeVio.NotifierManager m_NotifierManager;
        TargetSystem.TargetSystem    m_TargetSystem;
        Color                   m_GGIColor = Color.white;
        EPassShootSuccess       m_SuccessLevel = EPassShootSuccess.Count;
        /// <summary>
        /// Set by CanEndPassShoot when the end request comes between 0.5 s and 1.5 s before
        /// contact. Pass, Shoot and ExitPassShoot clear it.
        /// </summary>
        bool                    m_Late = false;
        /// <summary>
        /// Allows a single switch between pass and shoot once the PassShoot state reports
        /// EndAction.
        /// </summary>
        bool                    m_ChangedAction = false;
        #endregion
        #endregion
       
        #region Public attributes and methods
        #region Constructor and destructor
        // Main constructor
        public AvatarController(Avatar actor) : base(actor, (int)EStatesId.Count)
        {
            // Every EStatesId slot except None gets its state object before the machine is
            // started.
            m_InternalStates[(int)EStatesId.Idle] = new AvatarControllerIdle();
            m_InternalStates[(int)EStatesId.IdleWithBall] = new AvatarControllerIdleWithBall();
            m_InternalStates[(int)EStatesId.Move] = new AvatarControllerMove();
            m_InternalStates[(int)EStatesId.PrepareAction] = new AvatarControllerPrepareAction();
            m_InternalStates[(int)EStatesId.PassShoot] = new AvatarControllerPassShoot();
            m_InternalStates[(int)EStatesId.Service] = new AvatarControllerService();
            m_InternalStates[(int)EStatesId.Counter] = new AvatarControllerCounter();
            m_InternalStates[(int)EStatesId.Smash] = new AvatarControllerSmash();
            m_InternalStates[(int)EStatesId.NoAction] = new AvatarControllerNoAction();
            // The avatar always begins in NoAction.
            m_InternalFSM.ChangeState(m_InternalStates[(int)EStatesId.NoAction]);

            // Get notifier manager
            Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);
            // The finalizer removes this registration.
            m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(BallHitTheNet), MelvoNia.Constants.Event.EEvent.BallHitTheNet);
        }
        #region Action
        /// <summary>
        /// Anticipates, possibly, a PassShoot.
        /// </summary>
        public void AnticipateAction()
        {
            // If action can't be done, exit methods
            if (!CanDoAction()) return;            

            // Clears the previous grade so that an earlier pass/shoot does not carry into the new
            // preparation.
            m_SuccessLevel = EPassShootSuccess.Count;
            PrepareAction();
        }
        /// <summary>
        /// End a PassShoot.
        /// </summary>
        public void EndAction()
        {
            // Only acts while an action is running. A counter ends through EndCounter and anything
            // else ends through EndShoot, which returns at once unless in PrepareAction or
            // PassShoot.
            if (!IsInAction()) return;

            if (IsCurrentState(EStatesId.Counter))
            {
                EndCounter();
            }
            else
            {
                EndShoot();
            }
        }
        /// <summary>
        /// Only the four free states allow a new action. Any action state blocks one.
        /// </summary>
        bool CanDoAction()
        {
            // Return true if action can be done, false otherwise
            return (IsCurrentState(EStatesId.Idle) ||
                    IsCurrentState(EStatesId.IdleWithBall) ||
                    IsCurrentState(EStatesId.Move) ||
                    IsCurrentState(EStatesId.NoAction)  );
        }
        /// <summary>
        /// Also true while the actor is only preparing a service, before the Service state is
        /// entered.
        /// </summary>
        bool IsInAction()
        {
            // Return true if an action is in progress, false otherwise
            return (IsCurrentState(EStatesId.PrepareAction) ||
                    IsCurrentState(EStatesId.PassShoot) ||
                    IsCurrentState(EStatesId.Service) ||
                    IsCurrentState(EStatesId.Smash) ||
                    IsCurrentState(EStatesId.Counter) ||
                    Actor.IsPreparingService            );
        }
        /// <summary>
        /// Returns true if an action can be done by the avatar from its possition, the ball velocity, the wind, but without considering if the ball is in the task area.
        /// </summary>
        /// <param name="action"></param>        
        /// <returns>True if an action can be done by the avatar</returns>
        public bool ActionCanBeSucceeded(EAvatarAction action)
        {
            // Only Counter is decided here. It needs a ball last touched by the other team that
            // was shot, and every other action returns false.
            switch (action)
            {
                case EAvatarAction.Counter:

                    if (Ball.LastTouchingTeam != Team.TeamIdentifier && Ball.BallShot)
                    {
                        return true;
                    }                    

                    break;
            }

            return false;
        }
        /// <summary>
        /// Determine the action that should be done from the GameManager's store.
        /// </summary>
        public void DetermineAction()
        {            

            // Delegates to StartPassShoot, which only prepares when the avatar is free and has no
            // ball.
            StartPassShoot();
        }
        #endregion

        public void PrepareAction()
        {
            // Does nothing if already in PrepareAction, so a repeated call does not restart
            // preparation.
            SetCurrentState(EStatesId.PrepareAction);
        }
        
        #region Prepare
        /// <summary>
        /// Builds the whole preparation: prediction, start frames, launch spots, then the
        /// ActionTime event. BallHitTheNet calls it again to rebuild from the ball's current
        /// motion.
        /// </summary>
        public void EnterInPrepareAction()
        {
            // Determine possible collison point with avatars
            DeterminePossibleContactsWithBall();
            // Height at the first trajectory step that crosses x = 0. The value is -1 if the path
            // never crosses the net line.
            float ballYOnNet = GetYOfTrajectoryPointForX(0.0f, m_BallTrajectory);
            
            // An opponent's ball that crosses the net line below the net top cannot reach this
            // side, so preparation is abandoned before any launch spot is computed.
            if (Ball.LastTouchingTeam != Team.TeamIdentifier && ballYOnNet >= 0.0f && ballYOnNet < m_TargetSystem.DataTable.Field.OverNetPos.y)
            {
                m_ShouldExitPrepare = true;
                return;
            }

            // Assign 'ball on the floor' frame count
            m_BallOnFloorFrame = m_BallTrajectory.Length;

            // Determine where to run to
            DetermineWhereToRunTo();

            // Check for optionally signaling action time            
            if (Ball.TeamTouch > 1)
            {
                m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.ActionTime, new object[] { "Shoot", Team.TeamIdentifier });
            }
            else
            {
                m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.ActionTime, new object[] { "PassShoot", Team.TeamIdentifier });
            }

            // Cleared so the first in-place check of this preparation sends a fresh true event.
            m_GUIEventSent = false;
        }
        public void UpdatePrepareAction()
        {   
            // Update 'ball on the floor' frame count
            m_BallOnFloorFrame--;            

            // Ends preparation once the elapsed frames exceed m_LastContactFrame. For example,
            // with length 120 and last start frame 80, the exit happens when the counter drops
            // below 40, on the 81st update.
            if (m_BallOnFloorFrame < (m_BallTrajectory.Length - m_LastContactFrame))
            {
                m_ShouldExitPrepare = true;
                return;
            }

            // Decide if GUI event should be sent
            if (!m_GUIEventSent && IsInPlaceForAnyPassShoot())
            {
                m_GUIEventSent = true;
                m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.InPlaceForAction, new object[] { true, Team.TeamIdentifier });
            }
            else if (m_GUIEventSent && !IsInPlaceForAnyPassShoot())
            {
                m_GUIEventSent = false;
                m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.InPlaceForAction, new object[] { false, Team.TeamIdentifier });
            }

            // Optionally launch animation
            LaunchAnimation();
        }        
        /// <summary>
        /// For each animation in turn, launches it when the elapsed frames exactly equal its start
        /// frame, the avatar is within 1.0 of its spot and the spot is valid. Because the frame
        /// test is an exact match, an avatar that is not in place on that single update does not
        /// get that animation.
        /// </summary>
        private void LaunchAnimation()
        {
            // Pass head high
            float distanceposplayer = (Position - m_AnimLaunchPoints[(int)EPassShootType.HeadHigh]).magnitude;
            // Trajectory length minus the start frame. The counter equals this value on the update
            // where the elapsed frames reach the start frame.
            int delaisAvantUpper = m_BallTrajectory.Length - m_ContactWithBallFrame[(int)EPassShootType.HeadHigh];
            if ((m_BallOnFloorFrame == delaisAvantUpper) && (distanceposplayer < c_AnimDistTolerance) && (m_AnimLaunchPoints[(int)EPassShootType.HeadHigh].y < 1.0f))
            {
                PassShootHeadHigh();
            }
            // Pass head low
            distanceposplayer = (Position - m_AnimLaunchPoints[(int)EPassShootType.HeadLow]).magnitude;
            delaisAvantUpper = m_BallTrajectory.Length - m_ContactWithBallFrame[(int)EPassShootType.HeadLow];
            if ((m_BallOnFloorFrame == delaisAvantUpper) && (distanceposplayer < c_AnimDistTolerance) && (m_AnimLaunchPoints[(int)EPassShootType.HeadLow].y < 1.0f))
            {
                PassShootHeadLow();
            }
            // Pass foot high
            distanceposplayer = (Position - m_AnimLaunchPoints[(int)EPassShootType.FootHigh]).magnitude;
            delaisAvantUpper = m_BallTrajectory.Length - m_ContactWithBallFrame[(int)EPassShootType.FootHigh];
            if ((m_BallOnFloorFrame == delaisAvantUpper) && (distanceposplayer < c_AnimDistTolerance) && (m_AnimLaunchPoints[(int)EPassShootType.FootHigh].y < 1.0f))
            {
                PassShootFootHigh();
            }
            // Pass foot low
            distanceposplayer = (Position - m_AnimLaunchPoints[(int)EPassShootType.FootLow]).magnitude;
            delaisAvantUpper = m_BallTrajectory.Length - m_ContactWithBallFrame[(int)EPassShootType.FootLow];
            if ((m_BallOnFloorFrame == delaisAvantUpper) && (distanceposplayer < c_AnimDistTolerance) && (m_AnimLaunchPoints[(int)EPassShootType.FootLow].y < 1.0f))
            {
                PassShootFootLow();
            }
            // Pass foot sliding
            distanceposplayer = (Position - m_AnimLaunchPoints[(int)EPassShootType.FootSlide]).magnitude;
            delaisAvantUpper = m_BallTrajectory.Length - m_ContactWithBallFrame[(int)EPassShootType.FootSlide];
            if ((m_BallOnFloorFrame == delaisAvantUpper) && (distanceposplayer < c_AnimDistTolerance) && (m_AnimLaunchPoints[(int)EPassShootType.FootSlide].y < 1.0f))
            {
                PassShootFootSlide();
            }

            // Counter
            distanceposplayer = (Position - m_AnimLaunchPoints[(int)EPassShootType.Counter]).magnitude;
            delaisAvantUpper = m_BallTrajectory.Length - m_ContactWithBallFrame[(int)EPassShootType.Counter];
            // The counter uses the same timing and distance test as the passes. Its spot is
            // computed at the x-crossing index instead of a height.
            if ((m_BallOnFloorFrame == delaisAvantUpper) && (distanceposplayer < c_AnimDistTolerance) && (m_AnimLaunchPoints[(int)EPassShootType.Counter].y < 1.0f))
            {
                Counter();
            }
        }
        /// <summary>
        /// Resets the prepare state data when leaving it.
        /// </summary>
        public void ExitPrepareAction()
        {
            // Resets everything preparation uses, so the next preparation starts from a full
            // countdown and movement is allowed again.
            Actor.MustEndAction = false;
            m_ShouldExitPrepare = false;
            m_BallOnFloorFrame = 0;
            m_CanMove = true;
        }
        #endregion

        #region Service
        /// <summary>
        /// Start service animation.
        /// </summary>
        public void StartService()
        {            
            // If in position to action, start action
            if (HasTheBall() && CanDoAction())
            {
                // Only an avatar that holds the ball and is in a free state can start the service
                // windup.
                PrepareService();
            }
        }
        /// <summary>
        /// Ends Animation service, start estimation trajectory.
        /// </summary>
        /// <param name="gaugePercent"></param>
        public void EndService(float gaugePercent)
        {
            // If in position to action, start action
            if (HasTheBall() && CanDoAction() && Actor.IsPreparingService)
            {
                // Also requires the windup started by PrepareService, so a release without a
                // windup is ignored.
                Serve(gaugePercent);
            }
        }
        /// <summary>
        /// Estimate ball trajectory from a gauge percent.
        /// </summary>
        /// <param name="gaugePercent"></param>
        public void EstimateServiceTrajectory(float gaugePercent)
        {
            // Same vector as Serve, so the previewed trajectory matches the one actually served.
            // The y of the normalized vector is replaced, not rescaled.
            Vector3 servingDirection = m_TargetSystem.Position - Position;
            servingDirection = servingDirection.NormalizedSafe();
            servingDirection.y = c_ServiceBaseYVelocity + (gaugePercent * c_ServiceGaugeCoefficient);
            Ball.EstimateService(m_TargetSystem.Position, servingDirection, GGIColor);
        }
        /// <summary>
        /// Prepare service (state service not started).
        /// </summary>
        public void PrepareService()
        {

            // The target system switches to Service mode even if the actor has no ball. Only the
            // animation depends on holding it.
            m_TargetSystem.SetState(Futvolley.TargetSystem.TargetSystem.EState.Service);

            // Animate service if avatar has the ball
            if (Actor.HasTheBall)
            {
                Actor.PrepareService();
            }            
        }
        /// <summary>
        /// Start service state.
        /// </summary>
        /// <param name="gaugePercent"></param>
        public void Serve(float gaugePercent)
        {
            // Determine serving direction
            Vector3 servingDirection = m_TargetSystem.Position - Position;
            // Full 3D normalization happens first, then y is overwritten with the gauge-based
            // lift, for example 0.35 + 0.8 × 0.6 = 0.83 at gauge 0.8.
            servingDirection = servingDirection.NormalizedSafe();
            servingDirection.y = c_ServiceBaseYVelocity + (gaugePercent * c_ServiceGaugeCoefficient);
            (m_InternalStates[(int)EStatesId.Service] as AvatarControllerService).ServiceDirection = servingDirection;
            (m_InternalStates[(int)EStatesId.Service] as AvatarControllerService).ServiceTarget = m_TargetSystem.Position;
            SetCurrentState(EStatesId.Service);            
            // The target marker switches to DisplayAndFade once the serve is committed.
            m_TargetSystem.SetState(Futvolley.TargetSystem.TargetSystem.EState.DisplayAndFade);
        }
        /// <summary>
        /// Enter in service state.
        /// </summary>
        public void EnterInService()
        {
            Actor.Serve();
        }
        /// <summary>
        /// Returns true if service can release the ball.
        /// </summary>
        /// <returns></returns>
        public bool ServiceCanReleaseBall()
        {
            return Actor.ServiceCanReleaseBall();
        }
        /// <summary>
        /// Returns true if service animation is over.
        /// </summary>
        /// <returns></returns>
        public bool IsServiceOver()
        {
            return Actor.IsServiceOver();
        }
        /// <summary>
        /// Releases the ball.
        /// </summary>
        public void ReleaseBall()
        {
            // Only clears the actor flag. The ball itself is not detached here.
            Actor.HasTheBall = false;
        }
        #endregion

        #region PassShoot
        /// <summary>
        /// Returns true if the pass/shoot is in the frame for the ball release.
        /// </summary>
        /// <returns></returns>
        public bool PassShootCanSendTheBall()
        {
            return Actor.PassShootCanSendTheBall();
        }

        /// <summary>
        /// Returns true if the pass/shoot animation is over.
        /// </summary>
        /// <returns></returns>
        public bool IsPassShootOver()
        {
            return Actor.IsPassShootOver();
        }
        /// <summary>
        /// Returns true if PrepareAction State should be exited (different than the action that should be done).
        /// </summary>
        /// <returns></returns>
        public bool ShouldExitPrepareAction()
        {
            // Set by several paths: no valid spot, net block, time passed, or an animation
            // launched.
            return m_ShouldExitPrepare;
        }
        #endregion

        #region PRVT functions
        /// <summary>
        /// Determine possible collision point with avatar and nearby player.
        /// </summary>
        void DeterminePossibleContactsWithBall()
        {
            // Predict ball trajectory
            m_BallTrajectory = PhysicPrediction.PredictPhysic(Ball.Position, Ball.rigidbody.velocity, YUnderZeroCondition);

            // Get frame count before ball is at avatar possible heights
            m_ContactWithBallFrame[(int)EPassShootType.HeadHigh] = HowManyFrameBeforeBallAtY(c_HHHeigh) - c_HHContactFrame;
            m_ContactWithBallFrame[(int)EPassShootType.HeadLow] = HowManyFrameBeforeBallAtY(c_HLHeigh) - c_HLContactFrame;
            m_ContactWithBallFrame[(int)EPassShootType.FootHigh] = HowManyFrameBeforeBallAtY(c_FHHeigh) - c_FHContactFrame;
            m_ContactWithBallFrame[(int)EPassShootType.FootLow] = HowManyFrameBeforeBallAtY(c_FLHeigh) - c_FLContactFrame;
            m_ContactWithBallFrame[(int)EPassShootType.FootSlide] = HowManyFrameBeforeBallAtY(c_FSHeigh) - c_FSContactFrame;
            // The counter and both smashes time their contact on the ball crossing the avatar's
            // own x, not on a height.
            m_ContactWithBallFrame[(int)EPassShootType.Counter] = HowManyFrameBeforeBallAtX(Position.x) - c_CContactFrame;
            m_ContactWithBallFrame[(int)EPassShootType.Smash] = HowManyFrameBeforeBallAtX(Position.x) - c_SHContactFrame;
            m_ContactWithBallFrame[(int)EPassShootType.SmashFeet] = HowManyFrameBeforeBallAtX(Position.x) - c_SFContactFrame;

            // Copies indices 0 to 4 of the start-frame array and keeps the largest as the
            // preparation deadline.
            int[] latest5Contacts = new int[5];
            for (int i = 0; i < 5; i++)
            {
                latest5Contacts[i] = m_ContactWithBallFrame[i];
            }

            m_LastContactFrame = Mathf.Max(latest5Contacts);
        }
        /// <summary>
        /// Determines where to run to and assigns corresponding launched animation.
        /// </summary>
        void DetermineWhereToRunTo()
        {                        
            // Decides whether the FootHigh spot may be used at all.
            bool IsAvatarInPlaceForOneAnim = false;
            bool alreadySet                = false;
            Vector3 ballContactPos;
            Vector3 ballDir;

            // Reset launch points
            for (int i = 0; i < m_AnimLaunchPoints.Length; i++)
            {
                // Every spot starts as the sentinel, so stale spots from an earlier preparation
                // cannot be chosen.
                m_AnimLaunchPoints[i] = new Vector3(0.0f, 1.0f, 0.0f);
            }

			// On the first team touch, FootHigh is allowed one time in three, since Range(0, 3)
			// yields 0, 1 or 2. On the second touch it is always allowed, and otherwise never.
			if(Ball.TeamTouch == 1)
			{
                if (UnityEngine.Random.Range(0, 3) == 0)
				{
					IsAvatarInPlaceForOneAnim = true;
				}		
			}
			else if(Ball.TeamTouch == 2)
			{
				IsAvatarInPlaceForOneAnim = true;
			}
			
            // FootHigh is tried first so that, when allowed and in field, it becomes m_BestPos.
            // After that, the order of the calls below decides which in-field spot m_BestPos
            // takes.
            if (m_ContactWithBallFrame[(int)EPassShootType.FootHigh] > 0 && IsAvatarInPlaceForOneAnim)
			{
                ComputeLaunchAnimPos(ref alreadySet, c_FHDistToContact, c_FHContactFrame, m_ContactWithBallFrame[(int)EPassShootType.FootHigh], (int)EPassShootType.FootHigh, out ballContactPos, out ballDir);
            }

            // Pass head high
            if (m_ContactWithBallFrame[(int)EPassShootType.HeadHigh] > 0)
            {
                ComputeLaunchAnimPos(ref alreadySet, c_HHDistToContact, c_HHContactFrame, m_ContactWithBallFrame[(int)EPassShootType.HeadHigh], (int)EPassShootType.HeadHigh, out ballContactPos, out ballDir);
            }

            // Pass head low
            if (m_ContactWithBallFrame[(int)EPassShootType.HeadLow] > 0)
            {
                ComputeLaunchAnimPos(ref alreadySet, c_HLDistToContact, c_HLContactFrame, m_ContactWithBallFrame[(int)EPassShootType.HeadLow], (int)EPassShootType.HeadLow, out ballContactPos, out ballDir);
            }            
            
            // Pass foot low
            if (m_ContactWithBallFrame[(int)EPassShootType.FootLow] > 0)
            {
                ComputeLaunchAnimPos(ref alreadySet, c_FLDistToContact, c_FLContactFrame, m_ContactWithBallFrame[(int)EPassShootType.FootLow], (int)EPassShootType.FootLow, out ballContactPos, out ballDir);
            }
            
            // Pass sliding
            if (m_ContactWithBallFrame[(int)EPassShootType.FootSlide] > 0)
            {
                ComputeLaunchAnimPos(ref alreadySet, c_FSDistToContact, c_FSContactFrame, m_ContactWithBallFrame[(int)EPassShootType.FootSlide], (int)EPassShootType.FootSlide, out ballContactPos, out ballDir);
            }

            // Pass counter
            if (m_ContactWithBallFrame[(int)EPassShootType.Counter] > 0)
            {
                ComputeLaunchAnimPos(ref alreadySet, c_CDistToContact, c_CContactFrame, m_ContactWithBallFrame[(int)EPassShootType.Counter], (int)EPassShootType.Counter, out ballContactPos, out ballDir);
            }

            // Counter Smash
            if (m_ContactWithBallFrame[(int)EPassShootType.Smash] > 0)
            {
                ComputeLaunchAnimPos(ref alreadySet, c_SHDistToContact, c_SHContactFrame, m_ContactWithBallFrame[(int)EPassShootType.Smash], (int)EPassShootType.Smash, out ballContactPos, out ballDir);
            }

            // Counter Smash Feet
            if (m_ContactWithBallFrame[(int)EPassShootType.SmashFeet] > 0)
            {
                // SmashFeet uses the SH distance with its own SF contact frame.
                ComputeLaunchAnimPos(ref alreadySet, c_SHDistToContact, c_SFContactFrame, m_ContactWithBallFrame[(int)EPassShootType.SmashFeet], (int)EPassShootType.SmashFeet, out ballContactPos, out ballDir);
            }

            // Preparation ends if no call produced an in-field spot.
            m_ShouldExitPrepare = !alreadySet;
        }

        /// <summary>
        /// The contact index is the start frame plus the contact frame, which is the trajectory
        /// index originally found. For HeadHigh this is 28 + 12 = 40. The spot is that ball
        /// position moved distToContact horizontally toward the ball target, then dropped to y = 0.
        /// </summary>
        void ComputeLaunchAnimPos(ref bool alreadySet, float distToContact, int contactFrame, int frameCountBeforeContact, int animId, out Vector3 ballContactPos, out Vector3 ballDir)
        {
            ballContactPos = m_BallTrajectory[frameCountBeforeContact + contactFrame];
            ballDir = Ball.Target - ballContactPos;
            ballDir.y = 0.0f;
            ballDir = ballDir.NormalizedSafe();
            m_AnimLaunchPoints[animId] = ballContactPos + ballDir * distToContact;
            m_AnimLaunchPoints[animId].y = 0.0f;

            // Check for pass shoot anim out of field
            if (((IsLeftSide && m_AnimLaunchPoints[animId].x >= 0.0f)) ||
                        (!IsLeftSide && m_AnimLaunchPoints[animId].x <= 0.0f))
            {
                m_AnimLaunchPoints[animId] = new Vector3(0.0f, 1.0f, 0.0f);
            }
            else if (!alreadySet)
            {
                m_BestPos = animId;
                alreadySet = true;
            }
        }
        /// <summary>
        /// Ball onto the floor condition for the checking of the trajectory.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="velocity"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        bool YUnderZeroCondition(Vector3 position, Vector3 velocity, float time)
        {            
            // Ends prediction when the ball is at or below 0.3 high after at least 0.5 s. The time
            // guard stops a ball that starts low from ending the prediction at once.
            if (position.y <= 0.3f && time >= 0.5f)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Returns the frame count (float) before ball is at a specific height.
        /// </summary>
        /// <param name="y"></param>
        /// <returns></returns>
        int HowManyFrameBeforeBallAtY(float y)
        {            
            // Scans from the end, so it returns the last index at or above y, which is on the
            // descending part of the flight. It returns -1 if the ball never gets that high.
            for (int i = m_BallTrajectory.Length - 1; i >= 0; i--)
            {
                if (m_BallTrajectory[i].y >= y)
                {                    
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the frame count (float) before ball is at a specific position (x).
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        int HowManyFrameBeforeBallAtX(float x)
        {
            // Scans backward for a consecutive pair straddling x and returns the later index of
            // the last such pair. Index 0 is never returned, and -1 means no crossing.
            for (int i = m_BallTrajectory.Length - 1; i > 0; i--)
            {
                if (m_BallTrajectory[i - 1].x <= x && m_BallTrajectory[i].x >= x || 
                    m_BallTrajectory[i - 1].x >= x && m_BallTrajectory[i].x <= x)
                {
                    return i;
                }
            }

            return -1;
        }

        public float GetYOfTrajectoryPointForX(float x, Vector3[] trajectory)
        {
            // Scans forward for the first pair straddling x and returns the y of the later point.
            // Callers read a result of 0 or more as a real crossing, since -1 means none.
            for (int i = 1; i < trajectory.Length; i++)
            {
                if (trajectory[i - 1].x <= x && trajectory[i].x >= x ||
                    trajectory[i - 1].x >= x && trajectory[i].x <= x)
                {
                    return trajectory[i].y;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the best launch position that can be reached in time, or the ball target if none can.
        /// </summary>
        /// <returns></returns>
        public Vector3 GetBestPos()
        {
            // In each pair, A is the spot and B is the time available in seconds before that
            // animation must start.
            Pair<Vector3, float>[] launchPoints = GetAnimLaunchPoints();
            float distance;

            // m_BestPos is tried first, but it is compared against the filtered array from
            // GetAnimLaunchPoints.
            if (m_BestPos != -1 && m_BestPos < launchPoints.Length)
            {
                distance = (launchPoints[m_BestPos].A - Position).magnitude;
                // The reachability test assumes a speed of 6 units per second with a 15% margin.
                // At distance 3 the animation needs more than 3 / 6 × 1.15 = 0.575 s available.
                if (launchPoints[m_BestPos].A.y < 1.0f && launchPoints[m_BestPos].B > distance / 6.0f * 1.15f)
                {
                    return launchPoints[m_BestPos].A;
                }
            }

            for (int i = 0; i < launchPoints.Length; i++)
            {
                distance = (launchPoints[i].A - Position).magnitude;
                if (launchPoints[i].A.y < 1.0f && launchPoints[i].B > distance / 6.0f * 1.15f)
                {
                    return launchPoints[i].A;
                }
            }

            // When no spot is reachable in time, the avatar heads for the ball target instead.
            return Ball.Target;
        }

        /// <summary>
        /// Returns the launch position at the given index if it can be reached in time, the best position otherwise.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Vector3 GetAnimLaunchPos(int index)
        {
            Pair<Vector3, float>[] launchPoints = GetAnimLaunchPoints();
            // The index counts into the filtered array, not into m_AnimLaunchPoints.
            float distance = (launchPoints[index].A - Position).magnitude;

            // Same reachability test as GetBestPos but without the 1.15 margin. On failure it
            // falls back to GetBestPos.
            if (launchPoints[index].A.y < 1.0f && launchPoints[index].B > distance / 6.0f)
            {
                return launchPoints[index].A;
            }

            return GetBestPos();
        }

        /// <summary>
        /// Lists only valid spots with an index below Counter, pairing each with its start frame ×
        /// Time.deltaTime in seconds.
        /// </summary>
        public Pair<Vector3, float>[] GetAnimLaunchPoints()
        {            
            List<Pair<Vector3, float>> launchPoints = new List<Pair<Vector3, float>>();

            for (int i = 0; i < m_AnimLaunchPoints.Length; i++)
            {
                // Uppercut restrainded
                if (m_AnimLaunchPoints[i].y < 1.0f && i < (int)EPassShootType.Counter)
                    launchPoints.Add(new Pair<Vector3, float>(m_AnimLaunchPoints[i], m_ContactWithBallFrame[i] * Time.deltaTime));
            }

            return launchPoints.ToArray();            
        }
        #endregion
        #endregion
        #endregion

        #region Events managements        
        /// <summary>
        /// Pairs with the registration made in the constructor.
        /// </summary>
        ~AvatarController()
        {
            m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(BallHitTheNet), MelvoNia.Constants.Event.EEvent.BallHitTheNet);
        }
        #endregion

        #region AAvatarControllerBase Members

        public override void CheckNextState(AActorControllerBase<AvatarController, Avatar>.ActorControllerState state)
        {
            // Assert state is not null
            Scene.CheckAssertion(state, "FoosballAvatar: Try to go to NULL state.");

            // Only NoAction and Move are applied here. Any other state identifier is logged and
            // ignored.
            switch ((EStatesId)state.StateIdentifier)
            {
                case EStatesId.NoAction:
                    this.NoAction();
                    break;
                case EStatesId.Move:
                    // Replays the direction and backward flag already stored in the Move state.
                    this.Move((m_InternalStates[(int)EStatesId.Move] as AvatarControllerMove).MoveDirection, (m_InternalStates[(int)EStatesId.Move] as AvatarControllerMove).MoveBackward);
                    break;
                default:
                    Logger.Log("FoosballAvatar", "State not handled : " + state.StateIdentifier);
                    break;
            }
        }

        #endregion

        #region Idle
        /// <summary>
        /// Idle the avatar (used when resetting the ball).
        /// </summary>
        public void NoAction()
        {
            Actor.NoAction();
            // Assigns the state directly, skipping the same-state check that SetCurrentState does.
            m_InternalFSM.CurrentState = m_InternalStates[(int)EStatesId.NoAction];
        }
        /// <summary>
        /// Update idle state.
        /// </summary>
        public void UpdateIdle()
        {
            this.Actor.UpdateIdle();
        }
        #endregion

        #region IdleWithBall
        /// <summary>
        /// Takes ball (attach it).
        /// </summary>
        /// <param name="ball"></param>
        public void TakeTheBall(Ball.Ball ball)
        {
            // Attach the ball
            Actor.HasTheBall = true;
            // The flag is set before attaching, then the avatar switches to IdleWithBall.
            ball.AttachBall(Actor.BallAnchor);

            // Start nobody against state
            IdleWithBall();
        }
        /// <summary>
        /// Go to nobody against state.
        /// </summary>
        public void IdleWithBall()
        {
            Actor.IdleWithBall();
            m_InternalFSM.CurrentState = m_InternalStates[(int)EStatesId.IdleWithBall];
        }
        /// <summary>
        /// Returns true if avatar has the ball.
        /// </summary>
        /// <returns></returns>
        public bool HasTheBall()
        {
            return Actor.HasTheBall;
        }
        /// <summary>
        /// Update has the ball
        /// </summary>
        public void UpdateWithBall(Vector3 target)
        {
            // Only turns the actor toward the target. It never moves it.
            Vector3 direction = target - Position;
            Actor.OrientWithBall(direction);
        }
        #endregion
        
        #region Select
        /// <summary>
        /// Select avatar.
        /// </summary>
        /// <param name="select"></param>
        public void SelectPlayer(bool select)
        {
            Actor.SelectPlayer(select);
        }
        /// <summary>
        /// Required to change the color of the human controller cube (in debug) in order to identify the human controller cube's owner
        /// </summary>
        /// <param name="color"></param>
        public void SetHumanControllerColor(Color color)
        {
            m_Actor.SetHumanControllerCubeColor(color);
        }
        #endregion

        #region Move
        public void Move(Vector3 direction, bool backward)
        {
            // A zero target is passed on to IdleWithBall when the avatar stops while holding the
            // ball.
            Move(direction, Vector3.zero, backward);
        }
        /// <summary>
        /// Move avatar.
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="target"></param>
        /// <param name="backward"></param>
        public void Move(Vector3 direction, Vector3 target, bool backward)
        {
            (m_InternalStates[(int)EStatesId.PrepareAction] as AvatarControllerPrepareAction).MoveDirection = direction;

            // Update move direction
            (m_InternalStates[(int)EStatesId.Move] as AvatarControllerMove).MoveDirection = direction;
            (m_InternalStates[(int)EStatesId.Move] as AvatarControllerMove).MoveBackward = backward;
                        
            // Nothing changes state until the actor reports it is ready to move.
            if (Actor.IsReadyToMove())
            {
                // A zero direction, or a service windup, idles the avatar: with the ball it goes
                // to IdleWithBall (aimed at the target), without it to NoAction. Any other
                // direction enters Move.
                if (direction == Vector3.zero || Actor.IsPreparingService)
                {
                    if (Actor.HasTheBall)
                    {
                        (m_InternalStates[(int)EStatesId.IdleWithBall] as AvatarControllerIdleWithBall).Target = target;
                        IdleWithBall();
                    }
                    else
                    {
                        NoAction();
                    }
                }
                else
                {
                    SetCurrentState(EStatesId.Move);
                }
            }
        }
        /// <summary>
        /// Returns true if avatar is moving.
        /// </summary>
        /// <returns></returns>
        public bool IsMoving()
        {
            return IsCurrentState(EStatesId.Move);
        }
        /// <summary>
        /// Returns true if avatar is turning back.
        /// </summary>
        /// <returns></returns>
        public bool IsTurningBack()
        {
            // Returns false in every case.
            return false;
        }
        /// <summary>
        /// Update move.
        /// </summary>
        /// <param name="direction"></param>
        public void UpdateMove(Vector3 direction, bool backward)
        {
            // While holding the ball with |direction.x| above 0.6 (for example 0.8), or during a
            // service windup, the avatar only turns and does not move.
            if((Actor.HasTheBall && Mathf.Abs(direction.x) > c_ServiceGaugeCoefficient) || Actor.IsPreparingService)
            {
                Actor.OrientWithBall(direction);
            }
            else
            {
                Actor.Move(direction, backward);
            }
        }        
        /// <summary>
        /// Re-issues the last stored move so the state machine reevaluates it.
        /// </summary>
        private void RestoreMove()
        {
            Vector3 direction = (m_InternalStates[(int)EStatesId.Move] as AvatarControllerMove).MoveDirection;
            bool backward     = (m_InternalStates[(int)EStatesId.Move] as AvatarControllerMove).MoveBackward;
            Move(direction, backward);
        }
        #endregion

        #region Private method
        /// <summary>
        /// Restarts the action preparation when the opponent's ball hits the net.
        /// </summary>
        private void BallHitTheNet(object[] args)
        {
            // If prepare action to cancel
            if(Ball.LastTouchingTeam != Team.TeamIdentifier && IsCurrentState(EStatesId.PrepareAction))
            {
                // Rebuilds the prediction from the ball's new motion after an opponent's ball hits
                // the net during preparation.
                EnterInPrepareAction();
            }
        }
        /// <summary>
        /// Sets state from state reference.
        /// </summary>
        /// <param name="stateId"></param>
        private void SetCurrentState(EStatesId stateId)
        {
            // Skips reassignment when already in the requested state.
            if (!IsCurrentState(stateId))
            {
                m_InternalFSM.CurrentState = m_InternalStates[(int)stateId];
            }
        }
        /// <summary>
        /// Sets state from state.
        /// </summary>
        /// <param name="state"></param>
        private void SetCurrentState(AActorControllerBase<AvatarController, Avatar>.ActorControllerState state)
        {
            if (m_InternalFSM.CurrentState != state)
            {
                m_InternalFSM.CurrentState = state;
            }
        }
        /// <summary>
        /// Returns true if state is previous state.
        /// </summary>
        /// <param name="stateId"></param>
        /// <returns></returns>
        private bool IsPreviousState(EStatesId stateId)
        {
            // Compares state objects by reference, like the checks below.
            return m_InternalFSM.LastState == m_InternalStates[(int)stateId];
        }
        /// <summary>
        /// Returns true if state is current state.
        /// </summary>
        /// <param name="stateId"></param>
        /// <returns></returns>
        private bool IsCurrentState(EStatesId stateId)
        {
            return m_InternalFSM.CurrentState == m_InternalStates[(int)stateId];
        }
        /// <summary>
        /// Returns current state.
        /// </summary>
        /// <returns></returns>
        private JalbeVio.FSM.FSBState GetCurrentState()
        {
            return m_InternalFSM.CurrentState;
        }
        /// <summary>
        /// Returns true if state is next state.
        /// </summary>
        /// <param name="stateId"></param>
        /// <returns></returns>
        private bool IsNextState(EStatesId stateId)
        {
            return m_InternalFSM.NextState == m_InternalStates[(int)stateId];
        }
        /// <summary>
        /// Returns true if can idle or move against next avatar state.
        /// </summary>
        /// <returns></returns>
        private bool CanIdleOrMoveAgainstNextState()
        {
            // True when the queued state is none of the action states PrepareAction, PassShoot or
            // Service.
            return !IsNextState(EStatesId.PrepareAction) && !IsNextState(EStatesId.PassShoot) && !IsNextState(EStatesId.Service);
        }
        /// <summary>
        /// Returns true if can idle or move against curent state.
        /// </summary>
        /// <returns></returns>
        private bool CanIdleOrMoveLaterAgainstCurrentState()
        {
            return !IsCurrentState(EStatesId.PrepareAction) && !IsCurrentState(EStatesId.PassShoot) && !IsCurrentState(EStatesId.Service);
        }
        #endregion
                
        #region Properties

        #region Sound properties
        /// <summary>
        /// Plays sound on avatar child.
        /// </summary>
        /// <param name="sound"></param>
        /// <param name="random"></param>
        /// <param name="pitch"></param>
        /// <param name="parent"></param>
        public AudioElement PlaySound(object sound, bool random, float pitch, Transform parent)
        {
            // Forwards to the actor, which plays the sound under the given parent.
            return Actor.PlaySound(sound, random, pitch, parent);
        }
        #endregion
        
        #region Steering behavior
        public Vehicle Vehicle
        {
            get
            {
                return Actor.Vehicle;
            }
        }
        public List<Vehicle> VehiclesToAvoid
        {
            get
            {
                return Actor.VehiclesToAvoid;
            }
        }
        #endregion

        #region Body properties
        public Renderer BodyRenderer
        {
            get
            {
                return Actor.BodyRenderer;
            }
        }

        public Rigidbody Rigidbody
        {
            get
            {
                return Actor.RigidbodyCpmt;
            }
        }

        public TargetSystem.TargetSystem TargetSystem
        {
            get
            {
                return m_TargetSystem;
            }

            set
            {
                this.m_TargetSystem = value;
            }
        }
        #endregion
        #region Read only properties        
        // Gets Team belong refference
        public ITeam Team
        {
            get { return Actor.Team; }
            set { Actor.Team = value; }
        }

        // Gets true if avatar is on left side of the table
        public bool IsLeftSide
        {
            get { return Actor.IsLeftSide; }
        }

        // Gets Ball target
        public Ball.Ball Ball
        {
            get { return Actor.Ball; }
        }
        // Get ball anchor position
        public Vector3 BallAnchorPos
        {
            get { return Actor.BallAnchor.position; }
        }
        // Get avatar id
        public int AvatarID
        {
            get { return m_Actor.AvatarID; }
            set { m_Actor.AvatarID = value; }
        }

        // Gets or sets whether the avatar should smash the ball with its head
        public bool SmashHead
        {
            get
            {
                return Actor.SmashHead;
            }
            set
            {
                Actor.SmashHead = value;
            }
        }

        public bool CanMove
        {
            get { return m_CanMove; }
            set
            {
                m_CanMove = value;
            }
        }
        /// <summary>
        /// Determines if avatar is in position to counter the ball
        /// </summary>
        /// <returns></returns>
        public bool IsInCounterPos()
        {
            // The dot product between the ball's heading and the ball-to-avatar direction is only
            // logged.
            Vector3 ballDir = Ball.Target - Ball.Position;
            ballDir = ballDir.NormalizedSafe();

            Vector3 diff = Position - Ball.Position;
            diff = diff.NormalizedSafe();
            
            float dotProduct = Vector3.Dot(ballDir, diff);           

            Logger.Log("AvatarController", "dotProduct : " + dotProduct);

            // The result depends only on the avatar's x being within 1.5 of the net line. For
            // example, x = -1.2 gives true and x = 1.6 gives false.
            if(Position.x >= -c_AvatarNetDistance)
            {
                if(Position.x <= c_AvatarNetDistance)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Gets or sets the Good, Grrreat, Instant color for UI features
        /// </summary>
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
        }
        /// <summary>
        /// Determines if the avatar has ended its action animation or not.
        /// </summary>
        /// <returns></returns>
        public bool IsAnimationOver()
        {
            return Actor.IsAnimationOver();
        }        
        /// <summary>
        /// Returns distance between target and avatar.(Used with CAUTION !).
        /// </summary>
        /// <returns></returns>
        public float TargetDist()
        {
            // Includes height, since it uses the full 3D distance.
            return (Position - Ball.Target).magnitude;
        }
        #endregion
        #endregion

        #region Counter action
        /// <summary>
        /// Requires a free state, no ball, and a shot by the opposing team.
        /// </summary>
        public void StartCounter()
        {
            // If in position to action, start action
            if (!CanDoAction() || HasTheBall()) return;
            
            if (ActionCanBeSucceeded(EAvatarAction.Counter))
            {
                // Preparing a counter only switches the target system to Counter mode.
                PrepareCounter();
            }
        }        
        public void EndCounter()
        {
            // Range(0, 2) yields 0 or 1, so a head smash and a foot smash are equally likely. The
            // Counter state is then flagged to smash.
            if (!IsCurrentState(EStatesId.Counter)) return;

            // Determine which action should be done            
            
            if(UnityEngine.Random.Range(0, 2) > 0)
            {
                Actor.SmashHead = true;
            }
            else
            {
                Actor.SmashHead = false;
            }

            (m_InternalStates[(int)EStatesId.Counter] as AvatarControllerCounter).Smashing = true;
        }        
        public void PrepareCounter()
        {
            m_TargetSystem.SetState(Futvolley.TargetSystem.TargetSystem.EState.Counter);            
        }
        /// <summary>
        /// Returns without flagging an exit when the ball crosses the net line below 90% of the net
        /// top. The full-height check in EnterInPrepareAction flags an exit instead.
        /// </summary>
        public void EnterInPrepareCounter()
        {
            // Estimate ball arrival height
            float ballYOnNet = GetYOfTrajectoryPointForX(0.0f, m_BallTrajectory);
            if (ballYOnNet >= 0.0f && ballYOnNet < m_TargetSystem.DataTable.Field.OverNetPos.y * 0.9f)
            {
                return;
            }

            // Assign 'ball on the floor' frame count
            m_BallOnFloorFrame = m_BallTrajectory.Length;            

            // No positive counter start frame means the ball never crosses the avatar's x in time.
            if (m_ContactWithBallFrame[(int)EPassShootType.Counter] <= 0)
            {
                m_ShouldExitPrepare = true;
                return;
            }

            // Start frame plus contact frame is the crossing index, so this is the ball position
            // when it reaches the avatar's x.
            Vector3 ballContactPos = m_BallTrajectory[m_ContactWithBallFrame[(int)EPassShootType.Counter] + c_CContactFrame];
            // A contact point higher than 3.005 or farther than 1.25 horizontally ends the
            // preparation.
            if (ballContactPos.y > 3.005f)
            {
                m_ShouldExitPrepare = true;
                return;
            }

            ballContactPos.y = 0.0f;

            float distance = (Position - ballContactPos).magnitude;

            // If too far
            if(distance > 1.25f)
            {
                m_ShouldExitPrepare = true;
                return;
            }
        }
        public void UpdatePrepareCounter()
        {
            Vector3 direction = Ball.Position - Position;
            direction.y = 0.0f;
            // Turns 15% of the way toward the ball each update instead of snapping.
            Actor.Transform.forward = Vector3.Lerp(Actor.Transform.forward, direction, 0.15f);

            // Update 'ball on the floor' frame count
            m_BallOnFloorFrame--;

            // Decides each update whether the counter launches on time or late.
            CanExitPrepareCounter();
        }        
        public bool ShouldExitPrepareCounter()
        {
            return m_ShouldExitPrepare;
        }
        public void ExitPrepareCounter()
        {
            m_BallOnFloorFrame = 0;
        }
        public void Counter()
        {
            // Only proceeds from a free state.
            if (!CanDoAction()) return;
                        
            m_ShouldExitPrepare = true;
            Vector3 direction = Ball.Position - Position;
            direction.y = 0.0f;
            Actor.Transform.forward = direction;                                    

            // Ugly hack : restore target system state to actual state.
            if ((m_InternalStates[(int)EStatesId.Counter] as AvatarControllerCounter).InTheWind)
            {
                m_TargetSystem.SetState(Futvolley.TargetSystem.TargetSystem.EState.NoAction);
            }
            else
            {
                m_TargetSystem.SetState(Futvolley.TargetSystem.TargetSystem.EState.DisplayAndFade);
            }

            (m_InternalStates[(int)EStatesId.Counter] as AvatarControllerCounter).Target = m_TargetSystem.Position;
            SetCurrentState(EStatesId.Counter);
        }
        public void EnterInCounter()
        {
            Actor.Counter();
        }
        public bool CounterCanSnap()
        {
            return Actor.CounterCanSnap();
        }
        public bool CounterCanSendTheBall()
        {
            return Actor.CounterCanSendTheBall();
        }
        public bool IsCounterOver()
        {
            return Actor.IsCounterOver();
        }
        /// <summary>
        /// Determines if counter animation is over for smash.
        /// </summary>
        /// <returns></returns>
        public bool IsCounterOverForSmash()
        {
            return Actor.IsCounterOverForSmash();
        }
        #endregion

        #region Smash action
        /// <summary>
        /// The target is captured before the state switch so the Smash state has it on entry.
        /// </summary>
        public void Smash()
        {
            (m_InternalStates[(int)EStatesId.Smash] as AvatarControllerSmash).Target = m_TargetSystem.Position;
            SetCurrentState(EStatesId.Smash);
        }
        public void EnterInSmash()
        {
            Actor.Smash();
        }
        public bool IsSmashOver()
        {
            return Actor.IsSmashOver();
        }
        public bool SmashCanSendTheBall()
        {
            return Actor.SmashCanSendTheBall();
        }
        public void ExitSmash()
        {
            Actor.ExitSmash();
        }
        #endregion

        #region Smash_Pass_Shoot_Counter_Rotational... functions 
        /// <summary>
        /// Compares the elapsed frames with the counter start frame. If they have gone past it, the
        /// counter fires late with InTheWind set. If they match exactly, it fires on time with
        /// FrameBeforeSnap = 18. For example, with length 100 and start 30, the counter is on time
        /// at 70 and late below 70.
        /// </summary>
        private void CanExitPrepareCounter()
        {
            if (m_BallOnFloorFrame < (m_BallTrajectory.Length - m_ContactWithBallFrame[(int)EPassShootType.Counter]))
            {
                (m_InternalStates[(int)EStatesId.Counter] as AvatarControllerCounter).InTheWind = true;

                m_ShouldExitPrepare = true;
                Counter();
            }
            if (m_BallOnFloorFrame == (m_BallTrajectory.Length - m_ContactWithBallFrame[(int)EPassShootType.Counter]))
            {
                m_ShouldExitPrepare = true;
                (m_InternalStates[(int)EStatesId.Counter] as AvatarControllerCounter).FrameBeforeSnap = c_CContactFrame;
                Counter();
            }
        }        
        public void EndPass()
        {
            // CanEndPassShoot may also set m_Late as a side effect.
            if (!CanEndPassShoot())
            {
                return;
            }

            m_TargetSystem.GaugeUsed = false;
        }
        /// <summary>
        /// Accepts a pass request only in PrepareAction, or in PassShoot while still allowed, and
        /// only when the avatar is near a valid spot.
        /// </summary>
        public bool SignalPass()
        {
            if (!IsCurrentState(EStatesId.PrepareAction) && !IsCurrentState(EStatesId.PassShoot)) return false;
            if (IsCurrentState(EStatesId.PassShoot) && !(m_InternalStates[(int)EStatesId.PassShoot] as AvatarControllerPassShoot).CanStillPassShoot()) return false;
            if (!IsInPlaceForAnyPassShoot()) return false;
            // Once the PassShoot state has EndAction set, a request for the action already chosen
            // is refused. A request for the other action is allowed once, and any request after
            // that switch is refused.
            if ((m_InternalStates[(int)EStatesId.PassShoot] as AvatarControllerPassShoot).EndAction == true && m_ChangedAction == false)
            {
                if ((m_InternalStates[(int)EStatesId.PassShoot] as AvatarControllerPassShoot).ShootOrPass == false) return false;

                // First try
                m_ChangedAction = true;

            }
            else if ((m_InternalStates[(int)EStatesId.PassShoot] as AvatarControllerPassShoot).EndAction == true && m_ChangedAction)
            {
                return false;
            }
            m_TargetSystem.SetState(Futvolley.TargetSystem.TargetSystem.EState.Pass);            

            // Movement is frozen until ExitPassShoot or ExitPrepareAction restores it. ShootOrPass
            // false records the pass choice.
            m_CanMove = false;
            (m_InternalStates[(int)EStatesId.PassShoot] as AvatarControllerPassShoot).ShootOrPass = false;
            return true;
        }
        /// <summary>
        /// Pass the ball
        /// </summary>
        public void Pass()
        {
            // The vertical lift depends on the grade, multiplied by 0.75 when late. For example,
            // Medium and late gives 0.9 × 0.75 = 0.675, so y = 3 × 0.675 = 2.025. With no grade
            // (Count) the coefficient stays 1.0.
            float velocityCoefficient = 1.0f;
            float tooLateCoefficient = 1.0f;
            if (m_Late)
            {
                tooLateCoefficient = 0.75f;
            }
            // Cleared after it is read so a later pass starts on time.
            m_Late = false;
            switch (m_SuccessLevel)
            {
                case EPassShootSuccess.Highest:
                    velocityCoefficient = 1.0f * tooLateCoefficient;
                    break;
                case EPassShootSuccess.High:
                    {
                        velocityCoefficient = 1.0f * tooLateCoefficient;
                        break;
                    }
                case EPassShootSuccess.Medium:
                    velocityCoefficient = 0.9f * tooLateCoefficient;
                    break;
                case EPassShootSuccess.Low:
                    velocityCoefficient = 0.75f * tooLateCoefficient;
                    break;
                case EPassShootSuccess.Lowest:
                    velocityCoefficient = 0.6f * tooLateCoefficient;
                    break;
                case EPassShootSuccess.Count:
                    break;
                default:
                    break;
            }

            // Flat avatar-to-ball heading. It is normalized before y is zeroed, so it is only unit
            // length when the two are level.
            Vector3 balldirection = Ball.Position - Position;
            balldirection = balldirection.NormalizedSafe();
            balldirection.y = 0;

            Vector3 direction = m_TargetSystem.Position - Ball.Position;
            direction = direction.NormalizedSafe();
            direction.y = 0;
            double dotProduct = Vector3.Dot(balldirection, direction);

            // A dot product of −0.65 or below means the target lies back toward the avatar's side
            // of the ball. These passes get y = 5, which after normalization with a flat part of
            // length 1 is about 79° up, versus about 72° for y = 3.
            if (dotProduct <= -0.65)
            {
                direction.y = 5.0f;
            }
            else
            {
                direction.y = 3.0f * velocityCoefficient;
            }

            direction =direction.NormalizedSafe();

            Vector3 initialVelocity = (m_InternalStates[(int)EStatesId.PassShoot] as AvatarControllerPassShoot).InitialVelocity;
            // Send to ball            
            Ball.Pass(m_TargetSystem.Position, direction, Team.TeamIdentifier, AvatarID, initialVelocity, GGIColor);
            m_TargetSystem.SetState(Futvolley.TargetSystem.TargetSystem.EState.DisplayAndFade);
        }
        /// <summary>
        /// Returns the success level of the PassShoot. Initialize at EPassShootSuccess.Count.
        /// </summary>
        public EPassShootSuccess SuccessLevel
        {
            get
            {
                return m_SuccessLevel;
            }
        }
        /// <summary>
        /// Same free-state check as StartCounter, but with no further condition before preparing.
        /// </summary>
        public void StartPassShoot()
        {
            // If in position to action, start action
            if (!CanDoAction() || HasTheBall()) return;

            PrepareAction();
        }
        public void PassShoot()
        {
            // Allowed from the free states or from PrepareAction, which is where animations are
            // launched.
            if (!CanDoAction() && !IsCurrentState(EStatesId.PrepareAction)) return;            
            
            // Flagged first so that preparation ends with the switch to PassShoot.
            m_ShouldExitPrepare = true;
            Vector3 direction = Ball.Position - Position;
            direction.y = 0.0f;
            // Snaps to face the ball, flattened to the ground plane.
            Actor.Transform.forward = direction;

            // Ugly hack : restore target system state to actual state.
            if (!(m_InternalStates[(int)EStatesId.PassShoot] as AvatarControllerPassShoot).EndAction)
                m_TargetSystem.SetState(Futvolley.TargetSystem.TargetSystem.EState.NoAction);  

            SetCurrentState(EStatesId.PassShoot);
        }
        public void EnterInPassShoot()
        {
            Actor.PassShoot();
        }
        public void ExitPassShoot()
        {
            // Resets the per-action flags so the next pass/shoot allows one switch again and
            // movement resumes.
            m_ChangedAction = false;
            m_Late = false;
            m_TargetSystem.GaugeUsed = false;
            m_CanMove = true;
        }
        private void PassShootHeadHigh()
        {
            // Each launch sets the actor's animation type, the grade and the snap frame before
            // entering PassShoot.
            m_Actor.PassShootType = Avatar.EPassShootType.HeadHigh;
            m_SuccessLevel = EPassShootSuccess.High;
            (m_InternalStates[(int)EStatesId.PassShoot] as AvatarControllerPassShoot).FrameBeforeSnap = c_HHContactFrame;

            PassShoot();            
        }
        private void PassShootHeadLow()
        {
            m_Actor.PassShootType = Avatar.EPassShootType.HeadLow;
            m_SuccessLevel = EPassShootSuccess.Medium;
            (m_InternalStates[(int)EStatesId.PassShoot] as AvatarControllerPassShoot).FrameBeforeSnap = c_HLContactFrame;

            PassShoot();
        }
        private void PassShootFootHigh()
        {            
            m_Actor.PassShootType = Avatar.EPassShootType.FootHigh;
            // FootHigh gets the best grade and also plays a jump sound. HeadHigh is High, HeadLow
            // Medium, FootLow Low and FootSlide Lowest.
            m_SuccessLevel = EPassShootSuccess.Highest;
            (m_InternalStates[(int)EStatesId.PassShoot] as AvatarControllerPassShoot).FrameBeforeSnap = c_FHContactFrame;

            PassShoot();
            PlaySound("Jump", true, 1.0f, Transform);
        }
        private void PassShootFootLow()
        {
            m_Actor.PassShootType = Avatar.EPassShootType.FootLow;
            m_SuccessLevel = EPassShootSuccess.Low;
            (m_InternalStates[(int)EStatesId.PassShoot] as AvatarControllerPassShoot).FrameBeforeSnap = c_FLContactFrame;

            PassShoot();
        }
        private void PassShootFootSlide()
        {
            m_Actor.PassShootType = Avatar.EPassShootType.FootSlide;
            m_SuccessLevel = EPassShootSuccess.Lowest;
            (m_InternalStates[(int)EStatesId.PassShoot] as AvatarControllerPassShoot).FrameBeforeSnap = c_FSContactFrame;

            PassShoot();
        }
        /// <summary>
        /// Returns true if is possible to end a pass or shoot action considering action animation state, action time and task area (exactly / relatively / statictly at right place ?).
        /// </summary>
        /// <returns></returns>
        private bool CanEndPassShoot()
        {
            // Only PrepareAction, or PassShoot while the state still allows it, can accept an end
            // request.
            if (!IsCurrentState(EStatesId.PrepareAction) && !IsCurrentState(EStatesId.PassShoot))
            {
                return false;
            }

            if (IsCurrentState(EStatesId.PassShoot) && !(m_InternalStates[(int)EStatesId.PassShoot] as AvatarControllerPassShoot).CanStillPassShoot())
            {
                return false;
            }

            if (IsCurrentState(EStatesId.PrepareAction))
            {
                // Determine time remaining before arrival
                int frameBeforeContact = 0;
                // Adding the contact frame back gives the trajectory index of contact for the
                // actor's current type. Other types leave 0, which makes the remaining time
                // negative and accepts the request.
                switch (m_Actor.PassShootType)
                {
                    case Avatar.EPassShootType.HeadHigh:
                        frameBeforeContact = m_ContactWithBallFrame[(int)m_Actor.PassShootType] + c_HHContactFrame;
                        break;
                    case Avatar.EPassShootType.HeadLow:
                        frameBeforeContact = m_ContactWithBallFrame[(int)m_Actor.PassShootType] + c_HLContactFrame;
                        break;
                    case Avatar.EPassShootType.FootHigh:
                        frameBeforeContact = m_ContactWithBallFrame[(int)m_Actor.PassShootType] + c_FHContactFrame;
                        break;
                    case Avatar.EPassShootType.FootLow:
                        frameBeforeContact = m_ContactWithBallFrame[(int)m_Actor.PassShootType] + c_FLContactFrame;
                        break;
                    case Avatar.EPassShootType.FootSlide:
                        frameBeforeContact = m_ContactWithBallFrame[(int)m_Actor.PassShootType] + c_FSContactFrame;
                        break;
                    default:
                        break;
                }

                // Determine if we are too late
                int diffFramesBeforeContact = m_BallOnFloorFrame - (m_BallTrajectory.Length - frameBeforeContact);
                float diffTimeBeforeContact = diffFramesBeforeContact * Time.fixedDeltaTime;
                if (diffTimeBeforeContact > c_PassShootTolerance)
                {
                    return false;
                }
                else if (diffTimeBeforeContact > c_BestPassShootTolerance)
                {
                    m_Late = true;
                }
            }

            return true;
        }
        /// <summary>
        /// Returns true if is possible to pass or shoot considering action animation state, action time and task area (exactly / relatively / statictly at right place ?).
        /// </summary>
        /// <returns></returns>
        private bool IsInPlaceForAnyPassShoot()
        {
            // Each of the five pass spots counts if it is valid and within 1.0 of the avatar.
            // Timing is not checked here.
            float distanceposplayer = (Position - m_AnimLaunchPoints[(int)EPassShootType.HeadHigh]).magnitude;
            if ((distanceposplayer < c_AnimDistTolerance) && (m_AnimLaunchPoints[(int)EPassShootType.HeadHigh].y < 1.0f))
            {
                return true;
            }

            distanceposplayer = (Position - m_AnimLaunchPoints[(int)EPassShootType.HeadLow]).magnitude;
            if ((distanceposplayer < c_AnimDistTolerance) && (m_AnimLaunchPoints[(int)EPassShootType.HeadLow].y < 1.0f))
            {
                return true;
            }

            distanceposplayer = (Position - m_AnimLaunchPoints[(int)EPassShootType.FootHigh]).magnitude;
            if ((distanceposplayer < c_AnimDistTolerance) && (m_AnimLaunchPoints[(int)EPassShootType.FootHigh].y < 1.0f))
            {
                return true;
            }

            distanceposplayer = (Position - m_AnimLaunchPoints[(int)EPassShootType.FootLow]).magnitude;
            if ((distanceposplayer < c_AnimDistTolerance) && (m_AnimLaunchPoints[(int)EPassShootType.FootLow].y < 1.0f))
            {
                return true;
            }

            distanceposplayer = (Position - m_AnimLaunchPoints[(int)EPassShootType.FootSlide]).magnitude;
            if ((distanceposplayer < c_AnimDistTolerance) && (m_AnimLaunchPoints[(int)EPassShootType.FootSlide].y < 1.0f))
            {
                return true;
            }

            return false;
        }
        #endregion

        #region Shoot action
        public void EndShoot()
        {
            // Ends a shoot the same way EndPass ends a pass: the gauge is released only when
            // CanEndPassShoot accepts the request.
            if (!CanEndPassShoot())
            {
                return;
            }

            // Better feel result
            m_TargetSystem.GaugeUsed = false;
        }
        /// <summary>
        /// Mirrors SignalPass: during EndAction a request for the shoot already chosen is refused,
        /// and a switch to shoot is allowed once.
        /// </summary>
        public bool SignalShoot()
        {
            if (!IsCurrentState(EStatesId.PrepareAction) && !IsCurrentState(EStatesId.PassShoot)) return false;
            if (IsCurrentState(EStatesId.PassShoot) && !(m_InternalStates[(int)EStatesId.PassShoot] as AvatarControllerPassShoot).CanStillPassShoot()) return false;
            if (!IsInPlaceForAnyPassShoot()) return false;
            if ((m_InternalStates[(int)EStatesId.PassShoot] as AvatarControllerPassShoot).EndAction == true && m_ChangedAction == false)
            {
                if ((m_InternalStates[(int)EStatesId.PassShoot] as AvatarControllerPassShoot).ShootOrPass == true) return false;

                // First try
                m_ChangedAction = true;          

            }
            else if((m_InternalStates[(int)EStatesId.PassShoot] as AvatarControllerPassShoot).EndAction == true && m_ChangedAction)
            {
                return false;
            }

            m_TargetSystem.SetState(Futvolley.TargetSystem.TargetSystem.EState.Shoot);            

            m_CanMove = false;
            (m_InternalStates[(int)EStatesId.PassShoot] as AvatarControllerPassShoot).ShootOrPass = true;
            return true;
        }
        public void Shoot()
        {
            if (!m_Late)
            {
                // The statistics event is sent only for an on-time shot.
                m_NotifierManager.SendEvent(MelvoNia.Constants.Event.EEvent.Stats_BestShootJGFV, new object[] { Team.TeamIdentifier });
            }

            // Must run before m_Late is cleared below, because the grade selection reads it.
            Vector3 direction = ComputeVelocity();

            m_Late = false;
            Vector3 InitialVelocity = (m_InternalStates[(int)EStatesId.PassShoot] as AvatarControllerPassShoot).InitialVelocity;
            // Send to ball            
            Ball.Shoot(m_TargetSystem.Position, direction, Team.TeamIdentifier, AvatarID, InitialVelocity, GGIColor);
            m_TargetSystem.SetState(Futvolley.TargetSystem.TargetSystem.EState.DisplayAndFade);
        }

        /// <summary>
        /// Picks a launch helper by grade, where a late shot drops one grade. With no grade (Count)
        /// no branch runs, and the raw target offset is returned unnormalized, because direction
        /// was copied before target was normalized.
        /// </summary>
        Vector3 ComputeVelocity()
        {
            Vector3 possibleNet = m_TargetSystem.DataTable.Field.OverNetPos;
            Vector3 target = m_TargetSystem.Position - Ball.Position;
            Vector3 overNet = possibleNet - Ball.Position;
            Vector3 direction = target;
            float minimumPosY;

            // Half the collider's height is used as the ball radius. The net-clearance height is
            // then the net top plus that radius.
            float ballRadius = (Ball.ColliderCpmt.bounds.size.y / 2.0f);

            minimumPosY = possibleNet.y + ballRadius;

            target = target.NormalizedSafe();
            overNet = overNet.NormalizedSafe();

            if(m_SuccessLevel == EPassShootSuccess.Highest && !m_Late)
            {
                // The helpers receive target by reference and overwrite its y.
                direction = GetHighestVelocityPossible(ref target, overNet, ballRadius, minimumPosY);
            }
            else if((m_SuccessLevel == EPassShootSuccess.Highest && m_Late) ||
                    (m_SuccessLevel == EPassShootSuccess.High && !m_Late))
            {
                direction = GetHighVelocity(ref target, overNet, ballRadius, minimumPosY);
            }
            else if ((m_SuccessLevel == EPassShootSuccess.High && m_Late) ||
                     (m_SuccessLevel == EPassShootSuccess.Medium && !m_Late))
            {
                direction = GetMediumVelocity(ref target, overNet, ballRadius, minimumPosY);
            }
            else if ((m_SuccessLevel == EPassShootSuccess.Medium && m_Late) ||
                     (m_SuccessLevel == EPassShootSuccess.Low && !m_Late))
            {
                direction = GetLowVelocity(ref target, overNet, ballRadius, minimumPosY);
            }
            else if ((m_SuccessLevel == EPassShootSuccess.Low && m_Late) ||
                     (m_SuccessLevel == EPassShootSuccess.Lowest))
            {
                direction = GetLowerVelocity(ref target, overNet, ballRadius, minimumPosY);
            }

            return direction;
        }
        Vector3 GetHighestVelocityPossible(ref Vector3 direction, Vector3 overNetDirection, float ballRadius, float minimumPosY)
        {
            // Starts from the steeper of the two unit directions, to the target and over the net,
            // then adds the ball radius. The step actually passed on is minimumPosYTolerance:
            // 0.05, or 0.2 near the net.
            float ySteps = overNetDirection.y > direction.y ? overNetDirection.y : direction.y;
            float minimumPosYTolerance = 0.05f;
            int tries = c_ContactFrameTolerance;


            // Add ball radius to the height of the shoot
            direction.y = ySteps + ballRadius;

            // A target within 2 of the net line raises the clearance by 0.2, adds 0.4 to the lift
            // and uses 0.2 steps.
            if(Mathf.Abs(m_TargetSystem.Position.x) <= 2.0f)
            {                
                minimumPosY += c_HLDistToContact;
                direction.y += 0.4f;
                minimumPosYTolerance = c_HLDistToContact;
            }
            
            return GetVelocityForBallsThatDontTouch(ref direction, minimumPosYTolerance, minimumPosY, tries);
        }

        Vector3 GetHighVelocity(ref Vector3 direction, Vector3 overNetDirection, float ballRadius, float minimumPosY)
        {
            float ySteps = c_HLDistToContact;
            int tries = c_ContactFrameTolerance;

            // Starts 0.3 above the over-net direction. Near the net, both the clearance and the
            // lift get +0.2, and steps are 0.2.
            direction.y = overNetDirection.y + 0.3f;
                        
            if(Mathf.Abs(m_TargetSystem.Position.x) <= 2.0f)
            {                                
                minimumPosY += c_HLDistToContact;
                direction.y += c_HLDistToContact;
            }
            
            return GetVelocityForBallsThatDontTouch(ref direction, ySteps, minimumPosY, tries);
        }

        Vector3 GetMediumVelocity(ref Vector3 direction, Vector3 overNetDirection, float ballRadius, float minimumPosY)
        {
            float ySteps = c_HLDistToContact;
            int tries = c_ContactFrameTolerance;

            // Starts 0.8 above the over-net direction, with +0.4 lift and +0.2 clearance near the
            // net.
            direction.y = overNetDirection.y + 0.8f;

            if(Mathf.Abs(m_TargetSystem.Position.x) <= 2.0f)
            {
                minimumPosY += c_HLDistToContact;
                direction.y += 0.4f;
            }
            
            return GetVelocityForBallsThatDontTouch(ref direction, ySteps, minimumPosY, tries);
        }

        Vector3 GetLowVelocity(ref Vector3 direction, Vector3 overNetDirection, float ballRadius, float minimumPosY)
        {
            const float ySteps = 0.3f;
            int tries = c_ContactFrameTolerance;

            // Random values for randomization of the velocity
            if(UnityEngine.Random.Range(0, 100) < c_ContactFrameTolerance)
            {
                direction.y = overNetDirection.y + UnityEngine.Random.Range(2, 6) / 10.0f;
                return PhysicPrediction.PredictVelocityNeeded(Ball.Position, direction, m_TargetSystem.Position, PhysicPrediction.YUnderZero, 25, 0.075f);
            }

            // Otherwise the shot starts 1.6 above the over-net direction and rises in 0.3 steps,
            // with no near-net adjustment.
            direction.y = overNetDirection.y + 1.6f;

            return GetVelocityForBallsThatDontTouch(ref direction, ySteps, minimumPosY, tries);
        }

        Vector3 GetLowerVelocity(ref Vector3 direction, Vector3 overNetDirection, float ballRadius, float minimumPosY)
        {
            const float ySteps = 0.3f;
            int tries = c_ContactFrameTolerance;

            // Random values for randomization of the velocity
            if (UnityEngine.Random.Range(0, 100) < 33)
            {
                direction.y = overNetDirection.y + UnityEngine.Random.Range(0, 6) / 10.0f;
                return PhysicPrediction.PredictVelocityNeeded(Ball.Position, direction, m_TargetSystem.Position, PhysicPrediction.YUnderZero, 25, 0.075f);
            }

            direction.y = overNetDirection.y + 2.0f;

            return GetVelocityForBallsThatDontTouch(ref direction, ySteps, minimumPosY, tries);
        }
        /// <summary>
        /// Raises direction.y by ySteps until the predicted path crosses the net line at or above
        /// minimumPosY, or tries runs out. A path that never crosses x = 0 reads as -1 and keeps
        /// rising. With 10 tries of 0.2, the lift can grow by at most 2.0.
        /// </summary>
        Vector3 GetVelocityForBallsThatDontTouch(ref Vector3 direction, float ySteps, float minimumPosY, int tries)
        {
            Vector3[] trajectory;

            // Prediction for the trajectory and support for the next loop
            PhysicPrediction.PredictVelocityNeeded(Ball.Position, direction, m_TargetSystem.Position, PhysicPrediction.YUnderZero, 25, 0.075f, out trajectory);

            // Calculates the Y of the curve for x=0.0f
            float ballYOnNet = GetYOfTrajectoryPointForX(0.0f, trajectory);

            // Raise the shot until the ball passes over minimumPosY at the net
            while (tries > 0 && ballYOnNet < minimumPosY)
            {
                direction.y += ySteps;
                PhysicPrediction.PredictVelocityNeeded(Ball.Position, direction, m_TargetSystem.Position, PhysicPrediction.YUnderZero, 25, 0.075f, out trajectory);
                ballYOnNet = GetYOfTrajectoryPointForX(0.0f, trajectory);
                tries--;
            }

            // A small random lift of up to 0.1 varies otherwise identical shots before the final
            // prediction is returned.
            direction.y += UnityEngine.Random.Range(0.0f, 0.1f);

            return PhysicPrediction.PredictVelocityNeeded(Ball.Position, direction, m_TargetSystem.Position, PhysicPrediction.YUnderZero, 25, 0.075f, out trajectory);
        }
        #endregion        
    }
}
