/*
 * Moves the ball in two modes: free, where the rigidbody flies under gravity with added ground
 * friction, and held, where it is kinematic and follows a carrier transform. ComputeTookMove
 * enters held mode; each OnUpdate then drags the ball toward the carrier and parents it, and each
 * late update pins it there. ComputeFreeMove reverses this under the "Game" root. GivePassSpeed
 * sets the launch velocity, suspends friction for the pass time and starts Reorient, which steers
 * toward the destination. ShutDown removes the EjectBall subscription made in the constructor.
 */
using MelvoNia.Constants.Event;
using PassToTen.Avatar;
using static MelvoNia.Constants.Game;
using Sports.Actor;
using UnityEngine;
using JalbeVio;
using JalbeVio.Physics;

namespace PassToTen.Ball
{
    public class BallComponentStandard : ABallComponentBase<BallComponentStandard>, IBallComponent
    {
        public BallComponentStandard(Ball ball)
            : base(ball)
        {
            m_IsFree = true;
            m_BlockToPosition = Vector3.zero;
            m_RemainingFreeTime = -1.0f;
            m_PassDestination = Vector3.zero;
            m_PassStartPos = Vector3.zero;
            c_RootNode = Finder.FindRoot("Game");

            // The ball's collider must be a SphereCollider: the late-update floor check reads its
            // radius.
            m_BallCollider = ball.collider as SphereCollider;
            m_IsFree = true;

            m_DontGoThroungThings = ball.gameObject.AddComponent<DontGoThroughThings>();
            m_DontGoThroungThings.LayerMask = 14;

            // Registration is paired with the unregister in ShutDown, which builds a new delegate
            // on the same method and instance.
            Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);
            m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(EjectBall), EEvent.EjectBall);
        }

        public override void ShutDown()
        {
            base.ShutDown();
            m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(EjectBall), EEvent.EjectBall);
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
            FakeFriction();
        }

        /// <summary>
        /// Vertical speed is capped first; a held ball is then dragged toward its carrier, a free
        /// one gets the block check, and Reorient runs last on the resulting velocity.
        /// </summary>
        public override void OnUpdate(float updateTime)
        {
            base.OnUpdate(updateTime);

            LimitVerticalVelocity();

            // Driving ?
            if (!m_IsFree)
                DriveDuringCatch();
            else // Free
                BlockToPositionSet();

            Reorient();
        }

        /// <summary>
        /// The held snap applies only once DriveDuringCatch has parented the ball. After it, a ball
        /// whose centre sinks more than 0.05 below its radius is lifted to y = radius; with radius
        /// 0.2, anything under y 0.15 goes to 0.2.
        /// </summary>
        public override void OnControllerStateLateUpdate(int stateIdentifier)
        {
            // LateUpdate to stick the ball to the transform it follows.
            base.OnControllerStateLateUpdate(stateIdentifier);
            if (!m_IsFree)
            {
                if (Ball.transform.parent == m_TransformFollow)
                    Ball.Transform.localPosition = Vector3.zero;
            }

            // Ball cutting the field limit
            if (Ball.Position.y < (m_BallCollider.radius - 0.05f))
                Ball.transform.position = new Vector3(Ball.Position.x, m_BallCollider.radius, Ball.Position.z);
        }

        public override void GivePassSpeed(Vector3 direction, Vector3 ballDestination, ref float time, float power, EPassType passType)
        {
            // Asks the Ball, not this class, for the velocity; that ref call may rewrite time
            // before it is logged and stored below.
            Vector3 vel = Ball.PrecomputePassSpeed(direction, ballDestination, ref time, power, passType);

            // A kinematic body ignores the velocity set below, so after logging it is unparented
            // and made dynamic first.
            if (Ball.rigidbody.isKinematic)
            {
                string str = "GivePassSpeed: ball is kinematic - ";
                str += "direction: " + direction + " - ";
                str += "ballDestination: " + ballDestination + " - ";
                str += "time: " + time + " - ";
                str += "power: " + power + " - ";
                str += "hasParent: " + (Ball.Transform.parent != null) + " - ";

                Logger.Log("Error", str);

                Ball.Transform.parent = null;
                Ball.rigidbody.isKinematic = false;
            }
            
            // FakeFriction skips damping while this stays at or above 0.05, so the pass travels
            // about its computed time undamped.
            m_RemainingFreeTime = time;
            
            Ball.rigidbody.velocity = vel;

            m_PassDestination = ballDestination;
            m_PassStartPos = Ball.Position;
            m_TrackDirection = true;
        }

        public override Vector3 PrecomputePassSpeed(Vector3 direction, Vector3 ballDestination, ref float time, float power, EPassType passType)
        {
            Vector3 vel = direction;

            switch (passType)
            {
                case EPassType.Normal:
                case EPassType.Missed:
                    float t = time;

                    // on supprime l'effet de l'exp
                    var c = 0.4f;
                    var K = 0.001f; //1/1000
                    // -c/K is -400, so the exponential term fades fast: t = 1 gives about 1, t =
                    // 0.01 about 0.0096. The value is positive for t > 0, so dividing by it keeps
                    // vel's direction.
                    var fMaxDistance = 0.5f * (-c / K) * (t * t) * Mathf.Exp(t * (-c / K)) + t;

                    vel /= fMaxDistance;

                    // The value is then replaced by a speed: clamped to the ball's pass speed
                    // range for Normal, three quarters of the minimum for Missed. If MinPassSpeed
                    // were 8, t = 1 gives about 1, clamped to 8, and a 10-unit direction gets time
                    // 10 / 8 = 1.25.
                    if (passType == EPassType.Normal)
                        fMaxDistance = Mathf.Clamp(fMaxDistance, Ball.Statistics.MinPassSpeed, Ball.Statistics.MaxPassSpeed);
                    else
                        fMaxDistance = Ball.Statistics.MinPassSpeed * 0.75f;

                    vel = vel.NormalizedSafe() * fMaxDistance;

                    if (vel.sqrMagnitude > 0.0001f)
                    {
                        time = direction.magnitude / fMaxDistance;
                    }
                    break;
                case EPassType.Air:
                case EPassType.Center:
                default:
                    // Solves d = v·t + ½·g·t² for v, with the gravity term also multiplied by the
                    // rigidbody mass; with mass 1 and gravity -9.81, a flat 10-unit pass over t =
                    // 1 gets 4.905 upward. time is left unchanged here.
                    vel = (direction / time) - 0.5f * Ball.RigidBody.mass * Physics.gravity * time;
                    DebugPass(ballDestination, vel, time);
                    break;
            }

            return vel;
        }

        private void DebugPass(Vector3 ballDestination, Vector3 velocity, float time)
        {
        }

        public override void Teleport(Vector3 position)
        {
            Ball.transform.position = position;
        }

        public override void ComputeFreeMove()
        {
            // Unparents before enabling physics and, if held, starts the ball from the carrier's
            // pose; ResetSpeed runs after isKinematic is cleared, so it zeroes the velocity.
            Ball.transform.parent = c_RootNode;

            Ball.RigidBody.isKinematic = false;
            Ball.RigidBody.useGravity = true;
            Ball.gameObject.layer = 17;

            if (m_TransformFollow != null)
            {
                Ball.transform.forward = m_TransformFollow.forward;
                Ball.transform.position = m_TransformFollow.position;
            }

            Idle();
            ResetSpeed();

            m_IsFree = true;
            m_TransformFollow = null;
        }

        public override void ComputeTookMove(Transform inTransform, float animationTime)
        {
            // ResetSpeed runs while the body is still dynamic; clearing m_RemainingFreeTime drops
            // any leftover pass countdown.
            ResetSpeed();
            m_TransformFollow = inTransform;

            Ball.RigidBody.isKinematic = true;
            Ball.RigidBody.useGravity = false;
            Ball.gameObject.layer = 18;

            m_IsFree = false;
            m_RemainingFreeTime = -1f;
        }

        public override void ResetSpeed()
        {
            if (!Ball.RigidBody.isKinematic)
            {
                Ball.RigidBody.velocity = Vector3.zero;
            }
        }

        public override bool IsFree()
        {
            return m_IsFree;
        }

        /// <summary>
        /// Needs m_TransformFollow, which ComputeTookMove sets. While 0.2 units or more away (0.04
        /// squared), the ball steps toward it by MinPassSpeed × deltaTime, capped at the gap; speed
        /// 8 at 0.02 s covers 0.16. Closer, it is parented at the local origin.
        /// </summary>
        private void DriveDuringCatch()
        {
            if (Ball.transform.parent != m_TransformFollow)
            {
                if ((Ball.transform.position - m_TransformFollow.position).sqrMagnitude >= 0.04f)
                {
                    float distBetweenBallAndTarget = (Ball.transform.position - m_TransformFollow.position).magnitude;
                    float distToCover = Ball.Statistics.MinPassSpeed * Time.deltaTime;

                    if (distToCover > distBetweenBallAndTarget) distToCover = distBetweenBallAndTarget;

                    Ball.transform.position += (m_TransformFollow.position - Ball.transform.position).NormalizedSafe() * distToCover;
                    return;
                }

                if (Ball.transform.parent != m_TransformFollow)
                {
                    Ball.Transform.parent = m_TransformFollow;
                    Ball.Transform.localPosition = Vector3.zero;
                }
            }
        }

        /// <summary>
        /// Damps only a free, dynamic ball at or below radius height once the pass countdown is
        /// under 0.05; the initial -1 means friction applies at once when no pass was given.
        /// </summary>
        private void FakeFriction()
        {
            if (!m_IsFree)
                return;

            if (m_RemainingFreeTime >= 0.05f)
            {
                m_RemainingFreeTime -= Time.deltaTime;
                return;
            }

            if (Ball.rigidbody.isKinematic)
                return;

            if (Ball.Position.y <= Ball.Radius)
            {
                float ballSpeed = Ball.rigidbody.velocity.sqrMagnitude;


                float currentFriction = 1.0f;
                // ballSpeed is squared: at speed 10 with y < 0.1, 0.31 × 100 × 0.002 = 0.062, so
                // velocity is scaled by 0.938 each step, and higher up the rate halves; at speed 1
                // or less the factor is 1 - 0.155 = 0.845.
                if (ballSpeed > 1f)
                {
                    //the speed will decrease faster when the ball goes fast
                    if (Ball.Position.y < 0.1f)
                        currentFriction -= Mathf.Clamp(c_BaseFriction * ballSpeed * 0.002f, 0f, 1f);
                    else
                        currentFriction -= Mathf.Clamp(c_BaseFriction * ballSpeed * 0.001f, 0f, 1f);
                }
                else
                {
                    currentFriction -= Mathf.Clamp(c_BaseFriction, 0f, 1f) * 0.5f;
                }

                Ball.rigidbody.velocity *= currentFriction;
            }
        }

        /// <summary>
        /// Predicts one fixed step ahead; once the target is no longer in front of the velocity
        /// (dot at or below zero), the ball is placed on it and the check switched off.
        /// </summary>
        private void BlockToPositionSet()
        {
            if (!m_BlockToPositionSet)
                return;

            var nextPos = Ball.transform.position + Ball.rigidbody.velocity * Time.fixedDeltaTime;
            var distToTarget = (m_BlockToPosition - nextPos).NormalizedSafe();
            var veloDir = Ball.rigidbody.velocity.NormalizedSafe();
            var sens = Vector3.Dot(distToTarget, veloDir);

            if (sens <= 0d)
            {
                Ball.transform.position = m_BlockToPosition;
                m_BlockToPositionSet = false;
            }
        }

        /// <summary>
        /// Rotates the velocity about the up axis by the full horizontal angle to the destination,
        /// keeping vertical speed. Tracking stops once the destination is 90° or more off, the body
        /// is kinematic, or the ball is over 1 unit from the pass start.
        /// </summary>
        private void Reorient()
        {
            if (!m_TrackDirection || Ball.RigidBody.isKinematic)
            {
                m_TrackDirection = false;
                return;
            }

            if (m_TrackDirection)
            {
                float distBtwStartAndCurrentPos = (m_PassStartPos - Ball.Position).sqrMagnitude;

                var velo = Ball.RigidBody.velocity;
                var destDir = m_PassDestination - Ball.Position;

                destDir.y = 0f;
                velo.y = 0;
                velo = velo.NormalizedSafe();
                destDir = destDir.NormalizedSafe();

                if (Vector3.Dot(velo, destDir) > 0f)
                {
                    var normal = Vector3.Cross(velo, Vector3.up);
                    var angle = Vector3.Angle(velo, destDir);
                    if (Vector3.Dot(normal, destDir) > 0f)
                    {
                        angle *= -1f;
                    }

                    Quaternion q = Quaternion.AngleAxis(angle, Vector3.up);
                    Ball.RigidBody.velocity = q * Ball.RigidBody.velocity;
                }
                else
                {
                    m_TrackDirection = false;
                }

                if (distBtwStartAndCurrentPos > 1.0f)
                {
                    m_TrackDirection = false;
                }
            }
        }

        private void LimitVerticalVelocity()
        {
            var velocity = Ball.RigidBody.velocity;
            // Caps only upward speed at 11.5; falling speed is not limited.
            velocity.y = Mathf.Min(velocity.y, 11.5f);
            Ball.RigidBody.velocity = velocity;
        }

        /// <summary>
        /// Senders must pass the eject velocity, a position offset and the avatar, in that order
        /// and types, or the casts throw. The offset is added to the position; a ball still
        /// kinematic after the drop is logged and the editor paused instead.
        /// </summary>
        private void EjectBall(params object[] args)
        {
            var ejectDir = (Vector3)args[0];
            var ejectPos = (Vector3)args[1];
            var playerRelay = (IAvatar)args[2];

            if (playerRelay.HasTheBall())
            {
                playerRelay.DropBall(Ball);
            }

            Ball.Transform.position += ejectPos;
            if (!Ball.RigidBody.isKinematic)
            {
                Ball.RigidBody.velocity = ejectDir;
            }
            else
            {
                Logger.LogWithContext("Error", "EjectBall - Trying to eject a kinematic ball", Ball.GameObject);
                Debug.Break();
            }
        }

        #region Members
        private NotifierManager m_NotifierManager;

        private const float c_PassSpeed = 5f;
        private const float c_BaseFriction = 0.31f;
        private bool m_IsFree = true;
        private Transform m_TransformFollow;
        private SphereCollider m_BallCollider;
        private Vector3 m_BlockToPosition = Vector3.zero;
        private float m_RemainingFreeTime = -1f;
        private Vector3 m_PassDestination = Vector3.zero;
        private Vector3 m_PassStartPos = Vector3.zero;
        private bool m_BlockToPositionSet = false;
        private DontGoThroughThings m_DontGoThroungThings;
        private bool m_TrackDirection = false;
        private readonly Transform c_RootNode;
        #endregion

    }
}
