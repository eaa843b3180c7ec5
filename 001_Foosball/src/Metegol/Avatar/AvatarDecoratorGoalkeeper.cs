/*
 * Turns an avatar into a goalkeeper by decorating a shared avatar base: it predicts shots, picks a
 * dive or block from a fixed table of reach points, and drives the animator's timing and direction
 * values. Shots come in through AskedForShoot, which predicts the ball path, rolls skill checks
 * and answers with a reaction time and a world target point. Balls heading at the keeper come in
 * through ControlBall, which picks a point and stores how long to wait; UpdateControlBall then
 * counts down and launches the dive. The state callbacks route ControlBall, Tackle and Idle to
 * private handlers. m_DiveType is set when a dive is chosen and cleared on leaving ControlBall,
 * and it steers catching, orientation and hand positions.
 */
using UnityEngine;
using System.Collections.Generic;
using MelvoNia.Constants;
using static MelvoNia.Constants.Game;
using JalbeVio;
using JalbeVio.Anim;
using JalbeVio.DecoratableBehaviour;

namespace Metegol.Avatar
{
    public class AvatarDecoratorGoalkeeper : AAvatarDecoratorBase<AvatarDecoratorGoalkeeper>
    {
        #region Structures

        /// <summary>
        /// One reachable pose for the keeper. The sign of offset.z picks the side it covers,
        /// offset.y is the height compared with the ball, and time is the lead the pose needs,
        /// subtracted from the ball's arrival time.
        /// </summary>
        private struct DivePoint
        {
            public string name;
            public Vector3 offset;
            public float time;
            public EControlType diveType;

            public DivePoint(string _name , Vector3 _offset , float _time, EControlType _diveType)
            {
                name = _name;
                offset = _offset;
                time = _time;
                diveType = _diveType;
            }
        }

        #endregion

        public class Builder : Builder<AvatarDecoratorGoalkeeper.Builder>
        {
            private Builder()
            { }

            /// <summary>
            /// Returns the registered instance when the singleton table already holds one.
            /// Otherwise it registers itself as the creator if none is registered, logging a
            /// warning in that case, and returns a fresh Builder.
            /// </summary>
            public static new TalreVia CreateInstance()
            {
                if (SingletonConstructor.ContainsInstance(typeof(AvatarDecoratorGoalkeeper.Builder)) == true)
                {
                    return SingletonConstructor.GetInstanceTable(typeof(AvatarDecoratorGoalkeeper.Builder));
                }

                if (SingletonConstructor.ContainsConstructor(typeof(Builder)) == false)
                {
                    Logger.Log("Warning", "Builder.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");

                    SingletonConstructor.PushCreatorTable(typeof(AvatarDecoratorGoalkeeper.Builder), CreateInstance);
                }

                return new AvatarDecoratorGoalkeeper.Builder();
            }

            public override AAvatarDecoratorBase<AvatarDecoratorGoalkeeper> Build(IAvatarComponent component)
            {
                // The cast uses as, so a component that does not implement this interface reaches
                // the constructor as null.
                return new AvatarDecoratorGoalkeeper(component as IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent>);
            }
        }

        #region Constants

        private const int c_AnimatorDefaultLayer            = 0;
        /// <summary>
        /// Seconds the ball may stay in hand during Idle before UpdateIdle switches the idle
        /// animation back to Normal.
        /// </summary>
        private const float c_BallInHandMaxTime             = 3f;
        /// <summary>
        /// Shot speed, compared with velocity.magnitude in ChooseTypeOfDive, above which a Block
        /// becomes less likely.
        /// </summary>
        private const float c_CatchVsBlockLimit             = 22f; 

        // Animator values enums
        private enum EControlType
        {
            /// <summary>
            /// None is -1 so that the animator's controlType integer reads -1 when no dive is
            /// chosen; the other values follow as 0, 1 and 2.
            /// </summary>
            None = -1,
            FromPass,
            Dive,
            Block,
        }

        private enum EIdleType
        {
            Normal = 0,
            IdleWithBallInHand,
            HAKA,
            Count,
        }

        #endregion

        #region Members

        private JalbeVio.Anim.Mecanimator m_Animator;
        private bool m_BallInHand;
        private float m_BallInHandTimer;
        /// <summary>
        /// The chosen reaction; None means no dive is pending. It is set by ControlBall or
        /// AskedForSpecialShoot and cleared on leaving ControlBall, and it gates IsDiving,
        /// IsBlocking, CanOrient and CatchPosition.
        /// </summary>
        private EControlType m_DiveType              = EControlType.None;
        /// <summary>
        /// Countdown in seconds until the dive starts: the ball's arrival time minus the chosen
        /// point's time, reduced each ControlBall update.
        /// </summary>
        private float m_TimeBeforeDive;
        /// <summary>
        /// Stops ControlBall from picking a new dive on every call while the keeper is in
        /// ControlBall; EnterInControlBall resets it.
        /// </summary>
        private bool m_DiveChoosen;

        /// <summary>
        /// Last lateral value sent to the animator, already scaled by 4; CatchPosition reads it to
        /// choose a hand.
        /// </summary>
        private float m_BallDirectionZ;

        private List<DivePoint> m_DivePoints;

        private EInterceptionType m_InterceptionType;

        #endregion

        #region Caching

        /// <summary>
        /// The -1 initial values are always replaced by the constructor's hashes, which is allowed
        /// because readonly fields may be assigned in a constructor.
        /// </summary>
        private readonly int c_Animator_IsGoalKeeper                = -1;
        private readonly int c_Animator_BallDirectionY              = -1;
        private readonly int c_Animator_BallDirectionZ              = -1;
        private readonly int c_Animator_ControlType                 = -1;
        private readonly int c_Animator_BallControlledVar           = -1;
        private readonly int c_Animator_IdleType                    = -1;
        private readonly int c_Animator_RunningSpeedVar             = -1;

        #endregion

        #region Constructor

        public AvatarDecoratorGoalkeeper(IxteFenTypedComponentInterface<Avatar, IAvatarPrivate, IAvatarComponent> internalComponent) : base(internalComponent)
        {
            // The animator is taken from the avatar once; every setter and state check below uses
            // this cached reference.
            m_Animator = Avatar.Animator;

            c_Animator_RunningSpeedVar   = JalbeVio.Anim.Mecanimator.StringToHash("runningSpeed");
            c_Animator_IsGoalKeeper      = JalbeVio.Anim.Mecanimator.StringToHash("isGoalkeeper");
            c_Animator_BallDirectionZ    = JalbeVio.Anim.Mecanimator.StringToHash("ballDirectionZ");
            c_Animator_BallDirectionY    = JalbeVio.Anim.Mecanimator.StringToHash("ballDirectionY");
            c_Animator_ControlType       = JalbeVio.Anim.Mecanimator.StringToHash("controlType");
            c_Animator_BallControlledVar = JalbeVio.Anim.Mecanimator.StringToHash("ballControlled");
            c_Animator_IdleType          = JalbeVio.Anim.Mecanimator.StringToHash("idleType");

            // The dive table and the isGoalkeeper flag must exist before any state callback runs,
            // so both are set up here at construction.
            BuildDivePoints();
            SetAnimatorIsGoalkeeper(true);
        }

        #endregion

        public override void OnControllerStateEnter(int stateIdentifier)
        {
            // The base handler runs first, so the goalkeeper-specific setup overwrites any
            // animator values it sets for the same state.
            base.OnControllerStateEnter(stateIdentifier);
            switch ((AvatarDirector.EStatesId)stateIdentifier)
            {
                case AvatarDirector.EStatesId.ControlBall:
                    EnterInControlBall();
                    break;
                case AvatarDirector.EStatesId.Tackle:
                    EnterInTackle();
                    break;
                default:
                    break;
            }
        }

        public override void OnControllerStateUpdate(int stateIdentifier)
        {
            // ControlBall and Idle are handled by private methods that call the base update
            // themselves with the same id, so the base update still runs exactly once per frame.
            if (stateIdentifier == (int)AvatarDirector.EStatesId.ControlBall)
            {
                UpdateControlBall();
                return;
            }
            if (stateIdentifier == (int)AvatarDirector.EStatesId.Idle)
            {
                UpdateIdle();
                return;
            }
            base.OnControllerStateUpdate(stateIdentifier);
        }

        public override void OnControllerStateExit(int stateIdentifier)
        {
            if (stateIdentifier == (int)AvatarDirector.EStatesId.ControlBall)
            {
                // Clearing the dive type when leaving ControlBall ends IsDiving and IsBlocking and
                // lets CanOrient allow turning again.
                m_DiveType              = EControlType.None;
            }
            base.OnControllerStateExit(stateIdentifier);
        }

        public override bool ControllerShouldExitState(int stateIdentifier)
        {
            // Each case ANDs into true, so the result is just the one check chosen for this state.
            bool shouldExit = true;
            switch ((AvatarDirector.EStatesId)stateIdentifier)
            {
                case AvatarDirector.EStatesId.ControlBall:
                    shouldExit &= ShouldExitControlBall();
                    break;
                case AvatarDirector.EStatesId.Tackle:
                    shouldExit &= ShouldExitTackle();
                    break;
                default:
                    shouldExit &= base.ControllerShouldExitState(stateIdentifier);
                    break;
            }
            return shouldExit;
        }

        private void UpdateIdle()
        {
            // The timer only runs while the avatar holds the ball and the last catch was a Block.
            // For example, after 3.0 s plus one more frame the idle type goes back to Normal and
            // the flag clears, so the timer stops.
            if (HasTheBall() && m_BallInHand == true)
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

        /// <summary>
        /// Calll goalkeeper to move.
        /// </summary>
        public override void Move(Vector3 direction, EMoveType moveType)
        {
            // Only the animation speed is changed here. Back and strafe moves play at 1.5 times
            // speed, NormalWithoutTurnBack resets it to 1, and any other move type keeps whatever
            // speed was last set.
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
                default:
                    break;
            }
        }

        /// <summary>
        /// Call goalkeeper to tackle (dive)
        /// </summary>
        public override void Tackle(Vector3 direction)
        {
            base.Tackle(direction);
        }

        private void EnterInTackle()
        {
            // Marks the tackle as a goalkeeper interception and writes that type into the same
            // controlType animator parameter that dives use.
            m_InterceptionType = EInterceptionType.Goalkeeper;
            SetControlType(EInterceptionType.Goalkeeper);
        }

        public override bool IsTackleDangerous()
        {
            // A plain Tackle interception uses the base rule. A goalkeeper tackle counts as
            // dangerous during any animator transition, and otherwise only during the first 45% of
            // a state tagged Tackle.
            if (m_InterceptionType == EInterceptionType.Tackle)
            {
                return base.IsTackleDangerous();
            }
            if (IsTackling())
            {
                if (m_Animator.IsInTransition(c_AnimatorDefaultLayer))
                {
                    return true;
                }
                AnimatorStateInfo animState = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
                if (IsAnimatorRunning())
                {
                    return animState.IsTag("Tackle") && animState.normalizedTime >= 0.0f && animState.normalizedTime <= 0.45f;
                }
                else
                {
                    return animState.IsTag("Tackle") && animState.normalizedTime >= 0.0f && animState.normalizedTime <= 0.45f;
                }
            }
            return false;
        }

        private bool ShouldExitTackle()
        {
            // For a goalkeeper interception, the keeper leaves once a Tackle-tagged state reaches
            // 90% of its length. It also leaves if it has the ball and is either outside that
            // state or already past 90%.
            if (m_InterceptionType == EInterceptionType.Tackle)
            {
                return base.ControllerShouldExitState((int)AvatarDirector.EStatesId.Tackle);
            }

            bool shouldExit = true;

            AnimatorStateInfo animInfo = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);

            shouldExit &= (animInfo.IsTag("Tackle") && animInfo.normalizedTime >= 0.9f) ||
                          (HasTheBall() && (!animInfo.IsTag("Tackle") || animInfo.normalizedTime >= 0.9f));

            return shouldExit;
        }

        public override void CatchBallInto(ref Transform inTransform, ref float animationTime, ref bool canRotate)
        {
            base.CatchBallInto(ref inTransform, ref animationTime, ref canRotate);
            // A Block catch keeps the keeper facing the same way and puts the ball in hand, which
            // starts the 3 s idle countdown in UpdateIdle; any other catch allows rotation and
            // leaves the hands empty.
            canRotate             = (m_DiveType != EControlType.Block);
            m_BallInHand          = (m_DiveType == EControlType.Block);
            m_BallInHandTimer     = 0.0f;
        }

        public override bool IsAbleToCatchBall()
        {
            bool ableToCatch    = true;
            // Catching is allowed if the base allows it, or while the avatar is controlling the
            // ball in a Block or Dive.
            return (base.IsAbleToCatchBall() || IsBlocking() || IsDiving() == ableToCatch);
        }

        public override void SetHasBall(bool hasBall)
        {
            base.SetHasBall(hasBall);
            // Any change of possession clears the in-hand flag and its timer, so a later Idle
            // update does not carry over time from an earlier catch.
            m_BallInHand              = false;
            m_BallInHandTimer         = 0.0f;
        }

        public override void ControlBall(Vector3 ballPosition, Vector3 ballFinalPosition, float arrivalTime, bool fromPass, EAction nextAction)
        {
            // A pass is received without a dive; the base method handles it and m_DiveType becomes
            // FromPass, which still allows orientation.
            if (fromPass)
            {
                m_DiveType         = EControlType.FromPass;
                SetAnimatorControlType(EControlType.FromPass);
                base.ControlBall(ballPosition, ballFinalPosition, arrivalTime, fromPass, nextAction);
            }
            else if (!m_DiveChoosen)
            {
                // Starts from the full arrival time; the chosen point's own lead time is
                // subtracted below to leave the wait before diving.
                m_TimeBeforeDive    = arrivalTime;

                // For balls arriving within 0.6 s, a random miss may move the aim point before the
                // dive is chosen. About one time in three the side flips by negating z. Otherwise
                // x is wrapped, for example 0.5 becomes (0.5 + 0.84) % 1.68 = 1.34, and -1.0
                // becomes |-0.16| = 0.16.
                if (WillIMissTheBall(arrivalTime))
                {
                    if (UnityEngine.Random.value > 0.66f)
                    {
                        ballFinalPosition.z = -ballFinalPosition.z;
                    }
                    else
                    {
                        ballFinalPosition.x = Mathf.Abs((ballFinalPosition.x + 0.84f) % 1.68f);
                    }
                }
               
                // None lets Dive and Block points both compete, so the table alone decides the
                // reaction type.
                DivePoint searchedPoint     = SearchForDivePoint(ballFinalPosition, EControlType.None);

                m_TimeBeforeDive            -= searchedPoint.time;
                m_DiveType                  = searchedPoint.diveType;

                Logger.Log("GoalKeeper", m_TimeBeforeDive);

                Vector3 dirToBall           = ballFinalPosition - Avatar.Position;
                // Height is clamped to 0 to 1.785 m and turned into a fraction. Side is the ball's
                // offset along the keeper's right divided by 1.227. For example, a ball 0.6 m to
                // the right gives 0.489, which is sent as 1.956 after the factor of 4, and a ball
                // at 1.0 m height is sent as 0.56 × 1.49 ≈ 0.83.
                float ballDirectionY        = Mathf.Clamp(ballFinalPosition.y, 0.0f, 1.785f) / 1.785f;
                float ballDirectionZ        = Vector3.Dot(Avatar.Transform.right, dirToBall) / 1.227f;// Max radius a position x = +- 1.227 m

                SetAnimatorBallDirection(ballDirectionZ * 4, ballDirectionY * 1.49f);
                SetAnimatorControlType(EControlType.None);

                m_DiveChoosen = true;

                // If the ball arrives sooner than the point's lead time plus one frame, the dive
                // starts at once instead of waiting for the next update.
                if (m_TimeBeforeDive <= Time.deltaTime)
                {
                    LaunchDive();
                }
                
            }
        }

        private void EnterInControlBall()
        {
            // Each new ControlBall entry allows one fresh dive choice and shows the idle pose
            // until LaunchDive switches the state.
            m_DiveChoosen           = false;
            SetAnimatorState(EAnimatorState.Idle);
        }

        private void UpdateControlBall()
        {
            if (m_DiveType != EControlType.None)
            {
                // For example, with an arrival time of 0.8 s and a point time of 0.42 s, the
                // keeper waits about 0.38 s. Once the remainder drops within one frame, LaunchDive
                // runs, and it runs again each later frame with the same values while the dive
                // type stays set.
                m_TimeBeforeDive -= Time.deltaTime;

                if (m_TimeBeforeDive <= Time.deltaTime)
                {
                    LaunchDive();
                }
            }
            base.OnControllerStateUpdate((int)AvatarDirector.EStatesId.ControlBall);
        }

        private bool ShouldExitControlBall()
        {
            bool shouldExit = true;

            // When a dive type is set, the base verdict below is replaced rather than combined.
            // The keeper then leaves only once a ControlBall-tagged state has played 70% of its
            // length.
            shouldExit &= base.ControllerShouldExitState((int)AvatarDirector.EStatesId.ControlBall);

            if (m_DiveType != EControlType.None)
            {
                AnimatorStateInfo diveInfo = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
                shouldExit  = diveInfo.IsTag("ControlBall");
                shouldExit &= diveInfo.normalizedTime >= 0.7f;
            }

            return shouldExit;
        }

        private void LaunchDive()
        {
            // The state switch comes before the control type, so the animator sees the chosen
            // reaction together with the ControlBall state.
            SetAnimatorState(EAnimatorState.ControlBall);
            SetAnimatorControlType(m_DiveType);
        }

        /// <summary>
        /// Does the Avatar is the GoalKeeper
        /// </summary>
        public override bool IsGoalKeeper()
        {
            return true;
        }

        /// <summary>
        /// Does the goalkeeper is diving to apply in cathing avatar but not in ball
        /// </summary>
        public override bool IsDiving()
        {
            bool isDiving = true;
            // True only while the chosen reaction is Dive and the avatar is actually controlling
            // the ball.
            return (m_DiveType == EControlType.Dive && Avatar.IsControllingBall() == isDiving);
        }

        /// <summary>
        /// Does the goalkeeper is blocking to apply in cathing avatar but not in ball
        /// </summary>
        public override bool IsBlocking()
        {
            bool isBlocking = true;
            return (m_DiveType == EControlType.Block && Avatar.IsControllingBall() == isBlocking);
        }

        /// <summary>
        /// Does the Avatar has a ball in his hands or need to hold the ball to maintain possession
        /// </summary>
        public override bool HasBallInHands()
        {
            // Possession with hands is read only from the current animator state tags, not from
            // m_BallInHand.
            AnimatorStateInfo stateInfo = m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer);
            return (stateInfo.IsTag("IdleHand") || stateInfo.IsTag("RunWithBallHand"));
        }

        public override bool AskedForShoot(IAvatar shooter, EShootType shootType, ref float time, ref Vector3 direction)
        {
            // Returning true means the keeper will react. In that case time is overwritten with
            // the reaction time and direction with a world target point, replacing the shot
            // velocity it carried in. Shot types not listed here fall through to the base answer.
            switch (shootType)
            {
                case EShootType.Normal:
                case EShootType.Head:
                case EShootType.VolleyLeft:
                case EShootType.VolleyRight:
                case EShootType.HighVolleyLeft:
                case EShootType.HighVolleyRight:
                    return AskedForNormalShoot(shooter, ref time, ref direction);
                case EShootType.SpecialSkill:
                    return AskedForSpecialShoot(shooter, ref time, ref direction);
                default:
                    break;
            }

            return base.AskedForShoot(shooter, shootType, ref time, ref direction);
        }

        private bool AskedForNormalShoot(IAvatar shooter, ref float time, ref Vector3 direction)
        {
            Vector3 divePoint = Vector3.zero;

            // A shot is answered only if the predicted path ends inside the goal, the keeper's
            // skill roll succeeds and a dive point is found. Any failure returns false and leaves
            // the reaction to the base caller.
            if (CanDiveToBall(shooter, direction, ref time, ref divePoint) == false)
            {
                return false;
            }

            if (DidIDiveToBall() == false)
            {
                return false;
            }

            EControlType diveType   = ChooseTypeOfDive(shooter, direction, EShootType.Normal);
            DivePoint diveSelected   = SearchForDivePoint(divePoint, diveType);
            Vector3 computedPoint    = RecomputeDivePoint(diveSelected);

            Logger.Log("GoalKeeper",divePoint.ToString());
            Logger.Log("GoalKeeper",diveSelected.name.ToString());

            // The reaction never takes less than the pose's own lead time, even when the ball
            // reaches the dive point sooner.
            time                    = Mathf.Max(diveSelected.time, time);
            // The offset from RecomputeDivePoint is relative to the keeper, so the keeper's
            // position is added to make it a world point.
            direction               = Avatar.Position + computedPoint;

            return true;
        }

        private bool AskedForSpecialShoot(IAvatar shooter, ref float time, ref Vector3 direction)
        {
            Vector3 divePoint = Vector3.zero;

            if (CanDiveToBall(shooter, direction, ref time, ref divePoint) == false)
            {
                return false;
            }

            if (DidIDiveToBall() == false)
            {
                return false;
            }

            // Special-skill shots always get a Dive, skipping the skill-based choice between Dive
            // and Block.
            EControlType diveType   = EControlType.Dive;
            DivePoint diveSelected  = SearchForDivePoint(divePoint, diveType);
            Vector3 computedPoint   = RecomputeDivePoint(diveSelected);

            Logger.Log("GoalKeeper",divePoint.ToString());
            Logger.Log("GoalKeeper",diveSelected.name.ToString());

            // to allow to compute correctly direction to turn upper body
            Vector3 dirToBall           = divePoint - Avatar.Position;
            float ballDirectionY        = Mathf.Clamp(divePoint.y, 0.0f, 1.785f) / 1.785f;
            float ballDirectionZ        = Vector3.Dot(Avatar.Transform.right, dirToBall) / 1.227f;// Max radius a position x = +- 1.227 m

            // Marking the dive as already chosen lets a later ControlBall call skip its own
            // selection, as long as EnterInControlBall has not reset the flag in between.
            m_DiveType = EControlType.Dive;
            m_DiveChoosen = true;
            SetAnimatorBallDirection(ballDirectionZ * 4, ballDirectionY * 1.49f);

            time                    = Mathf.Max(diveSelected.time, time);
            direction               = Avatar.Position + computedPoint;

            return true;
        }

        private bool DidIDiveToBall()
        {
            // Reaction chance is 0.2 + 0.8 × goal skill. For example, a skill of 0.5 gives 0.6, so
            // about 60% of shots are answered; a skill of 1 or more always answers.
            if (Random.value > 0.2f + 0.8f * GetGoalSkill())
            {
                return false;
            }
            return true;
        }

        private bool WillIMissTheBall(float time)
        {
            // Only quick balls, arriving within 0.6 s, can be misread. The miss chance is 0.25 −
            // 0.2 × Difficulty: 25% at 0 and 5% at 1.
            if (time > 0.6f)
            {
                return false;
            }

            if (Random.value > 0.25f - 0.2f * Avatar.AiBrain.GetConstant("Difficulty"))
            {
                return false;
            }

            return true;
        }

        private float GetGoalSkill()
        {
            // The goal skill stat scaled by the AI's Difficulty constant; both the reaction roll
            // and the dive-or-block choice use it.
            return Avatar.Stats.GoalSkill * Avatar.AiBrain.GetConstant("Difficulty");
        }

        private bool CanDiveToBall(IAvatar shooter, Vector3 direction, ref float time, ref Vector3 divePoint)
        {
            // InsideGoal is handed to the prediction as the stop test. A null or empty path counts
            // as unreachable.
            Vector3[] trajectory = JalbeVio.Physics.PhysicPrediction.PredictPhysic(shooter.CatchPosition, direction, InsideGoal);
            if (trajectory == null || trajectory.Length == 0)
            {
                return false;
            }

            if (Avatar.AiBrain.Goal.IsPointInside(trajectory[trajectory.Length - 1]) == false)
            {
                return false;
            }

            bool found          = false;
            // Starts from the last predicted point, with the time measured in trajectory steps;
            // the loop below moves both earlier along the path.
            divePoint           = trajectory[trajectory.Length - 1];
            time                = trajectory.Length;

            // The ball will pass to the left/right of the goalkeeper
            Vector3 ballFinal       = trajectory[trajectory.Length - 1];
            // ballDir points from the final point back toward the shooter. Squaring the keeper's
            // projection onto that line lets it be compared with sqrMagnitude without taking
            // square roots.
            Vector3 ballDir         = (trajectory[0] - ballFinal).NormalizedSafe();
            float distToGoalKeeper  = Vector3.Dot(ballDir, Avatar.Position - ballFinal);
            distToGoalKeeper        *= distToGoalKeeper;

            // Walks from the shooter toward the last predicted point and moves divePoint and time
            // later while each point is still in front of the keeper and farther from the final
            // point than the keeper is along the ball's line. The first point that fails (the ball
            // has passed the keeper) stops the walk and sets found. If every point passes, found
            // stays false and the shot is not answered.
            for (int i = 0; i < trajectory.Length && !found; ++i)
            {
                Vector3 currentPoint = trajectory[i];

                Vector3 forward = Avatar.Forward.NoY().NormalizedSafe();
                Vector3 current = (currentPoint - Avatar.Position).NoY();
                Vector3 fromFinal = (currentPoint - ballFinal);
                float forwardDist = Vector3.Dot(forward, current);

                if (forwardDist >= 0 && fromFinal.sqrMagnitude > distToGoalKeeper)
                {
                    time        = i;
                    divePoint   = currentPoint;
                }
                else
                {
                    found = true;
                }
            }

            // Turns the step index into seconds. For example, step 30 with a fixed step of 0.02 s
            // gives 0.6 s.
            time = time * Time.fixedDeltaTime;

            return found;
        }

        private bool InsideGoal(Vector3 position, Vector3 velocity, float timeElapsed)
        {
            // Ends the prediction after 2 s of simulated flight or as soon as the ball is inside
            // the goal.
            return timeElapsed >= 2.0f || Avatar.AiBrain.Goal.IsPointInside(position);
        }

        private EControlType ChooseTypeOfDive(IAvatar shooter, Vector3 velocity, EShootType shootType)
        {
            // The value is the chance of a Block, not of a Dive. For example, a skill of 0.5 gives
            // 0.5. A shooter farther than about 4.47 m (squared distance over 20) raises it to
            // 0.625, and a shot faster than 22 then lowers it to about 0.47.
            float divePreference = 0.2f + 0.6f * GetGoalSkill();
            float distToShooter     = (shooter.Position - Avatar.Position).sqrMagnitude;
            if (distToShooter > 20.0f)
            {
                divePreference *= 1.25f;
            }
            if (velocity.magnitude > c_CatchVsBlockLimit)
            {
                divePreference *= 0.75f;
            }

            return (Random.value < divePreference) ? EControlType.Block : EControlType.Dive;
        }

        private void AskedForVolleyShoot(IAvatar shooter, float angleBetweenDirAndGoalCenter, ref float gaugePercent, ref float time, ref Vector3 ballPosition)
        {
        }

        private void AskedForHeadShoot(IAvatar shooter, float angleBetweenDirAndGoalCenter, ref float gaugePercent, ref float time, ref Vector3 ballPosition)
        {
        }

        public override bool CanOrient()
        {
            bool canOrient          = base.CanOrient();
            // Turning is blocked from the moment a Dive or Block is chosen until ControlBall is
            // left, during any ControlBall-tagged animation, and while tackling.
            canOrient              &= (m_DiveType == EControlType.None || m_DiveType == EControlType.FromPass);
            canOrient              &= m_Animator.GetCurrentAnimatorStateInfo(c_AnimatorDefaultLayer).IsTag("ControlBall") == false;
            canOrient              &= (IsTackling() == false);
            return canOrient;
        }

        public override Vector3 CatchPosition
        {
            get
            {
                if (IsControllingBall())
                {
                    // During a Dive the hand follows the side sent to the animator: above 1 means
                    // more than about 0.31 m (1.227 / 4) to the right, so the right hand is used,
                    // and below -1 the left. Between those values, the code falls back to the
                    // component's catch position.
                    if (m_DiveType == EControlType.Dive)
                    {
                        if (m_BallDirectionZ > 1.0f                             && base.InternalComponent != null)
                        {
                            return base.InternalComponent.RightHandPosition;
                        }
                        else if (m_BallDirectionZ < -1.0f                       && base.InternalComponent != null)
                        {
                            return base.InternalComponent.LeftHandPosition;
                        }
                    }
                    else if (m_DiveType == EControlType.Block                   && base.InternalComponent != null)
                    {
                        // A Block catches between both hands, at the midpoint of the left and
                        // right hand positions.
                        return Vector3.Lerp(base.InternalComponent.LeftHandPosition, base.InternalComponent.RightHandPosition, 0.5f);
                    }
                }
                if (base.InternalComponent != null)
                {
                    return base.InternalComponent.CatchPosition;
                }
                // With no inner component, the avatar's own position is the last fallback.
                return Avatar.Position;
            }
        }

        private void BuildDivePoints()
        {
            m_DivePoints = new List<DivePoint>();

            // Every entry adds offsetTime to its time; at 0 the listed times are used unchanged.
            float offsetTime = 0.0f;

            m_DivePoints.Add(new DivePoint("Dive Bottom Left", new Vector3(0.2f, 0.75f, 1.19f), 0.42f  + offsetTime, EControlType.Dive));
            m_DivePoints.Add(new DivePoint("Dive Bottom Right", new Vector3(0.2f, 0.75f, -1.19f), 0.42f + offsetTime, EControlType.Dive));
            m_DivePoints.Add(new DivePoint("Reactive Dive Bottom Left", new Vector3(0.1f, 0.0f, 1.19f), 0.5f  + offsetTime, EControlType.Dive));
            m_DivePoints.Add(new DivePoint("Reactive Dive Bottom Right", new Vector3(0.1f, 0.0f, -1.19f), 0.5f + offsetTime, EControlType.Dive));
            m_DivePoints.Add(new DivePoint("Dive Top Left", new Vector3(0.3f, 1.62f, 1.29f), 0.38f + offsetTime, EControlType.Dive));
            m_DivePoints.Add(new DivePoint("Dive Top Right", new Vector3(0.3f, 1.62f, -1.29f), 0.38f + offsetTime, EControlType.Dive));
            m_DivePoints.Add(new DivePoint("Dive Middle Center", new Vector3(0.3f, 0.51f, 0.0f), 0.3f + offsetTime, EControlType.Dive));
            m_DivePoints.Add(new DivePoint("Dive Top Center", new Vector3(0.5f, 1.82f, 0.09f), 0.58f + offsetTime, EControlType.Dive));

            m_DivePoints.Add(new DivePoint("Block Bottom Left", new Vector3(0.3f, 0.66f, 1.09f), 0.49f + offsetTime, EControlType.Block));
            m_DivePoints.Add(new DivePoint("Block Bottom Right", new Vector3(0.3f, 0.66f, -1.09f), 0.49f + offsetTime, EControlType.Block));
            m_DivePoints.Add(new DivePoint("Block Top Left", new Vector3(0.3f, 1.468f, 1.21f), 0.35f + offsetTime, EControlType.Block));
            m_DivePoints.Add(new DivePoint("Block Top Right", new Vector3(0.3f, 1.468f, -1.21f), 0.35f + offsetTime, EControlType.Block));
            // Each of the Dive and Block sets has a point with z = 0, which passes the side filter
            // in SearchForDivePoint for either side. So a search restricted to one type still has
            // a match.
            m_DivePoints.Add(new DivePoint("Block Bottom Center", new Vector3(0.3f, 0.0f, 0.0f), 0.26f + offsetTime, EControlType.Block));
            m_DivePoints.Add(new DivePoint("Block Middle Center", new Vector3(0.4f, 0.46f, 0.04f), 0.25f + offsetTime, EControlType.Block));
            m_DivePoints.Add(new DivePoint("Block Top Center", new Vector3(0.4f, 1.62f, 0.1f), 0.47f + offsetTime, EControlType.Block));
        }

        private DivePoint SearchForDivePoint(Vector3 divePoint, EControlType diveType)
        {
            Vector3 vecToBall           = divePoint - Avatar.Position;
            Vector3 vecRef              = -Avatar.Transform.right;

            // Positive when the ball lies toward the keeper's -right. Only points whose z has the
            // same sign, or zero, are kept.
            float ballWithGardien       = Vector3.Dot(vecRef, vecToBall);

            float distHeight            = Mathf.Infinity;
            float distX                 = Mathf.Infinity;

            DivePoint result            = new DivePoint();

            // Greedy and order-dependent: a point replaces the current best only when its side gap
            // and its height gap are both no larger than the best's, with ties winning. A point
            // closer sideways but farther in height is dropped, and the first surviving point
            // always wins because both bests start at infinity.
            foreach (DivePoint point in m_DivePoints)
            {
                if (diveType != EControlType.None && diveType != point.diveType)
                {
                    continue;
                }

                if (point.offset.z * ballWithGardien < 0.0f)
                {
                    continue;
                }

                // Worked case: with a side value of 1.0, a height of 0.6 and no type filter, the
                // walk settles on the Dive Bottom Left point (gaps 0.19 and 0.15). It then moves
                // to Block Bottom Left (gaps 0.09 and 0.06), which no later point beats.
                float currentx          = Mathf.Abs(Mathf.Abs(ballWithGardien) - Mathf.Abs(point.offset.z));
                if (currentx > distX)
                {
                    continue;
                }

                float currenty          = Mathf.Abs(point.offset.y - divePoint.y);

                if (currenty > distHeight)
                {
                    continue;
                }

                result                  = point;
                distHeight              = currenty;
                distX                   = currentx;
            }
                        
            return result;
        }

        private Vector3 RecomputeDivePoint(DivePoint point)
        {
            // Only the horizontal part sets the angle and reach; the height is restored afterward
            // from offset.y.
            Vector3 Reference   = point.offset;
            Reference.y         = 0.0f;

            // The angle between forward and the offset, from 0 to 180 degrees and unsigned. For
            // example, (0.2, 0.75, 1.19) has a horizontal length of about 1.207 and an angle of
            // about 9.5°, while its mirrored z gives about 170.5°.
            float angle         = Mathf.Acos(Vector3.Dot(Vector3.forward, Reference.normalized)) * Mathf.Rad2Deg;

            // The keeper's -right vector is turned about the up axis by that angle, then stretched
            // to the offset's horizontal length to give a keeper-relative target.
            Vector3 dirY        = Quaternion.AngleAxis(angle, Vector3.up) * -Avatar.Transform.right;

            dirY                *= Reference.magnitude;
            dirY.y              = point.offset.y;

            return dirY;
        }

        private bool IsAnimatorRunning()
        {
            return m_Animator.GetFloat(c_Animator_RunningSpeedVar) > 0.5f;
        }

        private void SetAnimatorIsGoalkeeper(bool isGoalkeeper)
        {
            m_Animator.SetBool(c_Animator_IsGoalKeeper, isGoalkeeper);
        }

        private void SetAnimatorBallDirection(float ballDirectionZ, float ballDirectionY)
        {
            // The stored side value is the one CatchPosition compares against ±1 to pick a hand.
            m_BallDirectionZ    = ballDirectionZ;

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

        private void SetControlType(EInterceptionType interceptionType)
        {
            // The interception type's numeric value goes into the same controlType parameter as
            // the EControlType values.
            m_Animator.SetInteger(c_Animator_ControlType, (int)interceptionType);
        }

        private void SetAnimatorIdleType(EIdleType idleType)
        {
            m_Animator.SetInteger(c_Animator_IdleType, (int)idleType);
        }

        private bool IsAnimatorBallControlled()
        {
            // The ballControlled float counts as caught from 0.05 upward.
            bool isCatching = m_Animator.GetFloat(c_Animator_BallControlledVar) >= 0.05f;
            return isCatching;
        }
    }
}
