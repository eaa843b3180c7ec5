/*
 * Defines what a ball behaviour component must offer, plus a generic base that implements every
 * member as a no-op, so a concrete component overrides only what it needs. Ball forwards its
 * public calls to its current component. In this base, the two Precompute methods return the given
 * direction unchanged, IsFree returns true, ControllerShouldExitState returns false, and the rest
 * do nothing. SubclassType ties the base to its own concrete type through
 * IxteFenTypedComponentBase.
 */
namespace Foosball.Ball
{
	using Sports.Observation;

	using Sports.Actor;

	using MelvoNia.Constants;

	using UnityEngine;

	using JalbeVio.DecoratableBehaviour;

	/// <summary>
	/// The contract Ball uses to drive ball behaviour. The time argument of the shoot and pass
	/// methods is passed by reference, so an implementation can read and update the caller's value.
	/// </summary>
	public interface IBallComponent : IActorComponent
	{
		Ball Ball { get; }

		void OnAnimatorMove();
		void OnAnimatorIK(int layer);
		
		void Idle ();

		void Move(Vector3 direction);

		void PrepareShoot(float gaugePercent);
		void Shoot();
		void GiveShootSpeed( Vector3 direction, ref float time, float power, Game.EShootType shootType );
		Vector3 PrecomputeShootSpeed( Vector3 direction, ref float time, float power, Game.EShootType shootType );

		void BlockToPosition (Vector3 position);
		void Pass();
		void GivePassSpeed( Vector3 direction, Vector3 destination, ref float time, float power, Game.EPassType passType );
		Vector3 PrecomputePassSpeed( Vector3 direction, Vector3 ballDestination, ref float time, float power, Game.EPassType passType );

		void Dribble();

		void ResetCollisionInfo(Collision collisionInfo);

		/// <summary>
		/// The new modifier hides members of the same name inherited from the base interfaces.
		/// </summary>
		new void OnRenderObject();
		new void OnPostRender();
		
		void ComputeFreeMove();
		void ComputeTookMove(Transform inTransform, float animationTime);
		void ResyncAnimation(float animationTime, Vector3 animationDeltaSpeed);
		
		void Teleport (Vector3 position);
		void UnblockBallPosition ();
		void ResetSpeed ();
		bool IsFree ();
	}

	public abstract class ABallComponentBase <SubclassType> : 
		IxteFenTypedComponentBase<Ball, IBall, SubclassType, IBallComponent>, IBallComponent where SubclassType : IxteFenTypedComponentBase<Ball, IBall, SubclassType, IBallComponent>, IBallComponent
	{
		/// <summary>
		/// Hands the owning ball to the typed base, which exposes it as BehaviourTyped for the Ball
		/// property.
		/// </summary>
		public ABallComponentBase(Ball ball) : base(ball) {}

		#region XKAttributes

		public Ball Ball { get { return BehaviourTyped; } }

		#endregion

		#region IActorComponent

		public virtual void OnAnimatorMove() { }
		public virtual void OnRenderObject() { }
		public virtual void OnPostRender() { }
		public virtual void OnAnimatorIK(int layerIndex) { }

		public virtual void OnControllerStateEnter(int stateIdentifier) { }
		public virtual void OnControllerStateExit(int stateIdentifier) { }
		public virtual bool ControllerShouldExitState(int stateIdentifier) { return false; }
		public virtual void OnControllerStateUpdate(int stateIdentifier) { }
		public virtual void OnControllerStateFixedUpdate(int stateIdentifier) { }
		public virtual void OnControllerStateLateUpdate(int stateIdentifier) { }

		#endregion

		#region IBallComponent

		public virtual void Idle () {}
		
		public virtual void Move(UnityEngine.Vector3 direction) {}
		
		public virtual void PrepareShoot(float gaugePercent) {}
		
		public virtual void Shoot() {}
		
		public virtual void GiveShootSpeed( UnityEngine.Vector3 direction, ref float time, float power, Game.EShootType shootType ) {}

		/// <summary>
		/// Echoing the input direction matches what Ball returns when it has no component, so
		/// callers get the same fallback either way.
		/// </summary>
		public virtual UnityEngine.Vector3 PrecomputeShootSpeed( UnityEngine.Vector3 direction, ref float time, float power, Game.EShootType shootType ) { return direction; }
		
		public virtual void BlockToPosition (UnityEngine.Vector3 target) {}

		public virtual void UnblockBallPosition() {}

		public virtual void Pass() {}
		
		public virtual void GivePassSpeed( UnityEngine.Vector3 direction, UnityEngine.Vector3 ballDestination, ref float time, float power, Game.EPassType passType ) {}
		public virtual UnityEngine.Vector3 PrecomputePassSpeed( UnityEngine.Vector3 direction, UnityEngine.Vector3 ballDestination, ref float time, float power, Game.EPassType passType ) { return direction; }
		
		public virtual void Dribble() {}

		public virtual void Teleport(UnityEngine.Vector3 position) {}
		
		public virtual void ResyncAnimation(float animationTime, UnityEngine.Vector3 animationDeltaSpeed) {}
		
		public virtual void ComputeFreeMove() {}
		
		public virtual void ComputeTookMove(UnityEngine.Transform inTransform, float animationTime) {}
		
		public virtual void ResetCollisionInfo(UnityEngine.Collision collisionInfo){}

		public virtual void ResetSpeed() {}
		/// <summary>
		/// A component that does not override this counts the ball as free, the same result
		/// Ball.IsFree gives with no component.
		/// </summary>
		public virtual bool IsFree() { return true; }

		#endregion
	}
}
