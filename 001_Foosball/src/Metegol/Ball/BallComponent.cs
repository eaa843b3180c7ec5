/*
 * Base for ball behaviour components. Every hook Ball can call is an empty virtual default, so a
 * concrete component overrides only the actions it supports. The defaults are: Precompute methods
 * return the direction unchanged, IsFree returns true, and ControllerShouldExitState returns
 * false. SubclassType names the concrete component itself, so the generic base is typed to it.
 */
using UnityEngine;
using JalbeVio.DecoratableBehaviour;
using static MelvoNia.Constants.Game;
using Sports.Actor;

namespace Metegol.Ball
{
	public abstract class ABallComponentBase<SubclassType> : IxteFenTypedComponentBase<Ball, IBall, SubclassType, IBallComponent>, IBallComponent, IActorComponent 
		where SubclassType : IxteFenTypedComponentBase<Ball, IBall, SubclassType, IBallComponent>, IBallComponent
	{
		public ABallComponentBase(Ball ball) : base(ball) {}
		
		// -- UnityLogicFunctions --
		public virtual void OnAnimatorMove() {}
		public virtual void OnRenderObject() {}
		public virtual void OnPostRender() {}
		public virtual void OnAnimatorIK(int layerIndex) {}
		
		public virtual void OnControllerStateEnter(int stateIdentifier) {}
		public virtual void OnControllerStateExit(int stateIdentifier) {}
		/// <summary>
		/// Returning false keeps the controller in its current state unless a subclass decides
		/// otherwise.
		/// </summary>
		public virtual bool ControllerShouldExitState(int stateIdentifier) {return false; }
		public virtual void OnControllerStateUpdate(int stateIdentifier) {}
		public virtual void OnControllerStateFixedUpdate(int stateIdentifier) {}
		public virtual void OnControllerStateLateUpdate(int stateIdentifier) {}
		
		public virtual void Idle() {}
		public virtual void Move(Vector3 direction) {}
		
		public virtual void PrepareShoot(float gaugePercent) {}
		public virtual void Shoot() {}
		
		public virtual void GiveShootSpeed(Vector3 direction, ref float time, float power, EShootType shootType)  {}
		/// <summary>
		/// The default returns the input direction itself, so a caller using the result as a speed
		/// gets that vector unscaled.
		/// </summary>
		public virtual Vector3 PrecomputeShootSpeed(Vector3 direction, ref float time, float power, EShootType shootType) { return direction; }
		
		public virtual void BlockToPosition(Vector3 target) {}
		public virtual void UnblockBallPosition() {}
		
		public virtual void Pass() {}
		
		public virtual void GivePassSpeed(Vector3 direction, Vector3 ballDestination, ref float time, float power, EPassType passType)  {}
		public virtual Vector3 PrecomputePassSpeed(Vector3 direction, Vector3 ballDestination, ref float time, float power, EPassType passType)  { return direction; }
		public virtual void Dribble() {}
		
		public virtual void Teleport(Vector3 position) {}
		
		public virtual void ResyncAnimation(float animationTime, Vector3 animationDeltaSpeed) {}
		
		public virtual void ComputeFreeMove() {}
		
		public virtual void ComputeTookMove(Transform inTransform, float animationTime) {}
		
		public virtual void ResetCollisionInfo(Collision collisionInfo) {}
		public virtual void ResetSpeed() {}
		/// <summary>
		/// Defaults to free, the same answer Ball gives when it has no component.
		/// </summary>
		public virtual bool IsFree() {return true; }
		
		// -- Accesseurs --
		public Ball Ball { get { return this.BehaviourTyped; } }
	}
	
	/// <summary>
	/// Component that keeps every default. Unlike having no component at all, Ball.ResetSpeed then
	/// does nothing instead of zeroing the rigidbody velocity.
	/// </summary>
	public class BallComponentDefault : ABallComponentBase<BallComponentDefault>, IBallComponent, IActorComponent
	{
		public BallComponentDefault(Ball ball) : base (ball) {}
	}
}
