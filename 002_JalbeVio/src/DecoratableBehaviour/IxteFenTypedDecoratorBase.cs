/*
 * Wraps another typed component and forwards each lifecycle call to it, so decorators can be
 * stacked around a concrete component. The constructor passes the wrapped component's behaviour to
 * the base class, so the decorator attaches to the same behaviour as the component it wraps. Each
 * instance is counted in ObjectCounter when constructed and uncounted in its finalizer.
 */
using UnityEngine;
using JalbeVio;

namespace JalbeVio.DecoratableBehaviour
{
	public abstract class IxteFenTypedDecoratorBase<BehaviourType, BehaviourInterface, ComponentType, ComponentInterface> :
						  IxteFenTypedComponentBase<BehaviourType, BehaviourInterface, ComponentType, ComponentInterface>
		where BehaviourType : IxteFenTyped<BehaviourType, BehaviourInterface, ComponentInterface>, BehaviourInterface
		where ComponentType : IxteFenTypedComponentBase<BehaviourType, BehaviourInterface, ComponentType, ComponentInterface>, ComponentInterface
	{
		protected IxteFenTypedComponentInterface<BehaviourType, BehaviourInterface, ComponentInterface> m_InternalComponent = null;

		/// <summary>
		/// Callers get the wrapped component through its typed interface, or the default value when
		/// nothing is wrapped.
		/// </summary>
		protected ComponentInterface InternalComponent
		{
			get
			{
				if (m_InternalComponent != null)
				{
					return m_InternalComponent.ComponentTyped;
				}
				else
				{
					return default(ComponentInterface);
				}
			}
		}
		
		/// <summary>
		/// A null component is logged and Debug.Break pauses the editor, but construction still
		/// completes with no inner component. Every forwarding method then does nothing, and
		/// InternalComponent yields the default value.
		/// </summary>
		protected IxteFenTypedDecoratorBase(IxteFenTypedComponentInterface<BehaviourType, BehaviourInterface, ComponentInterface> internalComponent)
			: base(internalComponent != null ? (IxteFenTyped<BehaviourType, BehaviourInterface, ComponentInterface>)internalComponent.BehaviourTyped : null)
		{
			ObjectCounter.AddInstance(GetType());
			
			if (internalComponent == null)
			{
				Logger.LogRed("ERROR", "IxteFenTypedDecorator must have an IxteFenTypedComponent.");
				Debug.Break();
			}
			
			m_InternalComponent = internalComponent;
		}

		/// <summary>
		/// This runs only when the garbage collector finalizes the object. The count therefore
		/// drops some time after the decorator stops being used, not at the moment it is discarded.
		/// </summary>
		~IxteFenTypedDecoratorBase()
		{
			ObjectCounter.RemoveInstance(GetType());
		}

		public override void Initialize()
		{
			if (m_InternalComponent != null)
				m_InternalComponent.Initialize();
		}

		public override void OnUpdate(float updateTime)
		{
			if (m_InternalComponent != null)
				m_InternalComponent.OnUpdate(updateTime);
		}

		public override void OnFixedUpdate()
		{
			if (m_InternalComponent != null)
				m_InternalComponent.OnFixedUpdate();
		}

		public override void OnLateUpdate()
		{
			if (m_InternalComponent != null)
				m_InternalComponent.OnLateUpdate();
		}

		public override void OnBecameVisible()
		{
			if (m_InternalComponent != null)
				m_InternalComponent.OnBecameVisible();
		}

		public override void OnBecameInvisible()
		{
			if (m_InternalComponent != null)
				m_InternalComponent.OnBecameInvisible();
		}
	}
}
