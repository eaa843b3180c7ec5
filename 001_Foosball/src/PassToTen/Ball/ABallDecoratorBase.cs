/*
 * Forwards every ball and actor call to a wrapped inner component, so a decorator subclass
 * overrides only the calls it changes and calls base to pass each one on down the chain. Every
 * forwarder first checks InternalComponent for null; with nothing wrapped, void calls do nothing,
 * ControllerShouldExitState returns false, PrecomputePassSpeed returns the direction unchanged,
 * IsFree returns true and Ball returns null.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.DecoratableBehaviour;
using static MelvoNia.Constants.Game;
using Sports.Actor;

namespace PassToTen.Ball
{
    /// <summary>
    /// SubclassType is the deriving decorator itself, as in BallDecoratorDebug :
    /// ABallDecoratorBase&lt;BallDecoratorDebug&gt;; the constraint makes it match this same base
    /// with the same Ball, IBall and IBallComponent arguments.
    /// </summary>
    public abstract class ABallDecoratorBase<SubclassType> : IxteFenTypedDecoratorBase<Ball, IBall, SubclassType, IBallComponent>, IBallComponent
        where SubclassType : IxteFenTypedDecoratorBase<Ball, IBall, SubclassType, IBallComponent>, IBallComponent
    {
        /// <summary>
        /// Hands the wrapped component to the base type; the forwarders read it back through
        /// InternalComponent, and it may be null, which each of them allows for.
        /// </summary>
        public ABallDecoratorBase(
            IxteFenTypedComponentInterface<Ball, IBall, IBallComponent> internalComponent
            )
            : base(internalComponent)
        {

        }

        #region IActorComponent Interface
        /// <summary>
        /// Every forwarder in this region passes its arguments through unchanged, so an override
        /// that skips the base call stops that call at this decorator.
        /// </summary>
        public virtual void OnAnimatorMove()
        {
            if (InternalComponent != null)
            {
                InternalComponent.OnAnimatorMove();
            }
        }

        public virtual void OnPostRender()
        {
            if (InternalComponent != null)
            {
                InternalComponent.OnPostRender();
            }
        }

        public virtual void OnRenderObject()
        {
            if (InternalComponent != null)
            {
                InternalComponent.OnRenderObject();
            }
        }

        public virtual void OnAnimatorIK(int layerIndex)
        {
            if (InternalComponent != null)
            {
                InternalComponent.OnAnimatorIK(layerIndex);
            }
        }

        public virtual void OnControllerStateEnter(int stateIdentifier)
        {
            if (InternalComponent != null)
            {
                InternalComponent.OnControllerStateEnter(stateIdentifier);
            }
        }

        public virtual void OnControllerStateExit(int stateIdentifier)
        {
            if (InternalComponent != null)
            {
                InternalComponent.OnControllerStateExit(stateIdentifier);
            }
        }


        /// <summary>
        /// Starts at false and ORs in the inner answer, so false | x gives the inner result
        /// unchanged; with no inner component the state is never asked to exit.
        /// </summary>
        public virtual bool ControllerShouldExitState(int stateIdentifier)
        {
            bool result = false;
            if (InternalComponent != null)
            {
                result |= InternalComponent.ControllerShouldExitState(stateIdentifier);
            }
            return result;
        }

        public virtual void OnControllerStateUpdate(int stateIdentifier)
        {
            if (InternalComponent != null)
            {
                InternalComponent.OnControllerStateUpdate(stateIdentifier);
            }
        }

        public virtual void OnControllerStateFixedUpdate(int stateIdentifier)
        {
            if (InternalComponent != null)
            {
                InternalComponent.OnControllerStateFixedUpdate(stateIdentifier);
            }
        }

        public virtual void OnControllerStateLateUpdate(int stateIdentifier)
        {
            if (InternalComponent != null)
            {
                InternalComponent.OnControllerStateLateUpdate(stateIdentifier);
            }
        }
        #endregion

        #region IBallComponent Interface
        public virtual void Idle()
        {
            if (InternalComponent != null)
            {
                InternalComponent.Idle();
            }
        }

        public virtual void Move(Vector3 direction)
        {
            if (InternalComponent != null)
            {
                InternalComponent.Move(direction);
            }
        }

        public virtual void Pass()
        {
            if (InternalComponent != null)
            {
                InternalComponent.Pass();
            }
        }

        /// <summary>
        /// time is passed by ref so the inner component can rewrite the pass duration and the
        /// caller reads the new value after this returns; with no inner component time is left as
        /// given and no speed is applied.
        /// </summary>
        public virtual void GivePassSpeed(Vector3 direction, Vector3 ballDestination, ref float time, float power, EPassType passType)
        {
            if (InternalComponent != null)
            {
                InternalComponent.GivePassSpeed(direction, ballDestination, ref time, power, passType);
            }
        }

        public virtual Vector3 PrecomputePassSpeed(Vector3 direction, Vector3 ballDestination, ref float time, float power, EPassType passType)
        {
            if (InternalComponent != null)
            {
                return InternalComponent.PrecomputePassSpeed(direction, ballDestination, ref time, power, passType);
            }
            else
            {
                // Fallback when nothing is wrapped: the direction vector itself is returned as the
                // velocity and time stays as the caller passed it.
                return direction;
            }
        }

        public virtual void Dribble()
        {
            if (InternalComponent != null)
            {
                InternalComponent.Dribble();
            }
        }

        public virtual void Teleport(Vector3 position)
        {
            if (InternalComponent != null)
            {
                InternalComponent.Teleport(position);
            }
        }

        public virtual void ResyncAnimation(float animationTime, Vector3 animationDeltaSpeed)
        {
            if (InternalComponent != null)
            {
                InternalComponent.ResyncAnimation(animationTime, animationDeltaSpeed);
            }
        }

        public virtual void ComputeFreeMove()
        {
            if (InternalComponent != null)
            {
                InternalComponent.ComputeFreeMove();
            }
        }

        public virtual void ComputeTookMove(Transform inTransform, float animationTime)
        {
            if (InternalComponent != null)
            {
                InternalComponent.ComputeTookMove(inTransform, animationTime);
            }
        }

        public virtual void ResetCollisionInfo(Collision collisionInfo)
        {
            if (InternalComponent != null)
            {
                InternalComponent.ResetCollisionInfo(collisionInfo);
            }
        }

        public virtual void ResetSpeed()
        {
            if (InternalComponent != null)
            {
                InternalComponent.ResetSpeed();
            }
        }

        /// <summary>
        /// With no inner component the ball is reported as free rather than held.
        /// </summary>
        public virtual bool IsFree()
        {
            return InternalComponent != null ? InternalComponent.IsFree() : true;
        }

        /// <summary>
        /// Not virtual, so subclasses cannot replace it; BallDecoratorDebug reads it in its
        /// constructor, so the wrapped component must already be set when that decorator is built.
        /// </summary>
        public Ball Ball
        {
            get { return InternalComponent != null ? InternalComponent.Ball : null; }
        }
        #endregion
    }
}
