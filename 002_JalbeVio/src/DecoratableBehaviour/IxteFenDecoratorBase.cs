/*
 * Wraps another IxteFenComponentInterface and forwards each lifecycle call (initialize, update,
 * fixed and late update, visibility changes) to it. Decorators can therefore be stacked into a
 * chain that ends in a real component. Subclasses override the virtual methods to add behaviour
 * around the forwarded call, and each instance is tallied in ObjectCounter from construction until
 * finalization.
 */
using JalbeVio;

namespace JalbeVio.DecoratableBehaviour
{
	/// <summary>
	/// Decorators can be used to decorate IxteFenComponents and add behaviours.
	/// All the decorators manages themselves as IxteFens and they refer to the next decorator as an IxteFenComponent.
	/// </summary>
	public class IxteFenDecoratorBase : IxteFenComponentInterface
	{
		/// <summary>
		/// The wrapped component, which may itself be another decorator.
		/// </summary>
		protected readonly IxteFenComponentInterface m_InternalComponent;

		public IxteFenDecoratorBase(IxteFenComponentInterface internalComponent) 
		{
			// Counts live instances per concrete type. The finalizer removes the count, so the
			// tally drops only when the garbage collector runs it.
			ObjectCounter.AddInstance(this.GetType());
			
			// A null component is logged and pauses the editor but is still stored; the null
			// checks below then turn every forwarded call into a no-op.
			if (internalComponent == null)
			{
				Logger.LogRed("ERROR", "IxteFenDecorator must have an IxteFenComponent.");
				UnityEngine.Debug.Break();
			}
			m_InternalComponent = internalComponent;
		}
		
		~IxteFenDecoratorBase()
		{
			ObjectCounter.RemoveInstance(this.GetType());
		}
		
		//IxteFenComponentInterface implementation
		
		public virtual void Initialize() 
		{
			if (m_InternalComponent != null) { m_InternalComponent.Initialize(); }
		}

		/// <summary>
		/// Not virtual: the behaviour always comes from the innermost component, reached through
		/// the chain.
		/// </summary>
		public IxteFen Behaviour 
		{
			get
			{
				if (m_InternalComponent != null) { return m_InternalComponent.Behaviour; }
				return null;
			}
		}

		/// <summary>
		/// Overrides can add work before or after calling base, which passes the call down the
		/// chain.
		/// </summary>
		public virtual void OnUpdate(float updateTime) 
		{
			if (m_InternalComponent != null) { m_InternalComponent.OnUpdate(updateTime); }
		}

		public virtual void OnFixedUpdate() 
		{
			if (m_InternalComponent != null) { m_InternalComponent.OnFixedUpdate(); }
		}

		public virtual void OnLateUpdate() 
		{
			if (m_InternalComponent != null) { m_InternalComponent.OnLateUpdate(); }
		}

		public virtual void OnBecameVisible() 
		{
			if (m_InternalComponent != null) { m_InternalComponent.OnBecameVisible(); }
		}
		
		public virtual void OnBecameInvisible() 
		{
			if (m_InternalComponent != null) { m_InternalComponent.OnBecameInvisible(); }
		}

	}
}
