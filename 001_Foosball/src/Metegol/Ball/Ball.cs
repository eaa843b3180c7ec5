/*
 * Ball actor that forwards each gameplay action to its current behaviour component, falling back
 * to simple defaults when there is none. Trigger contacts with avatar action spheres are broadcast
 * to observers through one CatchBallObservable. Collisions with avatar layers record the latest
 * toucher in the DataTable. Awake wires the BallVehicle and sets up the rigidbody; SetStats later
 * fills the stats from configuration, and the Holder setter keeps a one-step holder history.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Steering;
using Sports.Ball;
using MelvoNia.Constants.Layer;
using Metegol.Avatar;
using static MelvoNia.Constants.Game;
using Metegol.Observation;
using Sports.Observation;

using MelvoNia.Config;

using ABallBase = Sports.Ball.ABall<Metegol.Ball.Ball, Metegol.Ball.IBall, Metegol.Ball.IBallComponent>;

namespace Metegol.Ball
{
	public class Ball : ABallBase, IBall
	{
		/// <summary>
		/// Set from outside through Datatable. Last-toucher tracking in OnCollisionEnter runs only
		/// when this is non-null.
		/// </summary>
		private DataTable m_DataTable = null;
		
		/// <summary>
		/// A single observable with one reused event object. Its fields are overwritten before each
		/// notification, so observers must read them during the callback.
		/// </summary>
		private CatchBallObservable m_CatchBallObject = null;
		
		private Vehicle m_Vehicle = null;
		private BallVehicle m_BallVehicle = null;
		private IAvatar m_Holder = null;
		private IAvatar m_LastHolder = null;

		[SerializeField]
		private BallStats m_Stats = null;

		protected override void Awake ()
		{
			base.Awake();
			
			this.m_CatchBallObject = new CatchBallObservable();
			
			this.m_BallVehicle = base.gameObject.GetComponent<BallVehicle>();
			if (m_BallVehicle.IsValid("Ball.Vehicle"))
			{
				this.m_BallVehicle.Ball = this;
			}
			// Assigned even when no BallVehicle was found, in which case Vehicle is null.
			this.m_Vehicle = this.m_BallVehicle;
			
			// A fresh BallStats replaces any serialized instance here; its values come from
			// SetStats.
			this.m_Stats = new BallStats();
			if (base.rigidbody.IsValid("Ball.Rigidbody"))
			{
				// Continuous detection and interpolation reduce tunnelling through thin colliders
				// and visible stutter between physics steps for a fast ball.
				base.rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
				base.rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
				base.rigidbody.detectCollisions = true;
			}
		}

		public override void ActorFixedUpdate()
		{
			base.ActorFixedUpdate();
		}

		public void OnTriggerEnter(Collider collider)
		{
			// Only colliders on the action-sphere layer count. The avatar is found by climbing
			// from the collider's object up through its parents.
			if (collider.gameObject.layer == (int)ELayer.eActionSphere)
			{
				IAvatar avatar = this.FindAvatar(collider.gameObject);
				if (avatar != null)
				{
					CatchBallEvent e = this.m_CatchBallObject.Event;
					e.Avatar = avatar;
					e.Value = CatchBallEvent.EValue.EnterInTrigger;
					this.m_CatchBallObject.NotifyObserversOnEvent();
				}
			}
		}

		public void OnTriggerExit(Collider collider)
		{
			if (collider.gameObject.layer == (int)ELayer.eActionSphere)
			{
				IAvatar avatar = this.FindAvatar(collider.gameObject);
				if (avatar != null)
				{
					CatchBallEvent e = this.m_CatchBallObject.Event;
					e.Avatar = avatar;
					e.Value = CatchBallEvent.EValue.ExitFromTrigger;
					this.m_CatchBallObject.NotifyObserversOnEvent();
				}
			}
		}

		protected void OnCollisionEnter(Collision collisionInfo)
		{
			// Any collision first releases a position block set by BlockToPosition.
			this.UnblockBallPosition();
			if(this.m_DataTable != null)
			{
				int layer = collisionInfo.collider.gameObject.layer;
				// Only the avatar layers update the last toucher. A match requires the collider's
				// own transform to be an avatar's Transform, and the loop stops at the first
				// match.
				if( layer == (int)ELayer.eDefenseAvatar || layer == (int)ELayer.eMiddleAvatar || layer == (int)ELayer.eOffenseAvatar)
				{
					int i;
					Transform colliderTransform = collisionInfo.collider.transform;
					IAvatar[] avatars = this.m_DataTable.Avatars;
					for (i = 0; i < avatars.Length; i++)
					{
						if (colliderTransform == avatars[i].Transform)
						{
							this.m_DataTable.LatestBallToucher = avatars[i];
							break;
						}
					}
				}
				
				// Only the event value is changed to Bounced; no observer is notified from here.
				CatchBallEvent e = this.m_CatchBallObject.Event;
				e.Value = CatchBallEvent.EValue.Bounced;
			}
		}

		protected void OnCollisionStay(Collision collisionInfo)
		{
			Transform temporaryCollider = collisionInfo.collider.transform;
			// Climbs through consecutive parents tagged Field. For example, a collider whose
			// parent and grandparent are both tagged Field ends on the grandparent, and the Field
			// component check then runs on that object.
			while ((temporaryCollider.parent != null) && (temporaryCollider.parent.tag == "Field"))
			{
				temporaryCollider = temporaryCollider.parent;
			}
			
			if ((temporaryCollider.GetComponent<Metegol.Field.Field>() != null) && 
				(this.BallComponent != null))
			{
				this.BallComponent.ResetCollisionInfo(collisionInfo);
			}
		}
		
		// Fonctions ==============================================================================
		
		public void Idle()
		{
			// This and each action below forward to the current behaviour component and do nothing
			// when there is none.
			if (this.BallComponent != null)
			{
				this.BallComponent.Idle();
			}
		}

		public void Move(Vector3 direction)
		{
			if (this.BallComponent != null)
			{
				this.BallComponent.Move(direction);
			}
		}
		
		public void PrepareShoot(float gaugePercent)
		{
			if (this.BallComponent != null)
			{
				this.BallComponent.PrepareShoot(gaugePercent);
			}
		}
		
		public void Shoot()
		{
			if (this.BallComponent != null)
			{
				this.BallComponent.Shoot();
			}
		}
		
		public void GiveShootSpeed(Vector3 direction, ref float time, float power, EShootType shootType)
		{
			if (this.BallComponent != null)
			{
				this.BallComponent.GiveShootSpeed(direction, ref time, power, shootType);
			}
		}
		
		public Vector3 PrecomputeShootSpeed(Vector3 direction, ref float time, float power, EShootType shootType)
		{
			if (this.BallComponent != null)
			{
				return this.BallComponent.PrecomputeShootSpeed(direction, ref time, power, shootType);
			}
			// Without a component, the input direction is returned unchanged as the speed,
			// matching the component base default.
			return direction;
		}

		public void BlockToPosition(Vector3 target)
		{
			if (this.BallComponent != null)
			{
				this.BallComponent.BlockToPosition(target);
			}
		}
		
		public void UnblockBallPosition()
		{
			if (this.BallComponent != null)
			{
				this.BallComponent.UnblockBallPosition();
			}
		}
		
		public void Pass()
		{
			if (this.BallComponent != null)
			{
				this.BallComponent.Pass();
			}
		}
		
		public void GivePassSpeed(Vector3 direction, Vector3 ballDestination, ref float time, float power, EPassType passType)
		{
			if (this.BallComponent != null)
			{
				this.BallComponent.GivePassSpeed(direction, ballDestination, ref time, power, passType);
			}
		}
		
		public Vector3 PrecomputePassSpeed(Vector3 direction, Vector3 ballDestination, ref float time, float power, EPassType passType)
		{
			if (this.BallComponent != null)
			{
				return this.BallComponent.PrecomputePassSpeed(direction, ballDestination, ref time, power, passType);
			}
			return direction;
		}

		public void Dribble()
		{
			if (this.BallComponent != null)
			{
				this.BallComponent.Dribble();
			}
		}
		
		public void Teleport(Vector3 position)
		{
			if (this.BallComponent != null)
			{
				this.BallComponent.Teleport(position);
			}
		}
		
		public void ResyncAnimation(float animationTime, Vector3 animationDeltaSpeed)
		{
			if (this.BallComponent != null)
			{
				this.BallComponent.ResyncAnimation(animationTime, animationDeltaSpeed);
			}
		}
		
		public void FreeMove()
		{
			if (this.BallComponent != null)
			{
				this.BallComponent.ComputeFreeMove();
			}
		}
		
		public void TookMove(Transform inTransform, float animationTime)
		{
			if (this.BallComponent != null)
			{
				this.BallComponent.ComputeTookMove(inTransform, animationTime);
			}
		}
		
		public void ResetSpeed()
		{
			if (this.BallComponent != null)
			{
				this.BallComponent.ResetSpeed();
			}
			else
			{
				// Without a component, the rigidbody is stopped directly, except when it is
				// kinematic, in which case its velocity is left alone.
				if (!this.rigidbody.isKinematic)
				{
					this.rigidbody.velocity = new Vector3(0.0f, 0.0f, 0.0f);
				}
			}
		}
		
		public bool IsFree()
		{
			if (this.BallComponent  != null)
			{
				return this.BallComponent.IsFree();
			}
			// With no component, the ball always counts as free.
			return true;
		}
		
		public void SetStats(ConfigBalls.SBallDatas ballDatas)
		{
			this.m_Stats.SetDatas(ballDatas);
		}
		
		public void AddCatchBallObserver(IObjectObserver<CatchBallEvent> observer)
		{
			this.m_CatchBallObject.AddObserver(observer);
		}
		
		private IAvatar FindAvatar(GameObject obj)
		{
			// Returns the Avatar on the object itself or on its nearest ancestor, or null when the
			// chain has none.
			Transform current = obj.transform;
			IAvatar avatar = null;
			while ((avatar == null) && (current != null))
			{
				avatar = current.GetComponent<Metegol.Avatar.Avatar>();
				current = current.parent;
			}
			return avatar;
		}

		// ACCESSEURS ==============================================================================
		private IBallComponent BallComponent
		{
			// May be null, which is why every forwarding method checks it before calling it.
			get { return this.InternalBehaviourComponentTyped; }
		}
		
		public Rigidbody RigidBody
		{
			get { return this.rigidbody; }
		}
		
		public Vehicle Vehicle
		{
			get { return this.m_Vehicle; }
		}
		
		public BallVehicle BallVehicle
		{
			get { return this.m_BallVehicle; }
		}
		
		public BallStats Statistics
		{
			get { return this.m_Stats; }
		}
		
		public DataTable Datatable
		{
			get { return this.m_DataTable;  }
			set { this.m_DataTable = value; }
		}
		
		public IAvatar Holder
		{
			get { return this.m_Holder;  }
			set
			{
				// Each assignment moves the previous holder into LastHolder. For example, setting
				// Holder to A and then to B leaves LastHolder as A; assigning the same avatar
				// twice makes both equal.
				this.m_LastHolder = this.m_Holder;
				this.m_Holder = value;
			}
		}
		
		public IAvatar LastHolder
		{
			get { return this.m_LastHolder;  }
		}
		
		public override Vector3 Velocity
		{
			// Velocity is taken from the steering vehicle, read through the Vehicle type, not from
			// the rigidbody.
			get { return ((Vehicle)this.m_BallVehicle).Velocity; }
		}

		void IBall.SetLayer(ELayer layer, int frameCount)
		{
			// Explicit IBall implementation that forwards to the base class SetLayer.
			this.SetLayer(layer, frameCount);
		}
	}
	
	/// <summary>
	/// Tuning values for friction and for the pass and shoot speed ranges, exposed through
	/// Ball.Statistics and filled from ball configuration by SetDatas.
	/// </summary>
	[System.Serializable]
	public class BallStats
	{
		// Friction
		[SerializeField]
		private float m_Friction = 0;
		// Shooting
		[SerializeField]
		private float m_MinPassSpeed = 0;
		[SerializeField]
		private float m_MaxPassSpeed = 0;
		[SerializeField]
		private float m_MinShootSpeed = 0;
		[SerializeField]
		private float m_MaxShootSpeed = 0;

		/// <summary>
		/// Copies all five values from the configuration entry, overwriting any values set through
		/// the properties.
		/// </summary>
		public void SetDatas(ConfigBalls.SBallDatas datas)
		{
			this.m_Friction = datas.Friction;
			this.m_MinPassSpeed = datas.MinPassSpeed;
			this.m_MaxPassSpeed = datas.MaxPassSpeed;
			this.m_MinShootSpeed = datas.MinShootSpeed;
			this.m_MaxShootSpeed = datas.MaxShootSpeed;
		}

#region Accessor
		public float Friction
		{
			get { return m_Friction; }
			set { m_Friction = value; }
		}
		
		public float MinPassSpeed
		{
			get { return m_MinPassSpeed; }
			set { m_MinPassSpeed = value; }
		}
		
		public float MaxPassSpeed
		{
			get { return m_MaxPassSpeed; }
			set { m_MaxPassSpeed = value; }
		}
		
		public float MinShootSpeed
		{
			get { return m_MinShootSpeed; }
			set { m_MinShootSpeed = value; }
		}
		
		public float MaxShootSpeed
		{
			get { return m_MaxShootSpeed; }
			set { m_MaxShootSpeed = value; }
		}
#endregion
	}
}
