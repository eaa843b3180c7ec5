/*
 * Maintains the owning Vehicle's Neighbors list. A trigger reports colliders entering and leaving
 * through OnEnterTriggable and OnExitTriggable. An entering collider on a layer in m_LayerMask
 * that carries a Vehicle is added once, and an exiting one removes every neighbor that owns that
 * collider. When CheckInside is set, Update also prunes neighbors beyond the radius. Changing the
 * radius, the center or the override collider rebuilds the trigger.
 */
using UnityEngine;
using System.Collections.Generic;
using JalbeVio;
using JalbeVio.Physics;
using System;

namespace JalbeVio.Steering.Radars
{
	/// <summary>
	/// Classe de radar permettant de detecter les entitees aux alentours du persobnages
	/// </summary>
	[AddComponentMenu("FenmetraTools/Steering/Radar")]
	public class Radar : IxteFen, ITriggable
	{
		/// <summary>
		/// These setters call ConfigureTrigger only when the value actually changes.
		/// </summary>
		public float SqrTriggerRadius
		{
			get{ return m_SqrTriggerRadius; }
			set
			{
				if (m_SqrTriggerRadius != value)
				{
					m_SqrTriggerRadius = value;
					ConfigureTrigger();
				}
			}
		}

		public Vector3 TriggerCenter
		{
			get{ return m_TriggerCenter; }
			set
			{ 
				if (m_TriggerCenter != value)
				{
					m_TriggerCenter = value;
					ConfigureTrigger();
				}
			}
		}

		public Collider OverrideTrigger
		{
			get{ return m_OverrideTrigger; }
			set
			{ 
				if (m_OverrideTrigger != value)
				{
					m_OverrideTrigger = value;
					ConfigureTrigger();
				}
			}
		}

		public LayerMask LayerMask
		{
			get{ return m_LayerMask; }
			set{ m_LayerMask = value; }
		}

		protected bool CheckInside
		{
			get{ return m_CheckInside; }
			set{ m_CheckInside = value; }
		}

		[SerializeField] protected Vector3 m_TriggerCenter = Vector3.zero;
		/// <summary>
		/// The radius is stored squared, so the default of 4 gives a collider radius of 2.
		/// </summary>
		[SerializeField] protected float m_SqrTriggerRadius = 4.0f;
		/// <summary>
		/// int.MaxValue sets the bits for layers 0 to 30, leaving only layer 31 out.
		/// </summary>
		[SerializeField] protected LayerMask m_LayerMask = int.MaxValue;
		[SerializeField] protected bool m_CheckInside = false;

		[SerializeField] protected Collider m_OverrideTrigger;
		protected SphereCollider m_SphereCollider;

		protected override void Start ()
		{
			base.Start();
			ConfigureTrigger();
		}

		protected override void Update()
		{
			base.Update();
			if (m_CheckInside)
			{
				CheckNeighboors();
			}
		}


		/// <summary>
		/// Appele quand un collider entre dans le radar
		/// </summary>
		public virtual void OnEnterTriggable(Collider other)
		{
			// Tests the bit for the collider's layer; for example, layer 8 checks mask bit 256.
			if (((1 << other.gameObject.layer) & m_LayerMask.value) != 0)
			{
				// The Vehicle may sit on the collider's object or on any of its children.
				Vehicle otherEntity = other.GetComponentInChildren<Vehicle>();
				if (otherEntity != null)
				{
					AddNeighboor(otherEntity);
				}
			}
		}

		/// <summary>
		/// Exits are matched by collider rather than by Vehicle lookup.
		/// </summary>
		public virtual void OnExitTriggable(Collider other)
		{
			if (((1 << other.gameObject.layer) & m_LayerMask.value) != 0)
			{
				RemoveNeighboor(other);
			}
		}


		/// <summary>
		/// Configure le radar en fonction des parametre ajouté par l'utilisateur
		/// </summary>
		public virtual void ConfigureTrigger()
		{
			// Without an override, a child object named "Radar" is built once and reused. It holds
			// the sphere trigger, a fully frozen gravity-free Rigidbody, and a RadarHelper that
			// points back to this radar for trigger events.
			if (m_OverrideTrigger == null)
			{
				if (m_SphereCollider == null)
				{
					GameObject GO = new GameObject();
					GO.transform.parent = this.transform;
					GO.transform.localPosition = Vector3.zero;
					GO.transform.localScale = Vector3.one;
					GO.transform.localRotation = Quaternion.identity;
					GO.name = "Radar";
					m_SphereCollider = GO.GetOrAddComponent<SphereCollider>();

					Rigidbody rb = GO.AddComponent<Rigidbody>();
					rb.useGravity = false;
					rb.constraints = RigidbodyConstraints.FreezeAll;
					rb.freezeRotation = true;

					RadarHelper helper = GO.AddComponent<RadarHelper>();
					helper.Triggable = this;
				}
				m_SphereCollider.isTrigger = true;
				// Converts the stored squared radius back into the collider's radius.
				m_SphereCollider.radius = Mathf.Sqrt(SqrTriggerRadius);
				m_SphereCollider.center = TriggerCenter;
			}
			else
			{
				if (m_SphereCollider != null)
				{
					// Only the SphereCollider component is destroyed; the child object with its
					// Rigidbody and helper remains.
					Destroy(m_SphereCollider);	
				}
			}
		}

		/// <summary>
		/// Ajoute un voisin a la liste des voisins de Vehicle
		/// </summary>
		public virtual void AddNeighboor(Vehicle vehicle)
		{
			// The membership check keeps the list free of duplicates.
			if (Vehicle.Neighbors.Contains(vehicle) == false)
			{
				Vehicle.Neighbors.Add(vehicle);
			}
		}

		/// <summary>
		/// Supprime un voisin de la liste des voisins de Vehicle
		/// </summary>
		public virtual void RemoveNeighboor(Vehicle vehicle)
		{
			Vehicle.Neighbors.Remove(vehicle);
		}

		/// <summary>
		/// Supprime un voisin de la liste des voisins de Vehicle
		/// </summary>
		public virtual void RemoveNeighboor(Collider vehicle)
		{
			// Removes every neighbor whose ColliderCpmt is this collider.
			Vehicle.Neighbors.RemoveAll(T=>T.ColliderCpmt == vehicle);
		}

		/// <summary>
		/// Retire les voisins devenu trop loin
		/// </summary>
		public virtual void CheckNeighboors()
		{
			List<Vehicle> neighboors = Vehicle.Neighbors;
			// Iterating backward lets items be removed without skipping the one after them.
			for (int i = neighboors.Count-1; i >= 0; i--)
			{
				Vehicle neighboor = neighboors[i];
				if (ShouldRemoveNeighboor(neighboor))
				{
					RemoveNeighboor(neighboor);
				}
			}
		}

		protected virtual bool ShouldRemoveNeighboor(Vehicle vehicle)
		{
			// Compares squared distances to avoid a square root, measuring from Vehicle.Position
			// without TriggerCenter. A neighbor 2.5 away gives 6.25, which exceeds 4, so it is
			// removed.
			if ((vehicle.Position - Vehicle.Position).sqrMagnitude > m_SqrTriggerRadius)
			{
				return true;
			}
			return false;
		}
	}
}
