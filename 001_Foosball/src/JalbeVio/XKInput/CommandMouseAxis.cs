/*
 * Samples a list of Unity mouse axes each time Compute runs and reports them as a float[] shaped
 * by the chosen EAxisMode. Compute dispatches to a helper per mode. GetAxis reads every listed
 * axis, and GetDelta subtracts the previous sample where a mode needs changes. Per-axis arrays for
 * the last sample and the ignore thresholds are resized by their getters to match the axis list.
 * SerializeS and UnSerializeS handle the axes, the mode and, in DifferenceFromValue mode only, the
 * thresholds, in one fixed order.
 */
using System;
using System.IO;
using System.Linq;


using UnityEngine;
using JalbeVio.Data;

namespace JalbeVio.XKInput
{
	/// <summary>Command representing all available axes in unity.
	/// Parameter output type : float[]</summary>
	public class CommandMouseAxis : InputCommand, IStringSerializer, ICommandAxis, ICommandMouseAxis
	{
		/// <summary>
		/// Mouse axes read, in the order their values appear in each reported array.
		/// </summary>
		EMouseAxis[]	m_AxisName = new EMouseAxis[] { EMouseAxis.Mouse_X };
		EAxisMode		m_Mode = EAxisMode.Stream;
		
		// For the difference and delta modes
		float[]			m_LastAxis = new float[1];
		
		// For the mode differenceFromValue
		float[]			m_IgnoredValue = new float[1];
		/// <summary>
		/// How far a reading may stray from IgnoredValue and still be ignored; 0 ignores only exact
		/// equality.
		/// </summary>
		float[]			m_IgnoredRadius = new float[1];
		
		public CommandMouseAxis() : base() {}
		public CommandMouseAxis(string name) : base(name) {}
		
		/// <summary>
		/// Returns true with a value in param when something is to be reported; an unrecognized
		/// mode returns false and null.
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
		/// Reports the reading only if it differs from the last reported one on some axis, and
		/// stores it as the new reference. The LastAxis read inside SequenceEqual resizes the
		/// stored array first, so the setter's length check passes.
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
		/// Takes the delta against the old LastAxis before storing the new reading. Example: {1.0}
		/// then {0.25} reports {-0.75}; an identical reading reports nothing.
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
		/// The reading is reported in full once any axis lies farther from IgnoredValue than its
		/// radius. Example: value 0, radius 0.5, movement 0.4 is ignored and 0.6 is reported. With
		/// radius 0, any difference is reported, and a distance exactly equal to the radius is
		/// ignored.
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
		/// Reports every call, whether or not the mouse moved.
		/// </summary>
		private bool	ComputeStream(out object param)
		{
			param = GetAxis();
			return true;
		}
		
		/// <summary>
		/// Always reports the difference from the previous call; the first call subtracts an
		/// all-zero LastAxis and returns the raw reading.
		/// </summary>
		private bool	ComputeStreamDelta(out object param)
		{
			float[] newAxis = GetAxis();
			param = this.GetDelta(newAxis, LastAxis);
			LastAxis = newAxis;
			return true;
		}
		
		/// <summary>
		/// The enum name of each EMouseAxis is used as the Unity axis name, so those names must be
		/// defined in Unity's input settings.
		/// </summary>
		private float[]	GetAxis()
		{
			float[] result = new float[m_AxisName.Length];
			for(int i=0; i<m_AxisName.Length; i++)
			{
				result[i] = Input.GetAxis(m_AxisName[i].ToString());
			}
			return result;
		}
		
		/// <summary>
		/// Loops over the axis count, so both arrays must contain at least that many values.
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
		/// The setter accepts a replacement only of the current length, or when none is stored;
		/// resize through Count.
		/// </summary>
		public EMouseAxis[] AxisName
		{
			get {
				if(m_AxisName == null)
				{
					m_AxisName = new EMouseAxis[1];
					m_AxisName[0] = EMouseAxis.Mouse_X;
				}
				return m_AxisName;
			}
			set {
				if(m_AxisName == null || m_AxisName.Length == value.Length) m_AxisName = value;
			}
		}
		#endregion

		#region ICommandAxis implementation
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
		/// Values below 1 are ignored. A larger value keeps existing axes and appends Mouse_X, so 1
		/// to 2 adds one Mouse_X; a smaller value drops trailing axes.
		/// </summary>
		public int Count
		{
			get
			{
				if(m_AxisName == null)
				{
					m_AxisName = new EMouseAxis[1];
					m_AxisName[0] = EMouseAxis.Mouse_X;
				}
				
				return m_AxisName.Length;
			}
			set
			{
				if(value < 1) return;
				
				EMouseAxis[] tmp = m_AxisName;
				m_AxisName = new EMouseAxis[value];
				
				if(tmp != null)
				{
					for(int i=0; i<value; i++)
					{
						if(i < tmp.Length) m_AxisName[i] = tmp[i];
						else m_AxisName[i] = EMouseAxis.Mouse_X;
					}
				}
			}
		}
		
		/// <summary>
		/// The getter resizes to the axis count, keeping stored thresholds and zero-filling new
		/// slots. The setter assigns only when the stored array is null or already matches the axis
		/// count.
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
		/// A length mismatch replaces the array with zeros rather than keeping old readings, so a
		/// resize makes the next delta start from zero.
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
		/// After the base fields it writes count;axis…;mode and, only in DifferenceFromValue mode,
		/// a ;value;radius pair per axis. Example with two axes in StreamDelta mode: 2;a0;a1;mode.
		/// </summary>
		public override string SerializeS()
		{
			string s = base.SerializeS();
			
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
		/// Reads in the order SerializeS writes, and reads threshold pairs only when the restored
		/// mode is DifferenceFromValue. Reading IgnoredValue and IgnoredRadius resizes them to the
		/// new axis count before their elements are filled. LastAxis is not restored.
		/// </summary>
		public override void UnSerializeS(string buffer, ref int idx)
		{
			base.UnSerializeS(buffer, ref idx);
			
			int i=0;
			
			StringSerializer.UnSerializeS<int>(buffer, ref idx, out i);
			m_AxisName = new EMouseAxis[i];
			for(int j=0; j<m_AxisName.Length; j++)
			{
				StringSerializer.UnSerializeS<int>(buffer, ref idx, out i);
				m_AxisName[j] = (EMouseAxis) i;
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
