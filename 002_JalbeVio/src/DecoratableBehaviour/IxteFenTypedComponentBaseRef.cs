/*
 * Wraps one typed component interface and forwards each lifecycle call to it: Initialize,
 * ShutDown, the three update ticks and the visibility changes. The wrapper keeps no state of its
 * own beyond that reference. Each wrapper is counted in ObjectCounter from construction until
 * finalization.
 */
using UnityEngine;
using JalbeVio.Performance;

namespace JalbeVio.DecoratableBehaviour
{
	public sealed class IxteFenTypedComponentBaseRef<BehaviourType, BehaviourInterface, ComponentInterface> where BehaviourType : IxteFenTyped<BehaviourType, BehaviourInterface, ComponentInterface>, BehaviourInterface
	{
		private IxteFenTypedComponentInterface<BehaviourType, BehaviourInterface, ComponentInterface> m_RealComponent = null;
		
		public ComponentInterface RealComponentTyped
		{
			// Reads through to the wrapped interface on every access, so it always reflects the
			// current component.
			get{ return m_RealComponent.ComponentTyped; }
		}
		
		public IxteFenTypedComponentInterface<BehaviourType, BehaviourInterface, ComponentInterface> RealComponent
		{
			get{ return m_RealComponent; }
		}
		
		public IxteFenTypedComponentBaseRef(IxteFenTypedComponentInterface<BehaviourType, BehaviourInterface, ComponentInterface> componentInterface)
		{
			// Paired with RemoveInstance in the finalizer, so the count tracks live wrappers until
			// the garbage collector finalizes them.
			ObjectCounter.AddInstance(GetType());
			if (componentInterface == null)
			{
				Logger.LogRed("Error", "Error when creating component reference : Component is null");
				// Debug.Break only pauses the editor and does not throw, so construction carries
				// on and stores the value it was given.
				Debug.Break();
			}
			m_RealComponent = componentInterface;
		}
		
		~IxteFenTypedComponentBaseRef()
		{
			ObjectCounter.RemoveInstance(GetType());
		}
		
		/// <summary>
		/// From here on, each method passes its call through unchanged; when each is called is left
		/// to the owner.
		/// </summary>
		public void Initialize()
		{
			m_RealComponent.Initialize();
		}
		
		public void ShutDown()
		{
			m_RealComponent.ShutDown();
		}
		
		public void OnUpdate(float updateTime)
		{
			m_RealComponent.OnUpdate(updateTime);
		}
		
		public void OnFixedUpdate()
		{
			m_RealComponent.OnFixedUpdate();
		}

		public void OnLateUpdate()
		{
			m_RealComponent.OnLateUpdate();
		}

		public void OnBecameVisible()
		{
			m_RealComponent.OnBecameVisible();
		}

		public void OnBecameInvisible()
		{
			m_RealComponent.OnBecameInvisible();
		}
	}
}
