// Stand-in for the Unity engine: physics. Colliders have real shapes (sphere, oriented box, the rest by their
// bounds); Physics casts rays and spheres against the live ones; on each fixed step bodies move by their velocity
// and gravity, are pushed out of what they hit, and the trigger and collision messages are sent, but between
// the layers that the layer collision matrix keeps apart.
using System.Collections.Generic;

namespace UnityEngine
{
	#region Colliders
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public PhysicMaterial material { get; set; }

		// The body this collider moves with: the nearest Rigidbody on its object or above.
		internal Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null) return body;
				}
				return null;
			}
		}

		// The world box around the shape.
		public Bounds bounds { get { return WorldBox; } }

		internal virtual Bounds WorldBox { get { return Renderer.WorldBounds(LocalBox, transform.localToWorldMatrix); } }

		internal virtual Bounds LocalBox
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
			}
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			float t;
			if (!Cast(ray, 0f, out t) || t > distance) return false;
			hitInfo = new RaycastHit(this, ray.GetPoint(t), t);
			return true;
		}

		// Where a ray (or a sphere of radius inflate along it) first meets the shape, from outside it.
		internal virtual bool Cast(Ray ray, float inflate, out float distance)
		{
			Bounds b = bounds;
			return Physics.CastBox(ray, b.min - Vector3.one * inflate, b.max + Vector3.one * inflate, out distance);
		}

		internal virtual Vector3 ClosestPoint(Vector3 point)
		{
			Bounds b = bounds;
			return Physics.Clamp(point, b.min, b.max);
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

		internal float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}

		internal override Bounds WorldBox { get { return new Bounds(WorldCenter, Vector3.one * WorldRadius * 2f); } }

		internal override bool Cast(Ray ray, float inflate, out float distance)
		{
			float r = WorldRadius + inflate;
			Vector3 m = ray.origin - WorldCenter;
			float b = Vector3.Dot(m, ray.direction), c = Vector3.Dot(m, m) - r * r;
			float disc = b * b - c;
			distance = -b - Mathf.Sqrt(Mathf.Max(disc, 0f));
			return c > 0f && disc >= 0f && distance >= 0f;
		}

		internal override Vector3 ClosestPoint(Vector3 point)
		{
			Vector3 c = WorldCenter, d = point - c;
			float r = WorldRadius;
			return d.sqrMagnitude <= r * r ? point : c + d.normalized * r;
		}
	}

	// An oriented box: the tests are done in the box's own space, where it is aligned.
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds LocalBox { get { return new Bounds(center, size); } }

		internal override bool Cast(Ray ray, float inflate, out float distance)
		{
			Matrix4x4 toLocal = transform.worldToLocalMatrix;
			Vector3 s = transform.lossyScale;
			Vector3 grow = new Vector3(inflate / Mathf.Max(Mathf.Abs(s.x), 1e-6f), inflate / Mathf.Max(Mathf.Abs(s.y), 1e-6f), inflate / Mathf.Max(Mathf.Abs(s.z), 1e-6f));
			Vector3 half = size * 0.5f;
			// The direction is not made unit again, so distances along it stay world distances.
			return Physics.CastBox(toLocal.MultiplyPoint(ray.origin), toLocal.MultiplyVector(ray.direction), center - half - grow, center + half + grow, out distance);
		}

		internal override Vector3 ClosestPoint(Vector3 point)
		{
			Vector3 local = transform.worldToLocalMatrix.MultiplyPoint(point);
			Vector3 half = size * 0.5f;
			return transform.localToWorldMatrix.MultiplyPoint(Physics.Clamp(local, center - half, center + half));
		}
	}

	// Tested by its bounds.
	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;

		internal override Bounds LocalBox
		{
			get
			{
				Vector3 size = Vector3.one * radius * 2f;
				float length = Mathf.Max(height, radius * 2f);
				if (direction == 0) size.x = length; else if (direction == 1) size.y = length; else size.z = length;
				return new Bounds(center, size);
			}
		}
	}

	// Tested by the bounds of the mesh of its object.
	public class MeshCollider : Collider
	{
		public bool convex { get; set; }
	}

	public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	// A capsule (2 high, 0.5 round) moved by Move; it is tested by its bounds.
	public class CharacterController : Collider
	{
		internal override Bounds LocalBox { get { return new Bounds(Vector3.zero, new Vector3(1f, 2f, 1f)); } }

		/// <summary>
		/// Moves by the whole motion with no collision test, slope or step handling, and always
		/// returns None; Unity's CharacterController.Move stops at colliders and reports sides,
		/// above or below in the flags.
		/// </summary>
		public CollisionFlags Move(Vector3 motion)
		{
			transform.position = transform.position + motion;
			return CollisionFlags.None;
		}
	}
	#endregion

	#region Hits and collisions
	public struct RaycastHit
	{
		Collider m_Collider;
		Vector3 m_Point;
		internal float m_Distance;

		internal RaycastHit(Collider collider, Vector3 point, float distance)
		{
			m_Collider = collider;
			m_Point = point;
			m_Distance = distance;
		}

		public Collider collider { get { return m_Collider; } }
		public Vector3 point { get { return m_Point; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
	}

	/// <summary>
	/// Holds only the point of contact; Unity's ContactPoint also gives the normal and the two
	/// colliders that touch.
	/// </summary>
	public struct ContactPoint
	{
		Vector3 m_Point;

		internal ContactPoint(Vector3 point) { m_Point = point; }

		public Vector3 point { get { return m_Point; } }
	}

	// What one side of a collision is told: the other collider and where they touch.
	public class Collision
	{
		Collider m_Other;
		ContactPoint[] m_Contacts;

		internal Collision(Collider other, ContactPoint[] contacts) { m_Other = other; m_Contacts = contacts; }

		public Collider collider { get { return m_Other; } }
		public GameObject gameObject { get { return m_Other != null ? m_Other.gameObject : null; } }
		public ContactPoint[] contacts { get { return m_Contacts; } }
	}

	public class PhysicMaterial : Object
	{
		public PhysicMaterial() { }
		public PhysicMaterial(string name) { this.name = name; }

		public float dynamicFriction { get; set; } = 0.6f;
		/// <summary>
		/// staticFriction and the three anisotropic friction values are kept but never read: the
		/// simulation uses only dynamicFriction, bounciness and the two combine modes, whereas
		/// Unity's physics also applies static friction and, with a friction direction set, the
		/// second pair.
		/// </summary>
		public float staticFriction { get; set; } = 0.6f;
		public float bounciness { get; set; }
		public Vector3 frictionDirection2 { get; set; }
		public float dynamicFriction2 { get; set; }
		public float staticFriction2 { get; set; }
		public PhysicMaterialCombine frictionCombine { get; set; } = PhysicMaterialCombine.Average;
		public PhysicMaterialCombine bounceCombine { get; set; } = PhysicMaterialCombine.Average;
	}
	#endregion

	#region Bodies
	public class Rigidbody : Component
	{
		Vector3 m_Acceleration;
		Vector3 m_VelocityChange;
		bool m_HasMoveTarget;
		Vector3 m_MoveTarget;
		internal bool m_Sleeping;

		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public bool detectCollisions { get; set; } = true;
		public bool freezeRotation { get; set; }
		public RigidbodyConstraints constraints { get; set; }
		/// <summary>
		/// interpolation, collisionDetectionMode, centerOfMass, the inertia settings,
		/// solverIterationCount and useConeFriction are only stored; Step and Resolve never read
		/// them, and contacts never turn a body, whereas in Unity they change how a body is moved
		/// and drawn.
		/// </summary>
		public RigidbodyInterpolation interpolation { get; set; }
		public CollisionDetectionMode collisionDetectionMode { get; set; }
		public Vector3 centerOfMass { get; set; }
		public Vector3 inertiaTensor { get; set; } = Vector3.one;
		public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;
		public float maxAngularVelocity { get; set; } = 7f;
		public float sleepVelocity { get; set; } = 0.14f;
		public float sleepAngularVelocity { get; set; } = 0.14f;
		public int solverIterationCount { get; set; } = 6;
		public bool useConeFriction { get; set; }

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		// Forces act on the next fixed step.
		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
		public void AddForce(Vector3 force, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Force: m_Acceleration += force / mass; break;
				case ForceMode.Acceleration: m_Acceleration += force; break;
				case ForceMode.Impulse: m_VelocityChange += force / mass; break;
				case ForceMode.VelocityChange: m_VelocityChange += force; break;
			}
			m_Sleeping = false;
		}

		public void MovePosition(Vector3 position)
		{
			m_MoveTarget = position;
			m_HasMoveTarget = true;
		}

		// Asleep when the last step left it slower than its sleep thresholds.
		public bool IsSleeping() { return m_Sleeping; }

		internal void Step(float dt)
		{
			if (m_HasMoveTarget) { transform.position = m_MoveTarget; m_HasMoveTarget = false; }
			if (isKinematic) { m_Acceleration = m_VelocityChange = Vector3.zero; return; }
			Vector3 v = velocity + m_Acceleration * dt + m_VelocityChange;
			if (useGravity) v += Physics.gravity * dt;
			v *= Mathf.Clamp01(1f - drag * dt);
			m_Acceleration = m_VelocityChange = Vector3.zero;
			velocity = Freeze(v, RigidbodyConstraints.FreezePositionX, RigidbodyConstraints.FreezePositionY, RigidbodyConstraints.FreezePositionZ);
			transform.position = transform.position + velocity * dt;

			Vector3 w = angularVelocity * Mathf.Clamp01(1f - angularDrag * dt);
			if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
			w = freezeRotation ? Vector3.zero : Freeze(w, RigidbodyConstraints.FreezeRotationX, RigidbodyConstraints.FreezeRotationY, RigidbodyConstraints.FreezeRotationZ);
			angularVelocity = w;
			if (w.sqrMagnitude > 0f)
				transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * transform.rotation;
		}

		internal Vector3 Freeze(Vector3 v, RigidbodyConstraints x, RigidbodyConstraints y, RigidbodyConstraints z)
		{
			if ((constraints & x) != 0) v.x = 0f;
			if ((constraints & y) != 0) v.y = 0f;
			if ((constraints & z) != 0) v.z = 0f;
			return v;
		}

		internal void UpdateSleep()
		{
			m_Sleeping = !isKinematic && velocity.magnitude < sleepVelocity && angularVelocity.magnitude < sleepAngularVelocity;
		}
	}

	/// <summary>
	/// Has no force settings and adds nothing to any body; Unity's ConstantForce pushes its
	/// Rigidbody by its force and torque on every physics step.
	/// </summary>
	public class ConstantForce : Behaviour { }

	/// <summary>
	/// Joint and HingeJoint have no members here and tie no bodies together; in Unity a joint
	/// constrains its Rigidbody to another body or to a fixed point in the world.
	/// </summary>
	public class Joint : Component { }

	public class HingeJoint : Joint { }

	// Cloth is not simulated: it holds its settings and the colliders it is attached to.
	public class InteractiveCloth : Component
	{
		readonly List<Collider> m_Attached = new List<Collider>();

		public Mesh mesh { get; set; }
		public bool useGravity { get; set; } = true;
		public float friction { get; set; } = 0.5f;
		public float collisionResponse { get; set; }
		public float attachmentResponse { get; set; }

		public void AttachToCollider(Collider collider, bool tearable, bool twoWayInteraction) { m_Attached.Add(collider); }
	}
	#endregion

	public static class Physics
	{
		// Every layer but "Ignore Raycast".
		const int c_DefaultRaycastLayers = ~(1 << 2);

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		#region Layer collision matrix
		// The pairs of layers that neither collide nor trigger, as the project's physics settings set them.
		static readonly HashSet<int> s_IgnoredLayers = new HashSet<int>();

		static int LayerPair(int layer1, int layer2) { return Mathf.Min(layer1, layer2) * 32 + Mathf.Max(layer1, layer2); }

		public static void IgnoreLayerCollision(int layer1, int layer2) { IgnoreLayerCollision(layer1, layer2, true); }

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
		{
			if (ignore) s_IgnoredLayers.Add(LayerPair(layer1, layer2));
			else s_IgnoredLayers.Remove(LayerPair(layer1, layer2));
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return s_IgnoredLayers.Contains(LayerPair(layer1, layer2)); }
		#endregion

		#region Casts
		public static bool Raycast(Ray ray, float distance, int layerMask)
		{
			RaycastHit hit;
			return Raycast(ray, out hit, distance, layerMask);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity, c_DefaultRaycastLayers); }

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			return SphereCast(ray, 0f, out hitInfo, distance, layerMask);
		}

		// The nearest live collider in the mask that the ray (or sphere along it) meets within the distance.
		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (Collider c in LiveColliders())
			{
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				float t;
				if (!c.Cast(ray, radius, out t) || t > distance || (found && t >= hitInfo.m_Distance)) continue;
				Vector3 at = ray.GetPoint(t);
				hitInfo = new RaycastHit(c, radius > 0f ? c.ClosestPoint(at) : at, t);
				found = true;
			}
			return found;
		}

		internal static bool CastBox(Ray ray, Vector3 min, Vector3 max, out float distance)
		{
			return CastBox(ray.origin, ray.direction, min, max, out distance);
		}

		// Slab test from outside the box: the entry distance along the direction.
		internal static bool CastBox(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max, out float distance)
		{
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			for (int axis = 0; axis < 3; ++axis)
			{
				float o = Axis(origin, axis), d = Axis(direction, axis), lo = Axis(min, axis), hi = Axis(max, axis);
				if (Mathf.Abs(d) < 1e-9f)
				{
					if (o < lo || o > hi) { distance = 0f; return false; }
					continue;
				}
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				near = Mathf.Max(near, Mathf.Min(t1, t2));
				far = Mathf.Min(far, Mathf.Max(t1, t2));
			}
			distance = near;
			return near <= far && near > 0f;
		}

		static float Axis(Vector3 v, int axis) { return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }

		internal static Vector3 Clamp(Vector3 p, Vector3 min, Vector3 max)
		{
			return new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
		}
		#endregion

		#region Scene
		static List<Collider> LiveColliders()
		{
			List<Collider> list = new List<Collider>();
			foreach (GameObject go in PlayerLoop.GameObjects)
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.m_Components)
				{
					Collider col = c as Collider;
					if (col != null && !col.m_Destroyed && col.enabled) list.Add(col);
				}
			}
			return list;
		}

		static List<Rigidbody> LiveBodies()
		{
			List<Rigidbody> list = new List<Rigidbody>();
			foreach (GameObject go in PlayerLoop.GameObjects)
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.m_Components)
				{
					Rigidbody body = c as Rigidbody;
					if (body != null && !body.m_Destroyed) list.Add(body);
				}
			}
			return list;
		}
		#endregion

		#region Simulation
		// The pairs that touched on the last step, by the ids of their two colliders.
		static Dictionary<long, Contact> s_Touching = new Dictionary<long, Contact>();

		class Contact
		{
			public Collider m_A, m_B;
			public bool m_Trigger;
			public Vector3 m_Point, m_Normal;
			public float m_Depth;
		}

		// One fixed step: bodies move, are pushed out of solid colliders, then the messages go out.
		internal static void Simulate(float dt)
		{
			List<Rigidbody> bodies = LiveBodies();
			foreach (Rigidbody body in bodies) body.Step(dt);

			List<Collider> colliders = LiveColliders();
			Rigidbody[] owners = new Rigidbody[colliders.Count];
			Bounds[] boxes = new Bounds[colliders.Count];
			for (int i = 0; i < colliders.Count; ++i) { owners[i] = colliders[i].attachedRigidbody; boxes[i] = colliders[i].bounds; }
			Dictionary<long, Contact> touching = new Dictionary<long, Contact>();
			for (int i = 0; i < colliders.Count; ++i)
			{
				for (int j = i + 1; j < colliders.Count; ++j)
				{
					Collider a = colliders[i], b = colliders[j];
					Rigidbody ra = owners[i], rb = owners[j];
					if ((ra == null && rb == null) || ra == rb) continue;
					if ((ra != null && !ra.detectCollisions) || (rb != null && !rb.detectCollisions)) continue;
					if (GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && !IsDynamic(ra) && !IsDynamic(rb)) continue;
					Contact contact = Touch(a, b, boxes[i], boxes[j]);
					if (contact == null) continue;
					contact.m_Trigger = trigger;
					if (!trigger) Resolve(contact, ra, rb);
					touching[Key(a, b)] = contact;
				}
			}
			foreach (Rigidbody body in bodies) body.UpdateSleep();

			Dictionary<long, Contact> before = s_Touching;
			s_Touching = touching;
			foreach (KeyValuePair<long, Contact> pair in touching)
				Send(pair.Value, before.ContainsKey(pair.Key) ? "Stay" : "Enter");
			foreach (KeyValuePair<long, Contact> pair in before)
				if (!touching.ContainsKey(pair.Key) && pair.Value.m_A && pair.Value.m_B) Send(pair.Value, "Exit");
		}

		static bool IsDynamic(Rigidbody body) { return body != null && !body.isKinematic; }

		static long Key(Collider a, Collider b) { return ((long)a.GetInstanceID() << 32) | (uint)b.GetInstanceID(); }

		// Whether two shapes overlap, with the normal (from b to a), depth and point of contact.
		static Contact Touch(Collider a, Collider b, Bounds ba, Bounds bb)
		{
			for (int axis = 0; axis < 3; ++axis)
				if (Axis(ba.min, axis) > Axis(bb.max, axis) || Axis(bb.min, axis) > Axis(ba.max, axis)) return null;
			if (a is SphereCollider) return SphereTouch((SphereCollider)a, b, 1f, a, b);
			if (b is SphereCollider) return SphereTouch((SphereCollider)b, a, -1f, a, b);
			// Two boxes: the overlap of their bounds, along the axis where it is thinnest.
			Vector3 min = new Vector3(Mathf.Max(ba.min.x, bb.min.x), Mathf.Max(ba.min.y, bb.min.y), Mathf.Max(ba.min.z, bb.min.z));
			Vector3 max = new Vector3(Mathf.Min(ba.max.x, bb.max.x), Mathf.Min(ba.max.y, bb.max.y), Mathf.Min(ba.max.z, bb.max.z));
			Vector3 overlap = max - min;
			int thin = overlap.x <= overlap.y && overlap.x <= overlap.z ? 0 : overlap.y <= overlap.z ? 1 : 2;
			float side = Axis(ba.center, thin) >= Axis(bb.center, thin) ? 1f : -1f;
			Vector3 normal = new Vector3(thin == 0 ? side : 0f, thin == 1 ? side : 0f, thin == 2 ? side : 0f);
			return new Contact { m_A = a, m_B = b, m_Point = (min + max) * 0.5f, m_Normal = normal, m_Depth = Axis(overlap, thin) };
		}

		static Contact SphereTouch(SphereCollider sphere, Collider other, float sign, Collider a, Collider b)
		{
			Vector3 c = sphere.WorldCenter;
			float r = sphere.WorldRadius;
			Vector3 p = other.ClosestPoint(c);
			Vector3 d = c - p;
			float dist = d.magnitude;
			if (dist > r) return null;
			Vector3 normal;
			if (dist > 1e-6f) normal = d / dist;
			else
			{
				// The centre is inside the other shape: out the way its bounds' centre points.
				Vector3 away = c - other.bounds.center;
				normal = away.sqrMagnitude > 1e-12f ? away.normalized : Vector3.up;
			}
			return new Contact { m_A = a, m_B = b, m_Point = p, m_Normal = normal * sign, m_Depth = r - dist };
		}

		// Pushes the moving bodies apart and takes away the speed that drives them into each other (with the
		// bounce of their materials); the friction of their materials slows what slides along the contact, so a
		// body standing on the ground loses a slide. A sphere rolls instead of sliding: a ball rolls on.
		static void Resolve(Contact contact, Rigidbody ra, Rigidbody rb)
		{
			float inverseA = IsDynamic(ra) ? 1f / ra.mass : 0f, inverseB = IsDynamic(rb) ? 1f / rb.mass : 0f;
			float total = inverseA + inverseB;
			if (total <= 0f) return;
			Vector3 n = contact.m_Normal;
			if (inverseA > 0f) ra.transform.position = ra.transform.position + ra.Freeze(n * (contact.m_Depth * inverseA / total), RigidbodyConstraints.FreezePositionX, RigidbodyConstraints.FreezePositionY, RigidbodyConstraints.FreezePositionZ);
			if (inverseB > 0f) rb.transform.position = rb.transform.position - rb.Freeze(n * (contact.m_Depth * inverseB / total), RigidbodyConstraints.FreezePositionX, RigidbodyConstraints.FreezePositionY, RigidbodyConstraints.FreezePositionZ);

			Vector3 va = ra != null ? ra.velocity : Vector3.zero, vb = rb != null ? rb.velocity : Vector3.zero;
			Vector3 relative = va - vb;
			float approach = Vector3.Dot(relative, n);
			if (approach >= 0f) return;
			float bounce = Combine(Bounciness(contact.m_A), Bounciness(contact.m_B), Mode(contact.m_A, contact.m_B, false));
			Vector3 impulse = n * (-(1f + bounce) * approach / total);
			Vector3 slide = relative - n * approach;
			if (!(contact.m_A is SphereCollider) && !(contact.m_B is SphereCollider) && slide.sqrMagnitude > 1e-12f)
			{
				float friction = Combine(Friction(contact.m_A), Friction(contact.m_B), Mode(contact.m_A, contact.m_B, true));
				impulse -= slide.normalized * Mathf.Min(slide.magnitude / total, friction * impulse.magnitude);
			}
			if (inverseA > 0f) ra.velocity = ra.Freeze(ra.velocity + impulse * inverseA, RigidbodyConstraints.FreezePositionX, RigidbodyConstraints.FreezePositionY, RigidbodyConstraints.FreezePositionZ);
			if (inverseB > 0f) rb.velocity = rb.Freeze(rb.velocity - impulse * inverseB, RigidbodyConstraints.FreezePositionX, RigidbodyConstraints.FreezePositionY, RigidbodyConstraints.FreezePositionZ);
		}

		static float Bounciness(Collider c) { return c.material != null ? c.material.bounciness : 0f; }

		// A collider with no material slides as on the engine's default one.
		static float Friction(Collider c) { return c.material != null ? c.material.dynamicFriction : 0.6f; }

		// Of the two materials' modes (of friction or of bounce) the one that ranks higher wins: Average, Minimum,
		// Multiply, Maximum.
		static PhysicMaterialCombine Mode(Collider a, Collider b, bool friction)
		{
			PhysicMaterialCombine ma = a.material == null ? PhysicMaterialCombine.Average : friction ? a.material.frictionCombine : a.material.bounceCombine;
			PhysicMaterialCombine mb = b.material == null ? PhysicMaterialCombine.Average : friction ? b.material.frictionCombine : b.material.bounceCombine;
			return Rank(ma) >= Rank(mb) ? ma : mb;
		}

		static int Rank(PhysicMaterialCombine mode)
		{
			return mode == PhysicMaterialCombine.Average ? 0 : mode == PhysicMaterialCombine.Minimum ? 1 : mode == PhysicMaterialCombine.Multiply ? 2 : 3;
		}

		static float Combine(float a, float b, PhysicMaterialCombine mode)
		{
			switch (mode)
			{
				case PhysicMaterialCombine.Minimum: return Mathf.Min(a, b);
				case PhysicMaterialCombine.Multiply: return a * b;
				case PhysicMaterialCombine.Maximum: return Mathf.Max(a, b);
				default: return (a + b) * 0.5f;
			}
		}

		// OnTrigger*(Collider) or OnCollision*(Collision) to both sides, and to a body above a collider.
		static void Send(Contact contact, string phase)
		{
			if (contact.m_Trigger)
			{
				SendTo(contact.m_A, "OnTrigger" + phase, contact.m_B);
				SendTo(contact.m_B, "OnTrigger" + phase, contact.m_A);
				return;
			}
			SendTo(contact.m_A, "OnCollision" + phase, new Collision(contact.m_B, new ContactPoint[] { new ContactPoint(contact.m_Point) }));
			SendTo(contact.m_B, "OnCollision" + phase, new Collision(contact.m_A, new ContactPoint[] { new ContactPoint(contact.m_Point) }));
		}

		static void SendTo(Collider receiver, string message, object value)
		{
			if (!receiver) return;
			receiver.gameObject.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
			Rigidbody body = receiver.attachedRigidbody;
			if (body != null && body.gameObject != receiver.gameObject && body.gameObject)
				body.gameObject.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
		}
		#endregion
	}
}
