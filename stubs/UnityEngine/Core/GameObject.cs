// Stand-in for the Unity engine: the scene object that holds components, with its tag, layer and active state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		Transform m_Transform;
		bool m_ActiveSelf = true;
		internal bool m_InScene;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components) AddComponent(t);
		}

		// A GameObject that is not in the scene stands for a prefab, as Resources.Load hands it out.
		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			m_InScene = inScene;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (inScene) PlayerLoop.Register(this);
		}

		#region Properties
		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted as a tag here, and CompareTag and FindGameObjectsWithTag only
		/// compare strings; Unity throws for a tag that is not defined in its tag manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool isStatic { get; set; }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy
		{
			get { return m_ActiveSelf && !m_Destroyed && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy); }
		}
		public bool active { get { return activeSelf; } set { SetActive(value); } }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
		public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
		public GUIText guiText { get { return GetComponent<GUIText>(); } }
		public ConstantForce constantForce { get { return GetComponent<ConstantForce>(); } }
		public HingeJoint hingeJoint { get { return GetComponent<HingeJoint>(); } }
		#endregion

		#region Active
		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			List<Behaviour> before = ActiveBehaviours();
			bool wasActive = activeInHierarchy;
			m_ActiveSelf = value;
			if (wasActive == activeInHierarchy) return;
			if (value) AwakeHierarchy();
			else foreach (Behaviour b in before) b.OnActiveChanged(false);
		}

		public void SetActiveRecursively(bool state)
		{
			foreach (Transform child in m_Transform) child.gameObject.SetActiveRecursively(state);
			SetActive(state);
		}

		List<Behaviour> ActiveBehaviours()
		{
			List<Behaviour> list = new List<Behaviour>();
			if (!activeInHierarchy) return list;
			foreach (Component c in GetComponentsInChildren<Component>(false))
				if (c is Behaviour && ((Behaviour)c).enabled) list.Add((Behaviour)c);
			return list;
		}

		// Awake (once) and OnEnable for every active behaviour of this hierarchy that is now active.
		internal void AwakeHierarchy()
		{
			if (!activeInHierarchy || !m_InScene) return;
			List<Behaviour> list = new List<Behaviour>();
			foreach (Component c in GetComponentsInChildren<Component>(false))
				if (c is Behaviour) list.Add((Behaviour)c);
			foreach (Behaviour b in list) b.CallAwake();
			foreach (Behaviour b in list) if (b.enabled && b.gameObject.activeInHierarchy) b.OnActiveChanged(true);
		}
		#endregion

		#region Components
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>
		/// A second Transform is added here without any check, while Unity refuses it and returns
		/// null.
		/// </summary>
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type needed in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (needed != null && GetComponent(needed) == null) AddComponent(needed);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			Behaviour b = c as Behaviour;
			// A prefab's scripts wake only in its copies in the scene.
			if (b != null && activeInHierarchy && m_InScene)
			{
				b.CallAwake();
				if (b.enabled && !c.m_Destroyed) b.OnActiveChanged(true);
			}
			return c;
		}

		public Component AddComponent(string className)
		{
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(className);
				if (t != null && typeof(Component).IsAssignableFrom(t)) return AddComponent(t);
			}
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
			return null;
		}

		public T[] GetComponents<T>() { return Array.ConvertAll(GetComponents(typeof(T)), c => (T)(object)c); }
		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public Component GetComponentInChildren(Type type)
		{
			Component[] all = GetComponentsInChildren(type, false);
			return all.Length > 0 ? all[0] : null;
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)(object)c);
		}
		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list);
			return list.ToArray();
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !activeInHierarchy) return;
			list.AddRange(GetComponents(type));
			foreach (Transform child in m_Transform) child.gameObject.CollectInChildren(type, includeInactive, list);
		}

		internal void RemoveComponent(Component c) { m_Components.Remove(c); }
		#endregion

		#region Messages
		public bool CompareTag(string tag) { return this.tag == tag; }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in m_Components.ToArray())
				if (c is MonoBehaviour && !c.m_Destroyed) received |= ((MonoBehaviour)c).ReceiveMessage(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		/// <summary>
		/// The options argument is ignored and a missing receiver is never reported here; Unity
		/// logs an error under RequireReceiver, the default of the shorter overloads, when no
		/// object of the hierarchy receives the message.
		/// </summary>
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
			foreach (Transform child in m_Transform) child.gameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
		}

		public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null); }
		/// <summary>
		/// No receiver is ever required here, so nothing is logged when none answers; Unity's
		/// default is RequireReceiver, which logs an error.
		/// </summary>
		public void SendMessageUpwards(string methodName, object value)
		{
			for (Transform t = m_Transform; t != null; t = t.parent)
				t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
		}
		#endregion

		#region Find
		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject go in PlayerLoop.GameObjects)
				{
					if (go.transform.parent != null || go.name != rootName || !go.activeInHierarchy) continue;
					if (slash < 0) return go;
					Transform t = go.transform.Find(path.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			foreach (GameObject go in PlayerLoop.GameObjects)
				if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in PlayerLoop.GameObjects)
				if (go.tag == tag && go.activeInHierarchy) list.Add(go);
			return list.ToArray();
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			// The mesh is empty here, while Unity gives each primitive its built-in mesh.
			go.AddComponent<MeshFilter>().mesh = new Mesh();
			// A primitive is drawn with the engine's built-in default material.
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse")) { name = "Default-Diffuse" };
			switch (type)
			{
				case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
				case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
				case PrimitiveType.Plane:
				case PrimitiveType.Quad: go.AddComponent<MeshCollider>(); break;
				// A Cylinder gets a BoxCollider here, while in Unity it comes with a
				// CapsuleCollider.
				default: go.AddComponent<BoxCollider>(); break;
			}
			return go;
		}
		#endregion

		#region Clone and destroy
		internal GameObject CloneHierarchy(Transform parent, Dictionary<Object, Object> map)
		{
			GameObject clone = new GameObject(name, true);
			clone.m_ActiveSelf = m_ActiveSelf;
			clone.tag = tag;
			clone.layer = layer;
			clone.isStatic = isStatic;
			map[this] = clone;
			map[m_Transform] = clone.m_Transform;
			clone.m_Transform.CopyLocal(m_Transform);
			clone.m_Transform.SetParentRaw(parent);
			foreach (Component c in m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component copy = c.CloneFor(clone);
				clone.m_Components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in m_Transform) child.gameObject.CloneHierarchy(clone.m_Transform, map);
			return clone;
		}

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			foreach (Behaviour b in ActiveBehaviours()) b.OnActiveChanged(false);
			foreach (Transform child in m_Transform) child.gameObject.DestroyNow();
			foreach (Component c in m_Components.ToArray())
			{
				if (c is MonoBehaviour && ((MonoBehaviour)c).m_Awoken) ((MonoBehaviour)c).Call("OnDestroy");
				c.m_Destroyed = true;
			}
			if (m_Transform.parent != null && !m_Transform.parent.m_Destroyed) m_Transform.SetParentRaw(null);
			m_Destroyed = true;
			PlayerLoop.Unregister(this);
		}
		#endregion
	}
}
