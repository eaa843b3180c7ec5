/*
 * Generic MonoBehaviour base that replaces the built-in component shortcut properties with lazily
 * cached GetComponent lookups and passes Unity's lifecycle messages on to one internal component.
 * That component is reached through a bridge reference stored by the InternalBehaviourComponent
 * setter. Start initializes it, the three update messages forward to it, and the visibility
 * messages record m_Visible before forwarding. The component has to be assigned before the first
 * Update, because Update logs an error and pauses the editor when none is present. Awake and
 * OnDestroy keep a per-type instance count.
 */
namespace JalbeVio.DecoratableBehaviour
{
    using UnityEngine;

    /// <summary>
    /// The constraint makes BehaviourType the deriving class itself and requires it to implement
    /// BehaviourInterface, which is what the implicit conversion at the bottom depends on.
    /// </summary>
    public abstract class IxteFenTyped<BehaviourType, BehaviourInterface, ComponentInterface> : MonoBehaviour
        where BehaviourType : IxteFenTyped<BehaviourType, BehaviourInterface, ComponentInterface>, BehaviourInterface
    {
        /// <summary>
        /// Every shortcut caches its lookup on first use. Unity's overloaded null check treats a
        /// destroyed component as null, so it is looked up again, and a missing component costs a
        /// fresh GetComponent call on every access.
        /// </summary>
        new public Transform transform { get { if (m_Transform == null) m_Transform = GetComponent<Transform>(); return m_Transform; } }
        new public Rigidbody rigidbody { get { if (m_Rigidbody == null) m_Rigidbody = GetComponent<Rigidbody>(); return m_Rigidbody; } }
        new public Camera camera { get { if (m_Camera == null) m_Camera = GetComponent<Camera>(); return m_Camera; } }
        new public Light light { get { if (m_Light == null) m_Light = GetComponent<Light>(); return m_Light; } }
        new public Animation animation { get { if (m_Animation == null) m_Animation = GetComponent<Animation>(); return m_Animation; } }
        new public Animator animator { get { if (m_Animator == null) m_Animator = GetComponent<Animator>(); return m_Animator; } }
        new public ConstantForce constantForce { get { if (m_ConstantForce == null) m_ConstantForce = GetComponent<ConstantForce>(); return m_ConstantForce; } }
        new public Renderer renderer { get { if (m_Renderer == null) m_Renderer = GetComponent<Renderer>(); return m_Renderer; } }
        new public AudioSource audio { get { if (m_AudioSource == null) m_AudioSource = GetComponent<AudioSource>(); return m_AudioSource; } }
        new public GUIText guiText { get { if (m_GuiText == null) m_GuiText = GetComponent<GUIText>(); return m_GuiText; } }
        new public NetworkView networkView { get { if (m_NetworkView == null) m_NetworkView = GetComponent<NetworkView>(); return m_NetworkView; } }
        new public GUITexture guiTexture { get { if (m_GUITexture == null) m_GUITexture = GetComponent<GUITexture>(); return m_GUITexture; } }
        new public Collider collider { get { if (m_Collider == null) m_Collider = GetComponent<Collider>(); return m_Collider; } }
        new public HingeJoint hingeJoint { get { if (m_HingeJoint == null) m_HingeJoint = GetComponent<HingeJoint>(); return m_HingeJoint; } }
        new public ParticleEmitter particleEmitter { get { if (m_ParticleEmitter == null) m_ParticleEmitter = GetComponent<ParticleEmitter>(); return m_ParticleEmitter; } }
        new public ParticleSystem particleSystem { get { if (m_ParticleSystem == null) m_ParticleSystem = GetComponent<ParticleSystem>(); return m_ParticleSystem; } }
        new public CharacterController characterController { get { if (m_CharacterController == null) m_CharacterController = GetComponent<CharacterController>(); return m_CharacterController; } }
        /// <summary>
        /// Visibility messages only reach objects that have a renderer, so an object without one
        /// always counts as visible. With a renderer, m_Visible starts false until the first
        /// OnBecameVisible arrives.
        /// </summary>
        public bool Visible { get { return (renderer != null) ? m_Visible : true; } }
        public IxteFenTypedComponentInterface<BehaviourType, BehaviourInterface, ComponentInterface> InternalBehaviourComponent
        {
            // Returns the component the bridge points to, not the stored bridge object.
            get { return (m_InternalBehaviourComponent!=null)? m_InternalBehaviourComponent.RealComponent : null; }
            set
            {
                // A null assignment is reported by logging and asking the editor to pause.
                if (value == null)
                {
                    Logger.LogRed("Error", "Behaviour component cannot be null.");
                    Debug.Break();
                }
                // Only the bridge is kept, and both getters read the component back through it.
                m_InternalBehaviourComponent = value.ReferenceBridge;
            }
        }
        /// <summary>
        /// When nothing is assigned this gives default(ComponentInterface), which is null when
        /// ComponentInterface is a reference type.
        /// </summary>
        public ComponentInterface InternalBehaviourComponentTyped { get { return (m_InternalBehaviourComponent != null) ? m_InternalBehaviourComponent.RealComponentTyped : default(ComponentInterface); } }

        /// <summary>
        /// Counts by the runtime type, so overrides of Awake and OnDestroy must call the base
        /// version to keep the two calls paired.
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
        /// Only Start calls Initialize, so a component assigned after Start is never initialized by
        /// this class.
        /// </summary>
        protected virtual void Start()
        {
            if (m_InternalBehaviourComponent != null)
            {
                m_InternalBehaviourComponent.Initialize();
            }
        }
        /// <summary>
        /// Not a Unity message; it runs only when derived code calls it.
        /// </summary>
        protected virtual void ShutDown()
        {
            if (m_InternalBehaviourComponent != null)
            {
                m_InternalBehaviourComponent.ShutDown();
            }
        }
        /// <summary>
        /// The frame time is passed on as the component's delta. Without a component, every frame
        /// logs this object's name and pauses the editor.
        /// </summary>
        protected virtual void Update()
        {
            if (m_InternalBehaviourComponent != null)
            {
                m_InternalBehaviourComponent.OnUpdate(Time.deltaTime);
            }
            else
            {
                Logger.LogRed("Error", "No internal component to drive this behaviour : " + this.name);
                Debug.Break();
            }
        }
        /// <summary>
        /// Unlike Update, the fixed and late updates skip silently when no component is set, and
        /// neither passes a time value.
        /// </summary>
        protected virtual void FixedUpdate()
        {
            if (m_InternalBehaviourComponent != null)
            {
                m_InternalBehaviourComponent.OnFixedUpdate();
            }
        }
        protected virtual void LateUpdate()
        {
            if (m_InternalBehaviourComponent != null)
            {
                m_InternalBehaviourComponent.OnLateUpdate();
            }
        }
        protected virtual void OnBecameVisible()
        {
            // The flag is set before forwarding, so the component already sees the new Visible
            // value when it is notified.
            m_Visible = true;
            if (m_InternalBehaviourComponent != null)
            {
                m_InternalBehaviourComponent.OnBecameVisible();
            }
        }
        protected virtual void OnBecameInvisible()
        {
            m_Visible = false;
            if (m_InternalBehaviourComponent != null)
            {
                m_InternalBehaviourComponent.OnBecameInvisible();
            }
        }
        
        /// <summary>
        /// A runtime downcast that throws InvalidCastException if the instance is not actually a
        /// BehaviourType.
        /// </summary>
        public static implicit operator BehaviourType(IxteFenTyped<BehaviourType, BehaviourInterface, ComponentInterface> behaviour)
        {
            return (BehaviourType)behaviour;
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
        private bool m_Visible;
        private Animator m_Animator;
        private IxteFenTypedComponentBaseRef<BehaviourType, BehaviourInterface, ComponentInterface> m_InternalBehaviourComponent;
    }
}
