using UnityEngine;

namespace JalbeVio
{
	/// <summary>
	/// Base component that caches sibling component lookups, tracks renderer visibility and counts
	/// live instances per concrete type.
	/// </summary>
	public class XKComponent : MonoBehaviour
	{
		#region MemberData
		/// <summary>
		/// Each cache stays null until its property is first read.
		/// </summary>
		private Transform m_Transform = null;
		private Rigidbody m_Rigidbody = null;
		private Camera m_Camera = null;
		private Light m_Light = null;
		private Animation m_Animation = null;
		private Animator m_Animator = null;
		private ConstantForce m_ConstantForce = null;
		private Renderer m_Renderer = null;
		private AudioSource m_AudioSource = null;
		private GUIText m_GuiText = null;
		private NetworkView m_NetworkView = null;
		private GUITexture m_GUITexture = null;
		private Collider m_Collider = null;
		private HingeJoint m_HingeJoint = null;
		private ParticleEmitter m_ParticleEmitter = null;
		private ParticleSystem m_ParticleSystem = null;
		private CharacterController m_CharacterController = null;
		
		/// <summary>
		/// Only OnBecameVisible and OnBecameInvisible change this. Unity sends them only to objects
		/// with a renderer.
		/// </summary>
		private bool m_Visible = false;

		#endregion

		#region Methods
		protected virtual void Awake()
		{
			// GetType counts the concrete subclass. Overrides must call base.Awake and
			// base.OnDestroy so additions and removals stay paired.
			ObjectCounter.AddInstance(GetType());
		}
	
		protected virtual void OnDestroy()
		{
			ObjectCounter.RemoveInstance(GetType());
		}
	
		/// <summary>
		/// Empty so subclasses can always call base.Start.
		/// </summary>
		protected virtual void Start()
		{}
		
		protected virtual void OnBecameVisible()
		{
			m_Visible = true;
		} 
	
		protected virtual void OnBecameInvisible()
		{
			m_Visible = false;
		}
		#endregion
		
		

		#region Accessors

		/// <summary>
		/// Gets the transform (override base getter to cache internal reference).
		/// </summary>
		/// <value>The transform.</value>
		public new Transform transform
		{
			get 
			{
				// Unity's overloaded null check treats a destroyed component as null, so it is
				// looked up again. A missing component is also looked up on every access, since
				// null is never kept as an answer.
				if (m_Transform == null)
				{
					m_Transform = GetComponent<Transform>();
				}
				return m_Transform;
			}
		}

		/// <summary>
		/// Gets the attached rigidbody (override base getter to cache internal reference).
		/// </summary>
		/// <value>The rigidbody.</value>
		public new Rigidbody rigidbody
		{
			get 
			{ 
				if (m_Rigidbody == null)
				{
					m_Rigidbody = GetComponent<Rigidbody>();
				}
				return m_Rigidbody;
			}
		}

		/// <summary>
		/// Gets the attached camera (override base getter to cache internal reference).
		/// </summary>
		/// <value>The camera.</value>
		public new Camera camera
		{
			get 
			{ 
				if (m_Camera == null)
				{
					m_Camera = GetComponent<Camera>();
				}
				return m_Camera;
			}
		}

		/// <summary>
		/// Gets the attached light (override base getter to cache internal reference).
		/// </summary>
		/// <value>The light.</value>
		public new Light light
		{
			get 
			{
				if (m_Light == null)
				{
					m_Light = GetComponent<Light>();
				}
				return m_Light;
			}
		}

		/// <summary>
		/// Gets the attached animation (override base getter to cache internal reference).
		/// </summary>
		/// <value>The animation.</value>
		public new Animation animation
		{
			get
			{
				if (m_Animation == null)
				{
					m_Animation = GetComponent<Animation>();
				}
				return m_Animation;
			}
		}

		/// <summary>
		/// Gets the attached animator (override base getter to cache internal reference).
		/// </summary>
		/// <value>The animator.</value>
		public new Animator animator
		{
			get {
				if (m_Animator == null)
				{
					m_Animator = GetComponent<Animator>();
				}
				return m_Animator;
			}
		}

		/// <summary>
		/// Gets the attached constant force (override base getter to cache internal reference).
		/// </summary>
		/// <value>The force.</value>
		public new ConstantForce constantForce
		{
			get 
			{
				if (m_ConstantForce == null)
				{
					m_ConstantForce = GetComponent<ConstantForce>();
				}
				return m_ConstantForce;
			}
		}

		/// <summary>
		/// Gets the attached renderer (override base getter to cache internal reference).
		/// </summary>
		/// <value>The renderer.</value>
		public new Renderer renderer
		{
			get 
			{ 
				if (m_Renderer == null)
				{
					m_Renderer = GetComponent<Renderer>();
				}
				return m_Renderer;
			}
		}

		/// <summary>
		/// Gets the attached audio source (override base getter to cache internal reference).
		/// </summary>
		/// <value>The audio.</value>
		public new AudioSource audio
		{
			get 
			{
				if (m_AudioSource == null)
				{
					m_AudioSource = GetComponent<AudioSource>();
				}
				return m_AudioSource;
			}
		}

		/// <summary>
		/// Gets the attached gui text (override base getter to cache internal reference).
		/// </summary>
		/// <value>The gui text.</value>
		public new GUIText guiText
		{
			get 
			{
				if (m_GuiText == null)
				{
					m_GuiText = GetComponent<GUIText>();
				}
				return m_GuiText;
			}
		}

		/// <summary>
		/// Gets the attached network view (override base getter to cache internal reference).
		/// </summary>
		/// <value>The network view.</value>
		public new NetworkView networkView
		{
			get
			{
				if (m_NetworkView == null)
				{
					m_NetworkView = GetComponent<NetworkView>();
				}
				return m_NetworkView;
			}
		}

		/// <summary>
		/// Gets the attached gui texture (override base getter to cache internal reference).
		/// </summary>
		/// <value>The gui texture.</value>
		public new GUITexture guiTexture
		{
			get 
			{
				if (m_GUITexture == null)
				{
					m_GUITexture = GetComponent<GUITexture>();
				}
				return m_GUITexture;
			}
		}

		/// <summary>
		/// Gets the collider (override base getter to cache internal reference).
		/// </summary>
		/// <value>The collider.</value>
		public new Collider collider
		{
			get
			{
				if (m_Collider == null)
				{
					m_Collider = GetComponent<Collider>();
				}
				return m_Collider;
			}
		}

		/// <summary>
		/// Gets the attached hinge joint (override base getter to cache internal reference).
		/// </summary>
		/// <value>The hinge joint.</value>
		public new HingeJoint hingeJoint
		{
			get 
			{
				if (m_HingeJoint == null)
				{
					m_HingeJoint = GetComponent<HingeJoint>();
				}
				return m_HingeJoint;
			}
		}

		/// <summary>
		/// Gets the attached particle emitter (override base getter to cache internal reference).
		/// </summary>
		/// <value>The particle emitter.</value>
		public new ParticleEmitter particleEmitter
		{
			get 
			{
				if (m_ParticleEmitter == null)
				{
					m_ParticleEmitter = GetComponent<ParticleEmitter>();
				}
				return m_ParticleEmitter;
			}
		}

		/// <summary>
		/// Gets the attached particle system (override base getter to cache internal reference).
		/// </summary>
		/// <value>The particle system.</value>
		public new ParticleSystem particleSystem
		{
			get
			{
				if (m_ParticleSystem == null)
				{
					m_ParticleSystem = GetComponent<ParticleSystem>();
				}
				return m_ParticleSystem;
			}
		}

		/// <summary>
		/// Gets the attached character controller (override base getter to cache internal reference).
		/// </summary>
		/// <value>The character controller.</value>
		public new CharacterController characterController
		{
			get
			{
				if (m_CharacterController == null)
				{
					m_CharacterController = GetComponent<CharacterController>();
				}
				return m_CharacterController;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="JalbeVio.XKComponent"/> visible.
		/// </summary>
		/// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
		public bool Visible
		{
			get 
			{
				// Without a renderer no visibility callbacks arrive, so the object is reported as
				// visible.
				if (renderer == null)
				{
					return true;
				}

				return m_Visible;
			}
		}
		#endregion
	}
}
