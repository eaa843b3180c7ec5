using UnityEngine;

namespace JalbeVio
{
    /// <summary>
    /// Base for scripts that want cached component access. Each property hides the inherited
    /// Component shortcut of the same name with `new`. It looks the component up with GetComponent
    /// the first time it is read and keeps the result in a private field. Awake and OnDestroy keep
    /// ObjectCounter in step with live instances of the concrete type, so subclasses that override
    /// them must call the base versions.
    /// </summary>
    public class IxteFen : MonoBehaviour
    {
        /// <summary>
        /// These backing caches are assigned only inside their own getters. Each one is filled on
        /// the first successful read and kept until that component is destroyed.
        /// </summary>
        private Transform m_Transform;
        private Rigidbody m_Rigidbody;
        /// <summary>
        /// Vehicle itself derives from this class, so on a vehicle object this cache usually ends
        /// up holding that same vehicle component.
        /// </summary>
        private Steering.Vehicle m_SteerVehicle;
        private Camera m_Camera;
        private Light m_Light;
        private Animation m_Animation;
        private ConstantForce m_ConstantForce;
        private Renderer m_Renderer;
        private AudioSource m_AudioSource;
        private NetworkView m_NetworkView;
        private GUITexture m_GUITexture;
        private GUIText m_GUIText;
        private Collider m_Collider;
        private HingeJoint m_HingeJoint;
        private ParticleEmitter m_ParticleEmitter;
        private ParticleSystem m_ParticleSystem;
        private CharacterController m_CharacterController;
        /// <summary>
        /// Starts false and is changed only by the two visibility callbacks below. Unity sends
        /// those only to scripts whose object has a Renderer.
        /// </summary>
        private bool m_Visible = false;
        private Animator m_Animator;

        /// <summary>
        /// Description: Awake is used to initialize any variables or game state before the game starts. 
        /// Awake is called only once during the lifetime of the script instance. 
        /// Awake is called after all objects are initialized so you can safely 
        /// speak to other objects or query them using for example GameObject.FindWithTag. 
        /// Awake is called after all objects are initialized so you can actually look at all those objects and configure 
        /// them how you like, then Start will be called. Start functions can be co-routines. 
        /// It is often a good idea to perform initialization when the level loads, 
        /// by using the Awake function rather than using the Start function.
        /// </summary>
        protected virtual void Awake ()
        {
            // increment instance for object counter.
            if ( Application.isPlaying )
            {
                // Add instance to the counter.
                ObjectCounter.AddInstance(GetType());
            }
        }

        
        /// <summary>
        /// Description: Start is called just before any of the Update methods is called the first time.
        /// </summary>
        protected virtual void Start ()
        {
            
        }

        
        /// <summary>
        /// Description: Update is called every frame, if the MonoBehaviour is enabled.
        /// </summary>
        protected virtual void Update ()
        {
            
        }

        
        /// <summary>
        /// Description: FixedUpdate is called at a specific time interval.
        /// </summary>
        protected virtual void FixedUpdate ()
        {
            
        }

        
        /// <summary>
        /// Description: LateUpdate is called every frame, if the MonoBehaviour is enabled.
        /// </summary>
        protected virtual void LateUpdate ()
        {
            
        }

        
        /// <summary>
        /// Description:
        /// OnBecameVisible is called when the renderer became visible by any camera.
        /// </summary>
        protected virtual void OnBecameVisible ()
        {
            // Subclasses that override this must call the base method, or Visible will never turn
            // true.
            m_Visible = true;
        }

        
        /// <summary>
        /// Description:
        /// OnBecameInvisible is called when the renderer is no longer visible by any camera.
        /// </summary>
        protected virtual void OnBecameInvisible ()
        {
            // Without this reset, an object that leaves every camera would keep reporting itself
            // as visible.
            m_Visible = false;
        }

        /// <summary>
        /// Description: This function is called when the MonoBehaviour will be destroyed.
        /// </summary>
        protected virtual void OnDestroy ()
        {
            // decrement instance for object counter.
            if ( Application.isPlaying )
            {
                // Remove instance from the counter.
                ObjectCounter.RemoveInstance(GetType());
            }
        }

        //----------------------------------------------------------------------------------------------------------\\ 
        /// <summary>
        /// Description: The transform attached to this GameObject (null if there is none attached).
        /// </summary>
        /// <value>
        /// The transform.
        /// </value>
        public new Transform transform
        {
            get
            {
                // The comparison uses Unity's overloaded null check, so a destroyed component
                // reads as null and is looked up again. A failed lookup is not remembered either.
                // While no component is attached, every read repeats GetComponent, and a component
                // added later is picked up on the next read.
                if ( m_Transform == null )
                {
                    m_Transform = GetComponent<Transform>();
                }
                return m_Transform;
            }
        }

        /// <summary>
        /// Description: The transform attached to this GameObject (null if there is none attached).
        /// </summary>
        /// <value>
        /// The transform cpmt.
        /// </value>
        public Transform TransformCpmt
        {
            // Forwards to the hiding property, so both names share one cache.
            get { return transform; }
        }

        //----------------------------------------------------------------------------------------------------------\\ 
        /// <summary>
        /// Description: The Rigidbody attached to this GameObject (null if there is none attached).
        /// </summary>
        /// <value>
        /// The rigidbody.
        /// </value>
        public new Rigidbody rigidbody
        {
            get
            {
                // Vehicle reads this several times per frame to choose between physics and its own
                // movement. That is where the cache saves repeated lookups.
                if ( m_Rigidbody == null )
                {
                    m_Rigidbody = GetComponent<Rigidbody>();
                }
                return m_Rigidbody;
            }
        }
        /// <summary>
        /// Description: The Rigidbody attached to this GameObject (null if there is none attached).
        /// </summary>
        /// <value>
        /// The rigidbody cpmt.
        /// </value>
        public Rigidbody RigidbodyCpmt
        {
            get { return rigidbody; }
        }

        //----------------------------------------------------------------------------------------------------------\\ 
        /// <summary>
        /// Description: The Steering Vehicle attached to this GameObject (null if there is none attached).
        /// </summary>
        /// <value>
        /// The steering vehicle.
        /// </value>
        public Steering.Vehicle Vehicle
        {
            get {
                // GetComponent returns the first match, which may be any Vehicle subclass on the
                // object. If there are several, this code does not choose among them.
                if (m_SteerVehicle == null)
                    m_SteerVehicle = GetComponent<Steering.Vehicle>();
                return m_SteerVehicle; }
        }

        //----------------------------------------------------------------------------------------------------------\\ 
        /// <summary>
        /// Description: The Camera attached to this GameObject (null if there is none attached).
        /// </summary>
        /// <value>
        /// The camera.
        /// </value>
        public new Camera camera
        {
            get
            {
                if ( m_Camera == null )
                {
                    m_Camera = GetComponent<Camera>();
                }
                return m_Camera;
            }
        }
        /// <summary>
        /// Description: The Camera attached to this GameObject (null if there is none attached).
        /// </summary>
        /// <value>
        /// The camera cpmt.
        /// </value>
        public Camera CameraCpmt
        {
            get { return camera; }
        }

        //----------------------------------------------------------------------------------------------------------\\ 
        /// <summary>
        /// Description: The Light attached to this GameObject (null if there is none attached).
        /// </summary>
        /// <value>
        /// The light.
        /// </value>
        public new Light light
        {
            get
            {
                if ( m_Light == null )
                {
                    m_Light = GetComponent<Light>();
                }
                return m_Light;
            }
        }
        /// <summary>
        /// Description: The Light attached to this GameObject (null if there is none attached).
        /// </summary>
        /// <value>
        /// The light cpmt.
        /// </value>
        public Light LightCpmt
        {
            get { return light; }
        }

        //----------------------------------------------------------------------------------------------------------\\ 
        /// <summary>
        /// Description: The Animation attached to this GameObject (Read Only). (null if there is none attached).
        /// </summary>
        /// <value>
        /// The animation.
        /// </value>
        public new Animation animation
        {
            get
            {
                if ( m_Animation == null )
                {
                    m_Animation = GetComponent<Animation>();
                }
                return m_Animation;
            }
        }
        /// <summary>
        /// Description: The Animation attached to this GameObject (Read Only). (null if there is none attached).
        /// </summary>
        /// <value>
        /// The animation cpmt.
        /// </value>
        public Animation AnimationCpmt
        {
            get { return animation; }
        }

        //----------------------------------------------------------------------------------------------------------\\ 
        /// <summary>
        /// Description: The Animator attached to this GameObject (Read Only). (null if there is none attached).
        /// </summary>
        /// <value>
        /// The animator.
        /// </value>
        public new Animator animator
        {
            get
            {
                if ( m_Animator == null )
                {
                    m_Animator = GetComponent<Animator>();
                }
                return m_Animator;
            }
        }
        /// <summary>
        /// Description: The Animator attached to this GameObject (Read Only). (null if there is none attached).
        /// </summary>
        /// <value>
        /// The animator cpmt.
        /// </value>
        public Animator AnimatorCpmt
        {
            get { return animator; }
        }

        //----------------------------------------------------------------------------------------------------------\\ 
        /// <summary>
        /// Description: The ConstantForce attached to this GameObject (Read Only). (null if there is none attached).
        /// </summary>
        /// <value>
        /// The constant force.
        /// </value>
        public new ConstantForce constantForce
        {
            get
            {
                if ( m_ConstantForce == null )
                {
                    m_ConstantForce = GetComponent<ConstantForce>();
                }
                return m_ConstantForce;
            }
        }
        /// <summary>
        /// Description: The ConstantForce attached to this GameObject (Read Only). (null if there is none attached).
        /// </summary>
        /// <value>
        /// The constant force cpmt.
        /// </value>
        public ConstantForce ConstantForceCpmt
        {
            get { return constantForce; }
        }

        //----------------------------------------------------------------------------------------------------------\\ 
        /// <summary>
        /// Description: The Renderer attached to this GameObject (null if there is none attached).
        /// </summary>
        /// <value>
        /// The renderer.
        /// </value>
        public new Renderer renderer
        {
            get
            {
                if ( m_Renderer == null )
                {
                    m_Renderer = GetComponent<Renderer>();
                }
                return m_Renderer;
            }
        }
        /// <summary>
        /// Description: The Renderer attached to this GameObject (null if there is none attached).
        /// </summary>
        /// <value>
        /// The renderer cpmt.
        /// </value>
        public Renderer RendererCpmt
        {
            get { return renderer; }
        }

        //----------------------------------------------------------------------------------------------------------\\ 
        /// <summary>
        /// Description: The AudioSource attached to this GameObject (Read Only). (null if there is none attached).
        /// </summary>
        /// <value>
        /// The audio.
        /// </value>
        public new AudioSource audio
        {
            get
            {
                if ( m_AudioSource == null )
                {
                    m_AudioSource = GetComponent<AudioSource>();
                }
                return m_AudioSource;
            }
        }
        /// <summary>
        /// Description: The AudioSource attached to this GameObject (Read Only). (null if there is none attached).
        /// </summary>
        /// <value>
        /// The audio cpmt.
        /// </value>
        public AudioSource AudioCpmt
        {
            get { return audio; }
        }

        //----------------------------------------------------------------------------------------------------------\\ 
        /// <summary>
        /// Description: The NetworkView attached to this GameObject (Read Only). (null if there is none attached).
        /// </summary>
        /// <value>
        /// The network view.
        /// </value>
        public new NetworkView networkView
        {
            get
            {
                if ( m_NetworkView == null )
                {
                    m_NetworkView = GetComponent<NetworkView>();
                }
                return m_NetworkView;
            }
        }
        /// <summary>
        /// Description: The NetworkView attached to this GameObject (Read Only). (null if there is none attached).
        /// </summary>
        /// <value>
        /// The network view cpmt.
        /// </value>
        public NetworkView NetworkViewCpmt
        {
            get { return networkView; }
        }

        //----------------------------------------------------------------------------------------------------------\\ 
        /// <summary>
        /// Description: The GUITexture attached to this GameObject (Read Only). (null if there is none attached).
        /// </summary>
        /// <value>
        /// The GUI texture.
        /// </value>
        public new GUITexture guiTexture
        {
            get
            {
                if ( m_GUITexture == null )
                {
                    m_GUITexture = GetComponent<GUITexture>();
                }
                return m_GUITexture;
            }
        }
        /// <summary>
        /// Description: The GUITexture attached to this GameObject (Read Only). (null if there is none attached).
        /// </summary>
        /// <value>
        /// The GUI texture cpmt.
        /// </value>
        public GUITexture GuiTextureCpmt
        {
            get { return guiTexture; }
        }


        //----------------------------------------------------------------------------------------------------------\\ 
        /// <summary>
        /// Description: The GUIText attached to this GameObject (Read Only). (null if there is none attached).
        /// </summary>
        /// <value>
        /// The GUI Text.
        /// </value>
        public GUIText GuiText
        {
            // This one hides no inherited member and has no Cpmt twin, so it is reachable only
            // under this name.
            get
            {
                if ( m_GUIText == null )
                {
                    m_GUIText = GetComponent<GUIText>();
                }
                return m_GUIText;
            }
        }

        //----------------------------------------------------------------------------------------------------------\\ 
        /// <summary>
        /// Description: The Collider attached to this GameObject (null if there is none attached).
        /// </summary>
        /// <value>
        /// The collider.
        /// </value>
        public new Collider collider
        {
            get
            {
                if ( m_Collider == null )
                {
                    m_Collider = GetComponent<Collider>();
                }
                return m_Collider;
            }
        }
        /// <summary>
        /// Description: The Collider attached to this GameObject (null if there is none attached).
        /// </summary>
        /// <value>
        /// The collider cpmt.
        /// </value>
        public Collider ColliderCpmt
        {
            get { return collider; }
        }

        //----------------------------------------------------------------------------------------------------------\\ 
        /// <summary>
        /// Description: The HingeJoint attached to this GameObject (Read Only). (null if there is none attached).
        /// </summary>
        /// <value>
        /// The hinge joint.
        /// </value>
        public HingeJoint hingeJoint
        {
            get
            {
                if ( m_HingeJoint == null )
                {
                    m_HingeJoint = GetComponent<HingeJoint>();
                }
                return m_HingeJoint;
            }
        }
        /// <summary>
        /// Description: The HingeJoint attached to this GameObject (Read Only). (null if there is none attached).
        /// </summary>
        /// <value>
        /// The hinge joint cpmt.
        /// </value>
        public HingeJoint HingeJointCpmt
        {
            get { return hingeJoint; }
        }

        //----------------------------------------------------------------------------------------------------------\\ 
        /// <summary>
        /// Description: The ParticleEmitter attached to this GameObject (null if there is none attached).
        /// </summary>
        /// <value>
        /// The particle emitter.
        /// </value>
        public ParticleEmitter particleEmitter
        {
            get
            {
                if ( m_ParticleEmitter == null )
                {
                    m_ParticleEmitter = GetComponent<ParticleEmitter>();
                }
                return m_ParticleEmitter;
            }
        }
        /// <summary>
        /// Description: The ParticleEmitter attached to this GameObject (null if there is none attached).
        /// </summary>
        /// <value>
        /// The particle emitter cpmt.
        /// </value>
        public ParticleEmitter ParticleEmitterCpmt
        {
            get { return particleEmitter; }
        }

        //----------------------------------------------------------------------------------------------------------\\ 
        /// <summary>
        /// Description: The ParticleSystem attached to this GameObject (Read Only). (null if there is none attached).
        /// </summary>
        /// <value>
        /// The particle system.
        /// </value>
        public new ParticleSystem particleSystem
        {
            get
            {
                if ( m_ParticleSystem == null )
                {
                    m_ParticleSystem = GetComponent<ParticleSystem>();
                }
                return m_ParticleSystem;
            }
        }
        /// <summary>
        /// Description: The ParticleSystem attached to this GameObject (Read Only). (null if there is none attached).
        /// </summary>
        /// <value>
        /// The particle system cpmt.
        /// </value>
        public ParticleSystem ParticleSystemCpmt
        {
            get { return particleSystem; }
        }

        //----------------------------------------------------------------------------------------------------------\\ 
        /// <summary>
        /// Description: The CharacterController attached to this GameObject (null if there is none attached).
        /// </summary>
        /// <value>
        /// The character controller.
        /// </value>
        public CharacterController CharacterController
        {
            // The property shares its type's name. In derived classes, an instance call such as
            // `CharacterController.Move` binds to this property.
            get
            {
                if ( m_CharacterController == null )
                {
                    m_CharacterController = GetComponent<CharacterController>();
                }
                return m_CharacterController;
            }
        }

        //----------------------------------------------------------------------------------------------------------\\ 
        /// <summary>
        /// Description: Defines if this GameObject is currently visible to any camera.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        public bool Visible
        {
            get
            {
                // Reading the Renderer here also fills its cache. With no Renderer the visibility
                // callbacks never arrive, so false is returned instead of the untouched flag.
                if ( renderer == null )
                {
                    return false;
                }
                return m_Visible;
            }
        }
    }
}
