using System.Collections.Generic;
using UnityEngine;

namespace JalbeVio.Steering
{
	/// <summary>
	/// Description: 
	/// Class implementing some basics vehicle componements.
	/// </summary>
	[AddComponentMenu("FenmetraTools/Steering/Vehicle/Base Vehicle")]
	public class Vehicle : IxteFen
	{
		#region Enums
		#endregion // Enums

		#region Constants

		/// <summary>
		/// This constant is used as the minimum Radius and as the squared-speed cutoff. A
		/// sqrMagnitude of 0.01 equals a speed of 0.1, so slower velocities read as zero.
		/// </summary>
		protected const float c_MinForceThreshold = 0.01f;
		
		#endregion // Constants

		#region Fields

		/// <summary>
		/// Field containing the list of steerings.
		/// </summary>
		[SerializeField]
		protected readonly List<Steer> m_Steerings = new List<Steer>();

		/// <summary>
		/// If the vehicle can move or not.
		/// </summary>
		[SerializeField]
		protected bool m_CanMove = true;

		/// <summary>
		/// Factor setting the Radius of the Vehicle to handle its collisions.
		/// </summary>
		[SerializeField]
		protected float m_Radius = 1.0f;

		/// <summary>
		/// Radius times the largest lossyScale axis. For example, radius 1.5 with scale (2, 0.5, 3)
		/// gives 4.5. It is refreshed only in Start and in the Radius and Center setters, so later
		/// scale changes are not picked up until one of those runs.
		/// </summary>
		[HideInInspector]
		[SerializeField]
		protected float m_ScaledRadius = 1.0f;
		
		/// <summary>
		/// Field: The mass of the object.
		/// Property: The internal mass if there is no rigidbody attached, else uses rigidbody mass value.
		/// </summary>
		[SerializeField]
		protected float m_InternalMass = 1.0f;

		/// <summary>
		/// Vehicle may not exceed this speed.
		/// </summary>
		[SerializeField]
		protected float m_MaxSpeed = 1.0f;

		/// <summary>
		/// Vehicle may not exceed this force.
		/// </summary>
		[SerializeField]
		protected float m_MaxForce = 10.0f;
		
		/// <summary>
		/// Drawings options.
		/// </summary>
		[SerializeField]
		protected bool m_DrawVolume;
		[SerializeField]
		protected bool m_DrawForce;

		[SerializeField]
		protected float m_TrajectoryTimeDraw;

		/// <summary>
		/// Offset between position of transform and its radius center.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected Vector3 m_Center;

		/// <summary>
		/// Center scaled per axis and then added to transform.position in world space, without
		/// rotation. For example, Center (0,1,0) with scale (2,2,2) gives (0,2,0).
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected Vector3 m_ScaledCenter;

		/// <summary>
		/// A snapshot of each steer's Active flag, taken by Activate(false) and restored by index
		/// in Activate(true). It is only valid while m_Steerings keeps the same order and count.
		/// </summary>
		private bool[] m_SteersWereActive;
		
		/// <summary>
		/// If the object used when no rigidbody is attached should use inertia or not.
		/// </summary>
		[SerializeField]
		protected bool m_HasInertia;

		/// <summary>
		/// X axis ignore when applying forces.
		/// </summary>
		[SerializeField]
		protected bool m_AxisXIgnore;

		/// <summary>
		/// Y axis ignore when applying forces.
		/// </summary>
		[SerializeField]
		protected bool m_AxisYIgnore;

		/// <summary>
		/// Z axis ignore when applying forces.
		/// </summary>
		[SerializeField]
		protected bool m_AxisZIgnore;

		/// <summary>
		/// List of vehicles this vehicle is tied to when using some steerings.
		/// </summary>
		[SerializeField]
		protected List<Vehicle> m_Neighbors;

		/// <summary>
		/// Only ReadLastMoves writes this, so its first transform-based call measures displacement
		/// from Vector3.zero.
		/// </summary>
		protected Vector3 m_LastPosition = Vector3.zero;

		/// <summary>
		/// These four are written by ComputeRigidbody, ComputeKinematics or ReadLastMoves on each
		/// move. They are serialized so they show in the inspector.
		/// </summary>
		[SerializeField]
		protected Vector3 m_Force;
		
		[SerializeField]
		protected Vector3 m_Acceleration;
		
		[SerializeField]
		protected Vector3 m_Velocity;
		
		[SerializeField]
		protected float m_Speed;
		#endregion // Fields
		
		#region Unity Internals
		
		protected override void Start ()
		{
			RecalculateScaledValues();
		}

		protected virtual void OnDrawGizmos()
		{
			if ( m_DrawVolume )
			{
				Gizmos.color = Color.grey;
				Gizmos.DrawWireSphere( Position, m_ScaledRadius );
			}

			// Draws three points at thirds of the trajectory time. For example, 3 s gives points
			// at 1, 2 and 3 s.
			if (m_TrajectoryTimeDraw != 0.0f)
			{
				float prediction = m_TrajectoryTimeDraw/3.0f;
				Vector3[] preditions = new Vector3[3];
				for ( int i = 0; i < 3; i++ )
				{
				    // Gravity is added only for a body that the physics engine actually
				    // accelerates with it.
				    if ((rigidbody != null) && (!rigidbody.isKinematic) && (rigidbody.useGravity)) // Only Force when needed 
					{
						preditions[i] = PredictFuturePosition( prediction + i*prediction, UnityEngine.Physics.gravity ) ;
					}
					else
					{
						preditions[i] = PredictFuturePosition( prediction + i*prediction);
					}
				}

				Gizmos.color = Color.green;
				Gizmos.DrawLine(Position, preditions[0]);
				Gizmos.DrawSphere(preditions[0], 0.1f);

				Gizmos.DrawLine(preditions[0], preditions[1]);
				Gizmos.DrawSphere(preditions[1], 0.1f);
				
				Gizmos.DrawLine(preditions[1], preditions[2]);
				Gizmos.DrawSphere(preditions[2], 0.1f);
			}

			if ( m_DrawForce )
			{
				if ( m_Steerings != null )
				{
					for (int i = 0; i < m_Steerings.Count; i++)
					{
						Steer _Steer = m_Steerings[i];
						if ( _Steer.Active )
						{
							_Steer.DrawGizmos();
						}
					}
				}
			}
		}		
		
		protected virtual void DrawGUI()
		{
			if ( m_DrawForce )
			{
				if ( m_Steerings != null )
				{
					for (int i = 0; i < m_Steerings.Count; i++)
					{
						Steer _Steer = m_Steerings[i];
						if ( _Steer.Active )
						{
							_Steer.DrawGUI();
						}
					}
				}
			}
		}
		
		#endregion // Unity Internals
		
		#region Private Methods	
		
		/// <summary>
		/// Summation of all the active forces.
		/// </summary>
		protected Vector3 CollectForces()
		{
			// The weighted forces of all active steers are summed. Reading WeighedForce may
			// recalculate a steer's force. An empty list yields zero.
			Vector3 _SteeringForce = Vector3.zero;
					
			for (int i = 0; i < m_Steerings.Count; i++) 
			{
				Steer _Steer = m_Steerings[i];
				if ( _Steer.Active )
				{
					_SteeringForce += _Steer.WeighedForce;
				}
			}
			
			// Clamping here and again in MoveRigidbody gives the same result, because zeroing axes
			// and clamping are idempotent.
			return AdjustRawSteeringForce( _SteeringForce );
		}		

		protected void RecalculateScaledValues()
		{
			Vector3 _LossyScale = transform.lossyScale;

			// For example, radius 1 with scale (1, 4, 2) gives a scaled radius of 4.
			m_ScaledRadius = m_Radius * Mathf.Max ( _LossyScale.x, Mathf.Max( _LossyScale.y, _LossyScale.z ) );
			m_ScaledCenter = Vector3.Scale( m_Center, _LossyScale );
			
		}

		/// <summary>
		/// A non-kinematic rigidbody is driven by forces. Every other case uses this class's own
		/// Euler integration.
		/// </summary>
		protected void Move( Vector3 forceRaw, float deltaTime )
		{
			// Use RigidBody when it is not Kinematic
			if ((rigidbody != null) && (!rigidbody.isKinematic))
			{
				// Compute vehicle parameters using rigidbody
				ComputeRigidbody();

				// Moving using rigidbody
				MoveRigidbody(forceRaw);
			}
			// Otherwise use our system
			else
			{
				// Calculate acceleration and velocity
				ComputeKinematics(forceRaw, deltaTime);
	
				// Moving using Physics :)
				MoveKinematics(deltaTime);
			}
		}
		protected void ComputeRigidbody()
		{
			// Must run before m_Velocity is overwritten, because m_Velocity still holds the
			// previous frame's velocity. This uses Time.deltaTime rather than the deltaTime passed
			// to Move.
			m_Acceleration = (rigidbody.velocity - m_Velocity) / Time.deltaTime;
			m_Force = m_Acceleration * Mass;
			m_Velocity = rigidbody.velocity;
			m_Speed = m_Velocity.magnitude;
			// Writes the clamped velocity back to the body. For example, speed 5 with MaxSpeed 2
			// scales the velocity by 0.4.
			if ( m_Speed > MaxSpeed )
			{
				float _Fraction = MaxSpeed / m_Speed;
				m_Velocity *= _Fraction;
				rigidbody.velocity = m_Velocity;
				m_Speed = MaxSpeed;
			}
		}
		
		protected void MoveRigidbody( Vector3 forceRaw )
		{
			if ( !m_CanMove )
				return;

			// Without inertia, a zero force stops the body at once instead of letting it coast.
			if ( ( forceRaw == Vector3.zero ) && (!m_HasInertia) )
			{
				rigidbody.velocity = Vector3.zero;
			}
			rigidbody.AddForce( AdjustRawSteeringForce( forceRaw ), ForceMode.Force);
		}
		
		protected void ComputeKinematics( Vector3 forceRaw, float deltaTime )
		{	
			m_Force = forceRaw;
			// Mass comes from a kinematic rigidbody when one is present, and it must be nonzero.
			m_Acceleration = m_Force / Mass;
			
			// Reads the field, not HasInertia, so the kinematic-rigidbody rule in that property
			// does not apply here.
			if ((m_Acceleration == Vector3.zero) && (!m_HasInertia))
			{			
				m_Velocity = Vector3.zero;
			}
			else
			{
				m_Velocity += m_Acceleration * deltaTime;
			}

			m_Speed = m_Velocity.magnitude;
			if ( m_Speed > MaxSpeed )
			{
				// For example, velocity (3,0,4) with MaxSpeed 2 becomes (1.2,0,1.6).
				float _Fraction = MaxSpeed / m_Speed;
				m_Velocity *= _Fraction;
				m_Speed = MaxSpeed;
			}
		}
		
		protected void MoveKinematics(float deltaTime)
		{
			if ( !m_CanMove )
				return;
			
			// CharacterController has always a movement
			if (CharacterController != null)
			{
				CharacterController.Move(m_Velocity * deltaTime);
			}
			// First try just moving if there is no rigidbody
			else if ((rigidbody == null))
			{
				// World space keeps the velocity from being rotated by the object's own
				// orientation.
				transform.Translate(m_Velocity * deltaTime, Space.World);
			}
			// Otherwise use rigidbody
			else if (rigidbody.isKinematic)
			{
				// Starts from transform.position, not Position, so the center offset is not added
				// twice.
				rigidbody.MovePosition(transform.position + m_Velocity * deltaTime);
			}
		}

        #endregion // Private Methods	

        #region Public Methods
		
		/// <summary>
		/// Gathering internal values using last moves performed using RigidBody or Transform.
		/// </summary>
		public void ReadLastMoves(bool useRigidBody)
		{
			// Uses Time.deltaTime, so it must not run in a frame where that is zero. useRigidBody
			// requires an attached Rigidbody.
			Vector3 _Velocity = Vector3.zero;

			if (useRigidBody)
			{
				_Velocity = RigidbodyCpmt.velocity;
			}
			else
			{
				_Velocity = Position - m_LastPosition;
				_Velocity /= Time.deltaTime;
			}
			
			m_Speed = _Velocity.magnitude;
			// Must precede the assignment to m_Velocity, which still holds the previous reading.
			m_Acceleration = (_Velocity - m_Velocity) / Time.deltaTime;
			m_Force = m_Acceleration * Mass;
			m_Velocity = _Velocity;
			m_LastPosition = Position;
		}
		
		/// <summary>
		/// Return true if target is in the area given by the radius, min distance and max angle.
		/// </summary>
		public bool IsInNeighborhood( Vehicle other, float sqrMinDistance, float sqrMaxDistance, float cosMaxAngle )
		{
			// A vehicle is never its own neighbour.
			if ( other == this )
				return false;
			
			// Calculate angle between us and target.
			Vector3 _ToTargetArrow = other.Position - Position;
			
			float _SqrMagnitude = _ToTargetArrow.sqrMagnitude; 
			// Anything closer than the minimum distance counts, whatever its angle. Squared
			// distances avoid a square root on the fast paths.
			if ( _SqrMagnitude < sqrMinDistance )
				return true;
			
			if ( _SqrMagnitude > sqrMaxDistance )
				return false;
			
			_ToTargetArrow = _ToTargetArrow / Mathf.Sqrt(_SqrMagnitude);
			
			float _CosFactorAngle = Vector3.Dot( transform.forward, _ToTargetArrow );
			
			// cosMaxAngle is the cosine of the half-angle of the cone, for example 0.5 for 60°.
			// The test is strict.
			return ( _CosFactorAngle > cosMaxAngle );
		}

        #region Simple Calculated Forces

		/// <summary>
		/// Calculate the seek steering force.
		/// </summary>
		public Vector3 GetSeekForce( Vector3 target, float sqrCatchDistance = 0f )
		{
			// Filter axis if needed
			Vector3 _ArrowToTarget = ApplyIgnorance( target - Position );
			
			// Within the catch distance no force is produced.
			if ( (_ArrowToTarget).sqrMagnitude <= sqrCatchDistance )
				return Vector3.zero;
			
			_ArrowToTarget = _ArrowToTarget.normalized * MaxSpeed;
			
			// Desired velocity minus current velocity. For example, a target along +x with
			// MaxSpeed 2 and velocity (0,0,1) gives (2,0,-1).
			return (_ArrowToTarget) - Velocity;
		}

		/// <summary>
		/// Calculate the flee steering force.
		/// </summary>
		public Vector3 GetFleeForce( Vector3 target, float sqrSafeDistance )
		{
			// Filter axis if needed
			Vector3 _ArrowToTarget = ApplyIgnorance( Position - target );
			
			// Only targets inside the safe distance push the vehicle away.
			if ( _ArrowToTarget.sqrMagnitude > sqrSafeDistance )
				return Vector3.zero;
			
			_ArrowToTarget = _ArrowToTarget.normalized * MaxSpeed;

			return (_ArrowToTarget) - Velocity;
		}
		
		/// <summary>
		/// Calculate the avoidance steering force.
		/// </summary>
		public Vector3 GetAvoidanceForce( Vector3 target, float sqrSafeDistance )
		{
			// Filter axis if needed
			Vector3 _ArrowToTarget = ApplyIgnorance( Position - target );
			
			if ( _ArrowToTarget.sqrMagnitude > sqrSafeDistance )
				return Vector3.zero;
			
			_ArrowToTarget = _ArrowToTarget.normalized * MaxSpeed;

			return (_ArrowToTarget) - Velocity;
		}	
		
		/// <summary>
		/// Get force needed by target having velocity to be at the desired speed of the passed in one.
		/// </summary>
		public Vector3 GetForceToTargetVelocity( Vector3 targetVelocity )
		{
			// A zero target velocity returns zero, not a braking force. The raw m_Velocity is
			// used, not the thresholded Velocity.
			if ( targetVelocity == Vector3.zero )
				return targetVelocity;
			
			return (targetVelocity) - m_Velocity;
		}		
		
		#endregion // Simple Calculated Forces

		/// <summary>
		/// Returns the distance between this and another vehicle target 
		/// taking in account thier radiuses - These distances will be negative
		/// when the vehicles are overlaping.
		/// </summary>
		public float DistanceFromPerimeter( Vehicle other )
		{
			// For example, centres 5 apart with radii 1 and 2 gives 2.
			return (Position - other.Position).magnitude - ScaledRadius - other.ScaledRadius;
		}
		
		/// <summary>
		/// Reset Vehicle orientation
		/// </summary>
		public void ResetOrientation()
		{
			transform.rotation = Quaternion.identity;
		}		

		#region Collision PRedictions
		
		/// <summary>
		/// Compute the predicted time when to vehicles are at their nearest approach.
		/// </summary>
		public float PredictNearestApproachTime( Vehicle other )
		{
			// Velocities of A and B
			Vector3 VelocityA = Velocity;
			Vector3 VelocityB = other.Velocity;

			// Relative velocity of B with respect to A.
			Vector3 RelativeVelocityOtherFromUs = VelocityB - VelocityA;
			// Zero relative velocity means the distance never changes, so 0 is returned.
			float _RelVelocityMagnitude = RelativeVelocityOtherFromUs.magnitude;
			
			// Don't bother to calculate if object are having a zero relative velocity i.e.
			// same direction and same speed.
			if ( _RelVelocityMagnitude == 0.0f )
				return 0.0f;

			// Relative Direction of relative velocity.
			Vector3 RelativeDirectionOtherFromUs = RelativeVelocityOtherFromUs / _RelVelocityMagnitude;

			// Finally calculate the time of nearest approach.
			Vector3 _RelativeOffset = (Position - other.Position );
			// Offset (10,0,0) with the other moving at (2,0,0) toward us gives 10 / 2 = 5 s.
			float _ArrowLength = Vector3.Dot( RelativeDirectionOtherFromUs, _RelativeOffset );
			
			// Abs means the result is never negative, even when the vehicles are moving apart.
			return Mathf.Abs(_ArrowLength/_RelVelocityMagnitude);
		}
		
		/// <summary>
		/// Computes the distance between two vehicles at their nearest approach.
		/// </summary>
		public float ComputeNearestApproachPositions( Vehicle other, float time, ref Vector3 ourPosition, ref Vector3 hisPosition )
		{
			// Predicted position of our cars relative to their actual translation transforms.
			Vector3 _ForwardBackwardOffsetA = transform.forward * Speed * time;
			// Uses forward times Speed rather than Velocity, so the result matches actual travel
			// only while each vehicle faces its direction of motion.
			Vector3 _ForwardBackwardOffsetB = other.transform.forward * other.Speed * time;

			ourPosition = Position + _ForwardBackwardOffsetA;
			hisPosition = other.Position + _ForwardBackwardOffsetB;
			
			return Vector3.Distance( ourPosition, hisPosition );
		}		
		
		#endregion // Collision Predictions
		
		/// <summary>
		/// Utility to determine if the Target Object is ahead of this steering object.
		/// </summary>
		public bool isAhead( Vector3 target )
		{
			return isAhead( target, Matht.Cos45 ); // Threshold is PI/4 for this method.
		}
		/// <summary>
		/// Utility to determine if the Target Object is aside of this steering object.
		/// </summary>
		public bool isAside( Vector3 target )
		{
			return isAside( target, Matht.Cos45 ); // Threshold is PI/4 for this method.
		}
		/// <summary>
		/// Utility to determine if the Target Object is behind this steering object.
		/// </summary>
		public bool isBehind( Vector3 target )
		{
			return isBehind( target, Matht.Cos45 ); // Threshold is PI/4 for this method.
		}
		/// <summary>
		/// Utility to determine if the Target Object is ahead of this steering object.
		/// </summary>
		public bool isAhead( Vector3 target, float cosThreshold )
		{
			// A target at Position normalizes to zero, so the dot product is 0 and the target is
			// neither ahead nor behind.
			Vector3 _Direction = target - Position;	_Direction.Normalize();
			return ( Vector3.Dot( transform.forward, _Direction ) > cosThreshold );
		}
		/// <summary>
		/// Utility to determine if the Target Object is aside of this steering object.
		/// </summary>
		public bool isAside( Vector3 target, float cosThreshold )
		{
			Vector3 _Direction = target - Position; _Direction.Normalize();
			float _FactorAngle = Vector3.Dot( transform.right, _Direction );

			// Right or left both count, so the cone is mirrored on each side.
			return ( (_FactorAngle < -cosThreshold) || (_FactorAngle > cosThreshold) );
		}
		/// <summary>
		/// Utility to determine if the Target Object is behind this steering object.
		/// </summary>
		public bool isBehind( Vector3 target, float cosThreshold )
		{
			Vector3 _Direction = target - Position; _Direction.Normalize();

			return ( Vector3.Dot( transform.forward, _Direction ) < -cosThreshold );
		}
		
		/// <summary>
		/// Registering the same steer twice has no effect.
		/// </summary>
		public void RegisterSteer( Steer newSteer )
		{
			if (!m_Steerings.Contains(newSteer))
			{
				m_Steerings.Add( newSteer );
			}
		}
		
		/// <summary>
		/// Removing a steer also destroys it. Doing so during CollectForces or between Activate
		/// calls would shift the indices those depend on.
		/// </summary>
		public void UnregisterSteer( Steer oldSteer )
		{
			if (m_Steerings == null)
				return;
			
			m_Steerings.Remove( oldSteer );
			Destroy( oldSteer );
		}
		
		/// <summary>
		/// Adjust vector value using ignorance per axis.
		/// </summary>
		public Vector3 ApplyIgnorance( Vector3 vector ) 
		{ 
			if ( AxisXIgnore ) { vector.x = 0.0f; }
			if ( AxisYIgnore ) { vector.y = 0.0f; }
			if ( AxisZIgnore ) { vector.z = 0.0f; }
			return vector; 
		}
		
		/// <summary>
		/// Activate(false) snapshots and then clears every flag. Activate(true) without an earlier
		/// false does nothing. Two false calls in a row overwrite the snapshot with all-false
		/// values.
		/// </summary>
		public void Activate( bool b )
		{
            if ( m_Steerings != null )
            {
                if (b)
                {
                    if (m_SteersWereActive != null)
                        for (int i = 0; i < m_SteersWereActive.Length; i++ )
                        {
                            m_Steerings[i].Active = m_SteersWereActive[i];
                        }
                }
                else
                {
                    m_SteersWereActive = new bool[m_Steerings.Count];
                    for (int i = 0; i < m_SteersWereActive.Length; i++)
                    {
                        m_SteersWereActive[i] = m_Steerings[i].Active;
                        m_Steerings[i].Active = false;
                    }
                }
            }
		}		
		protected virtual Vector3 AdjustRawSteeringForce( Vector3 force )
		{
			// Apply ignored axis
			if ( m_AxisXIgnore ) { force.x = 0.0f; }
			if ( m_AxisYIgnore ) { force.y = 0.0f; }
			if ( m_AxisZIgnore ) { force.z = 0.0f; }
			
			// MaxForce 0 yields a zero force.
			return Vector3.ClampMagnitude( force, MaxForce );
		}

        public virtual Vector3 PredictFuturePosition(float predictionTime)
        {
			// Equal to p + v·t + a·t². For example, v (1,0,0), a (0,0,2) and t 2 give an offset of
			// (2,0,8). Ignorance zeroes the ignored axes of the whole world position.
			Vector3 _Result = transform.position + (Velocity + Acceleration * predictionTime) * predictionTime;
			
			// Apply ignored axis
			return ApplyIgnorance(_Result);
		}
        public virtual Vector3 PredictFuturePosition(float predictionTime, Vector3 additionnalAcceleration)
        {
			Vector3 _Result = transform.position + (Velocity + (Acceleration + additionnalAcceleration) * predictionTime) * predictionTime;

			// Apply ignored axis
			return ApplyIgnorance(_Result);
		}
		
		#endregion // Public Methods

		#region Accessors/Mutators

		/// <summary>
		/// Property defining of vehicle can move or not.
		/// </summary>
		public bool CanMove
		{
			get { return m_CanMove; }
			set { m_CanMove = value; }
		}
			
		/// <summary>
		/// Property defining the center of the Radius volume.
		/// </summary>
		public Vector3 Center
		{
			get { return m_Center; }
			set 
			{ 
				m_Center = value; 
			    RecalculateScaledValues();
			}
		}
		
		/// <summary>
		/// Property defining if a velocity for the object around its X Axis is ignored.
		/// </summary>
		public bool AxisXIgnore
		{
			get { return m_AxisXIgnore; }
			set { m_AxisXIgnore = value; }
		}

		/// <summary>
		/// Property defining if a velocity for the object around its Y Axis is ignored.
		/// </summary>
		public bool AxisYIgnore
		{
			get { return m_AxisYIgnore; }
			set { m_AxisYIgnore = value; }
		}

		/// <summary>
		/// Property defining if a velocity for the object around its Z Axis is ignored.
		/// </summary>
		public bool AxisZIgnore
		{
			get { return m_AxisZIgnore; }
			set { m_AxisZIgnore = value; }
		}
		
		/// <summary>
		/// Property defining if the vehicle can use inertia or not.
		/// </summary>
		public bool HasInertia 
		{
			get
			{
			    // A kinematic rigidbody always reports inertia, whatever the field holds.
			    if ((rigidbody != null) && (rigidbody.isKinematic))
				{
					return true;
				}
				return m_HasInertia;
			}
			set { m_HasInertia = value; }
		}
		
		/// <summary>
		/// Field: The mass of the object.
		/// Property: Setting/Getting the Mass.
		/// </summary>
		public float Mass
		{
			get
			{
				// When a rigidbody is present, its mass replaces m_InternalMass for both reading
				// and writing.
				if ( rigidbody != null )
				{
					return rigidbody.mass;
				}
				return m_InternalMass;
			}
			set
			{
				if ( rigidbody != null )
				{
					rigidbody.mass = value;
				}
				else
				{
					m_InternalMass = value;
				}
			}
		}
		
		/// <summary>
		/// Property: getter/setter of the object Max Force.
		/// </summary>
		public float MaxForce
		{	
			get { return m_MaxForce; }
			set 
			{ 
				// Negative values become 0, and 0 makes ApplySteeringForce skip movement.
				if (value < 0.0f)
				{
					value = 0.0f;				
				}
				m_MaxForce = value; 
			}
		}
		
		/// <summary>
		/// Property: getter/setter of the object Max Speed.
		/// </summary>
		public virtual float MaxSpeed
		{
			get { return m_MaxSpeed; }
			set 
			{
				if (value < 0.0f)
				{
					value = 0.0f;				
				}
				m_MaxSpeed = value;
			}
		}
		
		/// <summary>
		/// Field: The radius of the object - Should be positive - minimum value is 0.01f.
		/// </summary>
		public float Radius
		{
			get { return m_Radius; }
			set 
			{
				// The minimum radius reuses the force threshold of 0.01.
				if (value < c_MinForceThreshold)
				{
					value = c_MinForceThreshold;
				}
				m_Radius = value;
				RecalculateScaledValues();
			}
		}

		public Vector3 ScaledCenter
		{
			get { return m_ScaledCenter; }
		}

		public float ScaledRadius
		{
			get { return m_ScaledRadius; }
		}

		public Steer[] Steerings
		{
			get
			{
				if (m_Steerings != null)
				{
					// Returns a copy, so changes to the array do not reach the vehicle.
					return m_Steerings.ToArray();
				}
				else
				{
					return null;
				}
			}
		}

		public Vector3 Force
		{
			get { return m_Force; }
		}
		
		public Vector3 Acceleration
		{
			get { return m_Acceleration; }
		}

		public Vector3 Velocity 
		{ 
			get 
			{
			    // Below a speed of 0.1 this reports zero while m_Velocity is kept. For example, a
			    // velocity of (0.05,0,0) reads as zero.
			    if ( m_Velocity.sqrMagnitude <= c_MinForceThreshold )
					return Vector3.zero;
				return m_Velocity; 
			}	
		}
		
		public float Speed 
		{ 
			get { return m_Speed; }
			set
			{
				// Changes only the stored speed, not m_Velocity. The next move overwrites it.
				m_Speed = Mathf.Clamp( value, 0.0f, MaxSpeed );
			}
		}

		public Vector3 Position
		{
			get { return transform.position + m_ScaledCenter; }
		}

		public List<Vehicle>  Neighbors
		{
			get 
			{
				// The getter never returns null. After the setter assigns null, the next read
				// creates an empty list.
				if ( m_Neighbors == null )
				{
					m_Neighbors = new List<Vehicle>();
				}
				return m_Neighbors; 
			}
			set { m_Neighbors = value; }
		}

		public bool DrawForce
		{
			get { return m_DrawForce; }
			set { m_DrawForce = value; }
		}

		#endregion // Accessors/Mutators
	}
}
