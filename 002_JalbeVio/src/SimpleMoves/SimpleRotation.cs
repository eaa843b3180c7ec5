/*
 * Spins its object each frame at a per-axis speed drawn at random between SpeedMin and SpeedMax,
 * in local or world space.
 */
using UnityEngine;

namespace JalbeVio.SimpleMoves
{
    [AddComponentMenu("BrateBex/SimpleMoves/SimpleRotation")]
    public sealed class SimpleRotation : SimpleMove
    {
        public Vector3 SpeedMin = Vector3.zero;
        public Vector3 SpeedMax = Vector3.zero;
        public Vector3 Speed { set { m_Speed = value; } }
        public Space SpaceOfOperation = Space.Self;
        private Vector3 m_Speed = Vector3.zero;

        protected override void Start()
        {
            base.Start();
            Reset();
        }

        /// <summary>
        /// Each update hook runs the base first, then turns only if OperationTime names that hook
        /// and UpdateControl allows it, so the rotation runs in one chosen loop.
        /// </summary>
        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if (OperationTime == EUpdateMode.FixedUpdate)
            {
                if (!UpdateControl.CanUpdate())
                    return;

                Turn();
            }
        }

        protected override void Update()
        {
            base.Update();
            if (OperationTime == EUpdateMode.Update)
            {
                if (!UpdateControl.CanUpdate())
                    return;

                Turn();
            }
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            if (OperationTime == EUpdateMode.LateUpdate)
            {
                if (!UpdateControl.CanUpdate())
                    return;

                Turn();
            }
        }

        private void Turn()
        {
            if (m_Speed != Vector3.zero)
                transform.Rotate(m_Speed * Time.deltaTime, SpaceOfOperation);
        }

        /// <summary>
        /// Reset is also called from Start; a value given through Speed lasts until the next Reset.
        /// </summary>
        public void Reset()
        {
            m_Speed.x = Random.Range(SpeedMin.x, SpeedMax.x);
            m_Speed.y = Random.Range(SpeedMin.y, SpeedMax.y);
            m_Speed.z = Random.Range(SpeedMin.z, SpeedMax.z);
        }
    }
}
