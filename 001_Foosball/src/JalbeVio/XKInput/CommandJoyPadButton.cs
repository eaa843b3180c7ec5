/*
 * Turns the state of one button on one joypad into a command result each time Compute runs. The
 * EButtonMode decides which key changes count and whether a bool or a bool[] is passed out. The
 * key is a Unity KeyCode built from the pad and button values. SerializeS and UnSerializeS store
 * pad, button and mode in that order.
 */
using System.IO;


using UnityEngine;
using JalbeVio.Data;

namespace JalbeVio.XKInput
{
	/// <summary>Command representing a button of a joypad.
	/// Parameter output type : bool or bool[]</summary>
	public class CommandJoyPadButton : InputCommand, IStringSerializer, ICommandButtonInput, ICommandGamePad, ICommandJoyPadButton
	{
		EJoyPadButton	m_ButtonName;
		EPadIndex		m_Pad = EPadIndex.Pad0;
		EButtonMode		m_Mode = EButtonMode.UpStart;
		
		public CommandJoyPadButton() : base() {}
		public CommandJoyPadButton(string name) : base(name) {}
		
		/// <summary>
		/// Stream, DownStart, Up and UpStart return the key test directly with a null param. Start
		/// passes true on the press frame and false on the release frame; HoldAndRelease passes
		/// true on every held frame and false on the release frame; both return false on other
		/// frames. StreamAndStarts always reports {held, pressed or released this frame}, and an
		/// unknown mode returns false.
		/// </summary>
		protected override bool Compute(out object param)
		{
			param = null;
			
			if(m_Mode == EButtonMode.Stream)
			{
				// The KeyCode is the pad's numeric value plus the button's numeric value, so the
				// two enums must be numbered so that their sum gives the wanted key.
				return Input.GetKey( (KeyCode) m_Pad+ (int) m_ButtonName);
			}
			else if(m_Mode == EButtonMode.DownStart)
			{
				return Input.GetKeyDown((KeyCode) m_Pad + (int) m_ButtonName);
			}
			else if(m_Mode == EButtonMode.Up)
			{
				return !Input.GetKey((KeyCode) m_Pad + (int) m_ButtonName);
			}
			else if(m_Mode == EButtonMode.UpStart)
			{
				return Input.GetKeyUp((KeyCode) m_Pad + (int) m_ButtonName);
			}
			else if(m_Mode == EButtonMode.Start)
			{
				if(Input.GetKeyDown((KeyCode) m_Pad + (int) m_ButtonName))
				{
					param = true;
					return true;
				}
				else if(Input.GetKeyUp((KeyCode) m_Pad + (int) m_ButtonName))
				{
					param = false;
					return true;
				}
			}
			else if(m_Mode == EButtonMode.HoldAndRelease)
			{
				if(Input.GetKey((KeyCode) m_Pad + (int) m_ButtonName))
				{
					param = true;
					return true;
				}
				else if(Input.GetKeyUp((KeyCode) m_Pad + (int) m_ButtonName))
				{
					param = false;
					return true;
				}
			}
			else if(m_Mode == EButtonMode.StreamAndStarts)
			{
				bool[] b = new bool[2];
				
				b[0] = Input.GetKey((KeyCode) m_Pad + (int) m_ButtonName);
				b[1] = Input.GetKeyUp((KeyCode) m_Pad + (int) m_ButtonName) || Input.GetKeyDown((KeyCode) m_Pad + (int) m_ButtonName);
				
				param = b;
				return true;
			}
			
			return false;
		}
		#region IInputCommandButtonInput implementation
		public EJoyPadButton ButtonName
		{
			get {
				return m_ButtonName;
			}
			set {
				m_ButtonName = value;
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

		#region ICommandJoyPadButton implementation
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
		/// Writes pad;button;mode as integers after the base fields; UnSerializeS reads them back
		/// in that same order.
		/// </summary>
		public override string SerializeS()
		{
			string s = base.SerializeS();
			
			s+= StringSerializer.SerializeS((int) m_Pad);
			s+= ';';
			
			s+= StringSerializer.SerializeS((int) m_ButtonName);
			s+= ';';
			
			s+= StringSerializer.SerializeS((int) m_Mode);
			
			return s;
		}

		public override void UnSerializeS(string buffer, ref int idx)
		{
			base.UnSerializeS(buffer, ref idx);
			
			int i=0;
			StringSerializer.UnSerializeS<int>(buffer, ref idx, out i);
			m_Pad = (EPadIndex) i;
			
			StringSerializer.UnSerializeS(buffer, ref idx, out i);
			m_ButtonName = (EJoyPadButton) i;
			
			StringSerializer.UnSerializeS(buffer, ref idx, out i);
			m_Mode = (EButtonMode) i;
		}
		#endregion
	}
}
