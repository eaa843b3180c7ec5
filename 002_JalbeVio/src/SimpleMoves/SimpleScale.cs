/*
 * Grows or shrinks localScale at a constant rate on each axis. The rate is picked at random once
 * in Start, and it is applied from the update callback chosen by OperationTime whenever
 * UpdateControl allows.
 */
using UnityEngine;

namespace JalbeVio.SimpleMoves
{
    /// <summary>
    /// Apply a continuous Scale to a <see cref="Transform"/>
    /// </summary>
    [AddComponentMenu("FenmetraTools/SimpleMoves/SimpleScale")]
    public sealed class SimpleScale : SimpleMove
    {
        public Vector3 SpeedMin = Vector3.zero;
        public Vector3 SpeedMax = Vector3.zero;
        public Space SpaceOfOperation = Space.Self;

        /// <summary>
        /// Rate for each axis in scale units per second, fixed after Start.
        /// </summary>
        Vector3 Speed = Vector3.zero;

        protected override void Start()
        {
            base.Start();
            Speed.x = Random.Range(SpeedMin.x, SpeedMax.x);
            Speed.y = Random.Range(SpeedMin.y, SpeedMax.y);
            Speed.z = Random.Range(SpeedMin.z, SpeedMax.z);
            if (SpaceOfOperation == Space.World)
            {
                // In World mode the rate is divided by the parent's lossyScale so that growth in
                // world space matches the chosen speed; for example, a parent lossyScale of 2 and
                // a speed of 1 give 0.5 local units per second, which is 1 in world units.
                Vector3 parentScale = transform.parent != null ? transform.parent.lossyScale : Vector3.one;
                Speed.x /= parentScale.x;
                Speed.y /= parentScale.y;
                Speed.z /= parentScale.z;
            }
        }

        #region MonoBehaviour Implementation

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if (OperationTime == EUpdateMode.FixedUpdate)
            {
                if (!this.UpdateControl.CanUpdate())
                {
                    return;
                }
                Scale();
            }
        }

        protected override void Update()
        {
            base.Update();
            if (OperationTime == EUpdateMode.Update)
            {
                if (!this.UpdateControl.CanUpdate())
                {
                    return;
                }
                Scale();
            }
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            if (OperationTime == EUpdateMode.LateUpdate)
            {
                if (!this.UpdateControl.CanUpdate())
                {
                    return;
                }
                Scale();
            }
        }
        #endregion

        void Scale()
        {
            // The change has no bounds, so a negative rate carries the scale through zero into
            // negative values.
            if (Speed != Vector3.zero)
            {
				transform.localScale += Speed * Time.deltaTime;
            }
        }
    }
}
