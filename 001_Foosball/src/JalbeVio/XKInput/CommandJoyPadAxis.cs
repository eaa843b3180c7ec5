/*
 * Reads a list of joypad axes for one pad from Unity's Input each time Compute runs, and reports
 * them as a float[] in the way the selected EAxisMode asks. Compute picks a helper by mode. Each
 * helper samples every axis through GetAxis, may subtract the previous sample with GetDelta, and
 * decides whether anything is reported. The last-sample and ignore-threshold arrays follow the
 * axis count: their getters resize them when they are read. SerializeS and UnSerializeS handle, in
 * one fixed order, the pad, the axes, the mode and, only in DifferenceFromValue mode, the
 * thresholds.
 */
using System;
using System.IO;
using System.Linq;


using UnityEngine;
using JalbeVio.Data;

namespace JalbeVio.XKInput
{
	/// <summary>Command representing all axis of a joypad available in unity.
	/// Parameter output type : float[]</summary>
	public class CommandJoyPadAxis : InputCommand, IStringSerializer, ICommandAxis, ICommandGamePad, ICommandJoyPadAxis
	{
		/// <summary>
		/// Axes to read, in output order; its length sets the length of every float[] this command
		/// produces.
		/// </summary>
		EJoyPadAxis[]	m_AxisName = new EJoyPadAxis[] { EJoyPadAxis.DPad_X };
		EPadIndex		m_Pad = EPadIndex.Pad0;
		EAxisMode		m_Mode = EAxisMode.Stream;
		
		// For the difference and delta modes
		float[]			m_LastAxis = new float[1];
		
		// For the mode differenceFromValue
		float[]			m_IgnoredValue = new float[1];
		/// <summary>
		/// Per-axis tolerance around IgnoredValue; 0 means only an exact match with IgnoredValue is
		/// ignored.
		/// </summary>
		float[]			m_IgnoredRadius = new float[1];
		
		public CommandJoyPadAxis() : base() {}
		public CommandJoyPadAxis(string name) : base(name) {}
		
		/// <summary>
		/// Returns true when a value should be reported and puts it in param; an unknown mode
		/// reports nothing and leaves param null.
		/// </summary>
		protected override bool Compute(out object param)
		{
			switch(m_Mode)
			{
			case(EAxisMode.Difference) : return this.ComputeDiff(out param);
			case(EAxisMode.DifferenceDelta) : return this.ComputeDiffDelta(out param);
			case(EAxisMode.DifferenceFromValue) : return this.ComputeDifferenceFromValue(out param);
			case(EAxisMode.Stream) : return this.ComputeStream(out param);
			case(EAxisMode.StreamDelta) : return this.ComputeStreamDelta(out param);
			default : param = null; return false;
			}
		}
		
		/// <summary>
		/// Reports the whole reading only when at least one axis differs from the last reported
		/// one, and keeps it as the new reference. Reading LastAxis inside SequenceEqual first
		/// resizes it to the axis count, which lets the setter accept newAxis.
		/// </summary>
		private bool	ComputeDiff(out object param)
		{
			float[] newAxis = GetAxis();
			
			if(!newAxis.SequenceEqual(LastAxis))
			{
				LastAxis = newAxis;
				param = LastAxis;
				return true;
			}
			
			param = null;
			return false;
		}
		
		/// <summary>
		/// The delta must be taken before LastAxis is replaced. Example: last {0.5}, now {0.8}
		/// gives {0.3}; an unchanged reading reports nothing.
		/// </summary>
		private bool	ComputeDiffDelta(out object param)
		{
			float[] newAxis = GetAxis();
			
			if(!newAxis.SequenceEqual(LastAxis))
			{
				param = GetDelta(newAxis, LastAxis);
				LastAxis = newAxis;
				return true;
			}
			
			param = null;
			return false;
		}
		
		/// <summary>
		/// Reports the full reading as soon as any axis leaves its ignored zone. With IgnoredValue
		/// 0 and IgnoredRadius 0.2, a reading of 0.15 is ignored and 0.3 is reported. With radius
		/// 0, any value other than exactly IgnoredValue is reported. A reading exactly on the
		/// radius is still ignored because the test is strictly greater.
		/// </summary>
		private bool	ComputeDifferenceFromValue(out object param)
		{
			float[] newAxis = GetAxis();
			
			for(int i=0; i<m_AxisName.Length; i++)
			{
				if(newAxis[i] != IgnoredValue[i])
				{
					if(IgnoredRadius[i] == 0f)
					{
						param = newAxis;
						return true;
					}
					else
					{
						if(UnityEngine.Mathf.Abs(newAxis[i] - IgnoredValue[i]) > IgnoredRadius[i])
						{
							param = newAxis;
							return true;
						}
					}
				}
				
			}
			
			param = null;
			return false;
		}
		
		/// <summary>
		/// Reports a fresh reading on every call, even when every axis is at rest.
		/// </summary>
		private bool	ComputeStream(out object param)
		{
			param = GetAxis();
			return true;
		}
		
		/// <summary>
		/// Always reports the change since the previous call; on the first call LastAxis is all
		/// zeros, so the delta equals the reading itself.
		/// </summary>
		private bool	ComputeStreamDelta(out object param)
		{
			float[] newAxis = GetAxis();
			param = this.GetDelta(newAxis, LastAxis);
			LastAxis = newAxis;
			return true;
		}
		
		/// <summary>
		/// Each Unity axis name is the pad's enum name, an underscore and the axis enum name; for
		/// example Pad0 and DPad_X give Pad0_DPad_X. These names must be defined in Unity's input
		/// settings.
		/// </summary>
		private float[]	GetAxis()
		{
			float[] result = new float[m_AxisName.Length];
			for(int i=0; i<m_AxisName.Length; i++)
			{
				result[i] = Input.GetAxis(Pad.ToString() + "_" + m_AxisName[i]);
			}
			return result;
		}
		
		/// <summary>
		/// Both arrays are indexed up to the axis count, so each must hold at least that many
		/// values.
		/// </summary>
		private float[] GetDelta(float[] newAxis, float[] oldAxis)
		{
			float[] result = new float[m_AxisName.Length];
			for(int i=0; i<m_AxisName.Length; i++)
			{
				result[i] = newAxis[i] - oldAxis[i];
			}
			return result;
		}
		
		#region IInputCommandAxis implementation
		/// <summary>
		/// The setter only replaces the array with one of the same length, or when none is stored;
		/// to change the length, set Count first.
		/// </summary>
		public EJoyPadAxis[] AxisName
		{
			get {
				if(m_AxisName == null)
				{
					m_AxisName = new EJoyPadAxis[1];
					m_AxisName[0] = EJoyPadAxis.DPad_X;
				}
				return m_AxisName;
			}
			set {
				if(m_AxisName == null || m_AxisName.Length == value.Length) m_AxisName = value;
			}
		}
		#endregion
			
		#region IInputCommandGamePad implementation
		public EPadIndex Pad
		{
			get {
				return m_Pad;
			}
			set {
				m_Pad = value;
			}
		}
		#endregion

		#region ICommandJoyPadAxis implementation
		public EAxisMode Mode
		{
			get {
				return m_Mode;
			}
			set {
				m_Mode = value;
			}
		}
			
		/// <summary>
		/// Setting Count below 1 does nothing. Otherwise the axis array is rebuilt, keeping the
		/// leading entries and filling new slots with DPad_X: growing from 1 to 3 keeps the old
		/// axis and adds two DPad_X, and shrinking drops the trailing axes.
		/// </summary>
		public int Count
		{
			get
			{
				if(m_AxisName == null)
				{
					m_AxisName = new EJoyPadAxis[1];
					m_AxisName[0] = EJoyPadAxis.DPad_X;
				}
				
				return m_AxisName.Length;
			}
			set
			{
				if(value < 1) return;
				
				EJoyPadAxis[] tmp = m_AxisName;
				m_AxisName = new EJoyPadAxis[value];
				
				if(tmp != null)
				{
					for(int i=0; i<value; i++)
					{
						if(i < tmp.Length) m_AxisName[i] = tmp[i];
						else m_AxisName[i] = EJoyPadAxis.DPad_X;
					}
				}
			}
		}
		
		/// <summary>
		/// The getter resizes to the axis count, keeping existing thresholds and zero-filling new
		/// ones. The setter only takes effect when the stored array is null or already matches the
		/// axis count.
		/// </summary>
		public float[] IgnoredValue
		{
			get
			{
				if(m_IgnoredValue == null || m_IgnoredValue.Length != AxisName.Length)
				{
					float[] tmp = m_IgnoredValue;
					m_IgnoredValue = new float[AxisName.Length];
					
					for(int i=0; i<m_IgnoredValue.Length; i++)
					{
						if(tmp != null && i < tmp.Length) m_IgnoredValue[i] = tmp[i];
						else m_IgnoredValue[i] = 0f;
					}
				}
				
				return m_IgnoredValue;
			}
			set
			{
				if(m_IgnoredValue == null || m_IgnoredValue.Length == AxisName.Length) m_IgnoredValue = value;
			}
		}
		
		public float[] IgnoredRadius
		{
			get
			{
				if(m_IgnoredRadius == null || m_IgnoredRadius.Length != AxisName.Length)
				{
					float[] tmp = m_IgnoredRadius;
					m_IgnoredRadius = new float[AxisName.Length];
					
					for(int i=0; i<m_IgnoredRadius.Length; i++)
					{
						if(tmp != null && i < tmp.Length) m_IgnoredRadius[i] = tmp[i];
						else m_IgnoredRadius[i] = 0f;
					}
				}
				
				return m_IgnoredRadius;
			}
			set
			{
				if(m_IgnoredRadius == null || m_IgnoredRadius.Length == AxisName.Length) m_IgnoredRadius = value;
			}
		}
		
		/// <summary>
		/// On a length mismatch this getter resets to all zeros instead of keeping old values, so
		/// the first delta after a Count change is measured from zero.
		/// </summary>
		public float[] LastAxis
		{
			get
			{
				if(m_LastAxis == null || m_LastAxis.Length != AxisName.Length)
				{
					m_LastAxis = new float[AxisName.Length];
					
					for(int i=0; i<m_LastAxis.Length; i++)
					{
						m_LastAxis[i] = 0f;
					}
				}
				return m_LastAxis;
			}
			set
			{
				if(m_LastAxis == null || m_LastAxis.Length == AxisName.Length) m_LastAxis = value;
			}
		}
		#endregion
		
		#region IStringSerializer implementation
		
		/// <summary>
		/// After the base fields it writes pad;count;axis…;mode and then, only in
		/// DifferenceFromValue mode, one ;value;radius pair per axis. Example with two axes in
		/// Stream mode: pad;2;a0;a1;mode.
		/// </summary>
		public override string SerializeS()
		{
			string s = base.SerializeS();
			
			s+= StringSerializer.SerializeS((int) m_Pad);
			s+= ';';
			
			s+= StringSerializer.SerializeS(this.Count);
			for(int i=0; i<this.Count; i++)
			{
				s+= ';';
				s+= StringSerializer.SerializeS((int) m_AxisName[i]);
			}
			s+= ';';
			
			s+= StringSerializer.SerializeS((int) m_Mode);
			
			if(m_Mode == EAxisMode.DifferenceFromValue)
			{
				for(int i=0; i<this.Count; i++)
				{
					s+= ';';
					s+= StringSerializer.SerializeS(IgnoredValue[i]);
					s+= ';';
					s+= StringSerializer.SerializeS(IgnoredRadius[i]);
				}
			}
			
			return s;
		}

		/// <summary>
		/// Reads fields in the order SerializeS writes them; the mode decides whether threshold
		/// pairs follow. Reading IgnoredValue and IgnoredRadius resizes them to the new axis count
		/// before their elements are filled. LastAxis is not restored.
		/// </summary>
		public override void UnSerializeS(string buffer, ref int idx)
		{
			base.UnSerializeS(buffer, ref idx);
			
			int i=0;
			StringSerializer.UnSerializeS<int>(buffer, ref idx, out i);
			m_Pad = (EPadIndex) i;
			
			StringSerializer.UnSerializeS<int>(buffer, ref idx, out i);
			m_AxisName = new EJoyPadAxis[i];
			for(int j=0; j<m_AxisName.Length; j++)
			{
				StringSerializer.UnSerializeS<int>(buffer, ref idx, out i);
				m_AxisName[j] = (EJoyPadAxis) i;
			}
			
			StringSerializer.UnSerializeS<int>(buffer, ref idx, out i);
			m_Mode = (EAxisMode) i;
			
			if(m_Mode == EAxisMode.DifferenceFromValue)
			{
				for(int j=0; j<this.Count; j++)
				{
					StringSerializer.UnSerializeS(buffer, ref idx, out IgnoredValue[j]);
					StringSerializer.UnSerializeS(buffer, ref idx, out IgnoredRadius[j]);
				}
			}
		}
		#endregion
	}
}
