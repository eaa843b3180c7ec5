/*
 * Animates localScale between ScaleA and ScaleB over InterpolationTime seconds. It runs from
 * whichever Unity update callback OperationTime selects, and only when UpdateControl allows it.
 * Start converts the endpoints to local space if needed and sets the starting phase. Interpolate
 * then moves m_Timer and m_IsON, which together hold the phase, and lerps the scale. Repeat,
 * PingPong and Smooth choose between stopping after one pass, looping, bouncing and following a
 * sine wave.
 */
using UnityEngine;

namespace JalbeVio.SimpleMoves
{
    /// <summary>
    /// Interpolate Scale between two values
    /// </summary>
    [AddComponentMenu("FenmetraTools/SimpleMoves/InterpolationScale")]
    public sealed class InterpolationScale : SimpleMove
    {
        public Vector3 ScaleA = Vector3.zero;
        public Vector3 ScaleB = Vector3.zero;
        /// <summary>
        /// Length in seconds of one pass from ScaleA to ScaleB; the timer is divided by it to get
        /// the lerp factor.
        /// </summary>
        public float InterpolationTime;
        public bool Smooth;
        public bool PingPong = true;
        public bool Repeat = true;
        public Space SpaceOfOperation = Space.Self;
        public bool RandomizeStart;

        /// <summary>
        /// Elapsed time within the current pass.
        /// </summary>
        float m_Timer;
        /// <summary>
        /// True while the timer counts up towards ScaleB, false while it counts down.
        /// </summary>
        bool m_IsON;

        protected override void Start()
        {
            base.Start();
            if (SpaceOfOperation == Space.Self)
            {
                transform.localScale = ScaleA;
            }
            else
            {
                // Dividing by the parent's lossyScale turns the world-space endpoints into local
                // values and overwrites ScaleA and ScaleB with them; for example, a parent
                // lossyScale of (2,2,2) and a ScaleA of (4,4,4) give a localScale of (2,2,2).
                Vector3 parentScale = transform.parent != null ? transform.parent.lossyScale : Vector3.one;
                ScaleA.x = ScaleA.x / parentScale.x;
                ScaleA.y = ScaleA.y / parentScale.y;
                ScaleA.z = ScaleA.z / parentScale.z;
                ScaleB.x = ScaleB.x / parentScale.x;
                ScaleB.y = ScaleB.y / parentScale.y;
                ScaleB.z = ScaleB.z / parentScale.z;
                transform.localScale = ScaleA;
            }
            m_IsON = true;
            if (RandomizeStart)
            {
                // A random start phase makes several instances run out of step.
                m_Timer = Random.Range(0f, InterpolationTime);
            }
            else
            {
                m_Timer = 0f;
            }
        }

        #region MonoBehaviour Implementation

        /// <summary>
        /// Only the callback that matches OperationTime moves the scale; inside FixedUpdate Unity's
        /// Time.deltaTime reports the fixed step, so Interpolate needs no separate timing.
        /// </summary>
        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if (OperationTime == EUpdateMode.FixedUpdate)
            {
                if (!this.UpdateControl.CanUpdate())
                {
                    return;
                }
                Interpolate();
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
                Interpolate();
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
                Interpolate();
            }
        }
        #endregion

        void Interpolate()
        {
            if (m_IsON)
            {
                m_Timer += Time.deltaTime;
                // Without Repeat, the first pass beyond InterpolationTime resets the timer and
                // disables the component, so Unity stops calling its update methods.
                if (!Repeat && m_Timer > InterpolationTime)
                {
                    m_Timer = 0;
                    transform.localScale = ScaleA;
                    this.enabled = false;
                }
                if (PingPong)
                {
                    // Linear ping-pong mirrors the overshoot back into range and starts counting
                    // down; for example, InterpolationTime 2 and timer 2.3 give 1.7.
                    if (!Smooth && m_Timer > InterpolationTime)
                    {
                        m_IsON = false;
                        m_Timer = InterpolationTime * 2f - m_Timer;
                    }
                }
                else if (m_Timer > InterpolationTime)
                {
                    // Looping without PingPong wraps the timer by one pass, so a linear scale
                    // jumps from ScaleB back to near ScaleA.
                    m_IsON = true;
                    m_Timer -= InterpolationTime;
                }

            }
            else
            {
                m_Timer -= Time.deltaTime;
                // Going below zero switches back to counting up, and the linear case mirrors the
                // undershoot, so -0.1 becomes 0.1.
                if (m_Timer < 0f && PingPong)
                {
                    m_IsON = true;
                    if (!Smooth)
                    {
                        m_Timer = -m_Timer;
                    }
                }
            }
            float value = m_Timer / InterpolationTime;
            if (Smooth)
            {
                // The sine maps the ever-growing timer onto 0..1 with a period of four passes: a
                // value of 0 gives 0.5 (halfway), 1 gives ScaleB and 3 gives ScaleA. With Smooth
                // and PingPong the timer is never reversed, so this wave alone produces the
                // bounce.
                value = (Mathf.Sin(Mathf.PI * 0.5f * value) + 1f) / 2f;
            }
            transform.localScale = Vector3.Lerp(ScaleA, ScaleB, value);
        }
    }
}
