/*
 * Swings the transform between two Euler orientations, A and B, by slerping over
 * InterpolationTime, in local or world space. Start converts both Euler sets to quaternions. On
 * each tick of the callback that OperationTime selects, and only when UpdateControl allows it,
 * Interpolate advances a timer upward while m_IsON is set or downward otherwise. It then handles
 * the one-shot, loop and ping-pong cases and turns timer divided by InterpolationTime into the
 * slerp parameter.
 */
using System;
using UnityEngine;
using JalbeVio.Performance;

namespace JalbeVio.SimpleMoves
{
	[AddComponentMenu("FenmetraTools/SimpleMoves/InterpolationRotation")]
	public sealed class InterpolationRotation : SimpleMove
	{
		public Vector3 RotationA = Vector3.zero;
		public Vector3 RotationB = Vector3.zero;
		public float InterpolationTime = 0;
		public bool PingPong = true;
		public bool Smooth = false;
		public bool Repeat = true;
		public bool RandomizeStart = false;
		public Space SpaceOfOperation = Space.Self;

		private float m_Timer = 0;
		private bool m_IsON = false;

		private Quaternion m_QuaternionOFF = Quaternion.identity;
		private Quaternion m_QuaternionON = Quaternion.identity;

		protected override void Start()
		{
			base.Start();

			// Each Euler set is written to the transform and its quaternion read back. Because A
			// is written last, the transform is left at RotationA.
			if (SpaceOfOperation == Space.Self)
			{
				transform.localEulerAngles = RotationB;
				m_QuaternionON = transform.localRotation;
				transform.localEulerAngles = RotationA;
				m_QuaternionOFF = transform.localRotation;
			}
			else
			{
				transform.eulerAngles = RotationB;
				m_QuaternionON = transform.rotation;
				transform.eulerAngles = RotationA;
				m_QuaternionOFF = transform.rotation;
			}

			m_IsON = true;
			if (RandomizeStart)
			{
				// Starts partway through the first sweep, at a random time between 0 and
				// InterpolationTime.
				m_Timer = UnityEngine.Random.Range(0, InterpolationTime);
			}
			else
			{
				m_Timer = 0;
			}
		}

		protected override void FixedUpdate()
		{
			base.FixedUpdate();
			if (OperationTime == EUpdateMode.FixedUpdate)
			{
				if (UpdateControl.CanUpdate() == false)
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
				if (UpdateControl.CanUpdate() == false)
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
				if (UpdateControl.CanUpdate() == false)
				{
					return;
				}
				Interpolate();
			}
		}

		private void Interpolate()
		{
			if (m_IsON)
			{
				// Only the current frame's delta is added, so ticks that UpdateControl skips do
				// not advance the timer.
				m_Timer += Time.deltaTime;

				// One-shot mode: once past the end, the rotation snaps to B, the timer resets and
				// the component disables itself.
				if (!Repeat && m_Timer > InterpolationTime)
				{
					m_Timer = 0;
					if (SpaceOfOperation == Space.Self)
					{
						transform.localRotation = m_QuaternionON;
					}
					else
					{
						transform.rotation = m_QuaternionON;
					}
					enabled = false;
					return;
				}
				if (PingPong)
				{
					// Without Smooth, the overshoot is reflected. With InterpolationTime 2 and a
					// timer of 2.3, the direction flips and the timer becomes 1.7.
					if (!Smooth && m_Timer > InterpolationTime)
						{
							m_IsON = false;
							m_Timer = InterpolationTime * 2 - m_Timer;
						}
				}
				else
				{
					// Loop mode wraps the timer, so 2.3 becomes 0.3 and the rotation jumps back
					// near A.
					if (m_Timer > InterpolationTime)
					{
						m_IsON = true;
						m_Timer -= InterpolationTime;
					}
				}
			}
			else
			{
				m_Timer -= Time.deltaTime;

				// Crossing zero on the way down turns the motion upward again. Without Smooth, the
				// negative overshoot is mirrored, so -0.2 becomes 0.2.
				if (m_Timer < 0 && PingPong)
				{
					m_IsON = true;
					if (!Smooth)
					{
						m_Timer = -m_Timer;
					}
				}
			}

			// A parameter of 0 gives rotation A and 1 gives rotation B.
			float parametricResult = m_Timer / InterpolationTime;

			if (Smooth)
			{
				// The sine maps timer 0 to 0.5, T to 1, 2T to 0.5 and 3T to 0. With Smooth, the
				// timer is never reflected, so the motion keeps oscillating with a period of 4T,
				// starting from the midpoint.
				parametricResult = (Mathf.Sin(Mathf.PI * 0.5f * parametricResult) + 1) / 2;
			}

			if (SpaceOfOperation == Space.Self)
			{
				transform.localRotation = Quaternion.Slerp(m_QuaternionOFF, m_QuaternionON, parametricResult);
			}
			else
			{
				transform.rotation = Quaternion.Slerp(m_QuaternionOFF, m_QuaternionON, parametricResult);
			}
		}
	}
}
