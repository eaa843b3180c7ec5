/*
 * Drives an AI goalkeeper. It roams near its goal through a seek steer and chooses between idling,
 * keeping the goal and dispatching the ball. It also reacts to opponents' shoot and pass events by
 * predicting the ball's path and choosing a dive point. Events flow from OnAction into the Decide
 * and Anticipate methods, which call MustDiveOnShoot, MustDiveOnPass or MustDiveOnBall; these run
 * a physics prediction and hand the samples to SearchForDivePoint. The resulting point and time
 * feed Diving or PlaceForDive, which, like the other state-entry methods, switch the FSM only when
 * the current state's type name does not already match.
 */
using System;
using UnityEngine;
using JalbeVio.Physics;
using JalbeVio.Steering;
using JalbeVio.FSM;
using Sports.Observation;
using Metegol.Observation;
using Metegol.Avatar;
using Metegol.Ai.Avatar;
using Metegol.Ai.GoalKeeper;
using MelvoNia.Constants;
using MelvoNia.Config;

namespace Metegol.Ai
{
    using Game = MelvoNia.Constants.Game;
    /// <summary>
    /// The avatar's Post is forced to Goalkeeper on construction, and state changes go through the
    /// guarded entry methods in the FSM region so that repeated calls do not restart a running
    /// state.
    /// </summary>
    public class AiGoalKeeper : AiAvatar
    {
        protected SteerForSeek m_ContainmentSteerGK; // A goal keeper roams around timidly in his goal zone area

        /// <summary>
        /// Adds a SteerForSeek component to the avatar's game object aimed at the goal transform.
        /// Its catch distance of 7 units is stored squared (49), and its weight is five times the
        /// ForceBaseWeight constant. It is left active with DoesDeactive cleared.
        /// </summary>
        public AiGoalKeeper(IAvatar avatar, DataTable dataTable) : base(avatar, dataTable)
        {
            m_IsGoal = true;
            avatar.Post = Game.EPost.Goalkeeper;

            m_ContainmentSteerGK = avatar.GameObject.AddComponent<SteerForSeek>();
            m_ContainmentSteerGK.TargetTransform = DataTable.Goal.TransformCpmt;
            m_ContainmentSteerGK.SqrCatchDistance = 7f * 7f;
            m_ContainmentSteerGK.Weight = 5f * GetConstant("ForceBaseWeight");
            m_ContainmentSteerGK.Active = true;
            m_ContainmentSteerGK.DoesDeactive = false;
        }

        #region Challenge

        /// <summary>
        /// Re-derives four goalkeeper constants from their Ai config values and the slider, passing
        /// 0 for the prediction time and outlet margin and -0.75 for the two keep-goal update
        /// times, then runs the base modulation.
        /// </summary>
        public override void ModulateDifficulty(float difficultySlider)
        {
            ConfigAi config = JalbeVio.Singleton<JalbeVio.ConfigManager>.Instance.GetConfigFile(Game.EConfigFile.Ai) as ConfigAi;

            // The goalkeeper be more precise in predicting ball positions
            SetConstant("GoalBallPredictionTime", config.TryGetvalue("GoalBallPredictionTime"), 0f, difficultySlider);

            // The goalkeeper be more precise in inserting the ball to an offensive player
            SetConstant("DistanceAdvantageForOutlet", config.TryGetvalue("DistanceAdvantageForOutlet"), 0f, difficultySlider);

            // The goalkeeper be more energic
            SetConstant("KeepGoalUpdatetime", config.TryGetvalue("KeepGoalUpdatetime"), -0.75f, difficultySlider);
            SetConstant("KeepGoalLazyUpdatetime", config.TryGetvalue("KeepGoalLazyUpdatetime"), -0.75f, difficultySlider);


            base.ModulateDifficulty(difficultySlider);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// CreateClocks reads InterceptBallClock and InterceptPlayerClock through GetConstant, so
        /// those two must be set here.
        /// </summary>
        protected override void CreateConstants()
        {
            ConfigAi config = JalbeVio.Singleton<JalbeVio.ConfigManager>.Instance.GetConfigFile(Game.EConfigFile.Ai) as ConfigAi;
            
            SetConstant("GoalZoneSize", config.TryGetvalue("GoalZoneSize"));
            SetConstant("SqrMaxPlayerInterceptionDistance", config.TryGetvalue("SqrMaxPlayerInterceptionDistance"));
            SetConstant("SqrGoalKeeperGoalMaxDistance", config.TryGetvalue("SqrGoalKeeperGoalMaxDistance"));
            SetConstant("InterceptBallClock", config.TryGetvalue("InterceptBallClock"));
            SetConstant("InterceptPlayerClock", config.TryGetvalue("InterceptPlayerClock"));
            SetConstant("SqrGoalKeeperDiveDist", config.TryGetvalue("SqrGoalKeeperDiveDist"));

            base.CreateConstants();
        }

        /// <summary>
        /// Registers the two interception clocks with the values of the matching constants;
        /// GoalState.DoesInterceptBall polls the InterceptBall clock.
        /// </summary>
        protected override void CreateClocks()
        {
            AddClock(EClockName.InterceptBall, GetConstant("InterceptBallClock"));
            AddClock(EClockName.InterceptPlayer, GetConstant("InterceptPlayerClock"));

            base.CreateClocks();
        }

        #endregion

        #region Update

        public override void DefaultState()
        {
            // A disabled or locked keeper takes no decision at all.
            if (!Enable || Locked)
                return;

            // I have the ball
            if (AvatarControlled.HasTheBall() || BallHolder == this)
            {
                // Check the game state, because you are "blocking" some dispatch rules
                if (DataTable.Teams[0].AiBrain.IsInPhase() && DataTable.Teams[1].AiBrain.IsInPhase())
                {
                    // Both teams' brains must report IsInPhase before dispatching; otherwise a
                    // keeper holding the ball keeps its current state for this call.
                    DispatchBall();
                }
            }
            else
            {

                // Without the ball the keeper idles when DoesIdle allows it and otherwise enters
                // KeepGoal.
                if (DoesIdle())
                    Idle();
                else
                    KeepGoal();

            }
        }

        /// <summary>
        /// Does not call the base version; each pass uses a random ratio drawn between 0.35 and
        /// 0.65.
        /// </summary>
        public override void PreparePass(AiAvatar target, bool isCenter)
        {
            AvatarControlled.PreparePass(target.AvatarControlled, UnityEngine.Random.Range(0.35f, 0.65f), isCenter);
        }

        #endregion

        #region FSM

        public void KeepGoal()
        {
            if (Locked)
                return;

            // Matching a substring of the type name keeps an active KeepGoal state, or any state
            // whose type name contains that text, from being replaced by a fresh one on every
            // call.
            if (CurrentState == null || !CurrentState.TypeName.Contains("KeepGoal"))
            {
                Log("KeepGoal");
                ChangeState(new KeepGoal());
            }
        }

        public void DispatchBall()
        {
            if (Locked)
                return;

            // Same guard as KeepGoal, so an ongoing dispatch is not restarted.
            if (CurrentState == null || !CurrentState.TypeName.Contains("DispatchBall"))
            {
                Log("DispatchBall");
                ChangeState(new DispatchBall());
            }
        }

        public void Diving(Vector3 divingPoint, float time)
        {
            if (Locked)
                return;

            // IsDiving also counts Tackling, so a dive request never replaces a running dive or
            // tackle.
            if (!IsDiving())
            {
                Log("Diving");
                ChangeState(new Diving(divingPoint, time));
            }
        }

        public bool IsDiving()
        {
            if (CurrentState == null)
                return false;

            // Diving and tackling both count as committed motions for the guards in OnAction and
            // GoalState.ReflexPass.
            if (!CurrentState.TypeName.Contains("Diving") && 
                !CurrentState.TypeName.Contains("Tackling"))
                return false;

            return true;
        }

        public void Tackling(AiAvatar target)
        {
            if (Locked)
                return;

            // When already tackling, the existing state is kept and only retargeted; it is looked
            // up by the full type name of Tackling.
            if (CurrentState == null || !CurrentState.TypeName.Contains("Tackling"))
            {
                Log("Tackling");
                ChangeState(new Metegol.Ai.GoalKeeper.Tackling(target.AvatarControlled));
            }
            else
            {
                Log("Tackling update");
                Metegol.Ai.GoalKeeper.Tackling tackling = FindFirstStateOfType(typeof(Metegol.Ai.GoalKeeper.Tackling).ToString()) as Metegol.Ai.GoalKeeper.Tackling;
                tackling.Target = target.AvatarControlled;
            }
        }

        public void PlaceForDive(Vector3 divingPoint, bool isAction)
        {
            if (Locked)
                return;

            // A repeated request while already placing only updates IsAction and keeps the diving
            // point the state was created with.
            if (CurrentState == null || !CurrentState.TypeName.Contains("PlaceForDive"))
            {
                Log("PlaceForDive");
                ChangeState(new PlaceForDive(divingPoint, isAction));
            }
            else
                (CurrentState as PlaceForDive).IsAction = isAction;
        }

        public bool IsPlacingForDive()
        {
            if (CurrentState == null)
                return false;

            return (CurrentState.TypeName.Contains("PlaceForDive"));
        }

        #endregion

        #region Tools

        protected const float DivingNormalTimeDestination = 2f; // The normal time when the ball is expected to be in our goal zone

        // Shooting at any direction
        public bool MustDiveOnShoot(Vector3 direction, ref Vector3 divingPoint, ref float time, float power)
        {
            // PrecomputeShootSpeed receives time by reference and can write the expected time
            // back; the callers start it at -1.
            Vector3 speed = Ball.PrecomputeShootSpeed(direction, ref time, power, Game.EShootType.Normal);

            // Prediction stops once MustInterceptBallCondition holds, that is when the elapsed
            // time reaches DivingNormalTimeDestination or a sample lies inside the goal.
            Vector3[] predictedBallPositions = PhysicPrediction.PredictPhysic(Ball.Position, speed, MustInterceptBallCondition);

            // No prediction: the ball is going out from the field
            if (predictedBallPositions == null || predictedBallPositions.Length == 0)
                return false;

            // The positions seems to be out of the goal window
            if (!Goal.IsPointInside(predictedBallPositions[predictedBallPositions.Length - 1]))
                return false;
            
            // Only a path whose last sample lies inside the goal reaches the dive search.
            return SearchForDivePoint(predictedBallPositions, ref divingPoint, ref time);
        }

        /// <summary>
        /// Stop predicate for PhysicPrediction that caps the look-ahead at
        /// DivingNormalTimeDestination or ends it as soon as the ball is inside the goal.
        /// </summary>
        protected bool MustInterceptBallCondition(Vector3 position, Vector3 velocity, float timeElapsed)
        {
            return timeElapsed >= DivingNormalTimeDestination || Goal.IsPointInside(position);
        }

        /// <summary>
        /// Same shape of stop predicate, with the cap taken from the difficulty-tuned
        /// GoalBallPredictionTime constant.
        /// </summary>
        protected bool MustInterceptBallHolder(Vector3 position, Vector3 velocity, float timeElapsed)
        {
            return timeElapsed >= GetConstant("GoalBallPredictionTime") || Goal.IsPointInside(position);
        }

        public bool MustDiveOnPass(Vector3 direction, Vector3 ballDestination, ref Vector3 divingPoint, ref float time, float power)
        {
            // A non-positive time keeps a straight pass at the ball's minimum pass speed. Only a
            // positive time asks PrecomputePassSpeed for a speed toward ballDestination, which can
            // also rewrite time.
            Vector3 speed = direction * DataTable.Ball.Statistics.MinPassSpeed; // correct value for pass    
            
            // Analyze move for smoothing or dont
            if (time > 0f)
            {
                speed = Ball.PrecomputePassSpeed(direction, ballDestination, ref time, power, Game.EPassType.Normal);                
            }

            Vector3[] predictedBallPositions = PhysicPrediction.PredictPhysic(Ball.Position, speed, MustInterceptBallCondition);

            // No prediction: the ball is going out from the field
            if (predictedBallPositions == null || predictedBallPositions.Length == 0)
                return false;

            // The positions seems to be out of the goal window
            if (!Goal.IsPointInside(predictedBallPositions[predictedBallPositions.Length - 1]))
                return false;

            return SearchForDivePoint(predictedBallPositions, ref divingPoint, ref time);
        }

        // Receiving the ball
        public bool MustDiveOnBall(ref Vector3 divingPoint, ref float time)
        {
            // A ball already inside the goal gets no dive; otherwise the path is predicted from
            // the ball's current velocity.
            if (Goal.IsPointInside(Ball.Position))
                return false;

            Vector3[] predictedBallPositions = PhysicPrediction.PredictPhysic(Ball.Position, Ball.Velocity, MustInterceptBallCondition);

            // No prediction: the ball is going out from the field
            if (predictedBallPositions == null || predictedBallPositions.Length == 0)
                return false;

                
            // The positions seems to be out of the goal window
            if (!Goal.IsPointInside(predictedBallPositions[predictedBallPositions.Length - 1]))
                return false;

            return SearchForDivePoint(predictedBallPositions, ref divingPoint, ref time);
        }

        // Call to search for the diving points
        public bool SearchForDivePoint(Vector3[] ballPositions, ref Vector3 divingPoint, ref float time)
        {
            // Needs a non-empty array, because the first and last samples are read directly; every
            // caller returns early on an empty prediction.
            if (ballPositions == null)
                return false;
            
            // Search for a diving point
            bool isDiving = false;
            // Defaults to the final sample, with time equal to the sample count; these stay when
            // even the last sample fails the tests below.
            divingPoint = ballPositions[ballPositions.Length - 1];
            time = ballPositions.Length;

            Vector3 pos0 = ballPositions[ballPositions.Length - 1]; // Always receiveing the ball by its last position
            // vecNext points from the final sample back toward the first. Projecting the keeper's
            // offset from the final sample onto it and squaring gives the reference distance along
            // the ball's path.
            Vector3 vecNext = (ballPositions[0] - pos0).NormalizedSafe();
            float sqrDistanceMin = Vector3.Dot(vecNext, AvatarControlled.Position - pos0); // My distance
            sqrDistanceMin *= sqrDistanceMin; // sqrdist

            // Walks backward from the end of the path and moves the candidate earlier while each
            // sample is in front of the keeper and farther from the end than the reference
            // distance. "In front" means a non-negative dot product with the flattened forward.
            // The first sample that fails either test sets isDiving and stops the loop; if none
            // fails, the method returns false.
            for (int i = ballPositions.Length - 1; i >= 0 && !isDiving; i--)
            {
                Vector3 ballPos = ballPositions[i];

                // Not face to the ball                
                Vector3 forwardSafeNoY = AvatarControlled.Forward.NoY().NormalizedSafe();
                Vector3 ballPosToAvatarY = ballPos - AvatarControlled.Position;
                Vector3 pos1 = ballPos - pos0;
                float d = Vector3.Dot(forwardSafeNoY, ballPosToAvatarY.NoY());
                if (d >= 0f && pos1.sqrMagnitude > sqrDistanceMin)
                {
                    time = i;
                    divingPoint = ballPos;
                }
                else
                    isDiving = true;

            }

            // Converts the sample index to seconds at one fixedDeltaTime per sample. With 100
            // samples and 0.02: if samples 99 to 61 pass and 60 fails, the dive point is sample 61
            // at 1.22 s; if sample 99 fails at once, the final sample is kept at 2 s.
            time = time * Time.fixedDeltaTime;

            return isDiving;
        }

        #endregion

        #region Events

        /// <summary>
        /// Handles opposing shots only, including a special skill whose parameter is Shoot. Returns
        /// true whenever such a shot was handled, even when the keeper just falls back to
        /// DefaultState.
        /// </summary>
        private bool DecideShootOnEvent(AvatarActionEvent evt)
        {
            if (evt.m_AvatarCaller.Team != AvatarControlled.Team)
            {
                if (evt.m_Action == AvatarActionEvent.EValue.Shoot || evt.m_SSParam == Game.EAction.Shoot)
                {
                    if (evt.m_ShootType == Game.EShootType.NormalTricky)
                        Diving(evt.m_VectorParam1, evt.m_FloatParam1); // We know the ball from this point and we know the anticipated time
                    else
                    {
                        // For other shot types the dive is computed from the shot direction in
                        // m_VectorParam1 and the power in m_FloatParam2.
                        Vector3 divingPoint = Vector3.zero;
                        float time = -1f;
                        if (MustDiveOnShoot(evt.m_VectorParam1, ref divingPoint, ref time, evt.m_FloatParam2))
                            Diving(divingPoint, time);
                        else
                            DefaultState();
                    }

                    return true;
                }                    
            }

            return false;
        }

        /// <summary>
        /// Pass counterpart of DecideShootOnEvent. The direction runs from the passer to the target
        /// point in m_VectorParam1, and m_FloatParam1 is passed as time, so a positive value
        /// selects PrecomputePassSpeed in MustDiveOnPass.
        /// </summary>
        private bool DecidePassOnEvent(AvatarActionEvent evt)
        {
            if (evt.m_AvatarCaller.Team != AvatarControlled.Team)
            {
                if (evt.m_Action == AvatarActionEvent.EValue.Pass || evt.m_SSParam == Game.EAction.Pass)
                {
                    Vector3 divingPoint = Vector3.zero;
                    float time = evt.m_FloatParam1;
                    Vector3 direction = (evt.m_VectorParam1 - evt.m_AvatarCaller.Position).NormalizedSafe();
                    if (MustDiveOnPass(direction, evt.m_VectorParam1, ref divingPoint, ref time, evt.m_FloatParam2))
                        Diving(divingPoint, time);
                    else
                        DefaultState();

                    return true;
                }                
            }

            return false;
        }

        // Trigger on a "PrepareShoot" event or when decided to pre-empt position
        public bool AnticipateShoot(AvatarActionEvent evt, ref Vector3 divingPoint)
        {
            divingPoint = Vector3.zero;

            if (evt.m_AvatarCaller.Team != AvatarControlled.Team)
            {
                // Builds an imagined shot from the event's avatar parameter toward the goal. The
                // direction is flattened and rotated by m_FloatParam2 degrees about the vertical
                // axis, and its height is set to m_FloatParam1 times the top post height.
                // m_FloatParam1 also serves as the shot power.
                Vector3 goalDir = Goal.Position - evt.m_AvatarParam.Position;
                goalDir = goalDir.NoY(); // No aim goalkeeper
                goalDir = Quaternion.AngleAxis(evt.m_FloatParam2, Vector3.up) * goalDir; // Imagine that the player makes the angle he wants from the goal, and shoot for this point
                goalDir.y = evt.m_FloatParam1 * Goal.TopPost.y;

                divingPoint = Vector3.zero;
                float time = -1f;
                float power = evt.m_FloatParam1;

                if (MustDiveOnShoot(goalDir, ref divingPoint, ref time, power))
                {
                    divingPoint.y = 0f; // Flat the diving point, the goal keeper can never jump

                    return true;
                }
            }

            return false;
        }

        // Trigger on a "PreparePass" event or when decided to pre-empt position
        public bool AnticipatePass(AvatarActionEvent evt, ref Vector3 divingPoint)
        {
            // Cancel the event if the passing team belongs to my avatar's team
            if (evt.m_AvatarCaller.Team != AvatarControlled.Team)
            {
                // Calc the pass direction with the best/normal pass_ratio
                Vector3 direction =
                    evt.m_AvatarParam != null ? (evt.m_AvatarParam.Position - evt.m_AvatarCaller.Position).NormalizedSafe() : 
                    evt.m_AvatarCaller.Forward;
                direction = direction.NoY(); // No aim goalkeeper

                // Calc the expected ball position
                Vector3 ballDestination =
                    evt.m_AvatarParam != null ? evt.m_AvatarParam.CatchPosition :
                    Ball.Position + evt.m_AvatarCaller.Forward * 4f;

                // Search for the diving destination
                divingPoint = Vector3.zero;
                // passTime stays -1 unless AskedForPass writes it through its ref parameter; at -1
                // MustDiveOnPass uses the minimum pass speed.
                float passTime = -1f;
               
                if (evt.m_AvatarParam != null)
                {
                    Vector3 origin = evt.m_AvatarCaller.Position;
                    Vector3 golFieldDestination = Vector3.zero;
                    Game.EPassType passTypeOut = evt.m_PassType;
                    evt.m_AvatarParam.AskedForPass(evt.m_AvatarCaller, evt.m_FloatParam1, ref passTime, ref origin, ref golFieldDestination, ref passTypeOut);
                }

                if (MustDiveOnPass(direction, ballDestination, ref divingPoint, ref passTime, evt.m_FloatParam1))
                {
                    divingPoint.y = 0f; // Flat the diving point, the goal keeper can never jump

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Event emitted on player action triggered
        /// Called only via observation
        /// </summary>
        protected override void OnAction(AObservableObject<AvatarActionEvent> owner, AvatarActionEvent evt)
        {
            // Events with an m_Time of zero are dropped before the current state or the base class
            // sees them.
            if (evt.m_Time == 0)
            {
                 return;
            }

            switch (evt.m_Action)
            {
                // Prepare events move the keeper toward a predicted point with PlaceForDive and
                // isAction true. Returning from the switch skips the refreshable-state
                // notification and the base handler.
                case AvatarActionEvent.EValue.PrepareShoot:
                    {
                        // Go avoid an event if you are already doing a diving motion
                        if (IsDiving() || IsPlacingForDive()) // Don't be prevented, once you have received the information
                            return;

                        Vector3 goalDir = Vector3.zero;
                        if (AnticipateShoot(evt, ref goalDir))
                        {
                            PlaceForDive(goalDir, true);
                            return;
                        }
                    }
                break;

                case AvatarActionEvent.EValue.PreparePass:
                    {
                        if (IsDiving() || IsPlacingForDive()) // Don't be prevented, once you have received the information
                            return;

                        Vector3 divingPoint = Vector3.zero;
                        if (AnticipatePass(evt, ref divingPoint))
                        {
                            PlaceForDive(divingPoint, true);
                            return;
                        }
                    }
                break;

                case AvatarActionEvent.EValue.Shoot:
                    {
                        if (DecideShootOnEvent(evt))
                            return;
                    }
                break;
                case AvatarActionEvent.EValue.Pass:
                    {
                        if (DecidePassOnEvent(evt))
                            return;
                    }
                break;
                // A special skill is tried as a shot first, then as a pass.
                case AvatarActionEvent.EValue.SpecialSkill:
                    {
                        if (DecideShootOnEvent(evt))
                            return;

                        if (DecidePassOnEvent(evt))
                            return;
                    }
                    break;

                case AvatarActionEvent.EValue.ControlBall:
                    {
                        // Going back to default state
                        if (evt.m_AvatarParam == AvatarControlled)
                        {
                            DefaultState();
                            Dump();
                        }
                    }
                break;
                default:
                break;
            }

            // Events not consumed in the switch reach the current state if it implements
            // IRefreshableState, and then the base handler.
            if (CurrentState != null && CurrentState is IRefreshableState)
                (CurrentState as IRefreshableState).OnActionUpdated(owner, evt);

            base.OnAction(owner, evt);
        }

        #endregion
    }
}
