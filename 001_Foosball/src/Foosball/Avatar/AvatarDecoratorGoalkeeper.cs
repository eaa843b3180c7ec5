/*
 * Gives an avatar goalkeeper behaviour by wrapping it in a decorator that reacts to the
 * controller's state callbacks and answers shot requests. When a shooter asks, the keeper predicts
 * the shot path, rolls its skill, picks a dive or block from a fixed table of dive points, and
 * hands back a redirected target and a minimum travel time. Entering the ControlBall state resets
 * the dive choice. The first non-pass ControlBall call then picks a dive point, sets the animator
 * direction parameters and starts a countdown, and each update lowers the countdown until the dive
 * animation is launched. Dive type, countdown and last lateral direction are shared across these
 * steps and feed orientation, catch position and exit checks.
 */
using UnityEngine;
using static MelvoNia.Constants.Game;
using Foosball;
using Foosball.Avatar;
using System.Collections.Generic;
using JalbeVio;
using JalbeVio.DecoratableBehaviour;
using JalbeVio.Anim;
using Logger = JalbeVio.Logger;

namespace Foosball.Avatar
{
    using FComponentInterface = IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>;
    /// <summary>
    /// State identifiers not handled here fall through to the base decorator in the enter, update,
    /// exit and should-exit callbacks.
    /// </summary>
    public class AvatarDecoratorGoalkeeper : AAvatarDecoratorBase<AvatarDecoratorGoalkeeper>
    {
        /// <summary>
        /// Every animator state query in this class reads layer 0.
        /// </summary>
        private const int c_AnimatorDefaultLayer = 0;

        /// <summary>
        /// These hashes start at -1 and get their real values in the constructor, the only place
        /// readonly fields can be assigned after their initializers.
        /// </summary>
        private readonly int c_Animator_IsGoalKeeper = -1;
        private readonly int c_Animator_BallDirectionY = -1;
        private readonly int c_Animator_BallDirectionZ = -1;
        private readonly int c_Animator_ControlType = -1;
        private readonly int c_Animator_BallControlledVar = -1;
        private readonly int c_Animator_IdleType = -1;
        private readonly int c_Animator_RunningSpeedVar = -1;

        /// <summary>
        /// Cast to int and written into the animator's controlType parameter, so None writes -1,
        /// FromPass 0, Dive 1 and Block 2.
        /// </summary>
        private enum EControlType
        {
            None = -1,
            FromPass = 0,
            Dive,
            Block,
        }

        /// <summary>
        /// Cast to int and written into the idleType parameter by SetAnimatorIdleType.
        /// </summary>
        private enum EIdleType
        {
            Normal = 0,
            IdleWithBallInHand,
            HAKA,
            Count,
        };

        private JalbeVio.Anim.Mecanimator m_Animator;
        /// <summary>
        /// Chosen per shot by ControlBall or AskedForSpecialShoot and reset to None when
        /// ControlBall exits; IsDiving, IsBlocking, CanOrient, CatchPosition and CatchBallInto all
        /// read it.
        /// </summary>
        private EControlType m_DiveType = EControlType.None;
        /// <summary>
        /// Set only by a Block catch in CatchBallInto. UpdateIdle counts m_BallInHandTimer up while
        /// the ball is held and, past c_BallInHandMaxTime seconds, switches back to the normal idle
        /// animation and clears this flag; SetHasBall clears both.
        /// </summary>
        private bool m_BallInHand = false;
        private float m_BallInHandTimer = 0.0f;
        private const float c_BallInHandMaxTime = 7f;
        /// <summary>
        /// Seconds left before LaunchDive: the ball's arrival time minus the chosen dive point's
        /// animation time, lowered by Time.deltaTime on each ControlBall update.
        /// </summary>
        private float m_TimeBeforeDive = 0f;
        /// <summary>
        /// Stops ControlBall from choosing a second dive while the ControlBall state lasts;
        /// EnterInControlBall clears it.
        /// </summary>
        private bool m_DiveChoosen = false;

        /// <summary>
        /// Shot speed above which ChooseTypeOfDive cuts the block chance to three quarters.
        /// </summary>
        private const float c_CatchVsBlockLimit = 22f;

        /// <summary>
        /// One reachable catch pose. As RecomputeDivePoint reads offset, x is the distance forward,
        /// y the height, and z the sideways distance, positive on the side of -Transform.right.
        /// time is how long the pose takes to reach; it is subtracted from or compared with the
        /// ball's travel time.
        /// </summary>
        private struct DivePoint
        {
            public string name;
            public Vector3 offset;
            public float time;
            public EControlType diveType;

            public DivePoint(string _name, Vector3 _offset, float _time, EControlType _diveType)
            {
                name = _name;
                offset = _offset;
                time = _time;
                diveType = _diveType;
            }
        };

        /// <summary>
        /// Point where the goalkeeper can dive to catch the ball.
        /// This points are defined along the (offset) z axis beginning at goalkeeper catch position
        /// </summary>
        private List<DivePoint> m_DivePoints;

        /// <summary>
        /// Last lateral value sent to the animator, already scaled by 4; CatchPosition picks the
        /// right hand above 1 and the left hand below -1.
        /// </summary>
        private float m_BallDirectionZ = 0f;
        /// <summary>
        /// Set to Goalkeeper when the Tackle state is entered; while it is Tackle, the tackle
        /// checks defer to the base decorator.
        /// </summary>
        private EInterceptionType m_InterceptionType;

        /// <summary>
        /// Steps run in this order: cache the animator, hash the parameter names, fill the dive
        /// table that SearchForDivePoint scans, then mark the animator as a goalkeeper, which needs
        /// its hash already set.
        /// </summary>
        public AvatarDecoratorGoalkeeper(FComponentInterface internalComponent)
            : base(internalComponent)
        {
            m_Animator = Avatar.Animator;

            c_Animator_RunningSpeedVar = Mecanimator.StringToHash("runningSpeed");
            c_Animator_IsGoalKeeper = Mecanimator.StringToHash("isGoalkeeper");
            c_Animator_BallDirectionZ = Mecanimator.StringToHash("ballDirectionZ");
            c_Animator_BallDirectionY = Mecanimator.StringToHash("ballDirectionY");
            c_Animator_ControlType = Mecanimator.StringToHash("controlType");
            c_Animator_BallControlledVar = Mecanimator.StringToHash("ballControlled");
            c_Animator_IdleType = Mecanimator.StringToHash("idleType");

            //Setup all diving points
            BuildDivePoints();

            //Goalkeeper
            SetAnimatorIsGoalkeeper(true);
        }

        /// <summary>
        /// The base handler runs first, then ControlBall resets the dive choice and Tackle sets the
        /// goalkeeper interception type.
        /// </summary>
        public override void OnControllerStateEnter(int stateIdentifier)
        {
            base.OnControllerStateEnter(stateIdentifier);

            switch ((AvatarDirector.EStatesId)stateIdentifier)
            {
                case AvatarDirector.EStatesId.ControlBall:
                    {
                        EnterInControlBall();
                    }
                    break;
                case AvatarDirector.EStatesId.Tackle:
                    {
                        EnterInTackle();
                    }
                    break;
                default: break;
            }
        }

        /// <summary>
        /// ControlBall and Idle are handled here instead of by the base, but UpdateControlBall and
        /// UpdateIdle each end by calling the base update for their own state, so the base logic
        /// still runs once per frame.
        /// </summary>
        public override void OnControllerStateUpdate(int stateIdentifier)
        {
            switch (stateIdentifier)
            {
                case (int)AvatarDirector.EStatesId.ControlBall: UpdateControlBall(); break;
                case (int)AvatarDirector.EStatesId.Idle: UpdateIdle(); break;
                default:
                    base.OnControllerStateUpdate(stateIdentifier); break;
            }
        }


        /// <summary>
        /// Clearing the dive type before the base exit makes IsDiving and IsBlocking report false
        /// once ControlBall ends, and removes the dive-type hold in CanOrient.
        /// </summary>
        public override void OnControllerStateExit(int stateIdentifier)
        {
            switch ((AvatarDirector.EStatesId)stateIdentifier)
            {
                case AvatarDirector.EStatesId.ControlBall:
                    {
                        m_DiveType = EControlType.None;
                    }
                    break;
                default: break;
            }

            base.OnControllerStateExit(stateIdentifier);
        }

        /// <summary>
        /// ControlBall and Tackle use this class's checks; ShouldExitControlBall consults the base
        /// itself, while ShouldExitTackle does so only for a plain tackle.
        /// </summary>
        public override bool ControllerShouldExitState(int stateIdentifier)
        {
            bool res = true;

            switch ((AvatarDirector.EStatesId)stateIdentifier)
            {
                case AvatarDirector.EStatesId.ControlBall:
                    {
                        res = res && ShouldExitControlBall();
                    }
                    break;
                case AvatarDirector.EStatesId.Tackle:
                    {
                        res = res && ShouldExitTackle();
                    }
                    break;
                default:
                    {
                        res = res && base.ControllerShouldExitState(stateIdentifier);
                    }
                    break;
            }

            return res;
        }

        #region Idle

        /// <summary>
        /// The ball-in-hand timeout counts only while the keeper has the ball and the hand flag is
        /// set; at 60 frames per second it expires after about 420 Idle frames.
        /// </summary>
        private void UpdateIdle()
        {
            if (HasTheBall() && m_BallInHand)
            {
                m_BallInHandTimer += Time.deltaTime;
                if (m_BallInHandTimer > c_BallInHandMaxTime)
                {
                    SetAnimatorIdleType(EIdleType.Normal);
                    m_BallInHand = false;
                }
            }
            base.OnControllerStateUpdate((int)AvatarDirector.EStatesId.Idle);
        }

        #endregion


        #region Move
        /// <summary>
        /// Backward walking and strafing play the animation at 1.5 times speed, and
        /// NormalWithoutTurnBack sets it back to 1. Any other move type leaves the speed as it was,
        /// so 1.5 lasts until one of those cases runs.
        /// </summary>
        public override void Move(Vector3 direction, EMoveType moveType)
        {
            base.Move(direction, moveType);
            switch (moveType)
            {
                case EMoveType.Backwalk:
                case EMoveType.StrafeLeft:
                case EMoveType.StrafeRight:
                    m_Animator.AnimSpeed = 1.5f;
                    break;
                case EMoveType.NormalWithoutTurnBack:
                    m_Animator.AnimSpeed = 1f;
                    break;
            }
        }
        #endregion

        #region Tackle
        public override void Tackle(Vector3 direction)
        {
            base.Tackle(direction);
        }

        /// <summary>
        /// Writes the interception type into the same controlType parameter that dives use, through
        /// SetControlType.
        /// </summary>
        private void EnterInTackle()
        {
            m_InterceptionType = EInterceptionType.Goalkeeper;
            SetControlType(EInterceptionType.Goalkeeper);
        }

        /// <summary>
        /// For a goalkeeper interception the tackle counts as dangerous while layer 0 is
        /// transitioning, or while a Tackle-tagged state is within its first 45 percent, whether
        /// running speed is above or below 0.5.
        /// </summary>
        public override bool IsTackleDangerous()
        {
            if (m_InterceptionType == EInterceptionType.Tackle)
                return base.IsTackleDangerous();

            if (IsTackling())
            {
                if (m_Animator.IsInTransition(c_AnimatorDefaultLayer))
                    return true;

                AnimatorStateInfo currentInfo = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
                if (IsAnimatorRunning())
                {
                    return currentInfo.IsTag("Tackle") && currentInfo.normalizedTime >= 0f && currentInfo.normalizedTime <= 0.45f;
                }
                else
                {
                    return currentInfo.IsTag("Tackle") && currentInfo.normalizedTime >= 0f && currentInfo.normalizedTime <= 0.45f;
                }
            }

            return false;
        }

        /// <summary>
        /// For a goalkeeper interception the state may end when a Tackle-tagged animation passes 90
        /// percent; the step below widens that when the ball is held.
        /// </summary>
        private bool ShouldExitTackle()
        {
            if (m_InterceptionType == EInterceptionType.Tackle)
                return base.ControllerShouldExitState((int)AvatarDirector.EStatesId.Tackle);

            bool res = true;
            AnimatorStateInfo currentInfo = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer); 
            res &= currentInfo.IsTag("Tackle") && currentInfo.normalizedTime >= 0.9f;
            // With the ball held, also exits once out of Tackle or past 90%. Worked examples:
            // still in Tackle at 50% gives false; out of Tackle at 0.2 gives true.
            res |= HasTheBall() && (!currentInfo.IsTag("Tackle") || (currentInfo.normalizedTime >= 0.9f));

            return res;
        }
        #endregion



        /// <summary>
        /// The base fills the out values first; only canRotate and the hand state are overridden
        /// here. A Block catch keeps the ball in the hands and locks rotation, and the hold timer
        /// restarts at zero.
        /// </summary>
        public override void CatchBallInto(ref Transform inTransform, ref float animationTime, ref bool canRotate)
        {
            base.CatchBallInto(ref inTransform, ref animationTime, ref canRotate);
            canRotate = m_DiveType != EControlType.Block;
            m_BallInHand = m_DiveType == EControlType.Block;
            m_BallInHandTimer = 0.0f;
        }

        /// <summary>
        /// True when the base allows a catch, or while the keeper is blocking or diving with the
        /// ball under control; res is true, so res == IsDiving() equals IsDiving().
        /// </summary>
        public override bool IsAbleToCatchBall()
        {
            bool res = true;
            return base.IsAbleToCatchBall() || IsBlocking() || res == IsDiving();
        }

        /// <summary>
        /// Both gaining and losing the ball clear the hand flag and its timer.
        /// </summary>
        public override void SetHasBall(bool hasBall)
        {
            base.SetHasBall(hasBall);
            m_BallInHand = false;
            m_BallInHandTimer = 0.0f;
        }

        #region ControlBall
        /// <summary>
        /// A pass plays the pass-control animation and lets the base handle it. Any other ball is a
        /// shot to stop: on the first call in the state the keeper picks a dive point for the
        /// ball's final position and schedules the dive, and later calls do nothing until
        /// EnterInControlBall clears m_DiveChoosen.
        /// </summary>
        public override void ControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, EAction nextAction)
        {
            if (fromPass)
            {
                m_DiveType = EControlType.FromPass;
                SetAnimatorControlType(EControlType.FromPass);
                base.ControlBall(ballPosition, ballFinalPosition, arrivalTime, fromPass, nextAction);

            }
            else if (!m_DiveChoosen)
            {
                {
                    // The countdown starts at the full arrival time; the chosen pose's time is
                    // subtracted below.
                    m_TimeBeforeDive = arrivalTime;

                    // A likely miss moves the target. With about a one-in-three chance the final z
                    // is mirrored; otherwise x becomes |(x + 0.84) % 1.68|, which keeps it in [0,
                    // 1.68). For example, x = 1.0 gives 0.16 and x = -0.5 gives 0.34.
                    if (WillIMissTheBall(arrivalTime))
                    {
                        if (Random.value > 0.66f)
                            ballFinalPosition.z = -ballFinalPosition.z;
                        else
                            ballFinalPosition.x = Mathf.Abs((ballFinalPosition.x + .84f) % (1.68f));
                    }

                    // None lets both dive and block poses compete for the closest match.
                    DivePoint point = SearchForDivePoint(ballFinalPosition, EControlType.None);
                    // Arrival in 0.9 s with Dive Bottom Left at 0.42 s leaves 0.48 s before the
                    // dive starts; a negative result means the pose is already late.
                    m_TimeBeforeDive -= point.time;

                    m_DiveType = point.diveType;
                    Logger.Log("GoalKeeper", m_TimeBeforeDive);

                    Vector3 divePosition = ballFinalPosition - Avatar.Position;
                    // Height is clamped to [0, 1.785], normalized, then scaled by 1.49 for the
                    // animator; a ball at 0.8925 gives 0.5 and sends 0.745.
                    float _y = Mathf.Clamp(ballFinalPosition.y, 0.0f, 1.785f) / 1.785f;
                    // Sideways offset along the keeper's right, divided by 1.227 and then scaled
                    // by 4. A ball 0.6135 to the right gives 0.5 and sends 2, which makes
                    // CatchPosition use the right hand.
                    float _z = (Vector3.Dot(Avatar.Transform.right, divePosition) / 1.227f);

                    SetAnimatorBallDirection(_z * 4f, _y * 1.49f);
                    // controlType stays None, so the animator gets no dive type until LaunchDive
                    // writes the chosen one.
                    SetAnimatorControlType(EControlType.None);
                    m_DiveChoosen = true;

                    // If one frame or less remains, the dive starts now; otherwise
                    // UpdateControlBall counts down.
                    if (m_TimeBeforeDive <= Time.deltaTime)
                    {
                        LaunchDive();
                    }
                }
            }
        }

        /// <summary>
        /// Clears the previous choice so the next ControlBall call picks a fresh dive, and holds
        /// the idle animator state until LaunchDive switches it.
        /// </summary>
        private void EnterInControlBall()
        {
            m_DiveChoosen = false;
            SetAnimatorState(EAnimatorState.Idle);
        }

        /// <summary>
        /// For shots the countdown runs each frame and triggers LaunchDive once one frame or less
        /// remains. After that the check stays true, so LaunchDive runs again on later frames with
        /// the same values.
        /// </summary>
        private void UpdateControlBall()
        {
            if (m_DiveType != EControlType.FromPass)
            {
                m_TimeBeforeDive -= Time.deltaTime;
                if (m_TimeBeforeDive <= Time.deltaTime)
                {
                    LaunchDive();
                }
            }

            base.OnControllerStateUpdate((int)AvatarDirector.EStatesId.ControlBall);
        }

        /// <summary>
        /// After a pass the base decides. After a shot the base result is replaced, and the state
        /// ends only once a ControlBall-tagged animation has passed 70 percent.
        /// </summary>
        private bool ShouldExitControlBall()
        { 
            bool res = true;
            res &= base.ControllerShouldExitState((int)AvatarDirector.EStatesId.ControlBall);
            if (m_DiveType != EControlType.FromPass)
            {
                AnimatorStateInfo currentInfo = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
                res = currentInfo.IsTag("ControlBall") && currentInfo.normalizedTime >= 0.7f;
            }
            return res;
        }

        /// <summary>
        /// Moves the animator to the ControlBall state, then writes the dive type chosen earlier as
        /// controlType.
        /// </summary>
        private void LaunchDive()
        {
            SetAnimatorState(EAnimatorState.ControlBall);
            SetAnimatorControlType(m_DiveType);
        }

        #endregion

        public override bool IsGoalKeeper()
        {
            return true;
        }        

        public override bool IsDiving()
        {
            bool res = true;
            // res is true, so this holds only during a Dive while the avatar is controlling the
            // ball.
            return m_DiveType == EControlType.Dive && Avatar.IsControllingBall() == res;
        }
        public override bool IsBlocking()
        {
            bool res = true;
            return m_DiveType == EControlType.Block && Avatar.IsControllingBall() == res;
        }       

        /// <summary>
        /// Reads the animator's current tags on layer 0, not m_BallInHand, so it follows what the
        /// animation shows.
        /// </summary>
        public override bool HasBallInHands()
        {
            AnimatorStateInfo currentInfo = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);  
            return currentInfo.IsTag("IdleHand") || currentInfo.IsTag("RunWithBallHand");
        }

        /// <summary>
        /// Only shots from a shooter near the ground, in front of the keeper and heading roughly
        /// goalward can be redirected; these checks reject anything else before any prediction
        /// runs.
        /// </summary>
        private bool CanChangeShootCourse(IAvatar shooter, EShootType shootType, float time, Vector3 direction)
        {
            // A shooter more than 0.3 above or below zero height is rejected.
            if (Mathf.Abs(shooter.Position.y) > 0.3f)
                return false;

            Vector3 shooterContactSpot = (shooter.Position - Avatar.Position).NoY().NormalizedSafe();
            // Rejects a shooter behind the keeper's facing direction.
            if (Vector3.Dot(Avatar.Forward, shooterContactSpot) < 0f)
                return false;

            // The direction from shooter to keeper, flattened, must be within 60 degrees of the
            // direction from shooter to own goal, that is a dot product of at least 0.5.
            Vector3 ballDirection = -shooterContactSpot;
            Vector3 goalDirection = (Avatar.Team.OwnGoal.Position - shooter.Position).NoY().NormalizedSafe();
            if (Vector3.Dot(ballDirection, goalDirection) < 0.5f)
                return false;

            return true;
        }

        /// <summary>
        /// On true, time and direction have been replaced: direction holds a world position at the
        /// chosen pose, and time is at least that pose's duration. Head, volley and Normal shots
        /// share the normal path, special skills take the special path, and other types fall back
        /// to the base.
        /// </summary>
        public override bool AskedForShoot(IAvatar shooter, EShootType shootType, ref float time, ref Vector3 direction)
        {
            if (!CanChangeShootCourse(shooter, shootType, time, direction))
                return false;

            switch (shootType)
            {
                case EShootType.Head: return AskedForNormalShoot(shooter, ref time, ref direction);
                case EShootType.VolleyLeft:
                case EShootType.VolleyRight:
                case EShootType.HighVolleyLeft:
                case EShootType.HighVolleyRight:
                    return AskedForNormalShoot(shooter, ref time, ref direction);
                case EShootType.Normal: return AskedForNormalShoot(shooter, ref time, ref direction);
                case EShootType.SpecialSkill: return AskedForSpecialShoot(shooter, ref time, ref direction);
            }

            return base.AskedForShoot(shooter, shootType, ref time, ref direction);
        }
        /// <summary>
        /// Needs a predicted path that ends in the goal and a successful skill roll before choosing
        /// dive or block and mapping the closest pose into world space. It leaves m_DiveType for
        /// ControlBall to decide from the ball's final position.
        /// </summary>
        private bool AskedForNormalShoot(IAvatar shooter, ref float time, ref Vector3 direction)
        {
            Vector3 divePosition = Vector3.zero;

            if (!CanDiveToBall(shooter, direction, ref time, ref divePosition))
                return false;

            if (!DidIDiveToBall())
                return false;

            EControlType divetype = ChooseTypeOfDive(shooter, direction, EShootType.Normal);

            DivePoint point = SearchForDivePoint(divePosition, divetype);
            Vector3 position = RecomputeDivePoint(point);
            Logger.Log("GoalKeeper", divePosition.ToString());
            Logger.Log("GoalKeeper", point.name.ToString());

            // The ball cannot arrive before the keeper reaches the pose; a predicted 0.3 s against
            // Block Top Left at 0.35 s returns 0.35 s.
            time = Mathf.Max(point.time, time);
            // direction now carries a world point rather than a direction.
            direction = Avatar.Position + position;

            return true;
        }

        /// <summary>
        /// Forces a Dive and sets the dive type, chosen flag and animator direction here, instead
        /// of leaving them to ControlBall.
        /// </summary>
        private bool AskedForSpecialShoot(IAvatar shooter, ref float time, ref Vector3 direction)
        {
            Vector3 divePosition = Vector3.zero;

            if (!CanDiveToBall(shooter, direction, ref time, ref divePosition))
                return false;

            if (!DidIDiveToBall())
                return false;

            EControlType divetype = EControlType.Dive;

            DivePoint point = SearchForDivePoint(divePosition, divetype);
            Vector3 position = RecomputeDivePoint(point);
            Logger.Log("GoalKeeper", divePosition.ToString());
            Logger.Log("GoalKeeper", point.name.ToString());

            // Same scaling as in ControlBall, measured from the predicted point instead of the
            // ball's final position.
            Vector3 divePosition0 = divePosition - Avatar.Position;
            float _y = Mathf.Clamp(divePosition.y, 0.0f, 1.785f) / 1.785f;
            float _z = (Vector3.Dot(Avatar.Transform.right, divePosition0) / 1.227f);

            m_DiveType = EControlType.Dive;
            m_DiveChoosen = true;
            SetAnimatorBallDirection(_z * 4f, _y * 1.49f);
            
            time = Mathf.Max(point.time, time);
            direction = Avatar.Position + position;

            return true;
        }

        /// <summary>
        /// The chance to dive is 0.2 + 0.8 × goal skill; skill 0.5 gives 0.6, and a skill of 1 or
        /// more makes it certain.
        /// </summary>
        private bool DidIDiveToBall()
        {
            if (Random.value > 0.2f + 0.8f * GetGoalSkill())
                return false;

            return true;
        }

        /// <summary>
        /// Only balls arriving within 0.6 s can be misjudged. The miss chance is 0.25 − 0.2 ×
        /// Difficulty, so Difficulty 0 gives 25 percent, 1 gives 5 percent, and 1.25 or more gives
        /// none.
        /// </summary>
        private bool WillIMissTheBall(float time)
        {
            if (time > 0.6f) 
                return false;

            if (Random.value > 0.25f - 0.2f * Avatar.AiBrain.GetConstant("Difficulty"))
                return false;

            return true;
        }

        /// <summary>
        /// Multiplies the avatar's goal skill by the AI difficulty constant; 0.8 and 0.5 give 0.4.
        /// </summary>
        private float GetGoalSkill()
        {
            return Avatar.Stats.GoalSkill * Avatar.AiBrain.GetConstant("Difficulty");
        }

        /// <summary>
        /// Walks the predicted path forward from the shooter to its end inside the goal. Each point
        /// is one fixed step, so time ends as index × fixedDeltaTime. Points within 0.4 of the goal
        /// line are skipped. The walk moves later while a point is in front of the keeper and farther
        /// from the end point than the keeper's projection onto the shot line. It returns true only when
        /// a point fails that test, with divePoint left at the last point that passed.
        /// </summary>
        private bool CanDiveToBall(IAvatar shooter, Vector3 direction, ref float time, ref Vector3 divePoint)
        {
            // Prediction stops through InsideGoal, either inside the own goal or after 2 s of
            // simulated time.
            Vector3[] points = JalbeVio.Physics.PhysicPrediction.PredictPhysic(shooter.CatchPosition, direction, InsideGoal);

            // No path, or a path ending outside the goal, means no redirect.
            if (points == null || points.Length == 0) return false;
            if (!Avatar.Team.OwnGoal.IsPointInside(points[points.Length - 1])) return false;

            bool diveAtThisPoint = false;
            divePoint = points[points.Length - 1];
            // Counts points up to the end and becomes seconds after the loop; 30 points at a
            // fixedDeltaTime of 0.02 give 0.6 s.
            time = points.Length;
            Vector3 goalKeeperCatchPosition = points[points.Length - 1];
            Vector3 shooterDirection = (points[0] - goalKeeperCatchPosition).NormalizedSafe();
            // Signed length of the keeper's offset from the end point, projected onto the shot
            // line. It is squared next so it can be compared with sqrMagnitude; 1.5 becomes 2.25.
            float maxSqrDistance = Vector3.Dot(shooterDirection, Avatar.Position - goalKeeperCatchPosition);
            maxSqrDistance *= maxSqrDistance;

            Vector3 point;
            for (int i = 0; i < points.Length && !diveAtThisPoint; ++i)
            {
                point = points[i];
                // For the left-side team, points with x below the goal's x plus 0.4 are skipped;
                // for the right side, points with x above the goal's x minus 0.4.
                if (Avatar.Team.IsLeftSide ? point.x < Avatar.Team.OwnGoal.Position.x + 0.4f
                                           : point.x > Avatar.Team.OwnGoal.Position.x - 0.4f)
                {
                    continue;
                }

                Vector3 forward = Avatar.Forward.NoY().NormalizedSafe();
                Vector3 catchDirection = (point - Avatar.Position).NoY();
                Vector3 pointDirection = (point - goalKeeperCatchPosition);

                // catchDirection is not normalized, so only the sign matters: zero or more means
                // the point is not behind the keeper.
                float cosTheta = Vector3.Dot(forward, catchDirection);
                if (cosTheta >= 0f && pointDirection.sqrMagnitude > maxSqrDistance)
                {
                    time = i;
                    divePoint = point;
                }
                else diveAtThisPoint = true;
            }

            // Stopping after index 20 with a fixedDeltaTime of 0.02 gives 0.4 s.
            time *= Time.fixedDeltaTime;

            return diveAtThisPoint;
        }
        
        /// <summary>
        /// Stop test for the physics prediction: 2 s of simulated time, or a point inside the own
        /// goal.
        /// </summary>
        private bool InsideGoal(Vector3 position, Vector3 velocity, float timeElapsed)
        {
            return (timeElapsed >= 2.0f || Avatar.Team.OwnGoal.IsPointInside(position));
        }

        /// <summary>
        /// Block chance starts at 0.2 + 0.6 × goal skill, so skill 0.5 gives 0.5. A shooter farther
        /// than 20 squared units (about 4.47) raises it to 0.625, and a shot faster than 22 then
        /// lowers it to 0.46875.
        /// </summary>
        private EControlType ChooseTypeOfDive(IAvatar shooter, Vector3 velocity, EShootType shootType)
        {
            float blockChoice = 0.2f + 0.6f * GetGoalSkill();

            float distanceToGoalKeeper = (shooter.Position - Avatar.Position).sqrMagnitude;
            if (distanceToGoalKeeper > 20.0f) blockChoice *= 1.25f;

            if (velocity.magnitude > c_CatchVsBlockLimit) blockChoice *= 0.75f;
            if (Random.value < blockChoice) return EControlType.Block;

            return EControlType.Dive;
        }

        private void AskedForVolleyShoot(IAvatar shooter, float angleBetweenDirAndGoalCenter, ref float gaugePercent, ref float time, ref Vector3 ballPosition)
        {

        }

        private void AskedForHeadShoot(IAvatar shooter, float angleBetweenDirAndGoalCenter, ref float gaugePercent, ref float time, ref Vector3 ballPosition)
        {

        }

        /// <summary>
        /// Orientation is allowed only when the base allows it, no dive or block is chosen, no
        /// ControlBall-tagged animation plays on layer 0, and the keeper is not tackling.
        /// </summary>
        public override bool CanOrient()
        {
            bool res = base.CanOrient();
            res &= m_DiveType == EControlType.None || m_DiveType == EControlType.FromPass;
            res &= !m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer).IsTag("ControlBall");
            res &= !IsTackling();
            return res;
        }

        /// <summary>
        /// While a dive is under ball control, the hand on the ball's side becomes the catch point
        /// once |m_BallDirectionZ| exceeds 1, and a block uses the midpoint of the hands.
        /// Otherwise, including a dive with a lateral value between -1 and 1, the component's catch
        /// position is used, or the avatar position when there is no component.
        /// </summary>
        public override Vector3 CatchPosition
        {
            get
            {
                if (IsControllingBall())
                {
                    // Go to the correct hand position to catch the ball.
                    if (m_DiveType == EControlType.Dive)
                    {
                        if (m_BallDirectionZ > 1f)
                        {
                            if (InternalComponent != null)
                                return InternalComponent.RightHandPosition;
                        }
                        else if (m_BallDirectionZ < -1f)
                        {
                            if (InternalComponent != null)
                                return InternalComponent.LeftHandPosition;
                        }
                    }
                    else if (m_DiveType == EControlType.Block)
                    {
                        if (InternalComponent != null)
                            return Vector3.Lerp(InternalComponent.LeftHandPosition, InternalComponent.RightHandPosition, 0.5f);
                    }
                }

                if (InternalComponent != null)
                    return InternalComponent.CatchPosition;

                return Avatar.Position;
            }
        }        

        /// <summary>
        /// Fills fifteen poses, eight dives and seven blocks. Side poses come in pairs with
        /// mirrored z, and time is added to every duration as a shared offset of zero.
        /// </summary>
        private void BuildDivePoints()
        {
            m_DivePoints = new List<DivePoint>();
            float time = 0f;
            m_DivePoints.Add(new DivePoint("Dive Bottom Left", new Vector3(0.2f, 0.75f, 1.19f), 0.42f + time, EControlType.Dive));
            m_DivePoints.Add(new DivePoint("Dive Bottom Right", new Vector3(0.2f, 0.75f, -1.19f), 0.42f + time, EControlType.Dive));
            m_DivePoints.Add(new DivePoint("Reactive Dive Bottom Left", new Vector3(0.1f, 0f, 1.19f), 0.5f + time, EControlType.Dive));
            m_DivePoints.Add(new DivePoint("Reactive Dive Bottom Right", new Vector3(0.1f, 0f, -1.19f), 0.5f + time, EControlType.Dive));
            m_DivePoints.Add(new DivePoint("Dive Top Left", new Vector3(0.3f, 1.62f, 1.29f), 0.38f + time, EControlType.Dive));
            m_DivePoints.Add(new DivePoint("Dive Top Right", new Vector3(0.3f, 1.62f, -1.29f), 0.38f + time, EControlType.Dive));
            m_DivePoints.Add(new DivePoint("Dive Middle Center", new Vector3(0.3f, 0.51f, 0.0f), 0.3f + time, EControlType.Dive));
            m_DivePoints.Add(new DivePoint("Dive Top Center", new Vector3(0.5f, 1.82f, 0.09f), 0.58f + time, EControlType.Dive));
            
            m_DivePoints.Add(new DivePoint("Block Bottom Left", new Vector3(0.3f, 0.66f, 1.09f), 0.49f + time, EControlType.Block));
            m_DivePoints.Add(new DivePoint("Block Bottom Right", new Vector3(0.3f, 0.66f, -1.09f), 0.49f + time, EControlType.Block));
            m_DivePoints.Add(new DivePoint("Block Top Left", new Vector3(0.3f, 1.468f, 1.21f), 0.35f + time, EControlType.Block));
            m_DivePoints.Add(new DivePoint("Block Top Right", new Vector3(0.3f, 1.468f, -1.21f), 0.35f + time, EControlType.Block));
            m_DivePoints.Add(new DivePoint("Block Bottom Center", new Vector3(0.3f, 0.0f, 0.0f), 0.26f + time, EControlType.Block));
            m_DivePoints.Add(new DivePoint("Block Middle Center", new Vector3(0.4f, 0.46f, 0.04f), 0.25f + time, EControlType.Block));
            m_DivePoints.Add(new DivePoint("Block Top Center", new Vector3(0.4f, 1.62f, 0.1f), 0.47f + time, EControlType.Block));
        }

        /// <summary>
        /// Finds the pose nearest a target point. It filters by type unless None and keeps only
        /// poses on the target's side. A pose then replaces the current pick only if neither its
        /// sideways gap nor its height gap is larger, so ties go to later entries.
        /// </summary>
        private DivePoint SearchForDivePoint(Vector3 divePoint, EControlType diveType)
        {
            Vector3 divePoint0 = divePoint - Avatar.Position;
            Vector3 animatorMirror = -Avatar.Transform.right;
            // Signed sideways distance along the keeper's left, in the same sense as positive
            // offset.z.
            float isLeft = Vector3.Dot(animatorMirror, divePoint0);

            float minDistanceY = 10000.0f;
            float minDistanceZ = 10000.0f;
            DivePoint toReturn = new DivePoint();
            foreach (DivePoint point in m_DivePoints)
            {
                if (diveType != EControlType.None && diveType != point.diveType)
                    continue;

                // Center poses with z of zero pass for either side, and every pose passes when the
                // target is straight ahead.
                if (point.offset.z * isLeft >= 0.0f)
                {
                    // With isLeft 1.19 and target height 0.3 under None, Dive Bottom Left (gaps 0,
                    // 0.45) is taken, then Reactive Dive Bottom Left (0, 0.3) replaces it. Dive
                    // Top Left and Block Bottom Left lose on their sideways gap of 0.1.
                    float zDist = Mathf.Abs(Mathf.Abs(isLeft) - Mathf.Abs(point.offset.z));
                    if (zDist <= minDistanceZ)
                    {
                        // Height is compared with the target's world y, not with its offset from
                        // the keeper.
                        float yDist = Mathf.Abs(point.offset.y - divePoint.y);
                        if (yDist <= minDistanceY)
                        {
                            toReturn = point;
                            minDistanceY = yDist;
                            minDistanceZ = zDist;
                        }
                    }
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Turns a pose's offset into a world offset from the keeper. Acos gives the unsigned angle
        /// between Vector3.forward and the flat offset; -Transform.right is rotated by it about up,
        /// scaled by the flat length, and y is copied. Dive Middle Center gives 90 degrees, so 0.3
        /// along the keeper's forward at height 0.51.
        /// </summary>
        private Vector3 RecomputeDivePoint(DivePoint point)
        {
            Vector3 pointXZ = point.offset;
            pointXZ.y = 0.0f;

            float angle = Mathf.Acos(Vector3.Dot(Vector3.forward,
                                 pointXZ.normalized)) * Mathf.Rad2Deg;

            Vector3 res = Quaternion.AngleAxis(angle, Vector3.up) * -Avatar.Transform.right;
            res *= pointXZ.magnitude;
            res.y = point.offset.y;
            return res;
        }

#region Animator

        /// <summary>
        /// Counts a runningSpeed parameter above 0.5 as running.
        /// </summary>
        private bool IsAnimatorRunning()
        {
            return m_Animator.GetFloat(c_Animator_RunningSpeedVar) > 0.5f;
        }

        private void SetAnimatorIsGoalkeeper(bool isGoalkeeper)
        {
            m_Animator.SetBool(c_Animator_IsGoalKeeper, isGoalkeeper);
        }

        /// <summary>
        /// Stores the lateral value before sending it, so CatchPosition can choose a hand later.
        /// </summary>
        private void SetAnimatorBallDirection(float ballDirectionZ, float ballDirectionY)
        {
            m_BallDirectionZ = ballDirectionZ;
            SetAnimatorBallDirectionZ(m_BallDirectionZ);
            SetAnimatorBallDirectionY(ballDirectionY);
        }

        private void SetAnimatorBallDirectionY(float ballDirectionY)
        {
            m_Animator.SetFloat(c_Animator_BallDirectionY, ballDirectionY);
        }

        private void SetAnimatorBallDirectionZ(float ballDirectionZ)
        {
            m_Animator.SetFloat(c_Animator_BallDirectionZ, ballDirectionZ);
        }

        private void SetAnimatorControlType(EControlType controlType)
        {
            m_Animator.SetInteger(c_Animator_ControlType, (int)controlType);
        }

        /// <summary>
        /// Writes an EInterceptionType into the controlType parameter that EControlType values also
        /// use, so both enums share that integer.
        /// </summary>
        private void SetControlType(EInterceptionType interceptionType)
        {
            m_Animator.SetInteger(c_Animator_ControlType, (int)interceptionType);
        }

        private void SetAnimatorIdleType(EIdleType idleType)
        {
            m_Animator.SetInteger(c_Animator_IdleType, (int)idleType);

        }
        /// <summary>
        /// Reads ballControlled as a float and counts 0.05 or more as controlled.
        /// </summary>
        private bool IsAnimatorBallControlled()
        {
            return m_Animator.GetFloat(c_Animator_BallControlledVar) >= 0.05f;
        }
#endregion

        #region Builder

        /// <summary>
        /// Factory that builds goalkeeper decorators for avatar components.
        /// </summary>
        public class Builder : Builder<Builder>
        {

            private Builder() : base() { }

            /// <summary>
            /// If SingletonConstructor already holds an instance for this builder, that instance is
            /// returned. Otherwise, when no creator is registered yet, it logs a warning and
            /// registers this method itself, then returns a new Builder.
            /// </summary>
            public new static TalreVia CreateInstance()
            {
                if (SingletonConstructor.ContainsInstance(typeof(Builder)))
                {
                    return SingletonConstructor.GetInstanceTable(typeof(Builder));
                }

                if (!SingletonConstructor.ContainsConstructor(typeof(Builder)))
                {
                    Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                    SingletonConstructor.PushCreatorTable(typeof(Builder), CreateInstance);
                }

                return new Builder();
            }

            public override AAvatarDecoratorBase<AvatarDecoratorGoalkeeper> Build(IAvatarComponent component)
            {
                // as yields null for a component that does not implement this interface, and that
                // null is passed to the constructor.
                return new AvatarDecoratorGoalkeeper(component as FComponentInterface);
            }
        };
        #endregion
    }
}
