/*
 * Moves a standard ball through its Rigidbody in two states, free or held, which ComputeFreeMove
 * and ComputeTookMove switch between. Each OnUpdate caps upward speed. It then either pulls a held
 * ball toward its holder or applies a pending position block to a free one, and finally bends a
 * fresh shot or pass toward its target. OnFixedUpdate slows a free ball on the ground once its
 * free-flight timer runs out. The late update pins a parented ball to its holder and lifts it back
 * above the ground. Shots and passes compute a velocity, apply it, start the timer and turn on the
 * direction tracking. The constructor registers EjectBall with the notifier, and ShutDown removes
 * it.
 */
using MelvoNia.Constants;
using UnityEngine;
using JalbeVio;

namespace Foosball.Ball
{
    /// <summary>
    /// this class implement the mechanics of a standard ball
    /// </summary>
    public class BallComponentStandard : ABallComponentBase<BallComponentStandard>, IBallComponent
    {
        private const float c_PassSpeed = 5f;
        /// <summary>
        /// Friction base used by FakeFriction; it is scaled by the squared speed when the ball is
        /// fast and halved when it is slow.
        /// </summary>
        private const float c_BaseFriction = 0.31f;

        //===================================================================================
        // Private
        private NotifierManager m_NotifierManager;
        /// <summary>
        /// True while no holder owns the ball. It selects the branch in OnUpdate and gates
        /// FakeFriction.
        /// </summary>
        private bool m_IsFree = false;

        /// <summary>
        /// The holder transform while the ball is held, null while free. DriveDuringCatch reads its
        /// position, so it must be set whenever m_IsFree is false.
        /// </summary>
        private Transform m_TransformFollow = null;
        private SphereCollider m_BallCollider = null;
        private Vector3 m_BlockToPosition = Vector3.zero;
        /// <summary>
        /// Seconds left before FakeFriction starts to act. A value of -1 means no countdown, so
        /// friction applies at once.
        /// </summary>
        private float m_RemainingFreeTime = -1f;
        /// <summary>
        /// Destination and start point of the last shot or pass, read by Reorient to steer the ball
        /// and to stop steering after 1 unit of travel.
        /// </summary>
        private Vector3 m_PassDestination = Vector3.zero;
        private Vector3 m_PassStartPos = Vector3.zero;
        private JalbeVio.Physics.DontGoThroughThings m_DontGoThroungThings = null;
        /// <summary>
        /// Set by BlockToPosition and cleared once the ball reaches or passes the target, or by
        /// UnblockBallPosition.
        /// </summary>
        private bool m_BlockToPositionSet = false;
        private bool m_TrackDirection = false;

        /// <summary>
        /// Readonly and assigned once in the constructor. ComputeFreeMove reparents a released ball
        /// under it.
        /// </summary>
        private readonly Transform c_RootNode = null;

        //===================================================================================
        // Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BallComponentStandard"/> class.
        /// </summary>
        /// <param name="ball">Ball.</param>
        public BallComponentStandard(Ball ball)
            : base(ball)
        {
            c_RootNode = Finder.FindRoot("Game");

            // The late-update ground clamp reads this collider's radius, so the ball is expected
            // to carry a SphereCollider.
            m_BallCollider = ball.collider as SphereCollider;
            m_IsFree = true;
            // A new DontGoThroughThings component is added to the ball's GameObject each time this
            // component is constructed.
            m_DontGoThroungThings = ball.gameObject.AddComponent<JalbeVio.Physics.DontGoThroughThings>();
            m_DontGoThroungThings.LayerMask = 14;

            // The instance comes back through the ref argument and stays valid for the component's
            // lifetime.
            Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);
            // ShutDown removes this same delegate. Without that, the manager would keep calling
            // EjectBall on a destroyed ball.
            m_NotifierManager.RegisterDelegate(EjectBall, MelvoNia.Constants.Event.EEvent.EjectBall);
        }

        //===================================================================================
        // Shut down, when the ball is destroyed
        public override void ShutDown()
        {
            base.ShutDown();
            m_NotifierManager.UnregisterDelegate(EjectBall, MelvoNia.Constants.Event.EEvent.EjectBall);
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            // Friction comes after the base fixed update, so it scales whatever velocity that step
            // left.
            FakeFriction();
        }

        //===================================================================================
        // Public Methods

        /// <summary>
        /// Raises the update event.
        /// </summary>
        /// <param name="updateTime">Update time.</param>
        public override void OnUpdate(float updateTime)
        {
            base.OnUpdate(updateTime);

            // The cap comes first, so the drive, block and steering steps below see a velocity
            // that is already limited.
            LimitVerticalVelocity();

            if (!m_IsFree)
            {
                DriveDuringCatch();
            }
            else
            {
                // The block check runs only while free. A held ball is positioned by its holder
                // instead.
                BlockToPositionSet();
            }

            // Reorient runs in both states, but it stops at once for a kinematic ball, and a held
            // ball is always kinematic.
            Reorient();
        }

        /// <summary>
        /// This method is called by the controller during the LateUpdate.
        /// It allows the component to handle its own logic at the end of the frame
        /// </summary>
        public override void OnControllerStateLateUpdate(int stateIdentifier)
        {
            base.OnControllerStateLateUpdate(stateIdentifier);

            if (!m_IsFree)
            {
                // Only after DriveDuringCatch has parented the ball; while the ball is still being
                // pulled in, its position is left alone.
                if (Ball.transform.parent == m_TransformFollow)
                {
                    Ball.Transform.localPosition = Vector3.zero;
                }
            }

            // Clamps the ball back above the ground. For example, with radius 0.11 the threshold
            // is 0.06; a ball at y 0.05 is moved up to y 0.11 and keeps its x and z.
            if (Ball.Position.y < m_BallCollider.radius - 0.05f)
            {
                Ball.transform.position = new Vector3(Ball.Position.x, m_BallCollider.radius, Ball.Position.z);
            }
        }

        /// <summary>
        /// Gives the shoot speed.
        /// </summary>
        /// <param name="direction">Direction.</param>
        /// <param name="time">Time.</param>
        /// <param name="power">Power.</param>
        /// <param name="shootType">Shoot type.</param>
        public override void GiveShootSpeed(
            UnityEngine.Vector3 direction,
            ref float time,
            float power,
            MelvoNia.Constants.Game.EShootType shootType)
        {
            // The speed is taken from Ball rather than computed here, and time is filled in by
            // reference before it is logged and used below.
            UnityEngine.Vector3 shootSpeed = Ball.PrecomputeShootSpeed(direction, ref time, power, shootType);
            // A kinematic rigidbody ignores velocity. The ball is detached and made dynamic so the
            // shot can move it.
            if (Ball.rigidbody.isKinematic)
            {
                string log = "GiveShootSpeed: ball is kinematic - ";
                log += "direction: " + direction + " - ";
                log += "time: " + time + " - ";
                log += "power: " + power + " - ";
                log += "hasParent: " + (Ball.Transform.parent != null) + " - ";
                Logger.Log("Error", log);            
                Ball.Transform.parent = null;
                Ball.rigidbody.isKinematic = false;
            }

            // Friction waits for the flight time plus half a second. A pass uses its flight time
            // alone.
            m_RemainingFreeTime = time + 0.5f;
            Ball.RigidBody.velocity = shootSpeed;

            // A shot has no explicit destination, so the end of the direction vector becomes the
            // steering target.
            m_PassDestination = Ball.Position + direction;
            m_PassStartPos = Ball.Position;
            m_TrackDirection = true;
        }

        /// <summary>
        /// Shot power below 0.25 is raised to 0.25 and then cubed, so 0.5 gives 0.125 and 0.25
        /// gives 0.015625. The speed is MinShootSpeed plus that share of the gap up to
        /// MaxShootSpeed. Time is the direction length divided by that speed: 10 units at 20 gives
        /// 0.5.
        /// </summary>
        public override UnityEngine.Vector3 PrecomputeShootSpeed(
            UnityEngine.Vector3 direction,
            ref float time,
            float power,
            MelvoNia.Constants.Game.EShootType shootType)
        {
            // Power should lie between 1/4 and 1
            power = UnityEngine.Mathf.Max(power, 0.25f);
            // improve the linearity of the shot
            power *= power * power;

            // Evaluate the needed shoot speed
            float shootSpeed = Ball.Statistics.MinShootSpeed +
                                power * (Ball.Statistics.MaxShootSpeed - Ball.Statistics.MinShootSpeed);
            
            // Divide by shootSpeed in order to obtain the time required for the current speed to project the ball to
            // the desired position
            time = direction.magnitude / shootSpeed;
            direction = direction.NormalizedSafe();

            // Physics.gravity points down by default, so subtracting this term adds upward
            // velocity. It scales with the rigidbody mass and with the flight time plus one frame.
            UnityEngine.Vector3 shootSpeedVector = direction * shootSpeed -
                                                    0.5f * Ball.RigidBody.mass * UnityEngine.Physics.gravity *
                                                    (time + UnityEngine.Time.deltaTime);

            return shootSpeedVector;
        }

        /// <summary>
        /// Blocks the ball to a position.
        /// WARNING : I use Position instead of LocalPosition, so the transform should not be rotated in your level
        /// </summary>
        /// <param name="target">Target.</param>
        public override void BlockToPosition(UnityEngine.Vector3 target)
        {
            // The target is stored here and applied later by BlockToPositionSet, which runs only
            // while the ball is free.
            m_BlockToPosition = target;
            m_BlockToPositionSet = true;
        }

        /// <summary>
        /// Unblocks the ball position.
        /// </summary>
        public override void UnblockBallPosition()
        {
            m_BlockToPositionSet = false;
        }

        public override void GivePassSpeed(UnityEngine.Vector3 direction,
            UnityEngine.Vector3 ballDestination,
            ref float time,
            float power,
            MelvoNia.Constants.Game.EPassType passType)
        {
            // As in GiveShootSpeed, the speed comes from Ball and time is updated by reference
            // before it is logged.
            UnityEngine.Vector3 passSpeed = Ball.PrecomputePassSpeed(direction, ballDestination, ref time, power, passType);
            if (Ball.rigidbody.isKinematic)
            {
                string log = "GivePassSpeed: ball is kinematic - ";
                log += "direction: " + direction + " - ";
                log += "ballDestination: " + ballDestination + " - ";
                log += "time: " + time + " - ";
                log += "power: " + power + " - ";
                log += "hasParent: " + (Ball.Transform.parent != null) + " - ";
                Logger.Log("Error", log);            
                Ball.Transform.parent = null;
                Ball.rigidbody.isKinematic = false;
            }
            // No extra half second here, unlike a shot.
            m_RemainingFreeTime = time;
            Ball.rigidbody.velocity = passSpeed;
            // The caller's destination, not the end of the direction vector, becomes the steering
            // target.
            m_PassDestination = ballDestination;
            m_PassStartPos = Ball.Position;
            m_TrackDirection = true;
        }

        /// <summary>
        /// Precomputes the pass speed.
        /// </summary>
        /// <returns>The pass speed.</returns>
        /// <param name="direction">Direction.</param>
        /// <param name="time">Time.</param>
        /// <param name="power">Power.</param>
        /// <param name="passType">Pass type.</param>
        public override UnityEngine.Vector3 PrecomputePassSpeed(UnityEngine.Vector3 direction,
            UnityEngine.Vector3 ballDestination,
            ref float time,
            float power,
            MelvoNia.Constants.Game.EPassType passType)
        {
            // Evaluate the needed pass speed
            UnityEngine.Vector3 passSpeedVector = direction;

            // Normal and Missed passes roll at a chosen ground speed. Every other pass type gets a
            // ballistic launch that arrives after the given time.
            if (passType == MelvoNia.Constants.Game.EPassType.Normal ||
                passType == MelvoNia.Constants.Game.EPassType.Missed)
            {
                float overTime = time;
                // Friction defined as m_fFrictionPerKg * m_zBall.Mass in the calculation unit
                float curveFriction = 0.40f;
                float curveMass = 0.001f;
                // The ratio -0.40/0.001 is -400. The term is t times (1 - 200·t·e^(-400t)), which
                // stays positive for t above 0 and is almost exactly t once t exceeds a few
                // hundredths. For example, t = 0.5 gives 0.5, and t = 0.01 gives about 0.0096.
                float velocityDecrease = 0.5f * (-curveFriction / curveMass) * (overTime * overTime)
                    * UnityEngine.Mathf.Exp(overTime * (-curveFriction / curveMass)) + overTime;

                // Only the direction of this quotient survives, because the result is normalized
                // and rescaled a few lines below.
                passSpeedVector /= velocityDecrease;

                if (passType == MelvoNia.Constants.Game.EPassType.Normal)
                {
                    // The value, which is close to time, is clamped to the stat range and used as
                    // the speed. For example, time 0.5 with MinPassSpeed 5 and MaxPassSpeed 15
                    // gives speed 5.
                    velocityDecrease = UnityEngine.Mathf.Clamp(velocityDecrease, Ball.Statistics.MinPassSpeed, Ball.Statistics.MaxPassSpeed);
                }
                else
                {
                    // A missed pass always rolls at three quarters of MinPassSpeed, whatever the
                    // requested time.
                    velocityDecrease = Ball.Statistics.MinPassSpeed * .75f;
                }

                passSpeedVector = passSpeedVector.NormalizedSafe() * velocityDecrease;

                // Time is rewritten only for a vector longer than 0.01. For example, 10 units at
                // speed 5 gives 2. For a shorter vector the caller's time stands.
                if (passSpeedVector.sqrMagnitude > 0.0001f)
                {
                    time = direction.magnitude / velocityDecrease;
                }
            }
            else
            {
                // The ballistic velocity is displacement over time minus half of mass times
                // gravity times time. The time must be above zero because it is a divisor.
                passSpeedVector = direction / time - 0.5f * Ball.RigidBody.mass * UnityEngine.Physics.gravity * time;

                DebugPass(ballDestination, passSpeedVector, time);
            }

            return passSpeedVector;
        }

        private void DebugPass(UnityEngine.Vector3 ballDestination, UnityEngine.Vector3 velocity, float time)
        {
        }

        /// <summary>
        /// Teleport the ball under the passed position.
        /// </summary>
        /// <param name="position">Position.</param>
        public override void Teleport(UnityEngine.Vector3 position)
        {
            // The trail is switched off before the jump, while the ball is still at its old
            // position.
            if (Ball.TrailFader != null)
            {
                Ball.TrailFader.DeactivateTrail();
            }

            Ball.transform.position = position;
        }

        /// <summary>
        /// Computes the free move.
        /// </summary>
        public override void ComputeFreeMove()
        {
            // The ball is reparented, made dynamic with gravity and moved to layer 17 before
            // ResetSpeed. ResetSpeed zeroes velocity only on a non-kinematic body.
            Ball.transform.parent = c_RootNode;
            Ball.RigidBody.isKinematic = false;
            Ball.RigidBody.useGravity = true;
            
            Ball.GameObject.layer = 17;

            if (m_TransformFollow != null)
            {
                // A released ball starts where its holder is and faces the same way.
                Ball.transform.forward = m_TransformFollow.forward;
                Ball.transform.position = m_TransformFollow.position;
            }

            Idle();

            this.ResetSpeed();

            m_IsFree = true;
            // Clearing the holder keeps the m_IsFree and m_TransformFollow pairing.
            // m_RemainingFreeTime stays as it was, so after a catch (-1) friction acts at once.
            m_TransformFollow = null;
        }

        /// <summary>
        /// Computes the took move.
        /// </summary>
        /// <param name="inTransform">Transform.</param>
        /// <param name="animationTime">Animation time.</param>
        public override void ComputeTookMove(Transform inTransform, float animationTime)
        {
            // ResetSpeed comes first because it skips kinematic bodies, and the body is made
            // kinematic just below.
            ResetSpeed();

            // The ball is not parented here. DriveDuringCatch pulls it in over the next frames and
            // parents it on arrival.
            m_TransformFollow = inTransform;

            Ball.RigidBody.isKinematic = true;
            Ball.RigidBody.useGravity = false;
            Ball.GameObject.layer = 18;

            m_IsFree = false;
            // -1 cancels any friction countdown left over from the shot or pass that delivered the
            // ball.
            m_RemainingFreeTime = -1f;
        }

        /// <summary>
        /// Resets the speed.
        /// </summary>
        public override void ResetSpeed()
        {
            // Kinematic bodies are skipped, so the order of calls around the kinematic flag
            // decides whether velocity is really zeroed.
            if (!Ball.RigidBody.isKinematic)
            {
                Ball.RigidBody.velocity = UnityEngine.Vector3.zero;
            }
        }

        /// <summary>
        /// Determines whether this instance is free.
        /// </summary>
        /// <returns><c>true</c> if this instance is free; otherwise, <c>false</c>.</returns>
        public override bool IsFree()
        {
            return m_IsFree;
        }

        private void DriveDuringCatch()
        {
            // If it is not twinned yet and still far, drag the ball towards its holder
            const float c_twinningSqrDistance = 0.04f;
            // The ball moves toward the holder at MinPassSpeed per second until it is within 0.2
            // units (0.04 squared), then it is parented. For example, MinPassSpeed 5 and deltaTime
            // 0.02 give a 0.1 step: at 0.15 away it moves 0.1, and the next frame, at 0.05 away,
            // it is parented.
            if (Ball.transform.parent != m_TransformFollow
                && (Ball.transform.position - m_TransformFollow.position).sqrMagnitude >= c_twinningSqrDistance)
            {
                float distanceLeftToParent = (Ball.transform.position - m_TransformFollow.position).magnitude;
                float timeStepDistance = Ball.Statistics.MinPassSpeed * UnityEngine.Time.deltaTime;

                // Capping the step at the remaining distance keeps the ball from overshooting the
                // holder.
                if (timeStepDistance > distanceLeftToParent)
                {
                    timeStepDistance = distanceLeftToParent;
                }

                Ball.transform.position += (m_TransformFollow.position - Ball.transform.position).NormalizedSafe() * timeStepDistance;
            }
            else if (Ball.transform.parent != m_TransformFollow)
            {
                Ball.Transform.parent = m_TransformFollow;
                Ball.Transform.localPosition = Vector3.zero;
            }
        }

        private void FakeFriction()
        {
            if (m_IsFree)
            {
                // The countdown stops once it falls below 0.05. From then on, friction acts every
                // fixed step.
                if (m_RemainingFreeTime >= 0.05f)
                {
                    m_RemainingFreeTime -= UnityEngine.Time.deltaTime;
                }
                else if (!Ball.rigidbody.isKinematic)
                {
                    // Friction only touches a dynamic ball whose centre is at or below its radius,
                    // that is, in contact with the ground.
                    if (Ball.Position.y <= Ball.Radius)
                    {
                        float sqrVelocity = Ball.rigidbody.velocity.sqrMagnitude;
                        float frictionCoeff = 1f;
                        // At speed 10 (100 squared) the factor is 1 - 0.062 = 0.938 below y 0.1,
                        // and 0.969 above it. Slow balls lose 0.155. Near the ground the clamp
                        // reaches 1 at about 40 m/s, which sets the velocity to zero.
                        if (sqrVelocity > 1f)
                        {
                            // Ball velocity higher than 1 m/s
                            if (Ball.Position.y < 0.1f)
                            {
                                // On the ground, the friction is bigger if the ball goes faster
                                frictionCoeff -= UnityEngine.Mathf.Clamp(c_BaseFriction * sqrVelocity * 0.002f, 0f, 1f);
                            }
                            else
                            {
                                frictionCoeff -= UnityEngine.Mathf.Clamp(c_BaseFriction * sqrVelocity * 0.001f, 0f, 1f);
                            }
                        }
                        else
                        {
                            frictionCoeff -= UnityEngine.Mathf.Clamp(c_BaseFriction, 0f, 1f) * 0.5f;
                        }

                        Ball.rigidbody.velocity *= frictionCoeff;
                    }
                }
            }
        }

        private void BlockToPositionSet()
        {
            if (m_BlockToPositionSet)
            {
                // Predicts the position one fixed step ahead. If the direction from there to the
                // target no longer agrees with the velocity (dot at or below zero), the ball would
                // reach or pass the target.
                var movementAdvency = Ball.transform.position + Ball.rigidbody.velocity * UnityEngine.Time.fixedDeltaTime;
                if (UnityEngine.Vector3.Dot(UnityEngineExtensions.NormalizedSafe(m_BlockToPosition - movementAdvency), UnityEngineExtensions.NormalizedSafe(Ball.rigidbody.velocity))
                    <= 0)
                {
                    // The ball snaps onto the target but keeps its velocity. The block fires once
                    // and then clears itself.
                    Ball.transform.position = m_BlockToPosition;
                    m_BlockToPositionSet = false;
                }
            }
        }

        private void Reorient()
        {
            // Held or kinematic balls end tracking for good, so steering never resumes after a
            // catch.
            if (!m_TrackDirection || Ball.RigidBody.isKinematic)
            {
                m_TrackDirection = false;
                return;
            }

            const float c_ifTrueThenStopReoriented = 1f;
            if (m_TrackDirection)
            {
                float squaredDistanceFromPassStart = (m_PassStartPos - Ball.Position).sqrMagnitude;
                UnityEngine.Vector3 currentBallDirection = Ball.RigidBody.velocity;
                UnityEngine.Vector3 directionToPossibleTarget = m_PassDestination - Ball.Position;
                // Steering works only in the horizontal plane; the vertical speed is ignored for
                // the angle and kept by the rotation.
                directionToPossibleTarget.y = 0f;
                currentBallDirection.y = 0f;

                currentBallDirection = currentBallDirection.NormalizedSafe();
                directionToPossibleTarget = directionToPossibleTarget.NormalizedSafe();
                
                if (UnityEngine.Vector3.Dot(currentBallDirection, directionToPossibleTarget) > 0f)
                {
                    // The cross product with up points to the left of travel. Negating the angle
                    // when the target lies on that side makes the rotation about up turn the
                    // velocity toward the target, not away from it.
                    UnityEngine.Vector3 zAxis = UnityEngine.Vector3.Cross(currentBallDirection, UnityEngine.Vector3.up);
                    float angle = UnityEngine.Vector3.Angle(currentBallDirection, directionToPossibleTarget);
                    
                    if (UnityEngine.Vector3.Dot(zAxis, directionToPossibleTarget) > 0f)
                    {
                        angle *= -1f;   
                    }

                    UnityEngine.Quaternion rot = UnityEngine.Quaternion.AngleAxis(
                        angle,
                        UnityEngine.Vector3.up);
                    // The whole velocity is rotated, so speed and vertical component stay the same
                    // and only the heading changes.
                    Ball.RigidBody.velocity = rot * Ball.RigidBody.velocity;
                }
                else
                {
                    // Once the target is behind or beside the ball, tracking stops and is not
                    // tried again.
                    m_TrackDirection = false;
                }

                // Steering is allowed only within 1 unit of the launch point, after which the path
                // is left to physics.
                if (squaredDistanceFromPassStart > c_ifTrueThenStopReoriented * c_ifTrueThenStopReoriented)
                {
                    m_TrackDirection = false;
                }
            }
        }

        void LimitVerticalVelocity()
        {
            // HACK
            // Quand la balle part avec un velocity.y trop elevé et qu'elle rencontre une face presque verticale,
            // il y a un gros risque que le moteur physique la fasse traverser
            UnityEngine.Vector3 velocity = Ball.RigidBody.velocity;
            // Only upward speed is capped: 15 becomes 11.5, while -20 stays -20.
            velocity.y = UnityEngine.Mathf.Min(velocity.y, 11.5f);
            Ball.RigidBody.velocity = velocity;
        }

        void EjectBall(object[] args)
        {
            // The event arguments must be, in order, a Vector3 velocity, a Vector3 offset and an
            // IAvatar; a shorter array or other types throw here.
            Vector3 lbVelocity = (Vector3)args[0];
            Vector3 ejectOffset = (Vector3)args[1];
            Foosball.Avatar.IAvatar ejectorAI = (Foosball.Avatar.IAvatar)args[2];

            if (ejectorAI.HasTheBall())
            {
                // The ejector gives up the ball first, before the offset and velocity are applied.
                ejectorAI.DropBall(Ball);
            }

            Ball.Transform.position += ejectOffset;

            // Velocity is set only on a dynamic body. A kinematic ball is logged with its
            // GameObject as context, and the editor is paused.
            if (!Ball.RigidBody.isKinematic)
            {
                Ball.RigidBody.velocity = lbVelocity;
            }
            else
            {
                Logger.LogWithContext("Error", "EjectBall - Trying to eject a kinematic ball", Ball.GameObject);
                UnityEngine.Debug.Break();
            }
        }

    };  // class BallComponentStandard
}	// namespace Foosball.Ball
