/*
 * Polls a Unity input-manager button named by ButtonName. According to EButtonMode, it tells the
 * InputCommand base whether the command fires this frame and with what parameter. Serialization
 * adds only the button name after the base fields; Mode is not written.
 */
using UnityEngine;
using JalbeVio.Data;

namespace JalbeVio.XKInput
{
	/// <summary>
	/// Command triggered by a button.
	/// </summary>
	public class CommandButton
		: InputCommand, IStringSerializer, ICommandButton, ICommandButtonInput
	{
		#region Fields private
		
		private string m_ButtonName = string.Empty;
		
		private EButtonMode m_Mode = EButtonMode.UpStart;
		
		#endregion
		
		#region Construction
		
		public CommandButton()
			: base() { }
		
		public CommandButton(string name)
			: base(name) { }
		
		#endregion
		
		#region Override InputCommand
		
		/// <summary>
		/// Hold fires every frame the button is down, DownStart on the press frame, Up on every
		/// frame it is not down, and UpStart on the release frame.
		/// </summary>
		protected override bool Compute(out object param)
		{
			param = null;
			
			if (m_Mode == EButtonMode.Hold)
			{
				return Input.GetButton(m_ButtonName);
			}
			
			if (m_Mode == EButtonMode.DownStart)
			{
				return Input.GetButtonDown(m_ButtonName);
			}
			
			if (m_Mode == EButtonMode.Up)
			{
				return !(Input.GetButton(m_ButtonName));
			}
			
			if (m_Mode == EButtonMode.UpStart)
			{
				return Input.GetButtonUp(m_ButtonName);
			}
			
			else if (m_Mode == EButtonMode.Start)
			{
				// Start fires on press with true and on release with false; HoldAndRelease fires
				// with true while held and with false on the release frame.
				if (Input.GetButtonDown(m_ButtonName))
				{
					param = true;
					return true;
				}
				else if (Input.GetButtonUp(m_ButtonName))
				{
					param = false;
					return true;
				}
			}
			else if (m_Mode == EButtonMode.HoldAndRelease)
			{
				if (Input.GetButton(m_ButtonName))
				{
					param = true;
					return true;
				}
				else if (Input.GetButtonUp(m_ButtonName))
				{
					param = false;
					return true;
				}
			}
			else if (m_Mode == EButtonMode.StreamAndStarts)
			{
				// Always fires; element 0 is the held state and element 1 is whether the button
				// was pressed or released this frame.
				param = new bool[2] { Input.GetButton(m_ButtonName), Input.GetButtonUp(m_ButtonName) || Input.GetButtonDown(m_ButtonName) };
				return true;
			}
			
			// Reached by Start or HoldAndRelease on frames with no matching event, and by any
			// other mode.
			return false;
		}
		
		#endregion
		
		#region Interface ICommandButton
		
		/// <inherited from interface />
		public string ButtonName
		{
			get
			{
				return m_ButtonName;
			}
			set
			{
				m_ButtonName = value;
			}
		}

		/// <inherited from interface />
		public EButtonMode Mode
		{
			get
			{
				return m_Mode;
			}
			set
			{
				m_Mode = value;
			}
		}
		
		#endregion

		
		#region Interface ISerializable

		/// <inheritdoc />
		public override string SerializeS()
		{
			string output = base.SerializeS();
			
			output += StringSerializer.SerializeS(m_ButtonName);

			return output;
		}

		/// <inheritdoc />
		public override void UnSerializeS(string buffer, ref int idx)
		{
			base.UnSerializeS(buffer, ref idx);
			
			// Reads in the order SerializeS writes: the base fields first, then the name.
			StringSerializer.UnSerializeS(buffer, ref idx, out m_ButtonName);
		}
		
		#endregion
	}
}
