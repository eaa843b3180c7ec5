/*
 * Turns the state of one Unity KeyCode into a command result each time Compute runs. The
 * EButtonMode chooses which key changes are reported and whether a bool or a bool[] is passed out.
 * The defaults are the A key in UpStart mode. SerializeS and UnSerializeS store the key code and
 * then the mode.
 */
using System.IO;


using UnityEngine;
using JalbeVio.Data;

namespace JalbeVio.XKInput
{
	/// <summary>Command representing a button or a key.
	/// Parameter output type : bool or bool[]</summary>
	public class CommandKey : InputCommand, IStringSerializer, ICommandButtonInput, ICommandKey
	{
		KeyCode			m_KeyCode = KeyCode.A;
		EButtonMode		m_Mode = EButtonMode.UpStart;
		
		public CommandKey() : base() {}
		public CommandKey(string name) : base(name) {}
		/// <summary>
		/// Stream, DownStart, Up and UpStart return the key test with a null param. Start passes
		/// true on press and false on release, HoldAndRelease passes true while held and false on
		/// release, and both return false otherwise. StreamAndStarts always returns {held, changed
		/// this frame}; an unknown mode returns false.
		/// </summary>
		protected override bool Compute(out object param)
		{
			param = null;
			
			if(m_Mode == EButtonMode.Stream)
			{
				return Input.GetKey(KeyCode);
			}
			else if(m_Mode == EButtonMode.DownStart)
			{
				return Input.GetKeyDown(KeyCode);
			}
			else if(m_Mode == EButtonMode.Up)
			{
				return !Input.GetKey(KeyCode);
			}
			else if(m_Mode == EButtonMode.UpStart)
			{
				return Input.GetKeyUp(KeyCode);
			}
			else if(m_Mode == EButtonMode.Start)
			{
				if(Input.GetKeyDown(KeyCode))
				{
					param = true;
					return true;
				}
				else if(Input.GetKeyUp(KeyCode))
				{
					param = false;
					return true;
				}
			}
			else if(m_Mode == EButtonMode.HoldAndRelease)
			{
				if(Input.GetKey(KeyCode))
				{
					param = true;
					return true;
				}
				else if(Input.GetKeyUp(KeyCode))
				{
					param = false;
					return true;
				}
			}
			else if(m_Mode == EButtonMode.StreamAndStarts)
			{
				bool[] b = new bool[2];
				
				b[0] = Input.GetKey(KeyCode);
				b[1] = Input.GetKeyUp(KeyCode) || Input.GetKeyDown(KeyCode);
				
				param = b;
				return true;
			}
			
			return false;
		}
		
		#region IInputCommandButtonInput implementation
		public KeyCode KeyCode
		{
			get {
				return m_KeyCode;
			}
			set {
				m_KeyCode = value;
			}
		}
		#endregion

		#region ICommandKey implementation
		public EButtonMode Mode
		{
			get {
				return m_Mode;
			}
			set {
				m_Mode = value;
			}
		}
		#endregion
		#region IStringSerializer implementation
		/// <summary>
		/// Stores keycode;mode as integers after the base fields, so a saved binding depends on
		/// KeyCode's numeric values.
		/// </summary>
		public override string SerializeS()
		{
			string s = base.SerializeS();
			
			s+= StringSerializer.SerializeS((int) m_KeyCode);
			s+= ';';
			
			s+= StringSerializer.SerializeS((int) m_Mode);
			
			return s;
		}

		public override void UnSerializeS(string buffer, ref int idx)
		{
			base.UnSerializeS(buffer, ref idx);
			
			int i=0;
			StringSerializer.UnSerializeS<int>(buffer, ref idx, out i);
			m_KeyCode = (KeyCode) i;
			
			StringSerializer.UnSerializeS<int>(buffer, ref idx, out i);
			m_Mode = (EButtonMode) i;
		}
		#endregion
	}
}
