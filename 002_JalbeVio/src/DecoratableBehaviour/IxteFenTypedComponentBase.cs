/*
 * Base for components attached to one IxteFenTyped behaviour. The constructor stores the
 * behaviour, builds a reference bridge around the component and caches the component as
 * ComponentInterface. ObjectCounter tracks each instance from construction until finalization. The
 * lifecycle hooks are empty virtuals for subclasses to override.
 */
using System.Diagnostics;
using System.Linq.Expressions;
using UnityEngine;

namespace JalbeVio.DecoratableBehaviour
{
	public abstract class IxteFenTypedComponentBase<
		BehaviourType,
		BehaviourInterface,
		ComponentType,
		ComponentInterface> :
		IxteFenTypedComponentInterface<
			BehaviourType,
			BehaviourInterface,
			ComponentInterface>
			where BehaviourType : IxteFenTyped<BehaviourType, BehaviourInterface, ComponentInterface>, BehaviourInterface
			where ComponentType : IxteFenTypedComponentBase<BehaviourType, BehaviourInterface, ComponentType, ComponentInterface>, ComponentInterface
	{
		private IxteFenTyped<BehaviourType, BehaviourInterface, ComponentInterface> m_Behaviour;

		private IxteFenTypedComponentBaseRef<BehaviourType, BehaviourInterface, ComponentInterface> m_RealComponentBridge;
		private ComponentInterface m_ThisInstance;
		
		protected IxteFenTypedComponentBase(IxteFenTyped<BehaviourType, BehaviourInterface, ComponentInterface> behaviour)
		{
			// GetType() gives the concrete subclass, so counts are kept per component type, and
			// the finalizer removes that same type.
			ObjectCounter.AddInstance(GetType());
			// Parent cannot be null for an MVCBehaviourChild
			if (behaviour == null)
			{
				Logger.LogRed("ERROR", "Behaviour for TypedBehaviourComponent cannot be null.");
				// Debug.Break only pauses the editor player; construction continues and stores the
				// null behaviour.
				UnityEngine.Debug.Break();
			}
			m_Behaviour = behaviour;
			m_RealComponentBridge = new IxteFenTypedComponentBaseRef<BehaviourType, BehaviourInterface, ComponentInterface>(this);
			// The ComponentType constraint requires ComponentInterface, so this cast succeeds for
			// a subclass that passes itself as ComponentType. The cast goes through object because
			// the compiler cannot convert the generic base to a type parameter directly.
			m_ThisInstance = (ComponentInterface)(object)this;
		}
		
		~IxteFenTypedComponentBase()
		{
			ObjectCounter.RemoveInstance(GetType());
		}		
		
		
		// ------------------------------------------------------------------------------------------
		// Public utility methods to access business logic objects
		// ------------------------------------------------------------------------------------------

		public BehaviourType BehaviourTyped
		{
			get { return m_Behaviour; }
		}

		public ComponentInterface ComponentTyped
		{
			get { return m_ThisInstance; }
		}

		/// <summary>
		/// The bridge is created once in the constructor and wraps this component, so every call
		/// returns the same instance.
		/// </summary>
		public IxteFenTypedComponentBaseRef<BehaviourType, BehaviourInterface, ComponentInterface> ReferenceBridge
		{
			get { return m_RealComponentBridge; }
		}

		public static implicit operator ComponentInterface( IxteFenTypedComponentBase<BehaviourType, BehaviourInterface, ComponentType, ComponentInterface> component )
		{
			return (ComponentInterface)(object)component;
		}
		
		// ------------------------------------------------------------------------------------------
		// Methods that replaces the inherited interface methods defined by DecoratorMonoBehaviour
		// ------------------------------------------------------------------------------------------

		public virtual void Initialize()
		{
		}

		public virtual void ShutDown()
		{
		}

		public virtual void OnUpdate(float updateTime)
		{
		}

		public virtual void OnFixedUpdate()
		{
		}

		public virtual void OnLateUpdate()
		{
		}

		public virtual void OnBecameVisible()
		{
		}

		public virtual void OnBecameInvisible()
		{
		}
	}
}// Namespace: DecoratableBehaviour
