/*
 * Throttles per-frame work: CanUpdate returns true once per interval of frames or seconds, or at a
 * target rate, depending on Mode and Parameter. A change to either is detected on the next call,
 * which recomputes the threshold, resets the accumulator and returns true at once.
 */
using System;
using UnityEngine;

namespace JalbeVio.Performance
{
	[Serializable]
	public class UpdateController
	{
		public enum EControllerMode : int
		{
			TimeInterval,
			FrameInterval,	
			Framerate,
			None
		}

		[SerializeField]
		private EControllerMode m_Mode = EControllerMode.None;

		[SerializeField]
		private float m_Parameter = 0;

		private EControllerMode m_OldMode = EControllerMode.None;
		private float m_OldParameter = 0;
		
		private float m_InternalParameter = 0;
		private float m_LastUpdate = 0;

		public EControllerMode Mode
		{
			get { return m_Mode; }
			set { m_Mode = value; }
		}
		
		public float Parameter
		{
			get { return m_Parameter; }
			set { m_Parameter = value; }
		}
		
		public UpdateController()
		:	this( EControllerMode.None, 0 )
		{ }

		public UpdateController( EControllerMode mode, float _parameter )
		{
			// Registered with ObjectCounter here and removed in the finalizer, so the count drops
			// only when the garbage collector finalizes the instance.
			ObjectCounter.AddInstance( GetType() );

			m_Parameter = _parameter;
			m_Mode = mode;
			m_OldParameter = 0;
			m_OldMode = EControllerMode.None;
		}

		~UpdateController()
		{
			ObjectCounter.RemoveInstance( GetType() );
		}

		public bool CanUpdate()
		{
			if ( m_Mode == EControllerMode.None ) return true;

			// If a param was changed, force an update
			if ( CheckParameter() == true )
			{
				m_LastUpdate = 0;
				return true;
			}

			if ( m_Mode == EControllerMode.FrameInterval )
			{
				m_LastUpdate++;
			}
			else
			{
				m_LastUpdate += Time.deltaTime;
			}
			
			// FrameInterval 3 passes every third call. Framerate 20 gives a 0.05 s threshold,
			// while Framerate 0 gives infinity, so it never passes.
			if ( m_LastUpdate >= m_InternalParameter )
			{
				m_LastUpdate = 0;
				return true;
			}

			return false;
		}

		// Returns whether or not the parameters have changed and the controller updated its values
		private bool CheckParameter()
		{
			if( m_Parameter != m_OldParameter || m_Mode != m_OldMode )
			{
				if ( m_Mode == EControllerMode.Framerate )
				{
					m_InternalParameter = 1f / m_Parameter;
				}
				else
				{
					m_InternalParameter = m_Parameter;
				}

				m_OldParameter = m_Parameter;
				m_OldMode = m_Mode;

				return true;
			}

			return false;
		}
	}
}
