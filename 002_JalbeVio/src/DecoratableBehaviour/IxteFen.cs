/*
 * Wraps a MonoBehaviour around a separate behaviour object. Unity calls the lifecycle methods
 * here, and each one forwards to the internal component set through InternalBehaviourComponent;
 * only OnUpdate receives a time value, Time.deltaTime. The visibility callbacks also record a flag
 * that Visible reads. An instance count per runtime type is kept from Awake to OnDestroy. The
 * component properties look each component up with GetComponent on first use and then reuse the
 * stored reference, and the internal component must be assigned before Start for Initialize to
 * run.
 */
using UnityEngine;


namespace JalbeVio.DecoratableBehaviour
{
    /// <summary>
    /// Central class that implements the Decorator Pattern for Unity components (behaviors).
    /// It only holds the logic for decorating calls and forwards them to its internal behaviour component.
    /// It also caches the most common components of its game object.
    /// </summary>
    public class IxteFen : MonoBehaviour
    {
        /// <summary>
        /// Counts by GetType(), so a subclass is counted under its own type. Overrides should call
        /// base here and in OnDestroy so that every add is paired with a remove.
        /// </summary>
        protected virtual void Awake()
        {
            ObjectCounter.AddInstance(GetType());
        }

        protected virtual void OnDestroy()
        {
            ObjectCounter.RemoveInstance(GetType());
        }

        /// <summary>
        /// Initialize is called only here, so a component that is assigned after Start is never
        /// initialized by this class.
        /// </summary>
        protected virtual void Start()
        {
            if (m_InternalBehaviourComponent != null) {
                m_InternalBehaviourComponent.Initialize();
            }
        }
        
        protected virtual void Update()
        {
            if (m_InternalBehaviourComponent != null) {
                m_InternalBehaviourComponent.OnUpdate(Time.deltaTime);
            } else {
                // Unlike the other callbacks, a missing component here is treated as an error: it
                // is logged and the editor is paused on every frame until a component is set.
                Logger.LogRed("Error", "No internal component is null for this behaviour : " + name);
                Debug.Break();
            }
        }
        
        protected virtual void FixedUpdate()
        {
            if (m_InternalBehaviourComponent != null) {
                m_InternalBehaviourComponent.OnFixedUpdate();
            }
        }

        protected virtual void LateUpdate()
        {
            if (m_InternalBehaviourComponent != null) {
                m_InternalBehaviourComponent.OnLateUpdate();
            }
        }

        protected virtual void OnBecameVisible()
        {
            // The flag is set before forwarding, so the internal component already sees Visible as
            // true inside its own OnBecameVisible.
            m_Visible = true;
            if (m_InternalBehaviourComponent != null) {
                m_InternalBehaviourComponent.OnBecameVisible();
            }
        }

        protected virtual void OnBecameInvisible()
        {
            // Cleared before forwarding for the same reason, so Visible already reads false when
            // the internal OnBecameInvisible runs.
            m_Visible = false;
            if (m_InternalBehaviourComponent != null) {
                m_InternalBehaviourComponent.OnBecameInvisible();
            }
        }

        /// <summary>
        /// Each of these properties tests its field with Unity's == null, which is also true for a
        /// destroyed component. A destroyed component is therefore looked up again on the next
        /// access, and when the component is absent from the game object every access calls
        /// GetComponent again.
        /// </summary>
        public Transform transform {
            get {
                if (m_Transform == null) {
                    m_Transform = GetComponent<Transform>();
                }
                return m_Transform;
            }
        }
        public Rigidbody rigidbody {
            get {
                if (m_Rigidbody == null) {
                    m_Rigidbody = GetComponent<Rigidbody>();
                }
                return m_Rigidbody;
            }
        }
        public Camera camera {
            get {
                if (m_Camera == null) {
                    m_Camera = GetComponent<Camera>();
                }
                return m_Camera;
            }
        }
        public Light light {
            get {
                if (m_Light == null) {
                    m_Light = GetComponent<Light>();
                }
                return m_Light;
            }
        }
        public Animation animation {
            get {
                if (m_Animation == null) {
                    m_Animation = GetComponent<Animation>();
                }
                return m_Animation;
            }
        }
        public Animator animator {
            get {
                if (m_Animator == null) {
                    m_Animator = GetComponent<Animator>();
                }
                return m_Animator;
            }
        }
        public ConstantForce constantForce {
            get {
                if (m_ConstantForce == null) {
                    m_ConstantForce = GetComponent<ConstantForce>();
                }
                return m_ConstantForce;
            }
        }
        public Renderer renderer {
            get {
                if (m_Renderer == null) {
                    m_Renderer = GetComponent<Renderer>();
                }
                return m_Renderer;
            }
        }
        public AudioSource audio {
            get {
                if (m_AudioSource == null) {
                    m_AudioSource = GetComponent<AudioSource>();
                }
                return m_AudioSource;
            }
        }
        public GUIText guiText {
            get {
                if (m_GuiText == null) {
                    m_GuiText = GetComponent<GUIText>();
                }
                return m_GuiText;
            }
        }
        public NetworkView networkView {
            get {
                if (m_NetworkView == null) {
                    m_NetworkView = GetComponent<NetworkView>();
                }
                return m_NetworkView;
            }
        }
        public GUITexture guiTexture {
            get {
                if (m_GUITexture == null) {
                    m_GUITexture = GetComponent<GUITexture>();
                }
                return m_GUITexture;
            }
        }
        public Collider collider {
            get {
                if (m_Collider == null) {
                    m_Collider = GetComponent<Collider>();
                }
                return m_Collider;
            }
        }
        public HingeJoint hingeJoint {
            get {
                if (m_HingeJoint == null) {
                    m_HingeJoint = GetComponent<HingeJoint>();
                }
                return m_HingeJoint;
            }
        }
        public ParticleEmitter particleEmitter {
            get {
                if (m_ParticleEmitter == null) {
                    m_ParticleEmitter = GetComponent<ParticleEmitter>();
                }
                return m_ParticleEmitter;
            }
        }
        public ParticleSystem particleSystem {
            get {
                if (m_ParticleSystem == null) {
                    m_ParticleSystem = GetComponent<ParticleSystem>();
                }
                return m_ParticleSystem;
            }
        }
        public CharacterController characterController {
            get {
                if (m_CharacterController == null) {
                    m_CharacterController = GetComponent<CharacterController>();
                }
                return m_CharacterController;
            }
        }
        /// <summary>
        /// Without a Renderer, Unity sends no visibility callbacks, so the object is reported as
        /// visible. With a Renderer, the flag starts false and stays false until the first
        /// OnBecameVisible.
        /// </summary>
        public bool Visible {
            get {
                if (renderer == null) {
                    return true;
                }

                return m_Visible;
            }
        }
        public IxteFenComponentInterface InternalBehaviourComponent {
            set {
                // A null value is logged and pauses the editor, but it is still stored. After
                // that, Update reports the error every frame and the other callbacks skip
                // forwarding.
                if (value == null) {
                    Logger.LogRed("Error", "Behaviour component cannot be null.");
                    Debug.Break();
                }
                m_InternalBehaviourComponent = value;
            }
            get { return m_InternalBehaviourComponent; }
        }

        private Transform m_Transform;
        private Rigidbody m_Rigidbody;
        private Camera m_Camera;
        private Light m_Light;
        private Animation m_Animation;
        private ConstantForce m_ConstantForce;
        private Renderer m_Renderer;
        private AudioSource m_AudioSource;
        private GUIText m_GuiText;
        private NetworkView m_NetworkView;
        private GUITexture m_GUITexture;
        private Collider m_Collider;
        private HingeJoint m_HingeJoint;
        private ParticleEmitter m_ParticleEmitter;
        private ParticleSystem m_ParticleSystem;
        private CharacterController m_CharacterController;
        /// <summary>
        /// Written only by the two visibility callbacks and read through Visible when a Renderer
        /// exists.
        /// </summary>
        private bool m_Visible;
        private Animator m_Animator;
        private IxteFenComponentInterface m_InternalBehaviourComponent;
    }
}
