/*
 * Scene ball actor that forwards each movement and pass command to its behaviour component, giving
 * a no-op or a default answer when none is attached. Awake links the sibling BallVehicle back to
 * the ball and sets up the rigidbody. Trigger enter and exit on the ball-trigger layer find the
 * avatar above the collider and notify catch-ball observers. Collisions on player layers record
 * the latest toucher in the data table, and Holder keeps the previous holder on each set.
 */
using MelvoNia.Constants;
using static MelvoNia.Constants.Game;
using Layer = MelvoNia.Constants.Layer;
using PassToTen.Observation;
using PassToTen.Avatar;

using UnityEngine;
using Sports.Field;
using Sports.Ball;
using Sports.Game;
using Sports.Observation;
using Sports.Actor;

using JalbeVio;
using Logger = JalbeVio.Logger;

namespace PassToTen.Ball
{
	/// <summary>
	/// Defines the Ball object, present on Scene
	/// </summary>
	public class Ball :
		ABall<Ball, IBall, IBallComponent>,
		IBall
	{
		// All Datatable containing all Entity
		private DataTable m_DataTable = null;

		// Structure Containing event's info about CatchBall
		private CatchBallObservable m_CatchBallObject = null;

		/*********************/
		// Initialization
		/*********************/
		private JalbeVio.Steering.Vehicle m_Vehicle;
		/// <summary>
		/// Same object as m_Vehicle, kept as the concrete type so Ball-specific members stay
		/// reachable and Velocity can read from it.
		/// </summary>
		private BallVehicle m_BallVehicle;
		private IAvatar m_Holder;
		/// <summary>
		/// Updated only by the Holder setter, which copies the outgoing holder here. Setting the
		/// same holder twice makes both fields equal.
		/// </summary>
		private IAvatar m_LastHolder;
		[SerializeField]
		private BallStats m_Stats = null;


		/*********************/
		// Constructor
		/*********************/
		public Ball()
		{


		}

		/*********************/
		// Initialize Values
		/*********************/
		protected override void Awake()
		{
			base.Awake();
			// AddCatchBallObserver must not be called before Awake, because the observable it adds
			// to is created here.
			m_CatchBallObject = new CatchBallObservable();

			// Vehicle
			m_BallVehicle = gameObject.GetComponent<BallVehicle>();
			if (m_BallVehicle.IsValid("Ball.Vehicle"))
			{
				m_BallVehicle.Ball = this;
			}
			m_Vehicle = m_BallVehicle;

			// Statistics
			m_Stats = new BallStats();

			if (rigidbody.IsValid("Ball.Rigidbody"))
			{
				// Continuous dynamic detection keeps a fast pass from passing through thin
				// colliders between physics steps, and interpolation smooths the rendered motion
				// between those steps.
				rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
				rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
				rigidbody.detectCollisions = true;
			}
		}

		public override void ActorFixedUpdate()
		{
			base.ActorFixedUpdate();
		}

		/// <summary>
		/// On the ball envolved into a trigger.
		/// </summary>
		/// <param name="collider">Collider.</param>
		public void OnTriggerEnter(Collider collider)
		{
			// Only colliders on the BallTrigger layer count. The avatar is then found by walking
			// up from the trigger object, so the trigger can sit on any child of the avatar.
			if (collider.gameObject.layer == (int) Layer.ELayer.BallTrigger)
			{
				// We find the avatar.
				IAvatar avatarTriggeringBall = FindAvatar(collider.gameObject);

				// If this avatar is found.
				if (avatarTriggeringBall != null)
				{
					CatchBallEvent nextEvent = m_CatchBallObject.Event;
					nextEvent.Avatar = avatarTriggeringBall;
					nextEvent.Value = CatchBallEvent.EValue.EnterInTrigger;
					m_CatchBallObject.NotifyObserversOnEvent();
				}
			}
		}

		/// <summary>
		/// On the ball exiting from a trigger.
		/// </summary>
		/// <param name="collider">Collider.</param>
		public void OnTriggerExit(Collider collider)
		{
			// Mirrors OnTriggerEnter with ExitFromTrigger, so observers get a matching exit for
			// each avatar trigger the ball leaves.
			if (collider.gameObject.layer == (int) Layer.ELayer.BallTrigger)
			{
				// We find the avatar.
				IAvatar avatarTriggeringBall = FindAvatar(collider.gameObject);

				// If this avatar is found.
				if (avatarTriggeringBall != null)
				{
					CatchBallEvent nextEvent = m_CatchBallObject.Event;
					nextEvent.Avatar = avatarTriggeringBall;
					nextEvent.Value = CatchBallEvent.EValue.ExitFromTrigger;
					m_CatchBallObject.NotifyObserversOnEvent();
				}
			}
		}

		/// <summary>
		/// Called when the ball collides against a RigidBody object.
		/// </summary>
		/// <param name="collisionInfo">Collision info.</param>
		protected void OnCollisionEnter(Collision collisionInfo)
		{
			// Nothing is recorded until Datatable is assigned; collisions before that are ignored.
			if (m_DataTable != null)
			{
				int layer = collisionInfo.collider.gameObject.layer;
				// Collision with the player.
				if (layer == (int)Layer.ELayer.Player1InTackle
					|| layer == (int)Layer.ELayer.Player1
					|| layer == (int)Layer.ELayer.Player2
					|| layer == (int)Layer.ELayer.Player2InTackle)
				{
					Transform parentTransform = collisionInfo.collider.transform;
					for (int i = 0; i < m_DataTable.Avatars.Length; i++)
					{
						// Compares the hit collider's own transform with each avatar's transform,
						// so only a collider placed directly on the avatar object matches. A
						// collider on a child leaves LatestBallToucher unchanged.
						if (parentTransform == m_DataTable.Avatars[i].Transform)
						{
							m_DataTable.LatestBallToucher = m_DataTable.Avatars[i];
							break;
						}
					}
				}
				CatchBallEvent nextEvent = m_CatchBallObject.Event;
				nextEvent.Value = CatchBallEvent.EValue.Bounced;
			}
		}

		protected void OnCollisionStay(Collision collisionInfo)
		{
			Transform parentTransform = collisionInfo.collider.transform;

			// Climbs through parents tagged Field, so a hit on a nested field part resolves to the
			// highest unbroken Field-tagged ancestor, where the Field component is looked for.
			while (parentTransform.parent != null
				&& parentTransform.parent.tag == "Field")
			{
				parentTransform = parentTransform.parent;
			}
			if (parentTransform.GetComponent<Field.Field>() != null
				&& BallComponent != null)
			{
				BallComponent.ResetCollisionInfo(collisionInfo);
			}
		}


		/**************************/
		// Component forward
		/**************************/
		public void Idle()
		{
			if (BallComponent != null)
			{
				BallComponent.Idle();
			}
		}

		public void Move(Vector3 direction)
		{
			if (BallComponent != null)
			{
				BallComponent.Move(direction);
			}
		}

		public void Pass()
		{
			if (BallComponent != null)
			{
				BallComponent.Pass();
			}
		}

		public void GivePassSpeed(Vector3 direction,
									Vector3 ballDestination,
									ref float time,
									float power,
									EPassType passType)
		{
			if (BallComponent != null)
			{
				BallComponent.GivePassSpeed(direction, ballDestination, ref time, power, passType);
			}
		}

		public Vector3 PrecomputePassSpeed(Vector3 direction,
									Vector3 ballDestination,
									ref float time,
									float power,
									EPassType passType)
		{
			if (BallComponent != null)
			{
				return (BallComponent.PrecomputePassSpeed(direction, ballDestination, ref time, power, passType));
			}
			// Without a component the input direction is returned unchanged, and time keeps the
			// value passed in.
			return (direction);
		}

		public void Dribble()
		{
			if (BallComponent != null)
			{
				BallComponent.Dribble();
			}
		}

		public void Teleport(Vector3 position)
		{
			if (BallComponent != null)
			{
				BallComponent.Teleport(position);
			}
		}

		public void ResyncAnimation(float animationTime, Vector3 animationDeltaSpeed)
		{
			if (BallComponent != null)
			{
				BallComponent.ResyncAnimation(animationTime, animationDeltaSpeed);
			}
		}

		public void FreeMove()
		{
			if (BallComponent != null)
			{
				BallComponent.ComputeFreeMove();
			}
		}

		public void TookMove(Transform inTransform, float animationTime)
		{
			if (BallComponent != null)
			{
				BallComponent.ComputeTookMove(inTransform, animationTime);
			}
		}

		public void ResetSpeed()
		{
			if (BallComponent != null)
			{
				BallComponent.ResetSpeed();
			}
			else if (rigidbody.isKinematic == false)
			{
				rigidbody.velocity = new Vector3(0, 0, 0);
			}
		}

		public bool IsFree()
		{
			if (BallComponent != null)
			{
				return BallComponent.IsFree();
			}
			else
			{
				// A ball with no component counts as free.
				return true;
			}
		}

		public void SetStats(MelvoNia.Config.ConfigBalls.SBallDatas ballDatas)
		{
			m_Stats.SetDatas(ballDatas);
		}

		/// <summary>
		/// Adds the catch ball observer to manage the observer's events.
		/// </summary>
		/// <param name="observer">Observer.</param>
		public void AddCatchBallObserver(IObjectObserver<Observation.CatchBallEvent> observer)
		{
			m_CatchBallObject.AddObserver(observer);
		}

		private IAvatar FindAvatar(GameObject obj)
		{
			IAvatar avatar = null;
			Transform parent = obj.transform;
			// Walks from the object up through its parents and stops at the first Avatar found. It
			// returns null once it passes the root without finding one.
			while (avatar == null && parent != null)
			{
				avatar = parent.GetComponent<Avatar.Avatar>();
				parent = parent.parent;
			}
			return (avatar);
		}


		/// <summary>
		/// Gets the ball component as a instance of IBallComponent type
		/// </summary>
		/// <value>The Ball Component</value>
		private IBallComponent BallComponent
		{
			get
			{
				return (InternalBehaviourComponentTyped);
			}
		}


		public Rigidbody RigidBody
		{
			get
			{
				return (rigidbody);
			}
		}

		public JalbeVio.Steering.Vehicle Vehicle
		{
			get
			{
				return m_Vehicle;
			}
		}

		public BallVehicle BallVehicle
		{
			get
			{
				return m_BallVehicle;
			}
		}

		public BallStats Statistics
		{
			get
			{
				return m_Stats;
			}
		}

		public DataTable Datatable
		{
			get
			{
				return m_DataTable;
			}
			set
			{
				m_DataTable = value;
			}
		}

		public IAvatar Holder
		{
			get
			{
				return m_Holder;
			}
			set
			{
				// Example: Holder A set to B leaves Holder B and LastHolder A; setting null next
				// gives Holder null and LastHolder B.
				m_LastHolder = m_Holder;
				m_Holder = value;
			}
		}

		public IAvatar LastHolder
		{
			get
			{
				return m_LastHolder;
			}
		}

		public override Vector3 Velocity
		{
			get
			{
				// Velocity comes from the steering vehicle, not from the rigidbody.
				return ((JalbeVio.Steering.Vehicle)m_BallVehicle).Velocity;
			}
		}

		void IBall.SetLayer(Layer.ELayer layer, int frameCount)
		{
			SetLayer(layer, frameCount);
		}
	}
}
