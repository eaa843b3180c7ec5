/*
 * Forwards every ball call to a wrapped inner component, so a concrete decorator can override only
 * the calls it changes and pass the rest down the chain. Each method checks InternalComponent for
 * null first. When nothing is wrapped, void calls do nothing and value-returning calls fall back
 * to a default: a null Ball, false, the unchanged input direction, or true for IsFree.
 * SubclassType is the concrete decorator itself and is handed to the generic base together with
 * the Ball, IBall and IBallComponent types. An override that still wants the inner behaviour has
 * to call the base method.
 */
using Metegol.Ball;
using Sports;
using Sports.Actor;
using JalbeVio.DecoratableBehaviour;


using UnityEngine;
using JalbeVio;

using static MelvoNia.Constants.Game;
using MelvoNia.Constants.Event;

using XInputDotNetPure;
using JalbeVio.Physics;


namespace Metegol.Ball
{
    /// <summary>
    /// Self-referencing generic: SubclassType must derive from the same typed decorator base and
    /// implement IBallComponent, as BallDecoratorDebug does by declaring itself
    /// ABallDecoratorBase&lt;BallDecoratorDebug&gt;.
    /// </summary>
    public abstract class ABallDecoratorBase<SubclassType> :
        IxteFenTypedDecoratorBase<Ball, IBall, SubclassType, IBallComponent>,
        IBallComponent where SubclassType : IxteFenTypedDecoratorBase<Ball, IBall, SubclassType, IBallComponent>, IBallComponent
    {
        #region Constructors

        /// <summary>
        /// The inner component, which may itself be another decorator, is passed to the base class
        /// and read back through InternalComponent by every method below.
        /// </summary>
        public ABallDecoratorBase(IxteFenTypedComponentInterface<Ball, IBall, IBallComponent> internalComponent)
            : base(internalComponent)
        {
        }

        #endregion Constructors

        #region Interface functions

        #region Properties

        /// <summary>
        /// Reads the Ball through the wrapped layer, so a chain of decorators resolves to the
        /// innermost component's ball; null only when this layer wraps nothing.
        /// </summary>
        public Ball Ball
        {
            get
            {
                if (InternalComponent != null)
                {
                    return InternalComponent.Ball;
                }

                return null;
            }
        }

        #endregion Properties

        #region Internal update cycle and Unity MonoBehavior functions

        /// <summary>
        /// Pass-through for the animator root-motion hook; skipped silently when no inner component
        /// is set.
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

        /// <summary>
        /// Controller state hooks carry the state identifier unchanged to the inner component.
        /// </summary>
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
        /// Starts at false and ORs in the inner answer, so with no inner component a state is never
        /// asked to exit; an override can OR in its own condition the same way.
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
        #endregion Internal update cycle and Unity MonoBehavior functions

        #region Move functions

        /// <summary>
        /// Movement commands below are plain forwards and have no effect without an inner
        /// component.
        /// </summary>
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

        public virtual void PrepareShoot(float gaugePercent)
        {
            if (InternalComponent != null)
            {
                InternalComponent.PrepareShoot(gaugePercent);
            }
        }

        public virtual void Shoot()
        {
            if (InternalComponent != null)
            {
                InternalComponent.Shoot();
            }
        }

        /// <summary>
        /// time is passed by ref so the inner component can write the computed flight time back to
        /// the caller.
        /// </summary>
        public virtual void GiveShootSpeed(Vector3 direction, ref float time, float power, EShootType shootType)
        {
            if (InternalComponent != null)
            {
                InternalComponent.GiveShootSpeed(direction, ref time, power, shootType);
            }
        }

        /// <summary>
        /// Same ref contract as GiveShootSpeed: the inner component may overwrite time.
        /// </summary>
        public virtual Vector3 PrecomputeShootSpeed(Vector3 direction, ref float time, float power, EShootType shootType)
        {
            if (InternalComponent != null)
            {
                return InternalComponent.PrecomputeShootSpeed(direction, ref time, power, shootType);
            }

            // Fallback when nothing is wrapped: the raw direction is returned as the velocity and
            // time keeps the value the caller passed.
            return direction;
        }

        public virtual void BlockToPosition(Vector3 target)
        {
            if (InternalComponent != null)
            {
                InternalComponent.BlockToPosition(target);
            }
        }

        public virtual void UnblockBallPosition()
        {
            if (InternalComponent != null)
            {
                InternalComponent.UnblockBallPosition();
            }
        }

        public virtual void Pass()
        {
            if (InternalComponent != null)
            {
                InternalComponent.Pass();
            }
        }

        public virtual void GivePassSpeed(Vector3 direction, Vector3 ballDestination, ref float time, float power, EPassType passType)
        {
            if (InternalComponent != null)
            {
                InternalComponent.GivePassSpeed(direction, ballDestination, ref time, power, passType);
            }
        }

        /// <summary>
        /// ballDestination and passType reach the inner component unchanged, and time can be
        /// rewritten there.
        /// </summary>
        public virtual Vector3 PrecomputePassSpeed(Vector3 direction, Vector3 ballDestination, ref float time, float power, EPassType passType)
        {
            if (InternalComponent != null)
            {
                return InternalComponent.PrecomputePassSpeed(direction, ballDestination, ref time, power, passType);
            }
            // Same fallback as PrecomputeShootSpeed: the direction itself is returned and time is
            // untouched.
            return direction;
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

        #endregion Move functions

        #region Various functions

        /// <summary>
        /// Animation time and delta speed are forwarded as given.
        /// </summary>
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

        /// <summary>
        /// inTransform is the transform the inner component will make the ball follow.
        /// </summary>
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
        /// Reports whether the ball is loose according to the inner component.
        /// </summary>
        public virtual bool IsFree()
        {
            if (InternalComponent != null)
            {
                return InternalComponent.IsFree();
            }

            // With nothing wrapped the ball counts as free, the same state the standard component
            // starts in.
            return true;
        }

        #endregion Various functions

        #endregion Interface functions
    }
}
