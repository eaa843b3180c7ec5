/*
 * Provides the base ball component, in which each hook and command is an empty virtual. By default
 * it reports the ball as free, never asks a controller state to exit, and returns the pass
 * direction unchanged from PrecomputePassSpeed. BallComponentDefault subclasses it without
 * overrides, so a ball using it ignores commands. Concrete components override only what they need
 * and reach their ball through Ball.
 */
using Sports.Actor;
using Sports.Field;
using UnityEngine;

using PassToTen.Avatar;
using PassToTen.Avatar.States;
using PassToTen.Observation;

using static MelvoNia.Constants.Game;

using JalbeVio;

namespace PassToTen.Ball
{
	/// <summary>
	/// Abstract Base class acting as model for the Ball component.
	/// </summary>
	public abstract class ABallComponentBase<SubclassType> :
		JalbeVio.DecoratableBehaviour.IxteFenTypedComponentBase<Ball, IBall, SubclassType, IBallComponent>,
		IBallComponent
			where SubclassType : JalbeVio.DecoratableBehaviour.IxteFenTypedComponentBase<Ball, IBall, SubclassType, IBallComponent>, IBallComponent
	{

		public ABallComponentBase(Ball ball)
			: base (ball)
		{
		}

		public virtual void OnAnimatorMove() {
		}

		public virtual void OnRenderObject() {
		}

		public virtual void OnPostRender() {
		}

		public virtual void OnAnimatorIK(int layerIndex) {
		}

		public virtual void OnControllerStateEnter(int stateIdentifier) {
		}

		public virtual void OnControllerStateExit(int stateIdentifier) {
		}

		/// <summary>
		/// Returning false means the component never forces a controller state to exit unless a
		/// subclass overrides this.
		/// </summary>
		public virtual bool ControllerShouldExitState(int stateIdentifier)
		{
			return (false);
		}

		public virtual void OnControllerStateUpdate(int stateIdentifier) {
		}

		public virtual void OnControllerStateFixedUpdate(int stateIdentifier) {
		}

		public virtual void OnControllerStateLateUpdate(int stateIdentifier) {
		}


		public virtual void Idle() {
			
		}
		
		public virtual void Move(Vector3 direction) {

		}
		
		public virtual void Pass() {

		}

        public virtual void GivePassSpeed(Vector3 direction,
									Vector3 ballDestination,
									ref float time,
									float power,
									EPassType passType) {

		}

        public virtual Vector3 PrecomputePassSpeed(Vector3 direction,
									Vector3 ballDestination,
									ref float time,
									float power,
									EPassType passType) {
            // Leaves time untouched and echoes direction, which matches what Ball returns when no
            // component is attached.
            return direction;
		}

		public virtual void Dribble() {

		}

		public virtual void Teleport(Vector3 position) {

		}

		public virtual void ResyncAnimation(float animationTime, Vector3 animationDeltaSpeed) {

		}

		public virtual void ComputeFreeMove() {

		}

		public virtual void ComputeTookMove(Transform inTransform, float animationTime) {

		}

		public virtual void ResetCollisionInfo(Collision collisionInfo) {

		}

		public virtual void ResetSpeed() {

		}

		public virtual bool IsFree() {
			// Reports free by default, the same answer Ball gives when it has no component.
			return (true);
		}

		public Ball Ball {
			get {
                return BehaviourTyped; 
			}
		}
	}



	/// <summary>
	/// Defines the default (dummy) component for IBall.
	/// </summary>
	public class BallComponentDefault : ABallComponentBase<BallComponentDefault>
	{
		
		public BallComponentDefault(Ball ball)
			: base (ball)
		{
		}
	}
}
