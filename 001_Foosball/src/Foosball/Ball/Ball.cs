/*
 * Ball is the scene actor for the ball. On Awake it sets up its rigidbody and steering vehicle. It
 * forwards movement, shoot, pass and animation calls to its current behaviour component, and turns
 * physics contacts into game data. Entering or leaving a FoulLine trigger publishes a
 * CatchBallEvent naming the owning avatar to observers added through AddCatchBallObserver. Striker
 * collisions update the DataTable's LatestBallToucher. Each forwarding method checks the component
 * for null, then does nothing or returns a fallback. BallStats holds the configured friction and
 * the pass and shoot speed limits, filled through SetStats.
 */
namespace Foosball.Ball
{
	using System;
	
	
	using Sports.Ball;
	using Sports.Observation;
	
	using Foosball.Field;
	using Foosball.Rules;
	using Foosball.Observation;
	
	using MelvoNia.Constants;
	using Layer = MelvoNia.Constants.Layer;
	
	using JalbeVio.Steering;


	using Foosball.Avatar;

	using UnityEngine;
	
	public class Ball : ABall<Ball, IBall, IBallComponent>, IBall
	{
		#region attributes

		/// <summary>
		/// Assigned from outside through Datatable; while it is null, OnCollisionEnter skips
		/// toucher tracking.
		/// </summary>
		private DataTable				m_DataTable = null;
		
		/// <summary>
		/// A single event instance reused for every notification. Its fields are overwritten before
		/// each NotifyObserversOnEvent, so an observer that keeps a reference sees later values.
		/// </summary>
		private CatchBallObservable		m_CatchBallObject = null;
		private Vehicle					m_Vehicle = null;
		private BallVehicle				m_BallVehicle = null;

		private IAvatar					m_Holder = null;
		private IAvatar					m_LastHolder = null;

		[SerializeField]
		private BallStats				m_Stats = null;

		#endregion

		#region UnityCallback

		protected override void Awake()
		{
			base.Awake ();

			m_CatchBallObject = new CatchBallObservable();

			m_BallVehicle = this.gameObject.GetComponent<BallVehicle>();
			if(m_BallVehicle.IsValid("Ball.Vehicle"))
			{
				m_BallVehicle.Ball = this;
			}
			// Both fields refer to the same component, one typed as the base Vehicle.
			m_Vehicle = m_BallVehicle;

			// Replaces any serialized stats with a fresh object whose values stay zero until
			// SetStats runs.
			m_Stats = new BallStats();

			if(rigidbody.IsValid("Ball.Rigidbody"))
			{
				// Continuous dynamic detection keeps a fast ball from skipping through thin
				// colliders between physics steps, and interpolation smooths its rendered motion.
				rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
				rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
				rigidbody.detectCollisions = true;
			}
		}

		public override void ActorFixedUpdate ()
		{
			base.ActorFixedUpdate ();
		}

		public void OnTriggerEnter(Collider collider)
		{
			if(collider.gameObject.layer == (int)Layer.ELayer.FoulLine)
			{
				// The trigger may sit on a child of the avatar, so FindAvatar walks up the
				// hierarchy to find it.
				IAvatar avatar = FindAvatar(collider.gameObject);

				if(avatar != null)
				{
					CatchBallEvent eventData = m_CatchBallObject.Event;
					eventData.Avatar = avatar;
					eventData.Value = CatchBallEvent.EValue.EnterInTrigger;
					m_CatchBallObject.NotifyObserversOnEvent();
				}
			}
		}
		
		public void OnTriggerExit(Collider collider)
		{
			if(collider.gameObject.layer == (int)Layer.ELayer.FoulLine)
			{
				IAvatar avatar = FindAvatar(collider.gameObject);

				if(avatar != null)
				{
					CatchBallEvent eventData = m_CatchBallObject.Event;
					eventData.Avatar = avatar;
					eventData.Value = CatchBallEvent.EValue.ExitFromTrigger;
					m_CatchBallObject.NotifyObserversOnEvent();
				}
			}
		}

		protected void OnCollisionEnter(Collision collisionInfo)
		{ 
			// Any collision first releases a position lock set by BlockToPosition.
			UnblockBallPosition();
			if(m_DataTable != null)
			{
				switch (collisionInfo.collider.gameObject.layer)
				{
					case (int)Layer.ELayer.SmallStriker:
					case (int)Layer.ELayer.MediumStriker:
					case (int)Layer.ELayer.BigStriker:
						Transform smallStrikerTransform = collisionInfo.collider.transform;
						// A linear search comparing the struck collider's own transform with each
						// avatar's Transform. Only an exact match counts, and the first match
						// becomes the latest toucher.
						for (int i = 0; i < m_DataTable.Avatars.Length; ++i)
						{
							if (smallStrikerTransform == m_DataTable.Avatars[i].Transform)
							{
							m_DataTable.LatestBallToucher = m_DataTable.Avatars[i];	
								break;
							}
						}
						break;
					default:
						break;
				}
				
				// Marks the shared event as Bounced; no notification is sent at this point.
				CatchBallEvent eventData = m_CatchBallObject.Event;
				eventData.Value = CatchBallEvent.EValue.Bounced;
			}
		}	

		protected void OnCollisionStay (Collision collisionInfo)
		{
			Transform transformTouched = collisionInfo.collider.transform;
			// Climbs while the parent is tagged Field, ending at the top of an unbroken chain of
			// Field-tagged parents. For example, a wall whose parent and grandparent are both
			// tagged Field resolves to the grandparent.
			while( transformTouched.parent != null &&  transformTouched.parent.tag == "Field")
			{
				transformTouched = transformTouched.parent;	
			}
			
			Foosball.Field.Field field = transformTouched.GetComponent<Foosball.Field.Field>();
			
			if( field != null )
			{
				if( BallComponent != null )
				{
					BallComponent.ResetCollisionInfo(collisionInfo);
				}
			}
		}

		#endregion
		
		#region public method
		
		public void Idle ()
		{
			if( BallComponent != null )
			{
				BallComponent.Idle();
			}
		}
		
		public void Move(Vector3 direction)
		{
			if( BallComponent != null )
			{
				BallComponent.Move(direction);
			}
		}
		
		public void PrepareShoot( float gaugePercent )
		{
			if( BallComponent != null )
			{
				BallComponent.PrepareShoot(gaugePercent);
			}
		}
		
		public void Shoot()
		{
			if( BallComponent != null )
			{
				BallComponent.Shoot();
			}
		}
		
		public void GiveShootSpeed( Vector3 direction, ref float time, float power, Game.EShootType shootType )
		{
			if( BallComponent	!= null )
			{
				BallComponent.GiveShootSpeed(direction, ref time, power, shootType);
			}
		}

		public Vector3 PrecomputeShootSpeed( Vector3 direction, ref float time, float power, Game.EShootType shootType )
		{
			if( BallComponent	!= null )
			{
				return BallComponent.PrecomputeShootSpeed(direction, ref time, power, shootType);
			}
			return direction;
		}
		
		public void BlockToPosition(Vector3 target)
		{
			if( BallComponent != null )
			{
				BallComponent.BlockToPosition(target);
			}
		}

		public void UnblockBallPosition()
		{
			if( BallComponent != null )
			{
				BallComponent.UnblockBallPosition();
			}
		}
		
		public void Pass()
		{
			if( BallComponent != null )
			{
				BallComponent.Pass();
			}
		}
		
		public void GivePassSpeed( Vector3 direction, Vector3 ballDestination, ref float time, float power, Game.EPassType passType )
		{
			if( BallComponent	!= null )
			{
				BallComponent.GivePassSpeed(direction, ballDestination, ref time, power, passType);
			}
		}

		public Vector3 PrecomputePassSpeed( Vector3 direction, Vector3 ballDestination, ref float time, float power, Game.EPassType passType )
		{
			if( BallComponent != null)
			{
				return BallComponent.PrecomputePassSpeed(direction, ballDestination, ref time, power, passType);
			}
			return direction;
		}
		
		public void Dribble()
		{
			if( BallComponent	!= null )
			{
				BallComponent.Dribble();
			}
		}
		
		public void Teleport (Vector3 position)
		{
			if( BallComponent	!= null )
			{
				BallComponent.Teleport(position);
			}
		}

		public void ResyncAnimation(float animationTime, Vector3 animationDeltaSpeed)
		{
			if( BallComponent != null )
			{
				BallComponent.ResyncAnimation(animationTime, animationDeltaSpeed);
			}
		}
		
		public void FreeMove()
		{
			if( BallComponent != null )
			{
				BallComponent.ComputeFreeMove();
			}
		}
		
		public void TookMove(Transform inTransform, float animationTime)
		{
			if( BallComponent != null )
			{
				BallComponent.ComputeTookMove(inTransform, animationTime);
			}
		}

		/// <summary>
		/// With no component, the rigidbody is zeroed directly, but only when it is non-kinematic,
		/// since physics does not drive a kinematic body's velocity.
		/// </summary>
		public void ResetSpeed()
		{
			if (BallComponent != null)
			{
				BallComponent.ResetSpeed();
			}
			else if (rigidbody.isKinematic == false)
			{
				rigidbody.velocity = new Vector3(0,0,0);
			}
		}

		public bool IsFree()
		{
			if(BallComponent != null)
			{
				return BallComponent.IsFree();
			}
			return true;
		}
		
		public void SetStats (MelvoNia.Config.ConfigBalls.SBallDatas ballDatas)
		{
			m_Stats.SetDatas(ballDatas);
		}
		
		public void AddCatchBallObserver( IObjectObserver<CatchBallEvent> observer )
		{
			m_CatchBallObject.AddObserver(observer);
		}

		private IAvatar FindAvatar(GameObject obj)
		{
			IAvatar avatar = null;
			// Starts at the object itself and stops at the first transform that carries an Avatar
			// component. Returns null if the root is passed without finding one.
			for(Transform parent = obj.transform ; avatar == null && parent != null ; parent = parent.parent)
				avatar = parent.GetComponent<Avatar>();
			return avatar;
		}
		#endregion
		
		#region properties

		private IBallComponent BallComponent
		{
			get { return InternalBehaviourComponentTyped; }
		}

		public new Rigidbody RigidBody
		{
			get { return rigidbody; }
		}

		public Vehicle Vehicle
		{
			get{ return m_Vehicle; }
		}
		public BallVehicle BallVehicle
		{
			get{ return m_BallVehicle; }
		}
		
		public BallStats Statistics
		{
			get{ return m_Stats; }
		}

		public DataTable Datatable
		{
			get { return m_DataTable; }
			set { m_DataTable = value; }
		}

		public IAvatar Holder
		{
			get { return m_Holder; }
			// Every assignment shifts the previous holder into LastHolder, even when the new value
			// is the same avatar or null. For example, assigning A and then null leaves Holder
			// null and LastHolder A.
			set
			{
				m_LastHolder = m_Holder;
				m_Holder = value;
			}
		}

		public IAvatar LastHolder
		{
			get { return m_LastHolder; }
		}

		/// <summary>
		/// Read from BallVehicle rather than from the rigidbody.
		/// </summary>
		public override Vector3 Velocity
		{
			get { return m_BallVehicle.Velocity; }
		}

		/// <summary>
		/// An explicit implementation, reachable only through an IBall reference, that forwards to
		/// the inherited SetLayer.
		/// </summary>
		void IBall.SetLayer (Layer.ELayer layer, int frameCount)
		{
			SetLayer(layer, frameCount);
		}

		#endregion
	}

	/// <summary>
	/// Serializable so the [SerializeField] values can be shown and saved in the inspector.
	/// </summary>
	[Serializable()]
	public class BallStats
	{
		#region attributes

		[SerializeField]
		private float	m_Friction			= 0f;
		
		[SerializeField]
		private float	m_MinPassSpeed		= 0f;
		[SerializeField]
		private float	m_MaxPassSpeed		= 0f;
		
		[SerializeField]
		private float	m_MinShootSpeed		= 0f;
		[SerializeField]
		private float	m_MaxShootSpeed		= 0f;

		#endregion
		#region setter
		
		/// <summary>
		/// Overwrites all five values from the given config entry.
		/// </summary>
		public void SetDatas (MelvoNia.Config.ConfigBalls.SBallDatas datas)
		{
			this.m_Friction			= datas.Friction;
			this.m_MinPassSpeed		= datas.MinPassSpeed;
			this.m_MaxPassSpeed		= datas.MaxPassSpeed;
			this.m_MinShootSpeed	= datas.MinShootSpeed;
			this.m_MaxShootSpeed	= datas.MaxShootSpeed;
		}
		
		#endregion
		
		#region properties
		
		public float Friction
		{
			get {return m_Friction;}
			set {m_Friction = value;}
		}

		public float MinPassSpeed
		{
			get {return m_MinPassSpeed;}
			set {m_MinPassSpeed = value;}
		}

		public float MaxPassSpeed
		{
			get {return m_MaxPassSpeed;}
			set {m_MaxPassSpeed = value;}
		}

		public float MinShootSpeed
		{
			get {return m_MinShootSpeed;}
			set {m_MinShootSpeed = value;}
		}

		public float MaxShootSpeed
		{
			get {return m_MaxShootSpeed;}
			set {m_MaxShootSpeed = value;}
		}

		#endregion
	}
}
