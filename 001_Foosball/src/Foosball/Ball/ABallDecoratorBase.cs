/*
 * Passes every IBallComponent call of a ball decorator on to the wrapped internal component. A
 * subclass overrides only the calls it changes and calls base to keep the inner component working.
 * Each member first checks InternalComponent for null. With no inner component, void calls do
 * nothing and calls that return a value use fixed answers: ControllerShouldExitState gives false,
 * both Precompute methods give the direction back unchanged, IsFree gives true and Ball gives
 * null. The ref time argument is handed straight down, so whatever the inner component writes into
 * it reaches the caller.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.DecoratableBehaviour;

namespace Foosball.Ball
{
    /// <summary>
    /// Base abstract class for a ball's decorator.
    /// Define some basics for all ball's decorators, forwarding each call to the internal component
    /// </summary>
    /// <typeparam name="SubclassType">Type of the instantiated child class.</typeparam>
    public abstract class ABallDecoratorBase<SubclassType> : IxteFenTypedDecoratorBase<Ball, IBall, SubclassType, IBallComponent>,
        IBallComponent where SubclassType : IxteFenTypedDecoratorBase<Ball, IBall, SubclassType, IBallComponent>, IBallComponent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ABallDecoratorBase{SubclassType}"/> class.
        /// </summary>
        /// <param name="internalComponent">Internal component.</param>
        public ABallDecoratorBase(IxteFenTypedComponentInterface<Ball, IBall, IBallComponent> internalComponent)
            : base(internalComponent)
        {
        }

        /// <summary>
        /// The render and animator hooks below carry no logic of their own here; a subclass
        /// overrides one and calls base so the inner component still receives the event.
        /// </summary>
        public virtual void OnAnimatorMove()
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.OnAnimatorMove();
            }
        }

        public virtual void OnPostRender()
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.OnPostRender();
            }
        }

        public virtual void OnRenderObject()
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.OnRenderObject();
            }
        }

        /// <summary>
        /// The layer index goes down unchanged; the decorator neither checks nor remaps it.
        /// </summary>
        public virtual void OnAnimatorIK(int layerIndex)
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.OnAnimatorIK(layerIndex);
            }
        }

        /// <summary>
        /// The controller state hooks forward the same state identifier they receive, so a state
        /// machine driving the outer decorator drives the whole chain in step.
        /// </summary>
        public virtual void OnControllerStateEnter(int stateIdentifier)
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.OnControllerStateEnter(stateIdentifier);
            }
        }

        public virtual void OnControllerStateExit(int stateIdentifier)
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.OnControllerStateExit(stateIdentifier);
            }
        }

        public virtual bool ControllerShouldExitState(int stateIdentifier)
        {
            // Starting from false makes the result equal to the inner answer. With no inner
            // component the controller is never asked to leave the state.
            bool result = false;
            if (this.InternalComponent != null)
            {
                // The OR lets an overriding subclass combine its own exit condition with the inner
                // one without hiding an exit the inner component asks for.
                result |= this.InternalComponent.ControllerShouldExitState(stateIdentifier);
            }

            return result;
        }

        public virtual void OnControllerStateUpdate(int stateIdentifier)
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.OnControllerStateUpdate(stateIdentifier);
            }
        }

        public virtual void OnControllerStateFixedUpdate(int stateIdentifier)
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.OnControllerStateFixedUpdate(stateIdentifier);
            }
        }

        public virtual void OnControllerStateLateUpdate(int stateIdentifier)
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.OnControllerStateLateUpdate(stateIdentifier);
            }
        }

        public virtual void Idle()
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.Idle();
            }
        }

        public virtual void Move(Vector3 direction)
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.Move(direction);
            }
        }

        public virtual void PrepareShoot(float gaugePercent)
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.PrepareShoot(gaugePercent);
            }
        }

        public virtual void Shoot()
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.Shoot();
            }
        }

        /// <summary>
        /// The time passed by ref is filled in by the inner component; with no inner component it
        /// keeps the caller's value.
        /// </summary>
        public virtual void GiveShootSpeed(
            UnityEngine.Vector3 direction,
            ref float time,
            float power,
            MelvoNia.Constants.Game.EShootType shootType)
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.GiveShootSpeed(direction, ref time, power, shootType);
            }
        }

        public virtual UnityEngine.Vector3 PrecomputeShootSpeed(
            UnityEngine.Vector3 direction,
            ref float time,
            float power,
            MelvoNia.Constants.Game.EShootType shootType)
        {
            if (this.InternalComponent != null)
            {
                // The inner result is returned as is, including the time it writes, so callers can
                // use the pair for aiming before GiveShootSpeed launches the ball.
                return this.InternalComponent.PrecomputeShootSpeed(direction, ref time, power, shootType);
            }

            // Without an inner component the direction itself serves as the velocity, and time
            // stays as passed.
            return direction;
        }

        /// <summary>
        /// Block and unblock are forwarded separately, so a decorator that overrides one should
        /// also override the other to keep them paired.
        /// </summary>
        public virtual void BlockToPosition(UnityEngine.Vector3 target)
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.BlockToPosition(target);
            }
        }

        public virtual void UnblockBallPosition()
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.UnblockBallPosition();
            }
        }

        public virtual void Pass()
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.Pass();
            }
        }

        public virtual void GivePassSpeed(UnityEngine.Vector3 direction, 
            UnityEngine.Vector3 ballDestination, 
            ref float time, 
            float power, 
            MelvoNia.Constants.Game.EPassType passType)
        {
            if (this.InternalComponent != null)
            {
                // Both the direction and the explicit destination are passed down, because the
                // inner component may aim at either depending on the pass type.
                this.InternalComponent.GivePassSpeed(direction, ballDestination, ref time, power, passType);
            }
        }

        public virtual UnityEngine.Vector3 PrecomputePassSpeed(UnityEngine.Vector3 direction,
            UnityEngine.Vector3 ballDestination,
            ref float time,
            float power,
            MelvoNia.Constants.Game.EPassType passType)
        {
            if (this.InternalComponent != null)
            {
                return this.InternalComponent.PrecomputePassSpeed(direction, ballDestination, ref time, power, passType);
            }

            // Same fallback as PrecomputeShootSpeed: the direction is returned unchanged and time
            // is left untouched.
            return direction;
        }

        public virtual void Dribble()
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.Dribble();
            }
        }

        public virtual void Teleport(UnityEngine.Vector3 position)
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.Teleport(position);
            }
        }

        public virtual void ResyncAnimation(float animationTime, UnityEngine.Vector3 animationDeltaSpeed)
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.ResyncAnimation(animationTime, animationDeltaSpeed);
            }
        }

        public virtual void ComputeFreeMove()
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.ComputeFreeMove();
            }
        }

        public virtual void ComputeTookMove(Transform inTransform, float animationTime)
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.ComputeTookMove(inTransform, animationTime);
            }
        }

        /// <summary>
        /// The collision object is passed by reference to the inner component, not copied.
        /// </summary>
        public virtual void ResetCollisionInfo(Collision collisionInfo)
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.ResetCollisionInfo(collisionInfo);
            }
        }

        public virtual void ResetSpeed()
        {
            if (this.InternalComponent != null)
            {
                this.InternalComponent.ResetSpeed();
            }
        }

        public virtual bool IsFree()
        {
            if (this.InternalComponent != null)
            {
                return this.InternalComponent.IsFree();
            }

            // With nothing to ask, the ball counts as free, not held.
            return true;
        }

        /// <summary>
        /// This property is not virtual, so subclasses cannot replace it. Code that reads Ball
        /// through a decorator always gets the inner component's ball.
        /// </summary>
        public Ball Ball
        {
            get
            {
                if (this.InternalComponent != null)
                {
                    return this.InternalComponent.Ball;
                }     

                // Null comes back only when there is no inner component. BallDecoratorDebug reads
                // Ball in its constructor, so it needs a non-null inner component.
                return null;
            }
        }
    }
}	// namespace Foosball.Ball
