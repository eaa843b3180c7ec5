/*
 * Throttles three update channels (update, fixed, late) to a minimum time interval each, measured
 * with Time.time. Each Can* method returns true either when control is off or when its interval
 * has passed since that channel last returned true, and on true it stores the current time. The
 * channels keep separate timestamps, so they never affect one another. Intervals are serialized,
 * while the last-run times start at zero on every new instance.
 */
using System;
using UnityEngine;

namespace JalbeVio.Performance
{
	[Serializable]
	public class TimedUpdate
	{
		public bool UseControl
		{
			get{ return m_UseControl; }
			set{ m_UseControl = value; }
		}

		#region Contol members

		/// <summary>
		/// When false, every Can* call returns true and no timestamp is updated.
		/// </summary>
		[SerializeField] private bool m_UseControl = true;
		[SerializeField] private float m_UpdateTimeInterval;
		[SerializeField] private float m_FixedUpdateTimeInterval;
		[SerializeField] private float m_LateUpdateTimeInterval;
		[SerializeField] public float FixedUpdateTimeInterval
		{
			get{ return m_FixedUpdateTimeInterval; }
			set{ m_FixedUpdateTimeInterval = value; }
		}
		[SerializeField] public float LateUpdateTimeInterval
		{
			get{ return m_LateUpdateTimeInterval; }
			set{ m_LateUpdateTimeInterval = value; }
		}
		
		/// <summary>
		/// These are not serialized, so a fresh or deserialized instance passes its first check as
		/// soon as Time.time reaches the interval.
		/// </summary>
		private float m_LastUpdate;
		private float m_LastFixedUpdate;
		private float m_LastLateUpdate;
		#endregion

		#region Constructor

		/// <summary>
		/// Zero intervals let every call pass, because the elapsed time is never negative.
		/// </summary>
		public TimedUpdate() : this(0.0f, 0.0f, 0.0f) {}
		public TimedUpdate(float _UpdateTime) : this(_UpdateTime, 0.0f, 0.0f) {}
		public TimedUpdate(float _UpdateTime, float _FixedUpdateTime) : this(_UpdateTime, _FixedUpdateTime, 0.0f) {}
		public TimedUpdate(float _UpdateTime, float _FixedUpdateTime, float _LateUpdateTime)
		{
			ObjectCounter.AddInstance(GetType());

			m_UpdateTimeInterval = _UpdateTime;
			m_FixedUpdateTimeInterval = _FixedUpdateTime;
			m_LateUpdateTimeInterval = _LateUpdateTime;
		}

		~TimedUpdate()
		{
			ObjectCounter.RemoveInstance(GetType());
		}
		#endregion

		public float UpdateTimeInterval
		{
			get{ return m_UpdateTimeInterval; }
			set{ m_UpdateTimeInterval = value; }
		}

		public bool CanUpdate()
		{
			if (m_UseControl == false)
			{
				return true;
			}
			// Example: interval 0.5 with last 1.0 returns false at 1.4 and true at 1.5. The stored
			// time becomes the moment of the call rather than last plus interval, so a late call
			// at 1.52 moves the next pass to 2.02.
			if (Time.time - m_LastUpdate >= m_UpdateTimeInterval)
			{
				m_LastUpdate = Time.time;
				return true;
			}
			return false;
		}

		public bool CanFixedUpdate()
		{
			if (m_UseControl == false)
			{
				return true;
			}
			if (Time.time - m_LastFixedUpdate >= m_FixedUpdateTimeInterval)
			{
				m_LastFixedUpdate = Time.time;
				return true;
			}
			return false;
		}

		public bool CanLateUpdate()
		{
			if (m_UseControl == false)
			{
				return true;
			}
			if (Time.time - m_LastLateUpdate >= m_LateUpdateTimeInterval)
			{
				m_LastLateUpdate = Time.time;
				return true;
			}
			return false;
		}
	}
}
