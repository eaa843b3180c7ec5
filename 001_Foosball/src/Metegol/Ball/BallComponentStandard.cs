/*
 * Gives the ball its concrete physics. It tracks whether the ball is free or held, launches shots
 * and passes by setting the rigidbody velocity, and damps a rolling ball each fixed step with a
 * hand-made friction. ComputeTookMove makes the body kinematic and records a transform to follow;
 * DriveDuringCatch then moves the ball toward that transform and parents it there, and
 * ComputeFreeMove reverses the whole switch. After each launch, Reorient bends the horizontal
 * velocity toward the recorded destination until the ball is more than one unit from its start,
 * while FakeFriction waits out m_RemainingFreeTime before it damps. The constructor registers
 * EjectBall with the NotifierManager, so ShutDown has to run to unregister it.
 */
using UnityEngine;
using JalbeVio;

using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;
using System.Linq;
using Metegol.Avatar;
using JalbeVio.Physics;


namespace Metegol.Ball
{
    public class BallComponentStandard : ABallComponentBase<BallComponentStandard>
    {
        #region Status
        /// <summary>
        /// True while no transform holds the ball; it picks the free or the catch branch in
        /// OnUpdate and gates FakeFriction.
        /// </summary>
        bool	    m_IsFree;
        /// <summary>
        /// Set by BlockToPosition; BlockToPositionSet snaps the ball to m_BlockToPosition once it
        /// would pass it, then clears this flag.
        /// </summary>
        bool	    		m_BlockToPositionSet;
        Vector3  	m_BlockToPosition;
        /// <summary>
        /// Seconds of undamped flight left after a launch, -1 while held; FakeFriction counts it
        /// down and applies friction only below 0.05.
        /// </summary>
        float		m_RemainingFreeTime;
        #endregion

        #region NotifierManager

        NotifierManager m_NotifierManager;

        #endregion

        #region Membres de pass et shoot
        /// <summary>
        /// Destination, start point and steering flag of the last launch, all read by Reorient.
        /// </summary>
        Vector3 m_PassDestination;
		Vector3 m_PassStartPos;
        bool    m_TrackDirection;
        #endregion
		
        #region Membres d'animation
        /// <summary>
        /// Transform the ball approaches and is parented to while held; null once freed.
        /// </summary>
        Transform   m_TransformFollow;
        #endregion

		#region Membres de movement
        SphereCollider	m_BallCollider;
        #endregion

        #region Membres de DontGoThroungThings
        DontGoThroughThings m_DontGoThroungThings;
        #endregion

        #region Exposed properties
        #endregion

        #region Constants
        const float c_PassSpeed = 5;

        /// <summary>
        /// Friction factor used by FakeFriction; its worked numbers are there.
        /// </summary>
        const float c_BaseFriction= 0.31f;
        #endregion

        #region Variables
       
        /// <summary>
        /// Scene root that ComputeFreeMove re-parents a released ball under.
        /// </summary>
        private readonly Transform c_RootNode;

        #endregion

        #region CTOR

        public BallComponentStandard(Ball ball):base(ball)
        {
            m_IsFree = true;
            m_BlockToPosition = Vector3.zero;
            m_RemainingFreeTime = -1f;
            m_PassDestination = Vector3.zero;
			m_PassStartPos = Vector3.zero;
            c_RootNode = Finder.FindRoot("Game");

            // The as cast yields null for any other collider type, and OnControllerStateLateUpdate
            // reads this collider's radius.
            m_BallCollider = ball.collider as SphereCollider;
            m_IsFree = true;



            m_DontGoThroungThings = ball.gameObject.AddComponent<DontGoThroughThings>();
            m_DontGoThroungThings.LayerMask = 14;

            // Subscribes EjectBall to the global EjectBall event. ShutDown unregisters it.
            Singleton<NotifierManager>.GetInstance(ref m_NotifierManager);
            m_NotifierManager.RegisterDelegate(new NotifierManager.EventReceiver(EjectBall), EEvent.EjectBall);
        }

        public override void ShutDown()
        {
            base.ShutDown();
            // The delegate is built from the same instance and method as the one the constructor
            // registered, so the two compare equal.
            m_NotifierManager.UnregisterDelegate(new NotifierManager.EventReceiver(EjectBall), EEvent.EjectBall);
        }
        #endregion

        #region Behaviour functions
        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            // Friction runs in the fixed step, after the base component's own fixed update.
            FakeFriction();
        }


        public override void OnUpdate(float updateTime)
        {
            base.OnUpdate(updateTime);
            // Upward speed is capped before the free or held branch runs; Reorient then steers any
            // tracked launch.
            LimitVerticalVelocity();

			if (m_IsFree)
            {
				BlockToPositionSet();
			}
            else
            {
                DriveDuringCatch();
            }
            Reorient();
        }

        public override void OnControllerStateLateUpdate(int stateIdentifier)
        {
            base.OnControllerStateLateUpdate(stateIdentifier);

            // While held and already parented, the ball is pinned to the holder's origin, which
            // clears any local drift.
            if (!m_IsFree && Ball.transform.parent == m_TransformFollow)
            {
                Ball.Transform.localPosition = Vector3.zero;
            }

            // Stops the ball sinking: with a radius of 0.11 and y at 0.05, 0.05 is below 0.06, so
            // the ball is lifted to y = 0.11.
            if (Ball.Position.y < (m_BallCollider.radius - 0.05f))
            {
                Ball.transform.position = new Vector3(Ball.Position.x, m_BallCollider.radius, Ball.Position.z);
            }
        }
        #endregion

        #region Movement functions gyverning flight of the ball

        public override void GiveShootSpeed(Vector3 direction, ref float time, float power, EShootType shootType)
        {
            // Gets the launch velocity through Ball, and the flight time comes back through time.
            var speed = Ball.PrecomputeShootSpeed(direction, ref time, power, shootType);
            // A kinematic body is not moved by physics, so the ball is logged, unparented and made
            // dynamic before it is launched.
            if (Ball.rigidbody.isKinematic)
            {
                string str = "GiveShootSpeed: ball is kinematic - ";
                str += "direction: " + direction + " - ";
                str += "time: " + time + " - ";
                str += "power: " + power + " - ";
                str += "hasParent: " + (Ball.Transform.parent != null) + " - ";

                Logger.Log("Error", str);
                Ball.Transform.parent = null;
                Ball.rigidbody.isKinematic = false;
            }


            // Half a second is added so friction stays off a little past the expected arrival.
            m_RemainingFreeTime =  time+0.5f;
            Ball.RigidBody.velocity = speed;
            // The destination is the launch point plus the full, unnormalized direction.
            m_PassDestination = Ball.Position + direction;
            m_PassStartPos = Ball.Position;
            m_TrackDirection = true;
        }

        public override Vector3 PrecomputeShootSpeed(Vector3 direction, ref float time, float power, EShootType shootType)
        {
            // Power is floored at 0.25 and cubed: power 0.5 yields 0.125 of the
            // MinShootSpeed-to-MaxShootSpeed range, and power 0.1 counts as 0.25 and yields about
            // 0.0156.
            float gaugeAmount = Mathf.Max(power, 0.25f);
            gaugeAmount = gaugeAmount * gaugeAmount * gaugeAmount;
            float curSpeed = Ball.Statistics.MinShootSpeed + (gaugeAmount * (Ball.Statistics.MaxShootSpeed - Ball.Statistics.MinShootSpeed));
            // Flight time is distance over speed and is written back through the ref parameter
            // before direction is normalized.
            time = direction.magnitude / curSpeed;

            direction = direction.NormalizedSafe();

            // Adds an upward term against the drop: with default gravity, mass 1, time 0.48 and a
            // 0.02 frame, y gains 0.5 × 9.81 × 0.5 ≈ 2.45.
            var speed = (direction) * curSpeed  - 0.5f * Ball.RigidBody.mass * Physics.gravity * (time+Time.deltaTime);
            return speed;
        }

        public override void BlockToPosition(Vector3 target)
        {
            m_BlockToPosition = target;
            m_BlockToPositionSet = true;
        }

        public override void UnblockBallPosition()
        {
            // Only clears the flag; the stored target stays as it was.
            m_BlockToPositionSet = false;
        }
        #endregion

        #region Pass functions

        public override void GivePassSpeed(Vector3 direction, Vector3 ballDestination, ref float time, float power, EPassType passType)
        {
            var speed = Ball.PrecomputePassSpeed(direction, ballDestination, ref time, power, passType);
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

            // Unlike a shot, free time is exactly the pass time, and the destination is the given
            // point.
            m_RemainingFreeTime = time;
            Ball.rigidbody.velocity = speed;
            m_PassDestination = ballDestination;
			m_PassStartPos = Ball.Position;
            m_TrackDirection = true;
        }

		public override Vector3 PrecomputePassSpeed(Vector3 direction, Vector3 ballDestination, ref float time, float power, EPassType passType)
		{
			Vector3 speed = direction;

			// Normal and Missed passes take a bounded speed along direction; every other type
			// flies an arc that covers direction in time.
			if (passType == EPassType.Normal || passType == EPassType.Missed)
			{
                float estimatedTime = time;
				
                // Passe direct
                float e = 0.4f;
                float a = 0.001f;
                // With e/a = 400 the exponential term is negligible for ordinary times: time 0.5
                // gives 0.5 − 50·e^−200 ≈ 0.5.
                float estimatedTimeCorrected = (1f / 2) * (-e/a) * (estimatedTime*estimatedTime) * (Mathf.Exp(estimatedTime * (-e / a))) + estimatedTime;
                speed /= estimatedTimeCorrected;

                float estimatedSpeed;
                if (passType == EPassType.Normal)
                {
                    // The corrected time itself is clamped into the pass speed range, so time 0.5
                    // with a MinPassSpeed of 4 gives a speed of 4.
                    estimatedSpeed = Mathf.Clamp(estimatedTimeCorrected, Ball.Statistics.MinPassSpeed, Ball.Statistics.MaxPassSpeed);
                }
                else
                {
                    // A missed pass always travels at three quarters of the minimum pass speed.
                    estimatedSpeed = Ball.Statistics.MinPassSpeed*0.75f;
                }
				
                speed = speed.NormalizedSafe() * estimatedSpeed;
                // Time is recomputed as distance over speed only when speed is not near zero,
                // which avoids dividing by a zero speed.
                if (speed.sqrMagnitude > 0.0001f)
                {
					time = direction.magnitude / estimatedSpeed;
                }
			}
			else
			{
				// Ballistic case: direction / time covers the distance, and the gravity term uses
				// time alone, without the extra frame the shot formula adds.
				speed = direction / time - 0.5f * Ball.RigidBody.mass * Physics.gravity * time;
				
                DebugPass(ballDestination, speed, time);
			}
			return speed;
		}

        #region Debug functions
        void DebugPass(Vector3 ballDestination, Vector3 velocity, float time)
        {
        }
        #endregion
        #endregion

        #region Teleport functions

        public override void Teleport(Vector3 position)
        {
            // Only the transform moves; velocity and the free state are left as they are.
            Ball.transform.position = position;
        }

        #endregion

        #region Compute
        /// <summary>
        /// Compute conditional behaviors when state become from rolling to free.
        /// </summary>
        public override void ComputeFreeMove()
        {
            // Restores gravity-driven physics under the scene root, on layer 17 while free;
            // ComputeTookMove sets layer 18.
            Ball.transform.parent = c_RootNode;
            Ball.RigidBody.isKinematic = false;
            Ball.RigidBody.useGravity = true;
            Ball.gameObject.layer = 17;

            // The ball starts from the holder's last pose.
            if (m_TransformFollow != null)
            {
                Ball.transform.forward = m_TransformFollow.forward;
                Ball.transform.position = m_TransformFollow.position;
            }
            this.Idle();
            // This works here because the body was made non-kinematic above.
            ResetSpeed();

            m_IsFree = true;
            m_TransformFollow = null;
        }

        /// <summary>
        /// Compute conditional behaviours when state become from free to rolling.
        /// </summary>
        /// <param name="inTransform">A transform to follow</param>
        /// <param name="animationTime">Run time to catch the ball</param>
        public override void ComputeTookMove(Transform inTransform, float animationTime)
        {
            // Must run before isKinematic is set, since ResetSpeed skips kinematic bodies.
            ResetSpeed();
            m_TransformFollow = inTransform;

            Ball.RigidBody.isKinematic = true;
            Ball.RigidBody.useGravity = false;
            Ball.gameObject.layer = 18;
  
            m_IsFree = false;
            // With -1, friction applies at once after a later release unless a launch sets a new
            // time.
            m_RemainingFreeTime = -1f;
        }
        #endregion

        #region Utilities

        public override void ResetSpeed()
        {
            if (!Ball.RigidBody.isKinematic)
            {
                Ball.RigidBody.velocity = Vector3.zero;
            }
        }

        /// <summary>
        /// Return if the state is free or not
        /// </summary>
        /// <returns>True if the ball is free else false!</returns>
        public override bool IsFree()
        {
            return m_IsFree;
        }

        #endregion

        #region Tick internal functions

        private void DriveDuringCatch()
        {
            // Relies on m_TransformFollow from ComputeTookMove; once the ball is parented, this
            // method does nothing.
            if (Ball.transform.parent != m_TransformFollow)
            {
                if ((Ball.transform.position - m_TransformFollow.position).sqrMagnitude >= 0.04f)
                {
                    var distance = (Ball.transform.position - m_TransformFollow.position).magnitude;
                    // The step is capped at the remaining distance, so the ball never overshoots:
                    // a MinPassSpeed of 4 with 0.02 s frames moves 0.08 per frame.
                    var deltaMove= Ball.Statistics.MinPassSpeed * Time.deltaTime;
                    if(deltaMove > distance)
                    {
                        deltaMove = distance;
                    }

                    Ball.transform.position += (m_TransformFollow.position - Ball.transform.position).NormalizedSafe() * deltaMove;
                }
                else if (Ball.transform.parent != m_TransformFollow)
                {
                    // Within 0.2 units (0.04 squared) the ball is attached with zero local offset.
                    Ball.Transform.parent = m_TransformFollow;
                    Ball.Transform.localPosition = Vector3.zero;
                }
            }
        }

        private void FakeFriction()
        {
            if (m_IsFree)
            {
                // No damping during launch time; the countdown stops once it falls below 0.05.
                if (m_RemainingFreeTime >= 0.05f)
                {
                    m_RemainingFreeTime -= Time.deltaTime;
                }
                else if (!Ball.rigidbody.isKinematic)
                {
                    // Damps only a dynamic ball whose centre is at or below radius height.
                    if (Ball.Position.y <= Ball.Radius )
                    {
						float v2 = Ball.rigidbody.velocity.sqrMagnitude;

                        // Base friction
                        float velocityLoseCoef = 1f;
						// Above speed 1, loss grows with squared speed: at speed 5 with y under
						// 0.1, 0.31 × 25 × 0.002 = 0.0155 of the velocity goes each step, half
						// that higher up. Slower balls lose a flat 0.155 per step.
						if (v2 > 1)
						{
							if (Ball.Position.y < 0.1f)
							{
								velocityLoseCoef -= Mathf.Clamp(c_BaseFriction * v2 * 0.002f, 0, 1);
							}
							else
							{
								velocityLoseCoef -= Mathf.Clamp(c_BaseFriction * v2 * 0.001f, 0, 1);
							}
						}
						else
						{
							velocityLoseCoef -= Mathf.Clamp(c_BaseFriction, 0, 1) * 0.5f;
						}

						Ball.rigidbody.velocity *= velocityLoseCoef;
                    }
                }
            }
        }

        private void BlockToPositionSet()
        {
            if (m_BlockToPositionSet)
            {
                // Looks one fixed step ahead; once the target no longer lies ahead of the motion
                // (dot ≤ 0), the ball snaps to it and the block ends.
                Vector3 blockDestination = Ball.transform.position + (Ball.rigidbody.velocity * Time.fixedDeltaTime);
                var dot = Vector3.Dot((m_BlockToPosition - blockDestination).NormalizedSafe(),
                                      Ball.rigidbody.velocity.NormalizedSafe());
                if (dot <= 0)
                {
                    Ball.transform.position = m_BlockToPosition;
                    m_BlockToPositionSet = false;
                }
            }
        }

        private void Reorient()
        {
            // Tracking ends for good as soon as the body is kinematic.
            if (!m_TrackDirection || Ball.RigidBody.isKinematic)
            {
                m_TrackDirection = false;
                return;
            }
			if (m_TrackDirection)
			{
                float startDistance = (m_PassStartPos - Ball.Position).sqrMagnitude;
                Vector3 velocityDirection = Ball.RigidBody.velocity;
                Vector3 destinationDirection = m_PassDestination - Ball.Position;
                destinationDirection.y = 0; velocityDirection.y = 0;
                velocityDirection = velocityDirection.NormalizedSafe();
                destinationDirection= destinationDirection.NormalizedSafe();
                // While the destination is ahead horizontally, velocity is rotated about the
                // vertical axis by the full angle to it; once it falls behind, steering stops.
                if (Vector3.Dot(velocityDirection, destinationDirection) > 0)
                {
					Vector3 normal = Vector3.Cross(velocityDirection, Vector3.up);
                    float angle = Vector3.Angle(velocityDirection, destinationDirection);
                    if (Vector3.Dot(normal, destinationDirection) > 0)
                    {
                        angle *= -1;
                    }
                    Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.up);
                    Ball.RigidBody.velocity = rotation * Ball.RigidBody.velocity;
                }
                else
                {
                    m_TrackDirection = false;
                }
                // Steering lasts only until the ball is more than 1 unit from its launch point.
                if (startDistance > 1)
                {
                    m_TrackDirection = false;
                }
			}
        }

        private void LimitVerticalVelocity()
        {
            Vector3 velocity = Ball.RigidBody.velocity;
            // Only upward speed is capped at 11.5; falling speed is untouched.
            velocity.y = Mathf.Min(velocity.y, 11.5f);
            Ball.RigidBody.velocity = velocity;
        }
        #endregion

        #region EventManager handlers

        void EjectBall(object[] args)
        {
            // args must hold a velocity, a position offset and an IAvatar, in that order.
            var velocity = (Vector3)args[0];
            var position = (Vector3)args[1];
            var avatar = (IAvatar)args[2];
            if (avatar.HasTheBall())
            {
                avatar.DropBall(Ball);
            }
            // The position is added as an offset to the current position, not assigned.
            Ball.Transform.position += position;
            if (!Ball.RigidBody.isKinematic)
            {
                Ball.RigidBody.velocity = velocity;
            }
            else
            {
                Logger.LogWithContext("Error", "EjectBall - Trying to eject a kinematic ball", Ball.GameObject);
                // Debug.Break pauses the editor here.
                Debug.Break();
            }
        }

        #endregion EventManager handlers
    }
}
